#region Using directives

using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Descriptor for interpretation of data.
    /// </summary>
    [Serializable]
    public class InterpretationDescriptor : DataDescriptorBase, ISerializable, IBKXmlSerializable
    {
        #region Member variables

        /// <summary>
        /// Type signature for interpretation descriptors.
        /// </summary>
        public const long DescriptorType = 0x0006;

        /// <summary>
        /// Byte count of the record body after the base header: 2 + 2 + 2 + 4 + 4 + 4 = 18. Read,
        /// Write and DataLength all depend on this, so it must change whenever a field is added or
        /// resized.
        /// </summary>
        private const Int16 descriptorDataLength = sizeof(Int16) +  // version
                                                   sizeof(Int16) +  // PhysicalQuantityType
                                                   sizeof(Int16) +  // ConversionType
                                                   sizeof(float) +  // ScaleFactor
                                                   sizeof(float) +  // Offset
                                                   sizeof(float);   // Reference

        /// <summary>
        /// One version number governs the binary record, .NET serialization and XML alike. Every
        /// reader throws on any other value, so raising it makes older data unreadable unless
        /// readers accept both versions.
        /// </summary>
        protected const Int16 version = 1;

        private PhysicalQuantityType m_physicalQuantityType;
        private ConversionType m_conversionType;
        private float m_scaleFactor;
        private float m_offset;
        private float m_reference;
        private string m_unitText;

        /// <summary>
        /// The name and the quantity object are caches derived from m_physicalQuantityType.
        /// Anything that changes the type must set both back to null, or PhysQuantity keeps
        /// returning the old quantity.
        /// </summary>
        private string m_physicalQuantityTypeName;
        private IPhysicalQuantity m_physicalQuantity;

        #endregion

        #region Clone methods

        /// <summary>
        /// Returns a clone of this <see cref="InterpretationDescriptor"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="InterpretationDescriptor"/>
        /// </returns>
        public override object Clone()
        {
            // The constructor does not take the unit text, so it is copied afterwards. The cached
            // name and quantity are not copied; the clone rebuilds them on first access to
            // PhysQuantity.
            InterpretationDescriptor clone = new InterpretationDescriptor(category, groupIndex, index, m_physicalQuantityType, m_conversionType, m_scaleFactor, m_offset, m_reference);
            clone.m_unitText = m_unitText;
            return clone;
        }

        #endregion

        #region .NET ISerializable interface methods.
        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize. 
        /// Required to implement the ISerializable interface.
        /// </summary>
        /// <seealso cref="ISerializable"/>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // first get members from base class
            base.GetObjectData(info, context);

            // version
            info.AddValue("Version", version);

            // add defining members
            info.AddValue("PhysicalQuantity", (Int16) m_physicalQuantityType);
            // Enums are stored as Int16, to match the binary record. The deserializing constructor
            // reads them back with GetInt16 under the same keys.
            info.AddValue("ConversionType",   (Int16) m_conversionType);
            info.AddValue("ScaleFactor",      m_scaleFactor);
            info.AddValue("Offset",           m_offset);
            info.AddValue("Reference",        m_reference);
        }
        #endregion

        #region BKXmlSerialization methods.

        /// <summary>
        /// Serializes this descriptor.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        /// <returns></returns>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // first serialize base class
            base.BKXmlSerialize(xmlTextWriter);

            // version
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

            // Elements must keep this order. The XML constructor reads them back one after another
            // in exactly this sequence.
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "PhysicalQuantity", (Int16)m_physicalQuantityType);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ConversionType",   (Int16)m_conversionType);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ScaleFactor",      m_scaleFactor);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Offset",           m_offset);
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Reference",        m_reference);
        }
        #endregion

        #region Equals and GetHashcode methods

        /// <summary>
        /// Returns true if argument object has same content.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // first let base class test
            if (!base.Equals(obj))
            {
                return false;
            }
            // The cast relies on base.Equals having already rejected objects of another type.
            // UnitText is not part of the comparison.
            InterpretationDescriptor o = (InterpretationDescriptor)obj;

            if (m_physicalQuantityType != o.m_physicalQuantityType)
            {
                return false;
            }
            if (m_conversionType != o.m_conversionType)
            {
                return false;
            }
            // Floats are compared exactly. NaN never equals itself, so a descriptor holding NaN is
            // unequal even to its own clone.
            if (m_scaleFactor != o.m_scaleFactor)
            {
                return false;
            }
            if (m_offset != o.m_offset)
            {
                return false;
            }
            if (m_reference != o.m_reference)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns content based hashcode value for object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash comes only from the base class. Equal descriptors then always share a hash,
            // because Equals is stricter than the base comparison.
            return base.GetHashCode();
        }

        #endregion

        #region Type property

        /// <summary>
        /// The type signature for this type of descriptor.
        /// </summary>
        public override Int64 Type
        {
            get
            {
                return DescriptorType;
            }
        }

        #endregion

        #region File handling methods

        /// <summary>
        /// Reads a string of data into the descriptor.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="byteArray"></param>
        /// <returns>True if data not valid anymore</returns>
        public override bool Read(Stream stream, byte[] byteArray)
        {
            Int16 dataVersion = 0;
            // The base Read() and the Get* helpers work on these fields, so both must be set
            // before Read() is called.
            this.stream = stream;
            this.byteArray = byteArray;
            Read();
            try
            {
                // version 
                dataVersion = GetInt16();

                // On a version mismatch the remaining fields are left untouched. The throw further
                // down only happens after leaving the try block.
                if (dataVersion == version)
                {
                    int rawPhysicalQuantityType = GetInt16();
                    // Raw values outside 0..38 are mapped to Unknown rather than cast to an
                    // undefined enum value.
                    if (rawPhysicalQuantityType >= 0 &&
                        rawPhysicalQuantityType <= 38)
                    {
                        m_physicalQuantityType = (PhysicalQuantityType)rawPhysicalQuantityType;
                    }
                    else
                    {
                        // unknown
                        m_physicalQuantityType = PhysicalQuantityType.Unknown;
                    }

                    // string values must be cleared when proxy type code has changed
                    this.m_physicalQuantityTypeName = null;

                    // force that next access to PhysQuantity will init
                    this.m_physicalQuantity = null;

                    // Raw values outside 0..3 become Unknown, and ToSIRepresentation then throws
                    // for them.
                    int rawConversionType = GetInt16();
                    if (rawConversionType >= 0 &&
                        rawConversionType <= 3)
                    {
                        m_conversionType = (ConversionType)rawConversionType;
                    }
                    else
                    {
                        // unknown
                        m_conversionType = ConversionType.Unknown;
                    }

                    m_scaleFactor = GetFloat();
                    m_offset = GetFloat();
                    m_reference = GetFloat();
                }
            }
            catch (InvalidOperationException)
            {
                // The base helpers signal a short or ended record with InvalidOperationException.
                // This is reported as "no more entries" (true) rather than as an error.
                return true; // no more entries
            }
            if (dataVersion != version)
            {
                throw new SerializationException(string.Format("Cannot .NET de-serialize 'InterpretationDescriptor' object - expected version: {0}, serialized data has version: {1}",
                                                               version, dataVersion));
            }
            // The checksum is computed over what was just read and then verified. This only runs
            // for a complete record of the right version.
            CalculateCheckSum();
            CheckSumCheck();

            // descriptors are permanent
            return false;
        }

        /// <summary>
        /// Writes this descriptor to a file stream.
        /// </summary>
        /// <param name="stream"></param>
        public override void Write(Stream stream, Int64 time, Int64 entryNumber)
        {
            // The stream must be stored before the base Write, which writes the common header. The
            // Put* calls then append the body in the same order that Read consumes it.
            this.stream = stream; // to have the 'private address'
            Write(time, entryNumber);

            // "proprietary" record
            // version
            PutInt16(version);

            // Field order and sizes must match descriptorDataLength and Read exactly. Unit text is
            // not written to the record.
            PutInt16((Int16)m_physicalQuantityType);
            PutInt16((Int16)m_conversionType);
            PutFloat(m_scaleFactor);
            PutFloat(m_offset);
            PutFloat(m_reference);

            WriteRecord();
        }

        #endregion

        #region Accessor properties

        /// <summary>
        /// Gets the interpretation physical quantity.
        /// </summary>
        public IPhysicalQuantity PhysQuantity
        {
            get
            {
                // The name and the quantity are built lazily. A null in either field means
                // "recompute": Read and the PhysicalQuantity setter clear both fields.
                if (m_physicalQuantityTypeName == null)
                {
                    m_physicalQuantityTypeName = m_physicalQuantityType.ToString("G");
                }

                if (m_physicalQuantity == null)
                {
                    // The table lookup uses the enum name formatted with "G". Renaming an enum
                    // member therefore changes which quantity is found.
                    m_physicalQuantity = UnitFactory.PhysicalQuantityTableStatic[m_physicalQuantityTypeName];
                }
                return m_physicalQuantity;
            }
        }

        /// <summary>
        /// Gets the interpretation unit string.
        /// </summary>
        public string UnitString
        {
            get
            {
                // A null, empty or whitespace-only UnitText falls back to the standard unit of the
                // quantity. If there is no quantity, the result is the empty string, never null.
                if (UnitText == null || UnitText.Trim().Length == 0)
                {
                    IPhysicalQuantity physQuantity = PhysQuantity;
                    if (physQuantity != null)
                    {
                        return physQuantity.StandardUnit.UnitText;
                    }
                    else
                    {
                        return String.Empty; // no default unit
                    }
                }
                else
                {
                    return UnitText;
                }
            }
        }

        /// <summary>
        /// To SI representation - for integer raw type.
        /// </summary>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        public float ToSIRepresentation(Int16 dataValue)
        {
            switch (m_conversionType)
            {
                case ConversionType.Linear:
                    // Linear: scale * (raw + offset). Example: scale 0.5, offset 10, raw 20 gives
                    // 0.5 * 30 = 15.
                    return m_scaleFactor * (dataValue + m_offset);
                case ConversionType.Logarithmic:
                    // Logarithmic: reference * 10^(scale * (raw + offset)). Example: reference 1,
                    // scale 0.1, offset 0, raw 20 gives 10^2 = 100.
                    return m_reference * (float)(Math.Pow(10, m_scaleFactor * (dataValue + m_offset)));
                case ConversionType.dB100:
                    // The raw value is halved with integer division before conversion, so odd
                    // values truncate toward zero. For example, 7 becomes 3 and -7 becomes -3.
                    return m_reference * ((float) DB100.FromdB100((Int16) (dataValue / 2)));
                // The Int16 overload has no Power case, so Power data must go through the float
                // overload.
                default:
                    throw new ArgumentOutOfRangeException("Conversion type not valid: " + m_conversionType.ToString());
            }

        }

        /// <summary>
        /// To SI representation - for float raw type.
        /// </summary>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        public float ToSIRepresentation(float dataValue)
        {
            switch (m_conversionType)
            {
                case ConversionType.Linear:
                    return m_scaleFactor * (dataValue + m_offset);
                case ConversionType.Logarithmic:
                    return m_reference * (float)(Math.Pow(10, m_scaleFactor * (dataValue + m_offset)));
                case ConversionType.dB100:
                    // The cast truncates the halved float toward zero. For example, 7.0 becomes
                    // 3.5 and then 3.
                    return m_reference * ((float) DB100.FromdB100((Int16) (dataValue / 2)));
                case ConversionType.Power:
                    // more complex behaviour near 0
                    double value = (m_scaleFactor * (dataValue + m_offset));
                    // Signed square root, which keeps the sign of the scaled value. Example: scale
                    // 2, offset 0, raw -8 gives -16, and the result is -4.
                    return (float) ((Math.Sign(value)) * Math.Sqrt(Math.Abs(value)));
                default:
                    throw new ArgumentOutOfRangeException("Conversion type not valid: " + m_conversionType.ToString());
            }

        }

        /// <summary>
        /// To Internal representation - for float raw type.
        /// </summary>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        public float ToInternalRepresentation(float dataValue)
        {
            switch (m_conversionType)
            {
                case ConversionType.Linear:
                    // Inverse of the Linear case. Example: 15 / 0.5 - 10 = 20. A scale factor of 0
                    // gives infinity or NaN, not an exception.
                    return (dataValue / m_scaleFactor) - m_offset;
                case ConversionType.Logarithmic:
                    // Inverse of the Logarithmic case. Example: log10(100 / 1) / 0.1 - 0 = 20. A
                    // value of 0 or less relative to the reference gives -infinity or NaN.
                    return (float) (Math.Log10(dataValue / m_reference) / m_scaleFactor) - m_offset;
                case ConversionType.dB100:
                    // The factor of 2 mirrors the halving done in ToSIRepresentation.
                    return 2 * DB100.TodB100(dataValue / m_reference);
                case ConversionType.Power:
                    return (float) (((Math.Sign(dataValue) * (double) dataValue * dataValue) / m_scaleFactor) - m_offset);
                default:
                    throw new ArgumentOutOfRangeException("Conversion type not valid: " + m_conversionType.ToString());
            }

        }

        /// <summary>
        /// Gets the (interpretation) physical quantity, where each member has an explicit value and not a floating number.
        /// </summary>
        public PhysicalQuantityType PhysicalQuantity
        {
            get
            {
                return m_physicalQuantityType;
            }
            set
            {
                m_physicalQuantityType = value;
                // Clears both caches so that the next access to PhysQuantity looks up the new
                // type.
                this.m_physicalQuantityTypeName = null;
                this.m_physicalQuantity = null;
            }
        }

        /// <summary>
        /// Gets the (interpretation) conversion type.
        /// </summary>
        public ConversionType ConversionType
        {
            get
            {
                return m_conversionType;
            }
            set
            {
                m_conversionType = value;
            }
        }

        /// <summary>
        /// Gets the (interpretation) scale factor.
        /// </summary>
        public float ScaleFactor
        {
            get
            {
                return m_scaleFactor;
            }
            set
            {
                m_scaleFactor = value;
            }
        }

        /// <summary>
        /// Gets the (interpretation) offset.
        /// </summary>
        public float Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                m_offset = value;
            }
        }

        /// <summary>
        /// Gets the (interpretation) reference.
        /// </summary>
        public float Reference
        {
            get
            {
                return m_reference;
            }
            set
            {
                m_reference = value;
            }
        }

        /// <summary>
        /// Gets the (interpretation) unit or null, if standard unit for physical quantity is wanted.
        /// </summary>
        public string UnitText
        {
            get
            {
                return m_unitText;
            }
            set
            {
                m_unitText = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Create a new interpretation descriptor from a physical quantity type and values for scaling.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="groupIndex"></param>
        /// <param name="index"></param>
        /// <param name="physicalQuantity">The type of data in SI units</param>
        /// <param name="conversionType"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="offset"></param>
        /// <param name="reference"></param>
        public InterpretationDescriptor(DataDescriptorCategory category, int groupIndex, int index, PhysicalQuantityType physicalQuantity,
                                        ConversionType conversionType, float scaleFactor, float offset, float reference)
            : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
            m_physicalQuantityType = physicalQuantity;
            m_conversionType = conversionType;
            m_scaleFactor = scaleFactor;
            m_offset = offset;
            m_reference = reference;
        }

        /// <summary>
        /// Create a new interpretation descriptor from a physical quantity and values for scaling.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="groupIndex"></param>
        /// <param name="index"></param>
        /// <param name="physQuantity">The type of data in SI units</param>
        /// <param name="conversionType"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="offset"></param>
        /// <param name="reference"></param>
        public InterpretationDescriptor(DataDescriptorCategory category, int groupIndex, int index, IPhysicalQuantity physQuantity,
                                        ConversionType conversionType, float scaleFactor, float offset, float reference)
            : this()
        {
            this.category = category;
            this.groupIndex = groupIndex;
            this.index = index;
            // The enum value is found by parsing the quantity's Id case-insensitively against
            // PhysicalQuantityType names. A null quantity, or an Id with no matching name, leaves
            // the type Unknown instead of failing construction.
            if (physQuantity != null)
            {
                try
                {
                    m_physicalQuantityType = (PhysicalQuantityType)(BKEnum.Parse(typeof(PhysicalQuantityType), physQuantity.Id, true));
                }
                catch (Exception)
                {
                    m_physicalQuantityType = PhysicalQuantityType.Unknown;
                }
            }
            else
            {
                m_physicalQuantityType = PhysicalQuantityType.Unknown;
            }
            m_conversionType = conversionType;
            m_scaleFactor = scaleFactor;
            m_offset = offset;
            m_reference = reference;
        }

        /// <summary>
        /// Create a new interpretation descriptor from a physical quantity and values for scaling. Hereby units can also be specified.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="groupIndex"></param>
        /// <param name="index"></param>
        /// <param name="physQuantity">The type of data in SI units</param>
        /// <param name="unitText">The user desired unit for this for example dB, which is only a convertion - not implicit given in physicalQuantity</param>
        /// <param name="conversionType"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="offset"></param>
        /// <param name="reference"></param>
        public InterpretationDescriptor(DataDescriptorCategory category, int groupIndex, int index, IPhysicalQuantity physQuantity, string unitText,
                                        ConversionType conversionType, float scaleFactor, float offset, float reference)
            : this(category, groupIndex, index, physQuantity, conversionType, scaleFactor, offset, reference)
        {
            // The base constructor has already set everything else. Null or blank text means "use
            // the standard unit" (see UnitString).
            m_unitText = unitText;
        }

        /// <summary>
        /// Initializes a new instance of the InterpretationDescriptor class that is empty.
        /// </summary>
        public InterpretationDescriptor()
            : base("InterpretationDescriptor", DataDescriptorCategory.Signal, 0, 0)
        {
        }

        /// <summary>
        /// Constructor used for .NET Serialization. See <see cref="ISerializable"/>
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public InterpretationDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base class has already consumed its own entries. Any version other than the
            // current one throws, and no partial object is produced.
            Int16 dataVersion = info.GetInt16("Version");

            if (dataVersion == version)
            {

                Int16 rawPhysicalQuantityType = info.GetInt16("PhysicalQuantity");
                // Uses the same range guards as Read, so all three read paths map out-of-range
                // codes to Unknown the same way.
                if (rawPhysicalQuantityType >= 0 &&
                    rawPhysicalQuantityType <= 38)
                {
                    m_physicalQuantityType = (PhysicalQuantityType) rawPhysicalQuantityType;
                }
                else
                {
                    // unknown
                    m_physicalQuantityType = PhysicalQuantityType.Unknown;
                }

                Int16 rawConversionType = info.GetInt16("ConversionType");
                if (rawConversionType >= 0 &&
                    rawConversionType <= 3)
                {
                    m_conversionType = (ConversionType)rawConversionType;
                }
                else
                {
                    // unknown
                    m_conversionType = ConversionType.Unknown;
                }

                m_scaleFactor = info.GetSingle("ScaleFactor");
                m_offset = info.GetSingle("Offset");
                m_reference = info.GetSingle("Reference");
            }
            else
            {
                throw new SerializationException(string.Format("Cannot .NET de-serialize 'InterpretationDescriptor' object - expected version: {0}, serialized data has version: {1}",
                                                               version, dataVersion));
            }
        }

        /// <summary>
        /// Constructs InterpretationDescriptor from a XMLTextReader
        /// </summary>
        /// <param name="xmlReader"></param>
        public InterpretationDescriptor(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // Elements are read in the order BKXmlSerialize writes them, right after the base
            // class elements.
            Int16 dataVersion = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");

            if (dataVersion == version)
            {
                Int16 rawPhysicalQuantityType = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "PhysicalQuantity");
                if (rawPhysicalQuantityType >= 0
                    && rawPhysicalQuantityType <= 38)
                {
                    m_physicalQuantityType = (PhysicalQuantityType) rawPhysicalQuantityType;
                }
                else
                {
                    // unknown
                    m_physicalQuantityType = PhysicalQuantityType.Unknown;
                }

                Int16 rawConversionType = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "ConversionType");
                if (rawConversionType >= 0 &&
                    rawConversionType <= 3)
                {
                    m_conversionType = (ConversionType) rawConversionType;
                }
                else
                {
                    // unknown
                    m_conversionType = ConversionType.Unknown;
                }

                m_scaleFactor = BKXmlSerializationUtil.ReadElementSingle(xmlReader, "ScaleFactor");
                m_offset =      BKXmlSerializationUtil.ReadElementSingle(xmlReader, "Offset");
                m_reference =   BKXmlSerializationUtil.ReadElementSingle(xmlReader, "Reference");
            }
            else
            {
                throw new SerializationException(string.Format("Cannot BKXmlSerialize de-serialize 'InterpretationDescriptor' object - expected version: {0}, serialized data has version: {1}",
                                                               version, dataVersion));
            }
        }
        #endregion

        #region DataLength property

        /// <summary>
        /// Size of the part in descriptor, which is descriptor specific (excluding base class length).
        /// Used to write length in file as bytes to follow.
        /// </summary>
        protected override short DataLength
        {
            // The value is written to the file as the number of bytes that follow the base header.
            get { return descriptorDataLength; }
        }

        #endregion
    }
}
