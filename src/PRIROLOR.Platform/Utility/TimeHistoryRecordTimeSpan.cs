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
     Guid("EFBA503B-746D-4672-8DFD-116E7980F721"),
     ClassInterface(ClassInterfaceType.None)]
    
    internal class TimeHistoryRecordTimeSpan :
                 TimeHistoryRecord,
                 ITimeHistoryRecordTimeSpan,
                 ICloneable,
                 ISerializable,
                 IBKXmlSerializable
    {
        /// <summary>
        /// Version tag for this record type's serialized form.
        /// </summary>
        private const string versionTimeHistoryRecordTimeSpan = "1";

        // Member variables
        //-----------------
        private TimeSpan val;

        // ICloneable
        public override object Clone()
        {
            CheckValid();
            return new TimeHistoryRecordTimeSpan(this);
        }

        // ISerializable
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The duration is stored as Int64 ticks, and the deserialization constructor rebuilds
            // it with new TimeSpan(ticks). For example, 1 second is stored as 10000000.
            info.AddValue("Value", val.Ticks);
        }

        // IXmlSerializable
        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);

            // Pass on to helper
            // Element name, type
            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value",
                                                             ParameterUtil.typeTimeSpan, val);
        }

        // Equals
        // NOTE: don't compare param
        public override bool Equals(object obj)
        {
            // Comparing with another type returns false.
            TimeHistoryRecordTimeSpan casted = obj as TimeHistoryRecordTimeSpan;
            if (casted == null)
                return false;

            if (!base.Equals(obj))
                return false;
            if (val != casted.val)
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            // Only the timestamp is hashed, so equal records always hash alike.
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
                // ParameterUtil.ValueToTimeSpan.
                if (value == null)
                    throw new ArgumentNullException("Value", "TimeHistoryRecordTimeSpan.Value cannot be 'null'");
                CheckValid();
                SetValue(ParameterUtil.ValueToTimeSpan(value));
            }
        }

        // ValueTimeSpan
        public override TimeSpan ValueTimeSpan
        {
            get
            {
                CheckValid();
                // An undefined record returns the parameter's UndefinedValue when that is a
                // TimeSpan, and throws otherwise.
                if (!undefined)
                    return val;
                if (param.UndefinedValue is TimeSpan)
                    return (TimeSpan)param.UndefinedValue;
                throw new InvalidOperationException("TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
            }
            set
            {
                SetValue(value);
            }
        }

        public override void SetValue(TimeSpan value)
        {
            CheckValid();
            // Write access is checked before validation, so a read-only parameter always throws
            // InvalidOperationException.
            if ((param.Access & ParameterAccess.Write) == 0)
                throw new InvalidOperationException("TimeHistoryRecordTimeSpan.Value - property cannot be changed");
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
            // leaves the record untouched.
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
                // The record event is raised before the parameter event, and both are skipped
                // while the parameter suppresses events.
                OnChanged(ParameterTimeHistoryChange.EntryValue);
                if (paramChangedDone)
                    param.OnAfterChange(ParameterChange.Value, value);
            }
        }
        // ITimeHistoryRecordTimeSpan implementations
        //--------------------------------------------

        TimeSpan ITimeHistoryRecordTimeSpan.Value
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

        public TimeHistoryRecordTimeSpan() 
        { 
        }

        public TimeHistoryRecordTimeSpan(ParameterTimeHistoryTimeSpan param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        // copy constructor
        public TimeHistoryRecordTimeSpan(TimeHistoryRecordTimeSpan obj)
            : base(obj)
        {
            val = obj.val;
        }

        // deserialization constructor
        public TimeHistoryRecordTimeSpan(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Rebuilds the value from the tick count written by GetObjectData.
            val = new TimeSpan(info.GetInt64("Value"));
        }

        // xml constructor
        public TimeHistoryRecordTimeSpan(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = (TimeSpan)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value",
                                                                             ParameterUtil.typeTimeSpan);
        }

        // internal functionality
        //-----------------------
        // Create and return an interface to a record with its own distinct values which can be set
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            // The snapshot is built with allowChanges false so that a deleted record stays
            // read-only.
            TimeHistoryRecordTimeSpanUser rec = new TimeHistoryRecordTimeSpanUser(false);
            rec.SetInfo(this);
            return rec;
        }
    }
}
