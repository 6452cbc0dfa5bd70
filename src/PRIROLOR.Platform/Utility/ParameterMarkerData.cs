using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Xml.Serialization;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// The <see cref="ParameterMarkerData"/> provides implements a <see cref="ICloneable"/> <see cref="IParameterMarkerData"/> and
	/// provides funtionality to store, compare, copy, xml serialize and serialize.
	/// </summary>
	[Serializable]
	[Guid("4FB9D2A1-CB4C-47e9-81D1-51701DBD9BF1")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ParameterMarkerData : IParameterMarkerData, ICloneable, ISerializable, IBKXmlSerializable, IFormattable
	{
        
		#region Constants
        /// <summary>
        /// Unused by the shown serializers. GetObjectData writes no version entry.
        /// </summary>
        private const string versionParameterMarkerData = "1";
		#endregion
		#region Fields
        /// <summary>
        /// Handlers and the record link are NonSerialized, so a binary copy comes back with no
        /// subscribers and no record.
        /// </summary>
        [NonSerialized] private ParameterEventHandler changed;
        [NonSerialized] private ParameterBeforeChangeEventHandler changing;
		private DateTimeZone startTime;
		private DateTimeZone endTime;
        [NonSerialized] private TimeHistoryRecordMarker record;
        #endregion
		#region Properties
        #region IParameterMarkerData Members


        /// <summary>
        /// This event is fired after the time-marker is changed.
        /// </summary>
        public event ParameterEventHandler Changed
        {
            // Synchronized locks on this instance, which makes adding and removing handlers safe
            // across threads.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                changed += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                changed -= value;
            }
        }

        /// <summary>
        /// This event is fired before a change to this instance is made.
        /// </summary>
        public event ParameterBeforeChangeEventHandler Changing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                changing += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                changing -= value;
            }
        }

        #endregion

		#endregion
		#region Methods
        /// <summary>
        /// Returns a new <see cref="ParameterMarkerData"/> object with the same values as this one.
        /// </summary>
        /// <returns>Returns a new <see cref="ParameterMarkerData"/> object with the same values as this one.</returns>
        /// <remarks>
        /// <para>
        /// <b>Note:</b> Be aware that Clone does not copy events handlers, e.g. the event 'OnChanged' will not be cloned.
        /// This way the parameter-value must be changed (and event fired) using standard methods.
        /// If you need to clone an object including event handlers, please use BinaryFormatter.BinarySerialize.
        /// </para>
        /// <code>object clonedObject = BinarySerializer.BinaryDeserialize(BinarySerializer.BinarySerialize(myObject));</code>
        /// </remarks>
        /// <seealso cref="ICloneable"/>
        /// <seealso cref="PRIROLOR.Platform.Utility.BinarySerializer.BinarySerialize"/>
        /// <seealso cref="PRIROLOR.Platform.Utility.BinarySerializer.BinaryDeserialize"/>
        public virtual object Clone()
        {
            return new ParameterMarkerData( this );
        }

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data. </param>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        public virtual void GetObjectData( SerializationInfo info, StreamingContext context)
        {
            // Converts to DateTime when writing, and the deserializing constructor reads a
            // DateTime back. Both sides have to stay compatible.
            info.AddValue( "StartTime", (DateTime) startTime );
            info.AddValue( "EndTime", (DateTime) endTime );
        }

        /// <summary>
        /// Serializes the specified XmlTextWriter.
        /// </summary>
        /// <param name="xmlTextWriter">The XmlTextWriter.</param>
        public virtual void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "StartTime", typeof(DateTimeZone), startTime);
            BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "EndTime", typeof(DateTimeZone), endTime);
        }

        /// <summary>
        /// Formats a string.
        /// </summary>
        /// <param name="format">String format controlling the return value output</param>
        /// <param name="formatProvider">Object defining how the output-string will be formatted</param>
        /// <returns>
        ///   <para>A formatted string, e.g. "01-Jan-2001 → 10-Mar-2001"</para>
        /// </returns>
        /// <seealso cref="IFormattable"/>
        /// <seealso cref="DateTimeZone.ToString"/>
        public virtual string ToString( string format, IFormatProvider formatProvider )
        {
            if ( format == null ) format = "G";
            string retVal;
            // Stored MinValue and MaxValue are sentinels for an open end. An open range prints as
            // "-∞ → ∞".
            if (startTime == null || startTime.DateTime == DateTime.MinValue) 
                retVal = "-∞"; 
            else 
                retVal = startTime.ToString( format, formatProvider );            
            retVal += " → ";
            if (endTime == null || endTime.DateTime == DateTime.MaxValue) 
                retVal += "∞"; 
            else 
                retVal += endTime.ToString( format, formatProvider );
            return retVal;
        }

		#endregion

		#region Equals and GetHashCode

		/// <summary>
		/// Checks if two ParameterValues are equal
		/// </summary>
		/// <param name="obj">Value object to compare with</param>
		/// <returns>True if the 2 ParameterValues are identical</returns>
		public override bool Equals( object obj )
		{
			ParameterMarkerData param = obj as ParameterMarkerData;
			if ( param == null ) return false;
			// Compares the raw fields. A null field and a MinValue/MaxValue sentinel both read as
			// null through the properties, yet they are not equal here.
			if ( ! Object.Equals(startTime, param.startTime) ) return false;
			if ( ! Object.Equals(endTime, param.endTime) ) return false;
			return true;
		}

		/// <summary>
		/// Get hash code for the ParameterMarkerData object. The hash code is the hash
		/// code of the start time.
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode()
		{
            if (startTime == null)
            {
                DateTime targetVariable = DateTime.MinValue;
                // A null start hashes like a MinValue start, which keeps it consistent with the
                // open-start sentinel.
                return targetVariable.GetHashCode();
            }
            return startTime.GetHashCode();
		}
		#endregion

		#region Parameter specific


		/// <summary>
		/// Gets or sets (with events) the <see cref="ParameterMarkerData"/> start-time (<i>null</i> eqals no start time).
		/// </summary>
        /// <exception cref="ArgumentException">Value to be set is greater than <see cref="ParameterMarkerData.EndTime"/></exception>
		public virtual DateTimeZone StartTime 
		{
			get
			{
                // The stored MinValue sentinel is shown to callers as null, meaning no start time.
                if (startTime != null && startTime.DateTime == DateTime.MinValue) return null;
				return startTime;
			}
			set
			{
                if( ! Object.Equals(startTime, value) )
				{
                    // Equal start and end are allowed. An open (null) end is stored as MaxValue,
                    // so any start passes this check.
                    if (value != null && endTime != null && value.DateTime > endTime.DateTime)
                    {
                        // Thrown before any event fires, so the Changing handlers never see an
                        // invalid range.
                        throw new ArgumentException(String.Format("ParameterMarkerData.StartTime - New 'StartTime' (value: '{0}') must be before (or equal to) 'EndTime' (value '{1}')", value.ToString(), endTime.ToString()));
                    }
                    SetStartTime(value);
				}
			}
		}

        /// <summary>
		/// Gets or sets (with events) the <see cref="ParameterMarkerData"/> end-time (<i>null</i> eqals no end time).
        /// </summary>
        /// <exception cref="ArgumentException">Value to be set is smaller than <see cref="ParameterMarkerData.StartTime"/></exception>
		public virtual DateTimeZone EndTime 
		{
			get
			{
                // The stored MaxValue sentinel is shown to callers as null, meaning no end time.
                if (endTime != null && endTime.DateTime == DateTime.MaxValue) return null;
				return endTime;
			}
			set
			{
                // Object.Equals relies on DateTimeZone.Equals, so setting the same value again
                // fires no events.
                if( ! Object.Equals(endTime, value) )
				{
                    if (startTime != null && value != null && startTime.DateTime > value.DateTime)
                    {
                        throw new ArgumentException(String.Format("ParameterMarkerData.EndTime - New 'EndTime' (value: '{0}') must be after (or equal to) 'StartTime' (value '{1}')", value.ToString(), startTime.ToString()));
                    }
				    SetEndTime(value);
				}
			}
		}

        /// <summary>
        /// Clears the contents of the <see cref="ParameterMarkerData"/>.
        /// </summary>
        /// <remarks>
        /// Set the <see cref="ParameterMarkerData"/> to start at an undefined <see cref="ParameterMarkerData.StartTime"/> and to end at an undefined <see cref="ParameterMarkerData.EndTime"/>.
        /// </remarks>
        public virtual void Clear()
        {
            // Bypasses the range checks. Each half raises its own Changing/Changed pair, and
            // either half can be vetoed on its own.
            SetStartTime(null);
            SetEndTime(null);
        }
		#endregion

		#region Construction and copy construction and serialization constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public ParameterMarkerData() 
		{
            this.startTime = null;
            this.endTime = null;
            this.record = null;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="startTime">The <see cref="ParameterMarkerData"/>, | &lt; set start <see cref="DateTimeZone"/></param>
		/// <param name="endTime">The <see cref="ParameterMarkerData"/>, set end <see cref="DateTimeZone"/> | &gt;</param>
        public ParameterMarkerData(DateTimeZone startTime, DateTimeZone endTime) 
		{
            if (startTime != null && endTime != null && startTime.DateTime > endTime.DateTime)
            {
                throw new ArgumentException(String.Format("ParameterMarkerData constructor - 'startTime' (value: '{0}') must be before (or equal to) 'endTime' (value '{1}')", startTime.ToString(), endTime.ToString()));
            }
			// The arguments are cloned so later changes to the caller's objects cannot move this
			// marker.
			if ( startTime != null ) this.startTime =  (DateTimeZone) startTime.Clone();
			if ( endTime != null ) this.endTime =  (DateTimeZone) endTime.Clone();
            this.record = null;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="obj">The object to copy</param>
		/// <exception cref="System.ArgumentNullException">If the object to copy from (<i>obj</i>) is <i>null</i></exception>
		public ParameterMarkerData(ParameterMarkerData obj)
		{
			// The event handlers and the record are not copied; only the two times are.
			if (obj == null) throw new ArgumentNullException("obj", "ParameterMarkerData copy constructor - the object to be copied must not be 'null'");
            if (obj.startTime != null) startTime = (DateTimeZone)obj.startTime.Clone();
            if (obj.endTime != null) endTime = (DateTimeZone)obj.endTime.Clone();
            this.record = null;
		}

        /// <summary>
        /// Constructor for SerializationInfo
        /// </summary>
        /// <param name="info">The SerializationInfo</param>
        /// <param name="context">The StreamingContext</param>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        /// <seealso cref="GetObjectData"/>
        public ParameterMarkerData(SerializationInfo info, StreamingContext context)
        {
            // The range check is skipped here, so deserialized data may have its start after its
            // end.
            startTime = new DateTimeZone(info.GetDateTime("StartTime"));
            endTime = new DateTimeZone(info.GetDateTime("EndTime"));
            this.record = null;
        }
                    
        /// <summary>
        /// Deserializes [into the specified XmlTextReader].
        /// </summary>
        /// <param name="xmlReader">The XmlReader.</param>
        public ParameterMarkerData(BKXmlTextReader xmlReader)
        {
            startTime = (DateTimeZone)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "StartTime", typeof(DateTimeZone));
            endTime = (DateTimeZone)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "EndTime", typeof(DateTimeZone));
            this.record = null;
        }

		#endregion

		#region Events

        /// <summary>
        /// Event fired on changing
        /// </summary>
        /// <param name="eventArgs">The event argument</param>
        /// <remarks>
        /// <para>
        /// You can prevent the change of the parameter by setting <i>eventHandlerArgument.Fail</i> to <i>true</i>.
        /// <i>eventHandlerArgument.OldValue</i> is the <see cref="ParameterMarkerData"/> object as it is before the change,
        /// and <i>eventHandlerArgument.NewValue</i> is the <see cref="ParameterMarkerData"/> object with the new values making the change.
        /// </para>
        /// </remarks>
        protected virtual void OnChanging(ParameterBeforeChangeEventArgs eventArgs)
        {
            if (changing == null) return;
            // Each handler is called in turn so the sequence can stop as soon as one sets Fail.
            Delegate[] delegateList = changing.GetInvocationList();
            int numDelegates = delegateList.Length;
            for (int invokeListIndex = 0; invokeListIndex < numDelegates; ++invokeListIndex)
            {
                try
                {
                    ParameterBeforeChangeEventHandler nextInList = (ParameterBeforeChangeEventHandler)delegateList[invokeListIndex];
                    nextInList(this, eventArgs);
                    // Once a handler vetoes, the handlers after it are not called.
                    if (eventArgs.Fail) break; // check if event raiser wants to abort
                }
                catch (Exception exception)
                {
                    string exceptionMessage = null;
                    // exceptionMessage is always null, so the message never includes any detail
                    // from the handler.
                    string message = String.Format("Error invoking 'Changing' event {0}for ParameterMarkerData", exceptionMessage != null ? exceptionMessage : "");
                    global::PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.WriteLine(message);
                    // A failing handler stops the change as a whole. The exception propagates out
                    // of the setter and the value stays unchanged.
                    throw new Exception(message, exception);
                }
            }
        }

        /// <summary>
        /// Invoke all event handlers on the event 'Changing'
        /// </summary>
        protected internal virtual bool OnChanging(DateTimeZone newStartTime, DateTimeZone newEndTime)
        {
            object newData = null;
            // The record is asked first. If it vetoes, the instance handlers are never called.
            if (record != null && !record.ignoreEvents)
            {
                // The proposed state is built lazily, at most once, and shared by the record and
                // the handlers.
                if (newData == null) newData = new ParameterMarkerData(newStartTime, newEndTime);
                if (record.OnChanging(ParameterTimeHistoryChange.EntryValue, newData)) return true;
            }
            if (this.changing != null)
            {
                if (newData == null) newData = new ParameterMarkerData(newStartTime, newEndTime);
                ParameterBeforeChangeEventArgs eventArgs = new ParameterBeforeChangeEventArgs(ParameterChange.Value, newData, false);
                OnChanging(eventArgs);
                // True means the change must be abandoned. The setters return without storing
                // anything or raising Changed.
                return eventArgs.Fail;
            }
            return false;
        }

        /// <summary>
        /// Invoke all event handlers on the event 'Changed'
        /// </summary>
        /// <param name="eventArgs">The event argument</param>
        protected virtual void OnChanged(ParameterEventArgs eventArgs)
        {
            if (this.changed != null)
            {
                try
                {
                    this.changed(this, eventArgs);
                }
                catch (Exception exception)
                {
                    string message = "Error invoking 'Changed' event for ParameterMarkerData";
                    global::PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.WriteLine(message);
                    throw new Exception(message, exception);
                }
            }
        }

        /// <summary>
        /// Invoke all event handlers on the event 'Changed'
        /// </summary>
        protected internal virtual void OnChanged()
        {
            // The record is notified before the instance subscribers.
            if (record != null && !record.ignoreEvents)
            {
                record.OnChanged(ParameterTimeHistoryChange.EntryValue);
            }
            if (this.changed != null)
            {
                OnChanged(new ParameterEventArgs(ParameterChange.Value));
            }
        }

		#endregion
        #region 'ParameterMarkerValue' specific Members (internal)

        /// <summary>
        /// Sets (with events) the end-time of the <see cref="ParameterMarkerData"/>.
        /// </summary>
        /// <param name="endTime">The new end time.</param>
        protected internal void SetEndTime(DateTimeZone endTime)
        {
            // The current start is passed with the proposed end, so listeners see the full range
            // as it would be after the change.
            if (OnChanging(startTime, endTime)) return;
            if (endTime == null)
            {
                // Null is stored as the MaxValue sentinel rather than as null, which keeps an
                // existing instance alive.
                if (this.endTime == null) this.endTime = new DateTimeZone(DateTime.MaxValue);
                else this.endTime.DateTime = DateTime.MaxValue;
            }
            else if (this.endTime == null) this.endTime = (DateTimeZone)endTime.Clone();
            else
            {
                // The values are copied into the existing object instead of replacing it, so the
                // stored reference never aliases the caller's argument.
                this.endTime.DateTime = endTime.DateTime;
                this.endTime.TimeZone = endTime.TimeZone;
                this.endTime.UseDaylightSaving = endTime.UseDaylightSaving;
            }
            OnChanged();
        }

        /// <summary>
        /// Sets (with events) the start-time of the <see cref="ParameterMarkerData"/>.
        /// </summary>
        /// <param name="startTime">The new start time.</param>
        protected internal void SetStartTime(DateTimeZone startTime)
        {
            // The parameter hides the field here, so the proposed start is paired with the current
            // end field.
            if (OnChanging(startTime, endTime)) return;
            if (startTime == null)
            {
                // Null is stored as the MinValue sentinel. The getter turns it back into null.
                if (this.startTime == null) this.startTime = new DateTimeZone(DateTime.MinValue);
                else this.startTime.DateTime = DateTime.MinValue;
            }
            else if (this.startTime == null) this.startTime = (DateTimeZone)startTime.Clone();
            else
            {
                this.startTime.DateTime = startTime.DateTime;
                this.startTime.TimeZone = startTime.TimeZone;
                this.startTime.UseDaylightSaving = startTime.UseDaylightSaving;
            }
            OnChanged();
        }

        /// <summary>
        /// Not serialized. It has to be set again after deserializing, cloning or copying.
        /// </summary>
        internal TimeHistoryRecordMarker TimeHistoryRecord
        {
            get
            {
                return record;
            }
            set
            {
                record = value;
            }
        }

        #endregion
    }
}
