/*
 * Wraps a value of type T in the parameter framework and converts it to bytes and back with
 * BinaryFormatter. ToBinary takes the read lock when synchronized, loads the setting state if
 * needed, and writes a length prefix of sizeValue bytes followed by the serialized object.
 * FromBinaryOverride reads the same layout at the caller's offset, advances that offset past it,
 * and passes the result to SetValue. Reference types compare by identity and value types by
 * Equals.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility {
    #region class 'ParameterObject'

    /// <summary>
    /// This class represents an object that can be easily integrated within the parameter interfaces. 
    /// </summary>
    /// <typeparam name="T">The type of the contained object</typeparam>
    [ComVisible(false)]
    [Serializable]
    internal class ParameterObject<T>: Parameter<T>, IParameterObject<T> {
        #region fields

        private const String versionObject = "1";

        #endregion

        #region overridden members
        /// <summary>
        /// Clone this parameter
        /// </summary>
        /// <returns>A new instance of the parameter object</returns>
        public override object Clone() {
            return new ParameterObject<T>(this);
        }

        /// <summary>
        /// Returns a binary representation of the parameter state.
        /// </summary>
        /// <returns>the binary representation</returns>
        public override byte[] ToBinary() {
            // verify not disposed
            if(disposed) {
                ObjectDisposed("ToBinary");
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
                // Load state if needed
                //
                if(IsSetting && !settingIsLoaded) {
                    ((ISetting)this).Load();
                }


                // Check if the generic value is indeed serializable
                if(m_val != null && !m_val.GetType().IsSerializable && !(m_val is ISerializable)) {
                    // This check runs before any bytes are produced; a null value skips it and is
                    // encoded with a length of -1.
                    throw new InvalidOperationException(String.Format("ParameterObject.ToBinary - Cannot construct binary format for Object parameter - the value contained (type: '{0}') is not serializable", m_val.GetType().FullName));
                }


                // serialize the value
                MemoryStream memoryStream = null;
                byte[] outArray = null;

                try {
                    try {
                        // initialize
                        Int32  objLen = -1;
                        // When m_val is null, objLen stays -1 and objArray stays null, so the
                        // output holds only the prefix.
                        Byte[] objArray = null;

                        // serialize the object
                        if(m_val != null) {
                            IFormatter formatter = new BinaryFormatter();

                            memoryStream = new MemoryStream();
                            formatter.Serialize(memoryStream, m_val);
                            objArray = memoryStream.ToArray();
                            objLen = objArray.Length;
                        }

                        // Copy the composite array
                        outArray = new Byte[sizeValue + (objLen > 0 ? objLen : 0)];

                        // The prefix is -1 for null and the serialized length otherwise. With
                        // sizeValue of 4, a 120-byte serialization gives a 124-byte array whose
                        // first four bytes hold 120.
                        Array.Copy(BitConverter.GetBytes((m_val != null) ? (Int32)objLen : (Int32)(-1)), 0, outArray, 0, sizeValue);

                        if(objLen > 0) {
                            unsafe {
                                // Pinning outArray gives Marshal.Copy a fixed address at which to
                                // write the payload, just after the prefix.
                                fixed(Byte* puizObject = &outArray[sizeValue]) {
                                    System.Runtime.InteropServices.Marshal.Copy(objArray, 0, (IntPtr) puizObject, objLen);
                                }
                            }
                        }
                    } catch(Exception e) {
                        // A failure in either serializing or copying is rethrown as
                        // InvalidOperationException, with the original exception kept as the inner
                        // exception.
                        outArray = null;

                        throw new InvalidOperationException("ParameterObject.ToBinary - Could not serialize current parameter object value", e);
					}
				} finally {
					// The stream is closed whether or not serialization succeeded.
					if(memoryStream != null) {
						memoryStream.Close();
						memoryStream = null;
					}
				}

                return outArray;
                
            //
            // Exit Synchronization
            //
            } finally {
                // The lock is released only under the same synchronized condition that acquired
                // it.
                if(synchronized) {
                    ReleaseReadLock(hasLock);
                }
            }
        }

        #endregion

        #region constructors

        #region public
        public ParameterObject()
            : base() {
        }

        /// <summary>
        /// The default value comes from ParameterUtil.DefaultValue&lt;T&gt;(), and the
        /// three-argument constructor stores it as both DefaultValue and the current value.
        /// </summary>
        public ParameterObject(String name, IValueDomain valueDomain)
            : this(name, valueDomain, ParameterUtil.DefaultValue<T>()) {
        }

        public ParameterObject(String name, IValueDomain valueDomain, T defaultValue)
            : base(name, valueDomain) {
            //
            // Set the default value
            //
            DefaultValue = defaultValue;
            m_val = defaultValue;
        }

        public ParameterObject(ParameterObject<T> par)
            : base(par) {
        }
        #endregion

        #region protected

        public ParameterObject(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        public ParameterObject(BKXmlTextReader xmlReader)
            : base(xmlReader) {
        }

        #endregion

        #endregion // constructors

        #region internal contract methods
	
        protected override void FromBinaryOverride(byte[] array, ref int offset) {
            if(array.Length < offset+sizeValue) {
				throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}",
                ("ParameterObject<T>.FromBinaryOverride"), sizeValue, offset);
            }

            // deserialize the object
            Int32 objLen = BitConverter.ToInt32(array, offset);

            // The offset moves past the prefix before the payload is read. The offset is a ref
            // parameter, so the caller continues reading after this value.
            offset += sizeValue;


            // check for empty
            if(objLen == 0) {
                // A zero prefix and a negative prefix both end in SetValue with a null string, and
                // neither reads any payload bytes.
                SetValue((string)null);
            } else if(objLen > 0) {
                // This rejects a prefix that claims more bytes than remain. For example, with an
                // array of length 50 and an offset of 4 after the prefix, an objLen of 60 exceeds
                // the remaining 46 and throws.
                if(objLen > array.Length - offset) {
                    throw ErrorUtility.Argument("array", "{0} - 'array' argument must at least be of length {1} from offset: {2}",
                    ("ParameterObject<T>.FromBinaryOverride"), objLen, offset);
                }

                Byte[] objArray = new Byte[objLen];

                unsafe {
                    fixed(Byte* puizObject = &array[offset]) {
                        // The payload is copied into its own array so the deserialization stream
                        // sees exactly objLen bytes, and nothing that follows it.
                        System.Runtime.InteropServices.Marshal.Copy((IntPtr)puizObject, objArray, 0, objLen);
                    }
                }

                // The offset is advanced before deserializing, so it already points past the
                // payload even if deserialization throws.
                offset += objLen;

                MemoryStream memoryStream = null;
                try {
                    IFormatter formatter = new BinaryFormatter();
                    memoryStream = new MemoryStream(objArray);

                    // The deserialized object goes through SetValue; any exception raised while
                    // deserializing or setting is wrapped in InvalidOperationException.
                    SetValue(formatter.Deserialize(memoryStream));
                } catch(Exception e) {
                    array = null;

                    throw new InvalidOperationException("ParameterObject.FromBinary - Could not de-serialize parameter object value", e);
                } finally {
					if(memoryStream != null) {
						memoryStream.Close();
						memoryStream = null;
					}
				}
			} else {
				SetValue((string)null);
			}
		}

        /// <summary>
        /// For class and interface types, two distinct instances with equal contents count as
        /// different values. Other types compare with Equals.
        /// </summary>
        protected override bool ValueEqualsOverride(T val1, T val2) {
            if(m_typeT.IsClass || m_typeT.IsInterface) {
                return object.ReferenceEquals(val1, val2);
            } else {
                return val1.Equals(val2);
            }
        }

        #endregion
    }

    #endregion //class 'ParameterObject'
}
