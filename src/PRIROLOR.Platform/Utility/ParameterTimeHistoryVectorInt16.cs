using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;



namespace PRIROLOR.Platform.Utility
{
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("298281FA-262A-4a8d-BF7C-819DD4DFC0ED")]
    internal class ParameterTimeHistoryVectorInt16 : ParameterTimeHistory, IParameterTimeHistoryVectorInt16, IParameterVectorInt16
    {
        #region fields
        /// <summary>
        /// This is the version marker for this type's persisted form.
        /// </summary>
        const string versionTimeHistoryInt16 = "1";

        /// <summary>
        /// This is the ring buffer of records. Its length always equals capacity, and every slot
        /// holds a record, whether used or empty.
        /// </summary>
        TimeHistoryRecordVectorInt16[] values;
        /// <summary>
        /// This holds the size of one marshalled Int16 element, which is 2 bytes.
        /// </summary>
        private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt16);
        #endregion

        #region Constructors
        public ParameterTimeHistoryVectorInt16()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The mame of the vector parameters</param>
        /// <param name="valueDomain">The Value Domain of the new vector parameter</param>
        /// <param name="capacity">The circular buffer capacity of the Time History - that is the number of entries held by the circular buffer. The capacity cannot be changed once created.</param>
        public ParameterTimeHistoryVectorInt16(string name, IValueDomain valueDomain, int capacity)
            : this(name, valueDomain, capacity, new short[0])
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Name of the parameter</param>
        /// <param name="valueDomain">The ValueDomain of the new vector parameter</param>
        /// <param name="capacity">The circular buffer capacity of the Time History - that is the number of entries held by the circular buffer. The capacity cannot be changed once created.</param>
        /// <param name="defaultValue">The initial value</param>
        public ParameterTimeHistoryVectorInt16(string name, IValueDomain valueDomain, int capacity, short[] defaultValue)
            : base(name, valueDomain, capacity)
        {
                // The default value is assigned before the buffer exists. The property setter must
                // therefore not touch values.
                DefaultValue = defaultValue;

            // Create the circular buffer
            values = new TimeHistoryRecordVectorInt16[this.capacity];
            // Every slot is pre-filled with a record bound to this parameter, so later adds only
            // overwrite fields and never allocate.
            for (int i = 0; i < this.capacity; ++i)
                values[i] = new TimeHistoryRecordVectorInt16(this, i);
        }

        /// <summary>
        /// Constructor - should only be called by a call to Clone()
        /// </summary>
        /// <param name="par">The ParameterTimeHistoryVectorInt16 whose state is to be copied</param>
        public ParameterTimeHistoryVectorInt16(ParameterTimeHistoryVectorInt16 par)
            : base(par)
        {
            // Create the circular buffer
            values = new TimeHistoryRecordVectorInt16[this.capacity];
            IParameterTimeHistoryVectorInt16 parameterTimeHistoryVectorInt16 = par as IParameterTimeHistoryVectorInt16;
            // Values(i) walks the source in logical order, so the copy starts with the oldest
            // entry at slot 0. Each cloned record is given its new slot as its index.
            for (int i = 0; i < numberEntries; ++i)
            {
                ITimeHistoryRecordVectorInt16 timeHistoryRecordVectorInt16 = parameterTimeHistoryVectorInt16.Values(i);
                values[i] = (TimeHistoryRecordVectorInt16)((ICloneable)timeHistoryRecordVectorInt16).Clone();
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }
           // The remaining slots up to capacity are filled with empty records, so every slot in
           // the buffer is non-null.
           for (int i = numberEntries; i < this.capacity; ++i)
                values[i] = new TimeHistoryRecordVectorInt16(this, i);
        }
        #endregion

        #region Serialization
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only a reader lock is taken, and only when this thread does not already hold the
            // writer lock. Holding the writer lock already gives exclusive access.
            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                base.GetObjectData(info, context);

                // Entries are written in logical order, oldest first, with keys "Value0", "Value1"
                // and so on. The deserializing constructor reads the same keys.
                for (int i = 0; i < numberEntries; ++i)
                    info.AddValue("Value" + i.ToString(), Values(i));
            }
            finally
            {                
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Special constructor for deserialization
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Streaming Context</param>
        public ParameterTimeHistoryVectorInt16(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            defaultValue = (short[])info.GetValue("DefaultValue", ParameterUtil.typeVectorInt16);

            // Create the circular buffer
            values = new TimeHistoryRecordVectorInt16[this.capacity];
            for (int i = 0; i < numberEntries; ++i)
            {
                // Only the stored entries are read back, one per "Value" + i key, and each is
                // re-bound to this parameter at slot i. The order matches the logical order
                // written by GetObjectData.
                values[i] = (TimeHistoryRecordVectorInt16)info.GetValue("Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordVectorInt16);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }
            // Slots beyond the stored entries are refilled, so the buffer has no null slots after
            // deserialization.
            for (int i = numberEntries; i < this.capacity; ++i)
                values[i] = new TimeHistoryRecordVectorInt16(this, i);
        }
        #endregion
        
        #region Xml Serialization
        /// <summary>
        /// Constructor (Deserialization) - construct a TimeHistoryParameter from its xml representation
        /// </summary>
        /// <param name="xmlReader">The BKXmlReader used to read the serialized object</param>
        public ParameterTimeHistoryVectorInt16(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // Create the circular buffer
            values = new TimeHistoryRecordVectorInt16[this.capacity];
            for (int i = 0; i < numberEntries; ++i)
            {
                // Elements are read in the same "Value" + i order that BKXmlSerialize writes them.
                values[i] = (TimeHistoryRecordVectorInt16)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordVectorInt16);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }
            // Slots beyond the stored entries are refilled, so the buffer has no null slots after
            // deserialization.
            for (int i = numberEntries; i < this.capacity; ++i)
                values[i] = new TimeHistoryRecordVectorInt16(this, i);
        }

        /// <summary>
        /// Method to serialize an object to xml
        /// </summary>
        /// <param name="xmlTextWriter">The XmlTextWriter to be used</param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                base.BKXmlSerialize(xmlTextWriter);

                // Entries are written in logical order, one element per entry, under the names
                // that the XML constructor expects.
                for (int i = 0; i < numberEntries; ++i)
                    BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordVectorInt16, Values(i));
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region Clone - Equals
        override public object Clone()
        {
            // The copy constructor clones each record, so the copy does not share records with the
            // original.
            return new ParameterTimeHistoryVectorInt16(this);
        }

        override public bool Equals(object obj)
        {
            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // The base comparison runs first. The cast below relies on it returning false for
                // objects of another type.
                if (!base.Equals(obj))
                    return false;

                ParameterTimeHistoryVectorInt16 parameterTimeHistoryVectorInt16 = (ParameterTimeHistoryVectorInt16)obj;
                short[] thisDefaultValue = (short[])this.defaultValue;
                short[] parDefaultValue = (short[])parameterTimeHistoryVectorInt16.defaultValue;
                if (thisDefaultValue.Length != parDefaultValue.Length)
                    return false;

                for (int i = 0; i < thisDefaultValue.Length; ++i)
                {
                    if (thisDefaultValue[i] != parDefaultValue[i])
                        return false;
                }

                // A null undefined value equals only another null undefined value.
                if ((undefinedValue == null) != (parameterTimeHistoryVectorInt16.undefinedValue == null))
                    return false;

                if ((undefinedValue != null) && (parameterTimeHistoryVectorInt16.undefinedValue != null))
                {
                    short[] thisUndefinedValue = (short[])undefinedValue;
                    short[] parUndefinedValue = (short[])parameterTimeHistoryVectorInt16.undefinedValue;
                    if (thisUndefinedValue.Length != parUndefinedValue.Length)
                        return false;

                    for (int i = 0; i < thisUndefinedValue.Length; ++i)
                    {
                        if (thisUndefinedValue[i] != parUndefinedValue[i])
                            return false;
                    }
                }

                if (numberEntries != parameterTimeHistoryVectorInt16.numberEntries)
                    return false;

                // Records are compared in logical order, so two histories with the same entries
                // but different ring positions compare equal.
                for (int i = 0; i < numberEntries; ++i)
                {
                    if (!Object.Equals(Values(i), parameterTimeHistoryVectorInt16.Values(i)))
                        return false;
                }

                return true;
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// GetHashCode - required to be defined since Equals has been defined.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This reuses the base hash, which stays consistent with Equals because equal objects
            // must first pass base.Equals.
            return base.GetHashCode();
        }
        #endregion

        #region Properties/Indexer
        /// <summary>
        /// The number of dimensions of the parameter. It is 1 for all vector parameters
        /// </summary>
        public override int Rank
        {
            // The rank is fixed at 1, whatever the vector length.
            get { return 1; }
        }

        /// <summary>
        /// The current value of the Parameter
        /// </summary>
        /// <exception cref="ObjectDisposedException">If setting a new value of this property, the ParameterTimeHistoryVectorInt16 cannot have been disposed</exception>
        public override object Value
        {
            get
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool writerLockHeld = false;
                if (synchronized)
                {
                    writerLockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!writerLockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
                try
                {
                    // Calling the interface getter while holding the reader lock is allowed,
                    // because that getter skips locking when a lock is already held.
                    return ((IParameterVectorInt16)this).Value;
                }
                finally
                {
                    if (synchronized && !writerLockHeld)
                        readerWriterLock.ReleaseReaderLock();
                }
            }
            set
            {
                if (disposed)
                    ObjectDisposed("Value");

                // If the caller already holds a reader lock, it is upgraded, and the finally block
                // downgrades it again. Otherwise a writer lock is taken and then released.
                bool readerLockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    readerLockHeld = readerWriterLock.IsReaderLockHeld;
                    if (readerLockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }
                try
                {
                    // Null is checked after the lock is taken. The finally block still releases
                    // the lock when this throws.
                    if (value == null)
                        throw new ArgumentNullException("Value", "ParameterTimeHistoryVectorInt16.Value cannot be 'null'");

                    // SetValue takes the lock again. With the lock already held, it upgrades or
                    // re-enters instead of blocking.
                    SetValue((short[])value);
                }
                finally
                {
                    if (synchronized)
                    {
                        if (readerLockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    }
                }
            }
        }

        /// <summary>
        /// Get or Set the current element of the Parameter.
        /// </summary>
        /// <param name="index">index of the parameter element</param>
        /// <returns></returns>
        public override object this[int index]
        {
            // These forward to the typed indexer. The setter throws InvalidCastException unless
            // the value is a boxed short.
            get { return ((IParameterVectorInt16)this)[index]; }
            set { ((IParameterVectorInt16)this)[index] = (short)value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Text method
        /// </summary>
        /// <returns>Value as text</returns>
        public override string Text()
        {
            if (disposed)
                ObjectDisposed("Text");

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                short[] realValue = null;
                // When the parameter is undefined, or the latest entry is undefined, the stored
                // undefined value is shown instead. With neither available, the result is an empty
                // string.
                if (!undefined)
                {
                    int iLast = LastEntry();
                    if (iLast < 0)
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                    ITimeHistoryRecordVectorInt16 vh = values[iLast];
                    if (!vh.Undefined)
                        realValue = vh.Value;
                }
                if ((realValue == null) && (undefinedValue != null))
                    realValue = (short[])undefinedValue;
                if (realValue != null)
                {
                    // Elements are joined with ';'. Example: {1, 2, 3} gives "1;2;3" when each
                    // element's domain text is just its number.
                    StringBuilder builder = new StringBuilder();
                    string textSepChar = ";";
                    int len = realValue.Length;
                    for (int i = 0; i < len; ++i)
                    {
                        if (i > 0)
                            builder.Append(textSepChar);
                        builder.Append(valueDomain.Text(realValue[i]));
                    }
                    return builder.ToString();
                }
                else
                    return "";
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Text method
        /// </summary>
        /// <returns>Value as text</returns>
        public override string Text(int index)
        {
            if (disposed)
                ObjectDisposed("Text");

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                short[] realValue = null;
                if (!undefined)
                {
                    int iLast = LastEntry();
                    if (iLast < 0)
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                    ITimeHistoryRecordVectorInt16 vh = values[iLast];
                    if (!vh.Undefined)
                        realValue = vh.Value;
                }
                if ((realValue == null) && (undefinedValue != null))
                    realValue = (short[])undefinedValue;
                return valueDomain.Text(realValue[index]);
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <param name="value">The value to be validated</param>
        /// <returns></returns>
        public override bool Validate(object value)
        {
            if (disposed)
                ObjectDisposed("Validate");

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // An array is validated element by element. A single short is validated on its
                // own. A value of any other type fails the cast and is reported as invalid rather
                // than thrown.
                if (value.GetType().IsArray)
                    return (((IParameterVectorInt16)this).Validate((short[])value));
                else
                    return (((IParameterVectorInt16)this).Validate((short)value));
            }
            catch (InvalidCastException)
            {
                return false;
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IParameterVectorInt16 Methods and Properties
        short[] IParameterVectorInt16.Value
        {
            get
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool writerLockHeld = false;
                if (synchronized)
                {
                    writerLockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!writerLockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
                try
                {
                    // An empty history throws even when an undefined value is set, because the
                    // check comes before the undefined fallback.
                    int iLast = LastEntry();
                    if (iLast < 0)
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.ValueInt16 - no entries exist in the Time History parameter - No Value exists");
                    if (!undefined)
                    {
                        ITimeHistoryRecordVectorInt16 vh = values[iLast];
                        if (!vh.Undefined)
                            return vh.Value;
                    }
                    // This falls back to the undefined value when the parameter or the latest
                    // entry is undefined. If no undefined value exists, the getter throws.
                    if (undefinedValue is short[])
                        return (short[])undefinedValue;
                    throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
                }
                finally
                {
                    if (synchronized && !writerLockHeld)
                        readerWriterLock.ReleaseReaderLock();
                }
            }

            set
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool readerLockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    readerLockHeld = readerWriterLock.IsReaderLockHeld;
                    if (readerLockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }
                try
                {
                    // A null value reaches SetValue directly. There it fails only if validation
                    // runs or the record rejects it.
                    SetValue(value);
                }
                finally
                {
                    if (synchronized)
                    {
                        if (readerLockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    }
                }
            }
        }

        /// <summary>
        /// Indexer - sets and gets individual elements in the parameter (array).
        /// </summary>
        /// <param name="index">The index of the element</param>
        /// <returns>The value of the element</returns>
        /// <exception cref="ObjectDisposedException">If Disposed is true (The ParameterTimeHistoryVectorInt16 has been disposed), then an ObjectDisposedException is thrown</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">An exception of type ArgumentOutOfRangeException is thrown if the parameter is invalidating and the value to be assigned is not valid (is out of range)</exception>
        /// <exception cref="System.InvalidOperationException">If setting a value - An InvalidOperationException is thrown if the access permission for this ParameterTimeHistoryVectorInt16 does not allow the value to be changed</exception>
        /// <exception cref="System.InvalidOperationException">If getting a value - An InvalidOperationException is thrown if the Time History parameter does not contain any entries</exception>
        short IParameterVectorInt16.this[int index]
        {
            get
            {
                if (disposed)
                    ObjectDisposed("this[int]");

                bool writerLockHeld = false;
                if (synchronized)
                {
                    writerLockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!writerLockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
                try
                {
                    short[] realValue = null;
                    if (!undefined)
                    {
                        int iLast = LastEntry();
                        if (iLast < 0)
                            throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                        ITimeHistoryRecordVectorInt16 vh = values[iLast];
                        if (!vh.Undefined)
                            realValue = vh.Value;
                    }
                    if ((realValue == null) && (undefinedValue != null))
                        realValue = (short[])undefinedValue;
                    // This returns the element from the latest entry, or from the undefined value
                    // when the entry is undefined.
                    return realValue[index];
                }
                finally
                {
                    if (synchronized && !writerLockHeld)
                        readerWriterLock.ReleaseReaderLock();
                }
            }

            set
            {
                if (disposed)
                    ObjectDisposed("this[int]");

                bool readerLockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    readerLockHeld = readerWriterLock.IsReaderLockHeld;
                    if (readerLockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }

                try
                {
                    // Writing needs the Set access bit. A get-only parameter throws before any
                    // validation or change.
                    if ((access & ParameterAccess.Write) == 0)
                        throw new InvalidOperationException("ParameterVectorInt16[int] - property cannot be changed");

                    // Only the new element is validated, not the whole vector.
                    if (validating && (!Validate(value)))
                        throw new ArgumentOutOfRangeException(string.Format("New value: {0} for parameter: {1} is not valid", value, Name));

                    int iLast = LastEntry();
                    if (iLast < 0)
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.SetValue - no entries exist in the Time History parameter - Value cannot be changed");

                    ITimeHistoryRecordVectorInt16 vh = values[iLast];

                    // Check to see if the values are the same - no update is necessary if they are the same
                    if (!alwaysUpdate && !vh.Undefined && vh.Value[index] == value)
                        return;

                    // This is triggered before OnChange is called
                    if (validating && (OnBeforeChange(ParameterChange.Value, value)))  // Quit making changes if the OnBeforeChange wants us to
                        return;

                    // The element is written in place inside the latest record's array, so the
                    // change is visible to every holder of that record.
                    ignoreEvents = true;
                    vh.Value[index] = value;
                    vh.Undefined = false;
                    ignoreEvents = false;

                    // An explicit write clears the defaulted state and the undefined state of the
                    // parameter.
                    defaulted = false;
                    ClearUndefined();
                }
                finally
                {
                    // Resetting here keeps events enabled even when an exception is thrown between
                    // setting and clearing the flag.
                    ignoreEvents = false;
                    if (synchronized)
                    {
                        if (readerLockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    }
                }

                // This is triggered after OnChange is called
                OnAfterChange(ParameterChange.Value, value);
            }
        }

        /// <summary>
        /// Test for whether a value is valid By testing the ValueDomain and the Constraints
        /// </summary>
        /// <param name="value">The value to be tested</param>
        /// <returns>true if value is valid, false otherwise</returns>
        /// <exception cref="ObjectDisposedException">If the ParameterTimeHistoryVectorInt16 has been disposed, the method will throw an ObjectDisposedException</exception>
        public virtual bool Validate(short value)
        {
            if (disposed)
                ObjectDisposed("Validate");

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // First call the ValueDomain method Validate - to see if the value being assigned is valid
                if (valueDomain != null)
                {
                    // The value domain is checked before the constraints, so a value outside the
                    // domain never reaches the constraints.
                    if (!(valueDomain.Validate(value)))
                        return false;
                }

                // Now call the constraints - if any exist
                if (constraints != null)
                {
                    // The constraints receive this parameter, so they can compare the value
                    // against its state.
                    if (!(constraints.Validate(ParameterConstraintMode.Immediate, this, value)))
                        return false;
                }
                return true;
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Test for whether an array value is valid By testing the ValueDomain and the Constraints
        /// </summary>
        /// <param name="value">The value (array) to be tested</param>
        /// <returns>true if value is valid, false otherwise</returns>
        /// <exception cref="ObjectDisposedException">If the ParameterTimeHistoryVectorInt16 has been disposed, the method will throw an ObjectDisposedException</exception>
        public virtual bool Validate(short[] value)
        {
            if (disposed)
                ObjectDisposed("Validate");

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // First call the ValueDomain method Validate - to see if the value being assigned is valid
                int i;
                // Each element must pass the domain check, and then each element must pass the
                // constraints. The first failure returns false. An empty array is valid.
                if (valueDomain != null)
                {
                    for (i = 0; i < value.Length; ++i)
                    {
                        if (!(valueDomain.Validate(value[i])))
                            return false;
                    }
                }

                // Now call the constraints - if any exist
                if (constraints != null)
                {
                    for (i = 0; i < value.Length; ++i)
                    {
                        if (!(constraints.Validate(ParameterConstraintMode.Immediate, this, value[i])))
                            return false;
                    }
                }
                return true;
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region IParameterHistory (Values, Add methods) and related methods
        /// <summary>
        /// Get the ITimeHistoryRecordVectorInt16 with the specified index (0 is the first entry, 1 is the second, and so on).
        /// </summary>
        /// <param name="index">The index of the ITimeHistoryRecordVectorInt16 to be returned. Must be between 0 and NumberEntries - 1</param>
        /// <returns>The ITimeHistoryRecordVectorInt16 with the specified index and containing the time and associated value of the entry.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">An ArgumentOutOfRangeException will occur if the index is not valid.</exception>
        public override ITimeHistoryRecord Values(int index)
        {
            // This forwards to the typed explicit implementation, which checks the range and takes
            // the lock.
            return ((IParameterTimeHistoryVectorInt16)this).Values(index);
        }

        /// <summary>
        /// Get the TimeHistoryRecord corresponding to the supplied date/time.
        /// </summary>
        /// <param name="utcDateTime">The date/time corresponding to the requested record</param>
        /// <returns>The TimeHistoryRecord containing the time and associated value of the entry.</returns>
        public override ITimeHistoryRecord Values(DateTime utcDateTime)
        {
            return ((IParameterTimeHistoryVectorInt16)this).Values(utcDateTime);
        }

        /// <summary>
        /// Get the ITimeHistoryRecord corresponding to the supplied time (not matching 'Index' but exactly corresponding to 'Time').
        /// Note that if time is a DateTimeGps time, it will be converted to UTC time before being used to look up the corresponding 
        /// TimeHistoryRecord.
        /// </summary>
        /// <param name="time">The time whose corresponding TimeHistoryRecord is to be found</param>
        /// <returns>The TimeHistoryRecord whose DateTime time field corresponds to the time supplied as an argument</returns>
        public override ITimeHistoryRecord Values(DateTimeZone time)
        {
            return ((IParameterTimeHistoryVectorInt16)this).Values(time);
        }

        /// <summary>
        /// Add a new value, with time and an optional user object
        /// </summary>
        /// <param name="time">The DateTimeGps time for the new entry</param>
        /// <param name="value">the new value to be added</param>
        /// <param name="dataBreak">'true' if the entry begins a data break, 'false' otherwise.</param>
        /// <param name="userObject">An optional object the user can associate with the entry</param>
        /// <exception cref="System.ArgumentOutOfRangeException">An ArgumentOutOfRangeException will occur if the new time is not later than the last time in the ParameterTimeHistory.</exception>
        /// <exception cref="System.InvalidOperationException">An InvalidOperationException will occur if the parameter is in 'Get' only mode and cannot be changed.</exception>
        /// <exception cref="InvalidCastException">If 'value' is an object that cannot be cast to the correct type, an InvalidCastException exception will be thrown</exception>
        /// <exception cref="ArgumentNullException">If 'value' is null, this exception will be thrown</exception>
        public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject)
        {
            if (value == null)
                throw new ArgumentNullException("Value", "ParameterTimeHistoryVectorInt16.Add - 'value' cannot be 'null'");

            bool upgradeRaised = false;
            // A non-array value fails the cast with an InvalidCastException.
            AddEntry(time, (short[])value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref upgradeRaised);
            // The Upgrade notification is raised once, after AddEntry has released the lock, and
            // only if a begin-update was raised during the add. The index -1 and count 0 mean it
            // refers to no single entry.
            if (upgradeRaised)
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
        }

        /// <summary>
        /// Add a new value, with time and an optional user object
        /// </summary>
        /// <param name="time">The DateTimeGps time of the new entry</param>
        /// <param name="value">the new value to be added</param>
        /// <param name="dataBreak">'true' if the entry begins a data break, 'false' otherwise.</param>
        /// <param name="userObject">An optional object the user can associate with the entry</param>
        /// <exception cref="System.ArgumentOutOfRangeException">An ArgumentOutOfRangeException will occur if the new time is not later than the last time in the ParameterTimeHistory.</exception>
        /// <exception cref="System.InvalidOperationException">An InvalidOperationException will occur if the parameter is in 'Get' only mode and cannot be changed.</exception>
        public override void Add(DateTimeZone time, short[] value, bool dataBreak, object userObject)
        {
            bool upgradeRaised = false;
            // A null array reaches AddEntry, which does not check it for null.
            AddEntry(time, value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref upgradeRaised);
            if (upgradeRaised)
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
        }

        /// <summary>
        /// Add an undefined entry to the Time History with the specified time, data break value and an optional user object.
        /// </summary>
        /// <param name="time">The time corresponding to the new entry</param>
        /// <param name="dataBreak">A Boolean value that can be used to signify a break in the data</param>
        /// <param name="userObject">Optional user object associated with the time history record </param>
        /// <exception cref="System.InvalidOperationException">An InvalidOperationException will occur if the ParameterTimeHistory is Get only and cannot be changed</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">An ArgumentOutOfRangeException will occur if the time argument is not later than the time of the last entry in the ParameterTimeHistory.</exception>
        public override void Add(DateTimeZone time, bool dataBreak, object userObject)
        {
            bool upgradeRaised = false;
            // An undefined entry still takes a time slot. The empty array keeps the value
            // non-null, and because undefined is true, validation of the value is skipped.
            AddEntry(time, new short[0], dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref upgradeRaised);
            if (upgradeRaised)
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
        }

        /// <summary>
        /// Get the TimeHistoryRecordVectorInt16 corresponding to the element 
        /// </summary>
        /// <param name="index">The index of the entry to return</param>
        /// <returns>The TimeHistoryRecordVectorInt16 of the found element</returns>
        ITimeHistoryRecordVectorInt16 IParameterTimeHistoryVectorInt16.Values(int index)
        {
            // The range check runs before the lock is taken, so it reads numberEntries unlocked.
            if ((index < 0) || (index >= numberEntries))
                throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryVectorInt16.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));
            
            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // GetEntry maps a logical index, where 0 is the oldest entry, to a physical slot
                // in the ring buffer.
                int iIndex = GetEntry(index);
                if (iIndex < 0)
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.Values - no entries exist in the Time History parameter - Value cannot be changed");
                return (ITimeHistoryRecordVectorInt16)values[iIndex];
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Get the TimeHistoryRecordVectorInt16 corresponding to the element with the given time
        /// </summary>
        /// <param name="utcDateTime">The date/time of the record to be returned</param>
        /// <returns>The TimeHistoryRecordVectorInt16 corresponding to the supplied date/time</returns>
        ITimeHistoryRecordVectorInt16 IParameterTimeHistoryVectorInt16.Values(DateTime utcDateTime)
        {
           // Null handling for the time is left to FindEntry.
           return (ITimeHistoryRecordVectorInt16)FindEntry(utcDateTime);
        }

        /// <summary>
        /// Get the TimeHistoryRecord corresponding to the supplied time (not matching 'Index' but exactly corresponding to 'Time').
        /// Note that if time is a DateTimeGps time, it will be converted to UTC time before being used to look up the corresponding 
        /// TimeHistoryRecord.
        /// </summary>
        /// <param name="time">The time whose corresponding TimeHistoryRecord is to be found</param>
        /// <returns>The TimeHistoryRecord whose DateTime time field corresponds to the time supplied as an argument</returns>
        ITimeHistoryRecordVectorInt16 IParameterTimeHistoryVectorInt16.Values(DateTimeZone time)
        {
            if (time == null)
                throw new ArgumentNullException("time", "ParameterTimeHistoryVectorInt16.Values - the 'time' argument cannot be 'null'");

            // Only the UTC date/time of the zone time is used for the lookup.
            return (ITimeHistoryRecordVectorInt16)FindEntry(time.DateTime);
        }
        #endregion

        #region ToBinary-FromBinary
        /// <summary>
        /// Serialize a ParameterTimeHistoryVectorInt16 object into an array of bytes - not supported
        /// </summary>
        /// <returns>The serialized array of bytes</returns>
        public override byte[] ToBinary()
        {
            if (disposed)
                ObjectDisposed("ToBinary");

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // Binary serialization is not supported, so this always throws. The reader lock is
                // released in finally.
                throw new NotSupportedException(string.Format("ParameterTimeHistoryVectorInt16.ToBinary - not yet supported"));
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// This method resizes the circular buffer data structure. It is final.
        /// </summary>
        /// <param name="extraSize">The number of additional elements to be added.</param>
        protected override void ExpandCircularBuffer(int extraSize)
        {
            // create a new TimeHistoryRecordVectorInt16[]
            int newCapacity = capacity + extraSize;
            TimeHistoryRecordVectorInt16[] newRecord = new TimeHistoryRecordVectorInt16[newCapacity];

            // transfer the information
            int i;
            for (i = 0; i < numberEntries; ++i)
            {
                int j = GetEntry(i);
                newRecord[i] = values[j];
            }

            // create any new entries in the circular buffer
            for (int j = numberEntries; j < newCapacity; ++j)
                newRecord[j] = new TimeHistoryRecordVectorInt16(this, j);

            // replace the circular buffer array
            values = newRecord;
            // The capacity is updated after values is replaced, so the array length and the
            // capacity agree once the method returns.
            capacity = newCapacity;
        }

        /// <summary>
        /// This method abstracts a way to get the Value data.
        /// </summary>
        /// <param name="index">The index to be returned.</param>
        /// <returns>The TimeHistoryRecord.</returns>
        protected internal override TimeHistoryRecord InternalValues(int index)
        {
            // The index is a physical slot in the buffer, not a logical entry index.
            return (TimeHistoryRecord)values[index];
        }

        /// <summary>
        /// This method abstracts a way to set the Value data.
        /// </summary>
        /// <param name="index">The index to be returned.</param>
        /// <param name="value">TimeHistoryRecord value.</param>
        protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
        {
            if (value == null)
                throw new ArgumentNullException("value", "ParameterTimeHistoryVectorInt16.InternalValuesSet - 'value' must not be 'null'");

            // Only records of the vector Int16 type may be stored. Any other record type is
            // rejected before it reaches the buffer.
            TimeHistoryRecordVectorInt16 recordVectorInt16 = value as TimeHistoryRecordVectorInt16;
            if (recordVectorInt16 == null)
                throw new ArgumentException("ParameterTimeHistoryVectorInt16.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordVectorInt16'; type is: {0}", value.GetType().ToString());

            // The index is a physical slot in the ring buffer.
            values[index] = recordVectorInt16;
        }

        protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
        {
            if (value == null)
                throw new ArgumentNullException("Value", "ParameterTimeHistoryVectorInt16.AddEntry - 'value' cannot be 'null'");

            // A non-array value fails the cast with an InvalidCastException.
            AddEntry(time, (short[])value, dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
        }

        /// <summary>
        /// Add a new value, entry, and its associated time to the ParameterTimeHistoryVectorInt16
        /// </summary>
        /// <param name="time">The DateTimeGps time of the entry.</param>
        /// <param name="value">The value to be added to the time history.</param>
        /// <param name="dataBreak">Boolean - signifies a break in the data. If true, the value should not be considered to be connected to any previous value.
        /// For example, the marker associated with the value being plotted should be a circle rather than a line segment</param>
        /// <param name="undefined">Boolean - if true, the value is undefined and the time should advance even though no value has been defined.</param>
        /// <param name="userObject">An optional object that the user can associate with the TimeHistoryRecord</param>
        /// <param name="addEvent">An enum value of type ParameterTimeHistoryChange that signifies how the AddEntry method was called</param>
        /// <param name="beginUpdateRaised">Output if true, the addEvent or some lower event (i.e. Capacity or Circular buffer) raised the BeginUpdate event</param>
        protected internal void AddEntry(DateTimeZone time, short[] value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
        {
            // A null time is rejected before any lock is taken.
            if (time == null)
                throw new ArgumentNullException("time", "ParameterTimeHistoryVectorInt16.Add - the 'time' argument cannot be 'null'");

            bool writerLockHeld = false;
            LockCookie lockCookie = new LockCookie();
            if (synchronized)
            {
                // The flag records whether the caller already holds a reader lock. If it does,
                // that lock is upgraded, and the finally block downgrades it back, so the caller's
                // reader lock survives the call.
                writerLockHeld = readerWriterLock.IsReaderLockHeld;
                if (writerLockHeld)
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                else
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
            }
            // -1 means that no entry was removed to make room for the new one.
            int previousNumberEntries = -1;
            ITimeHistoryRecord previousTimeHistoryRecordVectorInt16 = null;
            try
            {
                // Check for Write permission on the parameter
                if ((access & ParameterAccess.Write) == 0)
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.Add - parameter cannot be changed");

                // Undefined entries are not validated, because their value holds no measurement.
                if ((validating) && (!undefined) && (!(Validate(value))))
                    throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryVectorInt16.Add - New value: {0} for parameter: {1} is not valid", value, Name));

                // In Add, we check for the time on the entry first, and if valid, append the time, 
                // and then the value
                if ((endTime != null) && (endTime.DateTime >= time.DateTime))
                    throw new ArgumentOutOfRangeException("ParameterTimeHistoryVectorInt16.Add - Time for new value is not greater than the time for the last entry of the Time History");

                int circularBufferIndex, iValues;
                // AddBefore picks the physical slot (iValues) for the new entry. When a record is
                // displaced it passes that record out, so the RemoveEntry event can carry it. It
                // may also raise the begin-update event, and it reports this through
                // beginUpdateRaised.
                AddBefore(value, out previousNumberEntries, out circularBufferIndex, out iValues, out previousTimeHistoryRecordVectorInt16, addEvent, ref beginUpdateRaised);

                // Set the last TimeHistoryRecordVectorInt16
                TimeHistoryRecordVectorInt16 vh = values[iValues];

                // Set the value on the TimeHistoryRecordVectorInt16
                ignoreEvents = true;
                vh.Time = time;
                vh.SetValue(value);
                vh.Undefined = undefined;
                vh.DataBreak = dataBreak;
                vh.UserObject = userObject;
                ignoreEvents = false;

                // AddAfter runs only after the record holds its final values, so the end time it
                // records matches the stored entry.
                AddAfter(time, dataBreak, circularBufferIndex);
            }
            finally
            {
                // The flag is reset again here so that an exception thrown between the two
                // assignments cannot leave events suppressed.
                ignoreEvents = false;
                if (synchronized)
                {
                    if (writerLockHeld)
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                    else
                        readerWriterLock.ReleaseWriterLock();
                }
            }

            // Events are raised only after the lock is released, so handlers can read the
            // parameter without blocking on this thread's writer lock. A non-negative
            // previousNumberEntries means AddBefore reported an entry leaving the buffer. That
            // removal is announced before the new entry.
            if (previousNumberEntries >= 0)
                OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { previousTimeHistoryRecordVectorInt16 });

            // The new entry always sits at logical index numberEntries - 1, because entries are
            // kept in time order and appended at the end.
            OnAfterChange(addEvent, numberEntries - 1, 1);
            OnAfterChange(ParameterChange.Value, value);
        }

        protected override bool Validate()
        {
            // An undefined parameter always counts as valid, without checking its entries.
            if (undefined)
                return true;

            bool writerLockHeld = false;
            if (synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if (!writerLockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            }
            try
            {
                // The cast to the interface selects the typed Values overload.
                IParameterTimeHistoryVectorInt16 parameterTimeHistoryVectorInt16 = this;

                // Undefined entries are skipped, because they hold no value to check.
                for (int i = 0; i < numberEntries; ++i)
                {
                    ITimeHistoryRecordVectorInt16 timeHistoryRecordVectorInt16 = parameterTimeHistoryVectorInt16.Values(i);
                    if (!timeHistoryRecordVectorInt16.Undefined)
                    {
                        // Each defined entry's value is validated through the single-short
                        // overload.
                        if (!(Validate(timeHistoryRecordVectorInt16.ValueInt16)))
                            return false;
                    }
                }
                return true;
            }
            finally
            {
                if (synchronized && !writerLockHeld)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Non-exposed method to serialize data from a byte array array in FromBinary - not supported.
        /// </summary>
        /// <param name="array">Byte array containing serialized data.</param>
        /// <param name="offset">An offset to the position in the byte array where deserialization begins</param>
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // Binary deserialization is not supported for this type.
            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} - method not supported", "ParameterTimeHistoryVectorInt16.FromBinaryOverride"));
        }

        /// <summary>
        /// Set the new value, while checking Validation
        /// </summary>
        /// <param name="value">The new value to set</param>
        /// <exception cref="ObjectDisposedException">If value is being changed, if the ParameterTimeHistoryVectorInt16 has been disposed, the method will throw an ObjectDisposedException</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">If validation is being performed and the value to be assigned is not valid (out of range) an exception will occur</exception>
        /// <exception cref="System.InvalidOperationException">The parameter must be in a modifiable access mode</exception>
        public virtual void SetValue(short[] value)
        {
            if (disposed)
                ObjectDisposed("SetValue");

            bool readerLockHeld = false;
            LockCookie lockCookie = new LockCookie();
            if (synchronized)
            {
                readerLockHeld = readerWriterLock.IsReaderLockHeld;
                if (readerLockHeld)
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                else
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
            }
            int iLast = -1;
            try
            {
                // Access is checked before validation, so a get-only parameter reports the access
                // error even when the value is also invalid.
                if ((access & ParameterAccess.Write) == 0)
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.SetValue - property cannot be changed");

                if (validating && (!Validate(value)))
                    throw new ArgumentOutOfRangeException(string.Format("New value: {0} for parameter: {1} is not valid", value, Name));

                // The new value replaces the latest entry in place. The time history does not
                // grow.
                int index = LastEntry();
                if (index < 0)
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt16.SetValue - no entries exist in the Time History parameter - Value cannot be changed");

                ITimeHistoryRecordVectorInt16 vh = values[index];
    
                // Check to see if the values are the same - no update is necessary if they are the same
                if (!alwaysUpdate && !vh.Undefined && (vh.Value == value))
                    return;

                // The record's own index is captured before any change, so the ModifyEntry events
                // report the entry that was modified.
                iLast = vh.Index;
                if (validating)
                {
                    // When validating, either before-change handler can veto the change by
                    // returning true. The method then returns without modifying the record, but
                    // the after-change events below still fire, because they are outside the try.
                    if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, iLast, 1))
                        return;

                    // This is triggered before OnChange is called
                    if (OnBeforeChange(ParameterChange.Value, value))
                        return;
                }

                // Events are suppressed while the record is updated, so the record's own setters
                // raise nothing. The change is announced once, after the lock is released.
                ignoreEvents = true;
                vh.SetValue(value);
                vh.Undefined = false;
                ignoreEvents = false;

                // A value written explicitly clears the defaulted state and the undefined state of
                // the parameter.
                defaulted = false;
                ClearUndefined();
            }
            finally
            {
                // The flag is reset in finally so that an exception in the record setters cannot
                // leave events suppressed.
                ignoreEvents = false;
                if (synchronized)
                {
                    if (readerLockHeld)
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                    else
                        readerWriterLock.ReleaseWriterLock();
                }
            }

            // This is raised after the lock is released. iLast stays at -1 if the method returned
            // before it reached the entry.
            OnAfterChange(ParameterTimeHistoryChange.EntryValue, iLast, 1);
            OnAfterChange(ParameterChange.Value, value);
        }
        #endregion
    }
}
