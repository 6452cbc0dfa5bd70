//ParameterBoolean.cs
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ComponentModel;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A parameter of type bool
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("DAEEFA0C-0030-435a-B8DE-D2BD020FF597")]
    internal class ParameterBoolean : Parameter<bool>
        ,IParameterBoolean
    {
        #region Constants
        private const string versionBoolean = "1";
        #endregion
        #region IParameter of underlying type: bool Members (datatype: Boolean)
        /// <summary>
        /// Cloning goes through the copy constructor chain, which copies m_val by value.
        /// </summary>
        public override object Clone()                                      {return(new ParameterBoolean(this));}

        public override bool ValueBoolean
        {
            get{return(((IParameter<bool>) this).Value);}
            set{((IParameter<bool>) this).Value = value;}
        }

        /// <summary>
        /// When undefined, the raw stored m_val is written instead of going through ValueBoolean.
        /// That getter would return the undefined value or throw.
        /// </summary>
        public override byte[] ToBinary()
        {
            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                bool value = (this.Undefined == true) ? this.m_val : this.ValueBoolean;
                // The binary form is one byte: 1 for true and 0 for false.
                return(new byte[] {((value == true) ? (byte) 1 : (byte) 0)});
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }

        #endregion
        #region IParameterBoolean Members
        /// <summary>
        /// The explicit IParameterBoolean members forward to the generic IParameter&lt;bool&gt;
        /// implementation, so both interfaces share the same locking, checks and events.
        /// </summary>
        bool IParameterBoolean.UndefinedValue
        {
            get {return(((IParameter<bool>) this).UndefinedValue);}
            set {((IParameter<bool>) this).UndefinedValue = value;}

        }
        bool IParameterBoolean.Value
        {
            get {return(((IParameter<bool>) this).Value);}
            set {((IParameter<bool>) this).Value = value;}
        }
        #endregion

        #region Construction and destruction
        public ParameterBoolean() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParameterBool class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valueDomain"></param>
        public ParameterBoolean(string name, IValueDomain valueDomain) : this(name, valueDomain, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ParameterBool class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="valueDomain"></param>
        /// <param name="defaultValue"></param>
        public ParameterBoolean(string name, IValueDomain valueDomain, bool defaultValue) : base(name, valueDomain)
        {
            // Both the default and the current value start at defaultValue, so a new parameter
            // reads as its default.
            this.DefaultValue = defaultValue;
            this.m_val        = defaultValue;
        }

        /// <summary>
        /// Clone constructor - allows cloning of the object
        /// </summary>
        /// <param name="par">The object to clone</param>
        public ParameterBoolean(ParameterBoolean par) : base(par)
        {
        }
        public ParameterBoolean(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public ParameterBoolean(BKXmlTextReader xmlReader) : base(xmlReader)
        {
        }

        #endregion

        #region Private or protected methods
        /// <summary>
        /// The whole sizeValue span after offset must fit in the array. Only the byte at offset is
        /// read, and any non-zero byte means true, so 0x02 gives true.
        /// </summary>
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            if (array.Length < (offset + Parameter<bool>.sizeValue)) throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterBoolean.FromBinaryOverride", Parameter<bool>.sizeValue, offset);
            // Setting goes through SetValueT, so access checks, validation and change events apply
            // to binary input too.
            this.SetValueT(array[offset] == 0 ? false : true);
            // offset advances by sizeValue, not by the number of bytes actually read, so
            // consecutive values in one array follow that width.
            offset = offset + Parameter<bool>.sizeValue;
        }
        #endregion
    }
}
