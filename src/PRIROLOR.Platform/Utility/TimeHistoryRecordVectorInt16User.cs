using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
    // NOTE: Not all Property methods check for 'allowChanges' - this is because either there are no direct
    // changes to the record data or it overrides the function with a call to the implementation library
    // which always checks 'allowChanges'

    //--------------------------------------------------------------------------------------

    /// <summary>The user implementation of the time history record VectorInt16 implementation</summary>
    /// <remarks>This class provides a stand alone implementation of the time history record</remarks>

    [Guid("2934278F-F7CE-47a4-B826-2345EE5C8F62"),
    ClassInterface(ClassInterfaceType.None)]

    public class TimeHistoryRecordVectorInt16User : 
                                 TimeHistoryRecordUser,
                                 ITimeHistoryRecordVectorInt16
    {
        // Member variables
        //-----------------
        protected Int16[] val;

        public override object Value
        {
            get
            {
                return val;
            }
            set
            {
                // A direct cast, so a non-Int16[] value throws; null passes through to SetValue.
                SetValue((Int16[])value);
            }
        }

        public override void SetValue(Int16[] value)
        {
            // Snapshots of deleted library records refuse every edit.
            if (!allowChanges)
                throw new NotSupportedException("TimeHistoryRecordVectorInt16User.SetValue - cannot change value");

            if (value == null)
            {
                val = value;
                return;
            }

            // Special case copies while we can
            if (val != null && val.Length == value.Length)
            {
                // When the lengths match, the existing array is overwritten in place, so
                // references already handed out see the new values.
                System.Array.Copy(value, 0, val, 0, value.Length);
                return;
            }

            // Otherwise a clone is stored, so the caller's array is never shared with the record.
            val = (Int16[])value.Clone();
        }

        // ITimeHistoryRecordVectorInt16
        #region ITimeHistoryRecordVectorInt16 implementations

        Int16[] ITimeHistoryRecordVectorInt16.Value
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

        #endregion ITimeHistoryRecordVectorInt16 implementations

        // Internal functionality
        //-----------------------

        /// <summary>Sets the information in this record - used by the library only</summary>
        /// <param name="rec">The source of the information - from this library</param>

        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            // The source is cast to the interface, whose getter returns the live array of the
            // library record.
            ITimeHistoryRecordVectorInt16 rec2 = (ITimeHistoryRecordVectorInt16)rec;
            // This is read only for a defined source. The array is cloned, so the snapshot and the
            // source do not share it.
            if (!undefined)
                val = (rec2.Value == null) ? null : (Int16[])rec2.Value.Clone();
        }

        //----------------------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------------------

        /// <summary>Default Constructor</summary>

        public TimeHistoryRecordVectorInt16User()
        {
        }

        /// <summary>Constructor - unsigned dateTimeZone, timeDelta etc</summary>
        /// <param name="dateTimeZone">The time stamp of this record</param>
        /// <param name="value">The value of this record</param>
        /// <param name="undefined">A indication of whether the value has been defined or not</param>
        /// <param name="dataBreak">A indication of whether a data break has occurred at this record</param>
        /// <param name="userObject">A cloneable user specific object associated with this record</param>

        public TimeHistoryRecordVectorInt16User(DateTimeZone dateTimeZone,
                                          Int16[] value, bool undefined, bool dataBreak, object userObject)
                        : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            // A null value stays null; any other value is cloned so that the record owns its
            // array.
            if (value == null)
            {
                val = value;
                return;
            }

            val = (Int16[])value.Clone();
        }

        /// <summary>
        /// A hidden constructor used internally
        /// </summary>
        /// <param name="allowChanges">The setting for allowChanges</param>
        
        internal TimeHistoryRecordVectorInt16User(bool allowChanges)
                        : base(allowChanges)
        {
        }

    }
}
