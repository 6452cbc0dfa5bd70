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

    [ClassInterface(ClassInterfaceType.None), GuidAttribute("78F52A86-3733-4196-B175-09A08B4D59AB")]
    public class TimeHistoryRecordDoubleUser : TimeHistoryRecordUser, ITimeHistoryRecordDouble
    {
        /// <summary>
        /// Holds the value for a detached copy; no parameter is attached, so there is no validation
        /// or change notification here.
        /// </summary>
        protected double val;

        public override object Value
        {
            get { return val; }
            // Converts untyped input first, so the allowChanges check below applies to it too.
            set { ValueDouble = ParameterUtil.ValueToDouble(value); }
        }

        public override double ValueDouble
        {
            get { return val; }
            set
            {
                // Copies made by CreateDeletedRecord pass allowChanges false, so a deleted
                // record's value is read-only.
                if (!allowChanges)
                {
                    throw new NotSupportedException("TimeHistoryRecordDoubleUser.ValueDouble - cannot change property");
                }
                val = (double)value;
            }
        }

        /// <summary>
        /// This is for COM only
        /// </summary>
        double ITimeHistoryRecordDouble.Value
        {
            get { return val; }
            // Goes through SetValue rather than ValueDouble, so a COM write does not pass the
            // allowChanges check above.
            set { SetValue(value); }
        } 

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            TimeHistoryRecordDouble recDouble = (TimeHistoryRecordDouble)rec;
            // An undefined source leaves val at 0.0, because the typed getter would return the
            // undefined value or throw.
            if (!undefined) val = recDouble.ValueDouble;
        }


        public TimeHistoryRecordDoubleUser()
            : base()
        {
        }

        public TimeHistoryRecordDoubleUser(
            DateTimeZone dateTimeZone,
            double value,
            bool undefined,
            bool dataBreak, 
            object userObject)
            : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            val = (double)value;
        }

        internal TimeHistoryRecordDoubleUser(
            bool allowChanges)
            : base(allowChanges)
        {
        }
    }
}
