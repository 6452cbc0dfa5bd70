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
     Guid("4E2CC8F0-4FD2-405a-A8C7-8DF9EBBA3E63"),
     ClassInterface(ClassInterfaceType.None)]
    
    internal class TimeHistoryRecordMarker :
                 TimeHistoryRecord,
                 ITimeHistoryRecordMarker,
                 ICloneable,
                 ISerializable,
                 IBKXmlSerializable
    {
        /// <summary>
        /// Version tag for this record type's serialized form.
        /// </summary>
        private const string versionTimeHistoryRecordMarker = "1";

        // Member variables
        //-----------------
        private IParameterMarkerData val;

        // Internally set by the containing parameter to indicate that any changes should not raise events
        // the events will be raised by the parameter
        internal protected bool ignoreEvents;

        // ICloneable
        public override object Clone()
        {
            // CheckValid runs before copying so that a record no longer valid in its parameter
            // cannot be cloned.
            CheckValid();
            return new TimeHistoryRecordMarker(this);
        }

        // ISerializable
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The marker object itself is stored, not a copy; the deserialization constructor
            // casts it back to IParameterMarkerData.
            info.AddValue("Value", val);
        }

        // IXmlSerializable
        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);

            // Pass on to helper
            // Element name, type
            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value",
                                                             ParameterUtil.typeParameterMarker, val);                                         
        }

        // Equals
        // NOTE: don't compare param
        public override bool Equals(object obj)
        {
            // Comparing with an object of another type returns false.
            TimeHistoryRecordMarker casted = obj as TimeHistoryRecordMarker;
            if (casted == null)
                return false;

            if (!base.Equals(obj))
                return false;
            // Object.Equals is used so that two null markers compare equal and a single null does
            // not throw.
            if (!Object.Equals(val, casted.val))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            // Only the timestamp feeds the hash, so records that Equals calls equal always hash
            // alike even though the marker is left out.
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
                // Null is refused before CheckValid, so a null always gives ArgumentNullException
                // whatever state the record is in.
                if (value == null)
                    throw new ArgumentNullException("Value", "TimeHistoryRecordMarker.Value cannot be 'null'");
                CheckValid();

                // 'as' turns a wrong type into null, so the next check can report the actual type
                // in its message.
                IParameterMarkerData markerValue = value as IParameterMarkerData;
                if (markerValue == null)
                    throw new ArgumentException(String.Format("TimeHistoryRecordMarker.Value - value must be a 'IParameterMarkerData', is of type: {0}", value.GetType().ToString()));

                // The shared SetValue worker applies the access, validation and event rules to
                // this setter.
                SetValue(markerValue);
            }
        }

        /// <summary>Accesses the Record's recorded value as a IParameterMarkerData object</summary>
        /// <remarks>WARNING: This property returns a <b>reference</b> to the IParameterMarkerData Value of the record in use, <b>not</b> a copy of the record.
        /// Consequently, any changes made to the object returned by this property will be reflected in the record.</remarks>

        public override IParameterMarkerData ValueMarker
        {
            get
            {
                CheckValid();
                // A defined record returns its own marker. An undefined one falls back to the
                // parameter's UndefinedValue, and throws only if that is not a marker.
                if (!undefined)
                    return val;
                if (param.UndefinedValue is IParameterMarkerData)
                    return (IParameterMarkerData)param.UndefinedValue;
                throw new InvalidOperationException("TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
            }
            set
            {
                // Routed through SetValue so that write access and validation are enforced.
                SetValue(value);
            }
        }

        // ITimeHistoryRecordMarker
        #region ITimeHistoryRecordMarker implementations

        IParameterMarkerData ITimeHistoryRecordMarker.Value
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
        #endregion ITimeHistoryRecordMarker implementations

        //------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------

        public TimeHistoryRecordMarker() 
        { 
        }

        public TimeHistoryRecordMarker(ParameterTimeHistoryMarker param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        // copy constructor
        public TimeHistoryRecordMarker(TimeHistoryRecordMarker obj)
            : base(obj)
        {
            // The copy holds its own clone of the marker, so changes to the copy never reach the
            // source record. A null marker stays null.
            val = obj.val == null ? null : (IParameterMarkerData)((ICloneable)obj.val).Clone();
            // The cloned marker's back-reference is pointed at this new record, so that its
            // changes are routed to the copy rather than the original.
            if (val is ParameterMarkerData)
                ((ParameterMarkerData)val).TimeHistoryRecord = this;
        }

        // deserialization constructor
        public TimeHistoryRecordMarker(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // After deserialization the back-reference is restored, as it is in the other
            // constructors.
            val = (IParameterMarkerData)info.GetValue("Value", ParameterUtil.typeParameterMarker);

            if (val is ParameterMarkerData)
                ((ParameterMarkerData)val).TimeHistoryRecord = this;
        }

        // xml constructor
        public TimeHistoryRecordMarker(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            // The XML constructor reads the marker under the same element name that BKXmlSerialize
            // writes, then sets the back-reference.
            val = (IParameterMarkerData)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value",
                                                                                         ParameterUtil.typeParameterMarker);

            if (val is ParameterMarkerData)
                ((ParameterMarkerData)val).TimeHistoryRecord = this;
        }

        // internal functionality
        //-----------------------
        protected override internal void ClearRecord()
        {
            // Clearing empties the start and end times but keeps the marker object, so any
            // reference held by a caller sees the cleared times.
            if (val != null)
            {
                val.StartTime = null;
                val.EndTime = null;
            }
        }

        // Create and return an interface to a record with its own distinct values which can be set
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            // The snapshot is created with allowChanges false, so the returned deleted record
            // cannot be edited.
            TimeHistoryRecordMarkerUser rec = new TimeHistoryRecordMarkerUser(false);
            rec.SetInfo(this);
            return rec;
        }

        // Worker function to set the value - used bu the setter
        protected virtual void SetValue(IParameterMarkerData value)
        {
            CheckValid();
            // Write access is checked before validation, so a read-only parameter always throws
            // InvalidOperationException first.
            if ((param.Access & ParameterAccess.Write) == 0)
                throw new InvalidOperationException("TimeHistoryRecordMarker.Value - property cannot be changed");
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
            
            // Watchers are consulted only while validating and not suppressed. A true return from
            // OnChanging or OnBeforeChange cancels the change with nothing altered.
            if (param.Validating && !param.ignoreEvents)
            {
                if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                    return;

                // check if is last entry in TimeHistory
                paramChangedDone = (param.GetUserIndex(indexInternal) == param.NumberEntries - 1);
                // Parameter-level events are raised only for the last entry of the history. For
                // example, with NumberEntries 5, only the record at user index 4 raises
                // OnBeforeChange and OnAfterChange.
                if ( paramChangedDone && param.OnBeforeChange(ParameterChange.Value, value) )
                    return;
            }

            // Create a new object if required
            if (val == null)
            {
                // The first assignment stores a clone, so the caller's object never becomes the
                // record's value.
                object tempObject = ((ICloneable)value).Clone();
                val = (IParameterMarkerData)tempObject;
                if (tempObject is ParameterMarkerData)
                    ((ParameterMarkerData)tempObject).TimeHistoryRecord = this;
            }
            // otherwise copy the values
            else
            {
                // ignoreEvents is set while the times are copied, so that setting the marker's
                // fields does not raise events of its own. The single Changed event follows below.
                ignoreEvents = true;
                // Both times are nulled before being assigned, so an old start or end never meets
                // a new one partway through the copy.
                val.StartTime = null;
                val.EndTime = null;
                val.StartTime = value.StartTime;
                val.EndTime = value.EndTime;
                ignoreEvents = false;
            }

            // Setting a value always makes the record defined, including when it was undefined
            // before.
            undefined = false;

            // Value has changed - raise event
            // Only send event if not raise change events
            if (!param.ignoreEvents)
            {
                // The record event is raised before the parameter event, and both are skipped when
                // the parameter is suppressing events.
                OnChanged(ParameterTimeHistoryChange.EntryValue);
                if (paramChangedDone)
                    param.OnAfterChange(ParameterChange.Value, value);
            }
        }
    }
}
