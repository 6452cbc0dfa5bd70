///<summary>Contains a definition of data descriptors</summary>
namespace PRIROLOR.Platform.Data
{
	using System;
	using System.Runtime.Serialization;
	using System.IO;
	using System.Xml;

	using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

	/// <summary>Describes data coming from devices, files or whatsoever
	/// that has been processed in any way. You should write descriptors of this type every
	/// every time a group of calculations are made to combine or interpolate raw data to get
	/// the data stored in this block.</summary>
	[Serializable()]
	public class PostProcessingDescriptor : DataDescriptorBase, IDataDescriptor, IDescriptor, ICloneable, ISerializable, IBKXmlSerializable
	{
		/// <summary>Return the type for this descriptor</summary>
		public const long DescriptorType = 10;

		/// <summary>Data length for this block</summary>
		private const short descriptorDataLength = 2 + 2 + 4 + 4 + sizeof(float);

		/// <summary>Current version for this descriptor</summary>
		protected const short version = 1;

		/// <summary>Function used for transforming the raw data</summary>
		private FunctionType function;

		/// <summary>Time in seconds that is the input for the statistic calculations (if this function processing has statistics)</summary>
		private int statisticsInputTime;

		/// <summary>Statistics class width in seconds</summary>
		private int statisticsClassWidth;

		/// <summary>Percentile value to use if function is of type 'Percentile'</summary>
		private float percentile;

		#region Clone
		/// <summary>Make a clone of the object</summary>
		public override object Clone()
		{
			// Passes every field through the full constructor, so the clone compares equal to this
			// object under Equals.
			return new PostProcessingDescriptor(category, groupIndex, index, function, statisticsInputTime, statisticsClassWidth, percentile);
		}
		#endregion
		#region IDataDescriptor Member

		#region .NET Serialization

		#region ISerializable Members

		/// <summary>Used when .NET serializes the object</summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base fields are written first, so the base deserialization constructor can read its
			// entries before this class reads its own.
			base.GetObjectData(info, context);

			// Version
			info.AddValue("Version", version);
			// The function is stored as a short. Both deserializing constructors read it back with
			// GetInt16 and map values outside 0..2 to Unknown.
			info.AddValue("Function", (short)function);
			info.AddValue("StatisticsInputTime", statisticsInputTime);
			info.AddValue("StatisticsClassWidth", statisticsClassWidth);
			info.AddValue("Percentile", percentile);
		}

		#endregion
		#endregion

		#region PRIROLOR XML Serialization

