/*
 * Binds the generic vector parameter to Boolean and adds a binary form made of a length prefix
 * followed by one fixed-width slot per element. ToBinary and FromBinaryOverride must agree on that
 * layout, and the IParameterVectorBoolean members forward to the IParameterVector<Boolean>
 * implementation, so locking, validation and events stay in one place.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace PRIROLOR.Platform.Utility {
  // *****************************************************
  // *********** : class ParameterVectorBoolean *****************
  // **************************************************
  #region Coclass interface

  [GuidAttribute("2B2803FA-E9D9-4636-B60A-9CF17A7EACFB")]
  [ClassInterface(ClassInterfaceType.None)]

  #endregion Coclass interface
  [Serializable]
  internal class ParameterVectorBoolean : ParameterVector<Boolean>, IParameterVectorBoolean {
    private const string versionVectorBoolean = "1";


  
    #region Clone

    public override object Clone() {
      // Uses the copy constructor, so the clone gets its own array and no observers.
      return new ParameterVectorBoolean(this);
    }

    #endregion Clone

    #region Binary

    /// <summary>
    /// Writes sizeLength bytes of length, then one sizeValue-wide slot per element holding 1 for
    /// true and 0 for false; an undefined parameter writes only a zero length.
    /// </summary>
    public override byte[] ToBinary() {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        Boolean[] v = Undefined ? null : ((IParameterVector<Boolean>)this).Value;
        int length = v != null ? v.Length : 0;
        // E.g. {true, false} with sizeLength 4 and sizeValue 1 gives 4 + 2 * 1 = 6 bytes; with a
        // wider slot the bytes after the first stay zero.
        int size = sizeLength + length * sizeValue;
        byte[] b = new byte[size];

        // Length
        Array.Copy(BitConverter.GetBytes(length), 0, b, 0, sizeLength);
        // Value
        if (v != null) {
          int position = sizeLength;
          for (int i = 0; i < length; i++) {
            b[position] = v[i] ? (byte)1 : (byte)0;
            position += sizeValue;
          }
        }
        return b;
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }

    #endregion Binary

    #region IParameterVector<T>

    Boolean[] IParameterVectorBoolean.Value {
      get {
        // Forwards to the generic typed property, which does the locking, settings loading and
        // undefined fallback.
        return ((IParameterVector<Boolean>)this).Value;
      }
      set {
        ((IParameterVector<Boolean>)this).Value = value;
      }
    }

    Boolean IParameterVectorBoolean.this[int index] {
      get {
        return ((IParameterVector<Boolean>)this)[index];
      }
      set {
        ((IParameterVector<Boolean>)this)[index] = value;
      }
    }

    public virtual bool Validate(bool value) {
      // Runs the single-element domain and constraint check of the generic implementation.
      return ((IParameterVector<Boolean>)this).Validate(value);
    }

    #endregion IParameterVector<T>

    #region Constructor / Destructor

    /// <summary>
    /// Creation from serialized state, e.g. settings file
    /// </summary>
    public ParameterVectorBoolean() { }

    public ParameterVectorBoolean(string name, IValueDomain valueDomain) : base(name, valueDomain) { }

    // For creating with additional specified property
    /// <summary>
    /// Creation with serialization. The object data is contained
    /// in 'info', and it must be added to 'info' in 'GetObjectData'
    /// which is the key-value mechanism-pair used in serialization
    /// see also: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemruntimeserializationisetobjectdatamemberstopic.asp
    /// </summary>
    public ParameterVectorBoolean(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ParameterVectorBoolean(BKXmlTextReader xmlReader) : base(xmlReader) { }

    /// <summary>
    /// Copy Constructor creates a copy of 'par'
    /// and doesn't copy any observers.
    /// </summary>
    /// <param name="par"></param>
    public ParameterVectorBoolean(ParameterVectorBoolean par) : base(par) { }

    #endregion Constructor / Destructor

    #region Binary

    /// <summary>
    /// Reads a length, checks that many slots fit after the prefix, then moves offset past every
    /// slot so the caller can go on reading after this parameter.
    /// </summary>
    protected override void FromBinaryOverride(byte[] array, ref int offset) {
      if (array.Length < (offset + sizeValue)) {
        throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorBoolean.FromBinaryOverride", sizeValue, offset);
      }
      int length = BitConverter.ToInt32(array, offset);
      // Integer division sets the limit, e.g. a 9-byte array at offset 0 with sizeLength 4 and
      // sizeValue 1 allows at most 5 elements; negative lengths are rejected.
      if (length < 0 || length > (array.Length - offset - sizeLength) / sizeValue) {
        throw ErrorUtility.Argument("array", "{0} - length: {1} read at offset: {2} does not fit the remaining size of 'array'", "ParameterVectorBoolean.FromBinaryOverride", length, offset);
      }
      offset = offset + sizeLength;
      Boolean[] v = new Boolean[length];
      for (int i = 0; i < length; i++) {
        // Any nonzero byte reads as true, not only 1.
        v[i] = (array[offset] == 0) ? false : true;
        offset = offset + sizeValue;
      }
      // Set value
      SetValue(v);
    }
    #endregion Binary
  }
}
