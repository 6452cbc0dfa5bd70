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

    [Serializable, ClassInterface(ClassInterfaceType.None), GuidAttribute("A8CA05DF-F80D-43f4-8E8D-B1AC5AB97A05")]
    class TimeHistoryRecordInt16 :
        TimeHistoryRecord, ITimeHistoryRecordInt16
    {
        #region Fields
        private const string versionTimeHistoryRecordInt16 = "1";
        private Int16 val;
        #endregion

        #region Standard Methods
        public override object Clone()
        {
            // Cloning an invalid record fails here, before any state is copied.
            CheckValid();
            return new TimeHistoryRecordInt16(this);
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
            TimeHistoryRecordInt16 timeHistoryRecordInt16 = obj as TimeHistoryRecordInt16;
            if (timeHistoryRecordInt16 == null) return false;
            if (!base.Equals(obj)) return false;
            if (val != timeHistoryRecordInt16.val) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Only the timestamp feeds the hash, so records that differ just in value share a
            // hash.
            return dateTimeZone.GetHashCode();
        }
        #endregion

        #region ITimeHistoryRecordInt16 Methods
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
                    throw new ArgumentNullException("Value", "TimeHistoryRecordInt16.Value cannot be 'null'");
                }
                CheckValid();
                // The value is converted to Int16 before SetValue runs validation, so validation
                // sees the converted number, not the input.
                SetValue(ParameterUtil.ValueToInt16(value));
            }
        }

        /// <summary>
        /// This provides a typed (Int16) value of the record
        /// </summary>
        public override Int16 ValueInt16
        {
            get
            {
                CheckValid();
                if (undefined == false) return val;

                // The undefined value must be boxed as Int16 exactly; a boxed Int32 such as 5 does
                // not match and the read throws.
                if (param.UndefinedValue is Int16) return (Int16)param.UndefinedValue;
                else throw new InvalidOperationException(
                    @"TimeHistory value is undefined - cannot return value (no undefined value has been defined)"); 
            }

            set
            {
                SetValue(value);
            }
        }

        public override void SetValue(Int16 value)
        {
            CheckValid();
            // The write-access check comes before validation, so a read-only parameter rejects
            // every value.
            if ((param.Access & ParameterAccess.Write) == 0)
            {
                throw new InvalidOperationException("TimeHistoryRecordInt16.Value - property cannot be changed");
            }
            // Boxed explicitly so validation receives an object holding an Int16.
            if (param.Validating && !param.Validate((object)value))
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
            val = (Int16)value;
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
        Int16 ITimeHistoryRecordInt16.Value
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
        public TimeHistoryRecordInt16()
            : base()
        {

        }


        public TimeHistoryRecordInt16(ParameterTimeHistoryInt16 param, int indexInternal)
            : base(param, indexInternal)
        {
        }

        public TimeHistoryRecordInt16(TimeHistoryRecordInt16 obj)
            : base(obj)
        {
            val = (Int16)obj.val;
        }

        public TimeHistoryRecordInt16(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            val = info.GetInt16("Value");
        }

        public TimeHistoryRecordInt16(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            val = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Value");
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
            TimeHistoryRecordInt16User recUser = new TimeHistoryRecordInt16User(false);
            recUser.SetInfo(this);
            return recUser;
        }
        #endregion
    }
}
