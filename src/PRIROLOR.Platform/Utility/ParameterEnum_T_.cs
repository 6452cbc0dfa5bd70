using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility {
    #region class 'ParameterEnum<T>'

    /// <summary>
    /// This class represents an enum that can be easily integrated within the parameter interfaces. 
    /// </summary>
    /// <typeparam name="T">The Enum</typeparam>
    [ComVisible(false)]
    [Serializable]
    internal class ParameterEnum<T>: Parameter<T>, IParameterEnum<T> {
        #region fields

        private const String versionEnum = "1";

        #endregion

        #region overridden members
        /// <summary>
        /// Clone this parameter
        /// </summary>
        /// <returns>A new instance of the parameter object</returns>
        public override object Clone() {
            return new ParameterEnum<T>(this);
        }

        /// <summary>
        /// Get or sets the value of the parameter
        /// </summary>
        public override Object Value {
            get {
                //
                // Check for invalid invocation
                //
                if(disposed) {
                    ObjectDisposed("ParameterEnum.Value (get)");
                }


                //
                // Synchronization
                //
                bool hasLock = false;

                if(synchronized) {
                    hasLock = AcquireReadLock();
                }

                try {
                    //
                    // Access setting (Load if needed)
                    //
                    if(IsSetting && !settingIsLoaded) {
                        ((ISetting)this).Load();
                    }


                    //
                    // Return the value
                    //
                    if(!undefined) {
                        return base.Value;
                    } else {
                        return undefinedValue;
                    }


                //
                // Exit Synchronization
                //
                } finally {
                    if(synchronized) {
                        ReleaseReadLock(hasLock);
                    }
                }
            }

            set {
                base.Value = value;
            }
        }

        /// <summary>
        /// Returns a binary representation of the parameter state.
        /// </summary>
        /// <returns>the binary representation</returns>
        public override byte[] ToBinary() {
            // 
            // Synchronization
            //
            bool hasLock = false;

            if(synchronized) {
                hasLock = AcquireReadLock();

            }

            try {

                //
                // Get the fixed part of the parameter (also, do some checking..)
                //
                int val = (Undefined ? (int)(object)m_val : (int)Value);

                return BitConverter.GetBytes(val);

                
            //
            // Exit Synchronization
            //
            } finally {
                if(synchronized) {
                    ReleaseReadLock(hasLock);
                }
            }
        }

        #endregion

        #region constructors

        #region public

        public ParameterEnum()
            : base() {
        }

        public ParameterEnum(String name, IValueDomain valueDomain)
            : this(name, valueDomain, (T)(object)0) {}

        public ParameterEnum(String name, IValueDomain valueDomain, T defaultValue)
            : base(name, valueDomain) {
            //
            // Set the default value
            //
            DefaultValue = defaultValue;
            m_val = defaultValue;
        }

        public ParameterEnum(ParameterEnum<T> par)
            : base(par) {
        }
        #endregion

        #region protected

        public ParameterEnum(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        public ParameterEnum(BKXmlTextReader xmlReader)
            : base(xmlReader) {
		}		
        
        #endregion

        #endregion // constructors

        #region internal contract methods
	
		protected override void FromBinaryOverride(byte[] array, ref int offset)
		{
			if(array.Length < offset+sizeValue)
			{
				throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterEnum.FromBinaryOverride", sizeValue, offset);
			}
			SetValue(BitConverter.ToInt32(array, offset));
			offset+=sizeValue;
		}
		
        #endregion		
    }
    #endregion
}
