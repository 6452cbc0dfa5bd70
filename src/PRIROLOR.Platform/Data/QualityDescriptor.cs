///<summary>Contains a definition of data descriptors</summary>
namespace PRIROLOR.Platform.Data
{
   using System;
   using System.Runtime.Serialization;
   using System.IO;
	using System.Xml;

   using PRIROLOR.Platform.Utility;
   using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

   /// <summary>Indicates quality informations about data logged</summary>
   [Serializable()]
   public class QualityDescriptor : DataDescriptorBase, IDataDescriptor, IDescriptor, ICloneable, ISerializable, IBKXmlSerializable
   {
		/// <summary>Return the type for this descriptor</summary>
		public const long DescriptorType = 11;

      /// <summary>Data length for this block</summary>
      private const short descriptorDataLength = 2 + 2 * 1 + 4;

      /// <summary>Current version for this descriptor</summary>
      protected const short version = 1;

      /// <summary>Instant overload</summary>
      private bool instantOverLoad;

      /// <summary>Latched overload</summary>
      private bool latchedOverLoad;

      /// <summary>Reasons for bad quality</summary>
      private QualityDescriptorReasons reasons;

      /// <summary>Make a clone of the object</summary>
      public override object Clone()
      {
         // Copies category, groupIndex and index from the base, plus the two overload flags and
         // the reasons value. The constructor it calls chains through the parameterless one, so
         // the base name and defaults come from there.
         return new QualityDescriptor(category, groupIndex, index, instantOverLoad, latchedOverLoad, reasons);
      }
      #region IDataDescriptor Member
      #region .NET Serialization
         #region ISerializable Members

      /// <summary>Used when .NET serializes the object</summary>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         // Base data goes into info first, because the deserialization constructor calls
         // base(info, context) before it reads Version, so both sides keep the same layering.
         base.GetObjectData(info, context);

