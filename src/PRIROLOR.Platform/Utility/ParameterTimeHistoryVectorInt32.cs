/*
 * Keeps a time-ordered history of int-array values in a fixed set of record slots. The base
 * time-history class maps logical entry i to a physical slot through GetEntry and finds the newest
 * entry through LastEntry. AddEntry appends a strictly later entry through the base AddBefore and
 * AddAfter steps, while SetValue and the element indexer overwrite the newest entry in place.
 * Reads of Value, Text and the indexer fall back to the undefined value when the parameter or the
 * newest record is undefined. When synchronized, most members take the shared reader-writer lock,
 * reusing a writer lock or upgrading a reader lock the calling thread already holds. Runtime and
 * XML serialization write entries in logical order as Value0, Value1 and so on, and the
 * deserializing constructors put them back into slots 0 onward.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>ParameterTimeHistoryVectorInt32 - an ordered set of TimeHistoryRecordVectorInt32 entries, with each entry having
    /// a time and value.</summary>
    /// <remarks>The entries are ordered by time.</remarks>
    [Serializable, ClassInterface(ClassInterfaceType.None), Guid("02CD5660-4841-4112-988C-C94F10903A25")]
    internal class ParameterTimeHistoryVectorInt32 : ParameterTimeHistory, IParameterTimeHistoryVectorInt32, IParameterVectorInt32,
        ISerializable, IBKXmlSerializable
    {
        // VERSION TO BE USED WHEN SERIALIZING AND DESERIALING TIME HISTORY PARAMETERS
        private const string versionTimeHistoryInt16 = "1";

        // STATIC FIELDS
        private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt32);        

        // FIELDS
        private TimeHistoryRecordVectorInt32[] values;

        // OVERRIDE IMPLEMENTATION OF ICloneable INTERFACE

        public override object Clone()
        {
            // Goes through the copy constructor, which clones each live record and points the
            // clone at the new instance instead of sharing records with this one.
            return new ParameterTimeHistoryVectorInt32(this);
        }

        // OVERRIDE IMPLEMENTATION OF ISerializable INTERFACE

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A thread that already holds the writer lock reads without also taking a reader lock.
            // writerLockHeld records this so that the finally block releases only a lock this call
            // acquired.
            bool writerLockHeld = false;
            if(synchronized)
            {
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if(!writerLockHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }

            try
            {
                // Base fields are added first. The deserializing constructor reads DefaultValue
                // and the Value entries after the base class has restored capacity and
                // numberEntries.
                base.GetObjectData(info, context);
                // Entries are written in logical order because Values(i) maps i through GetEntry
                // to its physical slot. The deserializing constructor then reads Value0 through
                // Value{n-1} straight into slots 0 to n-1, so a wrapped history comes back
                // unwrapped.
                for(int i = 0; i < numberEntries; i++)
                {
                    info.AddValue("Value" + i.ToString(), Values(i));
                }
            }
            finally
            {
                // Same condition as the acquire above, negated, so a writer lock held by the
                // caller is never released here.
                if(synchronized && !writerLockHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        // IMPLEMENTATION OF IBKXmlSerializable INTERFACE

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            bool writerLockHeld = false;
            if(synchronized)
            {
                // Same lock reuse as in GetObjectData: a writer lock held by this thread covers
                // the read.
                writerLockHeld = readerWriterLock.IsWriterLockHeld;
                if(!writerLockHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }

            try
            {
                // The element names written below must match what the BKXmlTextReader constructor
                // expects, which is Value0 onward in the same order and after the base content.
                base.BKXmlSerialize(xmlTextWriter);

                for(int i = 0; i < numberEntries; i++)
                {
                    // Each entry is written with its known record type, and the XML constructor
                    // reads it back with that same type.
                    BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter,
                        "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordVectorInt32, Values(i));
                }
            }
            finally
            {
                if(synchronized && !writerLockHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        // OVERRIDES OF Object METHODS

        public override bool Equals(object obj)
        {
            bool writerlockHeld = false;
            if(synchronized)
            {
                // Equals reads both this instance and other, but it locks only this instance.
                writerlockHeld = readerWriterLock.IsWriterLockHeld;
                if(!writerlockHeld)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }

            try
            {
                // COMPARE THE BASE ATTRIBUTES
                if(!base.Equals(obj))
                {
                    return false;
                }

                // COMPARE OBJECT FIELDS IN this AGAINST THOSE IN THE OBJECT TO WHICH this IS BEING COMPARED

                // THE OTHER OBJECT
                ParameterTimeHistoryVectorInt32 other = (ParameterTimeHistoryVectorInt32)obj;

                // DEFAULT VALUE
                int[] thisDefaultValue = (int[])defaultValue;
                // Only the default values are compared here. The name and other base attributes
                // were already compared by base.Equals, and the cast to this class relies on
                // base.Equals having returned true.
                int[] otherDefaultValue = (int[])other.defaultValue;

                // Default values compare element by element, so two separately allocated arrays
                // with the same contents count as equal. A length mismatch fails before any
                // element is read.
                if(thisDefaultValue.Length != otherDefaultValue.Length)
                {
                    return false;
                }

                for(int i = 0; i < thisDefaultValue.Length; i++)
                {
                    if(thisDefaultValue[i] != otherDefaultValue[i])
                    {
                        return false;
                    }
                }

                // UNDEFINED VALUE
                if((undefinedValue == null) != (other.undefinedValue == null))
                {
                    return false;
                }
                // The null check just before this makes exactly one undefined value unequal. Two
                // null undefined values skip the element loop and count as equal.
                if(undefinedValue != null && other.undefinedValue != null)
                {
                    int[] thisUndefinedValue = (int[])undefinedValue;
                    int[] otherUndefinedValue = (int[])other.undefinedValue;

                    // Same element-by-element comparison as for the default value. For example,
                    // {1,2} and {1,2} pass, while {1,2} and {1,3} fail at index 1.
                    if(thisUndefinedValue.Length != otherUndefinedValue.Length)
                    {
                        return false;
                    }

                    for(int i = 0; i < thisUndefinedValue.Length; i++)
                    {
                        if(thisUndefinedValue[i] != otherUndefinedValue[i])
                        {
                            return false;
                        }
                    }
                }

                // VALUES
                if(numberEntries != other.numberEntries)
                {
                    return false;
                }

                // Entries are compared in logical order through Values(i), so two histories whose
                // entries sit in different physical slots can still compare equal. Each pair of
                // records is judged by the records' own Equals.
                for(int i = 0; i < numberEntries; i++)
                {
                    if(!object.Equals(this.Values(i), other.Values(i)))
                    {
                        return false;
                    }
                }

                // IF ALL ABOVE TESTS ARE PASSED THEN RETURN true
                return true;
            }
            finally
            {
                if(synchronized && !writerlockHeld)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override int GetHashCode()
        {
            // Uses only the base hash code. None of the array or entry comparisons made in Equals
            // feed into it.
            return base.GetHashCode();
        }

        // IMPLEMENTATION OF IParameter INTERFACE

        public override int Rank
        {
            // Each entry's value is a single int array, so the parameter has one dimension.
            get{return 1;}
        } // Rank

        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override object Value
        {
            get
            {
                if(disposed)
                {
                    ObjectDisposed("Value");
                }

                // Lock reuse as elsewhere: the object-typed getter takes a reader lock unless this
                // thread holds the writer lock. The typed getter it calls acquires a reader lock
                // again, nested inside this one.
                bool readerLockAcquired = false;
                if(synchronized)
                {
                    readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                    if(!readerLockAcquired)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // Delegates to the typed getter, which returns the newest record's array, the
                    // undefined value, or throws.
                    return ((IParameterVectorInt32)this).Value;
                }
                finally
                {
                    if(synchronized && !readerLockAcquired)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }

            set
            {
                if(disposed)
                {
                    ObjectDisposed("Value");
                }

                // A reader lock already held by this thread is upgraded, and the cookie later
                // downgrades it so the caller gets its reader lock back. Asking for the writer
                // lock outright while holding a reader lock would wait on this thread's own reader
                // lock.
                bool gainedReaderLock = false;
                LockCookie lockCookie = new LockCookie();

                if(synchronized)
                {
                    gainedReaderLock = readerWriterLock.IsReaderLockHeld;
                    if(gainedReaderLock)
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
                    // Null is rejected before the cast. A value that is not an int array fails the
                    // cast below with InvalidCastException instead.
                    if(value == null)
                    {
                        throw new ArgumentNullException("Value", "ParameterTimeHistoryVectorInt32.Value cannot be 'null'");
                    }

                    // SetValue does the access check, validation and events. It acquires the
                    // writer lock again, which nests under the writer lock held here.
                    this.SetValue((int[])value);
                }
                finally
                {
                    if(synchronized)
                    {
                        if(gainedReaderLock)
                        {
                            // Restores the reader lock the caller held before the upgrade, using
                            // the cookie saved when upgrading.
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
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><para><paramref name="index"/> is less than 0.</para>
        /// <para>-or-</para>
        /// <para><paramref name="index"/> is greater than or equal to the number of elements in the <see cref="Value"/> array.</para>
        /// </exception>
        public override object this[int index]
        {
            get
            {
                // Both accessors route to the explicit int-typed indexer, which does the disposal
                // check and locking.
                return ((IParameterVectorInt32)this)[index];
            }
            // The setter unboxes with (int), so a boxed value of any other numeric type throws
            // InvalidCastException before the typed setter runs.
            set
            {
                ((IParameterVectorInt32)this)[index] = (int)value;
            }
        }
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override string Text()
        {
            if(disposed)
            {
                ObjectDisposed("Text");
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                int[] value = null;

                // When the parameter itself is undefined, the newest record is not consulted and
                // only the undefined value can supply text.
                if(!undefined)
                {
                    // IF THE LAST ENTRY IS DEFINED THEN USE IT
                    int entry = LastEntry();
                    // An empty history throws here only when the parameter is defined. An
                    // undefined parameter skips this check and can still produce text from the
                    // undefined value.
                    if(entry < 0)
                    {
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                    }
                    ITimeHistoryRecordVectorInt32 record = this.values[entry];
                    if(!record.Undefined)
                    {
                        value = record.Value;
                    }
                }

                // Falls back to the undefined value either because the parameter is undefined or
                // because the newest record is.
                if(value == null && undefinedValue != null)
                {
                    value = (int[])this.undefinedValue;
                }

                if(value != null)
                {
                    // Joins the value domain's text for every element with ';'. For example,
                    // elements 4 and 9 give the domain text for 4, a ';', then the domain text for
                    // 9. A single element gives no delimiter at all.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    string delimiter = ";";
                    int numberValues = value.Length;
                    for(int i = 0; i < numberValues; i++)
                    {
                        if(i != 0)
                        {
                            sb.Append(delimiter);
                        }
                        sb.Append(valueDomain.Text(value[i]));
                    }
                    return sb.ToString();
                }
                // With neither a record value nor an undefined value, the result is an empty
                // string rather than an exception.
                return "";
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override string Text(int index)
        {
            if(disposed)
            {
                ObjectDisposed("Text");
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                int[] value = null;

                // Chooses the array exactly as Text() does: the newest defined record first, then
                // the undefined value.
                if(!undefined)
                {
                    // IF THE LAST ENTRY IS DEFINED THEN USE IT
                    int entry = LastEntry();
                    if(entry < 0)
                    {
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                    }
                    ITimeHistoryRecordVectorInt32 record = this.values[entry];
                    if(!record.Undefined)
                    {
                        value = record.Value;
                    }
                }

                if(value == null && undefinedValue != null)
                {
                    value = (int[])this.undefinedValue;
                }

                // index is used as given, so an index outside the chosen array makes the array
                // access throw IndexOutOfRangeException.
                return valueDomain.Text(value[index]);
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override bool Validate(object value)
        {
            if(disposed)
            {
                ObjectDisposed("Validate");
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
            // An array is checked element by element through Validate(int[]). Any other value is
            // unboxed to int and checked through Validate(int).
            if(value.GetType().IsArray)
            {
                return ((IParameterVectorInt32)this).Validate((int[])value);
            }
            else
            {
                    return ((IParameterVectorInt32)this).Validate((int)value);
            }
        }
            catch(InvalidCastException)
            {
                // An argument of another type, such as a long or a string array, fails its cast
                // and is reported as invalid instead of throwing.
                return false;
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
    }
        }

        int[] IParameterVectorInt32.Value
        {
            get
            {
                if(disposed)
                {
                    ObjectDisposed("Value");
                }

                bool readerLockAcquired = false;
                if(synchronized)
                {
                    readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                    if(!readerLockAcquired)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // Unlike Text and the indexer, this getter throws on an empty history even
                    // when the parameter is undefined and an undefined value exists.
                    int entry = LastEntry();
                    if(entry < 0)
                    {
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.ValueInt16 - no entries exist in the Time History parameter - No Value exists");
                    }
                    // A defined parameter whose newest record is also defined returns that
                    // record's Value. Otherwise control falls through to the undefined value.
                    if(!undefined)
                    {
                        ITimeHistoryRecordVectorInt32 record = this.values[entry];
                        if(!record.Undefined)
                        {
                            return record.Value;
                        }
                    }

                    // The 'is int[]' test rejects null and guards the cast in one step. Without an
                    // int array, the undefined state has no value to return and this throws.
                    if(undefinedValue is int[])
                    {
                        return (int[])undefinedValue;
                    }
                    throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
                }
                finally
                {
                    if(synchronized && !readerLockAcquired)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }

            set
            {
                if(disposed)
                {
                    ObjectDisposed("Value");
                }

                bool gainedReaderLock = false;
                LockCookie lockCookie = new LockCookie();

                if(synchronized)
                {
                    gainedReaderLock = readerWriterLock.IsReaderLockHeld;
                    if(gainedReaderLock)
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
                    // SetValue does all checks and events and nests its own writer lock inside the
                    // one taken here.
                    this.SetValue(value);
                }
                finally
                {
                    if(synchronized)
                    {
                        if(gainedReaderLock)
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
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><para><paramref name="index"/> is less than 0.</para>
        /// <para>-or-</para>
        /// <para><paramref name="index"/> is greater than or equal to the number of elements in the <see cref="Value"/> array.</para>
        /// </exception>
        int IParameterVectorInt32.this[int index]
        {
            get
            {
                if(disposed)
                {
                    ObjectDisposed("this[int]");
                }

                bool readerLockAcquired = false;
                if(synchronized)
                {
                    readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                    if(!readerLockAcquired)
                    {
                        readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    }
                }
                try
                {
                    // Picks the array with the same rules as Text(): the newest defined record
                    // first, then the undefined value.
                    int[] value = null;

                    if(!undefined)
                    {
                        // IF THE LAST ENTRY IS DEFINED THEN USE IT
                        int entry = LastEntry();
                        if(entry < 0)
                        {
                            throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.TExt - no entries exist in the Time History parameter - Text cannot be returned");
                        }
                        ITimeHistoryRecordVectorInt32 record = this.values[entry];
                        if(!record.Undefined)
                        {
                            value = record.Value;
                        }
                    }

                    if(value == null && undefinedValue != null)
                    {
                        value = (int[])this.undefinedValue;
                    }

                    // Reads from whichever array was chosen. An index outside that array makes the
                    // array access throw.
                    return value[index];
                }
                finally
                {
                    if(synchronized && !readerLockAcquired)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }

            set
            {
                if(disposed)
                {
                    ObjectDisposed("this[int]");
                }

                bool gainedReaderLock = false;
                LockCookie lockCookie = new LockCookie();

                if(synchronized)
                {
                    gainedReaderLock = readerWriterLock.IsReaderLockHeld;
                    if(gainedReaderLock)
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
                    // Write access is checked under the writer lock, before any validation or
                    // change.
                    if((access & ParameterAccess.Write) == 0)
                    {
                        throw new InvalidOperationException("ParameterVectorInt16[int] - property cannot be changed");
                    }
                    // Validate(value) binds to the Validate(int) overload, so only the new element
                    // is checked against the domain and constraints, not the rest of the array.
                    if(validating && !Validate(value))
                    {
                        throw new ArgumentOutOfRangeException(
                            String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
                    }

                    // Only the newest entry can be edited through this indexer, and an empty
                    // history throws.
                    int entry = LastEntry();
                    if(entry < 0)
                    {
                        throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
                    }
                    ITimeHistoryRecordVectorInt32 record = this.values[entry];
                    // A defined record that already holds this element value makes the call a
                    // no-op unless alwaysUpdate is set. Because this return leaves from inside the
                    // try, OnAfterChange below is skipped as well.
                    if(!alwaysUpdate && !record.Undefined && record.Value[index] == value)
                    {
                        return;
                    }
                    if(validating)
                    {
                        // OnBeforeChange is consulted only while validating. A true result
                        // abandons the change without touching the record, and no after-change
                        // event is raised.
                        if(OnBeforeChange(ParameterChange.Value, value))
                        {
                            return;
                        }
                    }

                    // The element is changed inside the record's existing array. ignoreEvents
                    // brackets the record updates and is cleared again in finally, so an exception
                    // cannot leave it set.
                    this.ignoreEvents = true;
                    record.Value[index] = value;
                    record.Undefined = false;
                    this.ignoreEvents = false;
                    // defaulted is reset and ClearUndefined runs only after the record is written,
                    // so an exception during the write leaves both untouched.
                    defaulted = false;
                    ClearUndefined();
                }
                finally
                {
                    ignoreEvents = false;
                    if(synchronized)
                    {
                        if(gainedReaderLock)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                        }
                        else
                        {
                            readerWriterLock.ReleaseWriterLock();
                        }
                    }
                }

                // The after-change event is raised once the writer lock has been released. The
                // early returns above leave the method before reaching it.
                OnAfterChange(ParameterChange.Value, value);
            }
        }

        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public virtual bool Validate(int value)
        {
            if(disposed)
            {
                ObjectDisposed("Validate");
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // A null domain or a null constraint set places no limit. Constraints are checked
                // in Immediate mode with this parameter passed as context.
                if(!(valueDomain == null || valueDomain.Validate(value)))
                {
                    return false;
                }

                if(!(constraints == null || constraints.Validate(ParameterConstraintMode.Immediate, this, value)))
                {
                    return false;
                }
                return true;
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public virtual bool Validate(int[] value)
        {
            if(disposed)
            {
                ObjectDisposed("Validate");
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // Every element must pass the domain before any constraint is tried. An empty
                // array passes both loops and is valid.
                if(valueDomain != null)
                {
                    for(int i = 0; i < value.Length; i++)
                    {
                        if(!valueDomain.Validate(value[i]))
                        {
                            return false;
                        }
                    }
                }
                if(constraints != null)
                {
                    for(int i = 0; i < value.Length; i++)
                    {
                        // Constraints see each element on its own, with no view of the whole
                        // array.
                        if(!constraints.Validate(ParameterConstraintMode.Immediate, this, value[i]))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        // IMPLEMENTATION OF IParameterTimeHistory INTERFACE

        public override ITimeHistoryRecord Values(int index)
        {
            // Forwards to the typed lookup. For an index, that lookup returns the record object
            // stored in the mapped slot.
            return ((IParameterTimeHistoryVectorInt32)this).Values(index);
        }

        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override ITimeHistoryRecord Values(DateTime utcDateTime)
        {
            return ((IParameterTimeHistoryVectorInt32)this).Values(utcDateTime);
        }

        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override ITimeHistoryRecord Values(DateTimeZone time)
        {
            return ((IParameterTimeHistoryVectorInt32)this).Values(time);
        }

        /// <summary>
        /// This overload covers callers that pass the value as object. It rejects null before the
        /// cast, and a non-array value fails the cast.
        /// </summary>
        public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject)
        {
            if(value == null)
            {
                throw new ArgumentNullException("Value", "ParameterTimeHistoryVectorInt32.Add - 'value' cannot be 'null'");
            }

            // beginUpdateRaised is passed by reference through AddEntry to AddBefore. If it comes
            // back set, an EndUpdate event with index -1 and count 0 closes the update, after
            // AddEntry has released the lock and raised its own events.
            bool beginUpdateRaised = false;
            AddEntry(time, (int[])value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
            if(beginUpdateRaised)
            {
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
            }
        }

        public override void Add(DateTimeZone time, int[] value, bool dataBreak, object userObject)
        {
            bool beginUpdateRaised = false;
            // Same flow as the object overload but without the cast. A null array reaches
            // AddEntry, where the defined-value validation receives it.
            this.AddEntry(time, value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
            if(beginUpdateRaised)
            {
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
            }
        }

        public override void Add(DateTimeZone time, bool dataBreak, object userObject)
        {
            bool beginUpdateRaised = false;
            // Adds an undefined entry that carries an empty array. Passing undefined=true makes
            // AddEntry skip validation of that placeholder.
            AddEntry(time, new int[0], dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
            if(beginUpdateRaised)
            {
                OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
            }
        }

        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="index"/> is less than 0.  
        /// -or- <paramref name="index"/> is greater than or equal to the number of entries.</exception>
        ITimeHistoryRecordVectorInt32 IParameterTimeHistoryVectorInt32.Values(int index)
        {
            // The range check runs before the lock is taken. For example, with 3 entries, index 3
            // or -1 throws ArgumentOutOfRangeException.
            if(index < 0 || index >= numberEntries)
            {
                throw new ArgumentOutOfRangeException(
                    String.Format("ParameterTimeHistoryVectorInt32.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // GetEntry turns the logical index into the physical slot that holds the record.
                int entry = GetEntry(index);
                if(entry < 0)
                {
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.Values - no entries exist in the Time History parameter - Value cannot be changed");
                }

                return values[entry];
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="utcDateTime"/> 2 cannot be less than the time
        /// of the first entry in the Time History.  <paramref name="utcDateTime"/> cannot be greater than the time of the
        /// last entry in the Time History.</exception>
        ITimeHistoryRecordVectorInt32 IParameterTimeHistoryVectorInt32.Values(DateTime utcDateTime)
        {
            // The base FindEntry locates the record by time, and its result is cast to the typed
            // record interface.
            return (ITimeHistoryRecordVectorInt32)FindEntry(utcDateTime);
        }
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="time"/> is <see langword="null"/>.</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="time"/> cannot be less than the time
        /// of the first entry in the Time History.  <paramref name="time"/> cannot be greater than the time of the
        /// last entry in the Time History.</exception>
        ITimeHistoryRecordVectorInt32 IParameterTimeHistoryVectorInt32.Values(DateTimeZone time)
        {
            // Rejects null, then searches by the DateTime held inside the DateTimeZone.
            if(time == null)
            {
                throw new ArgumentNullException("time", "ParameterTimeHistoryVectorInt32.Values - the 'time' argument cannot be 'null'");
            }
            return (ITimeHistoryRecordVectorInt32)FindEntry(time.DateTime);
        }

        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        public override byte[] ToBinary()
        {
            if(disposed)
            {
               ObjectDisposed("ToBinary");
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // Always throws NotSupportedException. The finally block still releases the reader
                // lock taken above.
                throw new NotSupportedException("ParameterTimeHistoryVectorInt32.ToBinary - not yet supported");
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        // INTERNAL METHODS
        protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
        {
            // Rejects null before the cast, and a value that is not an int array fails the cast.
            // The typed overload does the work.
            if(value == null)
            {
                throw new ArgumentNullException("Value", "ParameterTimeHistoryVectorInt32.AddEntry - 'value' cannot be 'null'");
            }
            this.AddEntry(time, (int[])value, dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
        }
        protected internal void AddEntry(DateTimeZone time, int[] value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
        {
            // The time is checked before any lock is taken, so a null time never touches the lock.
            if(time == null)
            {
                throw new ArgumentNullException("time", "ParameterTimeHistoryVectorInt32.Add - the 'time' argument cannot be 'null'");
            }

            // Same upgrade-or-acquire writer locking as in the Value setter. The cookie restores a
            // reader lock the caller held.
            bool gainedReaderLock = false;
            LockCookie lockCookie = new LockCookie();

            if(synchronized)
            {
                gainedReaderLock = readerWriterLock.IsReaderLockHeld;
                if(gainedReaderLock)
                {
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }
            }

            // Declared outside the try so that the event code after the finally can tell whether
            // AddBefore handed back a record to announce as removed from the front.
            int beginEntry = -1;
            ITimeHistoryRecord beginRecord = null;

            try
            {
                // Write access is required before anything is checked or changed.
                if((access & ParameterAccess.Write) == 0)
                {
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.Add - parameter cannot be changed");
                }
                // Undefined entries skip validation, so the empty placeholder array from Add(time,
                // dataBreak, userObject) is never checked. Defined arrays must pass
                // Validate(int[]).
                if(validating && !undefined && !Validate(value))
                {
                    throw new ArgumentOutOfRangeException(
                        String.Format("ParameterTimeHistoryVectorInt32.Add - New value: {0} for parameter: {1} is not valid", value, Name));
                }

                // Times must strictly increase. With the last entry at 10:00, adding another at
                // 10:00 throws, as does any earlier time. A null endTime skips the check.
                if(endTime != null && endTime.DateTime >= time.DateTime)
                {
                    throw new ArgumentOutOfRangeException(
                        "ParameterTimeHistoryVectorInt32.Add - Time for new value is not greater than the time for the last entry of the Time History");
                }

                int previousEntry;
                int currentEntry;
                // AddBefore chooses the slot for the new entry (currentEntry) and the previous
                // newest slot (previousEntry). Through beginEntry and beginRecord it reports any
                // record to announce as removed from the front.
                this.AddBefore(value, out beginEntry, out previousEntry, out currentEntry, out beginRecord, addEvent, ref beginUpdateRaised);

                // The record object already in the chosen slot is reused and overwritten field by
                // field rather than replaced.
                TimeHistoryRecordVectorInt32 record = this.values[currentEntry];

                // ignoreEvents brackets the record field updates. The finally block clears it
                // again if any setter throws.
                ignoreEvents = true;
                record.Time = time;
                record.SetValue(value);
                record.Undefined = undefined;
                record.DataBreak = dataBreak;
                record.UserObject = userObject;
                ignoreEvents = false;

                // AddAfter runs only after every record field has been set, and it receives the
                // new time, the data break and the previous slot.
                this.AddAfter(time, dataBreak, previousEntry);
            }
            finally
            {
                ignoreEvents = false;
                if(synchronized)
                {
                    if(gainedReaderLock)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }

            // Events are raised after the lock is released. The Remove of beginRecord comes first,
            // reported at index 0 with count 1.
            if(beginEntry >= 0)
            {
                OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] {beginRecord});
            }
            // Next comes the Add event at the new last index, then the value change. For example,
            // with 5 entries after the add, the Add event reports index 4 and count 1.
            OnAfterChange(addEvent, numberEntries - 1, 1);
            OnAfterChange(ParameterChange.Value, value);
        }

        /// <summary>
        /// Rebuilds the slot array in logical order: entry i moves from physical slot GetEntry(i)
        /// to slot i, so the result is no longer wrapped. For capacity 4 grown by 2, the 4 entries
        /// land in slots 0 to 3, and slots 4 and 5 get fresh records numbered 4 and 5.
        /// </summary>
        protected override void ExpandCircularBuffer(int extraSize)
        {
            int newCapacity = this.capacity + extraSize;
            TimeHistoryRecordVectorInt32[] newValues = new TimeHistoryRecordVectorInt32[newCapacity];

            for(int i = 0; i < numberEntries; i++)
            {
                int entry = GetEntry(i);
                newValues[i] = this.values[entry];
            }

            for(int i = numberEntries; i < newCapacity; i++)
            {
                newValues[i] = new TimeHistoryRecordVectorInt32(this, i);
            }

            // values is replaced before capacity is raised, and both are assigned only after the
            // new array has been filled.
            this.values = newValues;
            this.capacity = newCapacity;
        }

        protected internal override TimeHistoryRecord InternalValues(int index)
        {
            // Reads the physical slot directly, with no GetEntry mapping and no locking. Only the
            // array's own bounds check applies.
            return values[index];
        }

        protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
        {
            // The slot array is typed, so only the concrete record type can be stored. Any other
            // record type throws ArgumentException.
            if(value == null)
            {
                throw new ArgumentNullException("value", "ParameterTimeHistoryVectorInt32.InternalValuesSet - 'value' must not be 'null'");
            }
            TimeHistoryRecordVectorInt32 tvalue = value as TimeHistoryRecordVectorInt32;
            if(tvalue == null)
            {
                throw new ArgumentException(String.Format("ParameterTimeHistoryVectorInt32.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordVectorInt32'; type is: {0}", value.GetType().ToString()), "value");
            }
            // index is a physical slot, not a logical entry number.
            this.values[index] = tvalue;
        }

        // PUBLIC METHODS

        /// <param name="value">The new value of the parameter.</param>
        /// <exception cref="T:System.ObjectDisposedException">
        /// Object's Dispose method has already been called.
        /// </exception>
        /// <exception cref="T:System.InvalidOperationException">The parameter is read-only.</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">The new value is invalid.  Ensure validation is enabled.</exception>
        public virtual void SetValue(int[] value)
        {
            if(disposed)
            {
                ObjectDisposed("SetValue");
            }

            // Same upgrade-or-acquire writer locking as AddEntry. The cookie restores a reader
            // lock the caller held.
            bool gainedReaderLock = false;
            LockCookie lockCookie = new LockCookie();

            if(synchronized)
            {
                gainedReaderLock = readerWriterLock.IsReaderLockHeld;
                if(gainedReaderLock)
                {
                    lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                }
            }


            // Declared outside the try so that the entry event after the finally can report which
            // record changed.
            int index = -1;
            try
            {
                if((access & ParameterAccess.Write) == 0)
                {
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.SetValue - property cannot be changed");
                }
                // The whole array is checked through Validate(int[]), so every element must pass
                // the domain and constraints.
                if(validating && !Validate(value))
                {
                    throw new ArgumentOutOfRangeException(
                        String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
                }

                // Only the newest entry is replaced. An empty history cannot take a value and
                // throws.
                int entry = LastEntry();
                if(entry < 0)
                {
                    throw new InvalidOperationException("ParameterTimeHistoryVectorInt32.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
                }
                ITimeHistoryRecordVectorInt32 record = this.values[entry];
                if(!alwaysUpdate && !record.Undefined && record.Value == value)
                {
                    return;
                }

                // The record's own Index is what the EntryValue events report.
                index = record.Index;

                // Two before-change hooks run in order, entry-level first and parameter-level
                // second. Either one returning true abandons the change. Because these returns
                // leave from inside the try, no after-change events fire.
                if(validating)
                {
                    if(OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, index, 1))
                    {
                        return;
                    }
                    if(OnBeforeChange(ParameterChange.Value, value))
                    {
                        return;
                    }
                }

                // ignoreEvents brackets the record update and is reset in finally too, so an
                // exception in the record's setters cannot leave it set.
                this.ignoreEvents = true;
                record.SetValue(value);
                record.Undefined = false;
                this.ignoreEvents = false;
                // defaulted is reset and ClearUndefined runs only after the record holds the new
                // value.
                defaulted = false;
                ClearUndefined();
            }
            finally
            {
                ignoreEvents = false;
                if(synchronized)
                {
                    if(gainedReaderLock)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }

            // After the lock is released, the entry change is announced with the record's Index
            // and count 1, followed by the parameter value change.
            OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
            OnAfterChange(ParameterChange.Value, value);
        }


        // CONSTRUCTORS

        public ParameterTimeHistoryVectorInt32()
        {
        }

        /// <summary>Initializes a new instance of the ParameterTimeHistoryVectorInt32 class.</summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="valueDomain">The value domain for the parameter.</param>
        /// <param name="capacity">The capacity of the Time History parameter - the maximum number of entries in the Time History.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="capacity"/> is less than 1.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        public ParameterTimeHistoryVectorInt32(string name, IValueDomain valueDomain, int capacity)
            : this(name, valueDomain, capacity, new int[0])
        {
        }

        /// <summary>Initializes a new instance of the ParameterTimeHistoryVectorInt32 class.</summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="valueDomain">The value domain for the parameter.</param>
        /// <param name="capacity">The capacity of the Time History parameter - the maximum number of entries in the Time History.</param>
        /// <param name="defaultValue">The default value of the parameter.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="capacity"/> is less than 1.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
        public ParameterTimeHistoryVectorInt32(string name, IValueDomain valueDomain, int capacity, int[] defaultValue)
            : base(name, valueDomain, capacity)
        {
            // Assigns through the DefaultValue property, while the deserializing constructor below
            // writes the defaultValue field directly.
            this.DefaultValue = defaultValue;

            // Every slot gets a record up front, bound to this parameter with its slot number, so
            // later adds only overwrite existing records.
            this.values = new TimeHistoryRecordVectorInt32[this.capacity];
            for(int i = 0; i < this.capacity; i++)
            {
                values[i] = new TimeHistoryRecordVectorInt32(this, i);
            }
        }

        /// <exception cref="T:System.ArgumentNullException"><paramref name="par"/> is <see langword="null"/>.</exception>
        public ParameterTimeHistoryVectorInt32(ParameterTimeHistoryVectorInt32 par)
            : base(par)
        {
            // capacity and numberEntries come from the base copy. Live entries are cloned in
            // logical order into slots 0 onward, so the copy starts unwrapped even if the source
            // had wrapped.
            this.values = new TimeHistoryRecordVectorInt32[this.capacity];

            IParameterTimeHistoryVectorInt32 parameter = par;
            for(int i = 0; i < numberEntries; i++)
            {
                ITimeHistoryRecordVectorInt32 record = parameter.Values(i);
                values[i] = (TimeHistoryRecordVectorInt32)((ICloneable)record).Clone();
                // Each clone is pointed at the copy and renumbered to its new slot, so it no
                // longer refers back to the source parameter.
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }

            // Slots beyond the live entries get fresh records, as in the main constructor.
            for(int i = numberEntries; i < this.capacity; i++)
            {
                values[i] = new TimeHistoryRecordVectorInt32(this, i);
            }
        }

        /// <exception cref="T:System.ArgumentNullException"><paramref name="info"/> is <see langword="null"/>.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is <see langword="null"/> or <see cref="P:System.Runtime.Serialization.SerializationInfo.ClassName"/> is zero (0).</exception>
        public ParameterTimeHistoryVectorInt32(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // capacity and numberEntries come from the base deserialization, which must run before
            // this array is sized.
            this.values = new TimeHistoryRecordVectorInt32[capacity];

            // The default value is read into the field, bypassing the DefaultValue property.
            this.defaultValue = (int[])info.GetValue("DefaultValue", ParameterUtil.typeVectorInt32);

            for(int i = 0; i < numberEntries; i++)
            {
                // Entries are read from Value0 onward into slots 0 onward, matching the logical
                // order in which GetObjectData wrote them, and then re-parented and renumbered.
                values[i] = (TimeHistoryRecordVectorInt32)info.GetValue("Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordVectorInt32);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }

            for(int i = numberEntries; i < this.capacity; i++)
            {
                values[i] = new TimeHistoryRecordVectorInt32(this, i);
            }
        }

        /// <exception cref="T:System.ArgumentNullException"><paramref name="xmlReader"/> is <see langword="null"/>.</exception>
        /// <exception cref="T:System.InvalidOperationException">The XML Element being read is not (value) element for a 
        /// ParameterTimeHistoryVectorInt32 object or the <see cref="P:PRIROLOR.Platform.Utility.BKXmlTextReader.Version"/> is missing
        /// or invalid.</exception>
        public ParameterTimeHistoryVectorInt32(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // Same layout as runtime deserialization: the base reader supplies capacity and
            // numberEntries, then the Value elements are read in order.
            this.values = new TimeHistoryRecordVectorInt32[capacity];

            for(int i = 0; i < numberEntries; i++)
            {
                values[i] = (TimeHistoryRecordVectorInt32)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader,
                    "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordVectorInt32);
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }

            for(int i = numberEntries; i < this.capacity; i++)
            {
                values[i] = new TimeHistoryRecordVectorInt32(this, i);
            }
        }

        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // Binary loading always throws NotSupportedException, in line with ToBinary.
            throw new NotSupportedException(
                System.String.Format(CultureInfo.InvariantCulture,
                "{0} - method not supported", "ParameterTimeHistoryVectorInt32.FromBinaryOverride"));
        }

        protected override bool Validate()
        {
            // An undefined parameter counts as valid without any entries being checked, and no
            // lock is taken for it.
            if(undefined)
            {
                return true;
            }

            bool readerLockAcquired = false;
            if(synchronized)
            {
                readerLockAcquired = readerWriterLock.IsWriterLockHeld;
                if(!readerLockAcquired)
                {
                    readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                }
            }
            try
            {
                // Values(i) through the interface takes the reader lock again, nested inside the
                // one held here.
                IParameterTimeHistoryVectorInt32 parameter = this;
                for(int i = 0; i < numberEntries; i++)
                {
                    ITimeHistoryRecordVectorInt32 record = parameter.Values(i);
                    // Undefined entries are skipped. Every defined entry's array must pass
                    // Validate(int[]), and the first failure returns false.
                    if(!record.Undefined && !Validate(record.Value))
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                if(synchronized && !readerLockAcquired)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }
    }
}
