///<summary>Contains a definition of data descriptors</summary>
namespace PRIROLOR.Platform.Data
{
   using System;
   using System.Runtime.Serialization;
   using System.IO;
   using System.Xml;

   using PRIROLOR.Platform.Utility;
   using PRIROLOR.Platform.Utility.DotNETExtensions.System;
   using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

   /// <summary>Describes data coming from devices, files or whatsoever</summary>
   [Serializable()]
   public class TimeAxisDescriptor : DataDescriptorBase, IDataDescriptor, IDescriptor, ICloneable, ISerializable, IBKXmlSerializable
   {
		/// <summary>Return the type for this descriptor</summary>
		public const long DescriptorType = 2;

      /// <summary>Data length for this block - old length</summary>
      private const short descriptorDataLength1 = 2 + 8 + 8;

      /// <summary>Data length for this block</summary>
      private const short descriptorDataLength  = 2 + 8 + 8 + 4 + 1;

      /// <summary>Current version for this descriptor</summary>
      protected const short version = 1;

      /// <summary>Time the data was created first</summary>
      private DateTime startTime;

      /// <summary>Periodtime in seconds</summary>
      private long periodTime;

      /// <summary>TimeZone</summary>
      private int timeZoneIndex = -1;

      /// <summary>Flag to use day light saving time if applicable</summary>
      private bool useDaylightSaving;

      /// <summary>Make a clone of the object</summary>
      public override object Clone()
      {
         // Passes timeZoneIndex as a raw int, so the clone gets the same index, including -1,
         // without a BKTimeZone lookup.
         return new TimeAxisDescriptor(category, groupIndex, index, startTime, timeZoneIndex, useDaylightSaving, periodTime);
      }

      #region IDataDescriptor Member
      #region .NET Serialization
      #region ISerializable Members

      /// <summary>Used when .NET serializes the object</summary>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         base.GetObjectData(info, context);

         // Version
         info.AddValue("Version", version);
         // StartTime goes in as a DateTime here, while Write and BKXmlSerialize store only its
         // Ticks.
         info.AddValue("StartTime", startTime);
         info.AddValue("PeriodTime", periodTime);
         info.AddValue("TimeZoneIndex", timeZoneIndex);
         info.AddValue("UseDaylightSaving", useDaylightSaving);
      }
      #endregion
      #endregion
      #region PRIROLOR XML Serialization

