/*
 * Holds five averaging settings (detector, time constant, hold type, hold time and a
 * linear/logarithmic flag) and carries them through three formats: .NET ISerializable, the BK XML
 * reader and writer, and a binary record on a Stream. Each writer puts out the base-class data
 * first, then version 1, then the five fields in one fixed order. Each reader runs the matching
 * base routine and then takes the fields back in that same order. Readers reject any other version
 * with a SerializationException. Detector or hold codes outside their range are read back as None
 * rather than failing.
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
    public class AveragingDescriptor : DataDescriptorBase, IDataDescriptor, ISerializable, IBKXmlSerializable
    {
        /// <summary>
        /// Reported through the Type override; the other descriptors here use 13 (axis) and 4 (data
        /// type).
        /// </summary>
        public const long DescriptorType = 9;

        /// <summary>
        /// Adds up the fields Write puts after the header: 2 (version) + 2 (detector) + 4 (time
        /// constant) + 2 (hold) + 4 (hold time) + 1 (linear) = 15. It has to change together with
        /// Write and Read.
        /// </summary>
        private const short descriptorDataLength = 15; //sizeof(version) + sizeof(detector) + sizeof(timeconstant) + sizeof(Hold) + sizeof(HoldTime) + sizeof(Linear) in bytes

        /// <summary>
        /// Written first by every writer and compared by every reader. Readers accept only an exact
        /// match, so raising it makes data written with 1 unreadable here.
        /// </summary>
        protected const short version = 1;

        private DetectorType detector;
        /// <summary>
        /// The detector used for this data.
        /// </summary>
        public virtual DetectorType Detector
        {
            get {
                return detector;
            }
            set {
                detector = value;
            } 
        }

        private int timeConstant;
        /// <summary>
        /// The averaging time constant.
        /// </summary>
        public virtual int TimeConstant
        {
            get {
                return timeConstant;
            }
            set {
                timeConstant = value;
            } 
        }

        private HoldType hold;
        /// <summary>
        /// Any hold behaviour for this data.
        /// </summary>
        public virtual HoldType Hold
        {
            get {
                return hold;
            }
            set {
                hold = value;
            } 
        }

        private int holdTime;
        /// <summary>
        /// The time in seconds that this data is held for.
        /// </summary>
        public virtual int HoldTime
        {
            get {
                return holdTime;
            }
            set {
                holdTime = value;
            } 
        }

        private bool linear;
        /// <summary>
        /// Flag to show if this data is a linear or logarithmic average.
        /// </summary>
        public virtual bool Linear
        {
            get {
                return linear;
            }
            set {
                linear = value;
            } 
        }

        /// <summary>
        /// Chains to the parameterless constructor for the base name and defaults, then overwrites
        /// category, group index and index. None of the settings are range-checked here.
        /// </summary>
        public AveragingDescriptor(DataDescriptorCategory category, int groupIndex, int index, DetectorType detector, int timeConstant, HoldType hold, int holdTime, bool linear) : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
            this.detector = detector;
            this.timeConstant = timeConstant;
            this.hold = hold;
            this.holdTime = holdTime;
            this.linear = linear;
        }

        /// <summary>
        /// Builds the copy through the full constructor. Base-class state other than category,
        /// group index and index comes from the parameterless constructor's defaults.
        /// </summary>
        public override object Clone()
        {
            return new AveragingDescriptor(category, groupIndex, index, detector, timeConstant, hold, holdTime, linear);
        }

        /// <summary>
        /// Used via this() by the full constructor to set the base name and the signal group
        /// category, with group index 0 and index 0.
        /// </summary>
        public AveragingDescriptor() : base("AveragingDescriptor", DataDescriptorCategory.SignalGroup, 0, 0)
        {
        }

        /// <summary>
        /// Writes base data first, then the version, then the fields. The enums go in as short so
        /// that the reading constructor can fetch them with GetInt16 and range-check them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Version", version);
            info.AddValue("Detector", (short)detector);
            info.AddValue("TimeConstant", timeConstant);
            info.AddValue("Hold", (short)hold);
            info.AddValue("HoldTime", holdTime);
            info.AddValue("Linear", linear);
        }

        /// <summary>
        /// Reads the fields back under the same keys GetObjectData used. A version other than 1
        /// throws before any field is read.
        /// </summary>
        public AveragingDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {    
            short version = info.GetInt16("Version");
            if (version == AveragingDescriptor.version)
            {
                // Detector codes 0 to 6 are kept as they are; any other code, e.g. 9 or -1,
                // becomes DetectorType.None instead of an undefined enum value.
                int n = info.GetInt16("Detector");
                if (n >= 0 && n <= 6)
                {
                    detector = (DetectorType)n;
                }
                else
                {
                    detector = DetectorType.None;
                }

                timeConstant = info.GetInt32("TimeConstant");

                n = info.GetInt16("Hold");
                // Hold uses the same fallback: 0 to 2 are kept, while e.g. 3 becomes
                // HoldType.None.
                if (n >= 0 && n <= 2)
                {
                    hold = (HoldType)n;
                }
                else
                {
                    hold = HoldType.None;
                }

                holdTime = info.GetInt32("HoldTime");
                linear = info.GetBoolean("Linear");
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'AveragingDescriptor' object - expected version: {0}, serialized data has version: {1}", AveragingDescriptor.version, version));
            }
        }

        /// <summary>
        /// The XML counterpart of the .NET constructor. After the base constructor has read its
        /// part, it reads elements in the order BKXmlSerialize writes them, with the same version
        /// check and enum fallbacks.
        /// </summary>
        public AveragingDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
        {
            short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");
            if (version == AveragingDescriptor.version)
            {
                int n = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Detector");
                if (n >= 0 && n <= 6)
                {
                    detector = (DetectorType)n;
                }
                else
                {
                    detector = DetectorType.None;
                }

                timeConstant = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "TimeConstant");

                n = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Hold");
                if (n >= 0 && n <= 2)
                {
                    hold = (HoldType)n;
                }
                else
                {
                    hold = HoldType.None;
                }

                holdTime = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "HoldTime");
                linear = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Linear");
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'AveragingDescriptor' object - expected version: {0}, serialized data has version: {1}", AveragingDescriptor.version, version));
            }
        }

        /// <summary>
        /// Writes base elements, then the version and the fields. The enums are written as short to
        /// match the ReadElementInt16 calls in the XML constructor.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Detector", (short)detector);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "TimeConstant", timeConstant);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Hold", (short)hold);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "HoldTime", holdTime);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Linear", linear);
        }

        /// <summary>
        /// Compares field by field once base.Equals has passed. The cast throws
        /// InvalidCastException if base.Equals ever accepts an object that is not an
        /// AveragingDescriptor.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }

            AveragingDescriptor d = (AveragingDescriptor) obj;

            if (this.detector != d.detector)
            {
                return false;
            }

            if (this.timeConstant != d.timeConstant)
            {
                return false;
            }

            if (this.hold != d.hold)
            {
                return false;
            }

            if (this.holdTime != d.holdTime)
            {
                return false;
            }

            if (this.linear != d.linear)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only the base hash, so the five fields here do not affect it. Equal descriptors
        /// still get equal hashes as long as base.Equals implies equal base hashes.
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
        /// Reads one binary record. It stores the stream and buffer in inherited fields, runs the
        /// parameterless Read(), then takes the version and the fields in Write's order. It returns
        /// true if an InvalidOperationException arises while reading, which skips the version check
        /// and the checksum. It returns false after a full read whose checksum check has run.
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
                    int n = GetInt16();
                    if (n >= 0 && n <= 6)
                    {
                        detector = (DetectorType)n;
                    }
                    else
                    {
                        detector = DetectorType.None;
                    }

                    timeConstant = GetInt32();

                    n = GetInt16();
                    if (n >= 0 && n <= 2)
                    {
                        hold = (HoldType)n;
                    }
                    else
                    {
                        hold = HoldType.None;
                    }

                    holdTime = GetInt32();
                    linear = GetBoolean();
                }
            }
            catch (InvalidOperationException)
            {
                return true;
            }

            // Only reached when no exception was raised, so actualVersion is always assigned here.
            // A mismatched version throws rather than returning true.
            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'AveragingDescriptor' object - expected version: {0}, serialized data has version: {1}", AveragingDescriptor.version, actualVersion));
            }

            // The checksum is computed and checked only after every field has been read.
            CalculateCheckSum();
            CheckSumCheck();

            return false;
        }

        /// <summary>
        /// Emits one binary record: the header via Write(time, entryNumber), then the fields
        /// counted in descriptorDataLength in the order Read consumes them, then WriteRecord.
        /// </summary>
        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;

            Write(time, entryNumber);

            PutInt16(version);

            PutInt16((short)detector);
            PutInt32(timeConstant);
            PutInt16((short)hold);
            PutInt32(holdTime);
            PutBoolean(linear);

            WriteRecord();
        }

        /// <summary>
        /// Fixed at 15 because every field has a fixed size; DataTypeDescriptor computes its length
        /// instead.
        /// </summary>
        protected override short DataLength
        {
            get
            {
                return descriptorDataLength;
            }
        }
    }
}
