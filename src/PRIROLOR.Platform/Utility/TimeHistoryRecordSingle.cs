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
     Guid("87BF0950-DD70-4cbc-9FB1-E648AB39D396"),
     ClassInterface(ClassInterfaceType.None)]
    
    internal class TimeHistoryRecordSingle :
                 TimeHistoryRecord,
                 ITimeHistoryRecordSingle,
                 ICloneable,
                 ISerializable,
                 IBKXmlSerializable
    {
        /// <summary>
        /// Version tag for this record type's serialized form.
        /// </summary>
        private const string versionTimeHistoryRecordSingle = "1";

        // Member variables
        //-----------------
        private Single val;

        // ICloneable
        public override object Clone()
        {
            CheckValid();
            // The copy constructor copies val directly; a Single needs no deep copy.
            return new TimeHistoryRecordSingle(this);
        }

        // ISerializable
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Value", val);
        }

        // IXmlSerializable
        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);

            // Pass on to helper
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Value", val);
        }

        // Equals
        // NOTE: don't compare param
        public override bool Equals(object obj)
        {
            // Comparing with another type returns false.
            TimeHistoryRecordSingle casted = obj as TimeHistoryRecordSingle;
            if (casted == null)
                return false;

            if (!base.Equals(obj))
                return false;
            // The comparison uses float !=, so a NaN value never equals itself and a record
            // holding NaN is unequal even to its own clone.
            if (val != casted.val)
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            // Only the timestamp is hashed, which keeps the hash consistent with Equals.
            return dateTimeZone.GetHashCode();
        }

        // Value
        public override object Value
        {
            get
            {
                CheckValid();
                return val;
            }
            set
            {
                // Null is refused explicitly; other values are converted by
                // ParameterUtil.ValueToSingle before the shared rules run.
                if (value == null)
                    throw new ArgumentNullException("Value", "TimeHistoryRecordSingle.Value cannot be 'null'");
                CheckValid();
                SetValue(ParameterUtil.ValueToSingle(value));
            }
        }

        // Overridden member functions
        //----------------------------

        public override Single ValueSingle
        {
            get
            {
                CheckValid();
                // An undefined record returns the parameter's UndefinedValue when that is a
                // Single, and throws otherwise.
                if (!undefined)
                    return val;
                if (param.UndefinedValue is Single)
                    return (Single)param.UndefinedValue;
                throw new InvalidOperationException("TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
            }
            set
            {
                SetValue(value);
            }
        }

        public override void SetValue(Single value)
        {
            CheckValid();
            if ((param.Access & ParameterAccess.Write) == 0)
                throw new InvalidOperationException("TimeHistoryRecordSingle.Value - property cannot be changed");
            // Validation runs only while the parameter is validating; otherwise any value is
            // accepted.
            if (param.Validating && !param.Validate(value))
                throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, param.Name));

            // if always update is true then no checks are made on equality
            if (!param.AlwaysUpdate)
            {
                // If not currently defined or not equal
                if (!undefined && val == value)
                    return; // no change
            }

            // Check the watchers
            // Only check if we are validating - the watcher is only used by the user
            bool paramChangedDone = false;
            
            // Watchers can cancel the change: a true return from OnChanging or OnBeforeChange
            // leaves the value untouched.
            if (param.Validating && !param.ignoreEvents)
            {
                if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                    return;

                // check if is last entry in TimeHistory
                paramChangedDone = (param.GetUserIndex(indexInternal) == param.NumberEntries - 1);
                if ( paramChangedDone && param.OnBeforeChange(ParameterChange.Value, value) )
                    return;
            }

            val = value;
            // Any successful set marks the record as defined.
            undefined = false;

            // Value has changed - raise event
            // Only send event if not raise change events
            if (!param.ignoreEvents)
            {
                // The record event is raised before the parameter event, and neither is raised
                // while the parameter suppresses events.
                OnChanged(ParameterTimeHistoryChange.EntryValue);
                if (paramChangedDone)
                    param.OnAfterChange(ParameterChange.Value, value);
            }
        }
        // ITimeHistoryRecordSingle implementations
        //------------------------------------------

        Single ITimeHistoryRecordSingle.Value
        {
            get
            {
                CheckValid();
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

        public TimeHistoryRecordSingle() 
        { 
        }

        public TimeHistoryRecordSingle(ParameterTimeHistorySingle param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        // copy constructor
        public TimeHistoryRecordSingle(TimeHistoryRecordSingle obj)
            : base(obj)
        {
            val = obj.val;
        }

        // deserialization constructor
        public TimeHistoryRecordSingle(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Read with GetSingle to match the Single stored by GetObjectData.
            val = info.GetSingle("Value");
        }

        // xml constructor
        public TimeHistoryRecordSingle(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = (Single)BKXmlSerializationUtil.ReadElementSingle(xmlReader, "Value");
        }

        // internal functionality
        //-----------------------
        // Create and return an interface to a record with its own distinct values which can be set
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            // The snapshot is built with allowChanges false so that a deleted record stays
            // read-only.
            TimeHistoryRecordSingleUser rec = new TimeHistoryRecordSingleUser(false);
            rec.SetInfo(this);
            return rec;
        }
    }
}
