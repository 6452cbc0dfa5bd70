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

    [Serializable, ClassInterface(ClassInterfaceType.None), GuidAttribute("91666191-916E-4466-A563-32496EF40A51")]
    class TimeHistoryRecordDouble :
        TimeHistoryRecord, ITimeHistoryRecordDouble
    {
        #region Fields
        private const string versionTimeHistoryRecordDouble = "1";
        /// <summary>
        /// The value of the entry; an undefined record keeps whatever was last stored here.
        /// </summary>
        private double val;
        #endregion

        #region Standard Methods
        public override object Clone()
        {
            // Cloning an invalid record fails here, before any state is copied.
            CheckValid();
            return new TimeHistoryRecordDouble(this);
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
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Value", val);
        }

        public override bool Equals(Object obj)
        {
            // A non-matching type returns false.
            TimeHistoryRecordDouble timeHistoryRecordDouble = obj as TimeHistoryRecordDouble;
            if (timeHistoryRecordDouble == null) return false;
            if (!base.Equals(obj)) return false;
            // Plain double comparison: NaN never equals NaN, so two records both holding NaN
            // compare unequal.
            if (val != timeHistoryRecordDouble.val) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Only the timestamp feeds the hash, so records that differ just in value share a
            // hash.
            return dateTimeZone.GetHashCode();
        }
        #endregion

        #region ITimeHistoryRecordDouble Methods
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
                    throw new ArgumentNullException("Value", "TimeHistoryRecordDouble.Value cannot be 'null'");
                }
                CheckValid();
                SetValue(ParameterUtil.ValueToDouble(value));
            }
        }

        /// <summary>
        /// This provides a typed (double) value of the record
        /// </summary>
        public override double ValueDouble
        {
            get
            {
                CheckValid();
                if (undefined == false) return val;
                // An undefined record reads as the parameter's UndefinedValue only when that is
                // boxed as a double; a boxed int does not match and the read throws.
                if (param.UndefinedValue is double) return (double)param.UndefinedValue; 
                else throw new InvalidOperationException(
                    @"TimeHistory value is undefined - cannot return value (no undefined value has been defined)"); 
            }

            set
            {
                SetValue(value);
            }
        }

        public override void SetValue(double value)
        {
            CheckValid();
            // The write-access check comes before validation, so a read-only parameter rejects
            // every value.
            if ((param.Access & ParameterAccess.Write) == 0)
            {
                throw new InvalidOperationException("TimeHistoryRecordDouble.Value - property cannot be changed");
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
                // A true result from the changing handler cancels the write; val and undefined
                // stay as they were.
                if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                    return;
                // True only when this record is the last user-visible entry, the tip.
                changeTip = (param.GetUserIndex(indexInternal) == (param.NumberEntries - 1));
                if (changeTip && ((Parameter)param).OnBeforeChange(ParameterChange.Value, value))
                    return;
            }

            // update state
            val = (double)value;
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
        double ITimeHistoryRecordDouble.Value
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
        public TimeHistoryRecordDouble()
            : base()
        {
        }


        public TimeHistoryRecordDouble(ParameterTimeHistoryDouble param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        public TimeHistoryRecordDouble(TimeHistoryRecordDouble obj)
            : base(obj)
        {
            val = (double)obj.val;
        }

        public TimeHistoryRecordDouble(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            val = info.GetDouble("Value");
        }

        public TimeHistoryRecordDouble(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = BKXmlSerializationUtil.ReadElementDouble(xmlReader, "Value");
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
            TimeHistoryRecordDoubleUser recUser = new TimeHistoryRecordDoubleUser(false);
            recUser.SetInfo(this);
            return recUser;
        }
        #endregion
    }
}
