/*
 * Binds the generic vector parameter to Double, adding a binary form made of a length prefix
 * followed by one fixed-width slot per element, each filled from BitConverter in the platform's
 * byte order. ToBinary and FromBinaryOverride must agree on that layout, and the
 * IParameterVectorDouble members forward to the IParameterVector<Double> implementation.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace PRIROLOR.Platform.Utility {
  // *****************************************************
  // *********** : class ParameterVectorDouble *****************
  // **************************************************
  #region Coclass interface

  [GuidAttribute("5F4D079B-112A-42ec-B86B-68ACC1415F83")]
  [ClassInterface(ClassInterfaceType.None)]

  #endregion Coclass interface
  [Serializable]
  internal class ParameterVectorDouble : ParameterVector<Double>, IParameterVectorDouble {
    private const string versionVectorDouble = "1";

    #region Clone

    public override object Clone() {
      // Uses the copy constructor, so the clone has its own array and no observers.
      return new ParameterVectorDouble(this);
    }

    #endregion Clone

    #region Binary

    /// <summary>
    /// An undefined parameter writes only a zero length prefix and no element slots.
    /// </summary>
    public override byte[] ToBinary() {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        Double[] v = Undefined ? null : ((IParameterVector<Double>)this).Value;
        int length = v != null ? v.Length : 0;
        // E.g. {1.5, 2.0} with sizeLength 4 and sizeValue 8 gives 4 + 2 * 8 = 20 bytes.
        int size = sizeLength + length * sizeValue;
        byte[] b = new byte[size];

        // Length
        Array.Copy(BitConverter.GetBytes(length), 0, b, 0, sizeLength);
        // Value
        if (v != null) {
          int position = sizeLength;
          for (int i = 0; i < length; i++) {
            // BitConverter.GetBytes on a double gives 8 bytes in platform byte order, of which
            // sizeValue bytes are copied into the slot.
            Array.Copy(BitConverter.GetBytes(v[i]), 0, b, position, sizeValue);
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
    #region IParameterVectorDouble

    Double[] IParameterVectorDouble.Value {
      get {
        // Forwards to the generic typed property, which does the locking, settings loading and
        // undefined fallback.
        return ((IParameterVector<Double>)this).Value;
      }
      set {
        ((IParameterVector<Double>)this).Value = value;
      }
    }

    Double IParameterVectorDouble.this[int index] {
      get {
        return ((IParameterVector<Double>)this)[index];
      }
      set {
        ((IParameterVector<Double>)this)[index] = value;
      }
    }

    public virtual bool Validate(double value) {
      return ((IParameterVector<Double>)this).Validate(value);
    }

    #endregion IParameterVectorDouble

    #region Constructor / Destructor

    /// <summary>
    /// Creation from serialized state, e.g. settings file
    /// </summary>
    public ParameterVectorDouble() { }

    public ParameterVectorDouble(string name, IValueDomain valueDomain) : base(name, valueDomain) { }

    // For creating with additional specified property
    /// <summary>
    /// Creation with serialization. The object data is contained
    /// in 'info', and it must be added to 'info' in 'GetObjectData'
    /// which is the key-value mechanism-pair used in serialization
    /// see also: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemruntimeserializationisetobjectdatamemberstopic.asp
    /// </summary>
    public ParameterVectorDouble(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ParameterVectorDouble(BKXmlTextReader xmlReader) : base(xmlReader) { }

    /// <summary>
    /// Copy Constructor creates a copy of 'par'
    /// and doesn't copy any observers.
    /// </summary>
    /// <param name="par"></param>
    public ParameterVectorDouble(ParameterVectorDouble par) : base(par) { }

    #endregion Constructor / Destructor
       
    #region Binary

    protected override void FromBinaryOverride(byte[] array, ref int offset) {
      // The prefix must fit from offset before the Int32 length is read from it.
      if (array.Length < (offset + sizeLength)) {
        throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorDouble.FromBinaryOverride", sizeLength, offset);
      }
      int length = BitConverter.ToInt32(array, offset);
      // E.g. a 30-byte array at offset 2 with sizeLength 4 and sizeValue 8 allows (30 - 2 - 4) / 8
      // = 3 elements; negative lengths are rejected.
      if (length < 0 || length > (array.Length - offset - sizeLength) / sizeValue) {
        throw ErrorUtility.Argument("array", "{0} - length: {1} read at offset: {2} does not fit the remaining size of 'array'", "ParameterVectorDouble.FromBinaryOverride", length, offset);
      }
      offset = offset + sizeLength;
      Double[] v = new Double[length];
      for (int i = 0; i < length; i++) {
        // Each double is read from offset in platform byte order, and offset then moves one slot
        // on, so on return it points just past this parameter's data.
        v[i] = BitConverter.ToDouble(array, offset);
        offset = offset + sizeValue;
      }
      // Set value
      SetValue(v);
    }
    #endregion Binary
  }
}
