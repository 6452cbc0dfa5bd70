/*
 * Stores an unsigned 16-bit value on the generic Parameter base, which holds m_val, the lock and
 * SetValueT. The class itself adds only cloning, construction and a fixed-size binary form.
 * ToBinary writes the two bytes BitConverter produces in machine byte order. FromBinaryOverride
 * reads them back at the given offset and advances it by sizeValue. Constructors without a default
 * start at 0.
 */
using System;
using System.Text;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
    [Serializable, ComVisible(false)]
    internal class ParameterUInt16 : Parameter<System.UInt16>, IParameter<System.UInt16>
    {
        /// <summary>Parameter UInt16 version.
        /// For future serialization / deserialization expansions.
        /// </summary>
        private const string versionUInt16 = "1";

        public override object Clone()
        {
            return new ParameterUInt16(this);
        }

        public override byte[] ToBinary()
        {
            bool synchronizedEntered = false;
            if (this.synchronized) {
                synchronizedEntered = this.AcquireReadLock();
            }
            try {
                // When the parameter is undefined, the raw m_val is written directly; otherwise
                // the value is read through the IParameter<UInt16> Value property.
                UInt16 tempValue = (this.Undefined ? this.m_val : ((IParameter<UInt16>)this).Value);
                return BitConverter.GetBytes(tempValue);
            }
            finally {
                if (this.synchronized) {
                    this.ReleaseReadLock(synchronizedEntered);
                }
            }
        }
        public ParameterUInt16()
            : base()
        {
        }
        public ParameterUInt16(string name, IValueDomain valueDomain)
            : this(name, valueDomain, 0)
        {
        }
        public ParameterUInt16(string name, IValueDomain valueDomain, UInt16 defaultValue)
            : base(name, valueDomain)
        {
            this.DefaultValue = defaultValue;
            this.m_val = defaultValue;
        }
        /// <summary>
        /// All copying is left to the base copy constructor.
        /// </summary>
        public ParameterUInt16(ParameterUInt16 par)
            : base(par)
        {
        }

        #region ISerializable Constructor
        public ParameterUInt16(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region IBKXmlSerializable
        public ParameterUInt16(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
        }
        #endregion

        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // Needs sizeValue bytes from offset; for example, offset 6 requires an array length of
            // at least 6 + sizeValue.
            if (array.Length < offset + sizeValue) {
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterUInt16.FromBinaryOverride", sizeValue, offset);
            }
            // The value goes through SetValueT rather than straight into m_val, so the base write
            // path applies.
            this.SetValueT(BitConverter.ToUInt16(array, offset));
            offset += sizeValue;
        }		
    }
}
