using System;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Time history record that supports time history Parameter of type 'Int32[]' i.e vector of Int32's.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [Guid("AE3552EC-0F25-422c-909E-862D5FC64D34")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TimeHistoryRecordVectorInt32User : TimeHistoryRecordUser, ITimeHistoryRecordVectorInt32
    {
        #region Variables
        /// <summary>
        /// time history record value
        /// </summary>
        protected Int32[] val;
        #endregion Variables

        #region public members

        /// <summary>
        /// Get/Set the value of the time history record - cast object to Int32[] and return value.  Only allow setting if allowChanges is true.
        /// Updating the value to this time history record will advance the state of the parameter to UpdatedAfterUndefined.
        /// </summary>
        /// <value>Value of time history record.</value>
        public override object Value
        {
            get
            {
                return val;
            }
            set
            {
                SetValue((Int32[])value);
            }
        }
        /// <summary>
        /// Get/Set the value of the time history record. The setter asigns it to the time history record if certain conditions are met.
        /// Updating the value to this time history record will advance the state of the parameter to UpdatedAfterUndefined.
        /// </summary>
        /// <value>Vector element of time history record.</value>
        public override void SetValue(Int32[] value)
        {
            // Records built with allowChanges false, such as copies of deleted entries, reject
            // every write.
            if (!allowChanges)
            {
                throw new NotSupportedException("TimeHistoryRecordVectorInt32User.SetValue - cannot change value");
            }
            else if (value == null)
            {
                this.val = value;
            }
            else if (this.val != null && this.val.Length == value.Length)
            {
                // Equal length: copied into the existing array, so references handed out earlier
                // see the change.
                Array.Copy(value, this.val, value.Length);
            }
            else
            {
                // Cloned so the record never keeps the caller's array.
                this.val = (Int32[])value.Clone();
            }
        }

        /// <summary>
        /// Explicit interface get/set - ITimeHistoryRecordVectorInt32
        /// </summary>
        /// <threadsafety static="true" instance="false"/>
        Int32[] ITimeHistoryRecordVectorInt32.Value
        {
            get { return val; }
            set { SetValue(value); }
        }

        #endregion

        #region internal members
        /// <summary>
        /// Initialise the state of this object from another.
        /// Note that this does not copy the attached parameter or index in the time history array.
        /// </summary>
        /// <param name="rec">Cloned or deserialized time history record.</param>
        internal override void SetInfo(TimeHistoryRecord rec)
        {
            base.SetInfo(rec);
            // The source must implement ITimeHistoryRecordVectorInt32, otherwise this cast throws.
            ITimeHistoryRecordVectorInt32 timeHistoryRecordUser = (ITimeHistoryRecordVectorInt32)rec;
            // Undefined source records leave val as it was; the value is only taken when defined.
            if (!(undefined))
            {
                // The array is cloned, so the copy and the source do not share it.
                Int32[] sourceVal = timeHistoryRecordUser.Value;
                val = (sourceVal == null) ? null : (Int32[])sourceVal.Clone();
            }
        }
        #endregion internal members

        #region Constructors and Destructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public TimeHistoryRecordVectorInt32User()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dateTimeZone"></param>
        /// <param name="value"></param>
        /// <param name="undefined"></param>
        /// <param name="dataBreak"></param>
        /// <param name="userObject"></param>
        public TimeHistoryRecordVectorInt32User(DateTimeZone dateTimeZone, Int32[] value, bool undefined, bool dataBreak, object userObject)
            : base(dateTimeZone, undefined, dataBreak, userObject)
        {
            if (value == null)
            {
                // Null is kept as null; any other array is cloned so the caller's later edits do
                // not reach this record.
                this.val = value;
            }
            else
            {
                this.val = (Int32[])value.Clone();
            }
        }

        /// <summary>
        /// Constructor using allowChanges
        /// </summary>
        /// <param name="allowChanges"></param>
        internal TimeHistoryRecordVectorInt32User(bool allowChanges)
            : base(allowChanges)
        {
        }
        #endregion
    }
}
