using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    // NOTE: Not all Property methods check for 'allowChanges' - this is because either there are no direct
    // changes to the record data or it overrides the function with a call to the implementation library
    // which always checks 'allowChanges'

    //--------------------------------------------------------------------------------------

    /// <summary>The user implementation of the time history record marker implementation</summary>
    /// <remarks>This class provides a stand alone implementation of the time history record</remarks>

    [Guid("23F89533-F026-44be-A750-25676B5981B4"),
    ClassInterface(ClassInterfaceType.None)]

    public class TimeHistoryRecordMarkerUser : 
                                 TimeHistoryRecordUser,
                                 ITimeHistoryRecordMarker
    {
        // Member variables
        //-----------------
        protected IParameterMarkerData val;

        /// <summary>
        /// The setter casts directly, so a non-marker object throws InvalidCastException; null
        /// passes through to ValueMarker.
        /// </summary>
        public override object Value
        {
            get
            {
                return val;
            }
            set
            {
                ValueMarker = (IParameterMarkerData)value;
            }
        }

        public override IParameterMarkerData ValueMarker
        {
            get
            {
                return val;
            }
            set
            {
                // Deleted-record snapshots are built with allowChanges false and refuse every edit
                // here.
                if (!allowChanges)
                    throw new NotSupportedException("TimeHistoryRecordMarkerUser.ValueMarker - cannot change property");
                // Null is stored as is; it cannot be cloned.
                if (value == null)
                {
                    val = value;
                    return;
                }

                // A clone is stored so that the caller's marker and this record never share state.
                val = (IParameterMarkerData)((ICloneable)value).Clone();
            }
        }

        // ITimeHistoryRecordMarker
        #region ITimeHistoryRecordMarker implementations

        IParameterMarkerData ITimeHistoryRecordMarker.Value
        {
            get
            {
                return val;
            }
            set
            {
                // Routed through ValueMarker so that the allowChanges check and the cloning apply
                // to this setter.
                ValueMarker = value;
            }
        }
        #endregion ITimeHistoryRecordMarker implementations

        // Internal functionality
        //-----------------------

        /// <summary>Sets the information in this record - used by the library only</summary>
        /// <param name="rec">The source of the information - from this library</param>

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            // The cast throws unless the source is a TimeHistoryRecordMarker.
            TimeHistoryRecordMarker rec2 = (TimeHistoryRecordMarker)rec;
            // This is read only when the source is defined, because ValueMarker throws for an
            // undefined record with no undefined value. The clone separates the snapshot from the
            // live record.
            if (!undefined)
                val = (IParameterMarkerData)((ICloneable)rec2.ValueMarker).Clone();
        }

        //----------------------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------------------

        /// <summary>Default Constructor</summary>

        public TimeHistoryRecordMarkerUser()
        {
        }

        /// <summary>Constructor - unsigned dateTimeZone, timeDelta etc</summary>
        /// <param name="dateTimeZone">The time stamp of this record</param>
        /// <param name="value">The value of this record</param>
        /// <param name="undefined">A indication of whether the value has been defined or not</param>
        /// <param name="dataBreak">A indication of whether a data break has occurred at this record</param>
        /// <param name="userObject">A cloneable user specific object associated with this record</param>

        public TimeHistoryRecordMarkerUser(DateTimeZone dateTimeZone,
                                          IParameterMarkerData value, bool undefined, bool dataBreak, object userObject)
                        : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            // A null value is kept as null; any other value is cloned, so the record owns its own
            // marker.
            if (value == null)
            {
                val = value;
                return;
            }

            val = (IParameterMarkerData)((ICloneable)value).Clone();
        }

        /// <summary>
        /// A hidden constructor used internally
        /// </summary>
        /// <param name="allowChanges">The setting for allowChanges</param>
        
        internal TimeHistoryRecordMarkerUser(bool allowChanges)
                        : base(allowChanges)
        {
        }

    }
}
