/*
 * Stores a one-dimensional array of T as a parameter value on top of the Parameter base class, and
 * exposes it both as a plain object and through the typed IParameterVector<T> interface. The
 * object-typed members (Value, the indexer, UndefinedValue) convert their argument with
 * ParameterUtil and forward to the explicit typed members, which do the checking, locking and
 * event raising. Members that take a lock do so only when the synchronized flag is set, and
 * release it in finally. While the parameter is flagged undefined, reads fall back to the stored
 * undefinedValue array, and a setting-backed parameter loads itself on first access. Subclasses
 * add the binary encoding and their per-type interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using System.Text;


namespace PRIROLOR.Platform.Utility {
  // *****************************************************
  // *********** : class ParameterVector<T> *****************
  // **************************************************
  [Serializable]
  [ComVisibleAttribute(false)]
  internal abstract class ParameterVector<T> : Parameter, IParameterVector<T>, IBKXmlSerializable {
    #region Fields

    /// <summary>
    /// Cached type objects; the array type is the known type used by the XML writer, the XML reader
    /// and the SerializationInfo lookups, so all three stay in step only while they share it.
    /// </summary>
    protected Type m_typeT = typeof(T);
    protected Type m_typeVectorT = typeof(T[]);
    private const string VersionVectorGeneric = "1";

    /// <summary>
    /// Byte width of the Int32 length prefix that subclasses write in front of their binary form.
    /// </summary>
    protected static readonly int sizeLength = ParameterUtil.SizeOfDataType(ParameterDataType.Int32);
    /// <summary>
    /// Byte width of one element slot in the binary form, taken from the data type mapped to T; as
    /// a static of a generic class, each closed T gets its own value.
    /// </summary>
    protected static readonly int sizeValue = ParameterUtil.SizeOfDataType(ParameterUtil.DataTypeOfType(typeof(T)));

    /// <summary>
    /// Current vector; starts as an empty array in the named constructor, is replaced whole by the
    /// typed Value setter and is changed in place by the typed indexer.
    /// </summary>
    protected T[] m_val;

    #endregion Fields

    #region ISerializable

    /// <summary>
    /// Adds only "Value" after the base entries; the serialization constructor reads "DefaultValue"
    /// and "Value" by name, so the key names must match on both sides.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        base.GetObjectData(info, context);
        info.AddValue("Value", m_val);
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }
    #endregion ISerializable

    #region IBKXmlSerializable

    /// <summary>
    /// Writes the base content first, then a "Value" element typed as T[]; the XML reader
    /// constructor reads it back in that same order after base(xmlReader).
    /// </summary>
    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        base.BKXmlSerialize(xmlTextWriter);
        BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value", m_typeVectorT, m_val);
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }
    #endregion IBKXmlSerializable

    #region Constructor / Destructor

    /// <summary>
    /// Creation from serialized state, e.g. settings file
    /// </summary>
    public ParameterVector() {
    }

    /// <summary>
    /// A new parameter holds a zero-length vector as both default and current value, so Value and
    /// Text work before any assignment.
    /// </summary>
    public ParameterVector(string name, IValueDomain valueDomain)
      : base(name, valueDomain) {
      DefaultValue = new T[0];
      m_val = new T[0];
    }

    // For creating with additional specified property
    /// <summary>
    /// Creation with serialization. The object data is contained
    /// in 'info', and it must be added to 'info' in 'GetObjectData'
    /// which is the key-value mechanism-pair used in serialization
    /// see also: http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemruntimeserializationisetobjectdatamemberstopic.asp
    /// </summary>
    public ParameterVector(SerializationInfo info, StreamingContext context)
      : base(info, context) {
      // Both entries are fetched as T[]; the "Value" key matches the one written in GetObjectData.
      defaultValue = info.GetValue("DefaultValue", m_typeVectorT);
      m_val = (T[])info.GetValue("Value", m_typeVectorT);
    }

    public ParameterVector(BKXmlTextReader xmlReader)
      : base(xmlReader) {
      // Reads the element right after the base constructor has consumed its part of the stream,
      // which is the order BKXmlSerialize writes.
      m_val = (T[])BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value", m_typeVectorT);
    }

    /// <summary>
    /// Copy Constructor creates a copy of 'par'
    /// and doesn't copy any observers.
    /// </summary>
    /// <param name="par"></param>
    public ParameterVector(ParameterVector<T> par)
      : base(par) {
      // Events are turned off for the whole copy setup, including the dirty update below, and
      // turned back on at the end.
      ValueEventsOverride(false);
      // Cloning the array means the copy and par never share one vector, so writes through the
      // indexer on one do not show in the other.
      m_val = (T[])par.m_val.Clone();
      if (IsSetting) {
        InternalUpdateIsDirty(undefined, m_val);
      }
      ValueEventsOverride(true);
    }

    #endregion Constructor / Destructor

    /// <summary>
    /// Loads the setting before checking so the stored vector is the one validated; an undefined
    /// parameter counts as valid without looking at any value.
    /// </summary>
    protected override bool Validate() {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        // Load settings if not done
        if (IsSetting && !settingIsLoaded) {
          ((ISetting)this).Load();
        }
        // Default value never changed if undefined
        if (undefined) {
          return true;
        }
        return Validate(m_val);
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }

    #region Equals / Hashcode

    /// <summary>
    /// Equal only when base equality holds and the other object is an IParameterVector&lt;T&gt;
    /// whose default, undefined and current values all match element by element; an undefined value
    /// present on only one side makes them differ.
    /// </summary>
    public override bool Equals(object obj) {
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        if (!base.Equals(obj)) {
          return false;
        }
        IParameterVector<T> p = obj as IParameterVector<T>;
        if (p == null) {
          return false;
        }
        // DefaultValue
        IParameter tmp1 = p;
        // Both defaults are handled as arrays; ValueEqualsOverride(object, object) then dispatches
        // to the element-wise overload.
        System.Array dft1 = (System.Array)this.defaultValue;
        System.Array dft2 = (System.Array)tmp1.DefaultValue;
        if (!ValueEqualsOverride(dft1, dft2)) {
          return false;
        }
        // UndefinedValue
        if ((undefinedValue == null) != (tmp1.UndefinedValue == null)) {
          return false;
        }
        if ((undefinedValue != null) && (tmp1.UndefinedValue != null)) {
          System.Array udf1 = (System.Array)this.undefinedValue;
          System.Array udf2 = (System.Array)tmp1.UndefinedValue;
          if (!ValueEqualsOverride(udf1, udf2)) {
            return false;
          }
        }
        // Value
        if (!ValueEqualsOverride(this.m_val, p.Value)) {
          return false;
        }
        return true;
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }

    public override int GetHashCode() {
      // Kept to the base hash; any pair this Equals accepts has already passed base.Equals.
      return base.GetHashCode();
    }

    #endregion Equals / Hashcode

    public override int Rank {
      // Reports a one-dimensional value; SetValue(Array) in the enum subclass relies on this.
      get { return 1; }
    }

    public virtual void GetValue(ref T[] value) {
      // Goes through the typed Value getter, so settings loading and the undefined fallback apply
      // here too.
      value = ((IParameterVector<T>)this).Value;
    }

    public override object UndefinedValue {
      get {
        if (disposed) {
          ObjectDisposed("UndefinedValue");
        }
        bool readLocked = false;
        if (synchronized) {
          readLocked = AcquireReadLock();
        }
        try {
          // Unlike the typed getter, which gives an empty array, this getter returns null when no
          // undefined value is stored.
          if (undefinedValue == null) {
            return undefinedValue;
          }
          return ((IParameterVector<T>)this).UndefinedValue;
        } finally {
          if (synchronized) {
            ReleaseReadLock(readLocked);
          }
        }
      }
      set {
        ((IParameterVector<T>)this).UndefinedValue = ParameterUtil.ValueVectorToDataType<T>(value);
      }
    }

    #region Value

    //
    // Overridden property 'Value' (object)
    //
    public override object Value {
      get {
        return ((IParameterVector<T>)this).Value;
      }
      set {
        bool writeLocked = false;
        LockCookie cookie = new LockCookie();
        if (synchronized) {
          writeLocked = AcquireWriteLock(ref cookie);
        }
        try {
          ((IParameterVector<T>)this).Value = ParameterUtil.ValueVectorToDataType<T>(value);
        } finally {
          if (synchronized) {
            ReleaseWriteLock(writeLocked, ref cookie);
          }
        }
      }
    }

    //
    // Overridden property 'this' (indexer)
    //
    public override object this[int index] {
      get {
        return ((IParameterVector<T>)this)[index];
      }
      set {
        if (disposed) {
          ObjectDisposed("this[int]");
        }
        bool writeLocked = false;
        LockCookie cookie = new LockCookie();
        if (synchronized) {
          writeLocked = AcquireWriteLock(ref cookie);
        }
        try {
          ((IParameterVector<T>)this)[index] = (T)ParameterUtil.ValueToDataType(DataType, value);
        } finally {
          if (synchronized) {
            ReleaseWriteLock(writeLocked, ref cookie);
          }
        }
      }
    }


    #endregion Value

    #region Text

    /// <summary>
    /// Joins each element's domain text with ";", e.g. {1, 2, 3} gives "1;2;3" when the domain
    /// renders numbers plainly; an empty vector gives an empty string.
    /// </summary>
    public override string Text() {
      if (disposed) {
        ObjectDisposed("Text");
      }
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        // Load settings if not done
        if (IsSetting && !settingIsLoaded) {
          ((ISetting)this).Load();
        }
        // While undefined, the undefined array is shown instead of the current vector; v stays
        // null when no undefined value is set, which yields an empty string.
        T[] v = null;
        if (undefined) {
          if (undefinedValue != null) {
            v = (T[])undefinedValue;
          }
        } else {
          v = m_val;
        }
        if (v != null) {
          string separator = ";";
          StringBuilder sb = new StringBuilder();
          int count = v.Length;
          for (int i = 0; i < count; i++) {
            if (i != 0) {
              sb.Append(separator);
            }
            sb.Append(valueDomain.Text((object)v[i]));
          }
          return sb.ToString();
        }
        return string.Empty;
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }

    /// <summary>
    /// Picks the source the same way as Text(); the index is not range-checked here, so an index
    /// outside the chosen array throws from the array access.
    /// </summary>
    public override string Text(int index) {
      if (disposed) {
        ObjectDisposed("Text");
      }
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        // Load settings if not done
        if (IsSetting && !settingIsLoaded) {
          ((ISetting)this).Load();
        }
        if (undefined) {
          // Value is currently undefined - i.e. use undefinedValue
          if (undefinedValue != null) {
            // Reads through the typed UndefinedValue getter, which converts the stored value to
            // T[] first.
            return (valueDomain.Text((object)((IParameterVector<T>)this).UndefinedValue[index]));
          } else {
            return (string.Empty);
          }
        }
        // Value is defined
        return (valueDomain.Text(m_val[index]));
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }


    #endregion Text

    #region Validate

    /// <summary>
    /// Dispatches on runtime type: a T[] is checked element by element, any other array goes to the
    /// IParameter Validate(Array) overload, and anything else is cast to one T; a failed cast gives
    /// false instead of an exception.
    /// </summary>
    public override bool Validate(object value) {
      if (disposed) {
        ObjectDisposed("Validate");
      }
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        if (value is T[]) {
          return (Validate((T[])value));
        } else if (value is Array) {
          return (((IParameter)this).Validate((Array)value));
        } else {
          return (((IParameterVector<T>)this).Validate((T)value));
        }
      } catch (InvalidCastException) {
        return false;
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }
    #endregion Validate

    #region IParameterVector<T>

    #region UndefinedValue

    T[] IParameterVector<T>.UndefinedValue {
      get {
        if (disposed) {
          ObjectDisposed("ParameterVector<T>.UndefinedValue (get)");
        }
        bool readLocked = false;
        if (synchronized) {
          readLocked = AcquireReadLock();
        }
        try {
          // Returns a zero-length array, not null, when no undefined value is stored, so callers
          // can read Length without a null check.
          if (undefinedValue == null) {
            return new T[0];
          }
          // The stored value is converted to T[] rather than returned as is.
          return ParameterUtil.ValueVectorToDataType<T>(undefinedValue);
        } finally {
          if (synchronized) {
            ReleaseReadLock(readLocked);
          }
        }
      }
      set {
        if (disposed) {
          ObjectDisposed("Parameter<T>.UndefinedValue (set)");
        }
        bool writeLocked = false;
        LockCookie cookie = new LockCookie();
        if (synchronized) {
          writeLocked = AcquireWriteLock(ref cookie);
        }
        try {
          // Check access
          ParameterAccess access = this.access;
          // Without write access the change is rejected with an exception before any event handler
          // sees it.
          if ((access & ParameterAccess.Write) == 0) {
            // Access denied to change UndefinedValue
            throw new InvalidOperationException("Parameter.UndefinedValue - property cannot be changed");
          }
          // Check if new value is the same
          if (!alwaysUpdate && Object.Equals(undefinedValue, value)) {
            return;
          }
          // (Do / Do not) Call event handlers: BeforeChange
          if (OnBeforeChange(ParameterChange.UndefinedValue, value)) {
            return;
          }
          // Update state:
          if (value != null) {
            // Convert
            if (value.GetType().IsArray) {
              // Value is array
              undefinedValue = ParameterUtil.ValueVectorToDataType<T>(value);
            } else {
              // Value is single element, convert also
              undefinedValue = new T[1] { (T)ParameterUtil.ValueToDataType(DataType, value) };
            }
          } else {
            // Null removes the undefined value, after which the typed getter gives an empty array.
            undefinedValue = null;
          }
        } finally {
          if (synchronized) {
            ReleaseWriteLock(writeLocked, ref cookie);
          }
        }
        // (Do / Do not) Call event handlers: AfterChange
        OnAfterChange(ParameterChange.UndefinedValue);
      }
    }

    #endregion UndefinedValue

    #region Value

    T[] IParameterVector<T>.Value {
      get {
        if (disposed) {
          ObjectDisposed("Value");
        }
        bool readLocked = false;
        if (synchronized) {
          readLocked = AcquireReadLock();
        }
        try {
          // Load settings if not done
          if (IsSetting && !settingIsLoaded) {
            ((ISetting)this).Load();
          }
          // Give value
          if (undefined) {
            // Check for 'undefinedValue'
            if (undefinedValue is T[]) {
              return ((T[])undefinedValue);
            }
            throw ErrorUtility.InvalidOperation("{0} - Parameter: '{1}' is undefined - cannot return value (no undefined value has been defined)", "ParameterVector<T>.Value (get)", this.Name);
          }
          return (m_val);
        } finally {
          if (synchronized) {
            ReleaseReadLock(readLocked);
          }
        }
      }
      // Order of checks: null rejected, write access, validation while validating, setting load,
      // skip when unchanged, BeforeChange veto, then the new vector is stored and the defaulted
      // and undefined flags are cleared.
      set {
        if (disposed) {
          ObjectDisposed("Value");
        }
        bool writeLocked = false;
        LockCookie cookie = new LockCookie();
        if (synchronized) {
          writeLocked = AcquireWriteLock(ref cookie);
        }
        try {
          // Check
          if (value == null) {
            throw ErrorUtility.NullArgument("value", "ParameterVector<T>.Value (set)");
          }

          // Check access
          if ((access & ParameterAccess.Write) == 0) {
            // Access denied to change value
            ObjectNoChange("ParameterVector<T>.Value (set)");
          }
          // Check validity
          if (validating && !Validate(value)) {
            throw ErrorUtility.InvalidOperation("{0} - value of parameter: '{1}' is undefined, but no 'UndefinedValue' has been defined - so a value cannot be returned", "ParameterVector<T>.Value (set)", name);
          }
          // Load settings if not done
          if (IsSetting && !settingIsLoaded) {
            ((ISetting)this).Load();
          }

          // Check if new value equals current
          if (!alwaysUpdate && !undefined && ValueEqualsOverride(m_val, value)) {
            return;
          }
          // (Do / Do not) Call event handlers: BeforeChange - only for
          // value changes and check if handler allows modification
          if (validating && OnBeforeChange(ParameterChange.Value, value)) {
            return;
          }

          // Update state:
          m_val = value;
          defaulted = false;
          this.ClearUndefined();
          if (IsSetting) {
            // Marks the setting dirty against the newly stored vector.
            InternalUpdateIsDirty(false, value);
          }
        } finally {
          if (synchronized) {
            ReleaseWriteLock(writeLocked, ref cookie);
          }
        }
        // (Do / Do not) Call event handlers: AfterChange
        OnAfterChange(ParameterChange.Value, value);
      }
    }
    #endregion Value

    #region Indexer

    //
    // Indexer
    //
    T IParameterVector<T>.this[int index] {
      get {
        if (disposed) {
          ObjectDisposed("this[int]");
        }
        bool readLocked = false;
        if (synchronized) {
          readLocked = AcquireReadLock();
        }
        try {
          // Load settings if not done
          if (IsSetting && !settingIsLoaded) {
            ((ISetting)this).Load();
          }
          // Reads the current vector directly, without the undefined fallback the Value getter
          // uses; an index outside it throws.
          return m_val[index];
        } finally {
          if (synchronized) {
            ReleaseReadLock(readLocked);
          }
        }
      }
      // Works like the Value setter but updates one element of the existing vector in place, so
      // the index must lie within its current length.
      set {
        if (disposed) {
          ObjectDisposed("this[int]");
        }
        bool writeLocked = false;
        LockCookie cookie = new LockCookie();
        if (synchronized) {
          writeLocked = AcquireWriteLock(ref cookie);
        }
        try {
          // Check access
          if ((access & ParameterAccess.Write) == 0) {
            // Access denied to change value
            throw new InvalidOperationException("ParameterVector<T>[int] - property cannot be changed");
          }
          // Check validity of value
          if (validating && !Validate(value)) {
            throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
          }

          T v = value;
          // For Object-typed parameters the stored element is what valueDomain.Find returns for
          // the given value, not the argument itself.
          if (DataType == ParameterDataType.Object) {
            v = (T)valueDomain.Find(value);
          }

          // Load settings if not done
          if (IsSetting && !settingIsLoaded) {
            ((ISetting)this).Load();
          }
          // Check if new value equals current
          if (!alwaysUpdate && !undefined && ValueEqualsOverride(m_val[index], v)) {
            return;
          }
          // (Do / Do not) Call event handlers: BeforeChange - only for
          // value changes and check if handler allows modification
          if (validating && OnBeforeChange(ParameterChange.Value, v)) {
            return;
          }

          // Update state:
          m_val[index] = v;
          defaulted = false;
          this.ClearUndefined();
          if (IsSetting) {
            InternalUpdateIsDirty(false, v);
          }
        } finally {
          if (synchronized) {
            ReleaseWriteLock(writeLocked, ref cookie);
          }
        }
        // (Do / Do not) Call event handlers: AfterChange
        OnAfterChange(ParameterChange.Value, value);
      }
    }

    #endregion Indexer

    #region Validate

    // Checks validity of value using valueDomain and constraints
    bool IParameterVector<T>.Validate(T value) {
      // A single element must pass the value domain first and then the Immediate-mode constraints;
      // a missing domain or constraint set is skipped.
      if (disposed) {
        ObjectDisposed("Validate");
      }
      bool readLocked = false;
      if (synchronized) {
        readLocked = AcquireReadLock();
      }
      try {
        // Check parameter type specific constraints
        if ((valueDomain != null) && !valueDomain.Validate(value)) {
          return (false);
        }
        // Check general additional constraints
        if ((constraints != null) &&
         !constraints.Validate(ParameterConstraintMode.Immediate, this, value)) {
          return (false);
        }
        return (true);
      } finally {
        if (synchronized) {
          ReleaseReadLock(readLocked);
        }
      }
    }

    /// <summary>
    /// Every element must pass the domain before any constraint is checked, and the first failure
    /// returns false; an empty array is valid. E.g. {3, -1} fails at index 1 when the domain
    /// rejects negatives.
    /// </summary>
    public virtual bool Validate(T[] value) {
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
    
    #endregion IParameterVector<T>
    
    #region Compare

    protected virtual bool ValueEqualsOverride(object val1, object val2) {
      // Null matches only null; otherwise the runtime type of val1 picks the array or the
      // single-element comparison, and val2 is cast to the same kind.
      if (val1 == null) {
        return val2 == null;
      } else if (val2 == null) {
        return false;
      }
      if (val1.GetType().IsArray) {
        return ValueEqualsOverride((T[])val1, (T[])val2);
      } else {
        return ValueEqualsOverride((T)val1, (T)val2);
      }
    }

    protected virtual bool ValueEqualsOverride(T val1, T val2) {
      // Element equality via Object.Equals; the array overload calls this for each pair, so
      // overriding it changes how whole vectors compare.
      return Object.Equals(val1, val2);
    }

    /// <summary>
    /// Equal when both are null, or when the lengths match and each pair is equal; e.g. {1, 2}
    /// against {1, 2, 3} fails on length before any element is compared.
    /// </summary>
    protected virtual bool ValueEqualsOverride(T[] val1, T[] val2) {
      if (val1 == null) {
        if (val2 == null) {
          return true;
        } else {
          return false;
        }
      } else if (val2 == null) {
        return false;
      }
      int count = val1.Length;
      if (count != val2.Length) {
        return false;
      }
      for (int i = 0; i < count; i++) {
        if (!ValueEqualsOverride(val1[i], val2[i])) {
          return false;
        }
      }
      return true;
    }

    #endregion Compare

  }
}