		/// <summary>Serialize PRIROLOR style</summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Version
			base.BKXmlSerialize(xmlTextWriter);
			// Element order must match the XML constructor, which reads Version, Function,
			// StatisticsInputTime, StatisticsClassWidth and Percentile in this sequence.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Function", (short)function);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "StatisticsInputTime", statisticsInputTime);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "StatisticsClassWidth", statisticsClassWidth);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Percentile", percentile);
		}

		#endregion

      #region Equals/GetHashCode

		/// <summary>Test equality</summary>
      public override bool Equals(object obj)
		{
			// The base check runs first. If it passes, the cast below assumes obj is a
			// PostProcessingDescriptor.
			if (!base.Equals(obj))
         {
            return false;
         }

			PostProcessingDescriptor test = (PostProcessingDescriptor)obj;
			if (function != test.function)
			{
				return false;
			}
			if (statisticsInputTime != test.statisticsInputTime)
			{
				return false;
			}
			if (statisticsClassWidth != test.statisticsClassWidth)
			{
				return false;
			}
			// This is an exact float comparison, so two percentiles that differ only in rounding
			// are not equal.
			if (percentile != test.percentile)
			{
				return false;
			}
			return true;
      }

		/// <summary>Get hash code for this object</summary>
      public override int GetHashCode()
      {
         // Only base fields feed the hash. Objects that are equal here are also equal in the base,
         // so they still hash alike.
         return base.GetHashCode();
      }
      #endregion
      #region Type
		/// <summary>Get type of object (like meter, analog input, virtual object etc.)</summary>
		public override long Type
		{
			get { return DescriptorType; }
		}
		#endregion

		#region Read
		/// <summary>Read the descriptor object</summary>
		public override bool Read(Stream stream, byte[] byteArray)
		{
			// The stream and buffer are stored on the instance because the Get* helpers read
			// through them.
			this.stream = stream;
			this.byteArray = byteArray;
			// The base record header is read before the version field that starts this block's
			// data.
			Read();
			short dataVersion;
			try
			{
				// Returning true from the catch below means the record was not complete yet, and
				// the caller is expected to retry. No checksum is checked on that path.
				dataVersion = GetInt16();
				if (dataVersion == version)
				{
					// Function
					int readFunction = GetInt16();
					// Only codes 0..2 are mapped directly. Any other code becomes Unknown rather
					// than an undefined enum value.
					if (readFunction >= 0 && readFunction <= 2)
					{
						function = (FunctionType)readFunction;
					}
					else
					{
						function = FunctionType.Unknown;
					}
					// These fields are read in the same order Write puts them: int32, int32, then
					// float.
					statisticsInputTime = GetInt32();
					statisticsClassWidth = GetInt32();
					percentile = GetFloat();
				}
			}
			catch(InvalidOperationException)
			{
				// Thrown if reading was fast than writing (maybe not finished yet)
				return true;
			}
			// A version mismatch is reported only after the try block, so a partly written record
			// returns true instead of throwing.
			if (dataVersion != version)
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'PostProcessingDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
			}

			// Calculate check sum only if we have read all data (to check equality MUST be called BEFORE ANYTHING else (except reading of course!!!)
			CalculateCheckSum();

			// Check the check sum
			CheckSumCheck();

			// False means a complete record was read and its checksum was verified.
			return false;
		}
		#endregion
		#region Write
		/// <summary>Write descriptor to stream</summary>
		public override void Write(Stream stream, long time, long entryNumber)
		{
			this.stream = stream;
			// The base header is written first. The field order after it must match Read exactly.
			Write(time, entryNumber);

			// Version of the data
			PutInt16(version);

			// Parameters
			PutInt16((short)function);
			// Together these are 2 + 2 + 4 + 4 + 4 = 16 bytes, which equals descriptorDataLength.
			PutInt32(statisticsInputTime);
			PutInt32(statisticsClassWidth);
			PutFloat(percentile);

			// Write record
			WriteRecord();
		}
		#endregion

		#region Properties

		/// <summary>Function used for transforming the raw data</summary>
		public FunctionType Function
		{
			set { function = value; }
			get { return function; }
		}

		/// <summary>The total time of the input you wish to use for calculation of this descriptor
		/// (given in seconds). 0 = no statistic calculation performed</summary>
		public int StatisticsInputTime
		{
			get { return statisticsInputTime; }
			set { statisticsInputTime = value; }
		}

		/// <summary>Bin size in seconds for what is defined as the smallest time for calculations</summary>
		public int StatisticsClassWidth
		{
			set { statisticsClassWidth = value; }
			get { return statisticsClassWidth; }
		}

		/// <summary>Percentile value to use if function is of type 'Percentile'</summary>
		public float Percentile
		{
			set { percentile = value; }
			get { return percentile; }
		}
		#endregion
		#endregion
		#region Constructors
		/// <summary>Constructor</summary>
		public PostProcessingDescriptor(DataDescriptorCategory category, int groupIndex, int index,
													FunctionType function, int statisticsInputTime, int statisticsClassWidth, float percentile) : this()
		{
			// The base fields are set after this() has run the default constructor, so they
			// override its Logging, 0, 0 defaults.
			this.category				= category;
			this.groupIndex			= groupIndex;
			this.index					= index;
			this.function				= function;
			this.statisticsInputTime = statisticsInputTime;
			this.statisticsClassWidth = statisticsClassWidth;
			this.percentile			= percentile;
		}
		#endregion
		#region PostProcessingDescriptor
		/// <summary>Constructor</summary>
		public PostProcessingDescriptor() : base("PostProcessingDescriptor", DataDescriptorCategory.Recording, 0, 0)
		{
		}
		#endregion

		#region .NET Serialization

		#region ISerializable Constructor.
		/// <summary>Used when .NET deserializes (or inflates) the object</summary>
		public PostProcessingDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Any version other than the current one throws, so older or newer serialized data is
			// rejected, not converted.
			short dataVersion  = info.GetInt16("Version");

			if (dataVersion == version)
			{
				int readFunction = info.GetInt16("Function");
				// This applies the same 0..2 mapping as the stream Read, so all three read paths
				// agree on unknown function codes.
				if (readFunction >= 0 && readFunction <= 2)
				{
					function = (FunctionType)readFunction;
				}
				else
				{
					function = FunctionType.Unknown;
				}
				statisticsInputTime = info.GetInt32("StatisticsInputTime");
				statisticsClassWidth = info.GetInt32("StatisticsClassWidth");
				percentile = info.GetSingle("Percentile");
			}
			else
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'PostProcessingDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
			}
		}

		#endregion
		#endregion

		#region PRIROLOR XML Serialization
		/// <summary>Constructor</summary>
		public PostProcessingDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
      {
         // The base constructor has already consumed its own elements, so the reader is positioned
         // at Version.
         short dataVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");  

         if (dataVersion == version)
         {
				int readFunction = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Function");
				if (readFunction >= 0 && readFunction <= 2)
				{
					function = (FunctionType)readFunction;
				}
				else
				{
					function = FunctionType.Unknown;
				}
				statisticsInputTime = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "StatisticsInputTime");
				statisticsClassWidth = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "StatisticsClassWidth");
				percentile = BKXmlSerializationUtil.ReadElementSingle(xmlReader, "Percentile");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot BKXmlSerialize de-serialize 'PostProcessingDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }
      #endregion

		#region DataLength
		/// <summary>Get length of data</summary>
		protected override short DataLength
		{
			get
			{
				// The base class uses this length for the fixed size of this block's data in the
				// stream record.
				return descriptorDataLength;
			}
		}
		#endregion
	}
}