      /// <summary>Serialize PRIROLOR style</summary>
      public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
         // Version
         base.BKXmlSerialize(xmlTextWriter);
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
         // Only Ticks are written, and the XML constructor rebuilds the value with new
         // DateTime(ticks), so the DateTimeKind comes back as Unspecified. Equals still holds,
         // because DateTime != compares ticks alone.
         BKXmlSerializationUtil.WriteElement(xmlTextWriter, "StartTime", startTime.Ticks);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "PeriodTime", periodTime);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "TimeZoneIndex", timeZoneIndex);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "UseDaylightSaving", useDaylightSaving);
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

         // Reached only when base.Equals(obj) is true. Start time, period, time zone index and
         // daylight flag must then all match.
         TimeAxisDescriptor test = (TimeAxisDescriptor)obj;
         if (startTime != test.startTime)
         {
            return false;
         }
         if (periodTime != test.periodTime)
         {
            return false;
         }
         if (timeZoneIndex != test.timeZoneIndex)
         {
            return false;
         }
         if (useDaylightSaving != test.useDaylightSaving)
         {
            return false;
         }
         return true;
      }

      /// <summary>Get hash code for this object</summary>
      public override int GetHashCode()
      {
         // The hash uses base state only. Equals here requires base.Equals too, so equal
         // descriptors still hash alike.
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
         // stream and byteArray must be set before this parameterless Read() call. The Get calls
         // below then read the payload.
         Read();
         short dataVersion;
         try
         {
            dataVersion = GetInt16();
            // The time zone and daylight fields are read only when the record is longer than
            // descriptorDataLength1 (2 + 8 + 8 = 18 bytes); a full record is 23 bytes. On an
            // 18-byte record both fields keep their current values, which on a fresh instance are
            // -1 (no time zone) and false.
            if (dataVersion == version)
            {
               // Start time
               startTime = new DateTime(GetInt64());
               // Period time
               periodTime = GetInt64();

					// This "if" is for backward competibility
					if (readDataLength > descriptorDataLength1)
					{
						// Time zone
                  timeZoneIndex = GetInt32();
						// Use daylight saving
						useDaylightSaving = GetBoolean();
					}
            }
         }
         catch(InvalidOperationException)
         {
            // Thrown if reading was fast than writing (maybe not finished yet)
            return true;
         }
         // dataVersion is assigned on every path that reaches here, since a failing GetInt16
         // leaves through the catch.
         if (dataVersion != version)
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'TimeAxisDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }

         // Calculate check sum only if we have read all data (to check equality MUST be called BEFORE ANYTHING else (except reading of course!!!)
         CalculateCheckSum();

         // Check the check sum
         CheckSumCheck();

         // false reports a complete record whose checksum was calculated and checked. The true
         // returned above means the data ran out before the record was complete.
         return false;
      }
      #endregion
      #region Write
      /// <summary>Write descriptor to stream</summary>
      public override void Write(Stream stream, long time, long entryNumber)
      {
         this.stream = stream;
         // The base Write(time, entryNumber) runs first. The puts must stay in Read's order:
         // version, start ticks, period, time zone index, daylight flag.
         Write(time, entryNumber);

         // Version of the data
         PutInt16(version);

         // Parameters
         PutInt64(startTime.Ticks);
         PutInt64(periodTime);
			// Both trailing fields are always written, so new records are 23 bytes and Read takes
			// the longer branch.
			PutInt32(timeZoneIndex);
			PutBoolean(useDaylightSaving);

         // Write record
         WriteRecord();
      }
      #endregion

		#region Properties

		/// <summary>Start time</summary>
		public DateTime StartTime
      {
         set
         {
            startTime = value;
         }
         get
         {
            return startTime;
         }
      }

		/// <summary>Time zone</summary>
		public BKTimeZone TimeZone
		{
			set
			{
				// The cast to object makes this a reference null check, bypassing any == operator
				// BKTimeZone may define. A null zone is stored as index -1.
				if ((object)value == null)
				{
					timeZoneIndex = -1;

				}
				else
				{
					timeZoneIndex = value.Index;
				}
			}
			get
			{
				// Any negative index means no time zone and returns null. Otherwise the zone is
				// looked up from the stored index on each get, so the descriptor keeps only the
				// index.
				if (timeZoneIndex < 0)
				{
					return null;
				}
				else
				{
					return BKTimeZone.GetTimeZoneByIndex(timeZoneIndex);
				}
			}
		}

		/// <summary>Flag for day light saving usage</summary>
		public bool UseDaylightSaving
		{
			set
			{
				useDaylightSaving = value;
			}
			get
			{
				return useDaylightSaving;
			}
		}

		/// <summary>Periodtime</summary>
		public long PeriodTime
      {
         set
         {
            periodTime = value;
         }
         get
         {
            return periodTime;
         }
      }
      #endregion
   #endregion
   #region Constructors
      /// <summary>Constructor</summary>
      public TimeAxisDescriptor(DataDescriptorCategory category, int groupIndex, int index, 
         DateTime startTime, int timeZoneIndex, bool useDaylightSaving, long periodTime) : this()
      {
         // this() has set the base name "TimeAxisDescriptor", category Recording and zero indexes,
         // and category and indexes are overwritten here. timeZoneIndex is stored as given, with
         // no lookup of the zone.
         this.category  = category;
         this.groupIndex = groupIndex;
         this.index     = index;
         this.startTime = startTime;
         this.periodTime = periodTime;
			this.timeZoneIndex = timeZoneIndex;
			this.useDaylightSaving = useDaylightSaving;
      }

		/// <summary>Constructor</summary>
		public TimeAxisDescriptor(DataDescriptorCategory category, int groupIndex, int index, 
			DateTime startTime, BKTimeZone timeZone, bool useDaylightSaving, long periodTime) : this()
		{
			this.category  = category;
			this.groupIndex = groupIndex;
			this.index     = index;
			this.startTime = startTime;
			this.periodTime = periodTime;
			// Uses the same reference null check as the TimeZone setter: a null zone becomes -1,
			// otherwise its Index is kept.
			if ((object)timeZone == null)
			{
				timeZoneIndex = -1;
			}
			else
			{
				timeZoneIndex = timeZone.Index;
			}
			this.useDaylightSaving = useDaylightSaving;
		}
		#endregion
		#region TimeAxisDescriptor
		/// <summary>Constructor</summary>
		public TimeAxisDescriptor() : base("TimeAxisDescriptor", DataDescriptorCategory.Recording, 0, 0)
		{
		}
		#endregion

		#region .NET Serialization

      #region ISerializable Constructor.
      /// <summary>Used when .NET deserializes the object</summary>
      public TimeAxisDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
      {
         short dataVersion  = info.GetInt16("Version");

         if (dataVersion == version)
         {
            // .NET deserialization requires all four entries for version 1; it has no short form
            // like the 18-byte binary record.
            startTime  = info.GetDateTime("StartTime");
            periodTime = info.GetInt64("PeriodTime");
            timeZoneIndex = info.GetInt32("TimeZoneIndex");
            useDaylightSaving = info.GetBoolean("UseDaylightSaving");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot .NET de-serialize 'TimeAxisDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }
      #endregion
      #endregion
      #region PRIROLOR XML Serialization

      /// <summary>Constructor</summary>
      public TimeAxisDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
      {
         short dataVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");  

         if (dataVersion == version)
         {
            // StartTime is rebuilt from the ticks BKXmlSerialize wrote, so its Kind is Unspecified
            // after reading.
            startTime  = new DateTime(BKXmlSerializationUtil.ReadElementInt64(xmlReader, "StartTime"));
            periodTime = BKXmlSerializationUtil.ReadElementInt64(xmlReader, "PeriodTime");
            timeZoneIndex = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "TimeZoneIndex");
            useDaylightSaving = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "UseDaylightSaving");
         }
         else
         {
            throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(string.Format("Cannot BKXmlSerialize de-serialize 'TimeAxisDescriptor' object - expected version: {0}, serialized data has version: {1}", version, dataVersion));
         }
      }
      #endregion

      #region DataLength
      /// <summary>Get length of data</summary>
      protected override short DataLength
      {
         get
         {
            // 2 (version) + 8 (start ticks) + 8 (period) + 4 (time zone index) + 1 (daylight flag)
            // = 23 bytes. descriptorDataLength1 is the 18-byte form without the last two fields.
            return descriptorDataLength;
         }
      }
      #endregion
   }
}
