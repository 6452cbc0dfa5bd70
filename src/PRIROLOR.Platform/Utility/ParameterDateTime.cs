//ParameterDateTime.cs
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ComponentModel;



namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A parameter of type DateTime
    /// </summary>
    [Serializable]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("543345AB-B341-4fc8-A21E-83AE58E0741F")]
    internal class ParameterDateTime : Parameter<DateTime>
        ,IParameterDateTime
    {
        #region Constants
        private const string versionDateTime = "1";
        #endregion
        #region IParameter of underlying type: DateTime Members (datatype: DateTime)
        public override object Clone()                                      {return(new ParameterDateTime(this));}

        [
            Category("Value"),
            Description("The unit of the parameter values")
        ]
        public override IUnit    Unit
        {
            // Reads return the unit that the constructor fixed to Unit100ns.
            get{return(base.Unit);}
            set
            {
                if (this.disposed == true) this.ObjectDisposed("ParameterDataTime.Unit (set)");

                bool lockCookie = false;
                // Every path through this setter either returns or throws, so the unit is never
                // changed.
                if (this.synchronized) lockCookie = this.AcquireReadLock();
                try
                {
                    if ((base.access & ParameterAccess.Write) == 0) 												this.ObjectNoChange("ParameterDataTime.Unit (set)");
                    // Only the very same unit instance is accepted, compared by reference, and
                    // even that is refused when alwaysUpdate is set. Any other unit throws
                    // InvalidOperationException.
                    if ((base.alwaysUpdate == false) && ((object) this.valueDomain.Unit == (object) value)) return;
                    throw ErrorUtility.InvalidOperation("{0} - unit cannot be changed for a DateTime", "ParameterDataTime.Unit (set)");
                }finally
                {
                    if (this.synchronized) this.ReleaseReadLock(lockCookie);
                }
            }
        }

        public override DateTime ValueDateTime
        {
            get{return(((IParameter<DateTime>) this).Value);}
            set{((IParameter<DateTime>) this).Value = value;}
        }

        #endregion
        #region IParameterDateTime Members
        DateTime IParameterDateTime.UndefinedValue
        {
            get {return(((IParameter<DateTime>) this).UndefinedValue);}
            set {((IParameter<DateTime>) this).UndefinedValue = value;}
        }
        DateTime IParameterDateTime.Value
        {
            get {return(((IParameter<DateTime>) this).Value);}
            set {((IParameter<DateTime>) this).Value = value;}
        }
        #endregion
        public override byte[] ToBinary()
        {
            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                // When undefined, the stored m_val is written rather than going through
                // ValueDateTime, which would return the undefined value or throw.
                DateTime value = (this.Undefined == true) ? this.m_val : this.ValueDateTime;
                // Only Ticks is written, as 8 bytes in BitConverter's platform byte order.
                // DateTimeKind is not part of Ticks, so a restored value has Kind Unspecified.
                return(BitConverter.GetBytes(value.Ticks));
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }

        #region Construction and destruction
        public ParameterDateTime() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParameterDateTime class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valueDomain">The valuedomain of the parameter</param>
        public ParameterDateTime(string name, IValueDomain valueDomain) : this(name, valueDomain, DateTime.MinValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParameterDateTime class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valueDomain">The valuedomain of the parameter</param>
        /// <param name="defaultValue"></param>
        public ParameterDateTime(string name, IValueDomain valueDomain, DateTime defaultValue) : base(name, valueDomain)
        {
            // The unit is set on the value domain object passed in. That object is the same one
            // handed to the base constructor, so the change is visible to the caller's domain.
            valueDomain.Unit  = ParameterUtil.Unit100ns;
            DefaultValue      = defaultValue;
            m_val             = defaultValue;
        }

        /// <summary>
        /// Clone constructor - allows cloning of the object
        /// </summary>
        /// <param name="par">The object to clone</param>
        public ParameterDateTime(ParameterDateTime par) : base(par)
        {
        }
        public ParameterDateTime(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public ParameterDateTime(BKXmlTextReader xmlReader) : base(xmlReader)
        {
        }

        #endregion

        #region Private or protected methods
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            if (array.Length < (offset + Parameter<DateTime>.sizeValue)) throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterDateTime.FromBinaryOverride", Parameter<DateTime>.sizeValue, offset);
            // This reads the 8 bytes at offset as the tick count and stores them through
            // SetValueT, so access checks, validation and events apply.
            this.SetValueT(new DateTime(BitConverter.ToInt64(array, offset)));
            // offset moves past sizeValue bytes, ready for the next value in the same array.
            offset = offset + Parameter<DateTime>.sizeValue;
        }
        #endregion
    }
}
