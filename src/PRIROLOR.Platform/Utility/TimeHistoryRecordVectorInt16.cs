using System;
using System.Runtime.Serialization;
using System.Security;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    // NOTE: Not all Property methods check for 'allowChanges' - this is because either there are no direct
    // changes to the record data or it overrides the function with a call to the user implementation library
    // which always checks 'allowChanges'

    //--------------------------------------------------------------------------------------

    /// <summary>The implementation of the time history record</summary>
    /// <remarks>This class is created by the parameter and cannot be separately created.
    /// The class is of type ParameterTimeHistory so it can access the protected and inherited fields</remarks>
    [Serializable,
     Guid("5A6ACE23-388E-4562-B024-C48A5B8CE9AF"),
     ClassInterface(ClassInterfaceType.None)]
    
    internal class TimeHistoryRecordVectorInt16 :
                 TimeHistoryRecord,
                 ITimeHistoryRecordVectorInt16,
                 ICloneable,
                 ISerializable,
                 IBKXmlSerializable
    {
        /// <summary>
        /// Version tag for this record type's serialized form.
        /// </summary>
        private const string versionTimeHistoryRecordVectorInt16 = "1";

        // Member variables
        //-----------------
        // NOTE: val cannot be null. If it is required to be null then the record should be deleted
        private Int16[] val;
        // Size of array - used for constructors and set values
        static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt16);

        // ICloneable
        public override object Clone()
        {
            CheckValid();
            // The copy constructor clones the array, so the copy never shares storage with this
            // record.
            return new TimeHistoryRecordVectorInt16(this);
        }

        // ISerializable
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The array is stored as is, and the deserialization constructor reads it back as
            // Int16[].
            info.AddValue("Value", val);
        }

        // IXmlSerializable
        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);

            // Pass on to helper
            // Element name, type
            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value",
                                                             ParameterUtil.typeVectorInt16, val);                                         
        }

        // Equals
        // NOTE: don't compare param
        public override bool Equals(object obj)
        {
            // Comparing with another type returns false.
            TimeHistoryRecordVectorInt16 casted = obj as TimeHistoryRecordVectorInt16;
            if (casted == null)
                return false;

            if (!base.Equals(obj))
                return false;

            // Compare vectors
            // Array has already been validates as 1D
            int size = val.Length;
            // Arrays of different lengths differ. Equal lengths are then compared element by
            // element, because array == compares only references.
            if (size != casted.val.Length)
                return false;
            for (int valueIndex = 0; valueIndex < size; valueIndex++)
            {
                if (val[valueIndex] != casted.val[valueIndex])
                    return false;
            }

            return true;
        }

        // GetHashCode
        // Not quite right but it will work for its purpose in a HashTable -
        // Comparing DataTime records - which should all have unique hashes
        public override int GetHashCode()
        {
            // Only the timestamp is hashed, which stays consistent with Equals since equal records
            // share a timestamp.
            return dateTimeZone.GetHashCode();
        }

        // Value
        public override object Value
        {
            get
            {
                CheckValid();
                // The getter returns the record's own array, not a copy, so changes made by a
                // caller go straight into the record without events.
                if (!undefined)
                    return val;
                if (param.UndefinedValue is Int16[])
                    return (Int16[])param.UndefinedValue;
                throw new InvalidOperationException("TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
            }
            set
            {
                // Null is refused here, although SetValue itself can store a null.
                if (value == null)
                    throw new ArgumentNullException("Value", "TimeHistoryRecordVectorInt16.Value cannot be 'null'");
                CheckValid();
                // A direct cast, so a non-Int16[] value throws InvalidCastException.
                SetValue((Int16[])value);
            }
        }

        // Overridden member functions
        //----------------------------
        public override void SetValue(Int16[] value)
        {
            CheckValid();
            // Write access is checked before validation, so a read-only parameter always throws
            // InvalidOperationException first.
            if ((param.Access & ParameterAccess.Write) == 0)
                throw new InvalidOperationException("TimeHistoryRecordVectorInt16.Value - property cannot be changed");
            if (param.Validating && !param.Validate(value))
                throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, param.Name));

            // If not always update and we are currently defined and we have non-null vectors of same size
            if (!param.AlwaysUpdate &&
                !undefined && val == value && // if reference is equal then array is already defined
                val != null && value != null && val.Length == value.Length)
            {
                // Check for identical values in each array entry
                int size = val.Length;
                // found stays true only if every element matches; the first difference stops the
                // loop.
                bool found = true;
                // Loop around the vectors
                for (int valueIndex = 0; valueIndex < size; valueIndex++)
                {
                    if (val[valueIndex] != value[valueIndex])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                    return; // no change
            }

            // Check the watchers
            // Only check if we are validating - the watcher is only used by the user
            bool paramChangedDone = false;
            
            if (param.Validating && !param.ignoreEvents)
            {
                // Watchers can cancel the change: a true return from OnChanging or OnBeforeChange
                // leaves the array untouched.
                if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                    return;

                // check if is last entry in TimeHistory
                paramChangedDone = (param.GetUserIndex(indexInternal) == param.NumberEntries - 1);
                if ( paramChangedDone && param.OnBeforeChange(ParameterChange.Value, value) )
                    return;
            }

            // Copy the array
            if (value == null)
            {
                val = null;
            }
            else if (val == null || val.Length != value.Length)
            {
                // When there is no existing array or its length differs, a clone is stored, so the
                // caller's array is never kept.
                val = (Int16[])value.Clone();
            }
            else
            {
                // For equal lengths the bytes are copied into the existing array, so references to
                // val stay valid. For example, 4 elements copy 4 * 2 = 8 bytes.
                Buffer.BlockCopy(value, 0, val, 0, val.Length * sizeValue);
            }

            // Any successful set marks the record as defined.
            undefined = false;

            // Value has changed - raise event
            // Only send event if not raise change events
            if (!param.ignoreEvents)
            {
                // The record event is raised before the parameter event, and both are skipped
                // while the parameter suppresses events.
                OnChanged(ParameterTimeHistoryChange.EntryValue);
                if (paramChangedDone)
                    param.OnAfterChange(ParameterChange.Value, value);
            }
        }

        // ITimeHistoryRecordVectorInt16 implementations
        //--------------------------------------------

        Int16[] ITimeHistoryRecordVectorInt16.Value
        {
            get
            {
                CheckValid();
                // This returns the live array, as the untyped getter does.
                return val;
            }
            set
            {
                SetValue(value);
            }
        }

        //------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------

        public TimeHistoryRecordVectorInt16() 
        { 
        }

        public TimeHistoryRecordVectorInt16(ParameterTimeHistoryVectorInt16 param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        // copy constructor
        public TimeHistoryRecordVectorInt16(TimeHistoryRecordVectorInt16 obj)
            : base(obj)
        {
            // The copy constructor clones the array; a null array stays null.
            val = obj.val == null ? null : (Int16[])obj.val.Clone();
        }

        // deserialization constructor
        public TimeHistoryRecordVectorInt16(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            val = (Int16[])info.GetValue("Value", ParameterUtil.typeVectorInt16);
        }

        // xml constructor
        public TimeHistoryRecordVectorInt16(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = (Int16[])BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value",
                                                                            ParameterUtil.typeVectorInt16);
        }

        // internal functionality
        //-----------------------
        // Create and return an interface to a record with its own distinct values which can be set
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            // The snapshot is built with allowChanges false so that a deleted record stays
            // read-only.
            TimeHistoryRecordVectorInt16User rec = new TimeHistoryRecordVectorInt16User(false);
            rec.SetInfo(this);
            return rec;
        }
    }
}
