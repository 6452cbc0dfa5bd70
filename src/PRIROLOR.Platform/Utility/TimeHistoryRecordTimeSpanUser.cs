using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    // NOTE: Not all Property methods check for 'allowChanges' - this is because either there are no direct
    // changes to the record data or it overrides the function with a call to the implementation library
    // which always checks 'allowChanges'

    //--------------------------------------------------------------------------------------

    /// <summary>The user implementation of the time history record TimeSpan implementation</summary>
    /// <remarks>This class provides a stand alone implementation of the time history record</remarks>

    [Guid("29995439-7B74-4e9d-B00B-779C9F39F395"),
    ClassInterface(ClassInterfaceType.None)]

    public class TimeHistoryRecordTimeSpanUser : 
                                 TimeHistoryRecordUser,
                                 ITimeHistoryRecordTimeSpan
    {
        // Member variables
        //-----------------
        protected TimeSpan val;

        public override object Value
        {
            get
            {
                return val;
            }
            set
            {
                // Converts first and then goes through ValueTimeSpan, so the allowChanges check
                // still applies.
                ValueTimeSpan = ParameterUtil.ValueToTimeSpan(value);
            }
        }

        public override TimeSpan ValueTimeSpan
        {
            get
            {
                return val;
            }
            set
            {
                // Snapshots of deleted library records are created with allowChanges false and
                // throw here.
                if (!allowChanges)
                    throw new NotSupportedException("TimeHistoryRecordTimeSpanUser.ValueTimeSpan - cannot change property");
                val = value;
            }
        }

        // ITimeHistoryRecordTimeSpan
        #region ITimeHistoryRecordTimeSpan implementations

        TimeSpan ITimeHistoryRecordTimeSpan.Value
        {
            get
            {
                return val;
            }
            set
            {
                SetValue(value);
            }
        }

        #endregion ITimeHistoryRecordTimeSpan implementations

        // Internal functionality
        //-----------------------

        /// <summary>Sets the information in this record - used by the library only</summary>
        /// <param name="rec">The source of the information - from this library</param>

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            // The cast throws unless the source is a TimeHistoryRecordTimeSpan.
            TimeHistoryRecordTimeSpan rec2 = (TimeHistoryRecordTimeSpan)rec;
            // An undefined source is skipped, because ValueTimeSpan would throw without an
            // undefined value. val then stays TimeSpan.Zero.
            if (!undefined)
                val = rec2.ValueTimeSpan;
        }

        //----------------------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------------------

        /// <summary>Default Constructor</summary>

        public TimeHistoryRecordTimeSpanUser()
        {
        }

        /// <summary>Constructor - unsigned dateTimeZone, timeDelta etc</summary>
        /// <param name="dateTimeZone">The time stamp of this record</param>
        /// <param name="value">The value of this record</param>
        /// <param name="undefined">A indication of whether the value has been defined or not</param>
        /// <param name="dataBreak">A indication of whether a data break has occurred at this record</param>
        /// <param name="userObject">A cloneable user specific object associated with this record</param>

        public TimeHistoryRecordTimeSpanUser(DateTimeZone dateTimeZone,
                                          TimeSpan value, bool undefined, bool dataBreak, object userObject)
                        : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            // The value is kept even if undefined is true; readers must check the flag.
            val = value;
        }

        /// <summary>
        /// A hidden constructor used internally
        /// </summary>
        /// <param name="allowChanges">The setting for allowChanges</param>
        
        internal TimeHistoryRecordTimeSpanUser(bool allowChanges)
                        : base(allowChanges)
        {
        }

    }
}
