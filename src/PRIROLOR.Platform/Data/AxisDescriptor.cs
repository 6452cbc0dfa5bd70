/*
 * Describes an axis by a first value, a delta, a count and an axis type, and moves these four
 * values through .NET serialization, BK XML and the binary record format in one fixed order. The
 * full constructor accepts only CPB2 and CPB10. The readers instead accept any axis code from 0 to
 * 4 and map other codes to Unknown, and the AxisType setter takes any value. Every reader requires
 * version 1 and throws otherwise. The binary Read returns true if a field read raises
 * InvalidOperationException, and runs the checksum only after a complete read.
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
    public class AxisDescriptor : DataDescriptorBase, IDataDescriptor, ISerializable, IBKXmlSerializable
    {
        /// <summary>
        /// Returned by Type; differs from the averaging (9) and data type (4) descriptors.
        /// </summary>
        public const long DescriptorType = 13;

        /// <summary>
        /// The total of 16 has to match what Write puts out after the header. Change it together
        /// with Write.
        /// </summary>
        private const short descriptorDataLength = 16; //version + firstValue + delta + count + axistype

        protected const short version = 1;

        /// <summary>
        /// Set from the constructor's firstFreqIndex parameter.
        /// </summary>
        private int firstValue;

        /// <summary>
        /// Set from the constructor's noOfBands parameter.
        /// </summary>
        private int count;

        /// <summary>
        /// Set from the constructor's bandsPerOctave parameter.
        /// </summary>
        private int delta;

        private AxisType axisType;

        /// <summary>
        /// Assigns every field first, then checks the axis type. Any type other than CPB2 or CPB10
        /// throws NotImplementedException, so a descriptor of another type cannot be built through
        /// this constructor.
        /// </summary>
        public AxisDescriptor(DataDescriptorCategory category, int groupIndex, int index, AxisType axisType, int firstFreqIndex, int bandsPerOctave, int noOfBands)
            : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
            this.firstValue = firstFreqIndex;
            this.delta = bandsPerOctave;
            this.count = noOfBands;
            this.axisType = axisType;

            if (!(axisType == AxisType.CPB2 || axisType == AxisType.CPB10))
            {
                throw new NotImplementedException("AxisType not implemented");
            }
        }

        /// <summary>
        /// Rebuilds through the checking constructor, passing firstValue, delta and count in the
        /// parameter order it expects. If axisType has since become something other than CPB2 or
        /// CPB10 (via the setter or a reader that produced Unknown), Clone throws
        /// NotImplementedException.
        /// </summary>
        public override object Clone()
        {
            return new AxisDescriptor(category, groupIndex, index, axisType, firstValue, delta, count);
        }

        /// <summary>
        /// Sets the base name and defaults without the axis type check, so axisType keeps the
        /// enum's zero value until it is set.
        /// </summary>
        public AxisDescriptor() : base("AxisDescriptor", DataDescriptorCategory.SignalGroup, 0, 0)
        {
        }

        /// <summary>
        /// The axis type is stored as short so that the reading constructor can use GetInt16 and
        /// range-check it.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Version", version);

            info.AddValue("FirstValue", firstValue);
            info.AddValue("Delta", delta);
            info.AddValue("Count", count);
            info.AddValue("AxisType", (short)axisType);
        }

        /// <summary>
        /// Accepts only version 1. Axis codes 0 to 4 are kept and any other, e.g. 7, becomes
        /// AxisType.Unknown. Unlike the full constructor, it makes no CPB2/CPB10 check.
        /// </summary>
        public AxisDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {    
            short version = info.GetInt16("Version");
            if (version == AxisDescriptor.version)
            {
                firstValue = info.GetInt32("FirstValue");
                delta = info.GetInt32("Delta");
                count = info.GetInt32("Count");

                short n = info.GetInt16("AxisType");
                if (n >= 0 && n <= 4)
                {
                    axisType = (AxisType)n;
                }
                else
                {
                    axisType = AxisType.Unknown;
                }
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'AxisDescriptor' object - expected version: {0}, serialized data has version: {1}", AxisDescriptor.version, version));
            }
        }

        /// <summary>
        /// The XML reader, using the same element order as BKXmlSerialize, the same version check
        /// and the same Unknown fallback.
        /// </summary>
        public AxisDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
        {
            short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");
            if (version == AxisDescriptor.version)
            {
                firstValue = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "FirstValue");
                delta = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Delta");
                count = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");

                short n = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "AxisType");
                if (n >= 0 && n <= 4)
                {
                    axisType = (AxisType)n;
                }
                else
                {
                    axisType = AxisType.Unknown;
                }
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'AxisDescriptor' object - expected version: {0}, serialized data has version: {1}", AxisDescriptor.version, version));
            }
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "FirstValue", firstValue);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Delta", delta);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", count);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "AxisType", (short)axisType);
        }

        /// <summary>
        /// Compares the four fields after base.Equals has passed. The cast throws
        /// InvalidCastException if base.Equals accepts an object that is not an AxisDescriptor.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }

            AxisDescriptor d = (AxisDescriptor) obj;

            if (this.firstValue != d.firstValue)
            {
                return false;
            }

            if (this.delta != d.delta)
            {
                return false;
            }

            if (this.count != d.count)
            {
                return false;
            }

            if (this.axisType != d.axisType)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the base hash only; the axis fields do not contribute, so descriptors that differ
        /// only in them hash alike.
        /// </summary>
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
        /// A binary read in Write's field order. An InvalidOperationException during the field
        /// reads yields true, with no version or checksum check. Otherwise a wrong version throws,
        /// and a good read runs the checksum and returns false.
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
                    firstValue = GetInt32();
                    delta = GetInt32();
                    count = GetInt32();

                    short n = GetInt16();
                    if (n >= 0 && n <= 4)
                    {
                        axisType = (AxisType)n;
                    }
                    else
                    {
                        axisType = AxisType.Unknown;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                return true;
            }

            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'AxisDescriptor' object - expected version: {0}, serialized data has version: {1}", AxisDescriptor.version, actualVersion));
            }

            CalculateCheckSum();
            CheckSumCheck();

            return false;
        }

        /// <summary>
        /// Writes the header, then the version and the four fields that make up the 16 bytes in
        /// descriptorDataLength, then WriteRecord. Read depends on this exact order.
        /// </summary>
        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;

            Write(time, entryNumber);

            PutInt16(version);

            PutInt32(firstValue);
            PutInt32(delta);
            PutInt32(count);
            PutInt16((short)axisType);

            WriteRecord();
        }

        protected override short DataLength
        {
            get
            {
                return descriptorDataLength;
            }
        }

        public int FirstValue
        {
            get
            {
                return firstValue;
            }
            set
            {
                firstValue = value;
            }
        }

        public int Delta
        {
            get
            {
                return delta;
            }
            set
            {
                delta = value;
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
            }
        }

        /// <summary>
        /// The setter takes any value, including ones the full constructor rejects; after such a
        /// value, Clone throws NotImplementedException.
        /// </summary>
        public AxisType AxisType
        {
            get
            {
                return axisType;
            }
            set
            {
                axisType = value;
            }
        }

        public float GetCenterValue(int index)
        {
            throw new NotImplementedException("GetCenterValue not implemented");
        }

        public int GetIndex(float value)
        {
            throw new NotImplementedException("GetIndex not implemented");
        }

        public float GetUpperValue(int index)
        {
            throw new NotImplementedException("GetUpperValue not implemented");
        }

        public float GetLowerValue(int index)
        {
            throw new NotImplementedException("GetLowerValue not implemented");
        }
    }
}
