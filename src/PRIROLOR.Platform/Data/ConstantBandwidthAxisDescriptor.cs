/*
 * Holds the settings of a constant-bandwidth axis and moves them through three formats: a binary
 * record, XML elements and .NET serialization. Every path puts the version first and then
 * fftLines, span, centerFrequency, transducer, Total and preWeightingType in that order, and every
 * reader throws SerializationException when the version differs from the constant. The binary
 * record has a variable length, because DataLength adds the size of the transducer text to the
 * fixed part. Category and indices are kept and compared by the base class, and Equals adds the
 * numeric fields.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Describes a constant-bandwidth axis by FFT line count, span, centre frequency, transducer
    /// name, total and pre-weighting type.
    /// </summary>
    [Serializable]
    public class ConstantBandwidthAxisDescriptor : DataDescriptorBase, IDataDescriptor, ISerializable, IBKXmlSerializable
    {
        /// <summary>
        /// Returned by Type, so the binary stream can identify this record kind.
        /// </summary>
        public const long DescriptorType = 13;

        /// <summary>
        /// This is the fixed part of the record only. DataLength adds the size of the transducer
        /// text.
        /// </summary>
        private const short descriptorDataLength = 24;  // version( 2 bytes) + fftLines(4bytes) + span(4bytes) + centerFrequency(4bytes) + sizeof(transducer).Length + sizeof(char)*transducer.Length // Total(8bytes) + sizeof(preWeightingType)
        
        /// <summary>
        /// Every reader accepts only this exact value and throws on any other.
        /// </summary>
        protected const short version = 1;

        // cat (-2 bytes), groupIndex (-2 bytes) , index (-2 bytes) is in the DataDescriptorBase Class

        private int fftLines;
        
        /// <summary>
        /// Written as a 4-byte int in the binary record.
        /// </summary>
        private int span;

        /// <summary>
        /// Written as a 4-byte float.
        /// </summary>
        private float centerFrequency;

        /// <summary>
        /// Written as an 8-byte double, after the transducer text. No constructor sets it, so it
        /// starts at 0.
        /// </summary>
        private double total;

        /// <summary>
        /// The only field of variable size, so its length decides the record length.
        /// </summary>
        private string transducer;

        /// <summary>
        /// Kept as a plain short, and no reader limits its range.
        /// </summary>
        private short preWeightingType;

        /// <summary>
        /// Category and indices keep the Group, 0, 0 defaults from this(). Total starts at 0.
        /// </summary>
        public ConstantBandwidthAxisDescriptor(int fftlines, int span, float centerfrequency, string transducer, short preWeightingType) : this()
        {
            this.fftLines = fftlines;
            this.span = span;
            this.centerFrequency = centerfrequency;
            // The reference is stored as given. A null value is accepted here and only fails once
            // DataLength is evaluated.
            this.transducer = transducer;
            this.preWeightingType = preWeightingType;
        }

        public override object Clone()
        {
            // MemberwiseClone copies every field, total and the base fields included, instead of
            // going through a constructor. The copy shares the same transducer string.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Leaves fftLines, span and total at 0 and transducer null until Read or a property fills
        /// them.
        /// </summary>
        public ConstantBandwidthAxisDescriptor() : base("ConstantBandwidthAxisDescriptor", DataDescriptorCategory.SignalGroup, 0, 0)
        {
        }

        /// <summary>
        /// These keys are lower-case apart from Total, unlike the other descriptors. Readers must
        /// use the same spelling.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("version", version);
            info.AddValue("fftLines", this.fftLines);
            info.AddValue("span", this.span);
            info.AddValue("centerFrequency", this.centerFrequency);
            info.AddValue("transducer", this.transducer);
            info.AddValue("Total", this.total);
            info.AddValue("preWeightingType", this.preWeightingType);
        }

        public ConstantBandwidthAxisDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {    
            // This lower-case key must match the one GetObjectData writes.
            short version = info.GetInt16("version");
            if (version == ConstantBandwidthAxisDescriptor.version)
            {
                this.fftLines = info.GetInt32("fftLines");
                this.span = info.GetInt32("span");
                this.centerFrequency = info.GetSingle("centerFrequency");
                this.transducer = info.GetString("transducer");
                // Read as a double, the same type that GetObjectData stored.
                this.total = info.GetDouble("Total");
                this.preWeightingType = info.GetInt16("preWeightingType");
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'AxisDescriptor' object - expected version: {0}, serialized data has version: {1}", ConstantBandwidthAxisDescriptor.version, version));
            }
        }

        /// <summary>
        /// Reads the elements in the order BKXmlSerialize writes them.
        /// </summary>
        public ConstantBandwidthAxisDescriptor(BKXmlTextReader xmlReader) : base(xmlReader)
        {
            // Element names must match BKXmlSerialize exactly, lower case included.
            short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "version");
            if (version == ConstantBandwidthAxisDescriptor.version)
            {
                this.fftLines = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "fftLines");
                this.span = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "span");
                this.centerFrequency = BKXmlSerializationUtil.ReadElementSingle(xmlReader, "centerFrequency");
                this.transducer = BKXmlSerializationUtil.ReadElementString(xmlReader, "transducer");
                this.total = BKXmlSerializationUtil.ReadElementDouble(xmlReader, "Total");
                this.preWeightingType = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "preWeightingType");
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot BKXmlSerialize de-serialize 'AxisDescriptor' object - expected version: {0}, serialized data has version: {1}", ConstantBandwidthAxisDescriptor.version, version));
            }
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // The base elements go first, because base(xmlReader) consumes them before this class
            // reads its own.
            base.BKXmlSerialize(xmlTextWriter);

            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "version", version);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "fftLines", this.fftLines);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "span", this.span);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "centerFrequency", this.centerFrequency);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "transducer", this.transducer);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Total", this.total);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "preWeightingType", this.preWeightingType);
        }

        /// <summary>
        /// The transducer text takes no part in the comparison. Two axes that differ only by
        /// transducer compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(base.Equals(obj)))
            {
                return false;
            }

            // The cast relies on base.Equals having already rejected objects of another kind.
            ConstantBandwidthAxisDescriptor d = (ConstantBandwidthAxisDescriptor)obj;

            // Exact float comparison. A NaN centre frequency never equals itself, so such a
            // descriptor is not equal to its own clone.
            if (this.centerFrequency != d.centerFrequency)
            {
                return false;
            }

            if (this.span != d.span)
            {
                return false;
            }

            if (this.fftLines != d.fftLines)
            {
                return false;
            }

            // Exact double comparison, so totals that differ only by rounding compare unequal.
            if( this.total != d.total )
            {
                return false;
            }

            if( this.preWeightingType != d.preWeightingType )
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Only base fields feed the hash. Objects that compare equal have passed base.Equals
            // and so share it.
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
        /// Returns true on a short record and false after a complete record with a verified
        /// checksum.
        /// </summary>
        public override bool Read(Stream stream, byte[] byteArray)
        {
            this.stream = stream;
            this.byteArray = byteArray;

            // Loads the raw record into the buffer before the Get calls consume it in write order.
            Read();

            short actualVersion;
            try
            {
                actualVersion = GetInt16();

                if (actualVersion == version)
                {
                    this.fftLines = GetInt32();
                    this.span = GetInt32();
                    this.centerFrequency = GetFloat();
                    // The text sits between the float and the double, where Write put it.
                    this.transducer = GetString();
                    this.total = GetDouble();
                    this.preWeightingType = GetInt16();
                }
            }
            catch (InvalidOperationException)
            {
                // A record that ends early is reported by returning true instead of throwing.
                return true;
            }

            // Checked outside the try, so a wrong version throws instead of being returned.
            if (actualVersion != version)
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot .NET de-serialize 'ConstantBandwidhAxisDescriptor' object - expected version: {0}, serialized data has version: {1}", ConstantBandwidthAxisDescriptor.version, actualVersion));
            }

            // The checksum is checked only after every field has been consumed.
            CalculateCheckSum();
            CheckSumCheck();

            return false;
        }

        /// <summary>
        /// The string is written between the float and the double. Its length affects DataLength,
        /// so the transducer must be set before writing.
        /// </summary>
        public override void Write(Stream stream, long time, long entryNumber)
        {
            this.stream = stream;

            // The common header goes out first, and the fields follow it.
            Write(time, entryNumber);

            PutInt16(version);

            PutInt32(this.fftLines);
            PutInt32(this.span);
            PutFloat(this.centerFrequency);
            // Any change to where this string goes must be made in Read as well.
            PutString(this.transducer);
            PutDouble(this.total);
            PutInt16(this.preWeightingType);

            
            // Finishes the record once every field has been put.
            WriteRecord();
        }

        /// <summary>
        /// Marshal.SizeOf of an int gives 4. For example, a 3-character transducer with a 2-byte
        /// char size gives 24 + 4 + 6 = 34. A null transducer throws here.
        /// </summary>
        protected override short DataLength
        {
            get
            {
                // An empty transducer gives 24 + 4 + 0 = 28 bytes.
                return (short)(descriptorDataLength + Marshal.SizeOf ( this.transducer.Length ) + sizeof(char) * this.transducer.Length);
            }
        }

        public int FFTLines
        {
            get
            {
                return fftLines;
            }
            set
            {
                fftLines = value;
            }
        }

        public int Span
        {
            get
            {
                return span;
            }
            set
            {
                span = value;
            }
        }

        public float CenterFrequency
        {
            get
            {
                return centerFrequency;
            }
            set
            {
                centerFrequency = value;
            }
        }

        public string Transducer
        {
            get
            {
                return transducer;
            }
            set
            {
                // Any value is accepted, null included, and the length of the next written record
                // changes with it.
                transducer = value;
            }
        }

        public double Total
        {
            get
            {
                return this.total;
            }
            set
            {
                // This property and the readers are the only ways total gets a value other than 0.
                this.total = value;
            }
        }

        public short PreWeightingType
        {
            get
            {
                return this.preWeightingType;
            }
            set
            {
                // Stored without a check, so any short value is written and read back unchanged.
                this.preWeightingType = value;
            }
        }

    }
}
