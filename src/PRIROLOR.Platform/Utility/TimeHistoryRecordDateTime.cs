using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    ///  This represents a record in a 'TimeHistory' parameter.  Each of 
    ///  'TimeHistory' records contains timestamp (represented as a 'DateTimeZone'.  
    ///  The timestamp indicates when the corresponding the value is in effect.  A 
    ///  'TimeHistory' parameter represents the value(s) of a single parameter 
    ///  value over a period of time;  Typically the value represents the value of a 
    ///  quantity on a particular schedule.  You can think of the timestamp in the 
    ///  'TimeHistoryRecord' as the time at the start of the period over which the value 
    ///  is scheduled to apply;  The end of the period is the timestamp in the next
    ///  'TimeHistoryRecord'  in the series
    ///  
    ///  'TimeHistoryRecord's can contain an additional 'DateTimeZone' representing the 
    ///  'end' of the period over which the value is applicable;  Based on the 'EntryType'
    ///  you can have varying applications of the 'DateTimeZone'/s in the record objects.
    /// </summary>

    [Serializable, ClassInterface(ClassInterfaceType.None), GuidAttribute("6A3A25A6-8E15-4a0c-B0B0-4BF929B9D63C")]
    class TimeHistoryRecordDateTime : TimeHistoryRecord, ITimeHistoryRecordDateTime
    {
        #region Fields
        private const string versionTimeHistoryRecordDateTime = "1";
        private DateTime val;
        #endregion

        #region Standard Methods
        public override object Clone()
        {
            // Cloning an invalid record fails here, before any state is copied.
            CheckValid();
            return new TimeHistoryRecordDateTime(this);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Value", val);
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // first serialize the TimeHistoryRecord and DateTimeZone
            base.BKXmlSerialize(xmlTextWriter);

            // now serialize data

            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value", ParameterUtil.typeDateTime, val);
        }

        public override bool Equals(Object obj)
        {
            // A non-matching type returns false.
            TimeHistoryRecordDateTime timeHistoryRecordDateTime = obj as TimeHistoryRecordDateTime;
            if (timeHistoryRecordDateTime == null) return false;
            if (!base.Equals(obj)) return false;
            if (val != timeHistoryRecordDateTime.val) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Only the timestamp feeds the hash, so records that differ just in value share a
            // hash, which stays consistent with Equals.
            return dateTimeZone.GetHashCode();
        }
        #endregion

        #region ITimeHistoryRecordDateTime Methods
        public override object Value
        {
            get
            {
                // The raw val is returned even when undefined; only ValueDateTime substitutes the
                // parameter's undefined value.
                CheckValid();
                return val;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Value", "TimeHistoryRecordDateTime.Value cannot be 'null'");
                }
                CheckValid();
                SetValue(ParameterUtil.ValueToDateTime(value));
            }
        }

        public override DateTime ValueDateTime
        {
            get
            {
                CheckValid();
                if (undefined == false) return val;

                // An undefined record reads as the parameter's UndefinedValue when that is a
                // DateTime, otherwise the read throws.
                if (param.UndefinedValue is DateTime) return (DateTime)param.UndefinedValue;
                else throw new InvalidOperationException(
                    @"TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
            }

            set
            {
                SetValue(value);
            }
        }

        public override void SetValue(DateTime value)
        {
            CheckValid();
            // The write-access check comes before validation, so a read-only parameter rejects
            // every value, valid or not.
            if ((param.Access & ParameterAccess.Write) == 0)
            {
                throw new InvalidOperationException("TimeHistoryRecordDateTime.Value - property cannot be changed");
            }
            if (param.Validating && !param.Validate(value))
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("New value: {0} for parameter: {1} is not valid", value, param.Name));
            }

            // case: have value already or not 'AlwaysUpdate'
            if (!param.AlwaysUpdate && undefined == false && val == value)
                return;

            // Set when this record is the last user-visible entry, the tip, which adds the
            // before/after tip callbacks.
            bool changeTip = false;
            if (param.Validating && !param.ignoreEvents)
            {
                // A true result from the changing handler cancels the write; val and undefined
                // stay as they were.
                if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                    return;
                changeTip = (param.GetUserIndex(indexInternal) == (param.NumberEntries - 1));
                if (changeTip && ((Parameter)param).OnBeforeChange(ParameterChange.Value, value))
                    return;
            }

            // now update our state
            val = value;
            // Any successful write clears undefined, even when the new value equals the old one.
            undefined = false;

            // call amount we have changed
            if (!param.ignoreEvents)
            {
                OnChanged(ParameterTimeHistoryChange.EntryValue);

                // finally we might need to make the change callbacks
                if (changeTip)
                    param.OnAfterChange(ParameterChange.Value, value);
            }
        }

        /// <summary>
        /// This is for COM only
        /// </summary>
        DateTime ITimeHistoryRecordDateTime.Value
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
        #endregion

        #region Construction And Destruction
        public TimeHistoryRecordDateTime()
            : base()
        {
        }


        public TimeHistoryRecordDateTime(ParameterTimeHistoryDateTime param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        public TimeHistoryRecordDateTime(TimeHistoryRecordDateTime obj)
            : base(obj)
        {
            val = obj.val;
        }

        public TimeHistoryRecordDateTime(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            val = info.GetDateTime("Value");
        }

        public TimeHistoryRecordDateTime(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = (DateTime)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value", ParameterUtil.typeDateTime);
        }
        #endregion

        #region Internal
        /// <summary>
        /// This method creates a user copy of the record
        /// </summary>
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            // The copy is built with allowChanges false, so the deleted record cannot be edited
            // afterwards.
            TimeHistoryRecordDateTimeUser recUser = new TimeHistoryRecordDateTimeUser(false);
            recUser.SetInfo(this);
            return recUser;
        }
        #endregion
    }
}
