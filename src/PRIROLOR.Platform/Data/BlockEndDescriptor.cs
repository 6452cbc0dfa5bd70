/*
 * Reads and writes a record that carries nothing of its own but a version number, in three forms:
 * a binary record through Write and Read, XML through BKXmlSerialize and the XML reader
 * constructor, and .NET serialization through GetObjectData and the SerializationInfo constructor.
 * Each reader compares the stored version with the constant and throws SerializationException on a
 * mismatch. The binary path sets the stream, lets the base Write(time, entryNumber) start the
 * record, puts the version and ends with WriteRecord.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Marks the end of a block. The only payload is the version.
    /// </summary>
    [Serializable]
    public class BlockEndDescriptor : DataDescriptorBase, IDataDescriptor, ISerializable, IBKXmlSerializable
    {
        /// <summary>
        /// Returned by Type, so the binary stream can tell this record kind apart from others.
        /// </summary>
        public const long DescriptorType = 5;

        /// <summary>
        /// Only the 2-byte version follows the common header.
        /// </summary>
        private const short descriptorDataLength = 2; //sizeof(version) in bytes

        /// <summary>
        /// Every reader accepts only this value, so raising it makes stored version 1 records
        /// unreadable unless the readers also handle them.
        /// </summary>
        protected const short version = 1;

        /// <summary>
        /// The assigned fields belong to the base class; chaining to this() first fixes the base
        /// name.
        /// </summary>
        public BlockEndDescriptor(DataDescriptorCategory category, int groupIndex, int index) : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
        }

        /// <summary>
        /// Category and the two indices are all the state this class carries, so this copy is
        /// complete.
        /// </summary>
        public override object Clone()
        {
            return new BlockEndDescriptor(category, groupIndex, index);
        }

        public BlockEndDescriptor() : base("BlockEndDescriptor", DataDescriptorCategory.SignalGroup, 0, 0)
        {
        }

        /// <summary>
        /// The base data goes first and then the "Version" key, which must keep the spelling the
        /// deserializing constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Version", version);
        }

        /// <summary>
        /// There are no fields to read. The only check is the version.
        /// </summary>
        public BlockEndDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {    
            short version = info.GetInt16("Version");
            if (version == BlockEndDescriptor.version)
            {
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'BlockEndDescriptor' object - expected version: {0}, serialized data has version: {1}", BlockEndDescriptor.version, version));
            }
        }

        /// <summary>
        /// The base constructor consumes the base elements first, so the Version element must
        /// follow them, as BKXmlSerialize writes it.
        /// </summary>
        public BlockEndDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
        {
            short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");
            if (version == BlockEndDescriptor.version)
            {
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'BlockEndDescriptor' object - expected version: {0}, serialized data has version: {1}", BlockEndDescriptor.version, version));
            }
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
        }

        /// <summary>
        /// There are no fields of its own, so equality is the base comparison alone.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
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
        /// Returns true if even the version cannot be read. Returns false after the checksum
        /// passes.
        /// </summary>
        public override bool Read(Stream stream, byte[] byteArray)
        {
            this.stream = stream;
            this.byteArray = byteArray;

            // Loads the raw record into the buffer before GetInt16 consumes it.
            Read();

            short actualVersion;
            try
            {
                actualVersion = GetInt16();
            }
            catch (InvalidOperationException)
            {
                // A record too short to hold the version surfaces as InvalidOperationException and
                // is reported by returning true instead of throwing.
                return true;
            }

            // This check is outside the try, so a wrong version throws instead of being reported
            // through the return value.
            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'BlockEndDescriptor' object - expected version: {0}, serialized data has version: {1}", BlockEndDescriptor.version, actualVersion));
            }

            // The checksum is checked only after the version has been consumed, so the whole
            // payload is covered.
            CalculateCheckSum();
            CheckSumCheck();

            return false;
        }

        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;

            Write(time, entryNumber);

            // These 2 bytes are the whole payload and must match descriptorDataLength.
            PutInt16(version);

            WriteRecord();
        }

        protected override short DataLength
        {
            get
            {
                // Fixed at 2 bytes, since no field of variable size is written.
                return descriptorDataLength;
            }
        }
    }
}