         // Version
         info.AddValue("Version", version);
         info.AddValue("InstantOverLoad", instantOverLoad);
         info.AddValue("LatchedOverLoad", latchedOverLoad);
			// Reasons is stored here as the enum value and read back in the deserialization
			// constructor with GetInt32 and a cast to QualityDescriptorReasons.
			info.AddValue("Reasons", reasons);
      }
         #endregion
      #endregion
      #region PRIROLOR XML Serialization
      /// <summary>Serialize PRIROLOR style</summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
         // Version
         base.BKXmlSerialize(xmlTextWriter);
         // The XML constructor reads Version, InstantOverLoad, LatchedOverLoad and Reasons in this
         // same order after the base part, so reordering these writes breaks reading.
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "InstantOverLoad", instantOverLoad);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "LatchedOverLoad", latchedOverLoad);
			// Written as an int so that ReadElementInt32 in the XML constructor can read it and
			// cast it back to QualityDescriptorReasons.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Reasons", (int)reasons);
      }
      #endregion
      #region Equals

      /// <summary>Test equality</summary>
      public override bool Equals(object obj)
      {
         if (!base.Equals(obj))
         {
            return false;
         }

         // Reached only when base.Equals(obj) is true. From here all three payload fields must
         // match, and the first difference returns false.
         QualityDescriptor test = (QualityDescriptor)obj;
         if (instantOverLoad != test.instantOverLoad)
         {
            return false;
         }
         if (latchedOverLoad != test.latchedOverLoad)
         {
            return false;
         }
			if (reasons != test.reasons)
			{
				return false;
			}

         return true;
      }

      /// <summary>Get hash code for this object</summary>
      public override int GetHashCode()
      {
         // Only base state feeds the hash. Equals here is true only when base.Equals is also true,
         // so two equal descriptors still share a hash code; descriptors that differ only in flags
         // or reasons collide.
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
         this.stream = stream;
         this.byteArray = byteArray;
         // The stream and buffer fields must be set before this parameterless Read() runs. The
         // GetInt16, GetBoolean and GetInt32 calls below then take the payload that follows.
         Read();
         short dataVersion;
         // An InvalidOperationException from any Get call ends the read with true, meaning the
         // record is not complete yet. Fields read so far stay changed, and the version check and
         // checksum steps are skipped.
         try
         {
            dataVersion = GetInt16();
            // When the version differs, nothing else is read, and the check after the try throws a
            // SerializationException naming both versions.
            if (dataVersion == version)
            {
               // Overload flags
               instantOverLoad = GetBoolean();
               latchedOverLoad = GetBoolean();

					// This "if" is for backward competibility
					if (readDataLength > 4)
					{
						// A record longer than 4 bytes holds the version (2), the two flags (1
						// each) and a 4-byte reasons field, 8 bytes in all as in
						// descriptorDataLength. A 4-byte record ends after the flags.
						reasons = (QualityDescriptorReasons)GetInt32();
					}
					else
					{
						// Older 4-byte records carry no reasons, so the field is set to None
						// instead of keeping a value from an earlier read into this instance.
						reasons = QualityDescriptorReasons.None;
					}
            }
         }
         catch(InvalidOperationException)
         {
            // Thrown if reading was fast than writing (maybe not finished yet)
            return true;
         }
         // dataVersion is assigned on every path that reaches here, because an exception from
         // GetInt16 leaves through the catch.
         if (dataVersion != version)
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'QualityDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }

         // Calculate check sum only if we have read all data (to check equality MUST be called BEFORE ANYTHING else (except reading of course!!!)
         CalculateCheckSum();

         // Check the check sum
         CheckSumCheck();

         // false reports a complete record whose checksum was computed and checked.
         return false;
      }
      #endregion
      #region Write
      /// <summary>Write descriptor to stream</summary>
      public override void Write(Stream stream, long time, long entryNumber)
      {
         this.stream = stream;
         // The base Write(time, entryNumber) call runs before the payload puts. The puts below
         // must stay in the order Read takes them: version, instant flag, latched flag, reasons.
         Write(time, entryNumber);

         // Version of the data
         PutInt16(version);

         // Parameters
         PutBoolean(instantOverLoad);
         PutBoolean(latchedOverLoad);

			// Reasons is always written, so new records have the 8-byte length and Read takes the
			// readDataLength > 4 branch.
			PutInt32((int)reasons);

         // Write record
         WriteRecord();
      }
      #endregion

      #region Properties

		/// <summary>Instant over load</summary>
		public bool InstantOverLoad
		{
			get
			{
				return instantOverLoad;
			}
			set
			{
				instantOverLoad = value;
			}
		}

		/// <summary>Latched over load</summary>
		public bool LatchedOverLoad
		{
			get
			{
				return latchedOverLoad;
			}
			set
			{
				latchedOverLoad = value;
			}
		}

		/// <summary>Reasons</summary>
		public QualityDescriptorReasons Reasons
		{
			get
			{
				return reasons;
			}
			set
			{
				reasons = value;
			}
		}
      #endregion
   #endregion
   #region Constructors

		/// <summary>Constructor</summary>
		public QualityDescriptor(DataDescriptorCategory category, int groupIndex, int index,
			bool instantOverLoad, bool latchedOverLoad, QualityDescriptorReasons reasons)
			: this()
		{
			// this() has already set the base name "QualityDescriptor", category Recording and
			// zero indexes. These assignments then replace category and both indexes.
			this.category			= category;
			this.groupIndex		= groupIndex;
			this.index				= index;
			this.instantOverLoad	= instantOverLoad;
			this.latchedOverLoad	= latchedOverLoad;
			this.reasons			= reasons;
		}

		/// <summary>Constructor</summary>
		public QualityDescriptor(DataDescriptorCategory category, int groupIndex, int index,
			bool instantOverLoad, bool latchedOverLoad) 
			: this(category, groupIndex, index, instantOverLoad, latchedOverLoad, QualityDescriptorReasons.None)
		{
		}
		#endregion
		#region QualityDescriptor
		/// <summary>Constructor</summary>
		public QualityDescriptor() : base("QualityDescriptor", DataDescriptorCategory.Recording, 0, 0)
		{
		}
		#endregion

		#region .NET Serialization

      #region ISerializable Constructor.
      /// <summary>Used when .NET deserializes the object</summary>
      public QualityDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
      {
         // Unlike binary Read, this path has no short form: all three payload entries must be
         // present in info for version 1.
         short dataVersion  = info.GetInt16("Version");

         if (dataVersion == version)
         {
            instantOverLoad = info.GetBoolean("InstantOverLoad");
            latchedOverLoad = info.GetBoolean("LatchedOverLoad");
				reasons = (QualityDescriptorReasons)info.GetInt32("Reasons");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'QualityDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }

      #endregion
      #endregion
      #region PRIROLOR XML Serialization

      /// <summary>Constructor</summary>
      public QualityDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
      {
         short dataVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");  

         // A version other than 1 reads no payload and throws, so only version 1 XML is accepted.
         if (dataVersion == version)
         {
            instantOverLoad = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "InstantOverLoad");  
            latchedOverLoad = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "LatchedOverLoad");
				reasons = (QualityDescriptorReasons)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Reasons");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot BKXmlSerialize de-serialize 'QualityDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }
      #endregion

      #region DataLength
      /// <summary>Get length of data</summary>
      protected override short DataLength
      {
         get
         {
            // 2 + 2 * 1 + 4 = 8 bytes: the version, two one-byte flags and the four-byte reasons.
            return descriptorDataLength;
         }
      }
      #endregion
   }
}
