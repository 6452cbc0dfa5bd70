/*
 * Keeps a bounded, time-ordered history of DateTime values as a parameter. The values sit in a
 * ring of reusable record objects, and GetEntry maps each logical position to an array slot. New
 * entries go through AddEntry, which checks write access, validity and strictly increasing time,
 * lets AddBefore choose a slot (it may report a removed record), fills that slot and then calls
 * AddAfter. SetValue and the Value setters instead rewrite the value of the last entry, and reads
 * of the current value fall back to the undefined value. When synchronized, most members guard
 * shared state with readerWriterLock, and change notifications are raised only after that lock is
 * released.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
/// <summary>
/// Typed DateTime version of the time-history parameter: the base class keeps the bookkeeping
/// (count, capacity, ring positions, flags), while this class owns the record array and converts
/// object-typed arguments with ParameterUtil.ValueToDateTime.
/// </summary>
[Serializable]
[Guid( "3DF0211F-6F9A-431d-8DC3-42EB76ED60FD" )]
[ClassInterface( ClassInterfaceType.None )]
internal class ParameterTimeHistoryDateTime :
			ParameterTimeHistory,		
			IParameterTimeHistoryDateTime, IParameterDateTime
{
	/// <summary>
	/// Ring storage with one record per slot, capacity long. Every constructor except the
	/// parameterless one fills every slot with a record, so records are reused and overwritten
	/// rather than created per add. Physical slots differ from logical positions, so read through
	/// GetEntry or Values(index).
	/// </summary>
	private TimeHistoryRecordDateTime [] values;

	/// <summary>
	/// Clone goes through the copy constructor, so the new parameter gets its own cloned records
	/// rather than shared ones.
	/// </summary>
	public override object Clone()
	{
		return new ParameterTimeHistoryDateTime( this );
	} // Clone

	/// <summary>
	/// Writes the base data, then each record in logical order under "Value0", "Value1", and so on.
	/// The serialization constructor reads these back with the same keys and count. If this thread
	/// already holds the writer lock, the reader lock is skipped and must not be released
	/// afterwards, which is why the finally block tests the same flag.
	/// </summary>
	public override void GetObjectData( SerializationInfo info, StreamingContext context )
	{
		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			base.GetObjectData( info, context );
			for ( int index = 0; index < numberEntries; index++ )
			{
				info.AddValue( "Value" + index.ToString(), Values( index ) );
			} // for
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // GetObjectData

	private const string versionTimeHistoryDateTime = "1";

	/// <summary>
	/// XML counterpart of GetObjectData: element names and order must match what the
	/// BKXmlTextReader constructor reads, one "Value{i}" element per entry after the base content.
	/// </summary>
	public override void BKXmlSerialize( XmlTextWriter xmlTextWriter )
	{
		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			base.BKXmlSerialize( xmlTextWriter );
			for ( int index = 0; index < numberEntries; index++ )
			{
				BKXmlSerializationUtil.WriteElementWithKnownType( xmlTextWriter, "Value" + index.ToString(), ParameterUtil.typeTimeHistoryRecordDateTime, Values( index ) );
			} // for
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finaly
	} // BKXmlSerialize

	/// <summary>
	/// Equality needs base.Equals to succeed first; only then is obj cast to this type. After that
	/// it compares the default value, the undefined value, the entry count and each record in
	/// logical order, stopping at the first difference. Two histories with the same records but
	/// different capacities are equal as far as this method checks.
	/// </summary>
	public override bool Equals( object obj )
	{
		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			if ( ! base.Equals( obj ) )
			{
				return false;
			} // if

			ParameterTimeHistoryDateTime other = (ParameterTimeHistoryDateTime) obj;

			if ( (DateTime) defaultValue != (DateTime) other.defaultValue )
			{
				return false;
			} // if

			if ( ! Object.Equals( undefinedValue, other.undefinedValue ) )
			{
				return false;
			} // if

			if( numberEntries != other.numberEntries )
			{
				return false;
			} // if

			for ( int index = 0; index < numberEntries; index++ )
			{
				// Records are compared through Object.Equals, so the record type's own Equals
				// decides what counts as the same entry.
				if ( ! Object.Equals( Values( index ), other.Values( index ) ) )
				{
					return false;
				} // if
			} // for

			return true;
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // Equals

	public override int GetHashCode()
	{
		return base.GetHashCode();
	} // GetHashCode

	public override int Rank
	{
		get
		{
			return 0;
		} // get
	} // Rank

	/// <summary>
	/// Reads through ValueDateTime, so an empty history or an undefined value with no undefined
	/// value set throws here too.
	/// </summary>
	public override void GetValue( 
			ref	DateTime	value )
	{
		value = ValueDateTime;
	} // GetValue

	/// <summary>
	/// Overwrites the value of the newest entry; it does not add an entry. It takes the writer
	/// lock, or upgrades a reader lock this thread already holds. Early returns for an unchanged
	/// value or a vetoed change skip both after-change notifications, because those run only after
	/// the try block completes normally.
	/// </summary>
	public override void SetValue( 
			DateTime	value )
	{
		if ( disposed )
		{
			ObjectDisposed( "SetValue" );
		} // if

		bool readerLockAcquired = false;
		LockCookie readerLockCookie = new LockCookie();

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsReaderLockHeld;
			if ( readerLockAcquired )
			{
				// This way when new lock is obtained the thread will be positioned in the same
				// order in the waiting queue.
				readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
			} // if
			else
			{
				readerWriterLock.AcquireWriterLock( Timeout.Infinite );
			} // if
		} // if

		int index = -1;
		try
		{
			// A parameter without the Write access bit rejects every value change, even one that
			// would leave the value unchanged.
			if ( ( (ParameterAccess) access & ParameterAccess.Write ) == 0 )
			{
				throw new InvalidOperationException(
					"ParameterTimeHistoryDateTime.SetValue - property cannot be changed" );
			} // if

			///////////////////////////////////////////////////
			// check for validity and range violation
			///////////////////////////////////////////////////
			if ( validating && ! Validate( value ) )
			{
				throw new ArgumentOutOfRangeException(
						String.Format( "New value: {0} for parameter: {1} is not valid", 
							value, Name ) );
			} // if value

			// An empty history has no entry to overwrite, so SetValue never creates the first
			// entry; adding goes through Add or AddEntry.
			int last = LastEntry();
			if ( last < 0 )
			{
				throw new InvalidOperationException(
					"ParameterTimeHistoryDateTime.SetValue - no entries exist in the Time History parameter - Value cannot be changed" );
			} // if

			ITimeHistoryRecordDateTime currentRecord = values[last];
			// Unless alwaysUpdate is set, writing the same value to a defined record is a no-op.
			// Writing to an undefined record always proceeds, even if its stored DateTime already
			// equals value.
			if ( !alwaysUpdate && !currentRecord.Undefined && currentRecord.ValueDateTime == value )
			{
				return;
			} // if

			// The record's own Index, not the logical position, is what the entry-level
			// notifications report.
			index = currentRecord.Index;

			// Veto check: the entry-level event is asked first, and only if it does not cancel is
			// the value-level event asked (|| short-circuits). A true result from either abandons
			// the change. When validating is off, no before-change events are raised at all.
			if ( validating &&
				(	OnBeforeChange( ParameterTimeHistoryChange.EntryValue, value, index, 1 ) ||
					OnBeforeChange( ParameterChange.Value, value ) ) )
			{
				return;
			} // if

			// ignoreEvents is set only around the two record writes. The finally block clears it
			// again, so an exception from a record setter cannot leave it set.
			ignoreEvents = true;
			currentRecord.ValueDateTime = value;
			currentRecord.Undefined = false;
			ignoreEvents = false;

			// A successful write marks the parameter as no longer holding its default and clears
			// the undefined state, so later reads return this record's value.
			defaulted = false;
			ClearUndefined();
		} // try
		finally
		{
			// Release mirrors acquisition: a reader lock that was upgraded is restored with its
			// cookie, and otherwise the writer lock taken here is released.
			ignoreEvents = false;
			if ( synchronized )
			{
				if ( readerLockAcquired )
				{
				  readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
				} // if
				else
				{
				  readerWriterLock.ReleaseWriterLock();
				} // else
			} // if
		} // finally

		// Notifications run after the lock is gone, so handlers that read or write this parameter
		// on another thread cannot deadlock against it.
		OnAfterChange( ParameterTimeHistoryChange.EntryValue, index, 1 );
		OnAfterChange( ParameterChange.Value, value );
	} // SetValue

	/// <summary>
	/// The object-typed view of the undefined value. A null stays null, and any other stored value
	/// is returned through the typed getter.
	/// </summary>
	public override object UndefinedValue
	{
		get
		{
			if ( disposed )
			{
				ObjectDisposed( "UndefinedValue" );
			} // if

			bool readerLockAcquired = false;

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsWriterLockHeld;
				if ( !readerLockAcquired )
				{
					readerWriterLock.AcquireReaderLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				if ( undefinedValue == null )
				{
					return undefinedValue;
				} // if

				return ( (IParameterDateTime) this ).UndefinedValue;
			} // try
			finally
			{
				if ( synchronized && !readerLockAcquired )
				{
					readerWriterLock.ReleaseReaderLock();
				} // if
			} // finally
		} // get
		set
		{
			if ( disposed )
			{
				ObjectDisposed( "UndefinedValue" );
			} // if

			bool readerLockAcquired = false;
			LockCookie readerLockCookie = new LockCookie();

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsReaderLockHeld;
				if ( readerLockAcquired )
				{
					// This way when new lock is obtained the thread will be positioned in the same
					// order in the waiting queue.
					readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
				} // if
				else
				{
					readerWriterLock.AcquireWriterLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				// A non-null value is converted and routed through the typed setter, which applies
				// the access check, veto and notifications. Null goes straight to the base setter
				// instead.
				if ( value != null )
				{
					( (IParameterDateTime) this ).UndefinedValue = ParameterUtil.ValueToDateTime( value );
				} // if
				else
				{
					base.UndefinedValue = null;
				} // else
			} // try
			finally
			{
				if ( synchronized )
				{
					if ( readerLockAcquired )
					{
					 readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
					} // if
					else
					{
					  readerWriterLock.ReleaseWriterLock();
					} // else
				} // if
			} // finally
		} // set
	} // UndefinedValue

	/// <summary>
	/// The boxed form of ValueDateTime, with the same exceptions for an empty history or a missing
	/// undefined value.
	/// </summary>
	public override object Value
	{
		get
		{
			if ( disposed )
			{
				ObjectDisposed( "Value" );
			} // if

			bool readerLockAcquired = false;

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsWriterLockHeld;
				if ( !readerLockAcquired )
				{
					readerWriterLock.AcquireReaderLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				return ValueDateTime;
			} // try
			finally
			{
				if ( synchronized && !readerLockAcquired )
				{
					readerWriterLock.ReleaseReaderLock();
				} // if
			} // finally
		} // get
		set
		{
			if ( disposed )
			{
				ObjectDisposed( "Value" );
			} // if

			bool readerLockAcquired = false;
			LockCookie readerLockCookie = new LockCookie();

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsReaderLockHeld;
				if ( readerLockAcquired )
				{
					// This way when new lock is obtained the thread will be positioned in the same
					// order in the waiting queue.
					readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
				} // if
				else
				{
					readerWriterLock.AcquireWriterLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				// Null is rejected before conversion. Clearing a value goes through the undefined
				// state instead.
				if ( value == null )
				{
					throw new ArgumentNullException( "Value", "ParameterTimeHistoryDateTime.Value cannot be 'null'" );
				} // if

				// SetValue is called while this setter already holds the writer lock.
				// ReaderWriterLock allows the same thread to take the writer lock again, and
				// SetValue releases its own hold before the outer finally releases this one.
				SetValue( ParameterUtil.ValueToDateTime( value ) );
			} // try
			finally
			{
				if ( synchronized )
				{
					if ( readerLockAcquired )
					{
						readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
					} // if
					else
					{
						readerWriterLock.ReleaseWriterLock();
					} // else
				} // if
			} // finally
		} // set
	} // Value

	/// <summary>
	/// Current value resolution: the newest record wins if both the parameter and that record are
	/// defined. Otherwise the stored undefined value is used if it is a DateTime, else the getter
	/// throws. For example, if the last record is undefined and undefinedValue is
	/// DateTime.MinValue, MinValue is returned. An empty history throws before the undefined value
	/// is even considered.
	/// </summary>
	public override DateTime ValueDateTime
	{
		get
		{
			if ( disposed )
			{
				ObjectDisposed( "ValueDateTime" );
			} // if

			bool readerLockAcquired = false;

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsWriterLockHeld;
				if ( !readerLockAcquired )
				{
					readerWriterLock.AcquireReaderLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				int last = LastEntry();
				if ( last < 0 )
				{
					throw new InvalidOperationException(
						"ParameterTimeHistoryDateTime.ValueDateTime - no entries exist in the Time History parameter - Value cannot be returned" );
				} // if

				if ( ! undefined )
				{
					ITimeHistoryRecordDateTime currentRecord = values[last];
					if ( !currentRecord.Undefined )
					{
						return currentRecord.ValueDateTime;
					} // if
				} // if

				if ( undefinedValue is DateTime )
				{
					return (DateTime) undefinedValue;
				} // if

				throw new InvalidOperationException(
					"Parameter is undefined - cannot return value (no undefined value has been defined)" );
				
			} // try
			finally
			{
				if ( synchronized && !readerLockAcquired )
				{
					readerWriterLock.ReleaseReaderLock();
				} // if
			} // finally
		} // get
		// Same path as the Value setter minus the null check, because a DateTime cannot be null.
		set
		{
			if ( disposed )
			{
				ObjectDisposed( "ValueDateTime" );
			} // if

			bool readerLockAcquired = false;
			LockCookie readerLockCookie = new LockCookie();

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsReaderLockHeld;
				if ( readerLockAcquired )
				{
					// This way when new lock is obtained the thread will be positioned in the same
					// order in the waiting queue.
					readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
				} // if
				else
				{
					readerWriterLock.AcquireWriterLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				SetValue( value );
			} // try
			finally
			{
				if ( synchronized )
				{
					if ( readerLockAcquired )
					{
					  readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
					} // if
				else
				  {
					  readerWriterLock.ReleaseWriterLock();
				  } // else
				} // if
			} // finally
		} // set
	} // ValueDateTime

	/// <summary>
	/// Formats the current value through valueDomain. Unlike ValueDateTime, the emptiness check
	/// happens only when the parameter is defined: an undefined, empty history yields the undefined
	/// value's text, or "" when none is set, instead of throwing.
	/// </summary>
	public override string Text()
	{
		if ( disposed )
		{
			ObjectDisposed( "Text" );
		} // if

		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if


		try
		{
			if ( !undefined )
			{
				int last = LastEntry();
				if ( last < 0 )
				{
					throw new InvalidOperationException(
						"ParameterTimeHistoryDateTime.TExt - no entries exist in the Time History parameter - Text cannot be returned" );
				} // if

				ITimeHistoryRecordDateTime currentRecord = values[last];
				if ( !currentRecord.Undefined )
				{
					// Display formatting is delegated to the value domain, so the text follows
					// whatever format it applies to DateTime.
					return valueDomain.Text( currentRecord.ValueDateTime );
				} // if
			} // if

			if ( undefinedValue != null )
			{
				return valueDomain.Text( undefinedValue );
			} // if

			return "";
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // Text

	/// <summary>
	/// Validates an arbitrary object by converting it first. A value that fails conversion with
	/// InvalidCastException counts as invalid, while any other exception from the conversion still
	/// propagates.
	/// </summary>
	public override bool Validate( object value )
	{
		if ( disposed )
		{
			ObjectDisposed( "Validate" );
		} // if

		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			return Validate( ParameterUtil.ValueToDateTime( value ) );
		} // try
		catch ( InvalidCastException )
		{
			return false;
		} // catch
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // Validate

	/// <summary>
	/// Typed undefined value. When none is set, the getter reports DateTime.MinValue rather than
	/// throwing, so callers cannot tell "unset" from an explicit MinValue through this view.
	/// </summary>
	DateTime IParameterDateTime.UndefinedValue
	{
		get
		{
			if ( disposed )
			{
				ObjectDisposed( "UndefinedValue" );
			} // if

			bool readerLockAcquired = false;

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsWriterLockHeld;
				if ( !readerLockAcquired )
				{
					readerWriterLock.AcquireReaderLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				return ( undefinedValue != null ) ? (DateTime) undefinedValue : DateTime.MinValue;
			} // try
			finally
			{
				if ( synchronized && !readerLockAcquired )
				{
					readerWriterLock.ReleaseReaderLock();
				} // if
			} // finally
		} // get
		set
		{
			if ( disposed )
			{
				ObjectDisposed( "UndefinedValue" );
			} // if

			bool readerLockAcquired = false;
			LockCookie readerLockCookie = new LockCookie();

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsReaderLockHeld;
				if ( readerLockAcquired )
				{
					// This way when new lock is obtained the thread will be positioned in the same
					// order in the waiting queue.
					readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
				} // if
				else
				{
					readerWriterLock.AcquireWriterLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				// Changing the undefined value needs Write access, just like changing the value
				// itself.
				if ( ( (ParameterAccess) access & ParameterAccess.Write ) == 0 )
				{
					throw new InvalidOperationException(
						"ParameterTimeHistoryDateTime.UndefinedValue - property cannot be changed" );
				} // if

				///////////////////////////////////////////////////
				// do not change of already has the specified value
				///////////////////////////////////////////////////
				if ( !alwaysUpdate && Object.Equals( undefinedValue, value ) )
				{
					return;
				} // if

				///////////////////////////////////////////////////
				// notify listeners
				///////////////////////////////////////////////////
				if ( OnBeforeChange( ParameterChange.UndefinedValue, value ) )
				{
					return;
				} // if

				undefinedValue = value;
			} // try
			finally
			{
				if ( synchronized )
				{
					if ( readerLockAcquired )
					{
						readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
					} // if
					else
					{
						readerWriterLock.ReleaseWriterLock();
					} // else
				} // if
			} // finally	

			// Raised after the lock is released. The early returns above skip it, because they
			// leave the setter from inside try.
			OnAfterChange( ParameterChange.UndefinedValue );
		} // set
	} // UndefinedValue


	/// <summary>
	/// Typed value accessor sharing ValueDateTime's read rules and SetValue's write rules.
	/// </summary>
	DateTime IParameterDateTime.Value
	{
		get
		{
			if ( disposed )
			{
				ObjectDisposed( "Value" );
			} // if

			bool readerLockAcquired = false;

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsWriterLockHeld;
				if ( !readerLockAcquired )
				{
					readerWriterLock.AcquireReaderLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				return ValueDateTime;
			} // try
			finally
			{
				if ( synchronized && !readerLockAcquired )
				{
					readerWriterLock.ReleaseReaderLock();
				} // if
			} // finally
		} // get
		set
		{
			if ( disposed )
			{
				ObjectDisposed( "Value" );
			} // if

			bool readerLockAcquired = false;
			LockCookie readerLockCookie = new LockCookie();

			if ( synchronized )
			{
				readerLockAcquired = readerWriterLock.IsReaderLockHeld;
				if ( readerLockAcquired )
				{
					// This way when new lock is obtained the thread will be positioned in the same
					// order in the waiting queue.
					readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
				} // if
				else
				{
					readerWriterLock.AcquireWriterLock( Timeout.Infinite );
				} // if
			} // if

			try
			{
				SetValue( value );
			} // try
			finally
			{
				if ( synchronized )
				{
					if ( readerLockAcquired )
					{
						readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
					} // if
					else
					{
						readerWriterLock.ReleaseWriterLock();
					} // else
				} // if
			} // finally
		} // set
	} // Value

	/// <summary>
	/// A value passes only if the value domain accepts it and the immediate-mode constraints accept
	/// it. Either check is skipped when its object is null, so with neither set every DateTime is
	/// valid.
	/// </summary>
	public virtual bool Validate( DateTime value )
	{
		if ( disposed )
		{
			ObjectDisposed( "Validate" );
		} // if

		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			if ( valueDomain != null && ! valueDomain.Validate( value ) )
			{
				return false;
			} // if

			if ( constraints != null && 
					! constraints.Validate( ParameterConstraintMode.Immediate, 
											this,
											value ) )
			{
				return false;
			} // if

			return true;
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // Validate

	/// <summary>
	/// The three untyped Values overloads forward to the explicit interface implementations, so
	/// bounds checks, locking and lookups live in one place.
	/// </summary>
	public override ITimeHistoryRecord Values( int index )
	{
		return ( (IParameterTimeHistoryDateTime) this ).Values( index );
	} // Values

	public override ITimeHistoryRecord Values( DateTime utcDateTime )
	{
		return ( (IParameterTimeHistoryDateTime) this ).Values( utcDateTime );
	} // Values

	public override ITimeHistoryRecord Values( DateTimeZone time )
	{
		return ( (IParameterTimeHistoryDateTime ) this ).Values( time );
	} // Values

	/// <summary>
	/// Adds a defined entry from a boxed value. Null is rejected before any lock is taken, and the
	/// value is converted before AddEntry runs.
	/// </summary>
	public override void Add( DateTimeZone time, object value, bool dataBreak, object userObject )
	{
		if ( value == null )
		{
			throw new ArgumentNullException( "Value", "ParameterTimeHistoryDateTime.Add - 'value' cannot be 'null'" );
		} // if

		bool	raiseAfterChange = false;
		AddEntry( time, ParameterUtil.ValueToDateTime( value ), dataBreak,
			false/*undefined*/, userObject, ParameterTimeHistoryChange.Add, ref raiseAfterChange );

		// When AddEntry reports through the ref flag that a begin-update was raised during the
		// add, the matching EndUpdate is sent here, after AddEntry has released the lock.
		if ( raiseAfterChange )
		{
			OnAfterChange( ParameterTimeHistoryChange.EndUpdate, -1, 0 );
		} // if

	} // Add

	public override void Add( 
		DateTimeZone time,
		DateTime	value, 
		bool		dataBreak, 
		object		userObject )
	{
		bool	raiseAfterChange = false;
		AddEntry( time, value, dataBreak,
			false/*undefined*/, userObject, ParameterTimeHistoryChange.Add, ref raiseAfterChange );

		if ( raiseAfterChange )
		{
			OnAfterChange( ParameterTimeHistoryChange.EndUpdate, -1, 0 );
		} // if
	} // Add

	/// <summary>
	/// Adds an undefined entry. DateTime.MinValue fills the value slot, and validation is skipped
	/// because AddEntry only validates defined values.
	/// </summary>
	public override void Add( DateTimeZone time, bool dataBreak, object userObject )
	{
		bool	raiseAfterChange = false;
		AddEntry( time, DateTime.MinValue, dataBreak,
			true/*undefined*/, userObject, ParameterTimeHistoryChange.Add, ref raiseAfterChange );

		if ( raiseAfterChange )
		{
			OnAfterChange( ParameterTimeHistoryChange.EndUpdate, -1, 0 );
		} // if
	} // Add

	/// <summary>
	/// Converts the boxed value and hands the DateTime to the base Insert, so null must be rejected
	/// here before conversion.
	/// </summary>
	public override Int32 Insert( DateTimeZone time, object value, bool dataBreak, object userObject )
	{
		if ( value == null )
		{
			throw new ArgumentNullException( "Value", "ParameterTimeHistoryDateTime.Insert - 'value' cannot be 'null'" );
		} // if

		return base.Insert( time, ParameterUtil.ValueToDateTime( value ), dataBreak, userObject );
	} // Insert

	/// <summary>
	/// Range check against the current entry count happens before locking. For example, with 3
	/// entries, index 3 throws ArgumentOutOfRangeException. GetEntry then turns the logical
	/// position into a slot of the ring.
	/// </summary>
	ITimeHistoryRecordDateTime IParameterTimeHistoryDateTime.Values( int index )
	{
		if ( index < 0 || index >= numberEntries )
		{
			throw new ArgumentOutOfRangeException( 
				String.Format( 
					"ParameterTimeHistoryDateTime.Values - index must be between: 0 and {0}, has value: {1}", 
					numberEntries, index ) );
		} // if

		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			int entryIndex = GetEntry( index );
			if ( entryIndex < 0 )
			{
				throw new InvalidOperationException(
					"ParameterTimeHistoryDateTime.Values - no entries exist in the Time History parameter - Value cannot be changed" );
			} // if

			return values[entryIndex];
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // IParameterTimeHistoryDateTime.Values

	/// <summary>
	/// Time lookup is delegated to the base FindEntry, and its result is cast to the DateTime
	/// record interface.
	/// </summary>
	ITimeHistoryRecordDateTime IParameterTimeHistoryDateTime.Values( DateTime utcDateTime )
	{
		return (ITimeHistoryRecordDateTime) FindEntry( utcDateTime );
	} // IParameterTimeHistoryDateTime.Values

	ITimeHistoryRecordDateTime IParameterTimeHistoryDateTime.Values( DateTimeZone time )
	{
		if ( time == null )
		{
			throw new ArgumentNullException( "time", 
				"ParameterTimeHistoryDateTime.Values - the 'time' argument cannot be 'null'" );
		} // if

		// Looks up by the instant held in time.DateTime. Any other part of the DateTimeZone plays
		// no role in the search.
		return (ITimeHistoryRecordDateTime) FindEntry( time.DateTime );
	} // IParameterTimeHistoryDateTime.Values

	/// <summary>
	/// Binary output is not supported for this type: the method takes the read lock only to throw
	/// NotSupportedException, and the finally block still releases the lock.
	/// </summary>
	public override byte[] ToBinary()
	{
		if ( disposed )
		{
			ObjectDisposed( "ToBinary" );
		} // if

		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			throw new NotSupportedException( "ParameterTimeHistoryDateTime.ToBinary - not yet supported" );
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // ToBinary

	/// <summary>
	/// Marshal.SizeOf(typeof(Int64)) is 8 bytes.
	/// </summary>
	static readonly int sizeValue = Marshal.SizeOf( typeof ( Int64 ) );

	/// <summary>
	/// Object-typed entry point used by the base class. It rejects null even for undefined entries,
	/// so callers adding an undefined entry must pass some DateTime, as the three-argument Add does
	/// with MinValue.
	/// </summary>
	protected internal override void AddEntry(
		DateTimeZone			time, 
		object					value, 
		bool					dataBreak,
		bool					undefined, 
		object					userObject,
		ParameterTimeHistoryChange	addEvent,
		ref bool				beginUpdateRaised )
	{
		if ( value == null )
		{
			throw new ArgumentNullException( "Value", "ParameterTimeHistoryDateTime.AddEntry - 'value' cannot be 'null'" );
		} // if

		AddEntry( time, ParameterUtil.ValueToDateTime( value ), dataBreak, undefined,
			userObject, addEvent, ref beginUpdateRaised );
	} // AddEntry

	/// <summary>
	/// Core add path, in this order: null-time check, lock, access check, validation of defined
	/// values, strictly increasing time, slot selection by AddBefore, filling the record, then
	/// AddAfter. Notifications follow once the lock is released. Any throw before AddBefore leaves
	/// the ring untouched.
	/// </summary>
	protected internal void AddEntry(
		DateTimeZone			time, 
		DateTime				value, 
		bool					dataBreak,
		bool					undefined, 
		object					userObject,
		ParameterTimeHistoryChange	addEvent,
		ref bool				beginUpdateRaised )
	{
		if ( time == null )
		{
			throw new ArgumentNullException( "time", 
				"ParameterTimeHistoryDateTime.Add - the 'time' argument cannot be 'null'" );
		} // if

		bool readerLockAcquired = false;
		LockCookie readerLockCookie = new LockCookie();

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsReaderLockHeld;
			if ( readerLockAcquired )
			{
				// This way when new lock is obtained the thread will be positioned in the same
				// order in the waiting queue.
				readerLockCookie = readerWriterLock.UpgradeToWriterLock( Timeout.Infinite );
			} // if
			else
			{
				readerWriterLock.AcquireWriterLock( Timeout.Infinite );
			} // if
		} // if

		int	index = -1;
		ITimeHistoryRecord	removedRecord = null;
		try
		{
			if ( ( (ParameterAccess) access & ParameterAccess.Write ) == 0 )
			{
				throw new InvalidOperationException(
					"ParameterTimeHistoryDateTime.Add - parameter cannot be changed" );
			} // if

			///////////////////////////////////////////////////
			// check for validity and range violation
			///////////////////////////////////////////////////
			if ( validating && !undefined && !Validate( value ) )
			{
				throw new ArgumentOutOfRangeException(
						String.Format( 
						"ParameterTimeHistoryDateTime.Add - New value: {0} for parameter: {1} is not valid", 
							value, Name ) );
			} // if value

			// last time must be earlier than the one about to be added
			if ( endTime != null && endTime.DateTime >= time.DateTime )
			{
				throw new ArgumentOutOfRangeException(
					"ParameterTimeHistoryDateTime.Add - Time for new value is not greater than the time for the last entry of the Time History" );
			} // if

			int		nextDataIndex;
			int		nextValueIndex;

			// AddBefore returns the slot to fill, the data index that AddAfter needs, and, through
			// index and removedRecord, the record it displaced to make room.
			AddBefore( value, out index, out nextDataIndex, out nextValueIndex, out removedRecord, addEvent, ref beginUpdateRaised );

			// entries are never deleted, can be over written only
			ITimeHistoryRecordDateTime record = values[nextValueIndex];
			ignoreEvents = true;
			record.Time = time;
			record.ValueDateTime	= value;
			record.Undefined = undefined;
			record.DataBreak = dataBreak;
			record.UserObject = userObject;
			ignoreEvents = false;
			// AddAfter runs only after the record is fully written, so it sees the new time and
			// data-break flag already in place.
			AddAfter( time, dataBreak, nextDataIndex );
		} // try
		finally
		{
			ignoreEvents = false;
			if ( synchronized )
			{
				if ( readerLockAcquired )
				{
				  readerWriterLock.DowngradeFromWriterLock( ref readerLockCookie );
				} // if
				else
				{
				  readerWriterLock.ReleaseWriterLock();
				} // else
			} // if
		} // finally

		// A non-negative index means AddBefore displaced a record. Listeners first hear of that
		// removal at logical position 0, then of the add at the last position, then of the new
		// value.
		if ( index >= 0 )
		{
			OnAfterChange( ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { removedRecord } );
		} // if

		OnAfterChange( addEvent, numberEntries-1, 1 );
		OnAfterChange( ParameterChange.Value, value );
	} // AddEntry

	/// <summary>
	/// Grows the ring by unrolling it: live entries are copied in logical order into slots 0 to
	/// numberEntries-1, and the tail gets fresh records. For example, capacity 4 with 3 entries and
	/// extraSize 2 gives 6 slots, where slots 0–2 hold the existing records in order and slots 3–5
	/// hold new records built with indexes 3, 4 and 5.
	/// </summary>
	protected override void ExpandCircularBuffer( int extraSize )
	{
		int newCapacity = capacity + extraSize;
		TimeHistoryRecordDateTime [] newValues = 
			new TimeHistoryRecordDateTime [ newCapacity ];

		for ( int index = 0; index < numberEntries; index++ )
		{
			int entryIndex = GetEntry( index );
			newValues[ index ] = values[ entryIndex ];
		} // for

		for ( int index = numberEntries; index < newCapacity; index++ )
		{
			newValues[ index ] = new TimeHistoryRecordDateTime( this, index );
		} // for

		values = newValues;
		capacity = newCapacity;
	} // ExpandCircularBuffer

	/// <summary>
	/// Raw physical-slot access for the base class, with no locking or logical-to-physical mapping.
	/// </summary>
	protected internal override TimeHistoryRecord InternalValues( int index )
	{
		return values[ index ];
	} // TimeHistory

	/// <summary>
	/// Only TimeHistoryRecordDateTime instances can enter the array. Null raises
	/// ArgumentNullException, and any other record type raises ArgumentException naming its type.
	/// </summary>
	protected internal override void InternalValuesSet( int index, ITimeHistoryRecord value )
	{
		if ( value == null )
		{
			throw new ArgumentNullException( "value",
				"ParameterTimeHistoryDateTime.InternalValuesSet - 'value' must not be 'null'" );
		} // if

		TimeHistoryRecordDateTime val = value as TimeHistoryRecordDateTime;
		if ( val == null )
		{
			throw new ArgumentException(
				String.Format(
					"ParameterTimeHistoryDateTime.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordDateTime'; type is: {0}",
					value.GetType().ToString() ),
				"value" );
		} // if

		values[index] = val;
	} // TimeHistorySet

	public ParameterTimeHistoryDateTime() 
	{
	} // ParameterTimeHistoryDateTime

	/// <summary>
	/// Uses DateTime.MinValue as the default value.
	/// </summary>
	public ParameterTimeHistoryDateTime(
			string		name,
			IValueDomain	valueDomain, 
			int				capacity ) :
		this ( name, valueDomain, capacity, DateTime.MinValue )
	{
	} // ParameterTimeHistoryDateTime

	public ParameterTimeHistoryDateTime(
			string		name,
			IValueDomain	valueDomain, 
			int				capacity,
			DateTime		defaultValue )
			: base( name, valueDomain, capacity )
	{
		// Set through the DefaultValue property rather than the field, so whatever that setter
		// applies runs here, before the records exist.
		this.DefaultValue = defaultValue;

		// this.capacity is the value the base constructor stored, and the array is filled
		// completely so every slot holds a record bound to this parameter and its own slot index.
		values = new TimeHistoryRecordDateTime[ this.capacity ];

		for ( int index = 0; index < this.capacity; index++ )
		{
			values[index] = new TimeHistoryRecordDateTime( this, index );
		} // for
	} // ParameterTimeHistoryDateTime

	/// <summary>
	/// Deep copy: each live record is cloned in logical order and rebound to the new parameter with
	/// its new position as index. The copy therefore starts unrolled, with entry i in slot i,
	/// whatever ring layout the source had.
	/// </summary>
	public ParameterTimeHistoryDateTime( ParameterTimeHistoryDateTime par ) :
		base( par )
	{	
		// Deep copy
		values = new TimeHistoryRecordDateTime[ capacity ];

		for ( int index = 0; index < numberEntries; index++ )
		{
			ITimeHistoryRecordDateTime record = 
				((IParameterTimeHistoryDateTime) par).Values( index );
			values[ index ] = (TimeHistoryRecordDateTime) ((ICloneable) record).Clone();
			values[ index ].Parameter = this;
			values[ index ].IndexInternal = index;
		} // for

		// The remaining slots get fresh, empty records, just as in a newly built parameter.
		for ( int index = numberEntries; index < capacity; index++ )
		{
			values[index] = new TimeHistoryRecordDateTime( this, index );
		} // for
	} // ParameterTimeHistoryDateTime

	/// <summary>
	/// Reads back what GetObjectData wrote: numberEntries and capacity come from the base, then
	/// "Value{i}" for each entry. Each record is rebound to this parameter and given its slot
	/// index, because the deserialized record does not point at this instance.
	/// </summary>
	public ParameterTimeHistoryDateTime(
		SerializationInfo info,
		StreamingContext context ) : base( info, context )
	{
		values = new TimeHistoryRecordDateTime[ capacity ];

		// Restores defaultValue from the "DefaultValue" entry directly, without going through the
		// property setter.
		defaultValue = info.GetDateTime( "DefaultValue" );
		for ( int index = 0; index < numberEntries; index++ )
		{
			values[index] = 
				(TimeHistoryRecordDateTime) info.GetValue( "Value" + index.ToString(),
								ParameterUtil.typeTimeHistoryRecordDateTime );
			values[ index ].Parameter = this;
			values[ index ].IndexInternal = index;
		} // for

		for ( int index = numberEntries; index < capacity; index++ )
		{
			values[index] = new TimeHistoryRecordDateTime( this, index );
		} // for
	} // ParameterTimeHistoryDateTime

	/// <summary>
	/// XML counterpart of the serialization constructor. Elements must be read in the same
	/// "Value{i}" order that BKXmlSerialize writes them.
	/// </summary>
	public ParameterTimeHistoryDateTime( BKXmlTextReader xmlReader ) : base( xmlReader )
	{
		values = new TimeHistoryRecordDateTime[ capacity ];

		for ( int index = 0; index < numberEntries; index++ )
		{
			values[index] = 
				(TimeHistoryRecordDateTime) BKXmlSerializationUtil.ReadElementWithKnownType( xmlReader, "Value" + index.ToString(),
								ParameterUtil.typeTimeHistoryRecordDateTime );
			values[ index ].Parameter = this;
			values[ index ].IndexInternal = index;
		} // for

		for ( int index = numberEntries; index < capacity; index++ )
		{
			values[index] = new TimeHistoryRecordDateTime( this, index );
		} // for
	} // ParameterTimeHistoryDateTime

	/// <summary>
	/// Binary input is not supported: this always throws NotSupportedException, matching ToBinary.
	/// </summary>
	protected override void FromBinaryOverride( byte [] array, ref int offset )
	{
		throw new NotSupportedException( 
			String.Format( CultureInfo.InvariantCulture,
			"{0} - not yet supported", 
			"ParameterTimeHistoryDateTime.FromBinaryOverride" ) );
	} // FromBinary

	/// <summary>
	/// Whole-history validation. An undefined parameter passes at once without taking any lock.
	/// Otherwise each defined record is checked in logical order, undefined records are skipped,
	/// and the first failure returns false.
	/// </summary>
	protected override bool Validate()
	{
		if ( undefined )
		{
			return true;
		} // if

		bool readerLockAcquired = false;

		if ( synchronized )
		{
			readerLockAcquired = readerWriterLock.IsWriterLockHeld;
			if ( !readerLockAcquired )
			{
				readerWriterLock.AcquireReaderLock( Timeout.Infinite );
			} // if
		} // if

		try
		{
			IParameterTimeHistoryDateTime	thisTimeHistory = this;
			for ( int index = 0; index < numberEntries; index++ )
			{
				ITimeHistoryRecordDateTime record = thisTimeHistory.Values( index );
				if ( ! record.Undefined &&
					! Validate( record.ValueDateTime ) )
				{
					return false;
				} // if
			} // for

			return true;
		} // try
		finally
		{
			if ( synchronized && !readerLockAcquired )
			{
				readerWriterLock.ReleaseReaderLock();
			} // if
		} // finally
	} // Validate

} // ParameterTimeHistoryDateTime
} // namespace
