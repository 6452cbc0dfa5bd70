/*
 * Keeps a time-ordered history of boolean samples in TimeHistoryRecordBoolean objects, with the
 * newest entry acting as the parameter's current value. Records sit in a fixed-capacity array
 * whose logical order is mapped through the base's GetEntry and LastEntry. Reads, serialization,
 * equality and validation therefore walk logical indexes 0 to numberEntries-1 rather than array
 * slots. Add and AddEntry append samples using the base's AddBefore and AddAfter, while SetValue
 * only rewrites the newest record. When synchronized, readers share readerWriterLock and writers
 * upgrade or take its writer lock; SetValue, the undefined-value setter and AddEntry raise change
 * events after releasing their own lock.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

namespace PRIROLOR.Platform.Utility
	{
	/// <summary>
	/// Serializable works together with GetObjectData and the constructor taking SerializationInfo.
	/// ClassInterfaceType.None generates no COM class interface, so COM clients reach the class
	/// only through the interfaces it implements.
	/// </summary>
	[Serializable()]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("6AD21DC1-E43A-49ce-874F-CFCCACE69A07")]
	internal class ParameterTimeHistoryBoolean : ParameterTimeHistory, IParameterTimeHistoryBoolean, IParameterBoolean
		{
		// constant with which strings which are generated for object serialization need to be consistent
		private const string versionTimeHistoryBoolean = "1";

		#region private parts
		// circular buffer of values of the TimeHistory
		private TimeHistoryRecordBoolean [] values;
		/// <summary>
		/// Marshaled size of the boolean type, computed once when the class is initialized.
		/// </summary>
		private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeBoolean);
		#endregion

		#region ParameterTimeHistory overrides
		/// <summary>
		/// Delegates to the copy constructor, which clones each record instead of sharing it with
		/// the source.
		/// </summary>
		public override object Clone()
			{
			return new ParameterTimeHistoryBoolean(this);
			} // public override object Clone ()
		/// <summary>
		/// The base writes its own state first; entries then follow in logical order under the keys
		/// "Value0" to "Value{numberEntries-1}", which is exactly what the SerializationInfo
		/// constructor reads back into slots 0 upward.
		/// </summary>
		public override void GetObjectData (SerializationInfo info, StreamingContext context)
			{
			// see ParameterBoolean.GetObjectData for explanation of the use of this construct
			bool heldWhenEntering = false;
			// A thread that already holds the writer lock already excludes every other thread, so
			// no reader lock is taken; the same flag stops finally from releasing a lock this
			// method never acquired.
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				base.GetObjectData(info, context);

				for (int index = 0; index < numberEntries; ++index)
					info.AddValue("Value" + index.ToString(), Values(index));
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public override void GetObjectData (SerializationInfo info, StreamingContext context)
		/// <summary>
		/// Mirrors GetObjectData: base content first, then one element per entry in logical order,
		/// each written with its known record type so the XML constructor can read the elements
		/// back under the same names.
		/// </summary>
		public override void BKXmlSerialize (XmlTextWriter xmlTextWriter)
			{
			// see 'GetObjectData' for algorithmic discussion
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				base.BKXmlSerialize(xmlTextWriter);
				// write out the actual array of value
				for (int index = 0; index < numberEntries; ++index)
					BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + index
						.ToString(), ParameterUtil.typeTimeHistoryRecordBoolean, Values(index));
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public override void BKXmlSerialize (XmlTextWriter xmlTextWriter)
		/// <summary>
		/// Entries are compared by logical index, so two histories holding equal records in
		/// different array slots still compare equal; only the records' own Equals decides each
		/// pair.
		/// </summary>
		public override bool Equals(object obj)
			{
			// 'true' if all members of the Parameter class are 'Equals'
			// 'Equals' is overriden for all members
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				if (!base.Equals(obj)) // in base class we verifiy that 'obj' is not 'null' (and for the correct type)
					return false;

				// see reminder note in ParameterBoolean.  Equals
				ParameterTimeHistoryBoolean other = (ParameterTimeHistoryBoolean) obj;
				// Both defaultValue fields are unboxed to bool here, so they must hold a Boolean
				// whenever Equals runs.
				if ((bool) defaultValue != (bool) other.defaultValue)
					return false;
				// object.Equals treats two null undefined values as equal and a null value against
				// a boolean as different.
				if (!object.Equals(undefinedValue, other.undefinedValue))
					return false;

				// Differing entry counts settle the result before any record is compared.
				if (numberEntries != other.numberEntries)
					return false;
				int indexNative;
				for (indexNative = 0; indexNative < numberEntries; ++indexNative) 
					if (!object.Equals(Values(indexNative), other.Values(indexNative)))
						return false;

				return true;
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public override bool Equals(object obj)
		/// <summary>
		/// The hash comes from base state alone; the entry records compared in Equals do not
		/// contribute to it.
		/// </summary>
		public override int GetHashCode()
			{
			return base.GetHashCode();
			} // public override int GetHashCode()
		public override int Rank
			{
			get { return 0; }
			}
		/// <summary>
		/// Reads through ValueBoolean, so it follows the same newest-entry and undefined-value
		/// rules and can throw the same InvalidOperationException.
		/// </summary>
		public override void GetValue(ref bool value)
			{
			value = ValueBoolean;
			}
		/// <summary>
		/// Overwrites the value of the newest record only and never appends an entry. The early
		/// returns inside the try (no change, or a cancelled OnBeforeChange) leave the method
		/// before the after-change notifications at its end, so nothing is reported for them.
		/// </summary>
		public override void SetValue(bool value)
			{
			if (disposed)
				ObjectDisposed("SetValue");
			// to allow other parts concurrent readers in, an exclusive writer acquires ReaderLock and then UpgradeTo the WriterLock
			bool heldWhenEntering = false;
			// The cookie records the reader-lock state so that DowngradeFromWriterLock in finally
			// can give back the reader lock the caller held on entry.
			LockCookie lockCookie = new LockCookie(); ;
			if (synchronized)
				{
				// A thread holding a reader lock must upgrade instead of calling
				// AcquireWriterLock, which would wait on its own reader lock and, with an infinite
				// timeout, never return.
				heldWhenEntering = readerWriterLock.IsReaderLockHeld;
				if (heldWhenEntering)
					lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			// Stays -1 until the newest record is reached; it then holds that record's own Index,
			// which the EntryValue notification reports.
			int index = -1;
			try
			{
				// see in ParameterBoolean.SetValue
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryBoolean.SetValue - property cannot be changed");
				// Validation is skipped entirely when validating is false.
				if (validating && !Validate(value))
					throw new ArgumentOutOfRangeException(string.Format("New value: {0} for parameter: {1} is not valid", value, Name));

				// LastEntry gives the array slot of the newest record, or a negative value when
				// the history is empty, in which case there is no record to overwrite.
				int indexUnderlying = LastEntry();
				if (indexUnderlying < 0)
					throw new InvalidOperationException("ParameterTimeHistoryBoolean.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
				ITimeHistoryRecordBoolean valuesUnderlying = values[indexUnderlying];

				// Unless alwaysUpdate is set, writing the value the newest record already holds
				// does nothing: with the newest record defined and true, SetValue(true) returns
				// here before any event. An undefined record is always rewritten, even with its
				// placeholder value.
				if (!alwaysUpdate && !valuesUnderlying.Undefined && valuesUnderlying.ValueBoolean == value)
					return;

				index = valuesUnderlying.Index;

				if (validating)
				{
					// Both before-change hooks run only when validating is set; a true result from
					// either one cancels the change and leaves the record untouched.
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, index, 1))
						return;
					if (OnBeforeChange(ParameterChange.Value, value))
						return;
				}

				// ignoreEvents is set only while the record's fields are written; finally clears
				// it again so an exception cannot leave it set.
				ignoreEvents = true;
				valuesUnderlying.ValueBoolean = value;
				valuesUnderlying.Undefined = false;
				ignoreEvents = false;
				// Storing an explicit value means the parameter no longer counts as defaulted.
				defaulted = false;
				// update 'undefined'
				ClearUndefined();
				}
			finally
				{
				ignoreEvents = false;
				if (synchronized)
					{
					if (heldWhenEntering)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
					}
				}
			// callbacks are issued only after the lock has been released

			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			// Two notifications follow: the entry-level change for the record's index, then the
			// parameter-level value change.
			OnAfterChange(ParameterChange.Value, value);
			} // public override void SetValue(bool value)
		/// <summary>
		/// The object-typed undefined value boxes the boolean held by the typed interface property,
		/// or stays null when none is set.
		/// </summary>
		public override object UndefinedValue
			{
			// see in ParameterBoolean.UndefinedValue
			get
				{
				if (disposed)
					ObjectDisposed("UndefinedValue");
				bool heldWhenEntering = false;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsWriterLockHeld;
					if (!heldWhenEntering)
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				try
					{
					// A null value is returned as it is; otherwise the typed interface getter
					// unboxes it and the result is boxed again as object.
					if (undefinedValue == null)
						return undefinedValue;
					else
						return ((IParameterBoolean) this).UndefinedValue;
					}
				finally
					{
					if (synchronized && !heldWhenEntering)
						readerWriterLock.ReleaseReaderLock();
					}
				}
			// Non-null input is converted with ParameterUtil.ValueToBoolean and routed through the
			// typed interface setter, which applies the write-access check, the no-change test and
			// the change events. Null skips all of these and is handed to the base property.
			set
				{
				if (disposed)
					ObjectDisposed("UndefinedValue");
				bool heldWhenEntering = false;
				LockCookie lockCookie = new LockCookie(); ;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsReaderLockHeld;
					if (heldWhenEntering)
						lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				try
					{
					if (value != null)
						((IParameterBoolean) this).UndefinedValue = ParameterUtil.ValueToBoolean(value);
					else
						base.UndefinedValue = null;
					}
				finally
					{
					if (synchronized)
						{
						if (heldWhenEntering)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
						}
					}
				} // set
			} // public override object UndefinedValue
		/// <summary>
		/// The object-typed value maps onto ValueBoolean for reading and onto SetValue for writing,
		/// after the input is converted to bool.
		/// </summary>
		public override object Value
			{
			// see in ParameterBoolean.Value
			get
				{
				if (disposed)
					ObjectDisposed("Value");
				bool heldWhenEntering = false;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsWriterLockHeld;
					if (!heldWhenEntering)
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				try
					{
					return ValueBoolean;
					}
				finally
					{
					if (synchronized && !heldWhenEntering)
						readerWriterLock.ReleaseReaderLock();
					}
				}
			set
				{
				if (disposed)
					ObjectDisposed("Value");
				bool heldWhenEntering = false;
				LockCookie lockCookie = new LockCookie(); ;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsReaderLockHeld;
					if (heldWhenEntering)
						lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				try
					{
					// Null has no boolean conversion, so it is rejected before ValueToBoolean is
					// called.
					if (value == null)
						throw new ArgumentNullException("Value", "ParameterTimeHistoryBoolean.Value cannot be 'null'");
					SetValue(ParameterUtil.ValueToBoolean(value));
					}
				finally
					{
					if (synchronized)
						{
						if (heldWhenEntering)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
						}
					}
				} // set
			} // public override object Value
		/// <summary>
		/// The typed current value; its setter only wraps SetValue in the writer lock.
		/// </summary>
		public override bool ValueBoolean
			{
			// see in ParameterBoolean.ValueBoolean
			get
				{
				if (disposed)
					ObjectDisposed("ValueBoolean");
				bool heldWhenEntering = false;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsWriterLockHeld;
					if (!heldWhenEntering)
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				try
					{
					// Resolution order: an empty history throws; otherwise the newest record's
					// value is returned if neither the parameter nor that record is undefined;
					// otherwise the undefined value if it is a Boolean; otherwise it throws. For
					// example, with the newest record undefined and undefinedValue set to false,
					// the getter returns false.
					int index = LastEntry();
					if (index < 0)
						throw new InvalidOperationException("ParameterTimeHistoryBoolean.ValueBoolean - no entries exist in the Time History parameter - Value cannot be returned");
					if (!undefined)
						{
						ITimeHistoryRecordBoolean itemValue = values[index];
						if (!itemValue.Undefined)
							return itemValue.ValueBoolean;
						}
					if (undefinedValue is Boolean)
						return (Boolean) undefinedValue;
					else
						throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
					}
				finally
					{
					if (synchronized && !heldWhenEntering)
						readerWriterLock.ReleaseReaderLock();
					}
				}
			set
				{
				if (disposed)
					ObjectDisposed("ValueBoolean");
				bool heldWhenEntering = false;
				LockCookie lockCookie = new LockCookie(); ;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsReaderLockHeld;
					if (heldWhenEntering)
						lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				try
					{
					// use the adapter method
					SetValue(value);
					}
				finally
					{
					if (synchronized)
						{
						if (heldWhenEntering)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
						}
					}
				} // set
			} // public override bool ValueBoolean
		/// <summary>
		/// Renders through valueDomain: the newest defined record's value, else the undefined
		/// value, else an empty string.
		/// </summary>
		public override string Text()
			{
			// see in ParameterBoolean.Text
			if (disposed)
				ObjectDisposed("Text");
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				// When the parameter is flagged undefined, the entries are not examined, so an
				// empty history throws only when that flag is clear.
				if (!undefined)
				{
					int index = LastEntry();
					if (index < 0)
						throw new InvalidOperationException("ParameterTimeHistoryBoolean.TExt - no entries exist in the Time History parameter - Text cannot be returned");
					ITimeHistoryRecordBoolean itemValue = values[index];
					if (!itemValue.Undefined)
						return valueDomain.Text(itemValue.ValueBoolean);
				}
				if (undefinedValue != null)
					return valueDomain.Text(undefinedValue);
				return "";
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public override string Text()
		/// <summary>
		/// An InvalidCastException from the conversion or from the typed check is turned into
		/// false, so unconvertible input is reported invalid instead of escaping as an exception.
		/// </summary>
		public override bool Validate (object value)
			{
			// see in ParameterBoolean.Validate
			if (disposed)
				ObjectDisposed("Validate");
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				return ((IParameterBoolean) this).Validate(ParameterUtil.ValueToBoolean(value));
				}
			catch (InvalidCastException)
				{
				return false;
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public override bool Validate (object value)
		#region internal implementations of 'ParameterBoolean'
		/// <summary>
		/// The typed undefined value reads as false when none has been set, so this property cannot
		/// tell an unset value from false; the object-typed UndefinedValue returns null in that
		/// case.
		/// </summary>
		bool IParameterBoolean.UndefinedValue
			{
			get
				{
				if (disposed)
					ObjectDisposed("UndefinedValue");
				bool heldWhenEntering = false;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsWriterLockHeld;
					if (!heldWhenEntering)
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				try
					{
					return undefinedValue != null ? (Boolean) undefinedValue : false;
					}
				finally
					{
					if (synchronized && !heldWhenEntering)
						readerWriterLock.ReleaseReaderLock();
					}
				}
			// Changing the undefined value requires write access. An equal value is ignored unless
			// alwaysUpdate is set, and a true result from OnBeforeChange cancels the change.
			// Unlike SetValue, the before-change hook runs whether or not validating is set. Only
			// a completed change reaches OnAfterChange, since the early returns leave the method
			// inside the try.
			set
				{
				if (disposed)
					ObjectDisposed("UndefinedValue");
				bool heldWhenEntering = false;
				LockCookie lockCookie = new LockCookie(); ;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsReaderLockHeld;
					if (heldWhenEntering)
						lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				try
					{
					// throw exception
					if ((access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("ParameterTimeHistoryBoolean.UndefinedValue - property cannot be changed");
					// no change
					if (!alwaysUpdate && object.Equals(undefinedValue, value))
						return;
					// change
					if (OnBeforeChange(ParameterChange.UndefinedValue, value))
						return;
					undefinedValue = value;
					}
				finally
					{
					if (synchronized)
						{
						if (heldWhenEntering)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
						}
					} // finally
				OnAfterChange(ParameterChange.UndefinedValue);
				} // set
			} // bool UndefinedValue
		/// <summary>
		/// Typed counterpart of Value: reads resolve through ValueBoolean and writes go through
		/// SetValue.
		/// </summary>
		bool IParameterBoolean.Value
			{
			get
				{
				if (disposed)
					ObjectDisposed("Value");
				bool heldWhenEntering = false;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsWriterLockHeld;
					if (!heldWhenEntering)
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					}
				try
					{
					return ValueBoolean;
					}
				finally
					{
					if (synchronized && !heldWhenEntering)
						readerWriterLock.ReleaseReaderLock();
					}
				}
			set
				{
				if (disposed)
					ObjectDisposed("Value");
				bool heldWhenEntering = false;
				LockCookie lockCookie = new LockCookie(); ;
				if (synchronized)
					{
					heldWhenEntering = readerWriterLock.IsReaderLockHeld;
					if (heldWhenEntering)
						lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					}
				try
					{
					SetValue(value);
					}
				finally
					{
					if (synchronized)
						{
						if (heldWhenEntering)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
						}
					}
				}
			}
		/// <summary>
		/// A value passes only when both the value domain and the immediate-mode constraints accept
		/// it; a null domain or null constraints impose no restriction.
		/// </summary>
		public virtual bool Validate(bool value)
			{
			// see in ParameterBoolean.Validate(bool)
			if (disposed)
				ObjectDisposed("Validate");
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				// The domain check runs first, so the constraints are consulted only for values
				// the domain accepts.
				if (valueDomain != null && !valueDomain.Validate(value))
					return false;
				if (constraints != null && !constraints.Validate(ParameterConstraintMode.Immediate, this, value))
					return false;
				return true;
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public virtual bool Validate(bool value)
		#endregion
		#endregion
		#region ParameterTimeHistory overrides specific to this type
		/// <summary>
		/// The untyped Values overloads forward to the typed interface implementations, so range
		/// checks and time lookups follow the same rules.
		/// </summary>
		public override ITimeHistoryRecord Values(int index) { return ((IParameterTimeHistoryBoolean) this).Values(index); }
		public override ITimeHistoryRecord Values(DateTime utcDateTime) { return ((IParameterTimeHistoryBoolean) this).Values(utcDateTime); }
		public override ITimeHistoryRecord Values(DateTimeZone time) { return ((IParameterTimeHistoryBoolean) this).Values(time); }
		/// <summary>
		/// The value is converted with ValueToBoolean before AddEntry is called. When AddEntry
		/// reports through beginUpdateRaised that an update bracket was opened, the matching
		/// EndUpdate is raised here after AddEntry has returned.
		/// </summary>
		public override void Add (DateTimeZone time, object value, bool dataBreak, object userObject)
			{
			// 'null' cannot be a member of a strongly-typed collection because then we could no longer strongly-type the collection
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryBoolean.Add - 'value' cannot be 'null'");
			// lock is upgraded later if an entry is added
			bool beginUpdateRaised = false;
			AddEntry(time, ParameterUtil.ValueToBoolean(value), dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			} // public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject)
		/// <summary>
		/// Typed overload: no conversion is needed, and the same EndUpdate pairing applies.
		/// </summary>
		public override void Add (DateTimeZone time, bool value, bool dataBreak, object userObject)
			{
			// see in ParameterTimeHistoryDouble.Add(DateTimeZone, double, ...)
			// lock is upgraded later if an entry is added
			bool beginUpdateRaised = false;
			AddEntry(time, value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			} // public override void Add(DateTimeZone time, bool value, bool dataBreak, object userObject)
		/// <summary>
		/// Adds an entry marked undefined. The false passed here is only a placeholder for the
		/// record's value and is not validated, because AddEntry skips validation for undefined
		/// entries.
		/// </summary>
		public override void Add (DateTimeZone time, bool dataBreak, object userObject)
			{
			// see in ParameterTimeHistoryDouble.Add(DateTimeZone, double, ...)
			// lock is upgraded later if an entry is added
			bool beginUpdateRaised = false;
			AddEntry(time, false, dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			} // public override void Add(DateTimeZone time, bool dataBreak, object userObject)
		/// <summary>
		/// The value is converted to bool and boxed again, so the base Insert always receives a
		/// Boolean whatever convertible type was passed in.
		/// </summary>
		public override int Insert (DateTimeZone time, object value, bool dataBreak, object userObject)
			{
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryBoolean.Insert - 'value' cannot be 'null'");
			return base.Insert(time, (object) ParameterUtil.ValueToBoolean(value), dataBreak, userObject);
			} // public override int Insert(DateTimeZone time, object value, bool dataBreak, object userObject)
		#endregion

		#region PublicImplementations of 'IParameterForTimeHistory'
		// warning: this method does not allow for a transacted usage
		// to access several samples in a consistent manner use 'EvaluateBegin'
		ITimeHistoryRecordBoolean IParameterTimeHistoryBoolean.Values(int index)
			{
			// The range check runs before the lock is taken; valid indexes are 0 to
			// numberEntries-1.
			if (index < 0 || index >= numberEntries)
				throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryBoolean.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
			{
			// GetEntry maps the logical index to its array slot; a negative result is handled as
			// an empty history.
			int indexUnderlying = GetEntry(index);
			if (indexUnderlying < 0)
					throw new InvalidOperationException("ParameterTimeHistoryBoolean.Values - no entries exist in the Time History parameter - Value cannot be changed");
				return values[indexUnderlying];
			}
			finally
			{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
			}
			} // ITimeHistoryRecordBoolean IParameterTimeHistoryBoolean.Values(int index)
		ITimeHistoryRecordBoolean IParameterTimeHistoryBoolean.Values(DateTime utcDateTime)
			{
			// The lookup by UTC time is delegated to the base FindEntry, and its result is cast to
			// the typed record interface.
			return (ITimeHistoryRecordBoolean) FindEntry(utcDateTime);
			} // public ITimeHistoryRecordBoolean IParameterTimeHistoryBoolean.Values(DateTime utcDateTime)
		ITimeHistoryRecordBoolean IParameterTimeHistoryBoolean.Values(DateTimeZone time)
			{
			if (time == null)
				throw new ArgumentNullException("time", "ParameterTimeHistoryBoolean.Values - the 'time' argument cannot be 'null'");
			// Only the DateTime part of the DateTimeZone is used for the lookup.
			return (ITimeHistoryRecordBoolean) FindEntry(time.DateTime);
			} // public ITimeHistoryRecordBoolean IParameterTimeHistoryBoolean.Values(DateTimeZone time)
		#endregion

		#region ParameterTimeHistoryBoolean construction - 'Capacity' in 'ParameterTimeHistory', other constructors execute other constructors which execute 'Capacity' constructor
		/// <summary>
		/// No setup runs here, so values is not allocated by this constructor.
		/// </summary>
		public ParameterTimeHistoryBoolean()
			{
			} // public ParameterTimeHistoryBoolean () ()
		/// <summary>
		/// Chains to the full constructor with a default value of false.
		/// </summary>
		public ParameterTimeHistoryBoolean (string name, IValueDomain valueDomain, int capacity)
			: this(name, valueDomain, capacity, false)
			{
			} // public ParameterTimeHistoryBoolean (name, valueDomain, capacity)
		/// <summary>
		/// The base constructor sets this.capacity first. Every slot is then pre-filled with an
		/// empty record that knows its owner and slot number, so AddEntry later writes into
		/// existing records instead of creating them.
		/// </summary>
		public ParameterTimeHistoryBoolean(string name, IValueDomain valueDomain, int capacity, bool defaultValue)
			: base(name, valueDomain, capacity)
			{
			DefaultValue = defaultValue;
			values = new TimeHistoryRecordBoolean[this.capacity];
			for (int index = 0; index < this.capacity; ++index)
				values[index] = new TimeHistoryRecordBoolean(this, index);
			} // public ParameterTimeHistoryBoolean(string name, IValueDomain valueDomain, int capacity, bool defaultValue)
		#endregion
		#region ParameterTimeHistoryBoolean streaming - Clone (), GetObjectData (), BKXmlSerialize (), constructors ()
		/// <summary>
		/// capacity and numberEntries are those set by base(par). Entries are cloned in logical
		/// order into slots 0 upward, so the copy starts unrotated whatever slot arrangement par
		/// had. Each clone is re-pointed at this instance and renumbered to its new slot, and the
		/// remaining capacity gets fresh records.
		/// </summary>
		public ParameterTimeHistoryBoolean (ParameterTimeHistoryBoolean par)
			: base(par)
			{
			values = new TimeHistoryRecordBoolean[capacity];
			IParameterTimeHistoryBoolean parValues = par;
			for (int indexEntries = 0; indexEntries < numberEntries; ++indexEntries) 
				{
				ITimeHistoryRecordBoolean parValuesEntry = parValues.Values(indexEntries);
				values[indexEntries] = (TimeHistoryRecordBoolean) ((ICloneable) parValuesEntry).Clone();
				values[indexEntries].Parameter = this;
				values[indexEntries].IndexInternal = indexEntries;
				}
			for (int indexBuffer = numberEntries; indexBuffer < capacity; ++indexBuffer) 
				values[indexBuffer] = new TimeHistoryRecordBoolean(this, indexBuffer);
			} // public ParameterTimeHistoryBoolean (ParameterTimeHistoryBoolean par)
		/// <summary>
		/// Reads back the entries GetObjectData wrote, using the same "Value"+index keys, into
		/// slots 0 upward. Each record is set to belong to this instance and given its slot number,
		/// and slots beyond numberEntries get empty records.
		/// </summary>
		public ParameterTimeHistoryBoolean(SerializationInfo info, StreamingContext context)
			: base(info, context)
			{
			values = new TimeHistoryRecordBoolean[capacity];
			// defaultValue is assigned directly from the "DefaultValue" entry of info.
			defaultValue = info.GetBoolean("DefaultValue");
			for (int index = 0; index < numberEntries; ++index) 
				{
				values[index] = (TimeHistoryRecordBoolean) info.GetValue("Value" + index.ToString(), ParameterUtil.typeTimeHistoryRecordBoolean);
				values[index].Parameter = this;
				values[index].IndexInternal = index;
				}
			for (int index = numberEntries; index < capacity; ++index) 
				values[index] = new TimeHistoryRecordBoolean(this, index);
			} // public ParameterTimeHistoryBoolean (SerializationInfo info, StreamingContext context)
		// deserialization constructor
		public ParameterTimeHistoryBoolean (BKXmlTextReader xmlReader)
			: base(xmlReader)
			{
			// XML counterpart of the SerializationInfo constructor; the elements must appear with
			// the names and in the order that BKXmlSerialize writes them.
			values = new TimeHistoryRecordBoolean[capacity];
			for (int index = 0; index < numberEntries; ++index)
				{
				values[index] = (TimeHistoryRecordBoolean) BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + index.ToString(), ParameterUtil.typeTimeHistoryRecordBoolean);
				values[index].Parameter = this;
				values[index].IndexInternal = index;
				}
		for (int index = numberEntries; index < capacity; ++index) 
				values[index] = new TimeHistoryRecordBoolean(this, index);
			} // public ParameterTimeHistoryBoolean( BKXmlTextReader xmlReader)
		#endregion
		#region ParameterTimeHistoryBoolean binary support methods
		public override byte[] ToBinary()
			{
			if (disposed)
				ObjectDisposed("ToBinary");
			bool heldWhenEntering = false;
			if (synchronized)
				{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			try
				{
				// Binary form is not supported: after the disposal check this always throws
				// NotSupportedException, and finally releases any reader lock taken above.
				throw new NotSupportedException("ParameterTimeHistoryBoolean.ToBinary - not yet supported");
				}
			finally
				{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
				}
			} // public override byte[] ToBinary()
		protected override void FromBinaryOverride(byte[] array, ref int offset)
			{
			// Reading the binary form is not supported either, so this always throws.
			throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} - not yet supported", "ParameterTimeHistoryBoolean.FromBinaryOverride"));
			} // FromBinaryOverride(byte[] array, ref int offset)
		#endregion
		#region ParameterTimeHistoryBoolean validation support methods
		/// <summary>
		/// An undefined parameter passes without its entries being checked. Otherwise each defined
		/// entry must pass Validate(bool), and undefined entries are skipped, so a history holding
		/// only undefined entries is valid.
		/// </summary>
		protected override bool Validate()
			{
			if (undefined)
				return true;
			bool heldWhenEntering = false;
			if (synchronized)
			{
				heldWhenEntering = readerWriterLock.IsWriterLockHeld;
				if (!heldWhenEntering)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				IParameterTimeHistoryBoolean parTyped = this;
				// we must validate the entire time history.   assume nonuniformity of entries
				for (int index = 0; index < numberEntries; ++index)
				{
					ITimeHistoryRecordBoolean valuesEntry = parTyped.Values(index);
					if (valuesEntry.Undefined)
						continue;
					if (!Validate(valuesEntry.ValueBoolean))
						return false;
				}
				return true;
		        }
			finally
			{
				if (synchronized && !heldWhenEntering)
					readerWriterLock.ReleaseReaderLock();
			}
		} // protected override bool Validate()
		#endregion
		#region protected methods specific to 'ParameterTimeHistoryBoolean' - 'ExpandCircularBuffer()', 'AddEntry()', InternalValues(), InternalValuesSet()
		/// <summary>
		/// Moves the entries in logical order into the first numberEntries slots of a larger array,
		/// so the buffer is unrotated afterwards; the existing record objects move and are not
		/// copied. Example: capacity 4 with 3 entries and extraSize 2 gives newCapacity 6, with
		/// entries in slots 0 to 2 and new empty records numbered 3, 4 and 5. Because extraSize is
		/// not checked, callers must keep newCapacity at least numberEntries.
		/// </summary>
		protected override void ExpandCircularBuffer (int extraSize)
			{
			// important: no checking is performed on the validity of these parameters
			int newCapacity = capacity + extraSize;
			TimeHistoryRecordBoolean [] newValues = new TimeHistoryRecordBoolean[newCapacity];
			for (int index = 0; index < numberEntries; ++index)
			{
				int indexValues = GetEntry(index);
				newValues[index] = values[indexValues];
			}
			for (int index = numberEntries; index < newCapacity; ++index)
				newValues[index] = new TimeHistoryRecordBoolean(this, index);
			values = newValues;
			// capacity is updated right after values is replaced, so both describe the new array.
			capacity = newCapacity;
			} // protected override void ExpandCircularBuffer (int extraSize)
		/// <summary>
		/// The object overload rejects null, converts the value with ValueToBoolean and continues
		/// in the typed overload.
		/// </summary>
		protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak,
				bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
			{
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryBoolean.AddEntry - 'value' cannot be 'null'");
			AddEntry(time, ParameterUtil.ValueToBoolean(value), dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
			} // protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, ...)
		protected internal void AddEntry(DateTimeZone time, bool value, bool dataBreak,
				bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
			{
			// A null time is rejected before any lock is taken.
			if (time == null)
				throw new ArgumentNullException("time", "ParameterTimeHistoryBoolean.Add - the 'time' argument cannot be 'null'");
			bool heldWhenEntering = false;
			LockCookie lockCookie = new LockCookie(); ;
			if (synchronized)
				{
				// The same upgrade rule as in SetValue applies: a thread already holding a reader
				// lock upgrades instead of waiting on itself.
				heldWhenEntering = readerWriterLock.IsReaderLockHeld;
				if (heldWhenEntering)
					lockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			// indexUpdateBegin stays -1 unless AddBefore reports a removed record; it and
			// updateBeginData are read after the lock is released to raise the Remove event.
			int indexUpdateBegin = -1;
			ITimeHistoryRecord updateBeginData = null;
			try
			{
				// see in ParameterBoolean.SetValue for locking and some discussion
				// mimic 'SetValue'
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryBoolean.Add - parameter cannot be changed");
				// Undefined entries skip validation because their value is only a placeholder.
				if (validating && !undefined && !Validate(value))
					throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryBoolean.Add - New value: {0} for parameter: {1} is not valid", value, Name));
				// When endTime is set, times must strictly increase: with the last entry at 10:00,
				// a new entry at 10:00 is rejected, as is any earlier time.
				if (endTime != null && endTime.DateTime >= time.DateTime)
					throw new ArgumentOutOfRangeException("ParameterTimeHistoryBoolean.Add - Time for new value is not greater than the time for the last entry of the Time History");

				int indexUnderlying;
				int indexOverringNew;
				// AddBefore chooses the array slot the new sample is written into and gives
				// indexUnderlying for AddAfter. It may also open an update bracket, which it
				// reports through beginUpdateRaised to the Add caller.
				AddBefore(value, out indexUpdateBegin, out indexUnderlying, out indexOverringNew, out updateBeginData, addEvent, ref beginUpdateRaised);

				// set the new values
				ITimeHistoryRecordBoolean valuesNew = values[indexOverringNew];
				// The new record's fields are written with ignoreEvents set; finally clears the
				// flag even if an assignment throws.
				ignoreEvents = true;
				valuesNew.Time = time;
				valuesNew.ValueBoolean = value;
				valuesNew.Undefined = undefined;
				valuesNew.DataBreak = dataBreak;
				valuesNew.UserObject = userObject;
				ignoreEvents = false;

				// AddAfter runs only once the record is fully written, receiving the new time, the
				// dataBreak flag and indexUnderlying from AddBefore.
				AddAfter(time, dataBreak, indexUnderlying);
				}
			finally
				{
				ignoreEvents = false;
				if (synchronized)
					{
					if (heldWhenEntering)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
					}
				}
			// Remove is raised only when AddBefore reported a removed record, and it carries
			// that record.
			if (indexUpdateBegin >= 0)
				OnAfterChange(ParameterTimeHistoryChange.Remove,
					0, 1, new ITimeHistoryRecord[] {updateBeginData});

			// numberEntries - 1 is the logical index of the newest entry, the one just added; the
			// parameter-level Value change follows.
			OnAfterChange(addEvent, numberEntries - 1, 1);
			OnAfterChange(ParameterChange.Value);
		} // protected void AddEntry(DateTimeZone time, bool value, bool dataBreak, bool undefined, ...)
		/// <summary>
		/// Indexes the array slot directly, with no GetEntry mapping, range check or lock, so
		/// callers must pass an underlying slot number.
		/// </summary>
		protected internal override TimeHistoryRecord InternalValues(int index)
			{
			return values[index];
			} // TimeHistoryRecord InternalValues(int index)
		/// <summary>
		/// Stores a record into a raw array slot; only TimeHistoryRecordBoolean instances are
		/// accepted, so the typed array never holds another record type.
		/// </summary>
		protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
			{
			// 'TimeHistoryRecord' is an abstract base type
			if (value == null)
				throw new ArgumentNullException("value", "ParameterTimeHistoryBoolean.InternalValuesSet - 'value' must not be 'null'");
			if (value as TimeHistoryRecordBoolean == null)
				throw new ArgumentException("ParameterTimeHistoryBoolean.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordBoolean'; type is: {0}", value.GetType().ToString());
			values[index] = (TimeHistoryRecordBoolean) value;
			} // protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
		#endregion
		} // internal class ParameterTimeHistoryBoolean : ParameterTimeHistory, IParameterTimeHistoryBoolean
	} // namespace PRIROLOR.Platform.Utility
