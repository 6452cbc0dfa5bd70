/*
 * Holds an ordered, growable list of IParameter elements as a single Parameter whose value is that
 * list, and a slot may be null. Elements enter through Assign, which grows the array, and leave
 * through Clear, which only nulls a slot; Compact trims trailing nulls, and the interface indexer
 * setter combines Clear and Assign. A synchronized instance reads under the reader lock of
 * readerWriterLock and writes under its writer lock, and Assign, Clear and Compact drop the cached
 * copy in valCopy that Value hands out. Once the array has change handlers of its own, it
 * subscribes to each element's BeforeChange and AfterChange and re-raises them as array-level
 * Change events carrying the element's index.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Globalization;
using System.Xml;

namespace PRIROLOR.Platform.Utility
{
    #region class ParameterArray

    /// <summary>
    /// a Parameter Array extends the concept Parameter the a dynamically sized array of Parameters
    /// </summary>
    [GuidAttribute("9CB1BFA5-9446-45f3-9413-5BF7F43511E8")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable]
    internal class ParameterArray : Parameter, IParameterArray
    {
        #region public methods

        /// <summary>
        /// Goes through the copy constructor, so each non-null element is cloned too rather than
        /// shared with the new array.
        /// </summary>
        public override object Clone()
        {
            return new ParameterArray(this);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Read-lock pattern used throughout this class: if the current thread already holds
            // the writer lock, for instance during a write that calls back into a reader, no
            // reader lock is taken and the flag records that, so the finally block releases only a
            // lock this call acquired. An unsynchronized instance skips locking entirely, and -1
            // waits with no timeout.
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                base.GetObjectData(info, context);
                int len = val.Length;
                // The count is written before the elements so that the deserializing constructor
                // can read Length first and then fetch Parameter0 up to Parameter(Length-1); empty
                // slots are stored as null values.
                info.AddValue("Length", len);
                for (int i = 0; i < len; i++)
                {
                    info.AddValue("Parameter" + i.ToString(), val[i]);
                }
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                base.BKXmlSerialize(xmlTextWriter);
                int len = val.Length;
                // Same layout as the binary form: a Length element, then one typed element per
                // slot in index order, which the XML reader constructor reads back in that
                // sequence.
                BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Length", len);
                for (int i = 0; i < len; i++)
                {
                    BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Parameter" + i.ToString(), val[i]);
                }
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override bool Equals(object obj)
        {
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                // The base comparison runs first, and obj is treated as a ParameterArray only when
                // the base accepts it.
                if (!base.Equals(obj))
                {
                    return false;
                }
                ParameterArray other = (ParameterArray)obj;
                // Length counts trailing null slots too, so [a] and [a, null] compare unequal
                // until Compact trims the second one.
                if (val.Length != other.val.Length)
                {
                    return false;
                }
                for (int i = 0; i < val.Length; i++)
                {
                    // Object.Equals treats two empty slots as equal and otherwise defers to the
                    // element's own Equals.
                    if (!Object.Equals(val[i], other.val[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override int GetHashCode()
        {
            // Only base state feeds the hash, so arrays that differ only in their elements share a
            // hash value, which the hash contract allows.
            return base.GetHashCode();
        }

        public override int Rank
        {
            get
            {
                // Always one-dimensional.
                return 1;
            }
        }

        public override object Value
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("Value");
                }
                // returning the array itself is not save as anyone could possible change its elements; this is not supported by the API
                // instead we keep around a copy and use this for these return values 
                bool synchronized = false;
                if (this.synchronized)
                {
                    synchronized = readerWriterLock.IsWriterLockHeld;
                    if (!synchronized)
                    {
                        readerWriterLock.AcquireReaderLock(-1);
                    }
                }
                try
                {
                    // The cache is a shallow Array.Clone, so overwriting a slot of the returned
                    // array leaves val alone, but its elements are the same IParameter objects.
                    // The copy is built on the first read after Assign, Clear or Compact sets
                    // valCopy to null, and it is reused until then, so repeated reads return the
                    // same array instance.
                    IParameter[] copy = valCopy;
                    if (copy == null)
                    {
                        copy = (IParameter[])val.Clone();
                        valCopy = copy;
                    }
                    return copy;
                }
                finally
                {
                    if (this.synchronized && !synchronized)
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
                // Contents change only through the indexers, Assign, Clear and Compact; replacing
                // the whole value always throws.
                throw new InvalidOperationException("ParameterArray.Value - cannot change the 'Value' of an Parameter Array");
            }
        }

        public override object this[int index]
        {
            get
            {
                // Reads go through the interface indexer, so a negative index throws and an index
                // past the end yields null.
                return ((IParameterArray)this)[index];
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("this[int]");
                }
                // A null value is let through and ends up as a Clear of the slot; any other value
                // that is not an IParameter is rejected before a lock is taken.
                IParameter parameter = value as IParameter;
                if (value != null && parameter == null)
                {
                    throw new ArgumentException(String.Format("ParameterArray[int] - the value must be an 'IParameter'; type of value is: {0}", value.GetType().ToString()));
                }
                ((IParameterArray)this)[index] = (IParameter)value;
            }
        }

        public override string Text()
        {
            if (disposed)
            {
                ObjectDisposed("Text");
            }
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                if (val == null)
                {
                    return "";
                }
                // Elements are joined with ';' and an empty slot prints as (null): elements whose
                // texts are 1 and x, with an empty slot between them, give 1;(null);x, and an
                // empty array gives an empty string.
                StringBuilder sb = new StringBuilder();
                String separator = ";";
                int len = val.Length;
                for (int i = 0; i < len; i++)
                {
                    if (i != 0)
                    {
                        sb.Append(separator);
                    }
                    IParameter par = val[i];
                    if (par != null)
                    {
                        sb.Append(par.Text());
                    }
                    else
                    {
                        sb.Append("(null)");
                    }
                }
                return sb.ToString();
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override string Text(int index)
        {
            if (disposed)
            {
                ObjectDisposed("Text");
            }
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                // Indexes val directly, so an index outside 0..Length-1 raises
                // IndexOutOfRangeException, unlike the interface indexer, which returns null past
                // the end.
                IParameter par = val[index];
                if (par != null)
                {
                    return par.Text();
                }
                else
                {
                    return "(null)";
                }
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override bool Validate(object value)
        {
            if (disposed)
            {
                ObjectDisposed("Validate");
            }
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                // the value must be a Parameter (of the same type)
                IParameter parameter = (value as IParameter);
                // null passes this check; any other value must be an IParameter.
                if (value != null && parameter == null)
                {
                    return false;
                }

                // The candidate element must first accept its own current Value under its own
                // rules; only after that are the array's constraints asked, in Immediate mode.
                if (parameter != null && !parameter.Validate(parameter.Value))
                {
                    return false;
                }

                // optional the Constraints
                if (constraints != null &&
                    !constraints.Validate(ParameterConstraintMode.Immediate, this, value))
                {
                    return false;
                }
                // all is OK
                return true;
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        public override event ParameterEventHandler AfterChange
        {
            add
            {
                // The base keeps the handler count, and a count of exactly one means this handler
                // is the first. Only then are the forwarders hooked onto each current element, so
                // adding more handlers never hooks an element twice. Elements assigned later are
                // hooked by Assign itself.
                base.AfterChange += value;
                if (NumberAfterChangeEventHandlers == 1)
                {
                    int len = val.Length;
                    for (int i = 0; i < len; i++)
                    {
                        if (val[i] != null)
                        {
                            val[i].AfterChange += Parameter_AfterChange;
                        }
                    }
                }
            }
            remove
            {
                base.AfterChange -= value;
                // When the last handler goes, the forwarders are unhooked from every current
                // element, so element changes are no longer re-raised through the array.
                if (NumberAfterChangeEventHandlers == 0)
                {
                    int len = val.Length;
                    for (int i = 0; i < len; i++)
                    {
                        if (val[i] != null)
                        {
                            val[i].AfterChange -= Parameter_AfterChange;
                        }
                    }
                }
            }
        }

        public override event ParameterBeforeChangeEventHandler BeforeChange
        {
            add
            {
                // Same first-handler and last-handler scheme as AfterChange, applied to the event
                // that can veto a change.
                base.BeforeChange += value;
                if (NumberBeforeChangeEventHandlers == 1)
                {
                    int len = val.Length;
                    for (int i = 0; i < len; i++)
                    {
                        if (val[i] != null)
                        {
                            val[i].BeforeChange += Parameter_BeforeChange;
                        }
                    }
                }

            }
            remove
            {
                base.BeforeChange -= value;
                if (NumberBeforeChangeEventHandlers == 0)
                {
                    int len = val.Length;
                    for (int i = 0; i < len; i++)
                    {
                        if (val[i] != null)
                        {
                            val[i].BeforeChange -= Parameter_BeforeChange;
                        }
                    }
                }
            }
        }

        #endregion

        #region IParameterArray Members

        IParameter IParameterArray.this[int index]
        {
            get
            {
                if (disposed)
                {
                    ObjectDisposed("this[int]");
                }
                bool synchronized = false;
                if (this.synchronized)
                {
                    synchronized = readerWriterLock.IsWriterLockHeld;
                    if (!synchronized)
                    {
                        readerWriterLock.AcquireReaderLock(-1);
                    }
                }
                try
                {

                    // A negative index is an error, but reading past the end is not: it yields
                    // null, the same as an empty slot, because the array grows only through
                    // Assign.
                    if (index < 0)
                    {
                        throw new ArgumentOutOfRangeException("ParameterArray[int] - index must not be negative");
                    }
                    if (index >= val.Length)
                    {
                        return null;
                    }
                    else
                    {
                        return val[index];
                    }
                }
                finally
                {
                    if (this.synchronized && !synchronized)
                    {
                        readerWriterLock.ReleaseReaderLock();
                    }
                }
            }
            set
            {
                if (disposed)
                {
                    ObjectDisposed("this[int]");
                }
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("ParameterArray[int] - index must not be negative");
                }
                // Write-lock pattern used by every mutator: a thread that already holds the reader
                // lock upgrades, and later downgrades with the cookie to get its reader lock back;
                // any other thread takes the writer lock and releases it. Requesting the writer
                // lock outright while holding the reader lock would leave the thread waiting on
                // its own lock.
                bool reader = false;
                LockCookie cookie = new LockCookie();
                if (this.synchronized)
                {
                    reader = readerWriterLock.IsReaderLockHeld;
                    if (reader)
                    {
                        cookie = readerWriterLock.UpgradeToWriterLock(-1);
                    }
                    else
                    {
                        readerWriterLock.AcquireWriterLock(-1);
                    }
                }
                try
                {

                    // A replacement is a Clear followed by an Assign, and each raises its own
                    // vetoable BeforeChange and AfterChange, so one set can produce two pairs of
                    // array events. An index past the end is simply grown by Assign, and setting
                    // null only clears. If the Clear is vetoed, the slot stays occupied and the
                    // following Assign throws InvalidOperationException.
                    if (index < val.Length)
                    {
                        ((IParameterArray)this).Clear(index);
                    }
                    if (value != null)
                    {
                        ((IParameterArray)this).Assign(value, index);
                    }

                }
                finally
                {
                    if (this.synchronized)
                    {
                        if (reader)
                        {
                            readerWriterLock.DowngradeFromWriterLock(ref cookie);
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
        /// returns the Value of the <see cref="IParameter"/> at the specified index
        /// </summary>
        /// <param name="index">the (zero based) index</param>
        /// <returns>the Value of the <see cref="IParameter"/> at the specified index</returns>
        object IParameterArray.Values(int index)
        {
            if (disposed)
            {
                ObjectDisposed("Values(int)");
            }
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {

                // Like Text(int), this indexes val directly, so an out-of-range index throws. An
                // empty slot gives null, which looks the same as an element whose Value is null.
                IParameter par = val[index];
                if (par != null)
                {
                    return par.Value;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        void IParameterArray.Assign(IParameter parameter, int index)
        {
            if (disposed)
            {
                ObjectDisposed("Add(IParameter,int)");
            }
            if (parameter == null)
            {
                throw new ArgumentNullException("argument", "ParameterArray.Assign - the parameter added must not be 'null'");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("ParameterArray.Assign - index must not be negative");
            }
            bool reader = false;
            LockCookie cookie = new LockCookie();
            if (this.synchronized)
            {
                reader = readerWriterLock.IsReaderLockHeld;
                if (reader)
                {
                    cookie = readerWriterLock.UpgradeToWriterLock(-1);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(-1);
                }
            }
            try
            {
                int min = val.Length;
                // Only an empty slot, or an index past the end, may be assigned; an occupied slot
                // has to be cleared first.
                if (index < min && val[index] != null)
                {
                    throw new InvalidOperationException(String.Format("ParameterArray.Assign - the index: {0} is already in use", index));
                }
                // A vetoed change returns quietly: the finally block still releases the lock, and
                // no AfterChange is raised.
                if (OnBeforeChange(ParameterArrayChange.Assign, index, null, ParameterChange.None))
                {
                    return;
                }

                // Growth goes straight to index+1 slots and leaves nulls in between: assigning at
                // index 4 into a 2-slot array gives 5 slots, with slots 2 and 3 empty.
                if (index >= min)
                {
                    IParameter[] temp = new IParameter[index + 1];
                    for (int i = 0; i < min; i++)
                    {
                        temp[i] = val[i];
                    }
                    val = temp;
                }

                val[index] = parameter;
                valCopy = null;   // invalidate the copy, it will be recreated on next access

                // the Parameter itself may change after being added
                // pass on the Changed event Notification
                if (NumberBeforeChangeEventHandlers > 0)
                {
                    // Forwarders are hooked only when the array has handlers of that kind. This
                    // matches the event accessors, which hook all existing elements when the first
                    // handler arrives.
                    parameter.BeforeChange += Parameter_BeforeChange;
                }
                if (NumberAfterChangeEventHandlers > 0)
                {
                    parameter.AfterChange += Parameter_AfterChange;
                }

            }
            finally
            {
                if (this.synchronized)
                {
                    if (reader)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref cookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }
            // Raised after the lock is released, so AfterChange handlers do not run under the
            // writer lock taken by this call, although an enclosing indexer set may still hold
            // one.
            OnAfterChange(ParameterArrayChange.Assign, index, ParameterChange.None, null);
        }

        void IParameterArray.Clear(int index)
        {
            if (disposed)
            {
                ObjectDisposed("Clear(int)");
            }
            // Only existing slots can be cleared, and an index past the end throws here; the
            // indexer setter calls Clear only for indexes below the length.
            if (index < 0 || index >= val.Length)
            {
                throw new ArgumentOutOfRangeException(String.Format("ParameterArray.Clear - index (given value: {0}) must be between: 0 and {1} (both included)", index, val.Length - 1));
            }
            bool reader = false;
            LockCookie cookie = new LockCookie();
            if (this.synchronized)
            {
                reader = readerWriterLock.IsReaderLockHeld;
                if (reader)
                {
                    cookie = readerWriterLock.UpgradeToWriterLock(-1);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(-1);
                }
            }
            try
            {
                IParameter parameter = val[index];
                // Clearing an empty slot does nothing and raises no events.
                if (parameter == null)
                {
                    return;
                }
                if (OnBeforeChange(ParameterArrayChange.Clear, index, null, ParameterChange.None))
                {
                    return;
                }

                // The element is unhooked from the forwarders but not disposed, and the array
                // keeps its length, so only Compact shrinks it.
                parameter.BeforeChange -= Parameter_BeforeChange;
                parameter.AfterChange -= Parameter_AfterChange;
                val[index] = null;
                valCopy = null; // invalidate the Value array of the copy

            }
            finally
            {
                if (this.synchronized)
                {
                    if (reader)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref cookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }
            // Raised after the lock is released, as in Assign.
            OnAfterChange(ParameterArrayChange.Clear, index, ParameterChange.None, null);
        }

        /// <summary>
        /// Compacts the Parameter Array by removing unused space at the end of the Array
        /// </summary>
        void IParameterArray.Compact()
        {
            if (disposed)
            {

                ObjectDisposed("Compact");
            }
            bool reader = false;
            LockCookie cookie = new LockCookie();
            if (this.synchronized)
            {
                reader = readerWriterLock.IsReaderLockHeld;
                if (reader)
                {
                    cookie = readerWriterLock.UpgradeToWriterLock(-1);
                }
                else
                {
                    readerWriterLock.AcquireWriterLock(-1);
                }
            }
            try
            {
                int len = val.Length;
                // Scans backward for the last non-null slot. For [a, null, b, null, null] the scan
                // stops at index 2 and the array becomes [a, null, b]; an all-null array leaves
                // the index at -1 and becomes empty. Empty slots before the last element stay, and
                // no change events are raised.
                int index = len - 1;
                while (index >= 0)
                {
                    if (val[index] == null)
                    {
                        index--;
                    }
                    else
                    {
                        break;
                    }
                }

                // resize the Array if unused space at the end
                if (index < len - 1)
                {
                    IParameter[] temp = new IParameter[index + 1];
                    for (int i = 0; i <= index; i++)
                    {
                        temp[i] = val[i];
                    }
                    val = temp;
                }
                valCopy = null; // invalidate the Value array of the copy
            }
            finally
            {
                if (this.synchronized)
                {
                    if (reader)
                    {
                        readerWriterLock.DowngradeFromWriterLock(ref cookie);
                    }
                    else
                    {
                        readerWriterLock.ReleaseWriterLock();
                    }
                }
            }
        }

        /// <seealso cref="IParameter.ToBinary"/>
        public override byte[] ToBinary()
        {
            if (disposed)
            {
                ObjectDisposed("ToBinary");
            }
            bool synchronized = false;
            if (this.synchronized)
            {
                synchronized = readerWriterLock.IsWriterLockHeld;
                if (!synchronized)
                {
                    readerWriterLock.AcquireReaderLock(-1);
                }
            }
            try
            {
                // Arrays have no binary form, so this always throws; it does so inside the try, so
                // the finally still releases the read lock.
                throw new NotSupportedException("ParameterArray.ToBinary - method not supported");
            }
            finally
            {
                if (this.synchronized && !synchronized)
                {
                    readerWriterLock.ReleaseReaderLock();
                }
            }
        }

        #endregion

        #region protected methods

        public ParameterArray()
            : base()
        {
            // Starts empty; elements arrive only through Assign or the indexer.
            val = new IParameter[0];
            valCopy = null;
        }

        /// <summary>
        /// This constructor, the copying ones and the parameterless one create val. The
        /// parameterless constructor starts it as an empty array as well.
        /// </summary>
        public ParameterArray(String name, IValueDomain valueDomain)
            : base(name, valueDomain)
        {
            val = new IParameter[0];
            valCopy = null;
        }

        public ParameterArray(ParameterArray par)
            : base(par)
        {
            // Deep copy: each non-null element is cloned through ICloneable, so an element that
            // does not implement it makes the cast throw InvalidCastException. Empty slots stay
            // null, and the length matches the source, trailing empty slots included.
            int len = par.val.Length;
            val = new IParameter[len];
            for (int i = 0; i < len; i++)
            {
                if (par.val[i] != null)
                {
                    val[i] = (IParameter)((ICloneable)par.val[i]).Clone();
                }
            }
            valCopy = null;
        }

        public ParameterArray(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the layout written by GetObjectData: Length, then Parameter0 through
            // Parameter(Length-1), each as ParameterUtil.typeParameter.
            int len = info.GetInt32("Length");
            val = new IParameter[len];
            for (int i = 0; i < len; i++)
            {
                val[i] = (IParameter)info.GetValue("Parameter" + i.ToString(), ParameterUtil.typeParameter);
            }
            valCopy = null;
        }

        public ParameterArray(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // Mirrors BKXmlSerialize and reads the elements in the order they were written, after
            // the base constructor has consumed its own part of the stream.
            int len = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Length");
            val = new IParameter[len];
            for (int i = 0; i < len; i++)
            {
                val[i] = (IParameter)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Parameter" + i.ToString());
            }
            valCopy = null;
        }

        /// <summary>
        /// every Parameter must implement this to provide reclamation of managed
        /// and unmanaged resources
        /// The Parameter should also call Dispose:
        /// <code>
        ///  ~Parameter()
        ///  {
        ///      Dispose(false);
        ///  }
        /// </code>
        /// and the sub classes:
        /// <code>
        /// ~MyParameter()
        /// {
        ///     Dispose(false);
        ///     </code>
        /// <code>
        /// protected override void Dispose(bool disposing)
        /// {
        ///     if (!disposed)
        ///     {
        ///         if(disposing)
        ///         {
        ///             // clean up managed resources
        ///         }
        ///             // clean also here any unmanaged resources
        ///         base.Dispose(disposing);
        ///     }
        /// }
        /// </code>
        /// </summary>
        /// <param name="disposing">true - free managed and unmanaged resources; false - only free unmanaged resources</param>
        /// <seealso cref="Dispose()" />
        protected override void Dispose(bool disposing)
        {
            bool entered = false;
            LockCookie cookie = new LockCookie();
            // The write lock is taken only for an explicit Dispose; a call with disposing false
            // neither locks nor touches the elements.
            if (synchronized)
            {
                if (disposing)
                {
                    entered = AcquireWriteLock(ref cookie);
                }
            }
            try
            {
                // must be outside the readerWriterLock.IsReaderLockHeld
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    // Each element is unhooked before it is disposed, so nothing it raises while
                    // being disposed reaches the array's handlers; its slot is then nulled, while
                    // the array keeps its length.
                    int len = val.Length;
                    for (int i = 0; i < len; i++)
                    {
                        IParameter parameter = val[i];
                        if (parameter != null)
                        {
                            parameter.BeforeChange -= Parameter_BeforeChange;
                            parameter.AfterChange -= Parameter_AfterChange;
                            IDisposable disposable = parameter as IDisposable;
                            if (disposable != null)
                            {
                                disposable.Dispose();
                                disposable = null;
                            }
                            val[i] = null;
                        }
                    }
                }
                // The base is disposed after the elements, still inside the write lock if one was
                // taken.
                base.Dispose(disposing);
            }
            finally
            {
                if (synchronized)
                {
                    if (disposing)
                    {
                        ReleaseWriteLock(entered, ref cookie);
                    }
                }
            }
        }

        /// <seealso cref="Parameter.FromBinaryOverride"/>
        protected override void FromBinaryOverride(byte[] array, ref int offset)
        {
            // A buffer too short to hold sizeValue bytes after offset gets an argument error; any
            // other buffer still hits NotSupportedException, so an array can never be restored
            // from binary.
            if (array.Length < offset + sizeValue)
            {
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterArray.FromBinaryOverride", sizeValue, offset);
            }
            throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture,"{0} - method not supported", "ParameterArray.FromBinaryOverride"));
        }

        protected internal int GetIndex(IParameter parameter)
        {
            // Matches by reference and returns the first slot holding that exact object, or -1 if
            // none does; an element stored in two slots always reports the lower index. The search
            // is linear in the length.
            int len = val.Length;
            for (int i = 0; i < len; i++)
            {
                if (val[i] == parameter)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// called after this <see cref="ParameterArray"/> has really changed its value,
        /// attached event handler will have been called
        /// </summary>
        /// <param name="partArray">one of the constants of enum <see cref="ParameterArrayChange"/>, identify what is
        /// or has been changed</param>
        /// <param name="index">if <see cref="ParameterArrayChange.Assign"/> or
        /// <see cref="ParameterArrayChange.Clear"/> or <see cref="ParameterArrayChange.Change"/> then the
        /// element's index; otherwise -1</param>
        /// <param name="partElement">if part is <see cref="ParameterArrayChange.Change"/> then the element's
        /// <see cref="ParameterChange"/>, as communicated in 
        /// <see cref="Parameter.OnBeforeChange(ParameterChange,object)"/> or <see cref="ParameterChange.None"/></param>
        /// <param name="eventArgsElement">if part is <see cref="ParameterArrayChange.Change"/> then the element's original
        /// <see cref="ParameterEventArgs"/> or null</param>
        protected internal virtual void OnAfterChange(ParameterArrayChange partArray, int index, ParameterChange partElement, ParameterEventArgs eventArgsElement)
        {
            // Every array-level change is reported as a ParameterChange.Value of this parameter;
            // the kind of array change, the index, the element part and the element's args travel
            // in ParameterArrayEventArgs.
            OnAfterChange(new ParameterArrayEventArgs(ParameterChange.Value, partArray, index, partElement, eventArgsElement));
        }

        /// <summary>
        /// called before this <see cref="ParameterArray"/> really changes its value,
        /// attached event handler will be called afterwards
        /// </summary>
        /// <param name="partArray">one of the constants of enum <see cref="ParameterArrayChange"/>, identify what is changing</param>
        /// <param name="index">if <see cref="ParameterArrayChange.Assign"/> or <see cref="ParameterArrayChange.Clear"/> or
        /// <see cref="ParameterArrayChange.Change"/> then the element's index; otherwise -1</param>
        /// <param name="newElementValue">the new value of the element or null</param>
        /// <param name="partElement">if part is <see cref="ParameterArrayChange.Change"/> then the element's
        /// <see cref="ParameterChange"/>, as communicated in 
        /// <see cref="Parameter.OnBeforeChange(ParameterChange,object)"/> or <see cref="ParameterChange.None"/></param>
        /// <returns>true if an event handler rejected the change</returns>
        protected internal virtual bool OnBeforeChange(ParameterArrayChange partArray, int index, object newElementValue, ParameterChange partElement)
        {
            // Handlers receive an args object whose Fail flag starts false. A handler that sets
            // Fail vetoes the change, and the flag is read back once the base has raised the
            // event.
            ParameterArrayBeforeChangeEventArgs eventArgs = new ParameterArrayBeforeChangeEventArgs(ParameterChange.Value, newElementValue, false, partArray, index, partElement);
            OnBeforeChange(eventArgs);
            return eventArgs.Fail;
        }

        /// <summary>
        /// <see cref="Parameter.Header"/>
        /// </summary>
        private static readonly int sizeLength = Marshal.SizeOf(ParameterUtil.typeInt32);
        /// <summary>
        /// Smallest byte count after offset that FromBinaryOverride accepts before it refuses the
        /// call.
        /// </summary>
        private const int sizeValue = 1;
        private const String versionParameterArray = "1";

        /// <summary>
        /// the values of the array
        /// </summary>
        private IParameter[] val;
        /// <summary>
        /// Cached shallow copy of val that Value hands out; null means the copy is stale and is
        /// rebuilt on the next read.
        /// </summary>
        private IParameter[] valCopy;

        /// <summary>
        /// Re-raises an element's AfterChange as an array Change at that element's index, passing
        /// on the element's part and its original args; if the sender is no longer in the array,
        /// the index is -1.
        /// </summary>
        private void Parameter_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            int index = GetIndex(parameter);
            OnAfterChange(ParameterArrayChange.Change, index, eventArgs.Part, eventArgs);
        }

        /// <summary>
        /// A veto from the array's own BeforeChange handlers is written back into the element's
        /// args, so rejecting the change at array level cancels the element's change.
        /// </summary>
        private void Parameter_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            int index = GetIndex(parameter);
            if (OnBeforeChange(ParameterArrayChange.Change, index, eventArgs.NewValue, eventArgs.Part))
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// the individual Parameters make the decision, if a Value is valid
        /// </summary>
        /// <returns>true if Value is valid, false otherwise</returns>
        protected override bool Validate()
        {
            // NOTE: Can be ignored as all setting methods actually set parameter
            if (undefined)
            {
                return true;
            }
            // Any undefined array counts as valid; otherwise each non-null element must accept its
            // own current Value. Empty slots are skipped, so an array holding only nulls is valid.
            int len = val.Length;
            for (int i = 0; i < len; i++)
            {
                IParameter parameter = val[i];
                if (parameter != null && !parameter.Validate(parameter.Value))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }

    #endregion
}
