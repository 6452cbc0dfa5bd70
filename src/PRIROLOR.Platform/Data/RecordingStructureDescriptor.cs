///<summary>Contains a definition of data descriptors</summary>
namespace PRIROLOR.Platform.Data
{
   using System;
   using System.Runtime.Serialization;
   using System.IO;
	using System.Xml;

   using PRIROLOR.Platform.Utility;
   using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;


   /// <summary>This must be the first data descriptor written to stream</summary>
   [Serializable()]
   public class RecordingStructureDescriptor : DataDescriptorBase, IDataDescriptor, IDescriptor, ICloneable, ISerializable, IBKXmlSerializable
   {
		/// <summary>Return the type for this descriptor</summary>
		public const long DescriptorType = 0;

      /// <summary>Data length for this block</summary>
      private const short descriptorDataLength = 15;

      /// <summary>Current version for this descriptor</summary>
      protected const short version = 1;

      /// <summary>Version number</summary>
      private int recordingVersion;
      
      /// <summary>Data checksum</summary>
      private bool useDataChecksum;

      /// <summary>Number of groups</summary>
      private int numberOfGroups;

      /// <summary>Entries per block defined in starting stream</summary>
      private int entriesPerBlock;

      /// <summary>Make a clone of the object</summary>
      public override object Clone()
      {
         // Copies category, groupIndex, index and the four structure fields. The called
         // constructor chains through the parameterless one for the base name and defaults.
         return new RecordingStructureDescriptor(category, groupIndex, index, recordingVersion, useDataChecksum, numberOfGroups, entriesPerBlock);
      }
      #region IDataDescriptor Member
      #region .NET Serialization
         #region ISerializable Members

      /// <summary>Used when .NET serializes the object</summary>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         // Base data goes first, matching the deserialization constructor, which calls base(info,
         // context) before it reads Version.
         base.GetObjectData(info, context);

