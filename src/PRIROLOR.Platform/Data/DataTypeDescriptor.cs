/*
 * Describes a data set's element type and shape as a DataType code plus a variable-length array of
 * dimension sizes, and carries them through .NET serialization, BK XML and the binary record
 * format. Each writer puts out version 1, the type as a short, the rank, then one int per
 * dimension. Each reader takes these back in the same order and passes the rank through
 * CheckedRank before allocating the array. The record length depends on the rank, so DataLength is
 * computed rather than fixed, and maxRank keeps it inside a short.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Data
{
    [Serializable]
    public class DataTypeDescriptor : DataDescriptorBase, IDataDescriptor, ISerializable, IBKXmlSerializable
    {
        public const long DescriptorType = 4;

        /// <summary>
        /// Covers the fixed part only: 2 (version) + 2 (data type). DataLength adds 4 for the rank
        /// and 4 per dimension.
        /// </summary>
        private const short descriptorDataLength = 4; //version + datatype in bytes (without array of dimensions) 

        protected const short version = 1;

        /// <summary>
        /// (32767 - 4 - 4) / 4 = 8189 with integer division. Rank 8189 gives 4 + 4 + 32756 = 32764,
        /// while 8190 would give 32768, which no longer fits the short returned by DataLength.
        /// </summary>
        private const int maxRank = (short.MaxValue - descriptorDataLength - 4) / 4; //largest rank whose record length fits in DataLength

        private DataType dataType;
        /// <summary>
        /// The type of data in this data set.
        /// </summary>
        public virtual DataType DataType
        {
            get {
                return dataType;
            }
            set {
                dataType = value;
            } 
        }

        /// <summary>
        /// Starts empty and is replaced only by copies or by freshly allocated arrays.
        /// </summary>
        private int[] dimensions = new int[0];
        /// <summary>
        /// The dimensions of the data.
        /// </summary>
        public virtual int[] Dimensions
        {
            // Returns the stored array itself, so writing into it changes this descriptor.
            get {
                return dimensions;
            }
            // Stores a copy, so later changes to the caller's array do not reach this descriptor.
            // A null value throws NullReferenceException.
            set {
                dimensions = (int[])value.Clone();
            } 
        }

        /// <summary>
        /// Copies the dimensions array as the setter does; a null array throws on Clone.
        /// </summary>
        public DataTypeDescriptor(DataDescriptorCategory category, int groupIndex, int index, DataType dataType, int[] dimensions) : this()
        {
            this.Category = category;
            this.GroupIndex = groupIndex;
            this.Index = index;
            this.dataType = dataType;
            this.dimensions = (int[])dimensions.Clone();
        }

        /// <summary>
        /// Passing dimensions through the constructor gives the copy its own array.
        /// </summary>
        public override object Clone()
        {
            return new DataTypeDescriptor(category, groupIndex, index, dataType, dimensions);
        }

        public DataTypeDescriptor() : base("DataTypeDescriptor", DataDescriptorCategory.SignalGroup, 0, 0)
        {
        }

        /// <summary>
        /// Writes the rank before the dimensions, each dimension under its own key: rank 2 gives
        /// Dimensions0 and Dimensions1.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Version", version);
            info.AddValue("DataType", (short)dataType);

            int rank = dimensions.Length;
            info.AddValue("Rank", rank);

            for (int i = 0; i < rank; ++i)
            {
                info.AddValue("Dimensions" + i.ToString(), dimensions[i]);
            }
        }

        /// <summary>
        /// Starts dimensions empty, then, once the version check passes, reads DataType without a
        /// range check, validates the rank and reads one key per dimension.
        /// </summary>
        public DataTypeDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {    
            dimensions = new int[0];
            short version = info.GetInt16("Version");
            if (version == DataTypeDescriptor.version)
            {
                dataType = (DataType)info.GetInt16("DataType");

                int rank = CheckedRank(info.GetInt32("Rank"));
                dimensions = new int[rank];

                for (int i = 0; i < rank; ++i)
                {
                    dimensions[i] = info.GetInt32("Dimensions" + i.ToString());
                }
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'DataTypeDescriptor' object - expected version: {0}, serialized data has version: {1}", DataTypeDescriptor.version, version));
            }
        }

        /// <summary>
        /// Follows the same steps as the .NET constructor, reading elements in the order
        /// BKXmlSerialize writes them.
        /// </summary>
        public DataTypeDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
        {
            dimensions = new int[0];
            short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");
            if (version == DataTypeDescriptor.version)
            {
                dataType = (DataType)BKXmlSerializationUtil.ReadElementInt16(xmlReader, "DataType");

                int rank = CheckedRank(BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Rank"));
                dimensions = new int[rank];

                for (int i = 0; i < rank; ++i)
                {
                    dimensions[i] = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Dimensions" + i.ToString());
                }
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'DataTypeDescriptor' object - expected version: {0}, serialized data has version: {1}", DataTypeDescriptor.version, version));
            }
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DataType", (short)dataType);

            int rank = dimensions.Length;
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Rank", rank);

            for (int i = 0; i < rank; ++i)
            {
                BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Dimensions" + i.ToString(), dimensions[i]);
            }
        }

        /// <summary>
        /// Compares dimensions by length, then element by element, so [2, 3] equals another [2, 3]
        /// but not [3, 2]. The cast throws InvalidCastException if base.Equals accepts another
        /// type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }

            DataTypeDescriptor d = (DataTypeDescriptor) obj;

            if (this.dataType != d.dataType)
            {
                return false;
            }

            if (this.dimensions.Length != d.dimensions.Length)
            {
                return false;
            }

            for (int i = 0; i < this.dimensions.Length; ++i)
            {
                if (this.dimensions[i] != d.dimensions[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }

        public override long Type
        {
            get
            {
                return DescriptorType;
            }
        }

        /// <summary>
        /// A binary read of the version, the type, the checked rank, then rank ints. An
        /// InvalidOperationException while reading returns true with no further checks. A complete
        /// read ends with the checksum and returns false.
        /// </summary>
        public override bool Read(Stream stream, byte[] byteArray)
        {
            this.stream = stream;
            this.byteArray = byteArray;

            Read();

            short actualVersion;
            try
            {
                actualVersion = GetInt16();

                if (actualVersion == version)
                {
                    dataType = (DataType)GetInt16();

                    int rank = CheckedRank(GetInt32());
                    dimensions = new int[rank];

                    for (int i = 0; i < rank; ++i)
                    {
                        dimensions[i] = GetInt32();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                return true;
            }

            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'DataTypeDescriptor' object - expected version: {0}, serialized data has version: {1}", DataTypeDescriptor.version, actualVersion));
            }

            CalculateCheckSum();
            CheckSumCheck();

            return false;
        }

        /// <summary>
        /// Writes the rank and each dimension after the type, so the bytes after the header match
        /// DataLength for the current array.
        /// </summary>
        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;

            Write(time, entryNumber);
            
            PutInt16(version);

            PutInt16((short)dataType);

            int rank = dimensions.Length;
            PutInt32(rank);

            for (int i = 0; i < rank; ++i)
            {
                PutInt32(dimensions[i]);
            }

            WriteRecord();
        }

        /// <summary>
        /// 4 fixed bytes + 4 for the rank + 4 per dimension: dimensions [3, 5] give 4 + 4 + 8 = 16.
        /// The short cast keeps the true value only while the rank is at most maxRank.
        /// </summary>
        protected override short DataLength
        {
            get
            {
                return (short)(descriptorDataLength + 4 + (4 * dimensions.Length));
            }
        }

        /// <summary>
        /// Rejects negative ranks and ranks above maxRank (8189) with a SerializationException
        /// before any array is allocated. This means new int[rank] never gets a negative or
        /// oversized length from the input.
        /// </summary>
        private static int CheckedRank(int rank)
        {
            if (rank < 0 || rank > maxRank)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot de-serialize 'DataTypeDescriptor' object - rank must be between 0 and {0}, serialized data has rank: {1}", maxRank, rank));
            }
            return rank;
        }
    }
}
