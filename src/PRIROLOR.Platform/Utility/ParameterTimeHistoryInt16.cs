using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;


#pragma warning disable 1591
// these types don't include documentation comments as the objects are for internal usage only (in XML Serialization)

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// implementation of IParameterTimeHistoryInt16
    /// </summary>
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E32DD78B-0364-44c2-AB36-498E0D5B5D89")]
    class ParameterTimeHistoryInt16 : 
         ParameterTimeHistory, 
         IParameterTimeHistoryInt16, IParameterInt16
    {
        //**************************
        // Private Constants

        private const string versionTimeHistoryInt16 = "1";

        //**************************
        // Private Static Variables

        private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt16);

        //**************************
        // Private Variables

        private TimeHistoryRecordInt16[]    values;


        //constructors
        #region Cons...

        /// <summary>
        /// Default Constructor for ParameterTimeHistoryInt16 object
        /// </summary>
        public ParameterTimeHistoryInt16()
        { }

        /// <summary>
        /// Constructor with 'valueDomain' and 'capacity'. The default value
        /// for the parameter is set to zero and the parameter starts out as
        /// 'undefined' (the undefined value is null)
        /// </summary>
        public ParameterTimeHistoryInt16(
            string name, 
            IValueDomain valueDomain, 
            int capacity)
         : this(name, valueDomain, capacity, default(short))
        { }

        /// <summary>
        /// A constructor with 'defaultValue'. By default the parameter
        /// value is undefined (the undefined value is null)
        /// </summary>
        public ParameterTimeHistoryInt16(
            string name, 
            IValueDomain valueDomain, 
            int capacity, 
            short defaultValue)
         : base(name, valueDomain, capacity)
        {
            DefaultValue = defaultValue;

            values = new TimeHistoryRecordInt16[this.capacity];

            for (int i = 0; i < this.capacity; i++)
            {
                values[i] = new TimeHistoryRecordInt16(this, i);
            }
        }

        /// <summary>
        /// Copy constructor: the entries of 'par' are cloned into the
        /// new parameter
        /// </summary>
        public ParameterTimeHistoryInt16(ParameterTimeHistoryInt16 par)
            : base(par)
        {
            values = new TimeHistoryRecordInt16[capacity];

            IParameterTimeHistoryInt16 iPar = par;
            
            // Only the first numberEntries logical entries are cloned, read in logical order
            // through the interface, so the copy starts at slot 0 whatever the source's physical
            // layout was.
            for (int i = 0; i < numberEntries; i++)
            {
                ITimeHistoryRecordInt16 iRecord = iPar.Values(i);
                
                values[i] = (TimeHistoryRecordInt16)((ICloneable)iRecord).Clone();
                values[i].Parameter = this;
                // The clone keeps the source's index, so it is reset to its new slot in this
                // array.
                values[i].IndexInternal = i;
            }
            // Unused slots past the entries get fresh records owned by this parameter, keeping
            // every slot filled up to capacity.
            for (int i = numberEntries; i < capacity; i++)
            {
                values[i] = new TimeHistoryRecordInt16(this, i);
            }
        }

        /// <summary>
        /// Constructor used for deserialization from SerializationInfo
        /// </summary>
        public ParameterTimeHistoryInt16(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // capacity and numberEntries come from the base deserialization constructor, which has
            // to run first for this sizing to work.
            values = new TimeHistoryRecordInt16[capacity];

            defaultValue = info.GetInt16("DefaultValue");

            for (int i = 0; i < numberEntries; i++)
            {
                // Each record is stored under the key "Value" plus its logical index, matching the
                // names GetObjectData writes; e.g. entry 3 is "Value3".
                values[i] = (TimeHistoryRecordInt16)info.GetValue(
                    "Value" + i.ToString(), 
                    ParameterUtil.typeTimeHistoryRecordInt16);
                // Deserialized records have no owner, so the back-reference and slot index are set
                // again here.
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }
            for (int i = numberEntries; i < capacity; i++)
            {
                values[i] = new TimeHistoryRecordInt16(this, i);
            }
        }

        /// <summary>
        /// Constructor with BKXmlTextReader.
        /// </summary>
        public ParameterTimeHistoryInt16(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            values = new TimeHistoryRecordInt16[capacity];

            for (int i = 0; i < numberEntries; i++)
            {
                // Elements are read in the same order and under the same "ValueN" names that
                // BKXmlSerialize writes them, so the two must change together.
                values[i] = (TimeHistoryRecordInt16)BKXmlSerializationUtil.ReadElementWithKnownType(
                    xmlReader,
                    "Value" + i.ToString(), 
                    ParameterUtil.typeTimeHistoryRecordInt16);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }
            for (int i = numberEntries; i < capacity; i++)
            {
                values[i] = new TimeHistoryRecordInt16(this, i);
            }
        }

        #endregion
   
        
        //methods
        #region Public

        /// <summary>
        /// Returns a deep copy of the parameter.
        /// </summary>
        /// <returns>a deep coloned copy of the Parameter</returns>
        public override object Clone()
        {
            return new ParameterTimeHistoryInt16(this);
        }

        /// <summary>
        /// Serialize Parameter into SerializationInfo.
        /// </summary>
        /// <param name="info">SerializationInfo for serialization</param>
        /// <param name="context">StreamingContext for serialization</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Takes a reader lock only when this thread does not already hold the writer lock, so
            // serializing inside a write does not block itself; the finally block releases only a
            // lock taken here.
            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                base.GetObjectData(info, context);

                for (int i = 0; i < numberEntries; i++)
                {
                    // Values(i) maps the logical index to the physical slot, so entries are
                    // written oldest first.
                    info.AddValue("Value" + i.ToString(), Values(i));
                }
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Serialize this object to the 'xmlTextWriter'
        /// </summary>
        /// <param name="xmlTextWriter">an open 'XmlTextWriter' positioned at the open tag for
        /// this object</param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }

            try
            {
                base.BKXmlSerialize(xmlTextWriter);
            
                for (int i = 0; i < numberEntries; i++)
                {
                    BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, 
                        "Value" + i.ToString(), 
                        ParameterUtil.typeTimeHistoryRecordInt16, 
                        Values(i));
                }
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Compare 'this' with another object to determine whether they're
        /// the same
        /// </summary>
        public override bool Equals(object obj)
        {
            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                if (!base.Equals(obj))
                {
                    return false;
                }

                // The cast relies on base.Equals having already returned false for a different
                // type; if it did not, this cast would throw.
                ParameterTimeHistoryInt16 par = (ParameterTimeHistoryInt16)obj;

                // defaultValue is stored as an object, so it is cast to short to compare values
                // rather than references.
                if ((short)defaultValue != (short)par.defaultValue)
                {
                    return false;
                }

                if (!object.Equals(undefinedValue, par.undefinedValue))
                {
                    return false;
                }

                if (numberEntries != par.numberEntries)
                {
                    return false;
                }

                for (int i = 0; i < numberEntries; i++)
                {
                    if (!object.Equals(Values(i), par.Values(i)))
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Get the hash code for 'this'
        /// </summary>
        /// <returns>hash code</returns>
        public override int GetHashCode()
        {
            // Only the base hash is used, so objects equal here also share a hash as long as
            // base.Equals is at least as strict.
            return base.GetHashCode();
        }

        #endregion

        //methods
        #region IParameter

        /// <summary>
        /// Returns the dimensional rank of the
        /// array held by the parameter. If the parameter is scalar, then
        /// the rank will be zero.
        /// </summary>
        public override int Rank
        {
            // A time history is treated as scalar: the current value is the last entry.
            get { return 0; }
        }

        /// <summary>
        /// Retrieve the value of the parameter.
        /// </summary>
        /// <param name="value">to contain the value of the parameter when retrieved</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast
        /// to the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown when the value of the Parameter
        /// is undefined</exception>
        public override void GetValue(ref short value)
        {
            value = ValueInt16;
        }

        /// <summary>
        /// Retrieve the value of the parameter.
        /// </summary>
        /// <param name="value">to contain the value of the parameter when retrieved</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast
        /// to the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown when the value of the Parameter
        /// is undefined</exception>
        public override void GetValue(ref int value)
        {
            // The int and long overloads widen the current value, so they always fit; like
            // ValueInt16 they throw when there are no entries or the parameter is undefined with
            // no undefined value.
            value = ValueInt16;
        }

        /// <summary>
        /// Retrieve the value of the parameter.
        /// </summary>
        /// <param name="value">to contain the value of the parameter when retrieved</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast
        /// to the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown when the value of the Parameter
        /// is undefined</exception>
        public override void GetValue(ref long value)
        {
            value = ValueInt16;
        }

        /// <summary>
        /// Set the value of the parameter.
        /// </summary>
        /// <param name="value">new value of the parameter</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast
        /// to the Parameter type</exception>
        public override void SetValue(char value)
        {
            // The char overload keeps the 16 bits of the character code, so codes above 32767 come
            // out negative.
            SetValue((short)value);
        }

        /// <summary>
        /// Set the value of the parameter.
        /// </summary>
        /// <param name="value">new value of the parameter</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast
        /// to the Parameter type</exception> 
        public override void SetValue(byte value)
        {
            SetValue((short)value);
        }

        /// <summary>
        /// Set the value of the parameter.
        /// </summary>
        /// <param name="value">new value of the parameter</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast
        /// to the Parameter type</exception>   
        public override void SetValue(short value)
        {
            if (disposed)
            {
                ObjectDisposed("SetValue");
            }

            // If this thread already holds a reader lock it is upgraded, not acquired again,
            // because asking for a writer lock while holding a reader lock would block; the
            // finally block downgrades with the same cookie.
            bool lockReadHeld = false;
            LockCookie lockCookie = new LockCookie();

            if (synchronized)
            {
                lockReadHeld = readerWriterLock.IsReaderLockHeld;
                if (lockReadHeld)
                {
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }
            }

            int index = -1;

            try
            {
                // validate access
                if ((access & ParameterAccess.Write) == 0)
                {
                    throw new InvalidOperationException("ParameterTimeHistoryInt16.SetValue - property cannot be changed");
                }

                if (validating && !Validate(value))
                {
                    throw new ArgumentOutOfRangeException(
                        string.Format("New value: {0} for parameter: {1} is not valid",
                            value, Name));
                }

                // SetValue overwrites the newest entry and never adds one, so it needs at least
                // one entry to exist.
                int lastEntry = LastEntry();

                if (lastEntry < 0)
                {
                    throw new InvalidOperationException(
                        "ParameterTimeHistoryInt16.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
                }

                ITimeHistoryRecordInt16 iEntry = values[lastEntry];

                // If the value would not change, no events are raised, unless alwaysUpdate is set.
                if (!alwaysUpdate && !iEntry.Undefined && iEntry.ValueInt16 == value)
                {
                    return;
                }

                index = iEntry.Index;

                // Both before-change handlers can cancel the set by returning true; they run only
                // when validating is on.
                if (validating)
                {
                    if (OnBeforeChange(
                        ParameterTimeHistoryChange.EntryValue,
                        value, index, 1))
                    {
                        return;
                    }

                    if (OnBeforeChange(
                        ParameterChange.Value,
                        value))
                    {
                        return;
                    }
                }

                ignoreEvents = true;
                iEntry.ValueInt16 = value;
                iEntry.Undefined = false;
                ignoreEvents = false;

                // Writing a value clears the defaulted and undefined state of the whole parameter,
                // not only of the entry.
                defaulted = false;
                ClearUndefined();
            }
            finally
            {
                ignoreEvents = false;
                if (synchronized)
                {
                    if (lockReadHeld)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }

            // After-change events are raised outside the lock, after any downgrade or release, and
            // only when the set got past the cancel and no-change checks.
            OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
            OnAfterChange(ParameterChange.Value, value);
        }

        /// <summary>
        /// Get/Set the value for the parameter that represents an undefined
        /// state.
        /// </summary>
        public override object UndefinedValue
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("UndefinedValue");
                }

                bool lockWriteHeld = false;

                if (synchronized)
                {
                    lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockWriteHeld)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // If no undefined value is set, null comes back instead of the short.MinValue
                    // that the typed interface property would give.
                    if (undefinedValue == null) { return undefinedValue; }
                    return ((IParameterInt16)this).UndefinedValue;
                }
                finally
                {
                    if (synchronized && !lockWriteHeld)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("UndefinedValue");
                }

                bool lockReadHeld = false;
                LockCookie lockCookie = new LockCookie();

                if (synchronized)
                {
                    lockReadHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockReadHeld)
                    {
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    }
                    else
                    {
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // A non-null value goes through the typed setter, so it is converted to short
                    // and is subject to the write-access check and the before/after events; null
                    // goes straight to the base setter.
                    if (value != null) { 
                        ((IParameterInt16)this).UndefinedValue = ParameterUtil.ValueToInt16(value); 
                    }
                    else { base.UndefinedValue = null; }
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockReadHeld)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        }
                        else
                        {
                            readerWriterLock.ReleaseWriterLock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set the value using object types
        /// </summary>
        public override object Value
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("Value");
                }

                bool lockWriteHeld = false;

                if (synchronized)
                {
                    lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockWriteHeld)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    return ValueInt16;
                }
                finally
                {
                    if (synchronized && !lockWriteHeld)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("Value");
                }

                bool lockReadHeld = false;
                LockCookie lockCookie = new LockCookie();

                if (synchronized)
                {
                    lockReadHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockReadHeld)
                    {
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    }
                    else
                    {
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // Null is rejected because the value has to be converted to a short.
                    if (value == null)
                    {
                        throw new ArgumentNullException(
                            "Value", "ParameterTimeHistoryInt16.Value cannot be 'null'");
                    }

                    SetValue(ParameterUtil.ValueToInt16(value));
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockReadHeld)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        }
                        else
                        {
                            readerWriterLock.ReleaseWriterLock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get/Set the value of the parameter as a 'System.Short'
        /// </summary>
        public override short ValueInt16
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("ValueInt16");
                }

                bool lockWriteHeld = false;

                if (synchronized)
                {
                    lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockWriteHeld)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    int lastEntry = LastEntry();

                    if (lastEntry < 0)
                    {
                        throw new InvalidOperationException(
                            "ParameterTimeHistoryInt16.ValueInt16 - no entries exist in the Time History parameter - Value cannot be returned");
                    }

                    // Order matters: the parameter-wide undefined flag is checked before the
                    // entry's own flag, and either one falls back to undefinedValue.
                    if (!undefined)
                    {
                        ITimeHistoryRecordInt16 iEntry = values[lastEntry];

                        if (!iEntry.Undefined)
                        {
                            return iEntry.ValueInt16;
                        }
                    }
                    
                    // The fallback is used only if undefinedValue holds a short; otherwise reading
                    // throws.
                    if (undefinedValue is short) { return (short)undefinedValue; }
                    
                    throw new InvalidOperationException(
                        "Parameter is undefined - cannot return value (no undefined value has been defined)");
                }
                finally
                {
                    if (synchronized && !lockWriteHeld)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("ValueInt16");
                }

                bool lockReadHeld = false;
                LockCookie lockCookie = new LockCookie();

                if (synchronized)
                {
                    lockReadHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockReadHeld)
                    {
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    }
                    else
                    {
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    }
                }
                try
                {
                    SetValue(value);
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockReadHeld)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        }
                        else
                        {
                            readerWriterLock.ReleaseWriterLock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the text from the value of the parameter.
        /// </summary>
        public override string Text()
        {
            if (disposed)
            {
                ObjectDisposed("Text");
            }

            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                if (!undefined)
                {
                    int lastEntry = LastEntry();

                    // Unlike ValueInt16, the no-entries check is made only when the parameter is
                    // not undefined; an undefined parameter with no entries returns the undefined
                    // text or "".
                    if (lastEntry < 0)
                    {
                        throw new InvalidOperationException(
                            "ParameterTimeHistoryInt16.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                    }

                    ITimeHistoryRecordInt16 iEntry = values[lastEntry];

                    if (!iEntry.Undefined)
                    {
                        return valueDomain.Text(iEntry.ValueInt16);
                    }
                }

                if(undefinedValue != null) { return valueDomain.Text(undefinedValue); }

                return "";
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Validate the value against the valueDomain and constraints
        /// for the parameter
        /// </summary>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast to
        /// the Parameter type</exception>
        public override bool Validate(object value)
        {
            if (disposed)
            {
                ObjectDisposed("Validate");
            }

            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // A value that cannot convert to short counts as invalid; only
                // InvalidCastException is caught, so other conversion errors still propagate.
                return ((IParameterInt16)this).Validate(ParameterUtil.ValueToInt16(value));
            }
            catch (InvalidCastException)
            {
                return false;
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        #endregion

        //methods
        #region IParameterInt16 Members

        /// <summary>
        ///  Get/Set the value for the parameter that represents an undefined
        /// state.
        /// </summary>
        short IParameterInt16.UndefinedValue
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("UndefinedValue");
                }
                
                bool lockWriteHeld = false;

                if (synchronized)
                {
                    lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockWriteHeld)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // short.MinValue is returned when no undefined value is set, so callers cannot
                    // tell "unset" from an undefined value of short.MinValue.
                    return undefinedValue != null ? (short) undefinedValue : short.MinValue;
                }
                finally
                {
                    if (synchronized && !lockWriteHeld)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("UndefinedValue");
                }

                bool lockReadHeld = false;
                LockCookie lockCookie = new LockCookie();

                if (synchronized)
                {
                    lockReadHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockReadHeld)
                    {
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    }
                    else
                    {
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // validate access
                    if ((access & ParameterAccess.Write) == 0)
                    {
                        throw new InvalidOperationException("ParameterTimeHistoryInt16.UndefinedValue - property cannot be changed");
                    }

                    // check if value is going to change
                    if (!alwaysUpdate && object.Equals(undefinedValue, value))
                    {
                        return;
                    }

                    // A before-change handler returning true cancels the change; the after event
                    // then is not raised, since the method returns early.
                    if (OnBeforeChange(
                        ParameterChange.UndefinedValue,
                        value))
                    {
                        return;
                    }

                    // use the new value
                    undefinedValue = value;
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockReadHeld)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        }
                        else
                        {
                            readerWriterLock.ReleaseWriterLock();
                        }
                    }
                }

                OnAfterChange(ParameterChange.UndefinedValue);
            }
        }

        /// <summary>
        /// Get/Set the value of the parameter as a 'System.Short'
        /// </summary>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast to
        /// the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown if the value cannot be returned
        /// due to the parameter being undefined and there is no defined undefined value</exception>        
        short IParameterInt16.Value
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("Value");
                }

                bool lockWriteHeld = false;

                if (synchronized)
                {
                    lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockWriteHeld)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    return ValueInt16;
                }
                finally
                {
                    if (synchronized && !lockWriteHeld)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("Value");
                }

                bool lockReadHeld = false;
                LockCookie lockCookie = new LockCookie();

                if (synchronized)
                {
                    lockReadHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockReadHeld)
                    {
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    }
                    else
                    {
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    }
                }
                try
                {
                    SetValue(value);
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockReadHeld)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        }
                        else
                        {
                            readerWriterLock.ReleaseWriterLock();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine whether a short value is a valid value by passing it through
        /// the domain and constraints for the parameter
        /// </summary>
        /// <param name="value">value to validate</param>
        /// <returns>whether it is valid</returns>
        public virtual bool Validate(short value)
        {
            if (disposed)
            {
                ObjectDisposed("Validate");
            }

            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // Domain and constraints are each optional; a null one is skipped, and with
                // neither set every value is valid.
                if (valueDomain != null && !valueDomain.Validate(value))
                {
                    return false;
                }

                if (constraints != null && !constraints.Validate(
                    ParameterConstraintMode.Immediate,
                    this,
                    value))
                {
                    return false;
                }

                return true;
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        #endregion

        //methods
        #region IParameterTimeHistoryInt16 Members

        /// <summary>
        /// Returns a reference to the time history record at
        /// the specified index.
        /// </summary>
        /// <param name="index">index of the entry</param>
        /// <returns>specified entry</returns>
        public override ITimeHistoryRecord Values(int index)
        {
            return ((IParameterTimeHistoryInt16)this).Values(index);
        }

        /// <summary>
        /// Returns a reference to the active time history record at
        /// the specified time.
        /// </summary>
        /// <param name="utcDateTime">UTC time of the entry</param>
        /// <returns>specified entry</returns>
        public override ITimeHistoryRecord Values(DateTime utcDateTime)
        {
            return ((IParameterTimeHistoryInt16)this).Values(utcDateTime);
        }

        /// <summary>
        /// Returns a reference to the time history record at
        /// the specified time.
        /// </summary>
        /// <param name="time">time of the entry</param>
        /// <returns>specified entry</returns>
        public override ITimeHistoryRecord Values(DateTimeZone time)
        {
            return ((IParameterTimeHistoryInt16)this).Values(time);
        }

        /// <summary>
        /// Adds an entry to the time history.
        /// </summary>
        /// <param name="time">time associated with the entry</param>
        /// <param name="value">value at the time</param>
        /// <param name="dataBreak">whether to perform a
        /// data break before the value</param>
        /// <param name="userObject">optional user object associated
        /// with the entry</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast to
        /// the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown if the parameter cannot be
        /// written to</exception>
        public override void Add(
            DateTimeZone    time,
            object          value,
            bool            dataBreak,
            object          userObject)
        {
            if (value == null)
            {
                throw new ArgumentNullException(
                    "Value", "ParameterTimeHistoryInt16.Add - 'value' cannot be 'null'");
            }

            bool beginUpdateRaised = false;

            AddEntry(time, ParameterUtil.ValueToInt16(value), 
                dataBreak, false, userObject, 
                ParameterTimeHistoryChange.Add, ref beginUpdateRaised);

            // The end-update event is raised here, after AddEntry has released its lock, and only
            // if AddEntry started an update group.
            if (beginUpdateRaised)
            {
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate,
                    -1, 0);
            }
        }

        /// <summary>
        /// Adds an entry to the time history.
        /// </summary>
        /// <param name="time">time associated with the entry</param>
        /// <param name="value">value at the time</param>
        /// <param name="dataBreak">whether to perform a
        /// data break before the value</param>
        /// <param name="userObject">optional user object associated
        /// with the entry</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast to
        /// the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown if the parameter cannot be
        /// written to</exception>
        public override void Add(
            DateTimeZone    time,
            short           value,
            bool            dataBreak,
            object          userObject)
        {
            bool beginUpdateRaised = false;

            AddEntry(time, value, 
                dataBreak, false, userObject, 
                ParameterTimeHistoryChange.Add, ref beginUpdateRaised);

            if (beginUpdateRaised)
            {
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate,
                    -1, 0);
            }
        }

        /// <summary>
        /// Adds an entry to the time history.
        /// </summary>
        /// <param name="time">time associated with the entry</param>
        /// <param name="dataBreak">whether to perform a
        /// data break before the value</param>
        /// <param name="userObject">optional user object associated
        /// with the entry</param>
        /// <exception cref="System.InvalidCastException">thrown when the value cannot be cast to
        /// the Parameter type</exception>
        /// <exception cref="System.InvalidOperationException">thrown if the parameter cannot be
        /// written to</exception>
        public override void Add(
            DateTimeZone    time,
            bool            dataBreak,
            object          userObject)
        {
            bool beginUpdateRaised = false;

            // The value 0 is only a placeholder: the entry is stored as undefined and skips
            // validation.
            AddEntry(time, (short)0, 
                dataBreak, true, userObject, 
                ParameterTimeHistoryChange.Add, ref beginUpdateRaised);

            if (beginUpdateRaised)
            {
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate,
                    -1, 0);
            }
        }

        /// <summary>
        /// Inserts a value into the time history, using an explict time.
        /// </summary>
        /// <param name="time">time at which the value is associated</param>
        /// <param name="value">value to be inserted</param>
        /// <param name="userObject">optional user object associated with the entry</param>
        public override int Insert(
            DateTimeZone    time,
            object          value,
            bool            dataBreak,
            object          userObject)
        {
            if (value == null)
            {
                throw new ArgumentNullException(
                    "Value", "ParameterTimeHistoryInt16.Insert - 'value' cannot be 'null'");
            }

            // The value is converted to short before being passed to the base insert, so the base
            // class only sees typed values.
            return base.Insert(time, (object)ParameterUtil.ValueToInt16(value), dataBreak, userObject);
        }
        #endregion

        //methods
        #region IParameterTimeHistoryInt16

        /// <summary>
        /// Returns a reference to the time history record at
        /// the specified index.
        /// </summary>
        /// <param name="index">index of the entry</param>
        /// <returns>specified entry</returns>
        ITimeHistoryRecordInt16 IParameterTimeHistoryInt16.Values(int index)
        {
            // The index is checked against numberEntries before the lock is taken, so a concurrent
            // change could alter numberEntries between the check and the read.
            if (index < 0 || index >= numberEntries)
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("ParameterTimeHistoryInt16.Values - index must be between: 0 and {0}, has value: {1}",
                        numberEntries, index));
            }

            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // GetEntry maps the logical index, where 0 is the oldest, to the physical slot in
                // the circular buffer.
                int entry = GetEntry(index);

                if (entry < 0)
                {
                    throw new InvalidOperationException(
                        "ParameterTimeHistoryInt16.Values - no entries exist in the Time History parameter - Value cannot be changed");
                }

                return values[entry];
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Returns a reference to the time history record at
        /// the specified time.
        /// </summary>
        /// <param name="utcDateTime">UTC time of the entry</param>
        /// <returns>specified entry</returns>
        ITimeHistoryRecordInt16 IParameterTimeHistoryInt16.Values(DateTime utcDateTime)
        {
            // Unlike the DateTimeZone overload, this cast has no null check; what comes back
            // depends on FindEntry.
            return (ITimeHistoryRecordInt16) FindEntry(utcDateTime);
        }

        /// <summary>
        /// Returns a reference to the time history record at
        /// the specified time.
        /// </summary>
        /// <param name="time">time of the entry</param>
        /// <returns>specified entry</returns>
        ITimeHistoryRecordInt16 IParameterTimeHistoryInt16.Values(DateTimeZone time)
        {
            if (time == null)
            {
                throw new ArgumentNullException(
                    "time", "ParameterTimeHistoryInt16.Values - the 'time' argument cannot be 'null'");
            }

            return (ITimeHistoryRecordInt16) FindEntry(time.DateTime);
        }
        #endregion
   
        //methods
        #region ILongArray

        /// <summary>
        /// Serializes the current record for transmission to remote applications.
        /// </summary>
        /// <returns></returns>
        public override byte[] ToBinary()
        {
            if (disposed)
            {
                ObjectDisposed("ToBinary");
            }

            bool lockWriteHeld = false;

            if (synchronized)
            {
                lockWriteHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockWriteHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // The reader lock is taken and released even though this always throws, keeping
                // the same locking pattern as the other readers.
                throw new NotSupportedException("ParameterTimeHistoryInt16.ToBinary - not yet supported");
            }
            finally
            {
                if (synchronized && !lockWriteHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Converts a block of bytes to a record; not supported for this type.
        /// </summary>
        /// <exception cref="System.NotSupportedException">always thrown</exception>
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            throw new NotSupportedException(string.Format(
                CultureInfo.InvariantCulture,
                "{0} - not yet supported",
                "ParameterTimeHistoryInt16.FromBinaryOverride"));
        }

        #endregion

        //methods
        #region Protected

        /// <summary>
        /// Adds an entry to the time history
        /// </summary>
        /// <param name="value">value for the entry</param>
        /// <param name="dataBreak">whether to perform a data break
        /// before the value</param>
        /// <param name="userObject">optional user object associated
        /// with the entry</param>
        protected internal override void AddEntry(
            DateTimeZone                time,
            object                      value,
            bool                        dataBreak,
            bool                        undefined,
            object                      userObject,
            ParameterTimeHistoryChange  addEvent,
            ref bool                    beginUpdateRaised)
        {
            if (value == null)
            {
                throw new ArgumentNullException(
                    "Value", "ParameterTimeHistoryInt16.AddEntry - 'value' cannot be 'null'");
            }

            AddEntry(time, ParameterUtil.ValueToInt16(value),
                dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
        }

        /// <summary>
        /// Adds an entry to the time history
        /// </summary>
        /// <param name="value">value for the entry</param>
        /// <param name="dataBreak">whether to perform a data break
        /// before the value</param>
        /// <param name="userObject">optional user object associated
        /// with the entry</param>
        protected internal void AddEntry(
            DateTimeZone time,
            short value,
            bool dataBreak,
            bool undefined,
            object userObject,
            ParameterTimeHistoryChange addEvent,
            ref bool beginUpdateRaised)
        {
            if (time == null)
            {
                throw new ArgumentNullException("time",
                    "ParameterTimeHistoryInt16.Add - the 'time' argument cannot be 'null'");
            }

            bool lockReadHeld = false;
            LockCookie lockCookie = new LockCookie();

            if (synchronized)
            {
                lockReadHeld = readerWriterLock.IsReaderLockHeld;
                if (lockReadHeld)
                {
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }
            }

            int index = -1;
            ITimeHistoryRecord savedEntry = null;

            try
            {
                // validate access
                if ((access & ParameterAccess.Write) == 0)
                {
                    throw new InvalidOperationException(
                        "ParameterTimeHistoryInt16.Add - parameter cannot be changed");
                }

                // Undefined entries skip validation because their stored value is only the
                // placeholder zero passed by the Add overload that takes no value.
                if (validating && !undefined && !Validate(value))
                {
                    throw new ArgumentOutOfRangeException(
                        string.Format("ParameterTimeHistoryInt16.Add - New value: {0} for parameter: {1} is not valid",
                            value, Name));
                }

                // Times must rise strictly: a time equal to the last entry's time is rejected as
                // well as an earlier one, so two entries never share a timestamp.
                if (endTime != null && endTime.DateTime >= time.DateTime)
                {
                    throw new ArgumentOutOfRangeException(
                        "ParameterTimeHistoryInt16.Add - Time for new value is not greater than the time for the last entry of the Time History");
                }

                // AddBefore runs before the record fields are written because it picks the slot
                // (newIndex) the new entry goes into; index comes back non-negative only when an
                // old entry was evicted, and savedEntry then holds that entry so the remove event
                // can still report it after the slot is reused.
                AddBefore(value, out index, out int numberToRemove, out int newIndex,
                    out savedEntry, addEvent, ref beginUpdateRaised);

                ITimeHistoryRecordInt16 iRecord = values[newIndex];

                // Record setters are written with ignoreEvents set, so per-field change events are
                // suppressed and only the grouped events after the lock are raised; the finally
                // block clears the flag again if a setter throws.
                ignoreEvents = true;
                iRecord.Time = time;
                iRecord.ValueInt16 = value;
                iRecord.Undefined = undefined;
                iRecord.DataBreak = dataBreak;
                iRecord.UserObject = userObject;
                ignoreEvents = false;

                // AddAfter gets numberToRemove from AddBefore, so these two calls must stay paired
                // around the record update.
                AddAfter(time, dataBreak, numberToRemove);
            }
            finally
            {
                ignoreEvents = false;
                if (synchronized)
                {
                    if (lockReadHeld)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }

            // The remove event is raised before the add event and outside the lock, so listeners
            // see the eviction of logical entry 0 first and can call back into the parameter
            // without deadlocking.
            if (index >= 0)
            {
                OnAfterChange(
                    ParameterTimeHistoryChange.Remove,
                    0, 1, new ITimeHistoryRecord[] { savedEntry });
            }

            // The add event reports the new entry as the last logical position, numberEntries - 1,
            // because numberEntries already counts it here; with 5 entries after the add it
            // reports index 4, count 1.
            OnAfterChange(addEvent, numberEntries - 1, 1);

            OnAfterChange(ParameterChange.Value, value);
        }

        protected override void ExpandCircularBuffer(int extraSize)
        {
            int newCapacity = capacity + extraSize;

            TimeHistoryRecordInt16[] newValues = new TimeHistoryRecordInt16[newCapacity];

            // Entries are copied in logical order through GetEntry, so the expanded array starts
            // at physical slot 0 with the oldest entry; with capacity 4, head at slot 2 and 4
            // entries, slots 2,3,0,1 become new slots 0..3.
            for (int i = 0; i < numberEntries; i++)
            {
                int entry = GetEntry(i);
                newValues[i] = values[entry];
            }
            // Slots past the copied entries get fresh records whose IndexInternal equals their
            // array position, the same as the constructors set up.
            for (int i = numberEntries; i < newCapacity; i++)
            {
                newValues[i] = new TimeHistoryRecordInt16(this, i);
            }

            values = newValues;

            // Capacity is updated only after values is replaced, so both describe the same array
            // once the method returns.
            capacity = newCapacity;
        }

        /// <summary>
        /// Takes a physical slot index, not a logical one; callers must map logical positions with
        /// GetEntry first.
        /// </summary>
        protected internal override TimeHistoryRecord InternalValues(int index)
        {
            return values[index];
        }

        protected internal override void InternalValuesSet(
            int index,
            ITimeHistoryRecord value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(
                    "value",
                    "ParameterTimeHistoryInt16.InternalValuesSet - 'value' must not be 'null'");
            }

            // Only the concrete record type can be stored, because values is typed as
            // TimeHistoryRecordInt16[] and a different ITimeHistoryRecord would not fit.
            TimeHistoryRecordInt16 iRecord = value as TimeHistoryRecordInt16;

            if (iRecord == null)
            {
                throw new ArgumentException(
                    string.Format("ParameterTimeHistoryInt16.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordInt16'; type is: {0}", value.GetType().ToString()),
                    "value");
            }

            values[index] = iRecord;
        }

        /// <summary>
        /// Validate the entire Time History, using the domain and constraints for
        /// the parameter; Only called from the 'Validation' property on the base
        /// class (Validation is private)
        /// </summary>
        protected override bool Validate()
        {
            // An undefined parameter counts as valid without looking at any entry.
            if (undefined)
            {
                return true;
            }

            bool lockReadHeld = false;

            if (synchronized)
            {
                // The flag actually records whether the writer lock is held; a writer already has
                // read access, so no reader lock is taken, and none is released below.
                lockReadHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockReadHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                IParameterTimeHistoryInt16 iPar = this;

                for (int i = 0; i < numberEntries; i++)
                {
                    ITimeHistoryRecordInt16 iEntry = iPar.Values(i);
                    // Undefined entries are skipped, so only defined values are checked against
                    // domain and constraints.
                    if (!iEntry.Undefined && !Validate(iEntry.ValueInt16))
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                if (synchronized && !lockReadHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        #endregion
    }
}
