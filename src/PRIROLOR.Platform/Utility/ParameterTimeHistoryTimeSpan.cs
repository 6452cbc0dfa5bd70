using System;
using System.Globalization;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Xml;
using System.ComponentModel;
using System.Xml.Schema;
using PRIROLOR;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
#region Class: ParameterTimeHistoryTimeSpan - represents a time history

	/// <summary>
	/// Class: ParameterTimeHistoryTimeSpan - represents the time history state - a <see cref = "IParameterTimeSpan"/> multiple values.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("F34758CE-1E93-4415-BB48-09EB98D2ED9C")]
	[Serializable]
	internal class ParameterTimeHistoryTimeSpan : ParameterTimeHistory, IParameterTimeHistoryTimeSpan, IParameterTimeSpan {

	#region Implementation - constants

		private const string versionTimeHistoryTimeSpan = "1";

	#endregion

	#region Implementation - data

		private TimeHistoryRecordTimeSpan[] values;

	#endregion

	#region Interface: ICloneable

		/// <summary>
		/// Method: Clone() creates a clone of this . 
		/// </summary>
		public override object Clone() {
			return new ParameterTimeHistoryTimeSpan(this);
		}

	#endregion

	#region Interface: ISerializable

		/// <summary>
		/// Method: GetObjectData serializes 'this' .
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			bool readerLockHeld = false;
			if (synchronized) {
				// A writer also holds read access, so a reader lock is taken only when this thread
				// does not already hold the writer lock; the same flag decides the release in
				// finally.
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				base.GetObjectData(info, context);
				for (int i = 0; i < numberEntries; ++i) {
					// Entries are stored under keys "Value0" to "Value{n-1}" in logical order,
					// oldest first; the deserialization constructor reads back exactly these keys
					// for numberEntries entries.
					info.AddValue("Value" + i.ToString(), Values(i));
				}
			}
			finally {
				// Release only what was acquired here; releasing a lock owned by an enclosing
				// writer would unbalance it.
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

	#endregion

	#region Interface: IBKXmlSerializable

		/// <summary>
		/// Method: BKXmlSerialize - serializes 'this' to an XML stream 
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				base.BKXmlSerialize(xmlTextWriter);
				for (int i = 0; i < numberEntries; ++i) {
					// Element names and order must match the reads in the XML deserialization
					// constructor, which expects "Value0" onward in the same sequence.
					BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordTimeSpan, Values(i));
				}
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

	#endregion

	#region Interface: Object

		/// <summary>
		/// Method: Equals(obj) determines whether two object instances are equal.
		/// </summary>
		public override bool Equals(object obj) {
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// The base comparison runs first, and the cast below relies on it having rejected
				// null and objects of another type.
				if (!base.Equals(obj)) {
					return false;
				}
				ParameterTimeHistoryTimeSpan par = (ParameterTimeHistoryTimeSpan) obj;
				// Both default values are unboxed as TimeSpan, so each must hold a boxed TimeSpan
				// or the cast throws.
				if ((TimeSpan) defaultValue != (TimeSpan) par.defaultValue) {
					return false;
				}
				if (!object.Equals(undefinedValue, par.undefinedValue)) {
					return false;
				}
				if (numberEntries != par.numberEntries) {
					return false;
				}
				// Entries are compared in logical order through Values(i), so two histories with
				// the same entries but different physical positions in their circular buffers
				// still compare equal.
				for (int i = 0; i < numberEntries; ++i) {
					if (!object.Equals(Values(i), par.Values(i))) {
						return false;
					}
				}
				return true;
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Method: GetHashCode returns the hash code for this <see cref="ParameterTimeHistoryTimeSpan"/>.
		/// </summary>
		public override int GetHashCode() {
			// Defers to the base hash; Equals adds checks on top of the base comparison, so equal
			// objects still share a hash code.
			return base.GetHashCode();
		}

	#endregion

	#region Interface: IParameter

		/// <summary>
		/// Property: Rank - the rank of the parameter.
		/// </summary>
		public override int Rank {
			get {
				return 0;
			}
		}

		/// <summary>
		/// Method: GetValue() - to get the value of the <see cref = "IParameter" />.
		/// </summary>
		/// <remarks>
		///	- returns the last entry in the Time History - equivalent to the current value.
		/// </remarks>
		public override void GetValue(ref TimeSpan value) {
			value = ValueTimeSpan;
		}

		/// <summary>
		/// Method: SetValue() - to set the value of the <see cref = "IParameter" />.
		/// </summary>
		/// <remarks>
		/// - sets the last entry in the Time History - equivalent to the current value.
		/// </remarks>
		public override void SetValue(TimeSpan value) {
			if (disposed) {
				ObjectDisposed("SetValue");
			}
			bool readerLockHeld = false;
			LockCookie cookie = new LockCookie();
			if (synchronized) {
				// A thread holding only a reader lock cannot acquire the writer lock directly
				// without deadlocking, so it is upgraded and later downgraded with the saved
				// cookie.
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld) {
					cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				} else {
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			}
			int index = -1;
			try {
				if ((access & ParameterAccess.Write) == 0) {
					throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.SetValue - property cannot be changed");
				}
				if (validating && !Validate(value)) {
					throw new ArgumentOutOfRangeException(string.Format("New value: {0} for parameter: {1} is not valid", value, Name));
				}
				// LastEntry returns the physical slot of the newest entry, or a negative value
				// when the history is empty; SetValue only overwrites this entry and never adds
				// one.
				int lastEntryIndex = LastEntry();
				if (lastEntryIndex < 0) {
					throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
				}
				ITimeHistoryRecordTimeSpan value1 = values[lastEntryIndex];
				// Skips the change and all events when the newest entry already holds this value,
				// unless alwaysUpdate forces every write through; an undefined entry is always
				// written.
				if (!alwaysUpdate && !value1.Undefined && value1.ValueTimeSpan == value) {
					return;
				}
				index = value1.Index;
				if (validating) {
					// A true result from either before-change handler cancels the update, and
					// nothing is modified. These handlers run only while validating is set.
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, index, 1)) {
						return;
					}
					if (OnBeforeChange(ParameterChange.Value, value)) {
						return;
					}
				}
				// Suppresses events the record raises on its own while its fields are set, so
				// observers see only the pair of after-change events below; finally clears the
				// flag again if a setter throws.
				ignoreEvents = true;
				value1.ValueTimeSpan = value;
				value1.Undefined = false;
				ignoreEvents = false;
				defaulted = false;
				// A defined value now exists, so the parameter's undefined and defaulted states
				// are cleared.
				ClearUndefined();
			}
			finally {
				ignoreEvents = false;
				if (synchronized) {
					if (readerLockHeld) {
						readerWriterLock.DowngradeFromWriterLock(ref cookie);
					} else {
						readerWriterLock.ReleaseWriterLock();
					}
				}
			}
			// After-change events are raised once the lock is released, so handlers can read or
			// change the parameter without deadlocking. index stays -1 only when an early return
			// skipped the update.
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// Property: UndefinedValue - the value of the <see cref = "IParameter" /> that is 'undefined'.
		/// </summary>
		/// <remarks>
		/// - returns null if no undefined value is set - otherwise the value of IParameterTimeSpan.UndefinedValue.
		/// </remarks>
		public override object UndefinedValue {
			get {
				if (disposed) {
					ObjectDisposed("UndefinedValue");
				}
				bool readerLockHeld = false;
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld) {
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				}
				try {
					// With no undefined value set this returns null rather than the
					// TimeSpan.MinValue the typed property would give.
					if (undefinedValue == null) {
						return undefinedValue;
					}
					return ((IParameterTimeSpan) this).UndefinedValue;
				}
				finally {
					if (synchronized && !readerLockHeld) {
						readerWriterLock.ReleaseReaderLock();
					}
				}
			}
			set {
				if (disposed) {
					ObjectDisposed("UndefinedValue");
				}
				bool readerLockHeld = false;
				LockCookie cookie = new LockCookie();
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld) {
						cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					} else {
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				}
				try {
					// Non-null values are converted and go through the typed setter, which checks
					// access and raises events; null goes straight to the base setter.
					if (value != null) {
						((IParameterTimeSpan) this).UndefinedValue = ParameterUtil.ValueToTimeSpan(value);
					} else {
						base.UndefinedValue = null;
					}
				}
				finally {
					if (synchronized) {
						if (readerLockHeld) {
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						} else {
							readerWriterLock.ReleaseWriterLock();
						}
					}
				}
			}
		}

		/// <summary>
		/// Property: Value - gets the value of the <see cref = "IParameter" />.
		/// </summary>
		/// <remarks>
		/// - returns the last entry in the Time History - equivalent to the current value.
		/// </remarks>
		public override object Value {
			get {
				if (disposed) {
					ObjectDisposed("Value");
				}
				bool readerLockHeld = false;
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld) {
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				}
				try {
					return ValueTimeSpan;
				}
				finally {
					if (synchronized && !readerLockHeld) {
						readerWriterLock.ReleaseReaderLock();
					}
				}
			}
			set {
				if (disposed) {
					ObjectDisposed("Value");
				}
				bool readerLockHeld = false;
				LockCookie cookie = new LockCookie();
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld) {
						cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					} else {
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				}
				try {
					// null is rejected here because ValueToTimeSpan could not produce a TimeSpan
					// from it.
					if (value == null) {
						throw new ArgumentNullException("Value", "ParameterTimeHistoryTimeSpan.Value cannot be 'null'");
					}
					SetValue(ParameterUtil.ValueToTimeSpan(value));
				}
				finally {
					if (synchronized) {
						if (readerLockHeld) {
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						} else {
							readerWriterLock.ReleaseWriterLock();
						}
					}
				}
			}
		}

		/// <summary>
		/// Property: ValueTimeSpan - gets the value of the <see cref = "IParameterTimeSpan" />.
		/// </summary>
		/// <remarks>
		/// - returns the last entry in the Time History - equivalent to the current value.
		/// </remarks>
		public override TimeSpan ValueTimeSpan {
			get {
				if (disposed) {
					ObjectDisposed("ValueTimeSpan");
				}
				bool readerLockHeld = false;
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld) {
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				}
				try {
					int last_idx = LastEntry();
					if (last_idx < 0) {
						throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.ValueTimeSpan - no entries exist in the Time History parameter - Value cannot be returned");
					}
					// The parameter-wide undefined flag overrides the stored entry, and an
					// undefined entry also falls through to undefinedValue.
					if (!undefined) {
						ITimeHistoryRecordTimeSpan value = values[last_idx];
						if (!value.Undefined) {
							return value.ValueTimeSpan;
						}
					}
					if (undefinedValue is TimeSpan) {
						return (TimeSpan) undefinedValue;
					}
				}
				finally {
					if (synchronized && !readerLockHeld) {
						readerWriterLock.ReleaseReaderLock();
					}
				}
				// Reached only after the lock is released, when neither a defined newest entry nor
				// a TimeSpan undefinedValue exists.
				throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
			}
			set {
				if (disposed) {
					ObjectDisposed("ValueTimeSpan");
				}
				bool readerLockHeld = false;
				LockCookie cookie = new LockCookie();
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld) {
						cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					} else {
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				}
				try {
					SetValue(value);
				}
				finally {
					if (synchronized) {
						if (readerLockHeld) {
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						} else {
							readerWriterLock.ReleaseWriterLock();
						}
					}
				}
			}
		}

		/// <summary>
		/// Method: Text() - returns the value in a textual form.
		/// </summary>
		public override string Text() {
			if (disposed) {
				ObjectDisposed("Text");
			}
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// Unlike ValueTimeSpan, an empty history is only an error here when the parameter
				// itself is not undefined; an undefined, empty history yields the undefined text
				// or "".
				if (!undefined) {
					int last_idx = LastEntry();
					if (last_idx < 0) {
						throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.Text - no entries exist in the Time History parameter - Text cannot be returned");
					}
					ITimeHistoryRecordTimeSpan value = values[last_idx];
					if (!value.Undefined) {
						return valueDomain.Text(value.ValueTimeSpan);
					}
				}
				if (undefinedValue != null) {
					return valueDomain.Text(undefinedValue);
				}
				// With no undefined value set, the text of an undefined parameter is the empty
				// string.
				return "";
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Method: Validates a value for the <see cref = "IParameter" />.
		/// </summary>
		public override bool Validate(object value) {
			if (disposed) {
				ObjectDisposed("Validate");
			}
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// A value that cannot be converted to a TimeSpan counts as invalid rather than
				// raising an exception.
				return ((IParameterTimeSpan) this).Validate(ParameterUtil.ValueToTimeSpan(value));
			}
			catch (InvalidCastException) {
				return false;
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

	#endregion
	
	#region Interface: IParameterTimeSpan

		/// <summary>
		/// Property: UndefinedValue - the value of the <see cref="IParameterTimeSpan"/> that is 'undefined'.
		/// </summary>
		TimeSpan IParameterTimeSpan.UndefinedValue {
			get {
				if (disposed) {
					ObjectDisposed("UndefinedValue");
				}
				bool readerLockHeld = false;
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld) {
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				}
				try {
					// TimeSpan.MinValue stands in for "no undefined value", as the typed property
					// cannot return null.
					return undefinedValue != null ? (TimeSpan) undefinedValue : TimeSpan.MinValue;
				}
				finally {
					if (synchronized && !readerLockHeld) {
						readerWriterLock.ReleaseReaderLock();
					}
				}
			}
			set {
				if (disposed) {
					ObjectDisposed("UndefinedValue");
				}
				bool readerLockHeld = false;
				LockCookie cookie = new LockCookie();
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld) {
						cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					} else {
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				}
				try {
					if ((access & ParameterAccess.Write) == 0) {
						throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.UndefinedValue - property cannot be changed");
					}
					// object.Equals boxes the TimeSpan, so setting the same value again is a no-op
					// unless alwaysUpdate is set.
					if (!alwaysUpdate && object.Equals(undefinedValue, value)) {
						return;
					}
					// Unlike SetValue, this before-change event is raised whether or not
					// validating is set.
					if (OnBeforeChange(ParameterChange.UndefinedValue, value)) {
						return;
					}
					undefinedValue = value;
				}
				finally {
					if (synchronized) {
						if (readerLockHeld) {
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						} else {
							readerWriterLock.ReleaseWriterLock();
						}
					}
				}
				OnAfterChange(ParameterChange.UndefinedValue);
			}
		}

		/// <summary>
		/// Property: Value - gets or sets the value of the <see cref="IParameterTimeSpan"/>.
		/// </summary>
		/// <remarks>
		/// Equivalent to getting and setting the last value in the time history.
		/// </remarks>
		TimeSpan IParameterTimeSpan.Value {
			get {
				if (disposed) {
					ObjectDisposed("Value");
				}
				bool readerLockHeld = false;
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld) {
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				}
				try {
					return ValueTimeSpan;
				}
				finally {
					if (synchronized && !readerLockHeld) {
						readerWriterLock.ReleaseReaderLock();
					}
				}
			}
			set {
				if (disposed) {
					ObjectDisposed("Value");
				}
				bool readerLockHeld = false;
				LockCookie cookie = new LockCookie();
				if (synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld) {
						cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					} else {
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				}
				try {
					SetValue(value);
				}
				finally {
					if (synchronized) {
						if (readerLockHeld) {
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						} else {
							readerWriterLock.ReleaseWriterLock();
						}
					}
				}
			}
		}

		/// <summary>
		/// Method: Validate() - validates the supplied value.
		/// </summary>
		public virtual bool Validate(TimeSpan value) {
			if (disposed) {
				ObjectDisposed("Validate");
			}
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// A null value domain or null constraints skip that check, so with neither set
				// every value is valid.
				if (valueDomain != null && !valueDomain.Validate(value)) {
					return false;
				}
				// Constraints receive this parameter as context, so they may read other state of
				// it while this thread holds the lock.
				if (constraints != null && !constraints.Validate(ParameterConstraintMode.Immediate, this, value)) {
					return false;
				}
				return true;
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

	#endregion

	#region Interface: IParameterTimeHistoryTimeSpan

		/// <summary>
		/// Property: Values - gets the value based at an index whose value is between 0 and <see cref="IParameterTimeHistory.NumberEntries"/> - 1.
		/// </summary>
		/// <remarks>
		/// The first entry in the Time History (time = Zero seconds) is given by index = 0.
		/// The last entry in the Time History is given by index = <see cref="IParameterTimeHistory.NumberEntries"/> - 1.
		/// </remarks>
		public override ITimeHistoryRecord Values(int index) {
			return ((IParameterTimeHistoryTimeSpan) this).Values(index);
		}

		/// <summary>
		/// Method: Values - gets the value at a specific UTC DateTime; the returned value is the last value whose UTC time is the same or earlier than the utcDateTime argument.
		/// </summary>
		public override ITimeHistoryRecord Values(DateTime utcDateTime) {
			return ((IParameterTimeHistoryTimeSpan) this).Values(utcDateTime);
		}

		/// <summary>
		/// Method: Values - gets the value at a specific DateTimeZone time; the returned value is the last value whose UTC time is the same as or earlier than the 'time' argument.
		/// </summary>
		public override ITimeHistoryRecord Values(DateTimeZone time) {
			return ((IParameterTimeHistoryTimeSpan) this).Values(time);
		}

		/// <summary>
		/// Method: Add() - adds an entry to the <see cref="IParameterTimeHistory"/> at a certain DateTimeZone.
		/// </summary>
		/// <remarks>
		/// The UTC DateTime provided may not be equal to any other entries in the Time History (an ArgumentOutOfRangeException will be raised if it is).
		/// The UTC DateTime provided must be later in the Time History than all other entries. That is - times must always be increasing and never repeated (an ArgumentOutOfRangeException will be raised if time is less than that of the last entry).
		/// Multiple entries can have the same DateTimeZone so long as the UTC times are distinct.
		/// There is an overhead when the number of entries reaches <see cref="IParameterTimeHistory.Capacity"/>.
		/// </remarks>
		public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject) {
			if (value == null) {
				throw new ArgumentNullException("Value", "ParameterTimeHistoryTimeSpan.Add - 'value' cannot be 'null'");
			}
			bool beginUpdateRaised = false;
			// beginUpdateRaised is set when AddEntry raised a BeginUpdate event, which must be
			// paired with the EndUpdate raised here.
			AddEntry(time, ParameterUtil.ValueToTimeSpan(value), dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised) {
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}

		/// <summary>
		/// Method: Add() - adds an entry to the <see cref="IParameterTimeHistoryTimeSpan"/> at a certain DateTimeZone - with a TimeSpan.
		/// </summary>
		public override void Add(DateTimeZone time, TimeSpan value, bool dataBreak, object userObject) {
			bool beginUpdateRaised = false;
			AddEntry(time, value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised) {
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}

		/// <summary>
		/// Method: Add() - adds an entry - with the UndefinedValue - to the <see cref="IParameterTimeHistory"/> at a certain DateTimeZone.
		/// </summary>
		/// <remarks>
		/// The UTC DateTime provided may not be equal to any other entries in the Time History.
		/// The UTC DateTime provided must be later in the Time History than all other entries. That is - times must always be increasing and never repeated.
		/// Multiple entries can have the same DateTimeZone so long as the UTC times are distinct.
		/// There is an overhead when the number of entries reaches <see cref="IParameterTimeHistory.Capacity"/>.
		/// </remarks>
		public override void Add(DateTimeZone time, bool dataBreak, object userObject) {
			bool beginUpdateRaised = false;
			// The stored value is TimeSpan.MinValue, but the undefined flag marks it as having no
			// value; validation is skipped for such entries.
			AddEntry(time, TimeSpan.MinValue, dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised) {
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}

		/// <summary>
		/// Method: Insert() - inserts an entry into the <see cref="IParameterTimeHistoryTimeSpan"/> at a certain DateTimeZone.
		/// </summary>
		/// <remarks>
		/// Returns the index in the Time History at which the value was inserted.
		/// Multiple entries can have the same DateTimeZone so long as the UTC times are distinct.
		/// </remarks>
		public override int Insert(DateTimeZone time, object value, bool dataBreak, object userObject) {
			if (value == null) {
				throw new ArgumentNullException("Value", "ParameterTimeHistoryTimeSpan.Insert - 'value' cannot be 'null'");
			}
			// Conversion happens here so the base Insert receives a TimeSpan; duplicate UTC times
			// are left to the base to check.
			return base.Insert(time, ParameterUtil.ValueToTimeSpan(value), dataBreak, userObject);
		}

		ITimeHistoryRecordTimeSpan IParameterTimeHistoryTimeSpan.Values(int index) {
			// The bounds check is done before locking, so numberEntries is read unlocked.
			if (index < 0 || index >= numberEntries) {
				throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryTimeSpan.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));
			}
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// GetEntry maps the logical index, 0 being the oldest entry, to the physical slot
				// in the circular buffer.
				int entry = GetEntry(index);
				if (entry < 0) {
					throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.Values - no entries exist in the Time History parameter - Value cannot be changed");
				}
				return values[entry];
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		ITimeHistoryRecordTimeSpan IParameterTimeHistoryTimeSpan.Values(DateTime utcDateTime) {
			// The result is cast to the TimeSpan record type, so FindEntry must return a record of
			// this parameter or null.
			return (ITimeHistoryRecordTimeSpan) FindEntry(utcDateTime);
		}

		ITimeHistoryRecordTimeSpan IParameterTimeHistoryTimeSpan.Values(DateTimeZone time) {
			if (time == null) {
				throw new ArgumentNullException("time", "ParameterTimeHistoryTimeSpan.Values - the 'time' argument cannot be 'null'");
			}
			return ((IParameterTimeHistoryTimeSpan) this).Values(time.DateTime);
		}

	#endregion

	#region Serialization/deserialization

		/// <summary>
		/// Method: ToBinary - serializes the value of this in binary form.
		/// </summary>
		public override byte[] ToBinary() {
			if (disposed) { ObjectDisposed("ToBinary"); }
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// Binary output is not supported for this type; the lock is still paired so the
				// throw leaves it balanced.
				throw new NotSupportedException("ParameterTimeHistoryTimeSpan.ToBinary - not yet supported");
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

	#endregion

	#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ParameterTimeHistoryTimeSpan() { }

		/// <summary>
		/// Initializer: Name & ValueDomain constructor - with an associated value domain.
		/// </summary>
		public ParameterTimeHistoryTimeSpan(string name, IValueDomain valueDomain, int capacity) : this(name, valueDomain, capacity, TimeSpan.MinValue) { }

		/// <summary>
		/// Initializer: Name, ValueDomain and defaultValue constructor - with an associated value domain and a default value.
		/// </summary>
		public ParameterTimeHistoryTimeSpan(string name, IValueDomain valueDomain, int capacity, TimeSpan defaultValue) : base(name, valueDomain, capacity) {
			// Set before the buffer exists, so the DefaultValue setter must not touch entries.
			DefaultValue = defaultValue;
			// Every slot is filled with an empty record up front, so the buffer never holds null;
			// records carry their own slot index.
			values = new TimeHistoryRecordTimeSpan[this.capacity];
			for (int i = 0; i < this.capacity; ++i) {
				values[i] = new TimeHistoryRecordTimeSpan(this, i);
			}
		}

		/// <summary>
		/// Initializer: Copy - creates a copy of the source.
		/// </summary>
		public ParameterTimeHistoryTimeSpan(ParameterTimeHistoryTimeSpan par) : base(par) {
			values = new TimeHistoryRecordTimeSpan[capacity];
			IParameterTimeHistoryTimeSpan par_tt = par;
			// Source entries are copied in logical order, so the copy starts unwrapped with the
			// oldest entry in slot 0, and each clone's index is reset to its new slot.
			for (int i = 0; i < numberEntries; ++i) {
				ITimeHistoryRecordTimeSpan value = par_tt.Values(i);
				values[i] = (TimeHistoryRecordTimeSpan) ((ICloneable) value).Clone();
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}
			for (int i = numberEntries; i < capacity; ++i) {
				values[i] = new TimeHistoryRecordTimeSpan(this, i);
			}
		}

		/// <summary>
		/// Initializer: Deserialization - provides a deserialization constructor for this.
		/// </summary>
		public ParameterTimeHistoryTimeSpan(SerializationInfo info, StreamingContext context) : base(info, context) {
			// The default value is read as a TimeSpan, which must agree with the type the base
			// stores under "DefaultValue".
			defaultValue = (TimeSpan) info.GetValue("DefaultValue", ParameterUtil.typeTimeSpan);
			values = new TimeHistoryRecordTimeSpan[capacity];
			for (int i = 0; i < numberEntries; ++i) {
				values[i] = (TimeHistoryRecordTimeSpan) info.GetValue("Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordTimeSpan);
				// Deserialized records are rebound to this parameter and renumbered, as the stored
				// owner and index refer to the source object.
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}
			for (int i = numberEntries; i < capacity; ++i) {
				values[i] = new TimeHistoryRecordTimeSpan(this, i);
			}
		}

		/// <summary>
		/// Initializer: Xml Deserialization - provides an Xml deserialization constructor for this.
		/// </summary>
		public ParameterTimeHistoryTimeSpan(BKXmlTextReader xmlReader) : base(xmlReader) {
			values = new TimeHistoryRecordTimeSpan[capacity];
			for (int i = 0; i < numberEntries; ++i) {
				values[i] = (TimeHistoryRecordTimeSpan) BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordTimeSpan);
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}
			for (int i = numberEntries; i < capacity; ++i) {
				values[i] = new TimeHistoryRecordTimeSpan(this, i);
			}
		}

	#endregion

	#region Private/Protected/Internal methods

		/// <summary>
		/// Size in bytes of one unmanaged TimeSpan value.
		/// </summary>
		private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeTimeSpan);

		/// <summary>
		/// Method: AddEntry - adds another value to the <see cref="ParameterTimeHistory"/>.
		/// </summary>
		/// <remarks>
		/// AddEntry assumes that the ReaderWriter lock has been acquired.
		/// </remarks>
		protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised) {
			if (value == null) {
				throw new ArgumentNullException("Value", "ParameterTimeHistoryTimeSpan.AddEntry - 'value' cannot be 'null'");
			}
			AddEntry(time, ParameterUtil.ValueToTimeSpan(value), dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
		}

		/// <summary>
		/// Method: AddEntry - adds another value to the <see cref="ParameterTimeHistory"/>.
		/// </summary>
		/// <remarks>
		/// AddEntry assumes that the ReaderWriter lock has been acquired.
		/// </remarks>
		protected internal void AddEntry(DateTimeZone time, TimeSpan value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised) {
			// time is checked before locking, so a null argument never takes the lock.
			if (time == null) {
				throw new ArgumentNullException("time", "ParameterTimeHistoryTimeSpan.Add - the 'time' argument cannot be 'null'");
			}
			bool readerLockHeld = false;
			LockCookie cookie = new LockCookie();
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld) {
					cookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				} else {
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			}
			int overwrittenEntry = -1;
			ITimeHistoryRecord overwritten = null;
			try {
				if ((access & ParameterAccess.Write) == 0) {
					throw new InvalidOperationException("ParameterTimeHistoryTimeSpan.Add - parameter cannot be changed");
				}
				// Undefined entries skip validation, since their stored TimeSpan.MinValue carries
				// no meaning.
				if (validating && !undefined && !Validate(value)) {
					throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryTimeSpan.Add - New value: {0} for parameter: {1} is not valid", value, Name));
				}
				// New entries must be strictly later than the last entry. For example, with the
				// last entry at 10:00:00 UTC, an entry at 10:00:00 is rejected and one at 10:00:01
				// is accepted.
				if (endTime != null && endTime.DateTime >= time.DateTime) {
					throw new ArgumentOutOfRangeException("ParameterTimeHistoryTimeSpan.Add - Time for new value is not greater than the time for the last entry of the Time History");
				}
				// AddBefore picks the slot for the new entry and may overwrite the oldest entry or
				// grow the buffer; its before-change events can set beginUpdateRaised.
				AddBefore(value, out overwrittenEntry, out int addedEntry, out int newIndex, out overwritten, addEvent, ref beginUpdateRaised);

				ITimeHistoryRecordTimeSpan newValue = values[newIndex];
				ignoreEvents = true;
				newValue.Time = time;
				newValue.ValueTimeSpan = value;
				newValue.Undefined = undefined;
				newValue.DataBreak = dataBreak;
				newValue.UserObject = userObject;
				ignoreEvents = false;
				// AddAfter runs after the record is filled, so the bookkeeping it does sees the
				// complete entry.
				AddAfter(time, dataBreak, addedEntry);
			}
			finally {
				ignoreEvents = false;
				if (synchronized) {
					if (readerLockHeld) {
						readerWriterLock.DowngradeFromWriterLock(ref cookie);
					} else {
						readerWriterLock.ReleaseWriterLock();
					}
				}
			}
			// An overwritten oldest entry is reported as logical index 0 along with the removed
			// record, before the add event.
			if (overwrittenEntry >= 0) {
				OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { overwritten });
			}
			// The new entry is always the newest, at logical index numberEntries - 1.
			OnAfterChange(addEvent, numberEntries - 1, 1);
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// Method: ExpandCircularBuffer()
		/// </summary>
		protected override void ExpandCircularBuffer(int extraSize) {
			int newCapacity = capacity + extraSize;
			TimeHistoryRecordTimeSpan[] newValues = new TimeHistoryRecordTimeSpan[newCapacity];
			// Entries are copied in logical order, so the grown buffer is unwrapped with the
			// oldest entry in slot 0. For example, capacity 4 with the oldest entry in slot 2 and
			// extraSize 4 gives slots 2,3,0,1 copied to 0..3 and fresh records in slots 4..7.
			for (int i = 0; i < numberEntries; ++i) {
				int entry = GetEntry(i);
				// Records are moved, not cloned, and keep their own index fields; the base must
				// rely on the logical order starting at slot 0 after expansion.
				newValues[i] = values[entry];
			}
			for (int i = numberEntries; i < newCapacity; ++i) {
				newValues[i] = new TimeHistoryRecordTimeSpan(this, i);
			}
			values = newValues;
			capacity = newCapacity;
		}

		/// <summary>
		/// Method: InternalValues() - request a value for internal use.
		/// </summary>
		protected internal override TimeHistoryRecord InternalValues(int index) {
			// index is a physical slot, not a logical one, and is not bounds-checked or locked.
			return values[index];
		}

		/// <summary>
		/// Method: InternalValuesSet() - set a value for internal use.
		/// </summary>
		protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value) {
			if (value == null) {
				throw new ArgumentNullException("value", "ParameterTimeHistoryTimeSpan.InternalValuesSet - 'value' must not be 'null'");
			}
			// Only the TimeSpan record type may be stored, since the buffer array is typed to it.
			TimeHistoryRecordTimeSpan newValue = value as TimeHistoryRecordTimeSpan;
			if (newValue == null) {
				throw new ArgumentException("ParameterTimeHistoryTimeSpan.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordTimeSpan'; type is: {0}", value.GetType().ToString());
			}
			values[index] = newValue;
		}

		/// <summary>
		/// Method: FromBinaryOverride used to deserialize a binary stream to create a time history parameter.
		/// </summary>
		protected override void FromBinaryOverride(byte[] array, ref int offset) {
			throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} - not yet supported", "ParameterTimeHistoryTimeSpan.FromBinaryOverride"));
		}

		/// <summary>
		/// Method: Validate() - checks that the parameter is currently valid.
		/// </summary>
		/// <remarks>
		/// Since the Time History can have many entries - resembling different DateTime times.
		/// there is an optimization to make Validate return 'true' as quickly as possible when the time history is undefined.
		/// </remarks>
		protected override bool Validate() {
			// Returns true for an undefined parameter without taking the lock or visiting any
			// entry.
			if (undefined) {
				return true;
			}
			bool readerLockHeld = false;
			if (synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				IParameterTimeHistoryTimeSpan par_tt = this;
				for (int i = 0; i < numberEntries; ++i) {
					ITimeHistoryRecordTimeSpan value = par_tt.Values(i);
					// Each defined entry is checked against the value domain and constraints;
					// undefined entries are skipped, so a history of only undefined entries is
					// valid.
					if (!value.Undefined && !Validate(value.ValueTimeSpan)) {
						return false;
					}
				}
				return true;
			}
			finally {
				if (synchronized && !readerLockHeld) {
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}

	#endregion
	}

#endregion
}
