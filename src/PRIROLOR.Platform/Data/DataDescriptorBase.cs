/*
 * Base for data descriptors that adds category, group index and index to the named descriptor and
 * implements a binary format of fixed 44-byte records alongside the .NET and BKXml forms.
 * Write(time, entryNumber) starts a record with a type byte, time, entry number, Type, two version
 * bytes, category, group, index and DataLength. That leaves bytes 34 to 41 for subclass data and
 * bytes 42 to 43 for a checksum. Subclasses then call Put methods, which spill into extension
 * records whenever a record fills, and finish with WriteRecord. Reading mirrors this: the caller
 * supplies the first record, Read() parses the header, Get methods cross into later records from
 * stream, and the cursor, buffer, stream and checksum are fields shared by all these calls.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Resources;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.IO;
using PRIROLOR.Platform.Utility;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Data
{
    [Serializable]
    public abstract class DataDescriptorBase : DescriptorBase, IDataDescriptor
    {
        #region Constants
        /// <summary>
        /// Every binary record, first or extension, is exactly this many bytes long.
        /// </summary>
        public const int DescriptorRecordLength = 44;
        protected const byte dataDescriptorVersion = 1;
        /// <summary>
        /// 42: start of the 2-byte checksum that ends each record.
        /// </summary>
        private const int checkSumPosition = DescriptorRecordLength - 2;

        // Positions and size of various fields in the descriptor record:
        private const int versionPosition = 8 * 3 + 1;      // 25: three 8 byte representation values and first byte of descriptor
        private const int valueFieldSize = 8;               // Value field is 8 bytes (remember first byte is a record type )
        private const int valueFieldSizeOfExtension = DescriptorRecordLength - 3;   // Extension record is all of the last
                                                                                    // value field + checksum + type byte
        #endregion

        #region Fields

        [CLSCompliant(false)]
        protected DataDescriptorCategory category;

        [CLSCompliant(false)]
        protected int groupIndex;
        [CLSCompliant(false)]
        protected int index;

        /// <summary>
        /// Source or target of the records; the public Read and Write set it before any Get or Put
        /// that may cross into another record.
        /// </summary>
        protected Stream stream;

        /// <summary>
        /// Byte 0 of a record. In the first record it holds the number of extension records that
        /// follow; in an extension record it holds the number still to come after that record, with
        /// the high bit set.
        /// </summary>
        protected byte recordType;
        protected short checkSum;
        protected byte[] byteArray;
        /// <summary>
        /// Cursor into byteArray for the next Get or Put; it is 1 after moving into an extension
        /// record, because byte 0 is the type.
        /// </summary>
        protected int position;
        /// <summary>
        /// The data length stored in the header, as read back by Read().
        /// </summary>
        protected short readDataLength;

        #endregion
        #region Methods

        #region Clone method
        public abstract override object Clone();

        /// <summary>
        /// Number of bytes the subclass writes after the header. It must equal what the subclass's
        /// Write puts, because the extension count in the header is derived from it before the data
        /// is written.
        /// </summary>
        protected abstract short DataLength { get; }
        #endregion Clone method

        #region Serialization methods
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Save our data

			base.GetObjectData(info, context);

			info.AddValue("DataDescriptorVersion", dataDescriptorVersion);

			info.AddValue("Category", (int)category);
			info.AddValue("GroupIndex", groupIndex);
			info.AddValue("Index", index);
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Save our data

			base.BKXmlSerialize(xmlTextWriter);

			// The BKXmlTextReader constructor reads these elements in this order, right after the
			// DescriptorBase elements and before any subclass elements.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DataDescriptorVersion", dataDescriptorVersion);

			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Category", (int)category);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "GroupIndex", groupIndex);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Index", index);
		}
		#endregion Serialization methods
		#region Equals method
		public override bool Equals(System.Object obj)
		{
			// Equal if the base class members are equal...
			if (!base.Equals(obj))
				return false;

            //...and if the group and index are the same
            DataDescriptorBase d = (DataDescriptorBase)obj;

            // base.Equals has already ruled out null, other runtime types and different names, so
            // the cast succeeds and only these three fields remain to compare.
            if (category != d.category)
                return false;

            if (groupIndex != d.groupIndex)
                return false;

            if (index != d.index)
                return false;

            return true;
        }
        #endregion Equals method

        #region GetHashCode
        public override int GetHashCode()
		{
			// Based only on the name, which is consistent with Equals because equal descriptors
			// have equal names.
			return base.GetHashCode();
		}
		#endregion

        #region Public Methods
        public virtual DataDescriptorCategory Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }

        public virtual int GroupIndex
        {
            get
            {
                return groupIndex;
            }
            set
            {
                groupIndex = value;
            }
        }

        public virtual int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }
        #endregion Public Methods

        #region Serialization methods
        /// <summary>
        /// byteArray must hold the first record already read from stream. This parses only the
        /// header, checks that record's checksum, and always returns false (not end of file).
        /// </summary>
        public virtual bool Read(Stream stream, byte[] byteArray)
        {
            this.stream = stream;
            this.byteArray = byteArray;

            Read();

            // Calculate check sum and compare to file
            CalculateCheckSum();
            CheckSumCheck();

            // End of file test
            return (false);
        }

        /// <summary>
        /// Produces a header-only record; AnalysisDescriptor and ApplicationDataDescriptor override
        /// this and put their fields between these two calls.
        /// </summary>
        public virtual void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;
            Write(time, entryNumber);

            WriteRecord();
        }
        #endregion Serialization methods
		#endregion

		#region Constructors
		public DataDescriptorBase(string name, DataDescriptorCategory category, int groupIndex, int index)
			: base(name)
		{
			this.category = category;
			this.groupIndex = groupIndex;
			this.index = index;
		}

		#region Serialize Constructor
		public DataDescriptorBase(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Get our saved data

			byte version = info.GetByte("DataDescriptorVersion");

			// Only data descriptor version 1 is accepted; any other value throws.
			if (version == DataDescriptorBase.dataDescriptorVersion)
			{
				category = (DataDescriptorCategory)info.GetInt32("Category");
				groupIndex = info.GetInt32("GroupIndex");
				index = info.GetInt32("Index");
			}
			else
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'DataDescriptorBase' object - expected version: {0}, serialized data has version: {1}",
					DataDescriptorBase.dataDescriptorVersion, version));
		}
		#endregion Serialize Constructor
		#region  BKXmlSerializable Constructor
		public DataDescriptorBase(BKXmlTextReader xmlReader)
			: base(xmlReader)
		{

			// Get our saved data

			byte version = BKXmlSerializationUtil.ReadElementByte(xmlReader, "DataDescriptorVersion");
			
			if (version == DataDescriptorBase.dataDescriptorVersion)
			{
				category = (DataDescriptorCategory)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Category");
				groupIndex = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "GroupIndex");
				index = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Index");
			}
			else
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'DataDescriptorBase' object - expected version: {0}, serialized data has version: {1}",
					DataDescriptorBase.dataDescriptorVersion, version));
		}
		#endregion  BKXmlSerializable Constructor
		#endregion

		#region Serialization methods

		#region Read method
		//
		// Bytes used to store data
		//
		protected void Read()
        {
            // Reads the type from byte 0, then jumps to byte 25. The time, entry number and Type
            // stored at bytes 1 to 24 are not read into fields here.
            position = 0;

            recordType = GetByte();

            position = versionPosition;

            byte version = GetByte();

            // Byte 25 is checked against DescriptorBase's version and byte 26 against this class's
            // version. Write puts dataDescriptorVersion in both, and the two constants agree while
            // both are 1.
            if (version == DescriptorBase.descriptorVersion)
            {
                //
                // Read descriptor version 1 data (for all descriptor types
                //
                byte version2 = GetByte();

                if (version2 == DataDescriptorBase.dataDescriptorVersion)
                {
                    // Category is at byte 27, group index at 28, index at 30 and data length at
                    // 32, which leaves position at 34 for subclass data.
                    category = (DataDescriptorCategory)GetByte();
                    groupIndex = GetInt16();
                    index = GetInt16();
                    readDataLength = GetInt16();
                }
                else
                    throw new SerializationException(
                        string.Format("Cannot .NET de-serialize 'DataDescriptorBase' object - expected version: {0}, serialized data has version: {1}",
                        DataDescriptorBase.dataDescriptorVersion, version2));
            }

            else
                throw new SerializationException(
                    string.Format("Cannot .NET de-serialize 'DescriptorBase' object - expected version: {0}, serialized data has version: {1}",
                    DescriptorBase.descriptorVersion, version));


        }
        #endregion Read method
        #region Write method
        //
		// Bytes used to store data
		//
		protected void Write(long time, long entryNumber)
		{
			// A fresh, zeroed buffer for each Write, so unused bytes of the first record before
			// the checksum stay zero.
			byteArray = new byte [DataDescriptorBase.DescriptorRecordLength];

            position = 0;

            // Computed before any subclass data is put, because byte 0 must already hold the
            // extension count when the first record is flushed.
            recordType = NumberOfExtensionRecords();

            PutByte(recordType);

            PutInt64(time);
            PutInt64(entryNumber);
            PutInt64(this.Type);

			PutByte(DataDescriptorBase.dataDescriptorVersion);
			// The second of two version bytes at 25 and 26; Read() checks them against
			// DescriptorBase.descriptorVersion and dataDescriptorVersion respectively.
			PutByte(DataDescriptorBase.dataDescriptorVersion);

			// Save for all descriptor types
			PutByte((byte)category);
			// Group index and index are stored in 16 bits, so for example 40000 comes back as
			// -25536; category keeps only its low byte.
			PutInt16((short)groupIndex);
			PutInt16((short)index);
			PutInt16(this.DataLength);
		}
		#endregion Write method
		#region Get methods
		/// <summary>
		/// Copies tempArray from pos onward out of the current record. When the data area ending at
		/// byte 41 runs out, it checks that record's checksum, loads the next 44 bytes from stream,
		/// skips the type byte and recurses. Example: a 6-byte read at position 38 takes 4 bytes,
		/// loads a record, then takes 2 bytes from positions 1 and 2.
		/// </summary>
		protected void GetByteArray(ref byte[] tempArray, int pos)
		{
			int spaceAvaiable = this.RecordSpaceAvailable();
			int bytesNeeded = tempArray.Length - pos;
			if (spaceAvaiable >= bytesNeeded)
			{
				for (int i = 0; i < bytesNeeded; i++)
				{
					tempArray[pos + i] = byteArray[position + i];
				}
				position += bytesNeeded;
			}
			else
			{
				if (spaceAvaiable > 0)
				{
					for (int i = 0; i < spaceAvaiable; i++)
					{
						tempArray[pos + i] = byteArray[position + i];
					}

					this.CalculateCheckSum();
					this.CheckSumCheck();

					// A short read means the record chain ended early; subclass Read methods treat
					// this InvalidOperationException as end of file.
					int len = stream.Read(byteArray, 0, DataDescriptorBase.DescriptorRecordLength);
					if (len != DataDescriptorBase.DescriptorRecordLength)
						throw new InvalidOperationException("End of file found during read of " + name + " descriptor");

					// Byte 0 of the new record is its type byte, so data resumes at 1; the type
					// byte is not checked here.
					this.position = 1;

					GetByteArray(ref tempArray, pos + spaceAvaiable);
				}
				else
				{
					// The data area was already used up, so the record switch happens before
					// anything is copied.
					this.CalculateCheckSum();
					this.CheckSumCheck();

					int len = stream.Read(byteArray, 0, DataDescriptorBase.DescriptorRecordLength);
					if (len != DataDescriptorBase.DescriptorRecordLength)
						throw new InvalidOperationException("End of file found during read of " + name + " descriptor");
					this.position = 1;
					GetByteArray(ref tempArray, pos);

				}
			}
		}

		protected bool GetBoolean()
		{
			bool ret;

			int Len = 1;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			byte data = tempArray[0];

			// Any nonzero byte reads as true.
			ret = (data != 0);

			return ret;
		}

		protected byte GetByte()
		{
			int Len = 1;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			return tempArray[0];
		}

		protected Int16 GetInt16()
		{
			int Len = 2;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			// Decoded in the machine's byte order, the same BitConverter order the Put methods use
			// when writing.
			return System.BitConverter.ToInt16(tempArray, 0);
		}

		protected Int32 GetInt32()
		{
			int Len = 4;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			return System.BitConverter.ToInt32(tempArray, 0);
		}

		protected Int64 GetInt64()
		{
			int Len = 8;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			return System.BitConverter.ToInt64(tempArray, 0);
		}

		protected float GetFloat()
		{
			int Len = 4;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			return System.BitConverter.ToSingle(tempArray, 0);
		}
		protected double GetDouble()
		{
			int Len = 8;
			byte[] tempArray = new byte[Len];
			GetByteArray(ref tempArray, 0);

			return System.BitConverter.ToDouble(tempArray, 0);
		}

		protected string GetString()
		{
			// A length of zero or less yields an empty string without reading any character bytes.
			int len = this.GetInt32();
			if (len > 0)
			{
				// Strings are stored as UTF-16, two bytes per char (Marshal.SystemDefaultCharSize is 1
				// on Mono under Unix, so it cannot give the size here)
				long requiredBytes = (long)sizeof(char) * len;
				// This is an upper bound on readable bytes: the rest of this record plus whatever
				// is left in a seekable stream. Continuation records also spend bytes on type and
				// checksum, so the check rejects only lengths that cannot fit at all, and an
				// unseekable stream skips the stream part.
				long availableBytes = this.RecordSpaceAvailable();
				if (stream != null && stream.CanSeek)
					availableBytes += stream.Length - stream.Position;
				// Example: a stored length of 2,000,000,000 needs 4,000,000,000 bytes, which is
				// over int.MaxValue, so this throws before allocating; subclass Read methods
				// report that as end of file.
				if (requiredBytes > int.MaxValue || (stream != null && stream.CanSeek && requiredBytes > availableBytes))
					throw new InvalidOperationException("End of file found during read of " + name + " descriptor");

				int totalLenInByte = (int)requiredBytes;
				byte[] tempArray = new byte[totalLenInByte];
				GetByteArray(ref tempArray, 0);

				// len is above zero here, so tempArray[0] exists, and the bytes are read as len
				// UTF-16 code units in the order PutString wrote them.
				unsafe
				{
					// pin the byte buffer so a pointer to it may be had
					fixed (byte* pArray = &tempArray[0])
					{
						// copy raw bytes to a string
						return Marshal.PtrToStringUni(new IntPtr(pArray), len);
					}
				}
			}
			else
				return "";
		}
		#endregion Get methods
		#region helper method
		/// <summary>
		/// Bytes left before the checksum at 42, or 0 once position reaches it. Example: position
		/// 34 after the header gives 8.
		/// </summary>
		private int RecordSpaceAvailable()
		{
			int ret;
			if (position >= (DataDescriptorBase.DescriptorRecordLength - 2))
				ret = 0;
			else
				ret = (DataDescriptorBase.DescriptorRecordLength - 2) - position;

			return ret;
		}
		#endregion
		#region Put methods
		/// <summary>
		/// Mirror of GetByteArray. It fills the current record up to byte 41, then WriteRecord
		/// checksums and writes it, byte 0 becomes the extension marker, and copying resumes at
		/// byte 1 of the same buffer. Bytes of the previous record beyond the new data stay in that
		/// buffer.
		/// </summary>
		protected void PutByteArray(byte[] tempArray, int pos)
		{
			int spaceAvaiable = this.RecordSpaceAvailable();
			int bytesToCopy = tempArray.Length - pos;
			if (spaceAvaiable >= bytesToCopy)
			{
				for (int i = 0; i < bytesToCopy; i++)
				{
					this.byteArray[position + i] = tempArray[pos + i];
				}
				position += bytesToCopy;
			}
			else
			{
				if (spaceAvaiable > 0)
				{
					for (int i = 0; i < spaceAvaiable; i++)
					{
						this.byteArray[position + i] = tempArray[pos + i];
					}

					this.WriteRecord();
					// Counts down the remaining extension records and sets the high bit: with 2
					// extensions the first record carries 2, the next carries 0x81 and the last
					// carries 0x80.
					this.recordType = (byte)((this.recordType - 1) | 0x80);
					this.byteArray[0] = this.recordType;			// Put extension flag and number of extension descriptors
                    this.position = 1;

					PutByteArray(tempArray, pos + spaceAvaiable);
				}
				else
				{
					// The record was full before this value, so it is flushed before anything is
					// copied.
					this.WriteRecord();
					this.recordType = (byte)((this.recordType - 1) | 0x80);
					this.byteArray[0] = this.recordType;			// Put extension flag and number of extension descriptors
					this.position = 1;

					PutByteArray(tempArray, pos);
				}
			}
		}

		protected void PutBoolean(bool data)
		{
			byte tempData;
			byte[] tempArray = new byte[1];

			tempData = (byte)(data ? 1 : 0);

			tempArray[0] = tempData;
			PutByteArray(tempArray, 0);
		}

		protected void PutByte(byte data)
		{
			byte[] tempArray = new byte[1];
			tempArray[0] = data;
			PutByteArray(tempArray, 0);
		}

		protected void PutInt16(Int16 data)
		{
			byte[] tempArray = System.BitConverter.GetBytes(data);
			PutByteArray(tempArray, 0);
		}

		protected void PutInt32(Int32 data)
		{
			byte[] tempArray = System.BitConverter.GetBytes(data);
			PutByteArray(tempArray, 0);
		}

		protected void PutInt64(Int64 data)
		{
			byte[] tempArray = System.BitConverter.GetBytes(data);

			PutByteArray(tempArray, 0);
		}

		protected void PutFloat(float data)
		{
			byte[] tempArray = System.BitConverter.GetBytes(data);

			PutByteArray(tempArray, 0);
		}

		protected void PutDouble(double data)
		{
			byte[] tempArray = System.BitConverter.GetBytes(data);

			PutByteArray(tempArray, 0);
		}

		protected void PutString(string data)
		{
			// A null string throws here. The length goes out as an Int32 character count and the
			// characters follow at two bytes each, so "ab" takes 4 bytes and then 4 more.
			int len = data.Length;
			char[] charArray = data.ToCharArray();
			PutInt32(len);
			if (len > 0)
			{
				// Strings are stored as UTF-16, two bytes per char (Marshal.SystemDefaultCharSize is 1
				// on Mono under Unix, so it cannot give the size here)
				int totalLenInByte = sizeof(char) * len;
				byte[] tempArray = new byte[totalLenInByte];

				unsafe
				{
					// pin the byte buffer so a pointer to it may be had
					fixed (byte* pArray = &tempArray[0])
					{
						// Copies len chars, that is 2 * len bytes, which fills tempArray exactly.
						Marshal.Copy(charArray, 0, new IntPtr(pArray), len);
					}
				}

				PutByteArray(tempArray, 0);
			}
		}
		#endregion Put methods
		#region Check Sum methods
		#region CalculateCheckSum method
		/// <summary>
		/// For a 44-byte record this sums bytes 0 to 41. The largest possible sum, 42 * 255 =
		/// 10710, fits in a short, so the value does not wrap.
		/// </summary>
		protected void CalculateCheckSum()
		{
			checkSum = 0;

			// Skip checksum field

			int len = this.byteArray.Length - 2;

			for (int i = 0; i < len; i++)
			{
				checkSum += byteArray[i];
			}
		}
		#endregion CalculateCheckSum method
		#region CheckSumCheck method
		protected void CheckSumCheck()
		{
			// The stored checksum at bytes 42 and 43; CalculateCheckSum must have run on the same
			// buffer first.
			short savedCheckSum = System.BitConverter.ToInt16(byteArray, DataDescriptorBase.checkSumPosition);
			if (savedCheckSum != checkSum)
				throw new InvalidOperationException("The check sum of the " + this.name + " descriptor is incorrect");

		}
		#endregion CheckSumCheck method
        #region PutCheckSum method
		/// <summary>
		/// Writes checkSum into bytes 42 and 43; WriteRecord calls this right after
		/// CalculateCheckSum.
		/// </summary>
		protected void PutCheckSum()
		{
			byte[] checkSumBytes = System.BitConverter.GetBytes(checkSum);

			checkSumBytes.CopyTo(this.byteArray, DataDescriptorBase.checkSumPosition);
		}
        #endregion PutCheckSum method
        #endregion Check Sum methods
        #region private methods

        //----------------------------------------------------------------------------------
        // number of extension records
        //----------------------------------------------------------------------------------
        private byte NumberOfExtensionRecords()
        {
            // Example: DataLength 4 fits the first record's 8 free bytes, so the count is 0.
            // DataLength 22 gives (22 - 8 - 1) / 41 + 1 = 1, 49 gives 1 and 50 gives 2, because
            // each extension carries 41 data bytes.
            if (DataLength <= valueFieldSize)
            {
                return (0);
            }
            // Number of bytes that will fit in the extension descriptor
            // substract by 8 because we don't count the length of the 
            // 64-bit record value
            // Substract by one because we also don't know the type (which takes another byte)
            int bytes_in_extension = valueFieldSizeOfExtension;

            // Number of extension records will be:
            return ((byte)((DataLength - valueFieldSize - 1) / bytes_in_extension + 1));
        }
        #region WriteRecord method
        /// <summary>
        /// Fills in the checksum for the current buffer and writes all 44 bytes. PutByteArray calls
        /// it for each full record, and each Write calls it once more for the last record.
        /// </summary>
        protected void WriteRecord()
		{
            // Calculate and put check sum
			CalculateCheckSum();
			PutCheckSum();

            // Write record
            stream.Write(byteArray, 0, byteArray.Length);
        }
        #endregion WriteRecord method
        #endregion private methods
        #endregion Serialization methods
    }
}
