using System;
using System.Xml;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Time history record that supports time history Parameter of type 'Int[]' i.e vector of Int32's.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [Serializable]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("CB0F42E1-7A12-483f-B0B8-AAFD53BE9850")]
    internal class TimeHistoryRecordVectorInt32 : TimeHistoryRecord, ITimeHistoryRecordVectorInt32
    {
        #region Private Constant Data members
        /// <summary>
        /// Byte width of one Int32, used to turn an element count into the byte count
        /// Buffer.BlockCopy expects, e.g. 5 elements give 20 bytes.
        /// </summary>
        private static readonly int sizeValue = Marshal.SizeOf((Int32)0);
        #endregion Private Constant Data members

        private const string versionTimeHistoryRecordVectorInt32 = "1";

        #region private Variables
        private Int32[] val;
        #endregion private Variables

        #region ICloneable Members
        /// <summary>
        /// Explicit interface implementation of IBKCloneable.Clone.
        /// </summary>
        /// <returns>Clone of time history record.</returns>
        public override object Clone()
        {
            CheckValid();
            return new TimeHistoryRecordVectorInt32(this);
        }
        #endregion ICloneable Members

        #region IBKSerialize Members
        /// <summary>
        /// GetObjectData - for serialization - explicit IBKSerialize implementation.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Stored under the key "Value"; the serialization constructor reads the same key back,
            // so the two must change together.
            info.AddValue("Value", val);
        }
        #endregion IBKSerialize Members

        #region IBKXmlSerializable Members
        /// <summary>
        /// BKXmlSerialize - Explicit IBKXmlSerializable implementation.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            base.BKXmlSerialize(xmlTextWriter);
            // Written after the base fields; the XmlReader constructor reads in the same order,
            // base first and then this element.
            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value", ParameterUtil.typeVectorInt32, val);
        }
        #endregion IBKXmlSerializable Members

        #region object overrides
        /// <summary>
        /// Determine whether this time history record is equal in value to the specified object.  This functions checks to see if the State Param is same instance or object is of type TimeHistoryRecordVectorInt32 and all data members have the same value.   
        /// </summary>
        /// <param name="obj">Object to compare to</param>
        /// <returns>True if equal, false if not equal</returns>
        public override bool Equals(object obj)
        {
            // A null or a different type returns false.
            TimeHistoryRecordVectorInt32 timeHistoryRecordVectorInt32 = obj as TimeHistoryRecordVectorInt32;
            if (timeHistoryRecordVectorInt32 == null) { return false; }
            if (!(base.Equals(obj))) { return false; }

            // Element-wise comparison: two records holding distinct arrays with the same numbers
            // are equal, e.g. {1,2} and {1,2}.
            int len = this.val.Length;
            if (len != timeHistoryRecordVectorInt32.val.Length) { return false; }
            for (int ix = 0; ix < len; ix++)
            {
                if (this.val[ix] != timeHistoryRecordVectorInt32.val[ix]) { return false; }
            }

            return true;
        }
        /// <summary>
        /// GetHashCode override
        /// </summary>
        /// <returns>Hash code of this time history item.</returns>
        public override int GetHashCode()
        {
            // Only the time stamp feeds the hash, so records equal by value always share a hash
            // code even though their arrays are compared element by element.
            return this.dateTimeZone.GetHashCode();
        }
        #endregion object overrides

        #region ITimeHistoryRecord public members
        /// <summary>
        /// Get/Set the value of the time history record. The setter casts the Int32[] and assigns it to the time history record.
        /// Updating the value to this time history record will advance the state of the parameter to UpdatedAfterUndefined.
        /// </summary>
        /// <value>Value of time history recrod</value>
        /// <threadsafety static="true" instance="false"/>
        public override object Value
        {
            get
            {
                CheckValid();
                // An undefined record hands out the parameter's undefined value, which must itself
                // be an Int32[]; otherwise reading fails rather than returning a stale array.
                if (undefined)
                {
                    if (param.UndefinedValue != null && param.UndefinedValue is Int32[])
                    {
                        return (Int32[])param.UndefinedValue;
                    }
                    else
                    {
                        throw new InvalidOperationException("TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
                    }
                }
                return val;
            }
            set
            {
                // Null is rejected here, although SetValue itself accepts null and clears the
                // array.
                if (value == null)
                {
                    throw new ArgumentNullException("Value", "TimeHistoryRecordVectorInt32.Value cannot be 'null'");
                }

                CheckValid();
                // A value that is not an Int32[] fails at this cast with an invalid cast error.
                SetValue((Int32[])value);
            }
        }
        #endregion ITimeHistoryRecord public members

        #region Internal Members
        /// <summary>
        /// Get/Set the value of the time history recod (Int32[] type). The setter casts the Int32[] and assigns it to the data member of the time history record.
        /// </summary>
        /// <value>Value of time history record</value>
        /// <threadsafety static="true" instance="false"/>
        public override void SetValue(Int32[] value)
        {
            CheckValid();
            // Check access for "Virtual" time history value property
            if ((param.Access & ParameterAccess.ReadWrite) == 0)
            {
                throw new InvalidOperationException("TimeHistoryRecordVectorInt32.Value - property cannot be changed");
            }

            // Validate the value is legal and within allowable values according to parameter settings
            if (param.Validating && !param.Validate(value))
            {
                throw new ArgumentOutOfRangeException("New value: " + value + " for parameter: " + param.Name + " is not valid");
            }

            // check if value changed
            if (!param.AlwaysUpdate && undefined == false && val == value && val != null && value != null && val.Length == value.Length)
            {
                int len = val.Length;
                bool equal = true;
                for (int ix = 0; ix < len; ix++)
                {
                    if (val[ix] != value[ix])
                    {
                        equal = false;
                        break;
                    }
                }
                if (equal) { return; }
            }

            // Call Parameter Changing event
            bool propertyEventCalled = false;
            if (param.Validating && !param.ignoreEvents)
            {
                // A true result from the changing handler cancels the update before anything is
                // stored.
                if (this.OnChanging(ParameterTimeHistoryChange.EntryValue, value))
                {
                    return;
                }

                // If this time History record is the last time history record in the array of records then call the Parameter OnChange event
                propertyEventCalled = param.GetUserIndex(indexInternal) == (param.NumberEntries - 1);
                if (propertyEventCalled && param.OnBeforeChange(ParameterChange.Value, value)) { return; }
            }

            // Update value without copying if possible.
            if (value == null)
            {
                val = null;
            }
            else if (val == null || val.Length != value.Length)
            {
                val = (Int32[])value.Clone();
            }
            else
            {
                // Same length: the existing array is overwritten in place, so anyone holding the
                // array from the getter sees the new numbers.
                Buffer.BlockCopy(value, 0, val, 0, val.Length * sizeValue);
            }
            // Cleared only after the value is stored, so a rejected or cancelled update leaves the
            // record undefined.
            undefined = false;

            // Call parameter post-change events
            if (!param.ignoreEvents)
            {
                OnChanged(ParameterTimeHistoryChange.EntryValue); // notify any time history event consumers of parameter value change
                // The parameter's after-change event fires only when its before-change event fired
                // for this same update.
                if (propertyEventCalled)
                {
                    param.OnAfterChange(ParameterChange.Value, value);
                }
            }
        }

        /// <summary>
        /// ITimeHistoryRecordVectorInt32 get/set Value member
        /// </summary>
        /// <threadsafety static="true" instance="false"/>
        Int32[] ITimeHistoryRecordVectorInt32.Value
        {
            // Returns the stored array itself, unlike Value, which gives the undefined value for
            // an undefined record.
            get { CheckValid(); return val; }
            set { SetValue(value); }
        } 
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public TimeHistoryRecordVectorInt32() { }
        /// <summary>
        /// Time history record constructor.
        /// </summary>
        /// <param name="param">Time History Parameter that will 'Own' this record</param>
        /// <param name="indexInternal">An index to locate this data in the Time History Parameter array of time history records i.e. 'SortedRecords'</param>
        public TimeHistoryRecordVectorInt32(ParameterTimeHistoryVectorInt32 param, int indexInternal)
            : base(param, indexInternal)
        {
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="obj">Time history record object to copy from.</param>
        public TimeHistoryRecordVectorInt32(TimeHistoryRecordVectorInt32 obj)
            : base(obj)
        {
            // Deep copy, so the clone and the source never share an array.
            this.val = obj.val == null ? null : (Int32[])obj.val.Clone();
        }
        /// <summary>
        /// Serialize constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TimeHistoryRecordVectorInt32(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.val = (Int32[])info.GetValue("Value", typeof(Int32[]));
        }
        /// <summary>
        /// XmlReader constructor
        /// </summary>
        /// <param name="xmlReader"></param>
        public TimeHistoryRecordVectorInt32(BKXmlTextReader xmlReader)
            : base(xmlReader)
        {
            this.val = (Int32[])BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value", ParameterUtil.typeVectorInt32);
        }

        /// <summary>
        /// Create a TimeHistoryRecordVectorInt32User object and copy over all the data from this TimeHistoryRecord.  Note - Clone() is typed and returns the most derived TimeHistoryRecord, whilst CreateDeletedRecord() is part of the ITimeHistoryRecord interface and returns the base ITimeHistoryRecord class)
        /// </summary>
        /// <returns>ITimeHistoryRecord - a TimeHistoryRecordUser object - TimeHistoryRecordVectorInt32User</returns>
        internal override ITimeHistoryRecord CreateDeletedRecord()
        {
            // Created with changes disallowed, so any later SetValue on the detached copy throws
            // NotSupportedException.
            ITimeHistoryRecordVectorInt32 timeHistoryRecordUser = new TimeHistoryRecordVectorInt32User(false); // do not allow changes, for safety
            // Copy over data...
            ((TimeHistoryRecordUser)timeHistoryRecordUser).SetInfo(this);
            return timeHistoryRecordUser;
        }
        #endregion
    }
}