         // Version
         info.AddValue("Version", version);
         // The "Version" entry is the descriptor layout version (1). It is separate from
         // RecordingVersion, which holds whatever value the caller set.
         info.AddValue("RecordingVersion", recordingVersion);
         info.AddValue("UseDataChecksum", useDataChecksum);
         info.AddValue("NumberOfGroups", numberOfGroups);
         info.AddValue("EntriesPerBlock", entriesPerBlock);
      }
         #endregion
      #endregion
      #region PRIROLOR XML Serialization
      /// <summary>Serialize PRIROLOR style</summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
         // Version
         base.BKXmlSerialize(xmlTextWriter);
         // The XML constructor reads these elements in this order after the base part: Version,
         // RecordingVersion, UseDataChecksum, NumberOfGroups, EntriesPerBlock.
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "RecordingVersion", recordingVersion);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "UseDataChecksum", useDataChecksum);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "NumberOfGroups", numberOfGroups);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "EntriesPerBlock", entriesPerBlock);
      }
      #endregion
      #region Equals/GetHashCode

      /// <summary>Test equality</summary>
      public override bool Equals(object obj)
      {
         if (!base.Equals(obj))
         {
            return false;
         }

         // Reached only when base.Equals(obj) is true. The four structure fields must then all
         // match, and the first difference returns false.
         RecordingStructureDescriptor test = (RecordingStructureDescriptor)obj;
         if (recordingVersion != test.recordingVersion)
         {
            return false;
         }  
         if (useDataChecksum != test.useDataChecksum)
         {
            return false;
         }  
         if (numberOfGroups != test.numberOfGroups)
         {
            return false;
         }  
         if (entriesPerBlock != test.entriesPerBlock)
         {
            return false;
         }  
         return true;
      }

      /// <summary>Get hash code for this object</summary>
      public override int GetHashCode()
      {
         // The hash comes from the base only. Equals here also requires base.Equals, so equal
         // descriptors keep equal hash codes, and descriptors that differ only in the four fields
         // share one.
         return base.GetHashCode();
      }
      #endregion
      #region Type
      /// <summary>Get type of object (like meter, analog input, virtual object etc.)</summary>
      public override long Type
      {
         // Always 0, the DescriptorType constant of this class.
         get { return DescriptorType; }
      }
      #endregion

      #region Read
      /// <summary>Read the descriptor object</summary>
      public override bool Read(Stream stream, byte[] byteArray)
      {
         this.stream = stream;
         this.byteArray = byteArray;
         // stream and byteArray must be set before this parameterless Read() call. The Get calls
         // below then take the payload after what it reads.
         Read();
         short dataVersion;
         try
         {
			// There is no length-based branch here: a version 1 record always supplies all four
			// fields, in the order Write puts them.
			dataVersion = GetInt16();
			if (dataVersion == version)
			{
				// Parameters
				recordingVersion = GetInt32();
				useDataChecksum = GetBoolean();
				numberOfGroups = GetInt32();
				// If an InvalidOperationException is thrown partway through, the fields already
				// read keep their new values and true is returned below.
				entriesPerBlock = GetInt32();
			}
         }
         catch(InvalidOperationException)
         {
            // Thrown if reading was fast than writing (maybe not finished yet)
            return true;
         }
         // dataVersion is assigned on every path that reaches here, since a failing GetInt16
         // leaves through the catch that returns true.
         if (dataVersion != version)
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'RecordingStructureDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }

         // Calculate check sum only if we have read all data (to check equality MUST be called BEFORE ANYTHING else (except reading of course!!!)
         CalculateCheckSum();

         // Check the check sum
         CheckSumCheck();

         // false reports a complete record whose checksum has been calculated and checked.
         return false;
      }
      #endregion
      #region Write
      /// <summary>Write descriptor to stream</summary>
      public override void Write(Stream stream, long time, long entryNumber)
      {
         this.stream = stream;
         // The base Write(time, entryNumber) runs before the payload. The put order below must
         // match Read: version, recordingVersion, useDataChecksum, numberOfGroups,
         // entriesPerBlock.
         Write(time, entryNumber);

         // Version of the data
         PutInt16(version);

         // Parameters
         PutInt32(recordingVersion);
         // Counted as one byte in the 15-byte descriptorDataLength.
         PutBoolean(useDataChecksum);
         PutInt32(numberOfGroups);
         PutInt32(entriesPerBlock);

         // Write record
         WriteRecord();
      }
      #endregion

      #region Properties

      /// <summary>Version of recording</summary>
      public int RecordingVersion
      {
         get
         {
            return recordingVersion;
         }
         set
         {
            recordingVersion = value;
         }
      }

      /// <summary>Data checksum</summary>
      public bool UseDataChecksum
      {
         get
         {
            return useDataChecksum;
         }
         set
         {
            useDataChecksum = value;
         }
      }

      /// <summary>Number of groups</summary>
      public int NumberOfGroups
      {
         get
         {
            return numberOfGroups;
         }
         set
         {
            numberOfGroups = value;
         }
      }

      /// <summary>Entries per block</summary>
      public int EntriesPerBlock
      {
         get
         {
            return entriesPerBlock;
         }
         set
         {
            entriesPerBlock = value;
         }
      }
      #endregion
   #endregion
   #region Constructors

      /// <summary>Constructor</summary>
      public RecordingStructureDescriptor(DataDescriptorCategory category, int groupIndex, int index, int recordingVersion, bool useDataChecksum, int numberOfGroups, int entriesPerBlock) : this()
      {
         // this() has set the base name "RecordingStructureDescriptor", category Recording and
         // zero indexes. Category and both indexes are replaced here.
         this.category        = category;
         this.groupIndex      = groupIndex;
         this.index           = index;
         this.recordingVersion = recordingVersion;
         this.useDataChecksum  = useDataChecksum;
         this.numberOfGroups = numberOfGroups;
         this.entriesPerBlock = entriesPerBlock;
      }
      #endregion
      #region RecordingStructureDescriptor
      /// <summary>Constructor</summary>
      public RecordingStructureDescriptor() : base("RecordingStructureDescriptor", DataDescriptorCategory.Recording, 0, 0)
      {
      }
      #endregion

      #region .NET Serialization

      #region ISerializable Constructor.
      /// <summary>Used when .NET deserializes the object</summary>
      public RecordingStructureDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
      {
         short dataVersion  = info.GetInt16("Version");

         // Only layout version 1 is accepted; any other value throws before a field is read.
         if (dataVersion == version)
         {
            recordingVersion  = info.GetInt32("RecordingVersion");
            useDataChecksum    = info.GetBoolean("UseDataChecksum");
            numberOfGroups      = info.GetInt32("NumberOfGroups");
            entriesPerBlock     = info.GetInt32("EntriesPerBlock");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'RecordingStructureDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }

      #endregion
      #endregion
      #region PRIROLOR XML Serialization

      /// <summary>Constructor</summary>
      public RecordingStructureDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
      {
         short dataVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");  

         // The same rule holds for XML: version 1 reads the four elements, and any other version
         // throws.
         if (dataVersion == version)
         {
            recordingVersion = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "RecordingVersion");  
            useDataChecksum  = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "UseDataChecksum");
            numberOfGroups    = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "NumberOfGroups");
            entriesPerBlock   = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "EntriesPerBlock");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot BKXmlSerialize de-serialize 'RecordingStructureDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }
      #endregion

      #region DataLength
      /// <summary>Get length of data</summary>
      protected override short DataLength
      {
         get
         {
            // 15 = 2 (version) + 4 (recordingVersion) + 1 (useDataChecksum) + 4 (numberOfGroups) +
            // 4 (entriesPerBlock).
            return descriptorDataLength;
         }
      }
      #endregion
   }
}
