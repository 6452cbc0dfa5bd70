using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Utility
{
    #region TimeHistoryRecordDateTimeZone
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

    [Serializable, ClassInterface(ClassInterfaceType.None), GuidAttribute("0B664E3D-71B0-4244-9EF7-A97FE8F797B7")]
    class TimeHistoryRecordDateTimeZone :
        TimeHistoryRecord, ITimeHistoryRecordDateTimeZone
    {
        #region Fields
        private const string versionTimeHistoryRecordDateTimeZone = "1";
        private DateTimeZone val;
        #endregion

        #region Standard Methods
        public override object Clone()
        {
            // Cloning an invalid record fails here, before any state is copied.
            CheckValid();
            return new TimeHistoryRecordDateTimeZone(this);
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

            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value",
                                ParameterUtil.typeDateTimeZone, val);
        }

        public override bool Equals(Object obj)
        {
            // A non-matching type returns false.
            TimeHistoryRecordDateTimeZone timeHistoryRecordDateTimeZone = obj as TimeHistoryRecordDateTimeZone;
            if (timeHistoryRecordDateTimeZone == null) return false;
            if (!base.Equals(obj)) return false;
            // This compares with the != operator on DateTimeZone, not Equals.
            if (val != timeHistoryRecordDateTimeZone.val) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Only the timestamp feeds the hash, so records that differ just in value share a
            // hash.
            return dateTimeZone.GetHashCode();
        }
        #endregion

        #region ITimeHistoryRecordDateTimeZone Methods
        public override object Value
        {
            get
            {
                CheckValid();
                return val;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Value", "TimeHistoryRecordDateTimeZone.Value cannot be 'null'");
                }
                // The type is checked here because SetValue takes the value as a DateTimeZone and
                // a failed "as" cast would give it null.
                if (!(value is DateTimeZone))
                {
                    throw new ArgumentException(string.Format(
                        "ParameterTimeHistoryDateTimeZone.Insert - 'value' must be a 'DateTimeZone'; value is of type: '{0}'",
                        value.GetType().ToString()));
                }
                CheckValid();
                SetValue(value as DateTimeZone); 
            }
        }

        /// <summary>
        /// This provides a typed (DateTimeZone) value of the record
        /// </summary>
        public override DateTimeZone ValueDateTimeZone
        {
            get
            {
                CheckValid();
                if (undefined == false) return val;

                // An undefined record reads as the parameter's UndefinedValue when that is a
                // DateTimeZone, otherwise the read throws.
                if (param.UndefinedValue is DateTimeZone)  return (DateTimeZone)param.UndefinedValue; 
                else throw new InvalidOperationException(
                    @"TimeHistory value is undefined - cannot return value (no undefined value has been defined)"); 
            }

            set
            {
                SetValue(value);
            }
        }

        public override void SetValue(DateTimeZone value)
        {
            CheckValid();
            // The write-access check comes before validation, so a read-only parameter rejects
            // every value.
            if ((param.Access & ParameterAccess.Write) == 0)
            {
                throw new InvalidOperationException("TimeHistoryRecordDateTimeZone.Value - property cannot be changed");
            }
            if (param.Validating && !param.Validate(value))
            {
                throw new ArgumentOutOfRangeException(
                    string.Format("New value: {0} for parameter: {1} is not valid", value, param.Name));
            }

            // case: have value already or not 'AlwaysUpdate'
            if (false == param.AlwaysUpdate && undefined == false && val == value)
                return;

            bool changeTip = false;
            if (param.Validating && !param.ignoreEvents)
            {
                // A true result from the changing handler cancels the write; val stays untouched.
                if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                    return;
                // True only when this record is the last user-visible entry, the tip.
                changeTip = (param.GetUserIndex(indexInternal) == (param.NumberEntries - 1));
                if (changeTip && ((Parameter)param).OnBeforeChange(ParameterChange.Value, value))
                    return;
            }

            // update state
            if (val == null)
            {
                // The first assignment clones, so the caller's object is never stored and later
                // edits to it do not reach this record.
                val = (DateTimeZone)((ICloneable)value).Clone();
            }
            else
            {
                // Later writes copy the fields into the existing instance, so a reference handed
                // out by a getter sees the new value.
                val.DateTime = value.DateTime;
                val.TimeZone = value.TimeZone;
                val.UseDaylightSaving = value.UseDaylightSaving;
            }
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


        DateTimeZone ITimeHistoryRecordDateTimeZone.Value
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
        public TimeHistoryRecordDateTimeZone()
            : base()
        {
        }


        public TimeHistoryRecordDateTimeZone(ParameterTimeHistoryDateTimeZone param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        public TimeHistoryRecordDateTimeZone(TimeHistoryRecordDateTimeZone obj)
            : base(obj)
        {
            // The copy gets its own DateTimeZone instance, so in-place field writes on either
            // record do not reach the other.
            val = (obj.val == null) ? null : (DateTimeZone)((ICloneable)obj.val).Clone();
        }

        public TimeHistoryRecordDateTimeZone(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            val = (DateTimeZone)info.GetValue("Value", ParameterUtil.typeDateTimeZone); 
        }

        public TimeHistoryRecordDateTimeZone(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = (DateTimeZone)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value",
                                                                                ParameterUtil.typeDateTimeZone);
        }
        #endregion

        #region Internal
        /// <summary>
        /// This method creates a user copy of the record
        /// </summary>
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            TimeHistoryRecordDateTimeZoneUser recUser = new TimeHistoryRecordDateTimeZoneUser(false);
            recUser.SetInfo(this);
            return recUser;
        }
        #endregion
    }
    #endregion TimeHistoryRecordDateTimeZone
}
