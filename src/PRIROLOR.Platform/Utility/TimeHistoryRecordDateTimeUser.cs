using System;
using System.Runtime.InteropServices;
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

    [ClassInterface(ClassInterfaceType.None), GuidAttribute("F8724338-8E4C-4adc-95EE-732A5141C162")]
    public class TimeHistoryRecordDateTimeUser : TimeHistoryRecordUser, ITimeHistoryRecordDateTime
    {
        /// <summary>
        /// Holds the value for a detached copy; no parameter is attached, so there is no validation
        /// or change notification here.
        /// </summary>
        protected DateTime val;

        public override object Value
        {
            get { return val; }
            // Converts untyped input first, so the allowChanges check below applies to it too.
            set { ValueDateTime = ParameterUtil.ValueToDateTime(value); }
        }

        public override DateTime ValueDateTime
        {
            get { return val; }
            set
            {
                // Copies made by CreateDeletedRecord pass allowChanges false, so a deleted
                // record's value is read-only.
                if (!allowChanges)
                {
                    throw new NotSupportedException("TimeHistoryRecordDateTimeUser.ValueBoolean - cannot change property");
                }
                val = (DateTime)value;
            }
        }

        /// <summary>
        /// This is for COM only
        /// </summary>
        DateTime ITimeHistoryRecordDateTime.Value
        {
            get { return val; }
            // Goes through SetValue rather than ValueDateTime, so a COM write does not pass the
            // allowChanges check above.
            set { SetValue(value); }
        } 

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            TimeHistoryRecordDateTime recDateTime = (TimeHistoryRecordDateTime)rec;
            // An undefined source leaves val at DateTime.MinValue, because the typed getter would
            // return the undefined value or throw.
            if (!undefined) val = recDateTime.ValueDateTime;
        }


        public TimeHistoryRecordDateTimeUser()
            : base()
        {
        }

        public TimeHistoryRecordDateTimeUser(
            DateTimeZone dateTimeZone,
            DateTime value,
            bool undefined,
            bool dataBreak,
            object userObject)
            : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            val = (DateTime)value;
        }

        internal TimeHistoryRecordDateTimeUser(
            bool allowChanges)
            : base(allowChanges)
        {
        }
    }
}
