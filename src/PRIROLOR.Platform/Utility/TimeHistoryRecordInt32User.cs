using System;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    // NOTE: Not all Property methods check for 'allowChanges' - this is because either there are no direct
    // changes to the record data or it overrides the function with a call to the implementation library
    // which always checks 'allowChanges'

    //--------------------------------------------------------------------------------------

    /// <summary>The user implementation of the time history record Int32 implementation</summary>
    /// <remarks>This class provides a stand alone implementation of the time history record</remarks>

    [Guid("302BF0B7-E8F4-425d-B6A4-7F2D072E874B"),
    ClassInterface(ClassInterfaceType.None)]

    public class TimeHistoryRecordInt32User : TimeHistoryRecordUser, ITimeHistoryRecordInt32
    {
        // Member variables
        //-----------------

        protected Int32 val;

        /// <summary>
        /// The untyped accessor converts through the Int32 path so that the allowChanges check in
        /// ValueInt32 applies to it as well.
        /// </summary>
        public override object Value
        {
            get
            {
                return val;
            }
            set
            {
                // ParameterUtil.ValueToInt32 does the conversion, so a caller may pass any value
                // it accepts, not only a boxed Int32.
                ValueInt32 = ParameterUtil.ValueToInt32(value);
            }
        }

        public override Int32 ValueInt32
        {
            get
            {
                return val;
            }
            set
            {
                // Records made by CreateDeletedRecord pass false here, so a snapshot of a deleted
                // library record stays read-only.
                if (!allowChanges)
                    throw new NotSupportedException("TimeHistoryRecordInt32User.ValueInt32 - cannot change property");
                val = value;
            }
        }

        // ITimeHistoryRecordInt32
        #region ITimeHistoryRecordInt32 implementations

        Int32 ITimeHistoryRecordInt32.Value
        {
            get
            {
                return val;
            }
            set
            {
                ValueInt32 = value;
            }
        }

        #endregion ITimeHistoryRecordInt32 implementations

        // Internal functionality
        //-----------------------

        /// <summary>Sets the information in this record - used by the library only</summary>
        /// <param name="rec">The source of the information - from this library</param>

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            // The cast throws InvalidCastException if the library passes a record of another type;
            // only Int32 records may be copied into this class.
            TimeHistoryRecordInt32 rec2 = (TimeHistoryRecordInt32)rec;
            // base.SetInfo runs first so that undefined already holds the source's state. An
            // undefined source leaves val at its default of 0 rather than reading ValueInt32,
            // which would throw when no undefined value is defined.
            if (!undefined)
                val = rec2.ValueInt32;
        }

        //----------------------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------------------

        /// <summary>Default Constructor</summary>

        public TimeHistoryRecordInt32User()
        {
        }

        /// <summary>Constructor - unsigned dateTimeZone, timeDelta etc</summary>
        /// <param name="dateTimeZone">The time stamp of this record</param>
        /// <param name="value">The value of this record</param>
        /// <param name="undefined">A indication of whether the value has been defined or not</param>
        /// <param name="dataBreak">A indication of whether a data break has occurred at this record</param>
        /// <param name="userObject">A cloneable user specific object associated with this record</param>

        public TimeHistoryRecordInt32User(DateTimeZone dateTimeZone,
                                          Int32 value, bool undefined, bool dataBreak, object userObject)
                        : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            // The value is stored even when undefined is true; the flag, not val, tells a reader
            // whether it is meaningful.
            val = value;
        }

        /// <summary>
        /// A hidden constructor used internally
        /// </summary>
        /// <param name="allowChanges">The setting for allowChanges</param>
        
        internal TimeHistoryRecordInt32User(bool allowChanges)
                        : base(allowChanges)
        {
        }

    }
}
