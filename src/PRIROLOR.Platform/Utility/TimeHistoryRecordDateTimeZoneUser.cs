using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PRIROLOR.Platform;

namespace PRIROLOR.Platform.Utility
{
    #region TimeHistoryRecordDateTimeZoneUser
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

    [ClassInterface(ClassInterfaceType.None), GuidAttribute("EE986086-9639-49ec-B965-99399E4E118E")]
    public class TimeHistoryRecordDateTimeZoneUser :
        TimeHistoryRecordUser, ITimeHistoryRecordDateTimeZone
    {
        /// <summary>
        /// Holds a private copy of the value; the setter and the constructor clone input rather
        /// than keep the caller's object.
        /// </summary>
        protected DateTimeZone val;
        public override object Value
        {
            get { return val; }
            // Unlike the numeric copies there is no conversion, so a value of another type throws
            // InvalidCastException.
            set { ValueDateTimeZone = (DateTimeZone)value; }
        }

        public override DateTimeZone ValueDateTimeZone
        {
            get { return val; }

            set
            {
                if (!allowChanges)
                {
                    throw new NotSupportedException("TimeHistoryRecordDateTimeZoneUser.ValueDateTimeZone - cannot change property");
                }
                // Null is accepted and stored as is, which marks the copy as holding no value.
                if (value == null)
                {
                    val = value;
                    return;
                }

                // note we make a copy of the DateTimeZone - users should NOT become owner of the internal
                // val
                if (val != null)
                {
                    // Copies the fields into the existing instance, so references already handed
                    // out see the new value.
                    val.DateTime = value.DateTime;
                    val.TimeZone = value.TimeZone;
                    val.UseDaylightSaving = value.UseDaylightSaving;
                }
                else
                {
                    val = (DateTimeZone)((ICloneable)value).Clone();
                }
            }
        }

        /// <summary>
        /// This is for COM only
        /// </summary>
        DateTimeZone ITimeHistoryRecordDateTimeZone.Value
        {
            get { return val; }
            // Goes through SetValue rather than ValueDateTimeZone, so a COM write does not pass
            // the allowChanges check above.
            set { SetValue(value); }
        } 

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            TimeHistoryRecordDateTimeZone recDateTimeZone = (TimeHistoryRecordDateTimeZone)rec;
            // Clones the source's value, so the detached copy does not share the instance the live
            // record edits in place.
            if (!undefined) val = (DateTimeZone)((ICloneable)recDateTimeZone.ValueDateTimeZone).Clone();
        }

        public TimeHistoryRecordDateTimeZoneUser()
            : base()
        {
        }

        public TimeHistoryRecordDateTimeZoneUser(
            DateTimeZone dateTimeZone,
            DateTimeZone value,
            bool undefined,
            bool dataBreak, 
            object userObject)
            : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            // A null value is stored as is; there is nothing to clone.
            if (value == null)
            {
                val = value;
                return;
            }

            // not we copy the value from the user - we NEVER take ownership
            val = (DateTimeZone)((ICloneable)value).Clone();
        }

        internal TimeHistoryRecordDateTimeZoneUser(
            bool allowChanges)
            : base(allowChanges)
        {
        }
    }
    #endregion TimeHistoryRecordDateTimeZoneUser
}
