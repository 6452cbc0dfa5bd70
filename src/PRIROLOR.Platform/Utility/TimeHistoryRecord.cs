using System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	// Summary:
	//		Specializes the 'ITimeHistoryRecord' interface, and defines the .NET
	// 		serializable interface, used by the TimeHistoryParameter internals
	[Serializable]
	[System.Runtime.InteropServices.GuidAttribute("0069EC0D-F40B-41b6-9417-FB0289221D50")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	internal abstract class TimeHistoryRecord :
		ITimeHistoryRecord,
		ICloneable,
		System.Runtime.Serialization.ISerializable,
		IBKXmlSerializable
	{
		// Summary:
		//		Constant defining the version of the serialization saved
		private const string version = "1";

		#region Fields

		// Summary:
		//		Parameter change event, to be invoked after  the value of 
		// 		the parameter is changed
		private ParameterEventHandler r;

		// Summary:
		//		Parameter change event, to be invoked before the value of 
		// 		the parameter is changed
		private ParameterBeforeChangeEventHandler s;

		// Summary:
		//		The parameter value
		protected ParameterTimeHistory param;

		/// <summary>
		/// Time of this entry. It stays null until a time is first set; the Time getter then
		/// replaces null with DateTime.MinValue, so readers through Time never see null.
		/// </summary>
		protected DateTimeZone dateTimeZone;

		// Summary:
		//		Flag to indicate whether this time history value is undefined
		protected bool undefined;

		// Summary:
		//		Flag to indicate whether this time history entry represents a break
		//		in the time periods for which this history value is defined
		protected bool dataBreak;

		// Summary:
		//		Flag value to indicate whether this time history entry is valid 
		// 		(i.e. not deleted from the containing time history)
		protected bool valid;

		// Summary:
		//		Holds the index of the entry in the time history that this object
		// 		refers to
		protected int indexInternal;

		// Summary:
		//		The user defined object, which is associated with the value in the
		// 		time history entry
		protected object userObject;

		#endregion

		#region ICloneable Implementation

		/// <summary>
		/// Derived classes return a detached copy built with the copy constructor, so the copy has
		/// no parameter and an index of -1.
		/// </summary>
		public abstract object Clone();
		#endregion

		#region Abstract members

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value of this entry as an object
		public abstract object Value {
			// Getting and setting both go through the concrete type, which does the type
			// conversion, the validity check and the change events.
			get;
			// Every typed setter and SetValue overload in this class ends up here, so a derived
			// class only needs to handle the conversion once.
			set;
		}

		// Summary:
		//		Method, which creates a detached record holding the settings of this entry
		internal abstract ITimeHistoryRecord CreateDeletedRecord();
		#endregion

		#region Events
		// Summary:
		//		Event notifying any listeners that this object has changed, to allow them
		// 		to react as required. This event occurs at the end of the operation
		// Remarks:
		//		This is an application level event
		public event ParameterEventHandler Changed
		{
			// A synchronized accessor locks the whole instance while a handler is added, so
			// concurrent subscriptions cannot lose a delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { r += value; }

			// Removal takes the same instance lock as adding, so add and remove cannot interleave
			// on the delegate field.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { r -= value; }
		}

		// Summary:
		//		Event notifying any listeners that this object is about to change, to allow
		//		them to react as required. This event occurs at the start of the operation
		// Remarks:
		//		This is an application level event
		public event ParameterBeforeChangeEventHandler Changing
		{
			// Same locking as the Changed event; the before-change delegate is combined under the
			// instance lock.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { s += value; }

			// Removal takes the same instance lock as adding.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { s -= value; }
		}
		#endregion

		#region .NET Serialization interface implementation

		// Summary:
		//		 Serializes this object into the provided 'SerializationInfo' object, for .NET serialization, and
		//		 copying for .NET remoting
		// Parameters:
		//  info:
		//		SerializationInfo object to which this object is serialized
		//  context:
		//		StreamingContext object describing the context of the serialization
		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			// The version string is checked by the serialization constructor, which throws for
			// anything other than "1". Change both places together.
			info.AddValue("Version", version);
			// The key names written here must match the keys read back by the serialization
			// constructor. SerializationInfo looks values up by key, so their order does not
			// matter.
			info.AddValue("DateTimeZone", dateTimeZone, ParameterUtil.typeDateTimeZone);
			info.AddValue("Undefined", undefined);
			info.AddValue("DataBreak", dataBreak);
			info.AddValue("Valid", valid);
		}
		#endregion

		#region BKXmlSerialize Serialization

		// Summary:
		//		Uses an 'XmlTextWriter' object to serialize this object instance
		// Parameters:
		//  xmlTextWriter:
		//		XmlTextWriter object to which this object is serialized
		public virtual void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {
			// The XML reader constructor reads elements in sequence. The order Version,
			// DateTimeZone, Undefined, DataBreak, Valid must stay the same as the reading order,
			// and derived classes append their own elements after these.
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
			BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "DateTimeZone", ParameterUtil.typeDateTimeZone,
				dateTimeZone);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Undefined", undefined);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DataBreak", dataBreak);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Valid", valid);
		}
		#endregion

		#region Object Equality

		// Summary:
		//		Defines an equals method, which returns true if the specified IParameterData object
		//		is of the same type, and symbolically equal to the current object. For the time history
		//		entry, this checks the time and the valid flag
		// 
		// Returns:
		//
		//
		// Remarks:
		public override bool Equals(object obj) {
			// Cast object to be compared to this type
			TimeHistoryRecord castObj = (TimeHistoryRecord) obj;

			// Compare the times
			if (!Object.Equals(dateTimeZone, castObj.dateTimeZone))
				// Not equal
				return false;

			// Compare the undefined flags
			if (undefined != castObj.undefined)
				// Not equal
				return false;

			// Compare the data break flags
			if (dataBreak != castObj.dataBreak)
				// Not equal
				return false;

			// Compare the 'valid' flags
			if (valid != castObj.valid)
				// Not equal
				return false;

			// They match
			return true;
		}

		// Summary:
		//		This operator returns the .NET hash code for this object
		// 
		// Returns:
		// 		Returns the .NET hash code for this object
		// 
		// Remarks:
		// 		Gets the hash code
		public override int GetHashCode() {
			// The Time getter runs CheckValid, so hashing a deleted or detached record throws. It
			// also turns a null time into DateTime.MinValue first. Equals compares the time too,
			// so records that are equal share a hash.
			return Time.GetHashCode();
		}
		#endregion
		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets whether this time history entry represents a data break
		public virtual bool DataBreak {
			// Reading is refused for a deleted record or one not attached to a time history.
			get {
				// Check the entry is valid
				CheckValid();

				// Return value
				return dataBreak;
			}

			// A setter call that leaves the flag unchanged returns before any event. The veto only
			// runs while the parameter is validating, but Changed is raised either way.
			set {
				// Check the entry is valid
				CheckValid();

				// Check if the value is changing
				if (dataBreak == value)
					// Its not
					return;

				// See if we are currently allowing validation
				if (param.Validating) {
					// We are validating
					if (OnChanging(ParameterTimeHistoryChange.EntryDataBreak, (bool) value))
						// The change is blocked
						return;
				}

				// Set the value
				dataBreak = value;

				// We want to notify the world that this part has changed
				OnChanged(ParameterTimeHistoryChange.EntryDataBreak);
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets the index of this entry
		public virtual int Index {
			// Unlike the other members, this does not throw for a deleted or detached record; it
			// returns -1 instead.
			get {
				// See if this is a valid entry
				if (!valid || (0 > indexInternal))
					// Return that it was not found
					return -1;

				// Return the user specified index
				return param.GetUserIndex(indexInternal);
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the time the parameter is defined
		public virtual DateTimeZone Time {
			// The time is stored as a field here, so after this first read the record holds
			// DateTime.MinValue rather than null.
			get {
				// Check the entry is valid
				CheckValid();

				// See if the time is not set
				if (null == dateTimeZone)
					// Set it to its default
					dateTimeZone = (DateTimeZone)DateTime.MinValue;

				// Return time
				return dateTimeZone;
			}

			// Null is rejected here as well as in SetTime. This call always asks for ordering
			// validation against the neighbouring entries.
			set {
				// See if the user has provided a 'null' date-time
				if (null == value)
					// Throw an argument null exception
					throw new System.ArgumentNullException("Time", "TimeHistoryRecord.Time - the new 'Time' value must not be 'null'");

				// Set the time
				SetTime(value, true);
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets whether or not the value of the
		// 		time history entry is defined
		public virtual bool Undefined {
			// Reading is refused for a deleted or detached record.
			get {
				// Check the entry is valid
				CheckValid();

				// Return value
				return undefined;
			}

			// Same pattern as DataBreak: a call that changes nothing returns early, a veto is
			// possible only while validating, and Changed always follows a real change.
			set {
				// Check the entry is valid
				CheckValid();

				// Check if the value is changing
				if (undefined == value)
					// Its not
					return;

				// See if we are currently allowing validation
				if (param.Validating) {
					// We are validating
					if (OnChanging(ParameterTimeHistoryChange.EntryUndefined, (bool) value))
						// The change is blocked
						return;
				}

				// Set the value
				undefined = value;

				// We want to notify the world that this part has changed
				OnChanged(ParameterTimeHistoryChange.EntryUndefined);
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the user defined object
		// 		associated with this entry
		public virtual object UserObject {
			// Reading is refused for a deleted or detached record.
			get {
				// Check the entry is valid
				CheckValid();

				// Return the user object
				return userObject;
			}

			// The no-change check compares references, so an equal but distinct object still
			// counts as a change and raises events.
			set {
				// Check the entry is valid
				CheckValid();

				// Check if the value is changing
				if (userObject == value)
					// Its not
					return;

				// See if we are currently allowing validation
				if (param.Validating) {
					// We are validating
					if (OnChanging(ParameterTimeHistoryChange.EntryUserObject, value))
						// The change is blocked
						return;
				}

				// Set the new user object
				userObject = value;

				// We want to notify the world that this part has changed
				OnChanged(ParameterTimeHistoryChange.EntryUserObject);
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'bool'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'bool', then its value
		// 		is instead converted to a 'bool'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'bool' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual bool ValueBoolean {
			get {
				// This unboxes, which needs the exact stored type. For example, if Value holds a
				// boxed bool, ValueInt32 throws InvalidCastException instead of converting.
				return (bool) Value;
			}
			set {
				// The setter boxes the value and hands it to Value, so conversion and validation
				// are left to the concrete type.
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'short'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'short', then its value
		// 		is instead converted to a 'short'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'short' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual short ValueInt16 {
			get {
				// An exact-type unbox: a stored int is not read as a short here.
				return (short) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as an 'int'
		// Remarks:
		// 		If the value of the parameter currently held is not an 'int', then its value
		// 		is instead converted to an 'int'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'int' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual int ValueInt32 {
			get {
				// An exact-type unbox: a stored short or double throws InvalidCastException.
				return (int) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'DateTime'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'DateTime', then its value
		// 		is instead converted to a 'DateTime'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'DateTime' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual DateTime ValueDateTime {
			get {
				// An exact-type unbox of the object returned by Value.
				return (DateTime) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'DateTimeZone'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'DateTimeZone', then its value
		// 		is instead converted to a 'DateTimeZone'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'DataTimeZone' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual DateTimeZone ValueDateTimeZone {
			get {
				// This is a reference cast, so the object returned by Value must be a DateTimeZone
				// or derive from it.
				return (DateTimeZone) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'float'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'float', then its value
		// 		is instead converted to a 'float'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'float' extracted here is via an object's 'Value' property to protect
		// 		against information loss in the event that when the object's 'Value' property was set the value being set
		// 		could not be converted to the parameter's descriptor type
		public virtual float ValueSingle {
			get {
				// An exact-type unbox: a stored double is not narrowed to float; the cast throws
				// instead.
				return (float) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'double'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'double', then its value
		// 		is instead converted to a 'double'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'double' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual double ValueDouble {
			get {
				// An exact-type unbox: a stored float or int throws InvalidCastException.
				return (double) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'TimeSpan'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'TimeSpan', then its value
		// 		is instead converted to a 'TimeSpan'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'TimeSpan' extracted here is via an object's 'Value' property to protect
		// 		against information loss in the event that when the object's 'Value' property was set the value being set
		// 		could not be converted to the parameter's descriptor type
		public virtual TimeSpan ValueTimeSpan {
			get {
				// Cast and return parameter value
				return (TimeSpan) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as an 'IParameterMarkerData' object
		// Remarks:
		// 		If the value of the parameter currently held is not a 'IParameterMarkerData', then its value
		// 		is instead converted to an 'IParameterMarkerData'. This conversion will either succeed, or
		// 		an 'InvalidCastException' exception will be thrown
		//
		// 		The 'IParameterMarkerData' extracted here is via an object's 'Value' property
		// 		to protect against information loss in the event that when the object's 'Value' property was set the value
		// 		being set could not be converted to the parameter's descriptor type
		public virtual IParameterMarkerData ValueMarker {
			get {
				// Cast and return parameter value
				return (IParameterMarkerData) Value;
			}
			set {
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which returns the value converted to a 'string' using the underlying
		// 		parameter's value domain. No formatting is applied to the conversion (i.e. the format is not specified)
		// Remarks:
		// 		This method works in a similar way to the '.NET' framework 'ToString' method
		public virtual string Text() {
			// Check that we have a valid value domain
			if (null == param)
				// Throw an exception indicating that an invalid token value type has been provided
				throw new System.InvalidOperationException("TimeHistoryRecord.Text - no IParameterTimeHistory instance associated with time history record; cannot convert value to text");

			// Check the entry is valid
			CheckValid();

			// Do we have a defined value
			if (!undefined)
				// Convert parameter value
				return param.ValueDomain.Text(Value);
			else {
				// Check for an undefined value
				if (null != param.UndefinedValue)
					// Convert undefined value
					return param.ValueDomain.Text(param.UndefinedValue);
				else
					// no undefined string
					return "";
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which returns the value converted to a 'string' using the underlying
		// 		parameter's value domain, using the specified format
		// Remarks:
		// 		The provided format should be a single character, which is then used to select the required format
		// 		from the appropriate format collection for the parameter's value type. If the provided format has
		// 		more than one character, then the first character is used to select the required format, and the
		// 		rest of the characters are passed in to the specified format.
		//
		// 		This method works in a similar way to the '.NET' framework 'ToString(string)' method
		public virtual string Text(string format) {
			// Check that we have a valid value domain
			if (null == param)
				// Throw an exception indicating that an invalid token value type has been provided
				throw new System.InvalidOperationException("TimeHistoryRecord.Text(string) - no IParameterTimeHistory instance associated with time history record; cannot convert value to text");

			// Check the entry is valid
			CheckValid();

			// Do we have a defined value
			if (!undefined)
				// Convert parameter value
				return param.ValueDomain.Format(format, Value);
			else {
				// Check for an undefined value
				if (null != param.UndefinedValue)
					// Convert undefined value
					return param.ValueDomain.Format(format, param.UndefinedValue);
				else
					// no undefined string
					return "";
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"boolean" value
		public virtual void SetValue(bool value) {
			// Every overload routes through Value, so a concrete type can override only the
			// overload for its own type and leave the rest to convert or reject.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"short" integer value
		public virtual void SetValue(short value) {
			// Boxed as a short; the concrete Value setter decides whether a short is accepted.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"integer" value
		public virtual void SetValue(int value) {
			// Boxed as an int and passed to Value.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"DateTime" value
		public virtual void SetValue(DateTime value) {
			// Boxed as a DateTime and passed to Value.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"DateTimeZone" value
		public virtual void SetValue(DateTimeZone value) {
			// Passed to Value by reference; no copy is made here.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"float" value
		public virtual void SetValue(float value) {
			// Boxed as a float and passed to Value.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"double" value
		public virtual void SetValue(double value) {
			// Boxed as a double and passed to Value.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"TimeSpan" value
		public virtual void SetValue(TimeSpan value) {
			// Boxed as a TimeSpan and passed to Value.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		short integer array value
		public virtual void SetValue(short[] value) {
			// The array reference is handed to Value as it is; no copy is made here.
			Value = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		integer array value
		public virtual void SetValue(int[] value) {
			// The array reference is handed to Value as it is; no copy is made here.
			Value = value;
		}
		#region Protected methods
		// Summary:
		//		(ProcessingParameterExtensions.Internal) Property, set or get the current index of this entry in the teim history
		protected internal int IndexInternal {
			// This is the storage index. Index maps it through GetUserIndex to the position in
			// time order, and the two can differ.
			get {
				return indexInternal;
			}
			set {
				// No range check is made. A negative value makes CheckValid throw, which is how
				// detached records are marked.
				indexInternal = value;
			}
		}

		// Summary:
		//		(ProcessingParameterExtensions.Internal) Property, which gets or sets whether this entry is valid (meaning that it has not
		//		been deleted from the containing time history)
		protected internal bool Valid {
			get {
				// Read without CheckValid, so the owning time history can inspect a record it has
				// already deleted.
				return valid;
			}
			set {
				// Setting false runs the ClearRecord hook, so a derived class can drop its data
				// when the entry is deleted. Setting true does not restore anything.
				valid = value;
				if (!value)
					ClearRecord();
			}
		}

		// Summary:
		//		Property, which stores the parameter this object is associated with
		protected internal ParameterTimeHistory Parameter {
			// This may be null for copies and deserialized records; members that use param assume
			// it is set.
			get {
				return param;
			}
			set {
				// Changing the parameter does not reset indexInternal, so the caller must keep the
				// two consistent.
				param = value;
			}
		}

		// Summary:
		//		This method checks whether this object is valid - meaning that it actually represents a real time
		//		history entry
		protected internal virtual bool CheckValid() {
			// Check valid flag
			if (!valid)
				// Not valid
				throw new System.InvalidOperationException("Cannot perform operations on this Time History record - it does not represent a valid time entry in the Time History");
			else if (indexInternal < 0)
				// Not part of a parameter
				throw new System.InvalidOperationException("Cannot perform operations on this Time History record - it isn't part of a Time History parameter");

			// Valid
			return true;
		}

		// Summary:
		//		Method to clear the information in this record, when it is invalidated
		protected internal virtual void ClearRecord() {
		}

		// Summary:
		//		This method sets the time of the current entry. In this routine, the object may
		//		have its time moved in order to maintain the overall time line in a consistent
		//		manner
		protected internal virtual void SetTime(DateTimeZone value, bool validate) {
			// Check the user hasn't provided a 'null' date and time zone
			if (null == value)
				throw new System.ArgumentNullException("value", "TimeHistoryRecord.SetTime - the new 'Time' value must not be 'null'");

			// Check entry is valid
			CheckValid();

			// Check whether the value is changing
			if (null != dateTimeZone && dateTimeZone.Equals(value)) {
				// No need to change
				return;
			}

			// Local variables holding the new start and end times of the parameter, if this entry is the first or last entry
			DateTimeZone startTime = null;
			// Start and end stay null unless this entry is first or last, so the parameter's
			// period is updated only at the ends of the time history.
			DateTimeZone endTime = null;

			// Before changing the 'Time', ensure that this entry stays in order relative to the previous entry
			// The previous entry
			int userIndex = param.GetUserIndex(indexInternal);
			// Neighbours are found by user order (userIndex plus or minus one), then mapped back
			// to storage through GetEntry.
			int prevEntry;
			TimeHistoryRecord prev, next;
			// Entry 0 has no previous neighbour. Its new time becomes the parameter's start time,
			// whether or not validation was requested.
			if (0 != userIndex) {
				// This entry is not the first entry
				if (validate) {
					// Get the previous entry
					prevEntry = param.GetEntry(userIndex - 1);
					// The neighbour's time is read through Time, so an unset neighbour time counts
					// as DateTime.MinValue.
					prev = param.InternalValues(prevEntry);

					// Check the new time
					if (param.AllowEqualTimes) {
						// Check whether the new time is now earlier than the previous entry
						if (-1 == DateTime.Compare(value.DateTime, prev.Time.DateTime)) {
							// Entry is now out of order
							throw new System.ArgumentException(String.Format("TimeHistoryRecord.Time - the new UTC DateTime: '{0}' of a Time History entry must be greater than or equal to the time: '{1}' of the previous Time History entry", value.DateTime.ToString("G"), prev.Time.DateTime.ToString("G")));
						}
					}
					else {
						// DateTime.Compare returns -1, 0 or 1. Without equal times the new time
						// must be strictly later: with the previous entry at 10:00, a new time of
						// 10:00 is rejected here but allowed in the branch above. Only the
						// DateTime part is compared, not the zone.
						if (1 != DateTime.Compare(value.DateTime, prev.Time.DateTime)) {
							// Entry is now out of order
							throw new System.ArgumentException(String.Format("TimeHistoryRecord.Time - the new UTC DateTime: '{0}' of a Time History entry must be greater than the time: '{1}' of the previous Time History entry", value.DateTime.ToString("G"), prev.Time.DateTime.ToString("G")));
						}
					}
				}
			}
			else {
				// Check whether the 'MinimumDateTime' value of the parameter is changing:
				// the new time becomes the 'StartTime' of the requested 'ParameterTimeHistory' period
				startTime = value;
			}

			// Detect if this is not the last entry
			int nextEntry;
			// With a single entry, userIndex 0 is both first and last, so both the start and the
			// end time are set.
			if (userIndex != (param.NumberEntries - 1)) {
				// This entry has a next entry
				if (validate) {
					// Get the next entry
					nextEntry = param.GetEntry(userIndex + 1);
					// The same ordering rule mirrored: a time equal to the next entry is allowed
					// only when equal times are allowed.
					next = param.InternalValues(nextEntry);

					// Check the new time
					if (param.AllowEqualTimes) {
						// Check whether the new time is now later than the next entry
						if (1 == DateTime.Compare(value.DateTime, next.Time.DateTime)) {
							// Entry is now out of order
							throw new System.ArgumentException(String.Format("TimeHistoryRecord.Time - the new UTC DateTime: '{0}' of a Time History entry must be less than or equal to the time: '{1}' of the next Time History entry", value.DateTime.ToString("G"), next.Time.DateTime.ToString("G")));
						}
					}
					else {
						// Check whether the new time is now later than (or equal to) the next entry
						if (-1 != DateTime.Compare(value.DateTime, next.Time.DateTime)) {
							// Entry is now out of order
							throw new System.ArgumentException(String.Format("TimeHistoryRecord.Time - the new UTC DateTime: '{0}' of a Time History entry must be less than than the time: '{1}' of the next Time History entry", value.DateTime.ToString("G"), next.Time.DateTime.ToString("G")));
						}
					}
				}
			}
			else {
				// Check whether the 'MaximumDateTime' value of the parameter is changing
				// the new time becomes the 'EndTime' parameter of the requested 'ParameterTimeHistory' period
				endTime = value;
			}

			// See if we are currently allowing validation
			if (param.Validating) {
				// We are validating
				if (OnChanging(ParameterTimeHistoryChange.EntryTime, (System.Object) value))
					// Validation has failed
					return;
			}

			// Set the new time
			if (null == dateTimeZone) {
				// Create and set 'Time' by clone of the new value
				dateTimeZone = (DateTimeZone) ((ICloneable) value).Clone();
			}
			else {
				// Update the existing 'Time'
				dateTimeZone.DateTime = value.DateTime;
				// Updating in place keeps the same DateTimeZone instance, so anyone holding a
				// reference from Time sees the new time. The fields are copied rather than the
				// reference, so later changes to the caller's value do not leak in.
				dateTimeZone.TimeZone = value.TimeZone;
				// The new time is committed before Changed is raised and before the parameter's
				// start and end times are updated, so handlers already see the new time while the
				// parameter's period still holds the old one.
				dateTimeZone.UseDaylightSaving = value.UseDaylightSaving;
			}

			// We want to notify the world that the time has changed
			OnChanged(ParameterTimeHistoryChange.EntryTime);

			// See if the entry was the first entry
			if (null != startTime)
				// Set the new 'StartTime'
				param.SetStartTime(startTime);

			// See if the entry was the last entry
			if (null != endTime)
				// Set the new 'EndTime'
				param.SetEndTime(endTime);
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Leaves param null, indexInternal 0 and valid false, so CheckValid throws until the
		/// record is set up.
		/// </summary>
		public TimeHistoryRecord()
		{ }

		// Summary:
		//		Constructor, which constructs an empty time history entry object
		// Parameters:
		//	param:
		//		ParameterTimeHistory containing this time history value
		//	indexInternal:
		//		Index of this value within the time history
		public TimeHistoryRecord(ParameterTimeHistory param, int indexInternal) {
			// Check that a valid 'ParameterTimeHistory' parameter has been provided
			if (null == param)
				// Not specified correctly
				throw new ArgumentNullException("param", "TimeHistoryRecord constructor - the 'param' must not be 'null'");

			// Set the parameter
			this.param = param;

			// Default settings
			dateTimeZone = null;
			// A new record starts undefined and marked as a data break, so an entry that was never
			// filled in reads as a gap.
			undefined = true;
			// valid is false until the owning time history marks the entry as valid; until then
			// every checked member throws.
			dataBreak = true;

			// Default value is invalid
			valid = false;

			// Set internal index
			this.indexInternal = indexInternal;
		}

		// Summary:
		//		Copy constructor, used to initialize an object (for example when making a copy of an object)
		//		from another object of the same type
		// Parameters:
		//   obj:
		//		Object to use for initialization
		public TimeHistoryRecord(TimeHistoryRecord obj) {
			// Check that an object containing the settings to use for the copy has been provided
			if (null == obj)
				// Not specified correctly
				throw new ArgumentNullException("obj", "TimeHistoryRecord copy constructor - the object to be copied must not be 'null'");

			// Copy the settings from the provided object
			// Set parameter
			param = null;

			// Create and set 'Time' parameter
			ICloneable tmpTime = obj.Time;
			// obj.Time runs CheckValid on the source, so only a valid, attached record can be
			// copied. The time is cloned so the copy does not share it with the source.
			if (null != tmpTime)
				dateTimeZone = (DateTimeZone) tmpTime.Clone();

			// Copy remaining settings
			undefined = obj.Undefined;
			// These getters also check the source's validity. Note that the copy reads the
			// source's undefined and data break flags but not its user object.
			dataBreak = obj.DataBreak;
			// valid is copied, but indexInternal becomes -1, so CheckValid on the copy still
			// throws. The copy keeps the data but cannot be used through the checked members.
			valid = obj.valid;

			// Set internal index to that not belonging to a parameter
			indexInternal = -1;
		}

		// Summary:
		//		.NET Serialization Constructor, which de-serializes this object from the specified 'SerializationInfo' object, for
		//		both .NET serialization, and copying for .NET remoting
		// Parameters:
		//  info:
		//		SerializationInfo that contains the serialized object data 
		//  context:
		//		StreamingContext describing the context of the serialization
		public TimeHistoryRecord(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			// Check the Version number
			if ("1" == info.GetString("Version")) {
				// Set the parameter property
				param = null;

				// Extract the serialized info
				dateTimeZone = (DateTimeZone) info.GetValue("DateTimeZone", ParameterUtil.typeDateTimeZone);
				// Values are looked up by key, so the order of these reads does not matter for
				// .NET serialization.
				undefined = info.GetBoolean("Undefined");
				dataBreak = info.GetBoolean("DataBreak");
				// The deserialized record has no parameter and an index of -1, so it is detached
				// even when Valid is true.
				valid = info.GetBoolean("Valid");

				// Set internal index to that not belonging to a parameter
				indexInternal = -1;
			}
			else
				// The version number has changed
				throw new SerializationException("Cannot .NET de-serialize 'TimeHistoryRecord' object - expected version: " + version + ", serialized data has version: " + info.GetString("Version"));
		}

		// Summary:
		//		IBKXmlSerializable Serialization Constructor, which de-serializes this object from the specified
		//		'BKXmlTextReader' object, for .NET serialization and/or copying remoting
		// Parameters:
		//  xmlReader:
		//		BKXmlTextReader that contains the serialized object data 
		public TimeHistoryRecord(BKXmlTextReader xmlReader) {
			// Check the Version number
			string versionS = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
			// The version is compared by value, since string == compares contents. Any version
			// other than "1" throws SerializationException.
			if ("1" == versionS) {
				// Set the parameter property
				param = null;

				// Extract the serialized info
				dateTimeZone = (DateTimeZone) BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "DateTimeZone", ParameterUtil.typeDateTimeZone);
				// These reads must follow the order the elements were written in BKXmlSerialize.
				undefined = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Undefined");
				dataBreak = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "DataBreak");
				// The record is left without a parameter and with an index of -1, the same as
				// after .NET deserialization.
				valid = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Valid");

				// Set internal index to that not belonging to a parameter
				indexInternal = -1;
			}
			else
				// The version number has changed
				throw new SerializationException("Cannot IBKXmlSerializable de-serialize 'TimeHistoryRecord' object - expected version: " + version + ", serialized data has version: " + versionS);
		}
		#endregion
		#region OnChanging and OnChanged event processing
		// Summary:
		//		This event may be invoked, before the Time History is about to change
		// Parameters:
		//		eventArgs:
		// 		The Time History event arguments, which identify the nature of the
		// 		about to occur change
		protected virtual void OnChanging(ParameterBeforeChangeEventArgs eventArgs) {
			// Handlers are invoked one at a time rather than as one multicast call, so the first
			// handler that sets Fail stops the later handlers from being called.
			if (null != s) {
				// Process the registered methods. When one invokes the 'Fail' method, no more
				// should be invoked
				Delegate[] invocationList = s.GetInvocationList();
				// The invocation list is taken as a snapshot, so handlers added or removed during
				// the loop do not affect this pass.
				int invocationCount = invocationList.Length;
				// Handlers run in the order they were subscribed.
				for (int index = 0; index < invocationCount; ++index) {
					// An exception from one handler ends the loop; the remaining handlers are not
					// called.
					try {
						// Invoke the event handler
						((ParameterBeforeChangeEventHandler) invocationList[index])(this, eventArgs);

						// See if this event has failed
						if (eventArgs.Fail)
							// Not allowed
							break;
					} catch (System.Exception e) {
						// stackTrace is never assigned, so the message holds only the fixed text.
						string stackTrace = null;

						// Keep this trace message
						string message = String.Format("Error invoking 'Changing' event {0}for TimeHistoryRecord", (null != stackTrace ? stackTrace : ""));
						// The message is traced before the exception is thrown, so it is logged
						// even if a caller swallows the exception. The original exception is kept
						// as the inner exception.
						DotNETExtensions.System.Diagnostics.Trace.WriteLine(message);

						// Rethrow the exception
						throw new System.Exception(message, e);
					}
				}
			}
		}

		// Summary:
		//		This method may be invoked, before the Time History entry value is about to change
		// Parameters:
		//		part:
		//		The change type that may occur in the Time History entry
		// Returns:
		//		'true' indicates that the change has been disallowed
		protected internal virtual bool OnChanging(ParameterTimeHistoryChange part, object newValue) {
			// Check parameter is allowing events, or has an event listener registered
			if (param.ignoreEvents && (null == s))
				// Yes
				return false;

			// Create the change event argument
			ParameterTimeHistoryBeforeChangeEventArgs eventArgs = new ParameterTimeHistoryBeforeChangeEventArgs(ParameterChange.None, newValue, false, part, param.GetUserIndex(indexInternal), 0);

			// Before allowing derived classes the opportunity to process the validation, let the parameter
			// process the event
			if (!param.ignoreEvents) {
				// Invoke the event
				param.OnBeforeChange(eventArgs);

				// Check if failed
				if (eventArgs.Fail)
					// The parameter fails this operation
					return true;
			}

			// See if anyone has registered for the event
			if (null != s) {
				// Process the event
				OnChanging(eventArgs);

				// Return whether or not to allow the change
				return eventArgs.Fail;
			}
			else
				// Event is allowed to continue
				return false;
		}

		// Summary:
		//		This method may be invoked when the Time History entry has changed value
		// Parameters:
		//		eventArgs:
		// 		The Time History entry event arguments, which identify the
		// 		change that occurred
		protected virtual void OnChanged(ParameterEventArgs eventArgs) {
			// Check for and send event to any event handler listening to this object
			if (null != r) {
				// Process the event
				try {
					// Invoke the event
					r(this, eventArgs);
				} catch (Exception e) {
					// Keep this trace message
					string message = "Error invoking 'Changed' event for TimeHistoryRecord";
					// The message is traced before rethrowing, with the handler's exception kept
					// as the inner exception.
					DotNETExtensions.System.Diagnostics.Trace.WriteLine(message);

					// Rethrow the exception
					throw new System.Exception(message, e);
				}
			}
		}

		// Summary:
		//		This method may be invoked when the Time History entry has changed value
		// Parameters:
		//		part:
		//		The change type that may have occurred in the Time History entry
		protected internal virtual void OnChanged(ParameterTimeHistoryChange part) {
			// Check parameter is allowing events, or has an event listener registered
			if (param.ignoreEvents && (null == r))
				// No; no need to create event object
				return;

			// Create change event argument
			ParameterTimeHistoryEventArgs eventArgs = new ParameterTimeHistoryEventArgs((ParameterChange) ParameterChange.None, part, param.GetUserIndex(indexInternal), 0);

			// Before allowing the derived classes the opportunity to process the event, let the parameter
			// process the event
			if (!param.ignoreEvents)
				// Invoke the event
				param.OnAfterChange(eventArgs);

			// See if anyone has registered for the event
			if (null != r) {
				// Process the event
				OnChanged(eventArgs);
			}
		}
		#endregion
	}

	// Summary:
	//		Specializes the 'TimeHistoryRecord' class, for the boolean type
	[Serializable]
	[System.Runtime.InteropServices.GuidAttribute("0BAD2692-4623-48b0-BDCF-5D3C19C8C423")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	internal class TimeHistoryRecordBoolean :
		TimeHistoryRecord,
		ITimeHistoryRecordBoolean
	{
		// Summary:
		//		Constant defining the version of the serialization saved
		private const string versionTimeHistoryRecordBoolean = "1";

		// Summary:
		//		Holds the value being stored
		private bool val;

		#region ICloneable Implementation
		// Summary:
		//		Creates a new object that is a copy of the current instance
		// Returns:
		//		A new object that is a copy of this instance
		public override object Clone() {
			// Check validity of this time history record entry
			CheckValid();

			// Create and return a copy of the parameter
			return new TimeHistoryRecordBoolean(this);
		}
		#endregion

		#region .NET Serialization Interface

		// Summary:
		//		Override of the '.NET' framework 'GetObjectData' method
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			// First allow parameter to add info
			base.GetObjectData(info, context);

			// Add local member value
			info.AddValue("Value", val);
		}
		#endregion

		#region BKXmlSerialize Serialization

		// Summary:
		//		Uses an 'XmlTextWriter' object to serialize this object instance
		// Parameters:
		//  xmlTextWriter:
		//		XmlTextWriter object to which this object is serialized
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {
			// First allow parameter to add info
			base.BKXmlSerialize(xmlTextWriter);

			// Add local member value
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Value", val);
		}
		#endregion

		#region Object Equality

		// Summary:
		//		Defines an equals method, which returns true if the specified ITimeHistoryRecord object
		//		is of the same type, and symbolically equal to the current object.
		// 
		// Returns:
		//
		//
		// Remarks:
		public override bool Equals(object obj) {
			// Cast compared object; another type is not equal
			TimeHistoryRecordBoolean castObj = obj as TimeHistoryRecordBoolean;
			if (castObj == null)
				return false;

			// Allow base class to check its matching elements
			if (!base.Equals(obj))
				// Not equal
				return false;

			// Check on the local value
			if (val != castObj.val)
				// Not equal
				return false;

			// They match
			return true;
		}

		// Summary:
		//		This operator returns the .NET hash code for this object
		// 
		// Returns:
		// 		Returns the .NET hash code for this object
		// 
		// Remarks:
		// 		Gets the hash code
		public override int GetHashCode() {
			// This reads the field directly and skips CheckValid, unlike the base class, which
			// reads it through Time.
			return dateTimeZone.GetHashCode();
		}
		#endregion

		#region ITimeHistoryRecord Implementation

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the parameter value
		// Remarks:
		//		Setting the value converts it to a 'bool' and applies it via 'SetValue'. A 'null' value
		//		is rejected. If the parameter's 'Access' property does not include 'Access.Write' then an
		//		exception will be thrown when attempting to set the value
		public override object Value {
			// Returns the stored value even when the entry is undefined. ValueBoolean returns the
			// parameter's undefined value instead.
			get {
				// Check validity of this time history record entry
				CheckValid();

				// Return the value
				return val;
			}

			// Null is rejected before conversion. ValueToBoolean converts other types, so the
			// strict checks and events happen in SetValue(bool).
			set {
				// Check user has not passed a 'null' value
				if (null == value)
					// Throw an exception
					throw new System.ArgumentNullException("Value", "TimeHistoryRecordBoolean.Value cannot be 'null'");

				// Check validity of this time history record entry
				CheckValid();

				// Convert and set the new value
				SetValue(ParameterUtil.ValueToBoolean(value));
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'bool'
		// Remarks:
		// 		This is the strongly typed equivalent of the 'Value' property. When the entry is undefined,
		// 		the parameter's undefined value is returned if it is a 'bool', otherwise an exception is thrown
		public override bool ValueBoolean {
			// An undefined entry yields the parameter's UndefinedValue only if that is a bool;
			// otherwise this throws instead of returning the stale stored value.
			get {
				// Check validity of this time history record entry
				CheckValid();

				// Return value if defined
				if (!undefined)
					// Return the value
					return val;
				else {
					// Check for a valid undefined value
					if (param.UndefinedValue is System.Boolean)
						// Return the undefined value
						return (bool) param.UndefinedValue;
					else
						// Throw an exception
						throw new System.InvalidOperationException("TimeHistory value is undefined - cannot return value (no undefined value has been defined)");
				}
			}
			// Unlike the base class, this sets the value directly rather than boxing it through
			// Value.
			set {
				// Set the value
				SetValue(value);
			}
		}

		// Summary:
		//		Method to set the value held by this time history record. The function of the 'Value'
		// 		property is duplicated here as a method, to allow as far as possible the preservation of
		// 		the strong typing applied within this object. This methods the same functionality as the
		// 		inherited 'ValueBoolean' property, in that it can be used to set the parameter value
		// Remarks:
		public override void SetValue(bool value) {
			// Check validity of this time history record entry
			CheckValid();

			// See if the parameter can be written to
			if (0 == ((int) param.Access & (int) ParameterAccess.Write))
				// Cannot set
				throw new System.InvalidOperationException("TimeHistoryRecordBoolean.Value - property cannot be changed");

			// See if we are currently allowing validation
			if (param.Validating) {
				// We are validating
				// Call validation routine
				if (!param.Validate(value))
					// Validation has failed
					throw new System.ArgumentOutOfRangeException("New value: " + value + " for parameter: " + param.Name + " is not valid");
			}

			// Check always update flag and whether this change will cause a physical change
			if (!param.AlwaysUpdate && !undefined && val == value) {
				// No need to change
				return;
			}

			// Allow registered event listeners and the parameter to check this potential value change
			// This is an application level event, allowing the value to be rejected. The field value is set at the end 
			// of this routine, with all the error checking/before change code only being invoked if there actually is 
			// a change to the old value

			// Notification of top level changes
			bool recordChange = false;

			// See if we are currently allowing validation
			if (param.Validating && !param.ignoreEvents) {
				// We are validating
				if (OnChanging(ParameterTimeHistoryChange.EntryValue, value))
					// The change was cancelled
					return;

				// Are we on the last entry
				recordChange = (param.GetUserIndex(indexInternal) == (param.NumberEntries - 1));
				// The last entry raises an additional parameter-level veto for LastRecordValue,
				// and only while validating with events enabled. A cancelled change returns
				// silently, while a value that fails Validate throws.
				if (recordChange && ((Parameter) param).OnBeforeChange(ParameterChange.Value, value))
					// The change was cancelled
					return;
			}

			// Set the new value
			val = value;

			// Clear undefined flag
			undefined = false;

			// Check for value changed event to send
			if (!param.ignoreEvents) {
				// Call event
				OnChanged(ParameterTimeHistoryChange.EntryValue);

				// Change parameter object's 'LastRecordValue'
				if (recordChange)
					param.OnAfterChange(ParameterChange.Value, value);
			}
		}
		# endregion

		#region ITimeHistoryRecordBoolean members
		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'bool'
		// Remarks:
		// 		This is the strongly typed equivalent of the 'Value' property, and which is invoked
		// 		using an object reference of type 'ITimeHistoryRecordBoolean'. This property achieves
		// 		strong typing via its declaration within the 'ITimeHistoryRecordBoolean' interface, and
		// 		its subsequent implementation within this 'TimeHistoryRecordBoolean' object
		bool ITimeHistoryRecordBoolean.Value {
			// Like Value, this returns the raw stored bool, with no undefined handling.
			get {
				// Check validity of this time history record entry
				CheckValid();

				// Return value
				return val;
			}
			// The same path as ValueBoolean, with the access check, validation and events.
			set {
				// Set the value
				SetValue(value);
			}
		}
		# endregion

		#region Constructors
		/// <summary>
		/// Leaves the record unattached and invalid; val defaults to false.
		/// </summary>
		public TimeHistoryRecordBoolean()
		{ }

		// Summary:
		//		Constructor, which constructs an empty time history entry object
		// Parameters:
		//	param:
		//		ParameterTimeHistory containing this time history value
		//	indexInternal:
		//		Index of this value within the time history
		public TimeHistoryRecordBoolean(ParameterTimeHistoryBoolean param, int indexInternal)
			: base(param, indexInternal) {
		}

		// Summary:
		//		Copy constructor, used to initialize an object (for example when making a copy of an object)
		//		from another object of the same type
		// Parameters:
		//   obj:
		//		Object to use for initialization
		public TimeHistoryRecordBoolean(TimeHistoryRecordBoolean obj)
			: base(obj) {
			// Create and set parameter
			val = obj.val;
		}

		// Summary:
		//		.NET Serialization Constructor, which de-serializes this object from the specified 'SerializationInfo' object, for
		//		both .NET serialization, and copying for .NET remoting
		// Parameters:
		//  info:
		//		SerializationInfo that contains the serialized object data 
		//  context:
		//		StreamingContext describing the context of the serialization
		public TimeHistoryRecordBoolean(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
			// Extract local serialized info
			val = info.GetBoolean("Value");
		}

		// Summary:
		//		IBKXmlSerializable Serialization Constructor, which de-serializes this object from the specified
		//		'BKXmlTextReader' object, for .NET serialization and/or copying remoting
		// Parameters:
		//  xmlReader:
		//		BKXmlTextReader that contains the serialized object data 
		public TimeHistoryRecordBoolean(BKXmlTextReader xmlReader)
			: base(xmlReader) {
			// Extract local serialized info
			val = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "Value");
		}
		#endregion

		#region TimeHistoryRecord abstract method implementations
		/// <summary>
		/// The snapshot is created with AllowChanges false, so user code can read the deleted
		/// record's settings but not modify it.
		/// </summary>
		internal override ITimeHistoryRecord CreateDeletedRecord() {
			// Create and set the new record
			TimeHistoryRecordBooleanUser newTimeHistoryRecord = new TimeHistoryRecordBooleanUser(false);
			// SetInfo reads through the checked getters, so this must be called while this record
			// is still valid.
			newTimeHistoryRecord.SetInfo(this);

			// Return the object
			return newTimeHistoryRecord;
		}
		#endregion
	}

	// Summary:
	//		A specialization of the 'ITimeHistoryRecord' interface, which adds the ability for the user to
	// 		read and write the object's properties. This object is meant for generic use, has the
	// 		same members as its base class, and in addition allows the user to set new values and read
	// 		and write property values
	// 
	// 		Implementations of the 'ProcessingParameter' interface should construct a concrete implementation
	// 		of this class for all objects they return. This object will have 'AllowChanges' set to false
	// 		until the values of this object have been set internally. Once this has occurred the user may
	// 		read from this object (but its properties will have been validated, so may not have exactly
	// 		the same values applied by the user). The user may also set new values in this object, and then
	// 		request to add it to a parameter's time history. Only when this occurence has been properly
	// 		validated will the new value be applied to the user's parameter
	[System.Runtime.InteropServices.GuidAttribute("F17338AB-000E-4aab-8FEB-1806DAD92B92")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	abstract public class TimeHistoryRecordUser :
		ITimeHistoryRecord
	{
		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value of this entry as an object
		public abstract object Value {
			// Concrete user records store the typed value; the typed properties below all go
			// through this.
			get;
			set;
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets whether this time history entry represents a data break
		public virtual bool DataBreak {
			// There is no validity check here; a user record can be read at any time.
			get {
				// This returns the copy taken at SetInfo or construction; it does not follow later
				// changes to the time history.
				return dataBreak;
			}
			// Only the local copy changes. No veto or events are raised, and the time history is
			// not touched.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.DataBreak - cannot change property");

				// Set value
				dataBreak = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets the index of this entry
		public virtual int Index {
			// -1 for a record never filled by SetInfo, or one cleared by ClearInfo.
			get {
				return index;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the time the parameter is defined
		public virtual DateTimeZone Time {
			// May be null, since the constructor and this setter both allow it.
			get {
				return dateTimeZone;
			}
			// Unlike the internal record, null is accepted and there is no check on time order.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.DateTimeZone - cannot change property");

				// Check user hasn't provided a 'null' value
				if (null == value) {
					// Just set the new value directly
					dateTimeZone = value;
					// Null replaces the reference, so the next non-null time is cloned into a new
					// instance rather than copied into the old one.
					return;
				}

				// Check whether the time zone has been created
				if (null != dateTimeZone) {
					// Update the existing time zone with the new value provided
					dateTimeZone.DateTime = value.DateTime;
					// Copied field by field, so the caller's instance is never shared with this
					// record.
					dateTimeZone.TimeZone = value.TimeZone;
					dateTimeZone.UseDaylightSaving = value.UseDaylightSaving;
				}
				else
					// Clone the 'DateTimeZone' - prevents ambiguity of references
					dateTimeZone = (DateTimeZone) ((ICloneable) value).Clone();
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets whether or not the value of the
		// 		time history entry is defined
		public virtual bool Undefined {
			// This is a local copy; no validity check is made.
			get {
				return undefined;
			}
			// Changes only the local flag.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.Undefined - cannot change property");

				// Set the new undefined value
				undefined = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the user defined object
		// 		associated with this entry
		public virtual object UserObject {
			// The reference is held as given; it is not copied.
			get {
				return userObject;
			}
			// Stores the reference without copying it, and raises no events.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.UserObject - cannot change property");

				// Set the new value
				userObject = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'bool'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'bool', then its value
		// 		is instead converted to a 'bool'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'bool' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual bool ValueBoolean {
			get {
				// An exact-type unbox, as in the base record: a stored value of another type
				// throws InvalidCastException.
				return (bool) Value;
			}
			// The allowChanges check comes first, so a read-only snapshot rejects the change
			// before any conversion is attempted.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueBoolean - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'short'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'short', then its value
		// 		is instead converted to a 'short'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'short' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual short ValueInt16 {
			get {
				// An exact-type unbox of Value.
				return (short) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueInt16 - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as an 'int'
		// Remarks:
		// 		If the value of the parameter currently held is not an 'int', then its value
		// 		is instead converted to an 'int'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'int' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual int ValueInt32 {
			get {
				// An exact-type unbox of Value.
				return (int) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueInt32 - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'DateTime'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'DateTime', then its value
		// 		is instead converted to a 'DateTime'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'DateTime' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual DateTime ValueDateTime {
			get {
				// An exact-type unbox of Value.
				return (DateTime) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueDateTime - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'DateTimeZone'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'DateTimeZone', then its value
		// 		is instead converted to a 'DateTimeZone'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'DataTimeZone' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual DateTimeZone ValueDateTimeZone {
			get {
				// A reference cast of Value.
				return (DateTimeZone) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueDateTimeZone - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'float'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'float', then its value
		// 		is instead converted to a 'float'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'float' extracted here is via an object's 'Value' property to protect
		// 		against information loss in the event that when the object's 'Value' property was set the value being set
		// 		could not be converted to the parameter's descriptor type
		public virtual float ValueSingle {
			get {
				// An exact-type unbox: a stored double throws rather than narrowing.
				return (float) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueSingle - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'double'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'double', then its value
		// 		is instead converted to a 'double'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'double' extracted here is via an object's 'Value' property to protect against information loss in the
		// 		event that when the object's 'Value' property was set the value being set could not be converted to the
		// 		parameter's descriptor type
		public virtual double ValueDouble {
			get {
				// An exact-type unbox of Value.
				return (double) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueDouble - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as a 'TimeSpan'
		// Remarks:
		// 		If the value of the parameter currently held is not a 'TimeSpan', then its value
		// 		is instead converted to a 'TimeSpan'. This conversion will either succeed, or an
		// 		'InvalidCastException' exception will be thrown
		//
		// 		The 'TimeSpan' extracted here is via an object's 'Value' property to protect
		// 		against information loss in the event that when the object's 'Value' property was set the value being set
		// 		could not be converted to the parameter's descriptor type
		public virtual TimeSpan ValueTimeSpan {
			get {
				// Cast and return parameter value
				return (TimeSpan) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueTimeSpan - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Property, which gets or sets the value as an 'IParameterMarkerData' object
		// Remarks:
		// 		If the value of the parameter currently held is not a 'IParameterMarkerData', then its value
		// 		is instead converted to an 'IParameterMarkerData'. This conversion will either succeed, or
		// 		an 'InvalidCastException' exception will be thrown
		//
		// 		The 'IParameterMarkerData' extracted here is via an object's 'Value' property
		// 		to protect against information loss in the event that when the object's 'Value' property was set the value
		// 		being set could not be converted to the parameter's descriptor type
		public virtual IParameterMarkerData ValueMarker {
			get {
				// Cast and return parameter value
				return (IParameterMarkerData) Value;
			}
			// Checked here before delegating to Value.
			set {
				// Check if values can be changed
				if (!allowChanges)
					// Not permitted
					throw new System.NotSupportedException("TimeHistoryRecordUser.ValueMarker - cannot change property");

				// Call the object's 'Value' property to do the work
				Value = value;
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which returns the value converted to a string using the underlying
		// 		parameter's value domain. No formatting is applied to the conversion (i.e. the format is not specified)
		// Remarks:
		// 		This method works in a similar way to the '.NET' framework 'ToString' method
		public virtual string Text() {
			// Check that we have a valid value domain
			if (null == param)
				// Throw an exception indicating that an invalid token value type has been provided
				throw new System.InvalidOperationException("TimeHistoryRecordUser.Text - no IParameterTimeHistory instance associated with time history record; cannot convert value to text");

			// Do we have a defined value
			if (!undefined)
				// Convert parameter value
				return param.ValueDomain.Text(Value);
			else {
				// Check for an undefined value
				if (null != param.UndefinedValue)
					// Convert undefined value
					return param.ValueDomain.Text(param.UndefinedValue);
				else
					// no undefined string
					return "";
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which returns the value converted to a string using the underlying
		// 		parameter's value domain, using the specified format
		// Remarks:
		// 		The provided format should be a single character, which is then used to select the required format
		// 		from the appropriate format collection for the parameter's value type. If the provided format has
		// 		more than one character, then the first character is used to select the required format, and the
		// 		rest of the characters are passed in to the specified format.
		//
		// 		This method works in a similar way to the '.NET' framework 'ToString(string)' method
		public virtual string Text(string format) {
			// Check that we have a valid value domain
			if (null == param)
				// Throw an exception indicating that an invalid token value type has been provided
				throw new System.InvalidOperationException("TimeHistoryRecordUser.Text(string) - no IParameterTimeHistory instance associated with time history record; cannot convert value to text");

			// Do we have a defined value
			if (!undefined)
				// Convert parameter value
				return param.ValueDomain.Format(format, Value);
			else {
				// Check for an undefined value
				if (null != param.UndefinedValue)
					// Convert undefined value
					return param.ValueDomain.Format(format, param.UndefinedValue);
				else
					// no undefined string
					return "";
			}
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"boolean" value
		public virtual void SetValue(bool value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueBoolean = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"short" integer value
		public virtual void SetValue(short value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueInt16 = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"DateTime" value
		public virtual void SetValue(DateTime value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueDateTime = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"DateTimeZone" value
		public virtual void SetValue(DateTimeZone value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueDateTimeZone = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"float" value
		public virtual void SetValue(float value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueSingle = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"double" value
		public virtual void SetValue(double value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueDouble = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		"TimeSpan" value
		public virtual void SetValue(TimeSpan value) {
			// Check if values can be changed
			if (!allowChanges)
				// Not permitted
				throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");

			// Call the object's relevant Value property to do the work
			ValueTimeSpan = value;
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		short integer array value
		// Remarks:
		//		Not supported; a 'NotSupportedException' exception is always thrown
		public virtual void SetValue(short[] value) {
			// Array values are never accepted by a user record, whatever allowChanges is set to.
			throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");
		}

		// Summary:
		//		(ITimeHistoryRecord) Method, which sets the value of the parameter to the specified
		// 		integer array value
		// Remarks:
		//		Not supported; a 'NotSupportedException' exception is always thrown
		public virtual void SetValue(int[] value) {
			// Array values are never accepted by a user record, whatever allowChanges is set to.
			throw new System.NotSupportedException("TimeHistoryRecordUser.SetValue - cannot set value");
		}
		#region Properties and methods strictly only for use behind the scenes
		// Summary:
		//		' (ProcessingParameterExtensions.Internal) Property, which determines whether value changes may be
		// 		made by the user.
		internal virtual bool AllowChanges {
			// false for snapshots made by CreateDeletedRecord; true by default for records built
			// by user code.
			get {
				return allowChanges;
			}
			set {
				// Changing the flag has no other effect; it only gates the setters.
				allowChanges = value;
			}
		}

		// Summary:
		//		(ProcessingParameterExtensions.Internal) Method, which clears all settings within this object
		internal virtual void ClearInfo() {
			// Clear settings
			param = null;
			// The DateTimeZone instance is kept and only its date is reset to DateTime.MinValue;
			// its zone settings stay as they were.
			dateTimeZone.DateTime = System.DateTime.MinValue;
			// The undefined and data break flags keep their previous values.
			index = -1;
			userObject = null;
		}

		// Summary:
		//		(ProcessingParameterExtensions.Internal) Method, which copies all accessible settings
		// 		from an internal 'TimeHistoryRecord' object, into this object
		internal virtual void SetInfo(TimeHistoryRecord rec) {
			// Set settings
			param = rec.Parameter;

			// Check if the time zone has been set
			if (null == dateTimeZone) {
				// Clone time zone
				ICloneable tmpTime = rec.Time;
				// The first copy clones the source time, so this record never shares an instance
				// with the time history.
				if (null != tmpTime)
					dateTimeZone = (DateTimeZone) tmpTime.Clone();
			}
			else {
				// Update existing time zone
				DateTimeZone tmpTime = rec.Time;
				// Later copies reuse this record's own instance and overwrite its fields, so
				// references already handed out stay the same object.
				dateTimeZone.DateTime = tmpTime.DateTime;
				dateTimeZone.TimeZone = tmpTime.TimeZone;
				// rec.Time runs CheckValid, so the source must be valid and attached.
				dateTimeZone.UseDaylightSaving = tmpTime.UseDaylightSaving;
			}

			// Copy other parts
			undefined = rec.Undefined;
			// These getters also check the source's validity; a deleted source throws here.
			dataBreak = rec.DataBreak;
			// The user-ordered index at the time of copying; it is not updated if the time history
			// is reordered later.
			index = rec.Index;
			// The user object reference is shared with the source, not copied.
			userObject = rec.UserObject;
		}

		// Summary:
		//		(ProcessingParameterExtensions.Internal) Constructor, which creates an empty 'TimeHistoryRecordUser', with
		// 		the 'AllowChanges' flag specified
		internal TimeHistoryRecordUser(bool allowChanges) {
			// Set flag
			this.allowChanges = allowChanges;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// allowChanges keeps its initializer value of true; the time stays null and the index -1.
		/// </summary>
		public TimeHistoryRecordUser()
		{ }

		// Summary:
		//		Constructor, to create a user generic time history entry value
		// Parameters:
		//		dateTimeZone:
		//			The time to use in the entry
		//		undefined:
		//			The undefined flag to use in the entry
		//		dataBreak:
		//			The data break flag to use in the entry
		//		userObject:
		//			The user defined object to associate with the entry
		public TimeHistoryRecordUser(DateTimeZone dateTimeZone, bool undefined, bool dataBreak, System.Object userObject) {
			// Check a provided time value is not 'null'
			if (null != dateTimeZone)
				// Clone and assign
				this.dateTimeZone = (DateTimeZone) dateTimeZone.Clone();
			else
				// Provide default start 
				this.dateTimeZone = null;

			// Set rest of members
			this.undefined = undefined;
			// No ordering is checked here; a time history that receives this record is left to
			// validate it.
			this.dataBreak = dataBreak;
			// Stored by reference.
			this.userObject = userObject;
		}
		#endregion

		#region Fields
		// Summary:
		//		Protects against application of 'SetValue', and applying the 'Value' property to set new values, if
		// 		false. When this member is set to 'true' then those routines may be applied by the end user.
		//		The stored value may not have exactly the same value as the values of the
		// 		object after the setting occurs
		[CLSCompliant(false)]
		protected bool allowChanges = true;

		// Summary:
		//		When this object is applied within the end user's application, looping currently requires that the
		// 		time history record has data on the position in the time history that it represents: precisely its index
		// 		value. This member, stores the current index position for which the values in this object currently
		// 		represent. Recall that when the values of this record are altered, the values of the record must be
		// 		update to the same values as its base time history record. Thereafter the state of this object may
		// 		be inadvertently changed, but this member accurately represents what position in the time history that
		//		this object refers to while the state of its fields represents that value
		[CLSCompliant(false)]
		protected int index = -1;

		// Summary:
		//		Stores the time history parameter this entry is associated with
		protected IParameterTimeHistory param;

		// Summary:
		//		Stores the time at what this value exists, and with which it should be associated with
		[CLSCompliant(false)]
		protected DateTimeZone dateTimeZone;

		// Summary:
		//		Flag, which indicates whether the value defined by the parameter is undefined
		[CLSCompliant(false)]
		protected bool undefined;

		// Summary:
		//		Flag, which indicates whether this entry has an associated data break
		[CLSCompliant(false)]
		protected bool dataBreak;

		// Summary:
		//		Stores any user defined data associated with this time history entry value
		[CLSCompliant(false)]
		protected System.Object userObject;
		#endregion
	}
}
