using System;
using System.IO;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Marks the entry from which the time given with the descriptor applies (the time axis is
    /// fixed there instead of being counted on in steps of the period). The only payload is the
    /// version; the time and entry number are in the common header.
    /// </summary>
    [Serializable]
    public class FixedTimeDescriptor : DataDescriptorBase, IDataDescriptor
    {
        public const long DescriptorType = 3;

        private const short descriptorDataLength = 2; //sizeof(version) in bytes

        protected const short version = 1;

        public FixedTimeDescriptor(DataDescriptorCategory category, int groupIndex, int index) : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
        }

        public FixedTimeDescriptor() : base("FixedTimeDescriptor", DataDescriptorCategory.Recording, 0, 0)
        {
        }

        public override object Clone()
        {
            return new FixedTimeDescriptor(category, groupIndex, index);
        }

        public override long Type
        {
            get
            {
                return DescriptorType;
            }
        }

        /// <summary>
        /// Returns true if even the version cannot be read. Returns false after the checksum
        /// passes.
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
            }
            catch (InvalidOperationException)
            {
                return true;
            }
            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot de-serialize 'FixedTimeDescriptor' object - expected version: {0}, serialized data has version: {1}", FixedTimeDescriptor.version, actualVersion));
            }
            CalculateCheckSum();
            CheckSumCheck();
            return false;
        }

        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;
            Write(time, entryNumber);
            PutInt16(version);
            WriteRecord();
        }

        protected override short DataLength
        {
            get
            {
                return descriptorDataLength;
            }
        }
    }
}
