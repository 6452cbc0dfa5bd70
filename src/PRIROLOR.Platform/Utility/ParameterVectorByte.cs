using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace PRIROLOR.Platform.Utility {
  // *****************************************************
  // *********** : class ParameterVectorByte *****************
  // **************************************************
  [Serializable]
  [ComVisible(false)]
  internal class ParameterVectorByte : ParameterVector<Byte>, IParameterVectorByte {
    private const string versionVectorByte = "1";
  
    #region Clone

    public override object Clone() {
      return new ParameterVectorByte(this);
    }

    #endregion Clone

    #region Binary

    public override byte[] ToBinary() {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        Byte[] v = Undefined ? null : ((IParameterVector<Byte>)this).Value;
        int length = v != null ? v.Length : 0;
        // Count header plus one raw byte per element; for example 3 bytes gives 4 + 3 = 7 bytes.
        int size = sizeLength + length * sizeValue;
        byte[] b = new byte[size];

        // Length
        Array.Copy(BitConverter.GetBytes(length), 0, b, 0, sizeLength);
        // Value
        if (v != null) {
          int position = sizeLength;
          for (int i = 0; i < length; i++) {
            b[position] = v[i];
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

    #region Constructor / Destructor

    /// <summary>
    /// Creation from serialized state, e.g. settings file
    /// </summary>
    public ParameterVectorByte() { }

    public ParameterVectorByte(string name, IValueDomain valueDomain) : base(name, valueDomain) { }

    // For creating with additional specified property
    /// <summary>
    /// Creation with serialization. The object data is contained
    /// in 'info', and it must be added to 'info' in 'GetObjectData'
    /// which is the key-value mechanism-pair used in serialization
    /// see also: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemruntimeserializationisetobjectdatamemberstopic.asp
    /// </summary>
    public ParameterVectorByte(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ParameterVectorByte(BKXmlTextReader xmlReader) : base(xmlReader) { }

    /// <summary>
    /// Copy Constructor creates a copy of 'par'
    /// and doesn't copy any observers.
    /// </summary>
    /// <param name="par"></param>
    public ParameterVectorByte(ParameterVectorByte par) : base(par) { }

    #endregion Constructor / Destructor
      
    #region Binary

    protected override void FromBinaryOverride(byte[] array, ref int offset) {
      if (array.Length < (offset + sizeValue)) {
        throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorByte.FromBinaryOverride", sizeValue, offset);
      }
      int length = BitConverter.ToInt32(array, offset);
      // Rejects a negative count or one larger than the bytes left, before anything is allocated.
      if (length < 0 || length > (array.Length - offset - sizeLength) / sizeValue) {
        throw ErrorUtility.Argument("array", "{0} - length: {1} read at offset: {2} does not fit the remaining size of 'array'", "ParameterVectorByte.FromBinaryOverride", length, offset);
      }
      offset = offset + sizeLength;
      Byte[] v = new Byte[length];
      for (int i = 0; i < length; i++) {
        v[i] = array[offset];
        offset = offset + sizeValue;
      }
      // Set value
      SetValue(v);
    }
    #endregion Binary

  }
}
