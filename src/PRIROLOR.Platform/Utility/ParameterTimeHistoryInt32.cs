/*
 * Keeps a time-ordered history of 32-bit integer values for one parameter in a ring of
 * preallocated TimeHistoryRecordInt32 slots, and treats the newest entry as the parameter's
 * current value. Reads take the shared reader lock unless the thread already holds the writer
 * lock. Writes upgrade a held reader lock or take the writer lock, and the finally block restores
 * the caller's prior lock state. New entries go through AddEntry: it validates, requires a
 * strictly later time, gets a slot from the base AddBefore, fills the record and calls AddAfter.
 * Change events are raised only after the lock is released, and serialization writes entries as
 * Value0, Value1, … in logical order.
 */
namespace PRIROLOR.Platform.Utility
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Xml;

    /// <summary>
    /// Int32 form of the time-history parameter. Object-typed members convert their argument with
    /// ParameterUtil.ValueToInt32 and then go through the int overloads, so range checks and events
    /// behave the same whichever entry point a caller uses.
    /// </summary>
    [Serializable, ClassInterface(ClassInterfaceType.None), Guid("5E0295C7-9E86-4006-B9C1-7FC238D10957")]
    internal class ParameterTimeHistoryInt32 : ParameterTimeHistory, IParameterTimeHistoryInt32, IParameterInt32
    {
        // The version of ParameterTimeHistoryInt32
        private const string versionTimeHistoryInt32 = "1";
        /// <summary>
        /// Ring buffer whose length equals capacity and which is indexed by buffer slot, not by
        /// logical position. Every slot holds a record, including those past numberEntries, so
        /// AddEntry fills an existing record rather than allocating one. Use GetEntry or LastEntry
        /// to turn a logical position into a slot.
        /// </summary>
        private TimeHistoryRecordInt32[] values;

        #region IParameter override members

        public override object Clone()
        {
            // The copy constructor clones each record and points it at the new instance, so the
            // clone shares no records with this one.
            return new ParameterTimeHistoryInt32(this);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The reader lock is skipped when this thread already holds the writer lock. lockHeld
            // records that case so the finally releases only a lock taken here.
            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // Entries are written in logical order under the names Value0 to Value(n-1). The
                // SerializationInfo constructor reads back exactly these names, so the two must
                // stay in step.
                base.GetObjectData(info, context);

                // values
                for (int i = 0; i < numberEntries; ++i)
                    info.AddValue("Value" + i.ToString(), Values(i));
            }
            finally
            {
                // Releases the reader lock only if this method took it. A writer lock held by the
                // caller is left alone.
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        // Sets the state of obj as an XML element (ie. either a property, or a child element)
        // NdpDoc processor requirement:
        //      Must be public
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // After the base element data, each entry is written as a typed Value{i} element
                // in logical order. The BKXmlTextReader constructor reads them back with the same
                // names and type.
                base.BKXmlSerialize(xmlTextWriter);

                // Write out the values
  for( int i = 0; i < numberEntries; ++i )
    BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + i.ToString(),
      ParameterUtil.typeTimeHistoryRecordInt32, Values(i));
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        public override bool Equals(object obj)
        {
            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // When base.Equals accepts obj, the cast below assumes obj is this type and throws
                // InvalidCastException if it is not.
                if (!base.Equals(obj))
                    return false;

                ParameterTimeHistoryInt32 par = (ParameterTimeHistoryInt32)obj;

                // check the defaultValue
                if ((int)defaultValue != (int)par.defaultValue)
                    return false;

                // check the undefinedValue
                if (!Object.Equals(undefinedValue, par.undefinedValue))
                    return false;

                // check the values
                if (numberEntries != par.numberEntries)
                    return false;

                // Records are compared by logical position with Object.Equals. Two histories whose
                // rings are rotated differently still compare equal when their entries match in
                // order.
                for( int i = 0; i < numberEntries; ++i )
      if( !Object.Equals(Values(i), par.Values(i)) )
                        return false;

                return true;
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        public override int GetHashCode()
        {
            // Only the base hash is used. Objects equal under this Equals are also equal under
            // base.Equals, so this agrees with Equals whenever the base hash agrees with the base
            // Equals.
            return base.GetHashCode();
        }

        #endregion

        #region IDataElement override members

        public override int Rank
        {
            get
            {
                // Rank 0: through the IData members the parameter reads and writes one value, the
                // latest entry.
                return 0;
            }
        }

        #endregion

        #region IData implied members

        public override void GetValue(ref int value)
        {
            // Goes through ValueInt32, so it throws in the same cases: an empty history, or an
            // undefined value with no int undefined value.
            value = ValueInt32;
        }

        public override void GetValue(ref long value)
        {
            // The int result widens to long without loss.
            value = ValueInt32;
        }

        public override void SetValue(char value)
        {
            // A char widens to its UTF-16 code; for example 'A' is stored as 65.
            SetValue((int)value);
        }

        public override void SetValue(byte value)
        {
            SetValue((int)value);
        }

        /// <summary>
        /// Overwrites the newest entry in place rather than adding a new time point. It therefore
        /// needs at least one entry, which must come from Add.
        /// </summary>
        public override void SetValue(int value)
        {
            // Disposal is checked before any lock is taken.
            if (disposed)
                ObjectDisposed("SetValue");

            bool lockHeld = false;
            LockCookie lockCookie = new LockCookie();
            if (synchronized)
            {
                // If the thread holds a reader lock, it is upgraded and the cookie is kept so the
                // finally can return to that reader lock. Otherwise the writer lock is acquired
                // outright.
                lockHeld = readerWriterLock.IsReaderLockHeld;
                if (lockHeld)
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                else
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
            } // if

            // Stays -1 when the method throws before the record is found. Early returns leave the
            // method before the after-change events, so those events never see this value.
            int changeIndex = -1;
            try
            {
                // Only allow modification in the project
                if ((access & ParameterAccess.Write) == 0)
                    throw new InvalidOperationException("ParameterTimeHistoryInt32.SetValue - property cannot be changed");

                // just to be safe (never know who might decide to change a static default field!)
                if (validating && !Validate(value))
                    throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, Name));

                // If the value has not changed, then we're done!
                int index = LastEntry();
                // LastEntry returns a negative slot when the history is empty. In that case there
                // is no record to overwrite and the call is refused.
                if (index < 0)
                    throw new InvalidOperationException("ParameterTimeHistoryInt32.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
                ITimeHistoryRecordInt32 record = values[index];
                // A defined record that already holds the value needs no write. An undefined
                // record is always written, even if its stored int equals value, so that it
                // becomes defined.
                if (!alwaysUpdate && !record.Undefined && record.ValueInt32 == value)
                    return;

                // The record's own Index is captured for the entry-level events.
                changeIndex = record.Index;

                // Check all the constraints
                if (validating)
                {
                    // OnBeforeChange returning true vetoes the change. The entry-level check runs
                    // first, then the parameter-level check, and both run only while validating is
                    // on. A veto returns before the record is touched and before any after-change
                    // event.
                    if (OnBeforeChange( ParameterTimeHistoryChange.EntryValue, value, changeIndex, 1))
                        return;
                    if (OnBeforeChange( ParameterChange.Value, value))
                        return;
                }


                // Set the new value and the undefined flag
                ignoreEvents = true;

                // The record writes are wrapped in ignoreEvents. The finally clears the flag again
                // if a record setter throws.
                record.ValueInt32 = value;
                record.Undefined = false;

                ignoreEvents = false;

                // Clear the default flag and always set Undefined to false!
                defaulted = false;
                // ValueInt32 and Text read the record only while the parameter-level undefined
                // flag is false, so that flag has to be cleared for the new value to be seen.
                ClearUndefined();
            }
            finally
            {
                // Clearing the flag again covers the paths where an exception skipped the normal
                // reset.
                ignoreEvents = false;

                if (synchronized )
                {
                    // Downgrading with the saved cookie gives the caller back the reader lock it
                    // held on entry.
                    if( lockHeld )
                        readerWriterLock.DowngradeFromWriterLock( ref lockCookie );
                    else
                        readerWriterLock.ReleaseWriterLock();
                }
            } // finally

            // These events fire outside the lock, and only when the method got past every early
            // return. The entry-level event for one entry comes first, then the parameter-level
            // value event.
            OnAfterChange( ParameterTimeHistoryChange.EntryValue, changeIndex, 1 );
            OnAfterChange( ParameterChange.Value, value );
        }

        public override object UndefinedValue
        {
            get
            {
                if (disposed)
                    ObjectDisposed("UndefinedValue");

                bool lockHeld = false;
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                } // if

                try
                {
                    // With no undefined value, null is returned as is. Otherwise the typed getter
                    // supplies the value as a boxed int.
                    if (undefinedValue == null)
                        return undefinedValue;

                    // The typed getter takes the reader lock again. ReaderWriterLock allows that
                    // nested acquire, and the getter releases it in its own finally.
                    return ((IParameterInt32)this).UndefinedValue;
                }
                finally
                {
                    if (synchronized && !lockHeld)
                        readerWriterLock.ReleaseReaderLock();
                } // finally
            }
            set
            {
                if (disposed)
                    ObjectDisposed("UndefinedValue");

                bool lockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                } // if

                try
                {
                    // A non-null value is converted to int and passes through the typed setter,
                    // which applies the write-access check, the veto and the change event. Null
                    // goes to the base setter instead.
                    if (value != null)
                        ((IParameterInt32)this).UndefinedValue = ParameterUtil.ValueToInt32(value);
                    else
                        base.UndefinedValue = null;
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    } // if
                } // finally
            }
        }

        public override object Value
        {
            get
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool lockHeld = false;
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                } // if

                try
                {
                    // Returns the ValueInt32 result boxed, with the same exceptions.
                    return ValueInt32;
                }
                finally
                {
                    if (synchronized && !lockHeld)
                        readerWriterLock.ReleaseReaderLock();
                } // finally
            }
            set
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool lockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                } // if

                try
                {
                    // Unlike UndefinedValue, null is rejected here rather than clearing anything.
                    // Other values are converted and handed to SetValue, which repeats the lock
                    // handling inside this writer lock.
                    if (value == null)
                        throw new ArgumentNullException("Value", "ParameterTimeHistoryInt32.Value cannot be 'null'");
                    SetValue(ParameterUtil.ValueToInt32(value));
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    } // if
                } // finally
            }
        }

        public override int ValueInt32
        {
            get
            {
                if (disposed)
                    ObjectDisposed("ValueInt32");

                bool lockHeld = false;
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                } // if

                try
                {
                    // An empty history throws even when an undefined value exists, because the
                    // fallback below is never reached.
                    int index = LastEntry();
                    if (index < 0)
                        throw new InvalidOperationException("ParameterTimeHistoryInt32.ValueInt32 - no entries exist in the Time History parameter - Value cannot be returned");

                    // The record is read only when neither the parameter nor the newest record is
                    // undefined. In every other case the undefined value is returned if there is
                    // one. For example, a newest record marked Undefined with undefinedValue 5
                    // returns 5.
                    if (!undefined)
                    {
                        ITimeHistoryRecordInt32 record = values[index];
                        if (!record.Undefined)
                            return record.ValueInt32;
                    }

                    // Only a boxed int counts as a usable undefined value. null or any other type
                    // leads to the exception below.
                    if (undefinedValue is int)
                        return (int)undefinedValue;

                    throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
                } // try
                finally
                {
                    if (synchronized && !lockHeld)
                        readerWriterLock.ReleaseReaderLock();
                } // finally
            }
            set
            {
                if (disposed)
                    ObjectDisposed("ValueInt32");

                bool lockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                } // if

                try
                {
                    // Delegates to SetValue, which takes the writer lock again.
                    SetValue(value);
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    } // if
                } // finally
            }
        }

        public override string Text()
        {
            if (disposed)
                ObjectDisposed("Text");

            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // The order differs from ValueInt32. When the parameter is undefined, the
                // empty-history check is skipped, so Text can return a result for an empty
                // history.
                if (!undefined)
                {
                    int index = LastEntry();
                    if (index < 0)
                        throw new InvalidOperationException("ParameterTimeHistoryInt32.TExt - no entries exist in the Time History parameter - Text cannot be returned");

                    // The newest record's value is formatted by the value domain only when that
                    // record is defined.
                    ITimeHistoryRecordInt32 record = values[index];
                    if (!record.Undefined)
                        return valueDomain.Text(record.ValueInt32);
                } // if

                // Falls back to formatting the undefined value, and to an empty string when there
                // is none.
                if (undefinedValue != null)
                    return valueDomain.Text(undefinedValue);

                return "";
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        public override bool Validate(object value)
        {
            if (disposed)
                ObjectDisposed("Validate");

            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // The value is converted to int and checked by Validate(int). A conversion that
                // throws InvalidCastException counts as invalid, while any other exception
                // propagates to the caller.
                return ((IParameterInt32) this).Validate(ParameterUtil.ValueToInt32(value));
            }
            catch (InvalidCastException)
            {
                return false;
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        #endregion

        #region IParameterInt32 members

        int IParameterInt32.UndefinedValue
        {
            get
            {
                if (disposed)
                    ObjectDisposed("UndefinedValue");

                bool lockHeld = false;
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                } // if

                try
                {
                    // With no undefined value this typed view returns int.MinValue, where the
                    // object view returns null. A stored int.MinValue therefore looks the same as
                    // having no undefined value through this property.
                    return (undefinedValue != null ? (int)undefinedValue : int.MinValue);
                }
                finally
                {
                    if (synchronized && !lockHeld)
                        readerWriterLock.ReleaseReaderLock();
                } // finally
            }
            set
            {
                if (disposed)
                    ObjectDisposed("UndefinedValue");

                bool lockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                } // if

                try
                {
                    // Only allow modification in the project
                    if ((access & ParameterAccess.Write) == 0)
                        throw new InvalidOperationException("ParameterTimeHistoryInt32.UndefinedValue - property cannot be changed");

                    // If the value has not changed, then we're done!
                    if (!alwaysUpdate && Object.Equals(undefinedValue, value))
                        return;

                    // Check all the constraints
                    if (OnBeforeChange(ParameterChange.UndefinedValue, value))
                        return;

                    // Okay, can change the value
                    undefinedValue = value;
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    } // if
                } // finally

                // Fire off the event
                OnAfterChange(ParameterChange.UndefinedValue);
            }
        }

        int IParameterInt32.Value
        {
            get
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool lockHeld = false;
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsWriterLockHeld;
                    if (!lockHeld)
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                } // if

                try
                {
                    // Same result and exceptions as ValueInt32.
                    return ValueInt32;
                }
                finally
                {
                    if (synchronized && !lockHeld)
                        readerWriterLock.ReleaseReaderLock();
                } // finally
            }
            set
            {
                if (disposed)
                    ObjectDisposed("Value");

                bool lockHeld = false;
                LockCookie lockCookie = new LockCookie();
                if (synchronized)
                {
                    lockHeld = readerWriterLock.IsReaderLockHeld;
                    if (lockHeld)
                        lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                    else
                        readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                } // if

                try
                {
                    // Routed through SetValue, so validation, vetoes and events match the other
                    // setters.
                    SetValue(value);
                }
                finally
                {
                    if (synchronized)
                    {
                        if (lockHeld)
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        else
                            readerWriterLock.ReleaseWriterLock();
                    } // if
                } // finally
            }
        }

        /// <summary>
        /// The value domain is checked first, then the constraints in Immediate mode. A null domain
        /// or null constraints count as passing. A value the domain rejects returns false without
        /// the constraints being consulted.
        /// </summary>
        public virtual bool Validate(int value)
        {
            if (disposed)
                ObjectDisposed("Validate");

            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                if (valueDomain != null && !valueDomain.Validate(value))
                    return false;

                if (constraints != null && !constraints.Validate(ParameterConstraintMode.Immediate, this, value))
                    return false;

                return true;
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        #endregion

        #region IParameterTimeHistory override methods

        public override ITimeHistoryRecord Values(int index)
        {
            // Each object-level lookup forwards to the typed explicit implementation and returns
            // its record as the base interface.
            return ((IParameterTimeHistoryInt32)this).Values(index);
        }

        public override ITimeHistoryRecord Values(DateTime utcDateTime)
        {
            return ((IParameterTimeHistoryInt32)this).Values(utcDateTime);
        }

        public override ITimeHistoryRecord Values(DateTimeZone time)
        {
            return ((IParameterTimeHistoryInt32)this).Values(time);
        }

        public override void Add( DateTimeZone time, object value, bool dataBreak, object userObject )
        {
            if( value == null )
                throw new ArgumentNullException( "Value", "ParameterTimeHistoryInt32.Add - 'value' cannot be 'null'" );

            // AddEntry may raise a BeginUpdate event and set this flag. The caller then closes it
            // with EndUpdate, reported with index -1 and count 0.
            bool beginUpdateRaised = false;
            AddEntry( time, ParameterUtil.ValueToInt32( value ), dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised );

            // fire EndUpdate if BeginUpdate was fired
            if( beginUpdateRaised )
                OnAfterChange( ParameterTimeHistoryChange.EndUpdate, -1, 0 );
        }

        public override void Add( DateTimeZone time, int value, bool dataBreak, object userObject )
        {
            bool beginUpdateRaised = false;
            // Same flow as the object overload, but without the conversion step.
            AddEntry( time, value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised );

            // fire EndUpdate if BeginUpdate was fired
            if( beginUpdateRaised )
                OnAfterChange( ParameterTimeHistoryChange.EndUpdate, -1, 0 );
        }

        public override void Add( DateTimeZone time, bool dataBreak, object userObject )
        {
            bool beginUpdateRaised = false;
            // Adds an undefined entry. The 0 is only a placeholder, and AddEntry skips validation
            // for undefined entries.
            AddEntry( time, 0, dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised );

            // fire EndUpdate if BeginUpdate was fired
            if( beginUpdateRaised )
                OnAfterChange( ParameterTimeHistoryChange.EndUpdate, -1, 0 );
        }

        public override int Insert(DateTimeZone time, object value, bool dataBreak, object userObject)
        {
            if (value == null)
                throw new ArgumentNullException("Value", "ParameterTimeHistoryInt32.Insert - 'value' cannot be 'null'");

            // The value is converted to int and boxed again, so the base Insert receives a boxed
            // int whatever type the caller passed.
            return base.Insert(time, (object)ParameterUtil.ValueToInt32(value), dataBreak, userObject);
        }
        #endregion

        #region IParameterTimeHistoryInt32 implied members

        // implied from IParameterTimeHistory1
        ITimeHistoryRecordInt32 IParameterTimeHistoryInt32.Values(int index)
        {
            // The bounds check runs against the logical range 0 to numberEntries-1, before any
            // lock is taken.
            if (index < 0 || index >= numberEntries)
                throw new ArgumentOutOfRangeException(String.Format("ParameterTimeHistoryInt32.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));

            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // find index for this entry
                int cindex = GetEntry(index);
                // GetEntry maps the logical position to a buffer slot. A negative slot is reported
                // as an empty history.
                if (cindex < 0)
                    throw new InvalidOperationException("ParameterTimeHistoryInt32.Values - no entries exist in the Time History parameter - Value cannot be changed");
 
                return values[cindex];
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        ITimeHistoryRecordInt32 IParameterTimeHistoryInt32.Values(DateTime utcDateTime)
        {
            // Lookup by time is done by the base FindEntry, and the result is cast to the typed
            // record interface.
            return (ITimeHistoryRecordInt32) FindEntry(utcDateTime);
        }

        ITimeHistoryRecordInt32 IParameterTimeHistoryInt32.Values(DateTimeZone time)
        {
            // A null time is rejected here before its DateTime is read.
            if (time == null)
                throw new ArgumentNullException("time", "ParameterTimeHistoryInt32.Values - the 'time' argument cannot be 'null'");

            return (ITimeHistoryRecordInt32)FindEntry(time.DateTime);
        }
        #endregion

        #region ParameterTimeHistory override methods

        public override byte[] ToBinary()
        {
            // Binary form is not offered by this type. After the disposal check, the call takes
            // the reader lock and then always throws NotSupportedException, which the finally
            // turns back into a released lock.
            if (disposed)
                ObjectDisposed("ToBinary");

            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                throw new NotSupportedException("ParameterTimeHistoryInt32.ToBinary - not yet supported");
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        // This method is common to a lot of specializations of ParameterTimeHisotry
        protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised )
        {
            // This is the object-typed entry point the base uses to add entries. Null is refused,
            // and the value is converted before the int overload does the work.
            if( value == null )
                throw new ArgumentNullException( "Value", "ParameterTimeHistoryInt32.AddEntry - 'value' cannot be 'null'" );

            AddEntry(time, ParameterUtil.ValueToInt32(value), dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
        }

        /// <summary>
        /// Core add path: check access and value, require a later time, let AddBefore choose a
        /// slot, fill the record, and let AddAfter finish the bookkeeping, all under the writer
        /// lock. Events are raised only after the lock is released.
        /// </summary>
        protected internal void AddEntry(DateTimeZone time, int value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
        {
            // The time is checked before locking, because the time rule below dereferences it.
            if (time == null)
                throw new ArgumentNullException("time", "ParameterTimeHistoryInt32.Add - the 'time' argument cannot be 'null'");
            
            bool lockHeld = false;
            LockCookie lockCookie = new LockCookie();
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsReaderLockHeld;
                if (lockHeld)
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                else
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
            } // if

            // AddBefore sets changeIndex to a non-negative value and returns deleteRecord when it
            // removed an entry. The Remove event below reports that entry at logical position 0.
            int changeIndex = -1;
            ITimeHistoryRecord deleteRecord = null;
            try
            {
                // Only allow modification in the project
                if ((access & ParameterAccess.Write) == 0)
                    throw new InvalidOperationException("ParameterTimeHistoryInt32.Add - parameter cannot be changed");

                // Undefined entries, and all entries while validating is off, bypass the value
                // check.
                if (validating && !undefined && !Validate( value ) )
                    throw new ArgumentOutOfRangeException(String.Format("ParameterTimeHistoryInt32.Add - New value: {0} for parameter: {1} is not valid", value, Name));

                // The new value for a time history is only valid if its time is greater than any previous time
                if (endTime != null && endTime.DateTime >= time.DateTime)
                    throw new ArgumentOutOfRangeException("ParameterTimeHistoryInt32.Add - Time for new value is not greater than the time for the last entry of the Time History");

                // First find the index for insertion
                int insertIndex;
                int bufferIndex;
                // AddBefore hands back bufferIndex, the slot to fill, and insertIndex, which is
                // passed on to AddAfter.
                AddBefore( value, out changeIndex, out insertIndex, out bufferIndex, out deleteRecord, addEvent, ref beginUpdateRaised );

                // Set the new data
                ITimeHistoryRecordInt32 record = values[bufferIndex];
                ignoreEvents = true;

                // Every field that matters is overwritten, including Undefined and UserObject, so
                // nothing from the slot's earlier use carries into the new entry.
                record.Time = time;
                record.ValueInt32 = value;
                record.Undefined = undefined;
                record.DataBreak = dataBreak;
                record.UserObject = userObject;

                ignoreEvents = false;

                // Do the common AddAfter bit
                AddAfter( time, dataBreak, insertIndex );
            }
            finally
            {
                // Reset here as well, so a throwing record setter cannot leave events suppressed.
                ignoreEvents = false;

                if (synchronized)
                {
                    if (lockHeld)
                        readerWriterLock.DowngradeFromWriterLock( ref lockCookie );
                    else
                        readerWriterLock.ReleaseWriterLock();
                }
            } // finally

            // Fire the change event for the delete entry (if any)
            if( changeIndex >= 0 )
        OnAfterChange( ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { deleteRecord } );

            // Fire the second event
            OnAfterChange(addEvent, numberEntries-1, 1);

            // Fire the parameter change
            OnAfterChange(ParameterChange.Value, value);
        }

        protected override void ExpandCircularBuffer(int extraSize)
        {
            // Create the new storage
            int newCapacity = capacity + extraSize;
            // The ring is unrolled in logical order, so entry i lands in slot i. For example,
            // capacity 4 with extraSize 2 gives 6 slots: 3 entries go to slots 0 to 2 and fresh
            // records fill slots 3 to 5.
            TimeHistoryRecordInt32[] newValues = new TimeHistoryRecordInt32[newCapacity];

            // copy the existing entries in order
            for (int i = 0; i < numberEntries; ++i)
            {
                // GetEntry is read against the old buffer layout, so the copy must finish before
                // values and capacity are replaced.
                int entry = GetEntry(i);
                newValues[i] = values[entry];
            } // for

            // The added slots get new records owned by this instance, with their slot number,
            // keeping every slot filled.
            for (int i = numberEntries; i < newCapacity; ++i)
                newValues[i] = new TimeHistoryRecordInt32(this, i);

            // copy into the array
            values = newValues;
            capacity = newCapacity;
        }

        // Unlike Columns, this infomration is stored in a circular buffer that is a rep of the actual time history
        protected internal override TimeHistoryRecord InternalValues(int index)
        {
            // Raw slot access with no bounds check or locking. The caller supplies a buffer index,
            // not a logical position.
            return values[index];
        }

        // Unlike Columns, this infomration is stored in a circular buffer that is a rep of the actual time history
        protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value )
        {
            if (value == null)
                throw new ArgumentNullException("value", "ParameterTimeHistoryInt32.InternalValuesSet - 'value' must not be 'null'");

            // Only TimeHistoryRecordInt32 instances are accepted, so the typed array holds one
            // record type throughout.
            TimeHistoryRecordInt32 record = value as TimeHistoryRecordInt32;
            if (record == null)
                throw new ArgumentException( String.Format( "ParameterTimeHistoryInt32.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordInt32'; type is: {0}", value.GetType().ToString() ), "value" );

            values[ index ] = record;
        }

        #endregion

        #region ParameterTimeHistoryInt32 constructors

        public ParameterTimeHistoryInt32()
        {
        }

        /// <summary>
        /// The default value is 0.
        /// </summary>
        public ParameterTimeHistoryInt32(string name, IValueDomain valueDomain, int capacity)
          : this(name, valueDomain, capacity, 0)
        {
        }

        public ParameterTimeHistoryInt32(string name, IValueDomain valueDomain, int capacity, int defaultValue)
          : base( name, valueDomain, capacity)
        {
            // The default is set through the property before the buffer exists.
            DefaultValue = defaultValue;

            // set up circular buffer
            values =new TimeHistoryRecordInt32[this.capacity];
            // The buffer is sized from the capacity field set by the base constructor, and each
            // slot gets an empty record bound to its index.
            for (int i = 0; i < this.capacity; ++i)
                values[i] = new TimeHistoryRecordInt32( this, i );
        }

        public ParameterTimeHistoryInt32(ParameterTimeHistoryInt32 par )
          : base( par )
        {
            // set up entries
            values =new TimeHistoryRecordInt32[capacity];

            // The source is read through its typed interface in logical order, so the copy starts
            // unrotated: entry i is in slot i.
            IParameterTimeHistoryInt32 ipar = par;
            for (int i = 0; i < numberEntries; ++i)
            {
                ITimeHistoryRecordInt32 record = ipar.Values(i);
                // Each record is cloned, then given this instance as owner and slot i as its
                // index, so the copy shares no record with the source.
                values[i] = (TimeHistoryRecordInt32)((ICloneable) record).Clone();
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            } // for

            // The slots past the copied entries are filled with empty records so the buffer stays
            // complete.
            for (int i = numberEntries; i < capacity; ++i)
                values[i] = new TimeHistoryRecordInt32( this, i );
        }

        public ParameterTimeHistoryInt32(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
            // set up entries
            values = new TimeHistoryRecordInt32[capacity];

            // Restore the default value
            defaultValue = info.GetInt32("DefaultValue");

            // restore each value
            for (int i = 0; i < numberEntries; ++i)
            {
                // Records are restored from the Value{i} names GetObjectData writes. They are
                // placed from slot 0 upward and rebound to this instance with their new index.
                values[i] = (TimeHistoryRecordInt32)info.GetValue("Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordInt32);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            } // for

            // The remaining slots get empty records, matching the other constructors.
            for (int i = numberEntries; i < capacity; ++i)
                values[i] = new TimeHistoryRecordInt32( this, i );
        }

        public ParameterTimeHistoryInt32(BKXmlTextReader xmlReader)
          : base(xmlReader)
        {
            // set up entries
            values =new TimeHistoryRecordInt32[capacity];

            // restore each value
            for (int i = 0; i < numberEntries; ++i)
            {
                // Elements are read in the same order and with the same type that BKXmlSerialize
                // writes them, then rebound to this instance and slot i.
                values[i] = (TimeHistoryRecordInt32)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordInt32);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            } // for

            // The rest of the buffer up to capacity is filled with empty records.
            for (int i = numberEntries; i < capacity; ++i)
                values[i] = new TimeHistoryRecordInt32( this, i );
        }
        #endregion

        #region ParameterTimeHistoryInt32 protected methods

        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // Binary input is not offered by this type and always throws NotSupportedException.
            throw new NotSupportedException("ParameterTimeHistoryInt32.FromBinaryOverride - not yet supported");
        }

        protected override bool Validate()
        {
            // An undefined parameter passes without any of its entries being checked.
            if (undefined)
                return true;

            bool lockHeld = false;
            if (synchronized)
            {
                lockHeld = readerWriterLock.IsWriterLockHeld;
                if (!lockHeld)
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            } // if

            try
            {
                // Every defined entry must pass Validate(int), and undefined entries are skipped.
                // The first failure returns false, and Validate(int) takes the reader lock again
                // inside this one.
                IParameterTimeHistoryInt32 iPar = this;
                for (int i = 0; i < numberEntries; ++i)
                {
                    ITimeHistoryRecordInt32 record = iPar.Values(i);
                    if( !record.Undefined && !Validate( record.ValueInt32 ) )
                        return false;
                } // for

                return true;
            }
            finally
            {
                if (synchronized && !lockHeld)
                    readerWriterLock.ReleaseReaderLock();
            } // finally
        }

        #endregion

        // size of an Int32
        private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt32);
    }
}
