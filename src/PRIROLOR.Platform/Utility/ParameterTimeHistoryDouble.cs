using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using System.Xml;
using System.Globalization;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Implementation of the IParameterTimeHistoryDouble interface
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("227EB375-8C5A-4827-AAF7-307220613E21")]
	internal class ParameterTimeHistoryDouble : ParameterTimeHistory,
		IParameterTimeHistoryDouble, IParameterDouble
	{
		/// <summary>
		/// Version string - saved during serialization, to ensure serialization is not done between
		/// versions when it might cause problems
		/// </summary>
		private const string	versionTimeHistoryDouble = "1";

		/// <summary>
		/// Size of the 'double' value (in bytes) (when stored in binary format)
		/// </summary>
		private static readonly int	sizeValue = Marshal.SizeOf(ParameterUtil.typeDouble);

		/// <summary>
		/// Array of parameter values (which are 'double's) - only entries from 0 to numberEntries are valid - other
		/// entries are pre-allocated, to save the need to do this on the fly
		/// </summary>
		private TimeHistoryRecordDouble[]			values;

		/// <summary>
		/// Makes a copy of the object
		/// </summary>
		/// <returns>The new copy of the object</returns>
		public override object Clone()
		{
			return new ParameterTimeHistoryDouble(this);
		}


		/// <summary>
		/// Serialize the ParameterTimeHistory instance (used when copying the parameter,  perhaps over a remoting boundary)
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			bool	acquiredReaderLock = false;
			// Reader-lock pattern used throughout: if this thread already holds the writer lock,
			// no reader lock is taken, and the finally block then releases nothing. Otherwise a
			// reader lock is taken and always released in the finally block.
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				base.GetObjectData(info, context);
				// Each entry is stored under the key "Value" followed by its logical index
				// (Value0, Value1, ...). The deserializing constructor reads these same keys back
				// in the same order.
				for (int i = 0; i < numberEntries; i++)
					info.AddValue("Value" + i.ToString(), Values(i));
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Serialize to XmlWriter; derived classes will override this, to get additional information from their implementation to be serialized
		/// </summary>
		/// <param name="xmlTextWriter">XmlWriter, where to place serialized data</param>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				base.BKXmlSerialize(xmlTextWriter);
				for (int i = 0; i < numberEntries; i++)
					BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + i.ToString(),
										ParameterUtil.typeTimeHistoryRecordDouble, Values(i));
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object
		/// </summary>
		/// <param name="obj">The object to compare with the current object</param>
		/// <returns>true if the specied object is equal to the current object, otherwise false</returns>
		public override bool Equals(object obj)
		{
			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				if (!base.Equals(obj))
					return false;

				ParameterTimeHistoryDouble	par	= (ParameterTimeHistoryDouble)obj;
				if ((double)defaultValue != (double)par.defaultValue)
					return false;
				if (!object.Equals(undefinedValue, par.undefinedValue))
					return false;

				if (numberEntries != par.numberEntries)
					return false;
				for (int i = 0; i < numberEntries; i++)
					if (!Values(i).Equals(par.Values(i)))
						return false;

				return true;
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// GetHashCode override (since Equals is overriden)
		/// </summary>
		/// <returns>hash code for the object</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}


		/// <summary>
		/// Rank of the parameter
		/// </summary>
		public override int Rank
		{
			get
			{
				// A time history of scalar doubles reports rank 0.
				return 0;
			}
		}

        /// <summary>
        /// Get the current Value as a 'double'
        /// </summary>
        /// <param name="value">Where to place the current Value as a 'double'</param>
        public override void GetValue(ref double value)
        {
            value = ValueDouble;
        }

		/// <summary>
		/// Set the Value of the Time History parameter using a double.
		/// <para>Applies to the most recently recorded Time History record - no new record is added.</para>
		/// </summary>
		/// A <see cref="System.InvalidOperationException">InvalidOperationException</see>
		/// is thrown when the parameter is not writeable
		/// <param name="value">Input & Output double Value of the Parameter.</param>
		public override  void SetValue(double value)
		{
			if (disposed)
				ObjectDisposed("SetValue");

			bool		acquiredReaderLock	= false;
			// Writer-lock pattern used throughout: a reader lock held by this thread is upgraded,
			// and the cookie lets the finally block downgrade back to exactly that reader state.
			// Otherwise a fresh writer lock is taken and then released.
			LockCookie	cookie				= new LockCookie();
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
				if (acquiredReaderLock)
					cookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			// This stays -1 only on paths that return or throw before reaching the events below.
			int	index = -1;				// Index of slot containing value to set
			try
			{
				// ParameterTimeHistory.Add
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDouble.SetValue - property cannot be changed");
				// A value is checked only while validating is on. Otherwise any double is stored.
				if (validating && !Validate(value))
					throw new ArgumentOutOfRangeException(string.Format("New value: {0} for parameter: {1} is not valid", value, Name));

				// ParameterTimeHistory.EditLast
				int	lastEntry = LastEntry();
				if (lastEntry < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDouble.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
				TimeHistoryRecordDouble	val = values[lastEntry];			// Strongly Typed...
				// Writing the value a defined entry already holds is a no-op that raises no
				// events, unless alwaysUpdate forces the change through.
				if (!alwaysUpdate && !val.Undefined && val.ValueDouble == value)
					return;
				index = val.Index;

				// ParameterTimeHistory.EditBefore
				if (validating)
				{
					// Either before-change handler may veto the write by returning true. The
					// method then returns without changing anything and without raising any
					// after-change event.
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, index, 1))
						return;
					if (base.OnBeforeChange(ParameterChange.Value, value))
						return;
				}
				// ParameterTimeHistory.OnChanged
				ignoreEvents		= true;
				val.ValueDouble		= value;
				val.Undefined		= false;
				ignoreEvents		= false;

				defaulted			= false;
				// Once the last entry holds a real value, both the defaulted and the undefined
				// state of the parameter are cleared.
				ClearUndefined();
			}
			finally
			{
				ignoreEvents		= false;
				if (synchronized) 
				{
					// restore the lock...
					if (acquiredReaderLock)
						readerWriterLock.DowngradeFromWriterLock(ref cookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// After-change events run outside the lock, so that handlers can read or write this
			// parameter from other threads without deadlocking.
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// Value used when Value would be undefined (e.g. when adding a data break, and the Value would be undefined)
		/// </summary>
		public override object UndefinedValue
		{
			get
			{
				if (disposed)
					ObjectDisposed("UndefinedValue");

				bool	acquiredReaderLock = false;
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
					if (!acquiredReaderLock)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// A null undefinedValue is returned as null. Otherwise the value comes through
					// the strongly typed double property.
					if (undefinedValue == null)
						return undefinedValue;
					else
						return ((IParameterDouble)this).UndefinedValue;
				}

				finally
				{
					if (synchronized && !acquiredReaderLock)
						readerWriterLock.ReleaseReaderLock();
				}
			}

			set
			{
				if (disposed)
					ObjectDisposed("UndefinedValue");

				bool		acquiredReaderLock	= false;
				LockCookie	cookie				= new LockCookie();
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
					if (acquiredReaderLock)
						cookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					// A non-null value is converted to double, and goes through the typed setter
					// with its access check and events. A null value goes to the base
					// implementation instead.
					if (value != null) 
						((IParameterDouble)this).UndefinedValue = ParameterUtil.ValueToDouble(value);
					else 
						base.UndefinedValue = null;
				}

				finally
				{
					if (synchronized) 
					{
						// restore the lock...
						if (acquiredReaderLock)
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// Get the current value, as the default type for the class (typically the base, non-strongly typed case).
		/// ValueAll provides value if an index is passed i.e. the value recorded at the index position
		/// </summary>
		public override object Value
		{
			get
			{
				if (disposed)
					ObjectDisposed("Value");

				bool	acquiredReaderLock = false;
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
					if (!acquiredReaderLock)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					return ValueDouble;
				}

				finally
				{
					if (synchronized && !acquiredReaderLock)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (disposed)
					ObjectDisposed("Value");

				bool		acquiredReaderLock	= false;
				LockCookie	cookie				= new LockCookie();
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
					if (acquiredReaderLock)
						cookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					// Null is rejected here, because a history of doubles has no null value. The
					// conversion below may throw on incompatible types.
					if (value == null)
						throw new ArgumentNullException("Value", "ParameterTimeHistoryDouble.Value cannot be 'null'");
					SetValue(ParameterUtil.ValueToDouble(value));					// Throws 'System.InvalidOperationException' if parameter is not editable
				}

				finally
				{
					if (synchronized) 
					{
						// restore the lock...
						if (acquiredReaderLock)
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// Returns the currently recorded value in the parameter.
		/// <para>If parameter is undefined, then return 'same' value as for 'Value'</para>
		/// <para>Note there is some potential confusion, since TimeHistoryValue.UndefinedValue must still be queried, to
		/// determine if the Value of the parameter when it is undefined.</para>
		/// </summary>
		public override double ValueDouble
		{
			get
			{
				if (disposed)
					ObjectDisposed("ValueDouble");

				bool	acquiredReaderLock = false;
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
					if (!acquiredReaderLock)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					int	lastEntry = LastEntry();
					if (lastEntry < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDouble.ValueDouble - no entries exist in the Time History parameter - Value cannot be returned");
					// The current value is taken from the last entry, unless either the whole
					// parameter or that entry is undefined. In that case, a double undefinedValue
					// stands in, and otherwise the read throws.
					if (!undefined)
					{
						TimeHistoryRecordDouble	val = values[lastEntry];					// Strongly Typed...
						if (!val.Undefined)
							return val.ValueDouble;
					}
					if (undefinedValue is double)
						return (double)undefinedValue;
					throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
				}

				finally
				{
					if (synchronized && !acquiredReaderLock)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (disposed)
					ObjectDisposed("ValueDouble");

				bool		acquiredReaderLock	= false;
				LockCookie	cookie				= new LockCookie();
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
					if (acquiredReaderLock)
						cookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					SetValue(value);
				}

				finally
				{
					if (synchronized) 
					{
						// restore the lock...
						if (acquiredReaderLock)
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// The Text representation of the Value property of the Parameter.
		/// </summary>
		public override string Text()
		{
			if (disposed)
				ObjectDisposed("Text");

			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The same fallback order as ValueDouble applies, except that when no undefined
				// value is set, the result is an empty string rather than an exception.
				if (!undefined)
				{
					int	lastEntry = LastEntry();
					if (lastEntry < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDouble.TExt - no entries exist in the Time History parameter - Text cannot be returned");
					TimeHistoryRecordDouble	val = values[lastEntry];			// Strongly Typed...
					if (!val.Undefined)
						return valueDomain.Text(val.ValueDouble);
				}
				if (undefinedValue != null)
					return valueDomain.Text(undefinedValue);
				return "";
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Should the value be validated?
		/// <para>The type of the value should have been changed into the correct type for the Value by 
		/// this stage - Validate (with an object parameter) should do the type checking / conversion
		/// </para>
		/// </summary>
		/// <param name="value">Value (as an object) to check if the value is valid</param>
		/// <returns></returns>
		public override bool Validate(object value)
		{
			if (disposed)
				ObjectDisposed("Validate");

			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// A value that cannot be converted to double counts as invalid rather than
				// throwing.
				return Validate(ParameterUtil.ValueToDouble(value));
			}

			catch (InvalidCastException)
			{
				return false;
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}


		/// <summary>
		/// Value used when Value is undefined (e.g. when adding a data break, and the Value would be undefined)
		/// </summary>
		double IParameterDouble.UndefinedValue
		{
			get
			{
				if (disposed)
					ObjectDisposed("UndefinedValue");

				bool	acquiredReaderLock = false;
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
					if (!acquiredReaderLock)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// When no undefined value is set, the typed view reports 0.
					return (undefinedValue != null ? (double)undefinedValue : 0);
				}

				finally
				{
					if (synchronized && !acquiredReaderLock)
						readerWriterLock.ReleaseReaderLock();
				}
			}

			set
			{
				if (disposed)
					ObjectDisposed("UndefinedValue");

				bool		acquiredReaderLock	= false;
				LockCookie	cookie				= new LockCookie();
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
					if (acquiredReaderLock)
						cookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					if ((access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("ParameterTimeHistoryDouble.UndefinedValue - property cannot be changed");
					// Assigning the current undefined value again raises no events, unless
					// alwaysUpdate forces it.
					if (!alwaysUpdate && object.Equals(undefinedValue, value))
						return;
					// A before-change handler returning true vetoes the change.
					if (OnBeforeChange(ParameterChange.DefaultValue, value))
						return;
					undefinedValue = value;
				}

				finally
				{
					if (synchronized) 
					{
						// restore the lock...
						if (acquiredReaderLock)
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}

				// The event is raised after the lock has been released, and only when the value
				// was actually stored.
				OnAfterChange(ParameterChange.DefaultValue);
			}
		}

		/// <summary>
		/// Get the current value / set a new value, as the default type for the class (typically the base, non-strongly typed case).
		/// </summary>
		double IParameterDouble.Value
		{
			get
			{
				if (disposed)
					ObjectDisposed("Value");

				bool	acquiredReaderLock = false;
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
					if (!acquiredReaderLock)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					return ValueDouble;
				}

				finally
				{
					if (synchronized && !acquiredReaderLock)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (disposed)
					ObjectDisposed("Value");
				bool		acquiredReaderLock	= false;
				LockCookie	cookie				= new LockCookie();
				if (synchronized) 
				{
					acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
					if (acquiredReaderLock)
						cookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					SetValue(value);												// Throws 'System.InvalidOperationException' if parameter is not editable
				}

				finally
				{
					if (synchronized) 
					{
						// restore the lock...
						if (acquiredReaderLock)
							readerWriterLock.DowngradeFromWriterLock(ref cookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// Is the value valid?  The value should be valid against the value domain, and satisfy any defined constraints.
		/// <para>Undefined values? Refer to <see cref="IParameter.Undefined"> IParameter.Undefined</see></para>
		/// </summary>
		/// <param name="value">Value (as a 'double') to check if the value is valid</param>
		/// <returns></returns>
		public virtual bool Validate(double value)
		{
			if (disposed)
				ObjectDisposed("Validate");

			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// Both checks are optional: a null value domain or null constraints accept every
				// value.
				if (valueDomain != null && !valueDomain.Validate(value))
					return false;

				if (constraints != null && !constraints.Validate(ParameterConstraintMode.Immediate, this, value))
					return false;

				return true;
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}


		/// <summary>
		/// Indexer which returns the TimeHistory record at a time 'index' of the Time History
		/// </summary>
		/// <para>Indexer ranges from 0 .. (numberEntries-1)</para>
		public override ITimeHistoryRecord Values(int index)
		{
			return ((IParameterTimeHistoryDouble)this).Values(index);
		}

		/// <summary>
		/// This method finds the entry in the parameter whose time most closely matches the date and time
		/// <para>The entry returned uses a linear search from the most recent value.  If the caller often uses
		/// values near the beginning of a script (e.g. values within a limit for a long time), THEN consider
		/// implementing a better algorithm, and/or change the search algorithm to search from the beginning</para>
		/// </summary>
		/// A <see cref="System.ArgumentOutOfRangeException" /> exception is raised if dateTime parameter is outside the recorded data interval
		/// <param name="utcDateTime">UTC date & time to check for.</param>
		/// <returns>Time History Record found, which matches the time</returns>
		public override ITimeHistoryRecord Values(DateTime utcDateTime)
		{
			return ((IParameterTimeHistoryDouble)this).Values(utcDateTime);
		}

		/// <summary>
		/// Finds the value recorded at a specified time in the parameter.
		/// <para>Note that the PRIROLOR local time is chosen (this might differ from the time on the local PC)</para>
		/// </summary>
		/// A <see cref="System.ArgumentOutOfRangeException" /> exception is raised if date is outside the recorded data interval
		/// <param name="time">Date & time to check for.</param>
		/// <returns>Time History Record found, which matches the time</returns>
		public override ITimeHistoryRecord Values(DateTimeZone time)
		{
			return ((IParameterTimeHistoryDouble)this).Values(time);
		}


		/// <summary>
		/// Add an entry (after the last entry in the parameter) to the Time History of the Time History parameter
		/// <para>Note that this will add an entry after the last entry in the Parameter (an error if time argument
		/// is before this time)</para>
		/// <para>The 'time' parameter should always be strictly greater than the 'time' of the previous Time History entry</para>
		/// </summary>
		/// <param name="time">Date & time recorded for the entry.  Note this is before the Trig</param>
		/// <param name="value">Value to be added to the Time History</param>
		/// <param name="dataBreak">Is this the first recorded value in a run?</param>
		/// <param name="userObject">User object associated with each sample - typically 'null'</param>
		public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryDouble.Add - 'value' cannot be 'null'");

			bool		beginUpdateRaised	= false;
			AddEntry(time, ParameterUtil.ValueToDouble(value), dataBreak, false, userObject,
						ParameterTimeHistoryChange.Add, ref beginUpdateRaised);			// Type conversion; may throw exception
			// A BeginUpdate raised while adding is closed here with a DataFile event over the
			// whole list (index -1, count 0).
			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);			// Update entire list
		}

		/// <summary>
		/// Add an entry (after the last entry in the parameter) to the Time History of the Time History parameter
		/// <para>Note that this will add an entry after the last entry in the Parameter (an error if time argument
		/// is before this time)</para>
		/// <para>The 'time' parameter should always be strictly greater than the 'time' of the previous Time History entry</para>
		/// </summary>
		/// <param name="time">Date & time recorded for the entry.  Note this is before the Trig</param>
		/// <param name="value">Value to be added to the Time History</param>
		/// <param name="dataBreak">Is this the first recorded value in a run?</param>
		/// <param name="userObject">User object associated with each sample - typically 'null'</param>
		public override void Add(DateTimeZone time, double value, bool dataBreak, object userObject)
		{
			bool		beginUpdateRaised	= false;
			AddEntry(time, value, dataBreak, false, userObject,
						ParameterTimeHistoryChange.Add, ref beginUpdateRaised);		// Type conversion; may throw exception
			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);			// Update entire list
		}

		/// <summary>
		/// Add an undefined Value (after the last entry in the parameter) to the Time History of the Time History parameter
		/// </summary>
		/// <param name="time">Date & time recorded for the entry.  Note this is before the Trig</param>
		/// <param name="dataBreak">Is this the first recorded value in a run?</param>
		/// <param name="userObject">User object associated with each sample - typically 'null'</param>
		public override void Add(DateTimeZone time, bool dataBreak, object userObject)
		{
			bool		beginUpdateRaised	= false;
			// An undefined entry is added with a placeholder value of false, which is converted to
			// a double. The undefined flag is true, so validation is skipped.
			AddEntry(time, false, dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);	// Type conversion; may throw exception
			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);			// Update entire lis
		}

		/// <summary>
		/// Add an entry (before the last entry in the parameter) to the Time History of the Time History parameter
		/// <para>Note that this will add an entry before the last entry in the Parameter (a no-op if time argument
		/// is after this time)</para>
		/// <para>The 'time' parameter should always be strictly less than the 'time' of the following Time History entry</para>
		/// </summary>
		/// <param name="time">Date & time recorded for the entry.  Note this is before the Trig</param>
		/// <param name="value">Value to be added to the Time History</param>
		/// <param name="dataBreak">Is this the first recorded value in a run?</param>
		/// <param name="userObject">User object associated with each sample - typically 'null'</param>
		/// <returns>Index value of entry inserted. -1 indicates no entry was added</returns>
		public override int Insert(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryDouble.Insert - 'value' cannot be 'null'");
			// The value is converted to double before the base insert, so the stored type always
			// matches this class.
			return base.Insert(time, (object)ParameterUtil.ValueToDouble(value), dataBreak, userObject);
		}


		/// <summary>
		/// Implementation of the 'IParameterTimeHistoryDouble' interface
		/// </summary>
		/// Indexer which returns the TimeHistory record at a time 'index' of the Time History
		/// <para>Indexer ranges from 0 .. (numberEntries-1)</para>
		ITimeHistoryRecordDouble IParameterTimeHistoryDouble.Values(int index)
		{
			// The bounds check runs before any lock is taken. numberEntries is therefore read
			// without a lock here.
			if (index < 0 || index >= numberEntries)
				throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryDouble.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));

			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The logical index, where 0 is the oldest entry, is mapped to a physical slot in
				// the circular array.
				int	entryIndex = GetEntry(index);
				if (entryIndex < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDouble.Values - no entries exist in the Time History parameter - Value cannot be changed");
				return values[entryIndex];
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// This method finds the entry in the parameter whose time most closely matches the date and time
		/// <para>The entry returned uses a linear search from the most recent value.  If the caller often uses
		/// values near the beginning of a script (e.g. values within a limit for a long time), THEN consider
		/// implementing a better algorithm, and/or change the search algorithm to search from the beginning</para>
		/// <para>A <see cref="System.ArgumentOutOfRangeException" /> exception is raised if dateTime parameter is outside the recorded data interval</para>
		/// </summary>
		/// <param name="utcDateTime">UTC date & time to check for.</param>
		/// <returns>Time History Record found, which matches the time</returns>
		ITimeHistoryRecordDouble IParameterTimeHistoryDouble.Values(DateTime utcDateTime)
		{
			// The cast assumes that FindEntry returns one of this class's double records.
			return (ITimeHistoryRecordDouble)FindEntry(utcDateTime);
		}

		/// <summary>
		/// Finds the value recorded at a specified time in the parameter.
		/// <para>Note that the PRIROLOR local time is chosen (this might differ from the time on the local PC)</para>
		/// </summary>
		/// A <see cref="System.ArgumentOutOfRangeException" /> exception is raised if date is outside the recorded data interval
		/// <param name="time">Date & time to check for.</param>
		/// <returns>Time History Record found, which matches the time</returns>
		ITimeHistoryRecordDouble IParameterTimeHistoryDouble.Values(DateTimeZone time)
		{
			if (time == null)
				throw new ArgumentNullException("time", "ParameterTimeHistoryDouble.Values - the 'time' argument cannot be 'null'");

			return (ITimeHistoryRecordDouble)FindEntry(time.DateTime);
		}


		/// <summary>
		/// Convert a parameter into binary form - copy the contents into the byte array 'array',
		/// starting at the offset into the array.  The byte array can later be read, using 'FromBinary'
		/// </summary>
		/// <returns>The new byte array with data in binary format</returns>
		public override byte[] ToBinary()
		{
			if (disposed)
				ObjectDisposed("ToBinary");

			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				throw new NotSupportedException("ParameterTimeHistoryDouble.ToBinary - not yet supported");
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Internal method used to add elements to the Time History.  Adding elements in this way would
		/// mean pre- and post- events are raised, with the added index, and the supporting class will manage the contents
		/// </summary>
		/// <param name="time">Management time for the last record.</param>
		/// <param name="value">value of the last record.</param>
		/// <param name="dataBreak">whether a data break occurred.</param>
		/// <param name="undefined">whether the parameter value is flagged as undefined.</param>
		/// <param name="userObject">user defined data associated with the parameter.</param>
		/// <param name="addEvent">type of event ParameterTimeHistoryChange.Add (add to end of time history) or ParameterTimeHistoryChange.Create (add before last entry)</param>
		/// <param name="beginUpdateRaised">Was begin update (e.g. a script run) raised?</param>
		protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject,
							ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
		{
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryDouble.AddEntry - 'value' cannot be 'null'");
			AddEntry(time, ParameterUtil.ValueToDouble(value), dataBreak, undefined, userObject,
						addEvent, ref beginUpdateRaised);			// Type conversion; may throw exception
		}

		/// <summary>
		/// Internal method used to add elements to the Time History.  Adding elements in this way would
		/// mean pre- / post- events are raised, with the added index, and the supporting class will manage the contents
		/// </summary>
		/// <param name="time">Management time for the last record.</param>
		/// <param name="value">value of the last record.</param>
		/// <param name="dataBreak">whether a data break occurred.</param>
		/// <param name="undefined">whether the parameter value is flagged as undefined.</param>
		/// <param name="userObject">user defined data associated with the parameter.</param>
		/// <param name="addEvent">type of event ParameterTimeHistoryChange.Add (add to end of time history) or ParameterTimeHistoryChange.Create (add before last entry)</param>
		/// <param name="beginUpdateRaised">Was begin update (e.g. a script run) raised?</param>
		protected internal void AddEntry(DateTimeZone time, double value, bool dataBreak, bool undefined, object userObject,
							ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
		{
			if (time == null)
				throw new ArgumentNullException("time", "ParameterTimeHistoryDouble.Add - the 'time' argument cannot be 'null'");

			bool		acquiredReaderLock	= false;
			LockCookie	cookie				= new LockCookie();
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsReaderLockHeld;
				if (acquiredReaderLock)
					cookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			int					beginEditIndex		= -1;		// Index of the entry to be edited, -1: beginEdit not raised
			ITimeHistoryRecord	clone				= null;		// Clone of the record being edited
			try
			{
				// ParameterTimeHistory.Add
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDouble.Add - parameter cannot be changed");
				// Undefined entries skip validation, so the placeholder value they carry is never
				// checked against the value domain or the constraints.
				if (validating && !undefined && !Validate(value))
					throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryDouble.Add - New value: {0} for parameter: {1} is not valid", value, Name));

				// Time must be greater than the previously recorded time
				if (endTime != null && endTime.DateTime >= time.DateTime)
					throw new ArgumentOutOfRangeException("ParameterTimeHistoryDouble.Add - Time for new value is not greater than the time for the last entry of the Time History");

				// ParameterTimeHistory.EditBefore
				int		entriesShifted, insertIndex;					// Index of inserted entry before the entries are shifted...
				// AddBefore decides which physical slot receives the new record (insertIndex) and
				// how many entries it moved. When a BeginUpdate was raised, it also hands back the
				// edited index and a clone of the old record, which are used for the EndUpdate
				// event below.
				AddBefore(value, out beginEditIndex, out entriesShifted, out insertIndex, out clone, addEvent, ref beginUpdateRaised);
				TimeHistoryRecordDouble	val	= values[insertIndex];			// Strongly Typed...

				// Real work
				ignoreEvents		= true;
				val.Time			= time;
				val.ValueDouble		= value;
				val.Undefined		= undefined;
				val.DataBreak		= dataBreak;
				val.UserObject		= userObject;
				ignoreEvents		= false;

				// ParameterTimeHistory.EditAfter
				AddAfter(time, dataBreak, entriesShifted);
			}
			finally
			{
				// This is reset again here so that an exception thrown while the record is being
				// filled cannot leave events switched off.
				ignoreEvents	= false;
				if (synchronized) 
				{
					// restore the lock...
					if (acquiredReaderLock)
						readerWriterLock.DowngradeFromWriterLock(ref cookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Event Handling: ParameterTimeHistoryChange.Remove of the oldest entry (lower layer parameters MUST be raised first)
			if (beginEditIndex >= 0)
				OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { clone });
			// The new entry is always the newest, so its logical index is numberEntries-1.
			OnAfterChange(addEvent, numberEntries-1, 1);
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// Expand the circular buffer by 'extraSize' elements; order of buffer is preserved
		/// The FIRST entry of the Time History is the oldest entry, and is the first in the array.
		/// Non-contiguous data is also preserved.
		/// </summary>
		/// <param name="extraSize">Number of extra elements to add to the circular buffer</param>
		protected override void ExpandCircularBuffer(int extraSize)
		{
			// This rebuild also straightens the circular buffer. Logical entry i, which may live
			// in any physical slot, moves to slot i. For example, with capacity 4, the oldest
			// entry in slot 2 and extraSize 2, the new array has 6 slots, and the oldest entry
			// lands in slot 0.
			int			newCapacity	= capacity + extraSize;
			TimeHistoryRecordDouble[]	newValues	= new TimeHistoryRecordDouble[newCapacity];
			for (int i = 0; i < numberEntries; i++)
			{
				int	logicalIndex = GetEntry(i);
				newValues[i] = this.values[logicalIndex];
			}
			// Slots beyond the recorded entries are pre-filled with empty records owned by this
			// parameter, so later Adds never allocate.
			for (int i = numberEntries; i < newCapacity; i++)
				newValues[i] = new TimeHistoryRecordDouble(this, i);

			this.values		= newValues;
			this.capacity	= newCapacity;
		}

		/// <summary>
		/// Get the TimeHistoryRecord at index 'index'
		/// </summary>
		/// <param name="index">Index into the TH parameter, between 0 and 'resultNumSamples'-1.</param>
		/// <returns>TimeHistoryRecord at the chosen index</returns>
		protected internal override TimeHistoryRecord InternalValues(int index)
		{
			return values[index];
		}

		/// <summary>
		/// Set values used to implement IParameterTimeHistory.Values
		/// </summary>
		/// For internal use only!  Designed to be used by classes deriving from ParameterTimeHistory.
		/// <param name="index">index of item to change.</param>
		/// <param name="value">the value of a future instance of the ParameterTimeHistory object.</param>
		protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
		{
			if (value == null)
				throw new ArgumentNullException("value", "ParameterTimeHistoryDouble.InternalValuesSet - 'value' must not be 'null'");

			// Only double records may be stored, because the array is strongly typed.
			TimeHistoryRecordDouble	typedVal	= value as TimeHistoryRecordDouble;
			if (typedVal == null)
				throw new ArgumentException(string.Format("ParameterTimeHistoryDouble.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordDouble'; type is: {0}", value.GetType().ToString()), "value");

			values[index] = typedVal;
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public ParameterTimeHistoryDouble()
		{
		}

		/// <summary>
		/// Constructor - using a specific name, value domain (initial constraints setup), capacity and default value
		/// <para>The default value will be used when using foward fill</para>
		/// </summary>
		/// <param name="name">Name of the parameter</param>
		/// <param name="valueDomain">The new value domain for the parameter (initial constraints setup)</param>
		/// <param name="capacity">Maximum capacity of the Time History (number of Time History entries)</param>
		public ParameterTimeHistoryDouble(string name, IValueDomain valueDomain, int capacity)
							: this(name, valueDomain, capacity, 0)
		{
		}

		/// <summary>
		/// Constructor - using a specific name, value domain (initial constraints setup), capacity and default value
		/// <para>The default value will be used when using foward fill</para>
		/// </summary>
		/// <param name="name">Name of the parameter</param>
		/// <param name="valueDomain">The new value domain for the parameter (initial constraints setup)</param>
		/// <param name="capacity">Maximum capacity of the Time History (number of Time History entries)</param>
		/// <param name="defaultValue">Default value for Time History</param>
		public ParameterTimeHistoryDouble(string name, IValueDomain valueDomain, int capacity, double defaultValue)
							: base(name, valueDomain, capacity)
		{
			// DefaultValue is set before the array exists. Anything it triggers must not touch the
			// values array.
			DefaultValue	= defaultValue;		// May throw exception on invalid value
			values			= new TimeHistoryRecordDouble[this.capacity];
			// Every slot is pre-allocated, and each record is told its own slot index.
			for (int i = 0; i < this.capacity; i++)
				values[i]	= new TimeHistoryRecordDouble(this, i);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="par">Parameter to be copied</param>
		public ParameterTimeHistoryDouble(ParameterTimeHistoryDouble par)
							: base(par)
		{
			// The copy gets a fresh, non-circular layout. The entries are cloned in logical order
			// and reindexed to 0..numberEntries-1, so the copy shares no records with the source.
			values				= new TimeHistoryRecordDouble[capacity];
			IParameterTimeHistoryDouble		th	= (IParameterTimeHistoryDouble)par;
			for (int i = 0; i < numberEntries; i++)
			{
				ITimeHistoryRecordDouble	val = th.Values(i);
				values[i]		= (TimeHistoryRecordDouble)((ICloneable)val).Clone();
				values[i].Parameter	= this;
				values[i].IndexInternal	= i;
			}
			for (int i = numberEntries; i < capacity; i++)
				values[i]		= new TimeHistoryRecordDouble(this, i);
		}

        /// <summary>
        /// Constructor used when de-serializing the object (typically as a result of moving across a remoting boundary)
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        public ParameterTimeHistoryDouble(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            values = new TimeHistoryRecordDouble[capacity];
            // The default value is read back directly, without going through the DefaultValue
            // property and its checks.
            defaultValue = info.GetDouble("DefaultValue");
            for (int i = 0; i < numberEntries; i++)
            {
                values[i] = (TimeHistoryRecordDouble)info.GetValue("Value" + i.ToString(),
                                                                ParameterUtil.typeTimeHistoryRecordDouble);
                // Deserialized records must be re-attached to this parameter and given their new
                // linear index, because serialization wrote them in logical order.
                values[i].Parameter = this;
                values[i].IndexInternal = i;
            }
            for (int i = numberEntries; i < capacity; i++)
                values[i] = new TimeHistoryRecordDouble(this, i);
        }

		/// <summary>
		/// Constructor taking an XmlTextReader, where parameter was previously serialized using the
		/// BKXmlSerialize method
		/// </summary>
		/// <param name="xmlReader">XmlTextReader containing the data to construct an object</param>
		public ParameterTimeHistoryDouble(BKXmlTextReader xmlReader)
							: base(xmlReader)
		{
			values				= new TimeHistoryRecordDouble[capacity];
			for (int i = 0; i < numberEntries; i++)
			{
				values[i]		= (TimeHistoryRecordDouble)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + i.ToString(), 
										ParameterUtil.typeTimeHistoryRecordDouble);
				// This is the same re-attachment as in the serialization constructor. The element
				// names must match those written by BKXmlSerialize.
				values[i].Parameter	= this;
				values[i].IndexInternal	= i;
			}
			for (int i = numberEntries; i < capacity; i++)
				values[i]		= new TimeHistoryRecordDouble(this, i);
		}


		/// <summary>
		/// Retrieve the byte array, created by calling ToBinary on a like object.
		/// </summary>
		/// <param name="array">The array of data from which the object must be reconstructed</param>
		/// <param name="offset">The position in the array from which to begin reading</param>
		protected override void FromBinaryOverride(byte[] array, ref int offset)
		{
			throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} - not yet supported",
				"ParameterTimeHistoryDouble.FromBinaryOverride"));
		}

		/// <summary>
		/// Should the value be validated - the timehistory record as a whole?  If not, then validate each member
		/// </summary>
		/// <returns>true if timehistory record is valid, otherwise false</returns>
		override protected bool Validate()
		{
			// A parameter that is undefined as a whole is always valid. Within a defined
			// parameter, undefined entries are skipped and only recorded values are checked.
			if (undefined)
				return true;

			bool	acquiredReaderLock = false;
			if (synchronized) 
			{
				acquiredReaderLock = readerWriterLock.IsWriterLockHeld;
				if (!acquiredReaderLock)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				IParameterTimeHistoryDouble	timeHistoryRecords = this;
				for (int i = 0; i < numberEntries; i++)
				{
					ITimeHistoryRecordDouble	val = timeHistoryRecords.Values(i);
					if (!val.Undefined)
					{
						if (!Validate(val.ValueDouble))
							return false;
					}
				}

				return true;
			}

			finally
			{
				if (synchronized && !acquiredReaderLock)
					readerWriterLock.ReleaseReaderLock();
			}
		}
	}
}
