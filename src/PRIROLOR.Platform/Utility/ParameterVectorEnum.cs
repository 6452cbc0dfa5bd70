/*
 * Holds a vector of enum-like values of type T, stored in binary form as Int32 values behind a
 * length prefix. Besides the typed generic interface it exposes the vector as boxed objects
 * through IParameterVectorObject, whose SetValue copies an arbitrary Array into a T[] and hands it
 * to the typed Value setter, so the same change rules and events apply. ToBinary and
 * FromBinaryOverride must agree on the slot layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;


namespace PRIROLOR.Platform.Utility {
  // *****************************************************
  // *********** : class ParameterVectorEnum<T> *****************
  // **************************************************
  [Serializable]
  [ComVisibleAttribute(false)]
  internal class ParameterVectorEnum<T> : ParameterVector<T>, IParameterVectorEnum<T> {
    private const string versionVectorEnumGeneric = "1";

    #region Clone

    public override object Clone() {
      // Uses the copy constructor, so the clone has its own array and no observers.
      return new ParameterVectorEnum<T>(this);
    }

    #endregion Clone

    #region Binary

    public override byte[] ToBinary() {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        // Reads through the object-typed Value property and converts the result to Int32[] with
        // ParameterUtil; an undefined parameter writes only a zero length.
        Int32[] v = Undefined ? null : ParameterUtil.ValueVectorToDataType<Int32>(Value);
        int length = v != null ? v.Length : 0;
        int size = sizeLength + length * sizeValue;
        byte[] b = new byte[size];

        // Length
        Array.Copy(BitConverter.GetBytes(length), 0, b, 0, sizeLength);
        // Value
        if (v != null) {
          int position = sizeLength;
          for (int i = 0; i < length; i++) {
            // Each Int32 is turned into bytes in platform byte order, and sizeValue bytes are
            // copied into its slot.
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

    #region IParameterVectorObject

    Object[] IParameterVectorObject.Value {
      get {
        // Each element is boxed into a new Object[], which works for value-type members as well.
        T[] v = ((IParameterVector<T>)this).Value;
        // Each element is boxed into a new object array, so changes to the returned array do not
        // reach the stored vector.
        return v == null ? null : Array.ConvertAll<T, Object>(v, x => x);
      }
      set {
        ((IParameterVector<T>)this).Value = ParameterUtil.ValueVectorToDataType<T>(value);
      }
    }

    /// <summary>
    /// Checks null, write access, vector rank and validity, then copies the elements into a new T[]
    /// and assigns it through the typed Value setter, which repeats its own checks and raises the
    /// change events.
    /// </summary>
    void IParameterVectorObject.SetValue(Array value) {
      if (disposed) {
        ObjectDisposed("SetValue");
      }
      bool writeLocked = false;
      LockCookie cookie = new LockCookie();
      if (synchronized) {
        writeLocked = AcquireWriteLock(ref cookie);
      }
      try {
        if (value == null) {
          throw new ArgumentNullException("SetValue", "ParameterVectorObject.Value - value must not be 'null'");
        }
        // Check access
        if ((access & ParameterAccess.Write) == 0) {
          // Access denied to change value
          throw new InvalidOperationException("ParameterVectorObject.SetValue - property cannot be changed");
        }
        // Check if it is a vector
        if (Rank != 1) {
          throw ErrorUtility.Argument("value", "{0} - parameter: '{1}' is not a vector, this is required when using 'Array' argument", "ParameterVectorObject.SetValue(Array)", name);
        }
        // Check validity of value
        if (validating && !Validate(value)) {
          throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
        }
        int count = value.Length;
        T[] v = new T[count];
        // Array.CopyTo throws if an element cannot be stored in the T[] target.
        value.CopyTo(v, 0);
        ((IParameterVector<T>)this).Value = v;
      } finally {
        if (synchronized) {
          ReleaseWriteLock(writeLocked, ref cookie);
        }
      }
    }

    #endregion IParameterVectorObject

    #region Validate

    /// <summary>
    /// Same two passes as Validate(T[]), domain first and then constraints, applied to boxed
    /// elements; an empty array is valid.
    /// </summary>
    public virtual bool Validate(System.Object[] value) {
      if (disposed) {
        ObjectDisposed("Validate");
      }
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        int i;
        // Check parameter type specific constraints
        if (valueDomain != null) {
          for (i = 0; i < value.Length; i++) {
            if (!valueDomain.Validate(value[i])) {
              return (false);
            }
          }
        }
        // Check general additional constraints
        if (constraints != null) {
          for (i = 0; i < value.Length; i++) {
            if (!constraints.Validate(ParameterConstraintMode.Immediate, this, value[i])) {
              return (false);
            }
          }
        }
        return (true);
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }

    #endregion Validate

    #region Constructor / Destructor

    /// <summary>
    /// Creation from serialized state, e.g. settings file
    /// </summary>
    public ParameterVectorEnum() { }

    public ParameterVectorEnum(string name, IValueDomain valueDomain) : base(name, valueDomain) { }

    // For creating with additional specified property
    /// <summary>
    /// Creation with serialization. The object data is contained
    /// in 'info', and it must be added to 'info' in 'GetObjectData'
    /// which is the key-value mechanism-pair used in serialization
    /// see also: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemruntimeserializationisetobjectdatamemberstopic.asp
    /// </summary>
    public ParameterVectorEnum(SerializationInfo info, StreamingContext context) : base(info, context) { }

    public ParameterVectorEnum(BKXmlTextReader xmlReader) : base(xmlReader) { }

    /// <summary>
    /// Copy Constructor creates a copy of 'par'
    /// and doesn't copy any observers.
    /// </summary>
    /// <param name="par"></param>
    public ParameterVectorEnum(ParameterVectorEnum<T> par) : base(par) { }

    #endregion Constructor / Destructor
       
    #region Binary

    /// <summary>
    /// Reads the layout ToBinary writes: a length prefix, then one Int32 per slot, moving offset
    /// past the whole block for the caller.
    /// </summary>
    protected override void FromBinaryOverride(byte[] array, ref int offset) {
      if (array.Length < (offset + sizeValue)) {
        throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterVectorBoolean.FromBinaryOverride", sizeValue, offset);
      }
      int length = BitConverter.ToInt32(array, offset);
      // E.g. a 16-byte array at offset 0 with sizeLength 4 and sizeValue 4 allows (16 - 0 - 4) / 4
      // = 3 elements; negative lengths are rejected.
      if (length < 0 || length > (array.Length - offset - sizeLength) / sizeValue) {
        throw ErrorUtility.Argument("array", "{0} - length: {1} read at offset: {2} does not fit the remaining size of 'array'", "ParameterVectorEnum.FromBinaryOverride", length, offset);
      }
      offset = offset + sizeLength;
      Int32[] v = new Int32[length];
      for (int i = 0; i < length; i++) {
        // Values come back as Int32, and it is this Int32[] that is passed to SetValue, not a T[].
        v[i] = BitConverter.ToInt32(array, offset);
        offset = offset + sizeValue;
      }
      // Set value
      SetValue(v);
    }
    #endregion Binary
  }
}
