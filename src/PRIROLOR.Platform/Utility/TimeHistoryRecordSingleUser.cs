using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    // NOTE: Not all Property methods check for 'allowChanges' - this is because either there are no direct
    // changes to the record data or it overrides the function with a call to the implementation library
    // which always checks 'allowChanges'

    //--------------------------------------------------------------------------------------

    /// <summary>The user implementation of the time history record Single implementation</summary>
    /// <remarks>This class provides a stand alone implementation of the time history record</remarks>

    [Guid("A2CA5FA7-D94A-4a29-BBB5-4882769784DF"),
    ClassInterface(ClassInterfaceType.None)]

    public class TimeHistoryRecordSingleUser : 
                                 TimeHistoryRecordUser,
                                 ITimeHistoryRecordSingle
    {
        // Member variables
        //-----------------
        protected Single val;

        public override object Value
        {
            get
            {
                return val;
            }
            set
            {
                // The untyped accessor converts first and then goes through ValueSingle, so the
                // allowChanges check still applies.
                ValueSingle = ParameterUtil.ValueToSingle(value);
            }
        }

        public override Single ValueSingle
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
                    throw new NotSupportedException("TimeHistoryRecordSingleUser.ValueSingle - cannot change property");
                val = value;
            }
        }

        // ITimeHistoryRecordSingle
        #region ITimeHistoryRecordSingle implementations

        Single ITimeHistoryRecordSingle.Value
        {
            get
            {
                return val;
            }
            set
            {
                // Routed through SetValue, which is declared outside this file.
                SetValue(value);
            }
        }

        #endregion ITimeHistoryRecordSingle implementations

        // Internal functionality
        //-----------------------

        /// <summary>Sets the information in this record - used by the library only</summary>
        /// <param name="rec">The source of the information - from this library</param>

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            // The cast throws unless the source is a TimeHistoryRecordSingle.
            TimeHistoryRecordSingle rec2 = (TimeHistoryRecordSingle)rec;
            // An undefined source is skipped, because ValueSingle would throw when the parameter
            // has no undefined value. val then stays at 0.
            if (!undefined)
                val = rec2.ValueSingle;
        }

        //----------------------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------------------

        /// <summary>Default Constructor</summary>

        public TimeHistoryRecordSingleUser()
        {
        }

        /// <summary>Constructor - unsigned dateTimeZone, timeDelta etc</summary>
        /// <param name="dateTimeZone">The time stamp of this record</param>
        /// <param name="value">The value of this record</param>
        /// <param name="undefined">A indication of whether the value has been defined or not</param>
        /// <param name="dataBreak">A indication of whether a data break has occurred at this record</param>
        /// <param name="userObject">A cloneable user specific object associated with this record</param>

        public TimeHistoryRecordSingleUser(DateTimeZone dateTimeZone,
                                          Single value, bool undefined, bool dataBreak, object userObject)
                        : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            // The value is kept even if undefined is true; readers must check the flag.
            val = value;
        }

        /// <summary>
        /// A hidden constructor used internally
        /// </summary>
        /// <param name="allowChanges">The setting for allowChanges</param>
        
        internal TimeHistoryRecordSingleUser(bool allowChanges)
                        : base(allowChanges)
        {
        }

    }
}
