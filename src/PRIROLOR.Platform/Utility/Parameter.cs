//Parameter.cs
using System;
using System.Xml;
using System.Globalization;
using System.ComponentModel;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Threading;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Generic abstract base class for a Platform Parameter (cannot be instantiated)
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    [DefaultEvent("AfterChange"),
    DefaultProperty("Value"),
    Description("Generic abstract base class for a Platform Parameter (cannot be instantiated)")]
    abstract internal class Parameter<T>: Parameter
       ,IParameter<T>
    {
        private const string VersionGeneric = "1";

        #region Private/protected member variables
        protected static readonly Type m_typeT = typeof(T);
        protected static readonly int sizeValue;
        protected         T           m_val;
        #endregion

        #region Serialization/deserialization
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // AcquireReadLock is called only for synchronized parameters, and its returned flag is
            // handed back to ReleaseReadLock in the finally block, so the lock is released even if
            // serialization throws.
            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                base.GetObjectData(info, context);
                // A TimeSpan value is stored as its Ticks count (a long), not as the struct; the
                // SerializationInfo constructor reads it back with GetInt64, so both sides must
                // change together.
                if (Parameter<T>.m_typeT == ParameterUtil.typeTimeSpan)	info.AddValue("Value", ((TimeSpan) (object) m_val).Ticks);
                else                                                    info.AddValue("Value", m_val);
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }
        //
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                base.BKXmlSerialize(xmlTextWriter);
                // The branch chosen here must match the branch in the BKXmlTextReader constructor.
                // Primitives and enums are written plainly. Non-generic IParameterObject values
                // carry their runtime type. Strings go through the null-aware writer. Everything
                // else is written against the known Type.
                if (this.Type.IsPrimitive || this.Type.IsEnum)               BKXmlSerializationUtil.WriteElement         <T>(xmlTextWriter, "Value", m_val);
                else if (((object)this is IParameterObject) && !(((object)this) is IParameterObject<T>))
                                                                             BKXmlSerializationUtil.WriteElementWithType         (xmlTextWriter, "Value", m_val);
                else if (Parameter<T>.m_typeT == ParameterUtil.typeString) BKXmlSerializationUtil.WriteElementWithNull       (xmlTextWriter, "Value", (string)(object) m_val);
                else                                                         BKXmlSerializationUtil.WriteElementWithKnownType    (xmlTextWriter, "Value", this.Type, m_val);
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }
        #endregion

       #region Equals
        public override bool Equals(object obj)
        {
            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                // The base part (name and the other non-generic state) is compared first, so a
                // mismatch there ends the check before any value conversion runs.
                if (base.Equals(obj) == false) return (false);

                IParameter<T>                   par = (obj as IParameter<T>);
                if ((object) par    == null) return (false);

                IParameter             parameter = par;

                // Default and undefined values are compared through the object overload of
                // ValueEqualsOverride, which converts either side to T first, so an int 1 and a
                // double 1.0 can compare equal on a Parameter<double>.
                if (  this.ValueEqualsOverride(defaultValue, parameter.DefaultValue) == false) return (false);
                if (  this.ValueEqualsOverride(undefinedValue, parameter.UndefinedValue) == false) return (false);

                // While this parameter is undefined, the current values are not compared, so two
                // undefined parameters with different m_val contents are still equal.
                if (this.Undefined == false)
                {
                    Type type  = ParameterUtil.TypeOfDataType(this.DataType);
                    // Enums, interfaces and classes use object.Equals. Other data types use
                    // ParameterUtil.Compare, where a result of 0 means equal.
                    if ((type.IsEnum) || type.IsInterface || type.IsClass)
                    {
                        if (object.Equals(m_val, par.Value) == false) return (false);
                    }else
                    {
                        if (ParameterUtil.Compare(this.DataType, m_val, par.Value, this.name) != 0) return (false);
                    }
                }
                return (true);
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }
        /// <summary>
        /// The hash comes only from the base part. Equals here first requires base.Equals, so
        /// parameters that are equal also share a hash.
        /// </summary>
        public override int GetHashCode()  {return (base.GetHashCode());}
        #endregion

        #region IParameter Members
        public override int       Rank {get{return(0);}}
        /// <summary>
        /// This goes through the typed Value getter, so lazy setting load and undefined handling
        /// apply, and an undefined parameter without a usable UndefinedValue throws.
        /// </summary>
        public         virtual void GetValue(ref T value)  
        {
            value = ((IParameter<T>) this).Value;
        }
        public override object    UndefinedValue
        {
            get
            {
                if (this.disposed)
                    this.ObjectDisposed("UndefinedValue");

                bool lockCookie = false;
                if (this.synchronized) lockCookie = this.AcquireReadLock();
                try
                {
                    // No undefined value yields null. Otherwise the typed getter is used, which
                    // clones ICloneable reference values and converts to T.
                    if (undefinedValue == null) return (undefinedValue);
                    return (((IParameter<T>) this).UndefinedValue);
                }finally
                {
                    if (this.synchronized) this.ReleaseReadLock(lockCookie);
                }
            }
            set
            {
                if (this.disposed)
                    this.ObjectDisposed("UndefinedValue");

                bool          valueChanged = false;
                bool          lockTaken    = false;
                LockCookie    lockCookie   = new LockCookie();
                if (this.synchronized) lockTaken = this.AcquireWriteLock(ref lockCookie);
                try
                {
                    // The typed setter cannot receive null when T is a value type, so here null
                    // clears the stored undefined value directly. The same write-access, no-change
                    // and cancel checks run here as in the typed setter.
                    if ((value == null) && (Parameter<T>.m_typeT.IsClass == false) && (Parameter<T>.m_typeT.IsInterface == false))
                    {
                        if ((base.access & ParameterAccess.Write) == 0)	             this.ObjectNoChange("Parameter<T>.UndefinedValue (set)");
                        // Unless alwaysUpdate is set, storing the value already held is a no-op
                        // and raises no events.
                        if ((base.alwaysUpdate == false) && (object.Equals(undefinedValue, value) == true)) return;
                        // A true result from OnBeforeChange cancels the change.
                        if (this.OnBeforeChange(ParameterChange.UndefinedValue, value) == true)      return;

                        undefinedValue = value;
                        valueChanged   = true;
                    }else
                    {
                        ((IParameter<T>) this).UndefinedValue = (T) ParameterUtil.ValueToDataType(this.DataType, value);
                    }
                }finally
                {
                    if (this.synchronized) this.ReleaseWriteLock(lockTaken, ref lockCookie);
                }
                // The after-change notification is raised only once the write lock has been
                // released, and only when a value was actually stored.
                if (valueChanged) this.OnAfterChange(ParameterChange.UndefinedValue);
            }
        }
        public override object    Value
        {
            get
            {
                return(((IParameter<T>) this).Value);
            }
            set
            {
                // A null for a value-type T is rejected here, before conversion. Other values are
                // converted to T through the DataType, and SetValueT applies access, validation
                // and events.
                if ((Parameter<T>.m_typeT.IsClass == false) && (Parameter<T>.m_typeT.IsInterface == false) && (value == null)) throw ErrorUtility.NullArgument("value", "Parameter<T>.Value (set)");
                this.SetValueT((T) ParameterUtil.ValueToDataType(this.DataType, value));
            }
        }
        public override string Text()
        {
            if (this.disposed)
                this.ObjectDisposed("Text");

            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                // A setting loads itself lazily on first read. This is why a read can change
                // m_val.
                if ((this.IsSetting == true) && (this.settingIsLoaded == false)) ((ISetting) this).Load();
                if (this.undefined)
                {
                    // An undefined parameter shows its undefined value through the value domain,
                    // or the empty string when it has none.
                    if (undefinedValue != null) return(this.valueDomain.Text(undefinedValue));
                    return (string.Empty);
                }
                return(this.valueDomain.Text(m_val));
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }
        /// <summary>
        /// Each SetValue overload casts straight to T through object when T is exactly the
        /// argument's type. Any other pairing goes through ValueToDataType&lt;T&gt;. Both paths end
        /// in SetValueT.
        /// </summary>
        public override void      SetValue(bool   value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeBoolean) this.SetValueT((T)(object)(value)); 
            else                                                                   this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(char value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeChar) this.SetValueT((T)(object)(value)); 
            else                                                                this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(byte   value) 
        {
            if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeByte)
                this.SetValueT((T) (object) (value));
            else
                this.SetValueT(ParameterUtil.ValueToDataType<T>(value));
        }
        public override void SetValue(short  value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeInt16) this.SetValueT((T)(object)(value)); 
            else                                                                 this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        /// <summary>
        /// For example, SetValue(5) on a Parameter&lt;int&gt; stores the boxed 5 unchanged, while
        /// on a Parameter&lt;double&gt; the 5 is first converted by ValueToDataType&lt;double&gt;.
        /// </summary>
        public override void SetValue(int    value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeInt32) this.SetValueT((T)(object)(value)); 
            else                                                                 this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(long   value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeInt64) this.SetValueT((T)(object)(value)); 
            else                                                                 this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(float  value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeSingle) this.SetValueT((T)(object)(value)); 
            else                                                                  this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(double value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeDouble) this.SetValueT((T) (object) (value)); 
            else                                                                  this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(DateTime value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeDateTime) this.SetValueT((T)(object)(value)); 
            else                                                                    this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        public override void SetValue(TimeSpan value) 
        {
            if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeTimeSpan)
                this.SetValueT((T)(object)(value));
            else
                this.SetValueT(ParameterUtil.ValueToDataType<T>(value));
        }
        public override void SetValue(string value) 
        {
                 if (((object) Parameter<T>.m_typeT) == ParameterUtil.typeString) this.SetValueT((T)(object)(value)); 
            else                                                                  this.SetValueT(ParameterUtil.ValueToDataType<T>(value)); 
        }
        /// <summary>
        /// Only InvalidCastException and NullReferenceException from conversion or validation are
        /// turned into false. Any other exception from the conversion reaches the caller.
        /// </summary>
        public override bool Validate(object value)
        {
            try
            {
                return(((IParameter<T>) this).Validate((T) ParameterUtil.ValueToDataType(this.DataType, value)));
            }catch(InvalidCastException) {return(false);}
            catch(NullReferenceException) {return(false);}
        }
        #endregion

        #region IParameter<T> Members
        T IParameter<T>.UndefinedValue
        {
            get
            {
                if (this.disposed)
                    this.ObjectDisposed("Parameter<T>.UndefinedValue (get)");

                bool lockCookie = false;
                if (this.synchronized) lockCookie = this.AcquireReadLock();
                try
                {
                    // Without an undefined value, the zero value of the data type is returned
                    // rather than null.
                    if (undefinedValue == null) return ((T) ParameterUtil.ZeroValueForDataType(this.DataType));
                    // ICloneable reference values are handed out as clones, so callers cannot
                    // alter the stored undefined value through the returned object.
                    if ((Parameter<T>.m_typeT.IsClass == true) || (Parameter<T>.m_typeT.IsInterface == true))
                    {
                        ICloneable cloneable = (undefinedValue as ICloneable);
                        if (cloneable != null)
                            return ((T)cloneable.Clone());
                    }
                    return ((T) ParameterUtil.ValueToDataType(this.DataType, undefinedValue));
                }finally
                {
                    if (this.synchronized) this.ReleaseReadLock(lockCookie);
                }
            }
            set
            {
                if (this.disposed)
                    this.ObjectDisposed("Parameter<T>.UndefinedValue (set)");

                bool lockTaken = false;
                LockCookie lockCookie = new LockCookie();
                if (this.synchronized) lockTaken = this.AcquireWriteLock(ref lockCookie);
                try
                {
                        // Unlike the object setter, missing write access here throws
                        // InvalidOperationException directly.
                        if ((base.access & ParameterAccess.Write) == 0) throw new InvalidOperationException("Parameter.UndefinedValue - property cannot be changed");
                    if ((base.alwaysUpdate == false) && (object.Equals(undefinedValue, value) == true)) return;
                    if (this.OnBeforeChange(ParameterChange.UndefinedValue, value) == true)	return;
                    // For value types, value is never null, so only reference types can reach the
                    // null branch below and clear the undefined value.
                    if (value != null)
                    {
                        // ICloneable reference values are cloned before they are stored, so later
                        // changes to the caller's object do not reach the parameter.
                        if ((Parameter<T>.m_typeT.IsClass == true) || (Parameter<T>.m_typeT.IsInterface == true))
                        {
                            ICloneable cloneable = (value as ICloneable);
                            if (cloneable != null)
                                value = (T) cloneable.Clone();
                        }
                    }
                    if (value != null) undefinedValue = (T) ParameterUtil.ValueToDataType(this.DataType, value);
                    else               undefinedValue = null;
                }finally
                {
                    if (this.synchronized) this.ReleaseWriteLock(lockTaken, ref lockCookie);
                }
                // This after-change notification is also raised when the value is set to null. It
                // is not raised when the no-change or cancel checks return early.
                this.OnAfterChange(ParameterChange.UndefinedValue);
            }
        }
        T IParameter<T>.Value
        {
            get
            {
                if (this.disposed)
                    this.ObjectDisposed("Parameter<T>.Value (get)");

                bool lockCookie = false;
                if (this.synchronized) lockCookie = this.AcquireReadLock();
                try
                {
                    // There are three outcomes. A defined value is returned as is. An undefined
                    // value falls back to undefinedValue, but only if its runtime type is exactly
                    // T. An Object parameter with no undefined value returns null. Any other
                    // undefined case throws.
                    if ((this.IsSetting == true) && (this.settingIsLoaded == false)) ((ISetting) this).Load();
                    if (this.undefined == false) return (this.m_val);
                    // Values stored through the typed UndefinedValue setter are already converted
                    // to T, so they pass this check. A boxed value of another type does not.
                    if (this.undefinedValue is T) return((T) this.undefinedValue);
                    if ((undefinedValue == null) && (this.DataType == ParameterDataType.Object)) return ((T)(object) null);
                    throw ErrorUtility.InvalidOperation("{0} - value of parameter: '{1}' is undefined, but no 'UndefinedValue' has been defined - so a value cannot be returned", "Parameter<T>.Value (get)", name);
                }finally
                {
                    if (this.synchronized) this.ReleaseReadLock(lockCookie);
                }
            }
            set
            {
                if (this.disposed)
                    this.ObjectDisposed("Parameter<T>.Value (set)");

                bool lockTaken = false;
                LockCookie lockCookie = new LockCookie();
                if (this.synchronized) lockTaken = this.AcquireWriteLock(ref lockCookie);
                try
                {
                    // SetValueT acquires the write lock again itself and performs all checks and
                    // events.
                    this.SetValueT(value); 
                }finally
                {
                    if (this.synchronized) this.ReleaseWriteLock(lockTaken, ref lockCookie);
                }
            }
        }
        #endregion

        #region IParameterLock members
        [Category("Validation"), 
        Description("Adds validations to the parameter")]
        public virtual void AddValidation(params IParameterValidation<T>[]  validations) {base.AddValidation((IParameterValidation[]) (object) validations);}
        [Category("Validation"), 
        Description("Replaces validations of the parameter")]
        public virtual void ReplaceValidation(params IParameterValidation<T>[]  validations) {base.ReplaceValidation((IParameterValidation[]) (object) validations);}
        /// <summary>
        /// Both checks must pass. A null value domain or a null constraint set is skipped, and
        /// constraints are checked in Immediate mode.
        /// </summary>
        public virtual bool Validate(T value)
        {
            if (this.disposed == true) this.ObjectDisposed("Parameter<T>.Validate");

            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                if ((this.valueDomain != null)  && (valueDomain.Validate(value) == false))											return(false);
                if ((this.constraints != null) && (constraints.Validate(ParameterConstraintMode.Immediate, this, value) == false)) return(false);
                return(true);
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }

        #endregion

        #region Construction and destruction
        public Parameter() : base()
        {
        }
        protected Parameter(string name) : base(name)
        {
        }
        protected Parameter(string name, IValueDomain valueDomain) : base(name, valueDomain)
        {
        }
        public Parameter(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Object parameters need the value domain's Type set to T before the value is
            // restored.
            if (base.DataType == ParameterDataType.Object) base.ValueDomain.Type = Parameter<T>.m_typeT;
            // The deserialized default is brought back to T's type using the invariant culture, so
            // the result does not depend on the current thread's culture.
            defaultValue = Convert.ChangeType(defaultValue, Parameter<T>.m_typeT, CultureInfo.InvariantCulture);
            if (Parameter<T>.m_typeT == ParameterUtil.typeTimeSpan)  m_val = (T) (object) new TimeSpan(info.GetInt64("Value"));
            else                                                     m_val = (T) (object) info.GetValue("Value", Parameter<T>.m_typeT);
            // This is called only after m_val has been restored, matching the copy constructor,
            // which switches it off while copying.
            this.ValueEventsOverride(true);
        }
        public Parameter(BKXmlTextReader xmlReader) : base(xmlReader)
        {
            if (base.DataType == ParameterDataType.Object) base.ValueDomain.Type = Parameter<T>.m_typeT;
            // The reading branches mirror the branches in BKXmlSerialize. Non-generic
            // IParameterObject reads a typed element, string reads a null-aware element, class or
            // interface reads against typeof(T), and the rest reads ReadElement<T>.
            if ((this is IParameterObject) && !(this is IParameterObject<T>))                   m_val = (T)(object) BKXmlSerializationUtil.ReadElementWithType       (xmlReader, "Value");
            else if (Parameter<T>.m_typeT == ParameterUtil.typeString)                          m_val = (T)(object) BKXmlSerializationUtil.ReadElementStringWithNull (xmlReader, "Value");
            else if ((Parameter<T>.m_typeT.IsClass == true) || (Parameter<T>.m_typeT.IsInterface == true))
                                                                                                m_val = (T)(object) BKXmlSerializationUtil.ReadElementWithKnownType  (xmlReader, "Value", typeof(T));
            else                                                                                m_val = BKXmlSerializationUtil.ReadElement<T>        (xmlReader, "Value");
            this.ValueEventsOverride(true);
        }

        protected Parameter(Parameter<T> par) : base(par)
        {
            // Whatever ValueEventsOverride governs is switched off while m_val and the dirty state
            // are copied, and switched back on at the end.
            this.ValueEventsOverride(false);
            Type type = this.Type;
            // Primitives, enums and other structs are copied by value through assignment or a
            // box/unbox. Null references are kept as null. Any other reference value must
            // implement ICloneable, or the cast throws InvalidCastException.
            if (type.IsPrimitive || type.IsEnum) m_val = par.m_val;
            else if (type.IsValueType)           m_val = (T) (object) par.m_val;
            else if ((object) par.m_val == null) m_val = par.m_val;
            else                                 m_val = (T) ((ICloneable) (object) par.m_val).Clone();
            // A copied setting recomputes its dirty state from the copied undefined flag and
            // value.
            if (this.IsSetting) this.InternalUpdateIsDirty(undefined, m_val);
            this.ValueEventsOverride(true);
        }
        static Parameter() 
        {
            Parameter<T>.m_typeT   = typeof(T);
            // sizeValue is the byte width that the FromBinaryOverride methods in derived classes
            // advance the offset by.
            Parameter<T>.sizeValue = ParameterUtil.SizeOfDataType(ParameterUtil.DataTypeOfType(typeof(T)));
            // A size of 0 from SizeOfDataType is replaced by 4 for reference types.
            if (Parameter<T>.sizeValue == 0) Parameter<T>.sizeValue = 4; // Used for reference type
        }
        #endregion

        #region Private or protected methods
        /// <summary>
        /// This is the single point where m_val is written during SetValueT. Derived classes can
        /// override it to change how a value is stored.
        /// </summary>
        protected virtual void AssignValueOverride(T value)
        {
            this.m_val = value;
        }

        protected virtual void SetValueT(T value)
        {
            if (this.disposed == true) this.ObjectDisposed("Parameter<T>.SetValueT");

            bool lockTaken = false;
            LockCookie lockCookie = new LockCookie();
            if (this.synchronized) lockTaken = this.AcquireWriteLock(ref lockCookie);
            try
            {
                        // Order matters. Access is checked first, then validation (only while
                        // validating), then lazy load, then the no-change check, then the
                        // cancelable before-change event, and only then assignment.
                        if ((base.access & ParameterAccess.Write) == 0)       throw ErrorUtility.InvalidOperation("{0} - property cannot be changed", "Parameter<T>.SetValueT");
                if ((validating == true) && (this.Validate(value) == false)) throw ErrorUtility.ArgumentRange("value", "{0} - New value: {1} for parameter: {2} is not valid", "Parameter<T>.SetValueT", value, this.Name);
                if ((this.IsSetting == true) && (this.settingIsLoaded == false)) ((ISetting) this).Load();
                // The no-change shortcut is skipped while undefined. For example, an undefined
                // parameter holding m_val 0 that is set to 0 still stores it and clears the
                // undefined state.
                if ((base.alwaysUpdate == false) && (this.undefined == false) && 
                    (this.ValueEqualsOverride(this.m_val, value) == true)) return;

                // The before-change event is raised only while validating is true, so with
                // validating off a change cannot be cancelled.
                if ((this.validating == true) && (this.OnBeforeChange(ParameterChange.Value, value) == true)) return;

                this.AssignValueOverride(value);
                // A successful set marks the parameter as neither defaulted nor undefined, and
                // updates a setting's dirty state.
                this.defaulted = false;
                this.ClearUndefined();
                if (this.IsSetting == true) this.InternalUpdateIsDirty(false, value);
            }finally
            {
                if (this.synchronized) this.ReleaseWriteLock(lockTaken, ref lockCookie);
            }

            // This is raised outside the lock and only on a completed change. Both early returns
            // inside the try skip it.
            this.OnAfterChange(ParameterChange.Value, value);
        }

        protected override bool Validate()
        {
            bool lockCookie = false;
            if (this.synchronized) lockCookie = this.AcquireReadLock();
            try
            {
                if ((this.IsSetting == true) && (this.settingIsLoaded == false)) ((ISetting) this).Load();
                // An undefined parameter is always considered valid. Otherwise the stored m_val is
                // checked by Validate(T).
                if (this.undefined == true) return(true);
                return (this.Validate(this.m_val));
            }finally
            {
                if (this.synchronized) this.ReleaseReadLock(lockCookie);
            }
        }
        protected virtual bool ValueEqualsOverride(object val1, object val2)
        {
            // Two nulls are equal, and a single null is unequal to anything. Non-null values whose
            // runtime type is not exactly T are converted with ValueToDataType<T> before
            // comparing.
            if (val1 == null) return(val2 == null);
            if (val2 == null) return(false);

            T      value1, value2;

            if(val1.GetType() != Parameter<T>.m_typeT)    {value1 = ParameterUtil.ValueToDataType<T>(val1);}else {value1 = (T) val1;}
            if (val2.GetType() != Parameter<T>.m_typeT)   {value2 = ParameterUtil.ValueToDataType<T>(val2);}else {value2 = (T) val2;}

            return (this.ValueEqualsOverride(value1, value2));
        }

        protected virtual bool ValueEqualsOverride(T val1, T val2)
        {
            // object.Equals boxes both values, so for a double, NaN compared with NaN counts as
            // equal and setting NaN over NaN is treated as no change.
            return(object.Equals(val1, val2));
        }
        #endregion
    }
}
