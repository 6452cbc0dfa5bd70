using System;
using System.Globalization;
using System.Xml;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Time History parameter whose entries hold DateTimeZone values.
	/// </summary>
	[Serializable, ClassInterface(ClassInterfaceType.None), Guid("CE646491-6AC4-42f1-90CF-12A76D85E2C4")]
	internal class ParameterTimeHistoryDateTimeZone : ParameterTimeHistory, IParameterTimeHistoryDateTimeZone, IParameterDateTimeZone
	{
		/// <summary>
		/// Version string for marshalling
		/// </summary>
		private const string versionTimeHistoryDateTimeZone = "1";

		/// <summary>
		/// The values.
		/// </summary>
		private TimeHistoryRecordDateTimeZone[] values = null;

		/// <summary>
		/// This method returns a clone of this instance.
		/// </summary>
		/// <returns>Returns a clone of this instance.</returns>
		public override object Clone()
		{
			// Delegates to the copy constructor, which gives the clone its own copy of every
			// stored record, so changing the clone never changes this history.
			return new ParameterTimeHistoryDateTimeZone(this);
		}

		/// <summary>
		/// This method stores the information needed to serialize this Parameter.
		/// </summary>
		/// <param name="info">The serialization information holder where all of the information needed to reconstruct this object will be stored.</param>
		/// <param name="context">The stream that is being serialized.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Getters take a reader lock only when this thread does not already hold the writer
			// lock. A setter can therefore call a getter without blocking on itself. The flag also
			// records whether this method has to release the lock.
			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The base writes its own state, including the entry count, before the records are
				// written. The serialization constructor reads them back in the same order.
				base.GetObjectData(info, context);

				// Each record is stored under the key "Value" plus its logical position: "Value0"
				// is the oldest entry, "Value1" the next, and so on. The serialization constructor
				// reads the same keys.
				for (int i = 0; i < numberEntries; i++)
					info.AddValue("Value" + i.ToString(), Values(i));
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Serializes a Parameter using XML for communication purposes.
		/// </summary>
		/// <param name="xmlTextWriter">A XmlTextWriter object that supports writing XML.</param>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{	
			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The base element is written first, and the records follow in logical order under
				// "Value0", "Value1", and so on. The XML constructor reads them back in that
				// order.
				base.BKXmlSerialize(xmlTextWriter);

				// Add the TimeHistory
				for (int i = 0; i < numberEntries; i++)
					BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordDateTimeZone, Values(i));
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// This method determines equality with another object.
		/// </summary>
		/// <param name="obj">Other object to be compared to this instance.</param>
		/// <returns>Returns true if another instance of a Parameter has the same attributes (by value) as this Parameter.</returns>
		public override bool Equals(object obj)
		{
			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The cast below relies on the base comparison having already rejected objects of
				// another type.
				if (!base.Equals(obj))
					return false;

				ParameterTimeHistoryDateTimeZone pthdtz = (ParameterTimeHistoryDateTimeZone)obj;

				// Check specifics
				if ((DateTimeZone)defaultValue != (DateTimeZone)pthdtz.defaultValue)
					return false;

				// Object.Equals is used because either undefined value may be null.
				if (!Object.Equals(undefinedValue, pthdtz.undefinedValue))
					return false;

				// Check the values
				if (numberEntries != pthdtz.numberEntries)
					return false;

				// Records are compared by logical position, not by buffer slot. Two histories that
				// hold the same sequence at different slot offsets therefore compare equal.
				for (int i = 0; i < numberEntries; i ++)
					if (!Object.Equals(Values(i), pthdtz.Values(i)))
						return false;

				return true;
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Hash function.
		/// </summary>
		/// <returns>Returns a hashed value representation of itself.</returns>
		public override int GetHashCode()
		{
			// Only base state goes into the hash. Objects that are equal here are also equal in
			// the base, so they always get the same hash.
			return base.GetHashCode ();
		}

		/// <summary>
		/// Rank variant - Scalar = 0, Vector = 1, Matrix = 2
		/// </summary>	
		public override int Rank
		{
			// A history of DateTimeZone values counts as a scalar, rank 0.
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get { return 0; }
		}

		/// <summary>
		/// The value of the parameter when it has no value.  For example, it lets the user
		/// set a value that the parameter takes on when a telemetry packet is dropped.  If the
		/// paramter is part of a packet containing commands, you would want the UndefinedValue
		/// to be one that causes that part of the sequence to "do nothing".  For example,
		/// consider the commands: FIRE_THRUSTER (PW = "UndefinedValue") - the undefined value of
		/// 0, times the appropriate units, there will be no transitions in the actual command, so
		/// the thruster will not fire and the command will do "no effect".
		/// </summary>
		[Obsolete("This property is no longer used")]
		public override object UndefinedValue
		{
            [System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get 
			{
				// Every member checks for disposal before it takes a lock.
				if (this.disposed)
					ObjectDisposed("UndefinedValue");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// Look at the actual class in this case so it doesn't create a clone when it doesn't have to
					if (undefinedValue == null)
						return undefinedValue;
					
					// A non-null undefined value is returned through the typed property, which
					// hands out a clone. Callers cannot change the stored instance through it.
					return ((IParameterDateTimeZone)this).UndefinedValue;
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set 
			{
				if (this.disposed)
					ObjectDisposed("UndefinedValue");

				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					// A writer that already holds a reader lock upgrades it and keeps the cookie.
					// Calling AcquireWriterLock while holding a reader lock would deadlock.
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					// A non-DateTimeZone value becomes null through the 'as' cast and reaches the
					// typed setter as null.
					if (value != null)
						((IParameterDateTimeZone)this).UndefinedValue = value as DateTimeZone;
					else
						base.UndefinedValue = null;
				}
				finally
				{
					// The lock is downgraded back to a reader lock when it was upgraded, so the
					// caller keeps the lock it had on entry.
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// This property get/set the value of the type defined by this Parameter variant.
		/// </summary>
		public override object Value
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get 
			{
				if (this.disposed)
					ObjectDisposed("Value");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// The history must not be empty. This throws even when an undefined value
					// exists, because the emptiness check runs before the undefined check.
					int i = LastEntry();
					if (i < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.ValueDateTimeZone - no entries exist in the Time History parameter - Value cannot be returned");

					// The latest record's value is used only when both the parameter and that
					// record are defined. Otherwise the value falls back to the undefined value.
					if (!undefined)
					{
						ITimeHistoryRecordDateTimeZone pthdtz = values[i];

						if (!pthdtz.Undefined)
							return pthdtz.Value;
					}

					if (undefinedValue is DateTimeZone)
						return (DateTimeZone)undefinedValue;

					throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set 
			{
				if (this.disposed)
					ObjectDisposed("Value");

				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					// This will not be caught by the following type determination, so needs explicit check
					if (value == null)
						throw new ArgumentNullException("Value", "ParameterTimeHistoryDateTimeZone.Value cannot be 'null'");

					// The checks below compare exact types, so a subclass of an accepted type is
					// rejected.
					Type t = value.GetType();

					// Do a Type switch to determine how to call the internal value set function...
					if (t == ParameterUtil.typeBoolean)
						InternalSetValue( ParameterUtil.ValueToBoolean( value ) );
					else if (t == ParameterUtil.typeDateTime)
						InternalSetValue( ParameterUtil.ValueToDateTime( value ) );
					else if (t == ParameterUtil.typeDateTimeZone)
						InternalSetValue(value);
					else
						throw new ArgumentException(string.Format("ParameterTimeHistoryDateTimeZone.Value - cannot accept object of type: '{0}'", value.GetType().ToString()));
				}
				finally
				{
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// This property gets/sets the date and time part of the parameter's DateTimeZone value.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if value cannot be returned because parameter is not valid; this means that it has no value and no defined UndefinedValue</exception>
		/// <value>Time History entry's <see cref="DateTime"/> value</value>
		public override DateTime ValueDateTime
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get
			{
				if (this.disposed)
					ObjectDisposed("ValueDateTime");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// This follows the same order as Value: the entry check first, then the latest
					// record, then the undefined value.
					int i = LastEntry();
					if (i < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.ValueDateTimeZone - no entries exist in the Time History parameter - Value cannot be returned");

					if (!undefined)
					{
						ITimeHistoryRecordDateTimeZone pthdtz = values[i];

						if (!pthdtz.Undefined)
							return pthdtz.Value.DateTime;
					}

					if (undefinedValue is DateTimeZone)
						return ((DateTimeZone)undefinedValue).DateTime;

					throw new System.InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (this.disposed)
					ObjectDisposed("ValueDateTime");

				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					InternalSetValue(value);
				}
				finally
				{
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// This property gets/sets the time zone index of the parameter's DateTimeZone value.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if value cannot be returned because parameter is not valid; this means that it has no value and no defined UndefinedValue</exception>
		public override int ValueInt32
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get
			{
				if (this.disposed)
					ObjectDisposed("ValueInt32");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// Only the index of the time zone is returned.
					int i = LastEntry();
					if (i < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.ValueInt32 - no entries exist in the Time History parameter - Value cannot be returned");

					if (!undefined)
					{
						ITimeHistoryRecordDateTimeZone pthdtz = values[i];

						if (!pthdtz.Undefined)
							return pthdtz.Value.TimeZone.Index;
					}

					if (undefinedValue is DateTimeZone)
						return ((DateTimeZone)undefinedValue).TimeZone.Index;

					throw new System.InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (this.disposed)
					ObjectDisposed("ValueInt32");

				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					InternalSetValue(value);
				}
				finally
				{
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// This property gets/sets the daylight saving flag of the parameter's DateTimeZone value.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if value cannot be returned because parameter is not valid; this means that it has no value and no defined UndefinedValue</exception>
		public override bool ValueBoolean
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get
			{
				if (this.disposed)
					ObjectDisposed("ValueBoolean");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// Only the daylight-saving flag is returned.
					int i = LastEntry();
					if (i < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.ValueBoolean - no entries exist in the Time History parameter - Value cannot be returned");

					if (!undefined)
					{
						ITimeHistoryRecordDateTimeZone pthdtz = values[i];

						if (!pthdtz.Undefined)
							return pthdtz.Value.UseDaylightSaving;
					}

					if (undefinedValue is DateTimeZone)
						return ((DateTimeZone)undefinedValue).UseDaylightSaving;

					throw new System.InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (this.disposed)
					ObjectDisposed("ValueBoolean");

				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					InternalSetValue(value);
				}
				finally
				{
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// Strongly typed variant of "Value" property that simply returns the underyling object
		/// </summary>
		/// <param name="value">Parameter value returned DateTime type</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override void GetValue(ref System.DateTime value)
		{
			// These typed getters go through the properties, so they take the same locks and throw
			// the same exceptions.
			value = ValueDateTime;
		}

		/// <summary>
		/// Strongly typed variant of "Value" property that simply returns the underyling object
		/// </summary>
		/// <param name="value">Parameter value returned Int type</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override void GetValue(ref int value)
		{
			value = ValueInt32;
		}

		/// <summary>
		/// Strongly typed variant of "Value" property that simply returns the underyling object
		/// </summary>
		/// <param name="value">Parameter value returned bool type</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override void GetValue(ref bool value)
		{
			value = ValueBoolean;
		}

		/// <summary>
		/// Strongly typed variant of "Value" property that simply sets the underyling object
		/// </summary>
		/// <param name="value">Parameter value set to DateTime type</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override void SetValue(System.DateTime value)
		{
			// These setters call InternalSetValue directly. Each overload takes the lock itself.
			InternalSetValue(value);
		}

		/// <summary>
		/// Strongly typed variant of "Value" property that simply sets the underyling object
		/// </summary>
		/// <param name="value">Parameter value set to Int type</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override void SetValue(int value)
		{
			InternalSetValue(value);
		}

		/// <summary>
		/// Strongly typed variant of "Value" property that simply sets the underyling object
		/// </summary>
		/// <param name="value">Parameter value set to bool type</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override void SetValue(bool value)
		{
			InternalSetValue(value);
		}

		/// <summary>
		/// This method returns the value of the parameter as a string using
		/// the valueDomain object to format it.
		/// </summary>
		/// <returns>Returns the parameter as a string.</returns>
		public override string Text()
		{
			if (this.disposed)
				ObjectDisposed("Text");

			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The last-entry check runs only when the parameter is defined. An undefined
				// parameter with an empty history still returns text.
				if (!undefined)
				{
					int i = LastEntry();
					if (i < 0)
						throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.Text - no entries exist in the Time History parameter - Text cannot be returned");

					ITimeHistoryRecordDateTimeZone pthdtz = values[i];

					if (!pthdtz.Undefined)
						return valueDomain.Text(pthdtz.Value);
				}

				// With no usable value and no undefined value, an empty string is returned instead
				// of an exception.
				if (undefinedValue != null)
					return valueDomain.Text(undefinedValue);

				return "";
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// This method is used for validation
		/// </summary>
		/// <param name="value">Value to be validated</param>
		/// <returns>true if valid, false otherwise</returns>
		public override bool Validate(object value)
		{
			if (this.disposed)
				ObjectDisposed("Validate");

			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// A value that is not a DateTimeZone becomes null through the 'as' cast, so the
				// value domain and the constraints validate null.
				return Validate(value as DateTimeZone);
			}
			catch (InvalidCastException)
			{
				return false;
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}


		//
		// IParameterDateTimeZone extensions
		//

		#region IParameterDateTimeZone Implementation

		/// <summary>
		/// The value of the parameter when it has no value.  For example, it lets the user
		/// set a value that the parameter takes on when a telemetry packet is dropped.  If the
		/// paramter is part of a packet containing commands, you would want the UndefinedValue
		/// to be one that causes that part of the sequence to "do nothing".  For example,
		/// consider the commands: FIRE_THRUSTER (PW = "UndefinedValue") - the undefined value of
		/// 0, times the appropriate units, there will be no transitions in the actual command, so
		/// the thruster will not fire and the command will do "no effect".
		/// </summary>
		DateTimeZone IParameterDateTimeZone.UndefinedValue
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get 
			{
				if (this.disposed)
					ObjectDisposed("UndefinedValue");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// A copy is handed out so that callers cannot mutate the stored undefined
					// value.
					return undefinedValue != null ? (DateTimeZone)((ICloneable)undefinedValue).Clone() : null;
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set 
			{
				if (this.disposed)
					ObjectDisposed("UndefinedValue");
				
				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					// Writes are refused unless the access mode includes Writeable.
					if ((access & ParameterAccess.Write) == 0)
						throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.UndefinedValue - property cannot be changed");
				
					// Setting an equal value does nothing and raises no events unless alwaysUpdate
					// is set.
					if (!alwaysUpdate && Object.Equals(undefinedValue, value))
						return;
				
					// A true result from OnBeforeChange cancels the change. The early return also
					// skips the after-change event below.
					if (OnBeforeChange(ParameterChange.UndefinedValue, value))
						return;

					// A clone is stored so that later changes to the caller's object do not reach
					// this parameter.
					undefinedValue = value != null ? (DateTimeZone)((ICloneable)value).Clone() : null;
				}
				finally
				{
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}

				// The after-change event is raised only after the lock is released, so handlers
				// can read or write the parameter without holding it.
				OnAfterChange(ParameterChange.UndefinedValue);
			}
		}

		/// <summary>
		/// This property gets/sets value of the parameter as a DateTimeZone type.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if value cannot be returned because parameter is not valid; this means that it has no value and no defined UndefinedValue</exception>
		/// <value>Time History entry's <see cref="DateTimeZone"/> value</value>
		DateTimeZone IParameterDateTimeZone.Value
		{
			[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
			get
			{
				if (this.disposed)
					ObjectDisposed("Value");

				bool readerLockHeld = false;
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readerLockHeld)
						readerWriterLock.AcquireReaderLock(-1);
				}

				try
				{
					// This goes through the object getter, so the fallback to the undefined value
					// and the exceptions are the same.
					return (DateTimeZone)Value;
				}
				finally
				{
					if (this.synchronized && !readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				if (this.disposed)
					ObjectDisposed("Value");

				bool readerLockHeld = false;
				LockCookie lockCookie = new LockCookie();
				if (this.synchronized)
				{
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readerLockHeld)
						lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
					else
						readerWriterLock.AcquireWriterLock(-1);
				}

				try
				{
					InternalSetValue(value);
				}
				finally
				{
					if (this.synchronized)
					{
						if (readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}
			}
		}

		/// <summary>
		/// This method is used for validation
		/// </summary>
		/// <param name="value">Value to be validated</param>
		/// <returns>true if valid, false otherwise</returns>
		public virtual bool Validate(DateTimeZone value)
		{
			if (this.disposed)
				ObjectDisposed("Validate");

			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// The value domain is checked first and the constraints second. A null domain or
				// null constraints count as passing.
				if (valueDomain != null)
					if (!valueDomain.Validate(value))
						return false;

				if (constraints != null)
					if (!constraints.Validate(ParameterConstraintMode.Immediate, this, value))
						return false;

				return true;
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		#endregion IParameterDateTimeZone Implementation


		//
		// IParameterTimeHistoryDateTimeZone extensions
		//

		#region IParameterTimeHistoryDateTimeZone Implementation

		/// <summary>
		/// This method returns the time, value, and flags at a specified point in the history.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>Returns the values at the index</returns>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override ITimeHistoryRecord Values(int index)
		{
			// The public overrides forward to the explicit interface versions, which return the
			// typed record.
			return ((IParameterTimeHistoryDateTimeZone)this).Values(index);
		}

		/// <summary>
		/// This method returns the times, values, and flags at a specified point in the history
		/// keyed by a UTC DateTime
		/// </summary>
		/// <param name="utcDateTime">The UTC DateTime utcDateTime.</param>
		/// <returns>Returns the values at the specified UTC DateTime.</returns>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override ITimeHistoryRecord Values(System.DateTime utcDateTime)
		{
			return ((IParameterTimeHistoryDateTimeZone)this).Values(utcDateTime);
		}

		/// <summary>
		/// The DateTimeZones, values, and flags History at a specified point in the history.
		/// </summary>
		/// <param name="time">Key into the list.</param>
		/// <returns>Returns the Time History entry's DateTimeZone values for the given key.</returns>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		public override ITimeHistoryRecord Values(DateTimeZone time)
		{
			return ((IParameterTimeHistoryDateTimeZone)this).Values(time);
		}

		/// <summary>
		/// This method adds a new value to the end of the Time History.
		/// </summary>
		/// <param name="time">time of the new entry</param>
		/// <param name="value">new value of the entry</param>
		/// <param name="dataBreak">dataBreak flag value of the new entry</param>
		/// <param name="userObject">user object stored with the new entry</param>
		/// <exception cref="System.ArgumentException">Thrown if 'value' is not of the correct type 'DateTimeZone'</exception>
		public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			// Null and wrong types are rejected here, before any lock is taken.
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryDateTimeZone.Add - 'value' cannot be 'null'");
			
			if (!(value is DateTimeZone))
				throw new ArgumentException(string.Format("ParameterTimeHistoryDateTimeZone.Add - 'value' must be a 'DateTimeZone'; value is of type: '{0}'", value.GetType().ToString()));

			// AddEntry sets this flag when it has raised a begin-bulk-update event. The matching
			// BULK_UPDATE after-event is raised here, after AddEntry has released the lock.
			bool beginUpdateRaised = false;
			AddEntry(time, value as DateTimeZone, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);

			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
		}

		/// <summary>
		/// This method adds a new value to the end of the Time History.
		/// </summary>
		/// <param name="time">time of the new entry</param>
		/// <param name="dataBreak">dataBreak flag value of the new entry</param>
		/// <param name="userObject">user object stored with the new entry</param>
		public override void Add(DateTimeZone time, bool dataBreak, object userObject)
		{
			bool beginUpdateRaised = false;
			// The value is a placeholder and the entry is added as undefined, so this placeholder
			// is never validated.
			AddEntry(time, new DateTimeZone(), dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);

			if (beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
		}

		/// <summary>
		/// This method inserts a new value at a given position in the Time History.
		/// </summary>
		/// <param name="time">time of the new entry</param>
		/// <param name="value">new value of the entry</param>
		/// <param name="dataBreak">dataBreak flag value of the new entry</param>
		/// <param name="userObject">user object stored with the new entry</param>
		/// <returns>Returns the new index position of the newly inserted value.</returns>
		/// <exception cref="System.ArgumentException">Thrown if 'value' is not of the correct type 'DateTimeZone'</exception>
		public override int Insert(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryDateTimeZone.Insert - 'value' cannot be 'null'");
			
			if (!(value is DateTimeZone))
				throw new ArgumentException(string.Format("ParameterTimeHistoryDateTimeZone.Insert - 'value' must be a 'DateTimeZone'; value is of type: '{0}'", value.GetType().ToString()));

			// Only the type is checked here; the base does the insertion.
			return base.Insert(time, value, dataBreak, userObject);
		}

		/// <summary>
		/// This method returns the time, value, and flags at a specified point in the circular buffer.
		/// </summary>
		/// <param name="index">Index into the circular buffer.</param>
		/// <returns>Returns the Time History point.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">thrown if 'index' is out-of-range</exception>
		/// <exception cref="System.InvalidOperationException">Thrown if no entry exists for the index.</exception>
		ITimeHistoryRecordDateTimeZone IParameterTimeHistoryDateTimeZone.Values(int index)
		{
			// The index is a logical position from 0 (oldest) to numberEntries - 1 (newest). It is
			// checked before the lock is taken.
			if (index < 0 || index >= numberEntries)
				throw new ArgumentOutOfRangeException(string.Format("ParameterTimeHistoryDateTimeZone.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));

			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// GetEntry maps a logical position to a buffer slot. The two differ once the
				// buffer has wrapped.
				int i = GetEntry(index);
				if (i < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.Values - no entries exist in the Time History parameter - Value cannot be changed");

				return values[i];
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// This method returns the time, values, and flags at a specified point in the history
		/// keyed by a UTC DateTime
		/// </summary>
		/// <param name="utcDateTime">The UTC DateTime utcDateTime.</param>
		/// <returns>Returns Time History entry's values for the given key.</returns>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		ITimeHistoryRecordDateTimeZone IParameterTimeHistoryDateTimeZone.Values(System.DateTime utcDateTime)
		{
			// FindEntry matches a record by its UTC time. The cast assumes every record in this
			// buffer is the DateTimeZone record type.
			return (ITimeHistoryRecordDateTimeZone)FindEntry(utcDateTime);
		}

		/// <summary>
		/// This method returns a Time History times, values, and flags at a specified point
		/// in the history keyed by a <see cref="DateTimeZone"/>
		/// </summary>
		/// <param name="time">Key into the list.</param>
		/// <returns>Returns Time History entry's values for the given key.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown if 'time' is 'null'</exception>
		[CLSCompliant(false)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		ITimeHistoryRecordDateTimeZone IParameterTimeHistoryDateTimeZone.Values(DateTimeZone time)
		{
			if (time == null)
				throw new ArgumentNullException("time", "ParameterTimeHistoryDateTimeZone.Values - the 'time' argument cannot be 'null'");

			// Only the date and time part of the key is used for the lookup.
			return (ITimeHistoryRecordDateTimeZone)FindEntry(time.DateTime);
		}		

		#endregion IParameterTimeHistoryDateTimeZone Implementation

		/// <summary>
		/// Binary conversion; not supported by this parameter type.
		/// </summary>
		/// <returns>Returns the binary equivalent of this instance of the Parameter</returns>
		/// <exception cref="System.NotSupportedException">Always thrown.</exception>
		public override byte[] ToBinary()
		{
			if (this.disposed)
				ObjectDisposed("ToBinary");

			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// This always throws. The lock is still taken and released so the behaviour
				// matches the other members.
				throw new System.NotSupportedException("ParameterTimeHistoryDateTimeZone.ToBinary - not yet supported");
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Add to the end of the circular buffer
		/// </summary>
		/// <param name="time">DateTimeZone of the new entry</param>
		/// <param name="value">value for the new entry</param>
		/// <param name="dataBreak">data break flag for the new entry</param>
		/// <param name="undefined">undefined flag for the new entry</param>
		/// <param name="userObject">user object for the new entry</param>
		/// <param name="addEvent">event raised for the new entry</param>
		/// <param name="beginUpdateRaised">before/after update flag</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the 'value' parameter is 'null'.</exception>
		/// <exception cref="System.ArgumentException">Thrown if the 'value' parameter is not of the correct type.</exception>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected internal override void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
		{
			// Validate the type of value parameter...
			if (value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistoryDateTimeZone.AddEntry - 'value' cannot be 'null'");
			
			// The value must be a DateTimeZone before the typed overload is called.
			if (!(value is DateTimeZone))
				throw new ArgumentException(string.Format("ParameterTimeHistoryDateTimeZone.AddEntry - 'value' must be a 'DateTimeZone'; value is of type: '{0}'", value.GetType().ToString()));

			// Cast to DateTimeZone - just call helper
			AddEntry(time, value as DateTimeZone, dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
		}

		/// <summary>
		/// Add to the circular buffer after the position specified by the date time point
		/// </summary>
		/// <param name="time">time of the new entry</param>
		/// <param name="value">value for the new entry</param>
		/// <param name="dataBreak">data break flag for the new entry</param>
		/// <param name="undefined">undefined flag for the new entry</param>
		/// <param name="userObject">user object for the new entry</param>
		/// <param name="addEvent">event raised for the new entry</param>
		/// <param name="beginUpdateRaised">before/after update flag</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the 'time' parameter is 'null'.</exception>
		/// <exception cref="System.InvalidOperationException">thrown if the parameter cannot be written to</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Thrown if value is out-of-range</exception>
		[CLSCompliant(false)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected internal void AddEntry(DateTimeZone time, DateTimeZone value, bool dataBreak, bool undefined, object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
		{
			// The time is checked before the lock is taken.
			if (time == null)
				throw new ArgumentNullException("time", "ParameterTimeHistoryDateTimeZone.Add - the 'time' argument cannot be 'null'");

			bool readerLockHeld = false;
			LockCookie lockCookie = new LockCookie();
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld)
					lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			// beforeIndex stays -1 unless AddBefore reports a record that was updated, for example
			// one overwritten when the buffer is full. That record's update event is raised later.
			int beforeIndex = -1;
			ITimeHistoryRecord updatedEntry = null;
			try
			{
				// The checks run in this order: access, then value validity, then time order. None
				// of them change state, so a rejected add leaves the history as it was.
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.Add - parameter cannot be changed");

				// Validate the value if the parameter is set to do so
				if (validating && !undefined)
					if (!Validate(value))
						throw new ArgumentOutOfRangeException(
							string.Format("ParameterTimeHistoryDateTimeZone.Add - New value: {0} for parameter: {1} is not valid", 
								value, this.Name));

				// Check that the time for the entry is greater than the last value to prevent unwanted/unpredictable behavior
				if (endTime != null)
					if (endTime.DateTime >= time.DateTime)
						throw new ArgumentOutOfRangeException("ParameterTimeHistoryDateTimeZone.Add - Time for new value is not greater than the time for the last entry of the Time History");

				// Add the value to the list...
				int innerIndex;
				int internalIndex;
				// AddBefore reserves the slot and reports where it is. internalIndex is the slot
				// in values, and innerIndex is passed on to AddAfter.
				AddBefore(value, out beforeIndex, out innerIndex, out internalIndex, out updatedEntry, addEvent, ref beginUpdateRaised);

				ITimeHistoryRecordDateTimeZone pthdtz = values[internalIndex];

				// Update the added parameter values...
				ignoreEvents = true;
				pthdtz.Time = time;
				pthdtz.Value = value;
				pthdtz.Undefined = undefined;
				pthdtz.DataBreak = dataBreak;
				pthdtz.UserObject = userObject;
				ignoreEvents = false;

				// Set remaining item attributes
				AddAfter(time, dataBreak, innerIndex);
			}
			finally
			{
				// ignoreEvents is reset here as well, so an exception part-way through cannot
				// leave events switched off.
				ignoreEvents = false;
				if (this.synchronized)
				{
					if (readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}
			
			// Raise the individual update event before sending out the general update
			if (beforeIndex >= 0)
				OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { updatedEntry });

			// Raise some events when everything is finished...
			OnAfterChange(addEvent, numberEntries - 1, 1);			
			// The add event gives the new entry's logical position, numberEntries - 1, after the
			// entry has been counted.
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// Expands the circular buffer
		/// </summary>
		/// <param name="extraSize">extra size - how much to increase by</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected override void ExpandCircularBuffer(int extraSize)
		{
			// The new buffer is laid out linearly. Logical entry i goes to slot i, so any
			// wrap-around is removed. Example: capacity 4 holding 3 entries in slots 2, 3 and 0
			// becomes capacity 6 with those entries in slots 0, 1 and 2.
			int newCapacity = capacity + extraSize;

			TimeHistoryRecordDateTimeZone[] newValues = new TimeHistoryRecordDateTimeZone[newCapacity];

			// Copy over contents of the circular buffer
			for (int i = 0; i < numberEntries; i ++)
			{
				// The old slot is found through GetEntry while values and capacity still describe
				// the old buffer. Both are replaced only after copying.
				int internalIndex = GetEntry(i);
				newValues[i] = values[internalIndex];
			}

			// Create new ones for the new spots
			for (int i = numberEntries; i < newCapacity; i ++)
				newValues[i] = new TimeHistoryRecordDateTimeZone(this, i);

			// The array and the capacity are replaced together so that they stay consistent with
			// each other.
			values = newValues;
			capacity = newCapacity;
		}

		/// <summary>
		/// This method sets the value of the parameter.
		/// </summary>
		/// <param name="value">New value.</param>
		/// <exception cref="InvalidOperationException">Thrown if the parameter cannot be written to or has no entries</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the 'value' parameter is not valid.</exception>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected virtual void InternalSetValue(DateTimeZone value)
		{
			if (this.disposed)
				ObjectDisposed("SetValue");

			bool readerLockHeld = false;
			LockCookie lockCookie = new LockCookie();
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld)
					lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			// Index specified when change event is triggered
			int index = -1;

			try
			{
				// The whole value is validated before the latest entry is looked up. An invalid
				// value is therefore reported even when the history is empty.
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.SetValue - property cannot be changed");

				// Validate the value if the parameter is set to do so
				if (validating)
					if (!Validate(value))
						throw new ArgumentOutOfRangeException(
							string.Format("New value: {0} for parameter: {1} is not valid", 
								value, this.Name));

				// Get the last entry...
				int i = LastEntry();
				if (i < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.SetValue - no entries exist in the Time History parameter - Value cannot be changed");

				ITimeHistoryRecordDateTimeZone pthdtz = values[i];

				// Setting the same value on a defined entry is a no-op and raises no events.
				if (!alwaysUpdate && !pthdtz.Undefined && object.Equals(pthdtz.Value, value))
					return;

				// The record's index is kept for the after-change event, which is raised outside
				// the lock.
				index = ((ITimeHistoryRecord)pthdtz).Index;
				
				// Raise the individual update add before update event, and just before the value event
				if (validating)
				{
					// Before-change events are raised only when validating is on. If either
					// handler cancels, the method returns without changing anything and without
					// raising the after-change events.
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, index, 1))
						return;

					if (OnBeforeChange(ParameterChange.Value, value))
						return;
				}

				// Set the new value
				ignoreEvents = true;
				// The stored record is changed in place, and it is marked defined.
				pthdtz.Value = value;
				pthdtz.Undefined = false;
				ignoreEvents = false;
				defaulted = false;
				// Setting a real value clears the defaulted state and the parameter's undefined
				// state.
				ClearUndefined();
			}
			finally
			{
				ignoreEvents = false;
				if (this.synchronized)
				{
					if (readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise the after value changed event
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			// The after-change events are raised after the lock is released, in the order index
			// event, then value event.
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// This method sets the date and time part of the parameter's value.
		/// </summary>
		/// <param name="value">New value.</param>
		/// <exception cref="InvalidOperationException">Thrown if the parameter cannot be written to or has no entries</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the 'value' parameter is not valid.</exception>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected virtual void InternalSetValue(System.DateTime value)
		{
			if (this.disposed)
				ObjectDisposed("InternalSetValue");
			
			bool readerLockHeld = false;
			LockCookie lockCookie = new LockCookie();
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld)
					lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			// Index specified when change event is triggered
			int index = -1;

			try
			{
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.InternalSetValue - property cannot be changed");
		
				// Get the last entry...
				int i = LastEntry();
				if (i < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.InternalSetValue - no entries exist in the Time History parameter - Value cannot be changed");

				ITimeHistoryRecordDateTimeZone pthdtz = values[i];
				// A candidate is built from the new date and time with the current time zone and
				// daylight-saving flag, so that validation sees the complete value that would
				// result.
				DateTimeZone newValue = new DateTimeZone(value, pthdtz.Value.TimeZone, pthdtz.Value.UseDaylightSaving);

				// Validate the value if the parameter is set to do so
				if (validating)
					if (!Validate(newValue))
						throw new ArgumentOutOfRangeException(
							string.Format("New value: {0} for parameter: {1} is not valid", 
								value.ToString(), this.Name));

				// Not very good - because of the mutable structure, this validation here depends on the 'value'
				// which since it's data time, un-adjusted to the native time zone, will ALWAYS be different
				// from the old value (even if the actual date and time values are the same).  this may not be
				// too terrible because of the limited granularity in using these strongly typed methods.
				if (!alwaysUpdate && !pthdtz.Undefined && pthdtz.Value.DateTime == value)
					return;

				index = ((ITimeHistoryRecord)pthdtz).Index;

				// Raise the individual update add before update event, and just before the value event
				if (validating)
				{
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, newValue, index, 1))
						return;

					if (OnBeforeChange(ParameterChange.Value, newValue))
						return;
				}

				// Set the new value
				ignoreEvents = true;
				// Only the date and time of the stored value is changed in place. Its time zone
				// and flag stay as they were.
				pthdtz.Value.DateTime = value;
				pthdtz.Undefined = false;
				ignoreEvents = false;
				defaulted = false;
				ClearUndefined();
			}
			finally
			{
				ignoreEvents = false;
				if (this.synchronized)
				{
					if (readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise the after value changed event
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			// The value event carries the DateTime that was passed in, not the whole DateTimeZone.
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// This method sets the time zone of the parameter's value by time zone index.
		/// </summary>
		/// <param name="value">New value.</param>
		/// <exception cref="InvalidOperationException">Thrown if the parameter cannot be written to or has no entries</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the 'value' parameter is not valid.</exception>
		[CLSCompliant(false)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected virtual void InternalSetValue(int value)
		{
			if (this.disposed)
				ObjectDisposed("InternalSetValue");
			
			bool readerLockHeld = false;
			LockCookie lockCookie = new LockCookie();
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld)
					lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			// Index specified when change event is triggered
			int index = -1;

			try
			{
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.InternalSetValue - property cannot be changed");
			
				// Get the last entry...
				int i = LastEntry();
				if (i < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.InternalSetValue - no entries exist in the Time History parameter - Value cannot be changed");

				ITimeHistoryRecordDateTimeZone pthdtz = values[i];
				// The index is resolved to a time zone before validation. Whatever
				// GetTimeZoneByIndex does with an unknown index happens before any state changes.
				BKTimeZone timeZone = BKTimeZone.GetTimeZoneByIndex(value);
				DateTimeZone newValue = new DateTimeZone(pthdtz.Value.DateTime, timeZone, pthdtz.Value.UseDaylightSaving);

				// Validate the value if the parameter is set to do so
				if (validating)
					if (!Validate(newValue))
						throw new ArgumentOutOfRangeException(
							string.Format("New value: {0} for parameter: {1} is not valid", 
								value.ToString(), this.Name));

				// The entry counts as unchanged when the time zone index is the same.
				if (!alwaysUpdate && !pthdtz.Undefined && pthdtz.Value.TimeZone.Index == value)
					return;

				index = ((ITimeHistoryRecord)pthdtz).Index;

				// Raise the individual update add before update event, and just before the value event
				if (validating)
				{
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, newValue, index, 1))
						return;

					if (OnBeforeChange(ParameterChange.Value, newValue))
						return;
				}

				// Set the new value
				ignoreEvents = true;
				// Only the time zone of the stored value is replaced.
				pthdtz.Value.TimeZone = timeZone;
				pthdtz.Undefined = false;
				ignoreEvents = false;
				defaulted = false;
				ClearUndefined();
			}
			finally
			{
				ignoreEvents = false;
				if (this.synchronized)
				{
					if (readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise the after value changed event
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			// The value event carries the time zone index that was passed in.
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// This method sets the daylight saving flag of the parameter's value.
		/// </summary>
		/// <param name="value">New value.</param>
		/// <exception cref="InvalidOperationException">Thrown if the parameter cannot be written to or has no entries</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the 'value' parameter is not valid.</exception>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected virtual void InternalSetValue(bool value)
		{
			if (this.disposed)
				ObjectDisposed("InternalSetValue");
			
			bool readerLockHeld = false;
			LockCookie lockCookie = new LockCookie();
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readerLockHeld)
					lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
				else
					readerWriterLock.AcquireWriterLock(-1);
			}

			// Index specified when change event is triggered
			int index = -1;

			try
			{
				if ((access & ParameterAccess.Write) == 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.InternalSetValue - property cannot be changed");
			
				// Get the last entry...
				int i = LastEntry();
				if (i < 0)
					throw new InvalidOperationException("ParameterTimeHistoryDateTimeZone.InternalSetValue - no entries exist in the Time History parameter - Value cannot be changed");

				ITimeHistoryRecordDateTimeZone pthdtz = values[i];
				// The candidate keeps the current date, time and time zone, and takes the new
				// daylight-saving flag.
				DateTimeZone newValue = new DateTimeZone(pthdtz.Value.DateTime, pthdtz.Value.TimeZone, value);

				// Validate the value if the parameter is set to do so
				if (validating)
					if (!Validate(newValue))
						throw new ArgumentOutOfRangeException(
							string.Format("New value: {0} for parameter: {1} is not valid", 
								value.ToString(), this.Name));

				if (!alwaysUpdate && !pthdtz.Undefined && pthdtz.Value.UseDaylightSaving == value)
					return;

				index = ((ITimeHistoryRecord)pthdtz).Index;

				// Raise the individual update add before update event, and just before the value event
				if (validating)
				{
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, newValue, index, 1))
						return;

					if (OnBeforeChange(ParameterChange.Value, newValue))
						return;
				}

				// Set the new value
				ignoreEvents = true;
				// Only the daylight-saving flag of the stored value is changed.
				pthdtz.Value.UseDaylightSaving = value;
				pthdtz.Undefined = false;
				ignoreEvents = false;
				defaulted = false;
				ClearUndefined();
			}
			finally
			{
				ignoreEvents = false;
				if (this.synchronized)
				{
					if (readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise the after value changed event
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
			// The value event carries the flag that was passed in.
			OnAfterChange(ParameterChange.Value, value);
		}

		/// <summary>
		/// This method returns the entry stored at a position of the internal buffer.
		/// </summary>
		/// <param name="index">Index into the data structure.</param>
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected internal override TimeHistoryRecord InternalValues(int index)
		{
			// The index here is a raw buffer slot, not a logical position. There is no range check
			// and no lock, so callers must already hold the lock.
			return values[index];
		}

		/// <summary>
		/// This method directly sets the entry stored at a position of the internal buffer.
		/// </summary>
		/// <param name="index">Index into the data structure.</param>
		/// <param name="value">The value.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if 'value' is 'null'.</exception>
		/// <exception cref="System.ArgumentException">Thrown if 'value' is not a TimeHistoryRecordDateTimeZone.</exception>
		protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
		{
			if (value == null)
				throw new ArgumentNullException("value", "ParameterTimeHistoryDateTimeZone.InternalValuesSet - 'value' must not be 'null'");
			
			// Only the concrete record type is accepted, because the buffer is typed to it.
			TimeHistoryRecordDateTimeZone pthdtz = value as TimeHistoryRecordDateTimeZone;

			if (pthdtz == null)
				throw new ArgumentException(string.Format("ParameterTimeHistoryDateTimeZone.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordDateTimeZone'; type is: {0}", value.GetType().ToString()), "value");

			// The record is stored as it is; its owner and index are not changed.
			values[index] = pthdtz;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public ParameterTimeHistoryDateTimeZone() : base()
		{
		}
		
		/// <summary>
		/// Constructs the TimeHistory containing DateTimeZone values.
		/// </summary>
		/// <param name="name">The name of the parameter use for lookup.</param>
		/// <param name="valueDomain">The value domain (type) of the parameter.</param>
		/// <param name="capacity">Maximum number of values that the history can hold.</param>
		/// <exception cref="System.InstanceAlreadyExistsException">A parameter with the same name, but a different type already exists in the registry.</exception>
		/// <exception cref="System.ArgumentException">Argument was not of correct type.</exception>
		/// <exception cref="System.ArgumentException">Capacity is zero or negative.</exception>
		/// <exception cref="System.ArgumentNullException">Value argument is 'null'.</exception>
		public ParameterTimeHistoryDateTimeZone(string name, IValueDomain valueDomain, int capacity) : this (name, valueDomain, capacity, new DateTimeZone(DateTime.MinValue))
		{}


		/// <summary>
		/// Constructs the TimeHistory containing DateTimeZone values.
		/// </summary>
		/// <param name="name">The name of the parameter used for lookup.</param>		
		/// <param name="valueDomain">The value domain (type) of the parameter.</param>
		/// <param name="capacity">Maximum number of values that the history can hold.</param>
		/// <param name="defaultValue">The default DateTimeZone value of the parameter.</param>
		/// <exception cref="System.ArgumentException">Valid output value (specified via the valueDomain parameter) with a variant not compatible with ValueDateTimeZone.</exception>
		/// <exception cref="System.ArgumentException">Argument was not of correct type.</exception>
		/// <exception cref="System.ArgumentException">Capacity is zero or negative.</exception>
		/// <exception cref="System.ArgumentNullException">Value argument is 'null'.</exception>
		/// <exception cref="System.InstanceAlreadyExistsException">A parameter with the same name, but a different type already exists in the registry.</exception>
		public ParameterTimeHistoryDateTimeZone(string name, IValueDomain valueDomain, int capacity, DateTimeZone defaultValue) : base(name, valueDomain, capacity)
		{
			// The default value is set before the buffer exists. The base constructor has already
			// set the capacity that sizes the buffer.
			DefaultValue = defaultValue;

			// Every slot holds a record from the start, and each record knows its owner and its
			// slot.
			values = new TimeHistoryRecordDateTimeZone[this.capacity];
			for (int i = 0; i < this.capacity; i ++)
				values[i] = new TimeHistoryRecordDateTimeZone(this, i);
		}

		/// <summary>
		/// Create a new parameter (ParameterTimeHistoryDateTimeZone) using an existing one.
		/// </summary>
		/// <param name="par">Parameter to be copied.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the 'par' parameter is 'null'.</exception>
		/// <exception cref="System.InstanceAlreadyExistsException">A parameter with the same name, but a different type already exists in the registry.</exception>
		public ParameterTimeHistoryDateTimeZone(ParameterTimeHistoryDateTimeZone par) : base(par)
		{
			// Now initialize rest of the object using the non-protected par object
			values = new TimeHistoryRecordDateTimeZone[capacity];

			// This is the way to call the internal methods without having to put in 'unsafe' everywhere
			// Obviously, it would probably be more efficient to do 'unsafe' (otherwise this double lookup
			// can be eliminated by casting) but we couldn't do these in the initializer...
			IParameterTimeHistoryDateTimeZone pthdtz = par;

			// The source is read through its logical positions, so the copy is linear: entry i
			// goes to slot i, whatever the wrap-around in the source.
			for (int i = 0; i < numberEntries; i ++)
			{
				// Ok, this one needs the cast to make the clone work...
				ITimeHistoryRecordDateTimeZone entry = pthdtz.Values(i);

				// Explicitly clone each individual entry (so we won't just duplicate the references to the object)
				values[i] = (TimeHistoryRecordDateTimeZone)((ICloneable)entry).Clone();
				values[i].Parameter = this;
				// Each clone is given its new slot, because the slot it held in the source can
				// differ.
				values[i].IndexInternal = i;
			}

			// Create new ones for the rest of the capacity
			for (int i = numberEntries; i < capacity; i ++)
				values[i] = new TimeHistoryRecordDateTimeZone(this, i);
		}

		/// <summary>
		/// This constructor is needed for cloning and unmarshalling serialized objects
		/// </summary>
		/// <param name="info">De-serialized information</param>
		/// <param name="context">A description of the source and destination of the
		/// serialized stream.  Not used.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the 'info' parameter is 'null'.</exception>
		/// <exception cref="System.NotSupportedException">Invalid version of the serialized object passed in.</exception>
		public ParameterTimeHistoryDateTimeZone(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Now initialize rest of the object using the serialized info...
			values = new TimeHistoryRecordDateTimeZone[capacity];

			// Default Value
			defaultValue = info.GetValue("DefaultValue", ParameterUtil.typeDateTimeZone);

			// The records must be read under the same keys GetObjectData wrote, "Value0" to
			// "Value" + (numberEntries - 1).
			for (int i = 0; i < numberEntries; i ++)
			{
				values[i] = (TimeHistoryRecordDateTimeZone)info.GetValue("Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordDateTimeZone);
				// Deserialized records are attached to this new owner and given their linear slot.
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}

			// Create new ones for the rest of the capacity
			for (int i = numberEntries; i < capacity; i ++)
				values[i] = new TimeHistoryRecordDateTimeZone(this, i);
		}

		/// <summary>
		/// This is the Xml class constructor that is used when reading from an Xml data stream.
		/// </summary>
		/// <param name="xmlReader">XmlReader containing a Xml data stream</param>
		public ParameterTimeHistoryDateTimeZone(BKXmlTextReader xmlReader) : base(xmlReader)
		{
			// Now initialize rest of the object using the Xml data stream...
			values = new TimeHistoryRecordDateTimeZone[ capacity ];

			// Get the Time History components
			for (int i = 0; i < numberEntries; i ++)
			{
				// Elements are read in the order BKXmlSerialize wrote them. The element names must
				// match.
				values[i] = (TimeHistoryRecordDateTimeZone)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordDateTimeZone);
				// Each record read is attached to this instance and given its slot.
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}

			// Create new ones for the rest of the capacity
			for (int i = numberEntries; i < capacity; i ++)
				values[i] = new TimeHistoryRecordDateTimeZone(this, i);
		}

		/// <summary>
		/// Binary reading always throws for this parameter type.
		/// </summary>
		[CLSCompliant(false)]
		[System.Runtime.TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
		protected override void FromBinaryOverride(byte[] array, ref int offset)
		{
			throw new System.NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} - not yet supported", "ParameterTimeHistoryDateTimeZone.FromBinaryOverride"));
		}

		/// <summary>
		/// This method tells whether the values of the parameter are valid or not.
		/// </summary>
		/// <returns>Returns true if valid or undefined, otherwise false.</returns>
		protected override bool Validate()
		{
			// An undefined parameter counts as valid without any of its entries being checked, and
			// no lock is taken.
			if (undefined)
				return true;

			bool readerLockHeld = false;
			if (this.synchronized)
			{
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readerLockHeld)
					readerWriterLock.AcquireReaderLock(-1);
			}

			try
			{
				// Entries are visited in logical order. Undefined entries are skipped, and the
				// first invalid entry makes the result false.
				IParameterTimeHistoryDateTimeZone pthdtz = this;

				for (int i = 0; i < numberEntries; i ++)
				{
					ITimeHistoryRecordDateTimeZone rm = pthdtz.Values(i);

					if (!rm.Undefined)
						if (!Validate(rm.Value))
							return false;
				}

				return true;
			}
			finally
			{
				if (this.synchronized && !readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
			}
		}
	}
}
