/*
 * Holds one analysis-type value on top of the category, group and index kept by
 * DataDescriptorBase, and moves it through three formats. These are .NET serialization
 * (GetObjectData and the SerializationInfo constructor), BKXml elements (BKXmlSerialize and the
 * BKXmlTextReader constructor), and the fixed 44-byte binary records handled by Read and Write. In
 * each format the base class writes or reads its own fields first, then this class adds a version
 * short and the analysis type as a short. Readers reject any version other than 1 and turn stored
 * type numbers outside 0..6 into AnalysisType.Unknown. The four data bytes fit in the first
 * record's 8 free bytes, so Write produces a single record with no extensions.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using System.IO;
using PRIROLOR.Platform.Utility;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Data
{
	[Serializable]
	public class AnalysisDescriptor : DataDescriptorBase
	{
		#region Constants
		/// <summary>
		/// Type code that the base Write puts into every binary record header and that the Type
		/// property returns.
		/// </summary>
		public const long DescriptorType = 8;

		// Serialization class version tags
		protected const short version = 1;

		/// <summary>
		/// Bytes this class adds to a binary record: the version short plus the analysis type
		/// short. DataLength returns this, and the base uses it to count extension records; 4 is at
		/// most 8, so the count is zero.
		/// </summary>
		private const short descriptorDataLength = 4;
		#endregion

		#region Fields
		private AnalysisType analysisType;
		#endregion

		#region Methods
		#region Clone
		public override object Clone()
		{
			// The name is not copied, because the constructor chain sets it to the literal
			// "AnalysisDescriptor" again.
			return new AnalysisDescriptor(category, groupIndex, index, analysisType);
		}
		#endregion Clone

		#region Serialization
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Save our data

			base.GetObjectData(info, context);

			info.AddValue("Version", version);

			// Stored as a short so the SerializationInfo constructor can read it back with
			// GetInt16.
			info.AddValue("AnalysisType", (short)analysisType);
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Save our data

			base.BKXmlSerialize(xmlTextWriter);

			// These elements must stay in this order after the base elements, because the
			// BKXmlTextReader constructor reads Version and then AnalysisType.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "AnalysisType", (short)analysisType);
		}
		#endregion

		#region Equals
		public override bool Equals(System.Object obj)
		{
			if (!base.Equals(obj))
				return false;

			// base.Equals has already returned false for null or for a different runtime type, so
			// this cast cannot fail.
			AnalysisDescriptor d = (AnalysisDescriptor)obj;

			if (analysisType != d.analysisType)
				return false;

			return true;

		}
		#endregion

		#region GetHashCode
		public override int GetHashCode()
		{
			// Hashes only the name, so descriptors that differ only in analysis type share a hash
			// code, which still agrees with Equals.
			return base.GetHashCode();
		}
		#endregion

        #region Public Methods
        public override long Type
		{
			get
			{
				return DescriptorType;
			}
		}

		#region Serialization methods
		/// <summary>
		/// byteArray must already hold the first 44-byte record. Read() parses its header, and then
		/// the version and type are taken from byte 34. Returns true when reading hit end of file
		/// and false after a complete, checksum-verified record.
		/// </summary>
		public override bool Read(Stream stream, byte[] byteArray)
		{
			this.stream = stream;
			this.byteArray = byteArray;

			Read();

			short version;
			// Any InvalidOperationException raised by the two reads, including the short-read one
			// from GetByteArray, is reported as end of file.
			try
			{
				version = GetInt16();
				if (version == AnalysisDescriptor.version)
				{
					int iAnalysisType = GetInt16();
					// Stored numbers outside 0..6 become Unknown rather than an undefined enum
					// value; for example 9 reads as Unknown.
					if ((iAnalysisType >= 0) && (iAnalysisType <= 6))
						analysisType = (AnalysisType)iAnalysisType;
					else
						analysisType = AnalysisType.Unknown;
				}
			}
			catch (InvalidOperationException)
			{
				// End of file
				return true;
			}

			// On a version mismatch the type short was never read, and the mismatch throws here
			// after the header has been parsed.
			if (version != AnalysisDescriptor.version)
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'AnalysisDescriptor' object - expected version: {0}, serialized data has version: {1}",
					AnalysisDescriptor.version, version));

			// Verifies the checksum of the record still in byteArray, which for this descriptor is
			// the only record.
			CalculateCheckSum();
			CheckSumCheck();

			return false;
		}

		/// <summary>
		/// The base Write(time, entryNumber) builds the header, the version and type go to bytes 34
		/// to 37, and WriteRecord adds the checksum and writes the 44 bytes to stream.
		/// </summary>
		public override void Write(Stream stream, long time, long entryNumber)
		{
			this.stream = stream;
			Write(time, entryNumber);

			PutInt16(version);
			PutInt16((short)analysisType);

			WriteRecord();
		}
		#endregion
		#endregion Public Methods
		#endregion

		#region Properties
		#region AnalysisType property
		/// <summary>
		/// Tyoe of analysis
		/// </summary>
		public virtual AnalysisType AnalysisType
		{
			get
			{
				return analysisType;
			}
			set
			{
				analysisType = value;
			}
		}
		#endregion AnalysisType property
		#endregion

		#region Constructors
		/// <summary>
		/// Chains to the parameterless constructor so the name gets set, then replaces its default
		/// category, group and index.
		/// </summary>
		public AnalysisDescriptor(DataDescriptorCategory category, int groupIndex, int index,
			AnalysisType analysisType)
			: this()
		{
			this.category = category;
			this.groupIndex = groupIndex;
			this.index = index;
			this.analysisType = analysisType;
		}

		/// <summary>
		/// The literal passed here becomes Name in DescriptorBase; category Other and zero indexes
		/// are only defaults.
		/// </summary>
		public AnalysisDescriptor()
            : base("AnalysisDescriptor", DataDescriptorCategory.Other, 0, 0)
		{
		}

		#region Serialize Constructor
		public AnalysisDescriptor(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Get our saved data

			short version = info.GetInt16("Version");

			// Only version 1 is accepted; any other value throws.
			if (version == AnalysisDescriptor.version)
			{
				int iAnalysisType = info.GetInt16("AnalysisType");
				if ((iAnalysisType >= 0) && (iAnalysisType <= 6))
					analysisType = (AnalysisType)iAnalysisType;
				else
					analysisType = AnalysisType.Unknown;
			}
			else
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'AnalysisDescriptor' object - expected version: {0}, serialized data has version: {1}",
					AnalysisDescriptor.version, version));
			return;
		}
		#endregion Serialize Constructor
		#region  BKXmlSerializable Constructor
		public AnalysisDescriptor(BKXmlTextReader xmlReader)
			: base(xmlReader)
		{
			// Get our saved data

			short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");

			// base(xmlReader) has already consumed the base elements, so Version and AnalysisType
			// must be the next elements.
			if (version == AnalysisDescriptor.version)
			{
				int iAnalysisType = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "AnalysisType");
				if ((iAnalysisType >= 0) && (iAnalysisType <= 6))
					analysisType = (AnalysisType)iAnalysisType;
				else
					analysisType = AnalysisType.Unknown;
			}
			else
				throw new SerializationException(
					string.Format("Cannot BKXmlSerialize de-serialize 'AnalysisDescriptor' object - expected version: {0}, serialized data has version: {1}",
					AnalysisDescriptor.version, version));
			return;
		}
		#endregion  BKXmlSerializable Constructor
		#endregion Constructors

		#region DataLength
		protected override short DataLength
		{
			get
			{
				return descriptorDataLength;
			}
		}
		#endregion DataLength
	}
}
