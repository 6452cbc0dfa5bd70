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

    [ClassInterface(ClassInterfaceType.None), GuidAttribute("B0F30541-E9C3-409f-902D-DD85D0778CA8")]
    public class TimeHistoryRecordBooleanUser : TimeHistoryRecordUser, ITimeHistoryRecordBoolean
    {
        /// <summary>
        /// Holds the value for a detached copy; no parameter is attached, so there is no validation
        /// or change notification here.
        /// </summary>
        protected bool val;

        public override object Value
        {
            get { return val; }
            // Converts any accepted input to bool first, so the allowChanges check below applies
            // to untyped writes too.
            set { ValueBoolean = ParameterUtil.ValueToBoolean(value); }
        }

        public override bool ValueBoolean
        {
            get { return val; }
            set
            {
                // Copies made by CreateDeletedRecord pass allowChanges false, so a deleted
                // record's value is read-only.
                if (!allowChanges)
                {
                    throw new NotSupportedException("TimeHistoryRecordBooleanUser.ValueBoolean - cannot change property");
                }
                val = (bool)value;
            }
        }

        /// <summary>
        /// This is for COM only
        /// </summary>
        bool ITimeHistoryRecordBoolean.Value
        {
            get { return val; }
            // Goes through SetValue rather than ValueBoolean, so a COM write does not pass the
            // allowChanges check above.
            set { SetValue(value); }
        } 

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            TimeHistoryRecordBoolean recBoolean = (TimeHistoryRecordBoolean)rec;
            // An undefined source leaves val at its default, false, because the typed getter on
            // the source would return the undefined value or throw.
            if (!undefined) val = recBoolean.ValueBoolean;
        }


        public TimeHistoryRecordBooleanUser()
            : base()
        {
        }

        public TimeHistoryRecordBooleanUser(
            DateTimeZone dateTimeZone,
            bool value,
            bool undefined,
            bool dataBreak, 
            object userObject)
            : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            val = (bool)value;
        }

        internal TimeHistoryRecordBooleanUser(
            bool allowChanges)
            : base(allowChanges)
        {
        }
    }
}
