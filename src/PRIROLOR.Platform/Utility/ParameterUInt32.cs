/*
 * Stores an unsigned 32-bit value on the generic Parameter base, which holds m_val, the lock and
 * SetValueT. The class itself adds only cloning, construction and a fixed-size binary form.
 * ToBinary writes the four bytes BitConverter produces in machine byte order. FromBinaryOverride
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
    internal class ParameterUInt32 : Parameter<System.UInt32>, IParameter<System.UInt32>
    {
        /// <summary>Parameter UInt32 version.
        /// For future serialization / deserialization expansions.
        /// </summary>
        private const string versionUInt32 = "1";

        public override object Clone()
        {
            return new ParameterUInt32(this);
        }

        public override byte[] ToBinary()
        {
            bool synchronizedEntered = false;
            if (this.synchronized) {
                synchronizedEntered = this.AcquireReadLock();
            }
            try {
                // When the parameter is undefined, the raw m_val is written directly; otherwise
                // the value is read through the IParameter<UInt32> Value property.
                UInt32 tempValue = (this.Undefined ? this.m_val : ((IParameter<UInt32>)this).Value);
                return BitConverter.GetBytes(tempValue);
            }
            finally {
                if (this.synchronized) {
                    this.ReleaseReadLock(synchronizedEntered);
                }
            }
        }
        public ParameterUInt32()
            : base()
        {
        }
        public ParameterUInt32(string name, IValueDomain valueDomain)
            : this(name, valueDomain, 0)
        {
        }
        public ParameterUInt32(string name, IValueDomain valueDomain, UInt32 defaultValue)
            : base(name, valueDomain)
        {
            this.DefaultValue = defaultValue;
            this.m_val = defaultValue;
        }
        /// <summary>
        /// All copying is left to the base copy constructor.
        /// </summary>
        public ParameterUInt32(ParameterUInt32 par)
            : base(par)
        {
        }

        #region ISerializable Constructor
        public ParameterUInt32(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region IBKXmlSerializable
        public ParameterUInt32(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
        }
        #endregion

        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // Needs sizeValue bytes from offset; for example, offset 8 requires an array length of
            // at least 8 + sizeValue.
            if (array.Length < offset + sizeValue) {
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterUInt32.FromBinaryOverride", sizeValue, offset);
            }
            // The value goes through SetValueT rather than straight into m_val, so the base write
            // path applies.
            this.SetValueT(BitConverter.ToUInt32(array, offset));
            offset += sizeValue;
        }		
    }
}
