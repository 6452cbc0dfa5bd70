using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;

using PRIROLOR.Platform.Utility.DotNETExtensions.System;


namespace PRIROLOR.Platform.Utility {
    #region COM callable class

    /// <summary>
    /// A parameter defining a Date Time Zone parameter.
    /// </summary>
    [Serializable]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("25F2E7C5-52B6-4fab-8BFA-A022FCAA5079")]
    internal class ParameterDateTimeZone: Parameter<DateTimeZone>, IParameterDateTimeZone {

        #region fields

        private const String versionDateTimeZone = "1";

        // This boolean is set to true when the Value properties are set internally to prevent a value changed event being fired
        private bool ignoreEvents;

        #endregion

        #region IParameter<DateTimeZone>

        /// <summary>
        /// Clone this parameter
        /// </summary>
        /// <returns>A new instance of the parameter object</returns>
        public override object Clone() {
            return new ParameterDateTimeZone(this);
        }

        /// <summary>
        /// Get or sets the value of the parameter
        /// </summary>
        public override Object Value {
            get {
                return base.Value;
            }

            set {
                // verify that 'value' argument is not null
                if(value == null) {
                    throw ErrorUtility.NullArgument("value", "ParameterDateTimeZone.Value (set)");
                }

                // verify that 'value' object is of DateTimeZone, DateTime, bool
                Type valueType = value.GetType();

                if(valueType == ParameterUtil.typeDateTimeZone) {
                    SetValueT((DateTimeZone)ParameterUtil.ValueToDataType(DataType, value));
                } else if(valueType == ParameterUtil.typeDateTime) {
                    SetValue(ParameterUtil.ValueToDateTime(value));
                } else if(valueType == ParameterUtil.typeBoolean) {
                    SetValue(ParameterUtil.ValueToBoolean(value));
                } else {
                    throw ErrorUtility.Argument("{0} - cannot accept object of type: '{1}'", "ParameterDateTimeZone.Value (set)", valueType.FullName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Engineering unit of the parameter
        /// </summary>
        [Category("Value"), Description("The unit of the parameter values")]
        public override IUnit Unit {
            get {
                return base.Unit;
            }

            set {
                //
                // Check for invalid invocation
                //
                if(disposed) {
                    ObjectDisposed("ParameterDataTimeZone.Unit (set)");
                }


                //
                // Synchronization
                //
                bool hasLock = false;

                if(synchronized) {
                    hasLock = AcquireReadLock();
                }

                try {
                //
                // Error conditions

                //
                // Condition 1: Parameter can be changed
                //
                if((access & ParameterAccess.Write) == 0) {
                    ObjectNoChange("ParameterDataTimeZone.Unit (set)");
                }

                //
                // Method
                //

                //
                // Condition 2: unit has not changed
                //
                if(!alwaysUpdate && ReferenceEquals(valueDomain.Unit, value)) {
                    return;
                }

                //
                // Condition 3: Cannot have a custom value domain
                //
                throw ErrorUtility.InvalidOperation("{0} - unit cannot be changed for a DateTimeZone", "ParameterDataTimeZone.Unit (set)");

                //
                // Exit synchronization
                //
                } finally {
					if(synchronized) {
						ReleaseReadLock(hasLock);
					}
                }
            }
        }

        /// <summary>
        /// Set the DataTimeZone in a multi-threaded manner
        /// </summary>
        /// <param name="value">
        /// The new date to use for the current object.
        /// </param>
        public override void SetValue(DateTime value) {
            //
            // Check for invalid invocation
            //
            if(disposed) {
                ObjectDisposed("SetValue");
            }

            //
            // Synchronization
            //
            bool hasLock = false;
            LockCookie cookie = new LockCookie();

            if(synchronized) {
                hasLock = AcquireWriteLock(ref cookie);
            }

            try {
                //
                // Error conditions
                //

                //
                // Condition 1: Parameter can be set
                //
                if((access & ParameterAccess.Write) == 0) {
                    throw new InvalidOperationException("ParameterDateTimeZone.Value - property cannot be changed");
                }


                //
                // Access setting (load if needed)
                //
                if(IsSetting && !settingIsLoaded) {
                    ((ISetting)this).Load();
                }


                //
                // Method
                //

                //
                // Ensure parameters are valid
                //
                DateTimeZone newValue = new DateTimeZone(value, m_val.TimeZone, m_val.UseDaylightSaving);

                if(validating) {
                    if(!Validate(newValue)) {
                        throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
                    }
                }

                //
                // Condition 2: Check if same
                //
                if(!alwaysUpdate && !undefined && m_val.DateTime == value) {
                    return;
                }

                //
                // Fire OnBeforeChange
                //
                if(validating && OnBeforeChange(ParameterChange.Value, newValue)) {
                    return;
                }

                //
                // Set the variables and events
                //
                ignoreEvents = true;
                m_val.DateTime = value;
                ignoreEvents = false;

                defaulted = false;

                ClearUndefined();

                //
                // Write state back to the registry after the value has been changed
                //
                if(IsSetting) {
                    InternalUpdateIsDirty(false, m_val);
                }

            //
            // Exit the method
            //
            } finally {
                ignoreEvents = false;

                if(synchronized) {
                    ReleaseWriteLock(hasLock, ref cookie);
                }
            }

            //
            // Fire OnAfterChange
            //
            OnAfterChange(ParameterChange.Value, value);
        }

        /// <summary>
        /// Sets the time zone
        /// </summary>
        /// <param name="value">the new time zone</param>
        public override void SetValue(Int32 value) {
            //
            // Check for invalid invocation
            //
            if(disposed) {
                ObjectDisposed("SetValue");
            }

            //
            // Synchronization
            //
            bool hasLock = false;
            LockCookie cookie = new LockCookie();

            if(synchronized) {
                hasLock = AcquireWriteLock(ref cookie);
            }

            try {
                //
                // Error conditions
                //

                //
                // Condition 1: Parameter can be set
                //
                if((access & ParameterAccess.Write) == 0) {
                    throw new InvalidOperationException("ParameterDateTimeZone.Value - property cannot be changed");
                }


                //
                // Access setting (load if needed)
                //
                if(IsSetting && !settingIsLoaded) {
                    ((ISetting)this).Load();
                }


                //
                // Method
                //

                //
                // Ensure parameters are valid
                //
                BKTimeZone newTimeZone = BKTimeZone.GetTimeZoneByIndex(value);
                DateTimeZone newValue = new DateTimeZone(m_val.DateTime, newTimeZone, m_val.UseDaylightSaving);

                if(validating) {
                    if(!Validate(newValue)) {
                        throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
                    }
                }

                //
                // Condition 2: Check if same
                //
                if(!alwaysUpdate && !undefined && m_val.TimeZone.Index == value) {
                    return;
                }

                //
                // Fire OnBeforeChange
                //
                if(validating && OnBeforeChange(ParameterChange.Value, newValue)) {
                    return;
                }

                //
                // Set the variables and events
                //
                ignoreEvents = true;
                m_val.TimeZone = newTimeZone;
                ignoreEvents = false;

                defaulted = false;

                ClearUndefined();

                //
                // Write state back to the registry after the value has been changed
                //
                if(IsSetting) {
                    InternalUpdateIsDirty(false, m_val);
                }

            //
            // Exit the method
            //
            } finally {
                ignoreEvents = false;

                if(synchronized) {
                    ReleaseWriteLock(hasLock, ref cookie);
                }
            }

            //
            // Fire OnAfterChange
            //
            OnAfterChange(ParameterChange.Value, value);
        }

        /// <summary>
        /// Sets whether daylight saving is used
        /// </summary>
        /// <param name="value">whether daylight savings is on</param>
        public override void SetValue(Boolean value) {
            //
            // Check for invalid invocation
            //
            if(disposed) {
                ObjectDisposed("SetValue");
            }

            //
            // Synchronization
            //
            bool hasLock = false;
            LockCookie cookie = new LockCookie();

            if(synchronized) {
                hasLock = AcquireWriteLock(ref cookie);
            }

            try {
                //
                // Error conditions
                //

                //
                // Condition 1: Parameter can be set
                //
                if((access & ParameterAccess.Write) == 0) {
                    throw new InvalidOperationException("ParameterDateTimeZone.Value - property cannot be changed");
                }


                //
                // Access setting (load if needed)
                //
                if(IsSetting && !settingIsLoaded) {
                    ((ISetting)this).Load();
                }


                //
                // Method
                //

                //
                // Ensure parameters are valid
                //
                DateTimeZone newValue = new DateTimeZone(m_val.DateTime, m_val.TimeZone, value);

                if(validating) {
                    if(!Validate(newValue)) {
                        throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, Name));
                    }
                }

                //
                // Condition 2: Check if same
                //
                if(!alwaysUpdate && !undefined && m_val.UseDaylightSaving == value) {
                    return;
                }

                //
                // Fire OnBeforeChange
                //
                if(validating && OnBeforeChange(ParameterChange.Value, newValue)) {
                    return;
                }

                //
                // Set the variables and events
                //
                ignoreEvents = true;
                m_val.UseDaylightSaving = value;
                ignoreEvents = false;

                defaulted = false;

                ClearUndefined();

                //
                // Write state back to the registry after the value has been changed
                //
                if(IsSetting) {
                    InternalUpdateIsDirty(false, m_val);
                }

            //
            // Exit the method
            //
            } finally {
                ignoreEvents = false;

                if(synchronized) {
                    ReleaseWriteLock(hasLock, ref cookie);
                }
            }

            //
            // Fire OnAfterChange
            //
            OnAfterChange(ParameterChange.Value, value);
        }

        /// <summary>
        /// Gets or sets the value as a DateTime
        /// </summary>
        public override DateTime ValueDateTime {
            get {
                //
                // Check for invalid invocation
                //
                if(disposed) {
                    ObjectDisposed("ValueDateTime");
                }


                //
                // Synchronization
                //
                bool hasLock = false;

                if(synchronized) {
                    hasLock = AcquireReadLock();
                }

                try {
                    //
                    // Access setting (load if needed)
                    //
                    if(IsSetting && !settingIsLoaded) {
                        ((ISetting)this).Load();
                    }


                    //
                    // Return the value
                    //
                    if(!undefined) {
                        return m_val.DateTime;
                    }


                    //
                    // Condition: Defined undefined value
                    //
                    if(undefinedValue is DateTimeZone) {
                        return ((DateTimeZone)undefinedValue).DateTime;
                    }

                    //
                    // Error condition: Undefined value not defined
                    //
                    throw new InvalidOperationException("ParameterDateTimeZone.ValueDateTime - Parameter is undefined - cannot return value (no undefined value has been defined)");

                //
                // Exit Synchronization
                //
                } finally {
                    if(synchronized) {
                        ReleaseReadLock(hasLock);
                    }
                }
            }

            set {
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the value as a Int32
        /// </summary>
        public override Int32 ValueInt32 {
            get {
                //
                // Check for invalid invocation
                //
                if(disposed) {
                    ObjectDisposed("ValueInt32");
                }


                //
                // Synchronization
                //
                bool hasLock = false;

                if(synchronized) {
                    hasLock = AcquireReadLock();
                }

                try {
                    //
                    // Access setting (load if needed)
                    //
                    if(IsSetting && !settingIsLoaded) {
                        ((ISetting)this).Load();
                    }


                    //
                    // Return the value
                    //
                    if(!undefined) {
                        return m_val.TimeZone.Index;
                    }


                    //
                    // Condition: Defined undefined value
                    //
                    if(undefinedValue is DateTimeZone) {
                        return ((DateTimeZone)undefinedValue).TimeZone.Index;
                    }

                    //
                    // Error condition: Undefined value not defined
                    //
                    throw new InvalidOperationException("ParameterDateTimeZone.ValueInt32 - Parameter is undefined - cannot return value (no undefined value has been defined)");

                //
                // Exit Synchronization
                //
                } finally {
                    if(synchronized) {
                        ReleaseReadLock(hasLock);
                    }
                }
            }

            set {
                SetValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the value as a Boolean
        /// </summary>
        public override Boolean ValueBoolean {
            get {
                //
                // Check for invalid invocation
                //
                if(disposed) {
                    ObjectDisposed("ValueBoolean");
                }


                //
                // Synchronization
                //
                bool hasLock = false;

                if(synchronized) {
                    hasLock = AcquireReadLock();
                }

                try {
                    //
                    // Access setting (load if needed)
                    //
                    if(IsSetting && !settingIsLoaded) {
                        ((ISetting)this).Load();
                    }


                    //
                    // Return the value
                    //
                    if(!undefined) {
                        return m_val.UseDaylightSaving;
                    }


                    //
                    // Condition: Defined undefined value
                    //
                    if(undefinedValue is DateTimeZone) {
                        return ((DateTimeZone)undefinedValue).UseDaylightSaving;
                    }

                    //
                    // Error condition: Undefined value not defined
                    //
                    throw new InvalidOperationException("ParameterDateTimeZone.ValueBoolean - Parameter is undefined - cannot return value (no undefined value has been defined)");

                //
                // Exit Synchronization
                //
                } finally {
                    if(synchronized) {
                        ReleaseReadLock(hasLock);
                    }
                }
            }

            set {
                SetValue(value);
            }
        }

        /// <summary>
        /// Returns a binary representation of the parameter state.
        /// </summary>
        /// <returns>the binary representation</returns>
        public override byte[] ToBinary() {
            // 
            // Synchronization
            //
            bool hasLock = false;

            if(synchronized) {
                hasLock = AcquireReadLock();
            }

            try {

                //
                // Get the fixed part of the parameter (also, do some checking..)
                //
                DateTimeZone value = Undefined ? m_val : ((IParameter<DateTimeZone>)this).Value;

                byte[] array = new Byte[sizeValue];

                Array.Copy(BitConverter.GetBytes(value.DateTime.Ticks), 0, array, 0, 8);

                Array.Copy(BitConverter.GetBytes(value.TimeZone.Index), 0, array, 8, 4);

                array[sizeValue - 1] = (byte)(value.UseDaylightSaving ? 1 : 0);
                    

                return array;

                
            //
            // Exit Synchronization
            //
            } finally {
                if(synchronized) {
                    ReleaseReadLock(hasLock);
                }
            }
        }

        #endregion

        #region IParameterDateTimeZone

        /// <summary>
        /// Gets or sets the value that the parameter adopts when the parameter is undefined
        /// </summary>
        DateTimeZone IParameterDateTimeZone.UndefinedValue {
            get {
                return ((IParameter<DateTimeZone>)this).UndefinedValue;
            }
            set {
                ((IParameter<DateTimeZone>)this).UndefinedValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the value 
        /// </summary>
        DateTimeZone IParameterDateTimeZone.Value {
            get {
                return ((IParameter<DateTimeZone>)this).Value;
            }
            set {
                ((IParameter<DateTimeZone>)this).Value = value;
            }
        }

        #endregion
        
        #region constructors

        #region public
        public ParameterDateTimeZone()
            : base() {
        }

        public ParameterDateTimeZone(String name, IValueDomain valueDomain)
            : this(name, valueDomain, null) {
        }

        public ParameterDateTimeZone(String name, IValueDomain valueDomain, DateTimeZone defaultValue)
            : base(name, valueDomain) {
            //
            // Set the value domain's unit to 100 nanoseconds
            //
            valueDomain.Unit = ParameterUtil.Unit100ns;

            //
            // Set the default value
            //
            DefaultValue = defaultValue != null ? (DateTimeZone)defaultValue.Clone() : null;

            m_val = defaultValue != null ? (DateTimeZone)defaultValue.Clone() : new DateTimeZone(DateTime.UtcNow, BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive);


            //
            // Register the events
            //
            ValueEventsOverride(true);
        }

        public ParameterDateTimeZone(ParameterDateTimeZone par)
            : base(par) {

            //
            // Remove the event handlers
            //
            ValueEventsOverride(false);

            m_val = (DateTimeZone)((DateTimeZone)par.m_val).Clone(); 

            //
            // Write state back to original parameter after any update
            //
            if(IsSetting) {
                InternalUpdateIsDirty(undefined, m_val);
            }

            //
            // Repeat the event handlers
            //
            ValueEventsOverride(true);
        }
        #endregion

        #region protected

        public ParameterDateTimeZone(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        public ParameterDateTimeZone(BKXmlTextReader xmlReader)
            : base(xmlReader) {
		}		
        
        #endregion

        #endregion // constructors

        #region Contract methods

        #region AssignValueOverride

        /// <summary>
        /// Assigns the new value.
        /// </summary> 
        protected override void AssignValueOverride(DateTimeZone value) {
            // save
            bool prevIgnoreEvents = ignoreEvents;

            ignoreEvents = true;

            // assign
            try {
                if(m_val == null) {
                    m_val = (DateTimeZone) value.Clone();
                } else {
                    m_val.DateTime = value.DateTime;
                    m_val.TimeZone = value.TimeZone;
                    m_val.UseDaylightSaving = value.UseDaylightSaving;
                }
            } finally {
                ignoreEvents = prevIgnoreEvents;
            }
        }

        #endregion

        #region FromBinaryOverride

        /// <summary>
        /// Sets the state of the object from the given binary array 
        /// </summary>
        /// <param name="array">the source binary array</param>
        /// <param name="offset">the offset within the binary array with which to start reading.</param>
        protected override void FromBinaryOverride(Byte[] array, ref Int32 offset) {
            //
            // Error conditions
            //

            // verify that 'array' is not 'null' and is of correct length
            if(array.Length < offset + sizeValue) {
                throw ErrorUtility.Argument("array", "{0} - 'array' argument must not be 'null', and must at least be of length {1} from offset: {2}", "ParameterDateTimeZone.FromBinaryOverride", sizeValue, offset);
            }

            //
            // Method
            //
            DateTime dateTime = new DateTime(BitConverter.ToInt64(array, offset));
            offset += sizeof(Int64);

            Int32 timeZoneIndex = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);

            Boolean useDaylightSaving = (array[offset] == 1);
            offset++;


            //
            // Get the time zone for the specified index
            //
            BKTimeZone timeZone = BKTimeZone.GetTimeZoneByIndex(timeZoneIndex);

            if(timeZone == null) {
                timeZone = BKTimeZone.CurrentTimeZone;
            }


            //
            // Create a datetimezone object to assign
            //
            InternalSetValue(new DateTimeZone(dateTime, timeZone, useDaylightSaving));
        }

        #endregion

        #region ValueEventsOverride

        /// <summary>
        /// Override the event handling
        /// </summary>
        /// <param name="register">boolean flag specifying whether to (un-)register the event handler</param>
        protected override void ValueEventsOverride(bool register) {
            if(m_val == null) {
                return;
            }

            if(register) {
                m_val.Changed += new ParameterEventHandler(Val_Changed);
                m_val.Changing += new ParameterBeforeChangeEventHandler(Val_Changing);
            } else {
                m_val.Changed -= new ParameterEventHandler(Val_Changed);
                m_val.Changing -= new ParameterBeforeChangeEventHandler(Val_Changing);
            }
        }

        #endregion

        #region InternalSetValue

        /// <summary>
        /// Provides an internal set value method that can be overridden to override the SetValue methods, call this method to avoid validity testing
        /// and to keep the modules thread-safe.
        /// </summary>
        /// <param name="value">the new value.</param>
        protected override void InternalSetValue(object value) {
            //
            // Check if the parameter is disposed
            //
            if(disposed) {
                ObjectDisposed("ParameterDateTimeZone.InternalSetValue");
            }


            //
            // synchronization
            //
            bool hasLock = false;
            LockCookie cookie = new LockCookie();

            if(synchronized) {
                hasLock = AcquireWriteLock(ref cookie);
            }

            try {
                //
                // Error conditions
                //

                // verify that 'value' argument is not 'null'
                if(value == null) {
                    throw ErrorUtility.NullArgument("value", "ParameterDateTimeZone.InternalSetValue");
                }


                // verify that 'value' argument is of valid datatype for this type of parameter
                Type valueType = value.GetType();

                if(valueType != ParameterUtil.typeDateTimeZone) {
                    throw ErrorUtility.Argument("value", "{0} - cannot accept object of type: '{1}'", "ParameterDateTimeZone.InternalSetValue", valueType.ToString());
                }


                // Cast the given value to DateTimeZone
                DateTimeZone dateTimeZoneValue = (DateTimeZone)value;


                //
                // Condition 2 (if validating): Method
                // - value is acceptable
                //
                if(validating && !Validate(value)) {
                    throw ErrorUtility.ArgumentRange("value", "{0} - New value: '{1}' for parameter: '{2}' is not valid", "ParameterDateTimeZone.InternalSetValue", dateTimeZoneValue.ToString(), Name);
                }


                //
                // Access setting (load if needed)
                //
                if(IsSetting && !settingIsLoaded) {
                    ((ISetting)this).Load();
                }


                //
                // Error condition: check if same
                //
                if(!alwaysUpdate && !undefined && object.Equals(m_val, value)) {
                    return;
                }


                //
                // Fire OnBeforeChange
                //
                if(validating && OnBeforeChange(ParameterChange.Value, value)) {
                    return;
                }


                //
                // Method
                //
                AssignValueOverride(dateTimeZoneValue);


                //
                // Set Variables
                //
                defaulted = false;

                ClearUndefined();


                //
                // Write state back to the registry after the value has been changed
                //
                if(IsSetting) {
                    InternalUpdateIsDirty(undefined, m_val);
                }


            //
            // Exit synchronization
            //
            } finally {
                ignoreEvents = false;

                if(synchronized) {
                    ReleaseWriteLock(hasLock, ref cookie);
                }
            }


            //
            // Fire OnAfterChange
            //
            OnAfterChange(ParameterChange.Value, value);
        }

        #endregion

        #endregion

        #region event handlers

        /// <summary>
        /// Event handler of value
        /// </summary>
        /// <param name="sender">the firer of the event</param>
        /// <param name="eventArgs">the parameter event arguments</param>
        private void Val_Changed(Object sender, ParameterEventArgs eventArgs) {
            if(ignoreEvents) {
                return;
            }

            OnAfterChange(eventArgs);
        }

        /// <summary>
        /// Event handler of value
        /// </summary>
        /// <param name="sender">the firer of the event</param>
        /// <param name="eventArgs">the parameter event arguments</param>
        private void Val_Changing(Object sender, ParameterBeforeChangeEventArgs eventArgs) {
            if(ignoreEvents) {
                return;
            }

            if(OnBeforeChange(ParameterChange.Value, eventArgs.NewValue)) {
                eventArgs.Fail = true;
            }
        }

        #endregion
    }

    #endregion // COM-Callable class
}
