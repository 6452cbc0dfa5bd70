using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

using PRIROLOR.Platform.Utility;


namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Parameter marker time history is an abstract parameter time history class.
	/// </summary>
	/// <remarks>
	/// A <see cref="ParameterTimeHistoryMarker">parameter markers time history</see> manages a for a 
	/// generic data type which is also a <see cref="ParameterObject">ParameterObject</see>.  The data for 
	/// the values and other attributes of the generic parameter object type is managed by the 
	/// ParameterTimeHistoryMarker class.<p/>
	/// For each supported data type (eg. double) a class must be defined which derives from 
	/// ParameterObject, ParameterTimeHistoryMarker's, TimeHistoryRecord's' and provides the appropriate 
	/// interface implementations for the generic data type.  See usage notes in the documentation for 
	/// classes reference in the guidelines at the end of this topic.<p/>
	/// Constructors, constructor overrides and methods to support serialization of a time history 
	/// parameter marker object must be included in the declaration of the ParameterTimeHistoryMarker and 
	/// TimeHistoryRecord classes defined for the data type.  These constructors must call the appropriate 
	/// base class constructors to ensure that ParameterTimeHistoryMarker's objects are properly 
	/// constructed.<p/>
	/// 
	/// </remarks>
	/// <example>
	/// Suppose that a time history parameter should be defined for a "Path" type (represented by data of 
	/// \BKank.Platform.PerformancePath).  The steps are as follows:<br/>
	/// <list>
	/// <item>1.(Some thought) The parameter is a counted ParameterObject, it is hoped that this will be  
	/// able to be correctly identified using one of the predefined master parameter types.  In this 
	/// example master parameter type 'PathCountedParameter' is assumed.</item>
	/// <item>2.Declare an instance of PerformancePath which will be used to define the Time History 
	/// parameter (perhaps; <example><code>PerformancePath exampleValue = new PerformancePath(....);<br/></code>
	/// </example>
	/// 3a.A value domain needs to be defined, select the appropriate domain type (see documentation on 
	/// value domains).<br/>
	/// <example><code>PerformancePathDomain exampleValueDomain = new SomethingSubDomain(.....);</code>
	/// </example>
	/// 3b.Define constraints on the values used with the history parameter if appropriate.<br/>
	/// <example><code>ParameterConstraints constraints = new ParameterConstraints();</code></example>
	/// 4.Define a new Time History Path parameter(s).<br/>
	/// If data is to be initialized when the Time History parameter object is constructed then 
	/// <example><code>PerformancePathTimeHistory pathPath1 = new PerformancePathTimeHistory("Time history 
	/// performance path one", PerformancePath.eCounted, exampleValue, exampleValueDomain,
	/// maximum number of values, 100, constraints);</code></example>
	/// otherwise:<br/>
	/// <example><code>PerformancePathTimeHistory performancepath1 = new 
	/// PerformancePathTimeHistory("Time history performancepath one", PerformancePath.eCounted, 
	/// exampleValue, exampleValueDomain, maximum number of values, 100, constraints);</example>
	/// Data will need to be explicitly initialized using the Value property.  (Note that there is a 
	/// constructor which does NOT accept a parameter for the initial value used to define the
	/// PerformancePath time history parameter.)
	/// </code></example>
	/// <example><code>PerformancePathTimeHistory performancepath1 = new 
	/// PerformancePathTimeHistory("Time history performancepath one", PerformancePath.eCounted, 
	/// exampleValue, exampleValueDomain, maximum number of values, 100, constraints);<br/>
	/// performancepath1.Initialize();<br/>
	/// // code to explicitly define perforamncepath1 values goes here.<br/>
	/// performancepath1.Initialize();
	/// </code></example>
	/// </example>
	[Serializable]
	[Guid("1ADF89AF-9228-4418-81BC-4F198DFC34BB")]
	[ClassInterface(ClassInterfaceType.None)]
	internal class ParameterTimeHistoryMarker: ParameterTimeHistory, IParameterTimeHistoryMarker
	{
		#region Most parameters do not override these methods

		/// <summary>Returns the rank of the parameter: % eg. 0 for scalars, 1 for 1D vectors, etc.</summary>
		/// <returns>Returns the rank of the parameter.</returns>
		public override int Rank
		{
			// A marker history is reported as a scalar, with rank 0.
			get { return 0; }
		}

		#endregion

		#region support methods

		/// <summary>
		/// Read the value of the time history from an array of bytes (not supported).
		/// </summary>
		/// <param name="array">A byte array from which to read the value.</param>
		/// <param name="offset">The offset to add </param>
		protected override void FromBinaryOverride(byte[] array, ref int offset)
		{
			// Binary reading is not supported for markers. Any call throws.
			throw new NotSupportedException("ParameterTimeHistoryMarker.FromBinaryOverride - not yet supported");
		}

		#endregion

		#region Validation Methods

		/// <summary>Validate the parameter (the value domain and any 'master' constraints are NOT checked).</summary>
		/// <returns>
		/// <see langword="true">true</see> if the parameter is valid (ie. value matches the time history 
		/// value type domain); <see langword="false">false</see> otherwise.
		/// </returns>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		protected override bool Validate()
		{
			if (disposed) ObjectDisposed("Validate");
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				// A thread that already holds the writer lock reads under it and does not take a
				// reader lock. readLockHeld then stops the finally block from releasing a lock it
				// never took. The same pattern is used in every reader below.
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				IParameterTimeHistoryMarker par = this;
				for (int i = 0; i < numberEntries; i++)
				{
					ITimeHistoryRecordMarker v = par.Values(i);
					// Undefined entries are not checked. An InvalidCastException from an entry is
					// reported as false rather than thrown.
					if (!v.Undefined && !Validate(v.ValueMarker)) return false;
				}
			}
			catch (InvalidCastException) {return false;}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
			return true;
		}

		/// <summary>Validate a value of the type supported by the time history parameter (the value domain 
		/// and any 'master' constraints are NOT checked).</summary>
		/// <param name="value">The value to validate.</param>
		/// <returns>true if the parameter is valid (ie. value matches the time history value type domain); 
		/// false otherwise.</returns>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		public override bool Validate(object value)
		{
			if (disposed) ObjectDisposed("Validate"); // object must not be disposed.
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			IParameterMarkerData val = value as IParameterMarkerData;
			// A null value is accepted and passed on as null. Only a non-null value of the wrong
			// type throws.
			if (value != null && val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.Validate - 'value' must of type 'IParameterMarkerData', type is: '{0}'",
				value.GetType().ToString()));
			try
			{
				return Validate(val);
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get and set the value used when the parameter is undefined.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		/// <exception cref="ArgumentException">
		/// Thrown by the set method if the value to be set is not an 'IParameterMarkerData'.
		/// </exception>
		public override Object UndefinedValue
		{
			get
			{
				// Object must not be disposed.
				if (disposed) ObjectDisposed("UndefinedValue");
				return this.undefinedValue;
			}
			set
			{
				// Object must not be disposed.
				if (disposed) ObjectDisposed("UndefinedValue");
				IParameterMarkerData val = value as IParameterMarkerData;
				if (value != null && val == null) throw new ArgumentException(
					String.Format("ParameterTimeHistoryMarker.UndefinedValue - value is not a 'IParameterMarkerData', type is: {0}",
					value.GetType().ToString()));
				// A null undefined value is allowed. Text then falls back to an empty string, and
				// ValueMarker throws.
				base.UndefinedValue = val;
			}
		}
	
		/// <summary>
		/// Get and set the value of the parameter.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		/// <exception cref="InvalidCastException">
		/// Thrown by the set method if the value to be set is not of the type defined by the time history 
		/// parameter.
		/// </exception>
		/// <exception cref="InvalidOperationException">Thrown by the get or the set methods if the 'Name'
		/// member is not defined.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown by the set method if a value cannot be set to the specified value.  NOTE: The value is not 
		/// changed if the list of values is a list of copes and the new value is not a cope or if the value 
		/// is out of range.
		/// </exception>
		/// <remarks>
		/// If the value is implemented as a list, the first record in the list will always be returned by the 
		/// 'get' accessor (regardless of time), similarly setting the value via the 'set' accessor will 
		/// update the value of the first record in the list.<p/>
		/// If the buffer has no values the 'get' method will thrown an exception.<p/> 
		/// If the buffer is a list of copes and the value being set is not a cope then an exception will be 
		/// thrown.  Similarly if the contents of the buffer are not copes and the value being set is a cope 
		/// then an exception will be thrown.
		/// </remarks>
		public override object Value
		{
			// Synchronization: Read
			get
			{
				// Object must not be disposed.
				if (disposed) ObjectDisposed("Value");
				// Access to parameter object is allowed regardless of read/readWrite/write access mode!!
				return ValueMarker;
			}
			// Synchronization: Ignored by ParameterQueue (calls Attach/Detach)
			// Synchronization: Ignored, (done by SetValue).
			set
			{
				// Object must not be disposed.
				if (disposed) ObjectDisposed("Value");
				// Check for null value
				if (value == null) throw new ArgumentNullException("Value", "ParameterTimeHistoryMarker.Value cannot be 'null'");
				IParameterMarkerData val = value as IParameterMarkerData;
				if (value != null && val == null) throw new ArgumentException(
					String.Format("ParameterTimeHistoryMarker.Value - value is not a 'IParameterMarkerData', type is: {0}",
					value.GetType().ToString()));
				SetValue(val);
			}
		}

		#endregion

		#region Interface Overrides

		/// <summary>Returns the text (including punctuation - but 
		/// <see langword="not"/> units) associated with the value of the parameter.</summary>
		/// <returns>The contents of the parameter as text or the undefinedValue if the parameter is undefined.</returns>
		public override string Text()
		{
			// Object must not be disposed.
			if (disposed) ObjectDisposed("Text");
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				if (!undefined)
				{
					// Text reflects the newest entry, not the first one.
					int i = LastEntry();
					if (i < 0) throw new InvalidOperationException("ParameterTimeHistoryMarker.TExt - no entries exist in the Time History parameter - Text cannot be returned");
					ITimeHistoryRecordMarker v = values[i];
					if (!v.Undefined) return valueDomain.Text(v.Value);
				}
				// If the parameter or its newest entry is undefined, the undefined value is shown
				// if one exists, otherwise an empty string.
				if (undefinedValue != null) return valueDomain.Text(undefinedValue);
				return "";
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region ParameterTimeHistoryMarker Implementations

		/// <summary>Get the values at a particular index within the Time History buffer.</summary>
		/// <param name="index">The index within the Time History buffer.</param>
		/// <returns>The value at the index within the buffer.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the index is out of range.</exception>
		public override ITimeHistoryRecord Values(int index)
		{
			return ((IParameterTimeHistoryMarker)this).Values(index);
		}

		/// <summary>Get the record that was current for a particular date time.</summary>
		/// <param name="utcDateTime">The UTC date time to find the record for.</param>
		/// <returns>The record that was current for the specified date time.</returns>
		public override ITimeHistoryRecord Values(DateTime utcDateTime)
		{
			return ((IParameterTimeHistoryMarker)this).Values(utcDateTime);
		}
		
		/// <summary>Get the record that was current at a particular time.</summary>
		/// <param name="time">The time to get the record for.</param>
		/// <returns>The record that was current for the specified time.</returns>
		public override ITimeHistoryRecord Values(DateTimeZone time)
		{
			return ((IParameterTimeHistoryMarker)this).Values(time);
		}

		/// <summary>Add a marker to the end of the Time History buffer.</summary>
		/// <param name="time">The time to add the value at (the start time of the marker is used).</param>
		/// <param name="value">The marker to add.</param>
		/// <param name="dataBreak">Add the value as a data break if <see langword="true"/>.</param>
		/// <param name="userObject">The user data object to associate with the value in the history.</param>
		public override void Add(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			if (value == null) throw new ArgumentNullException("Value", "ParameterTimeHistoryMarker.Add - 'value' cannot be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.Add - 'value' must be an instance of 'IParameterMarkerData', type is '{0}'",
				value.GetType().ToString()));
			bool beginUpdateRaised = false;
			// The time argument is ignored. The marker is always added at its own start time.
			AddEntry(val.StartTime, val, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			// EndChange is raised only if AddEntry raised BeginChange, so the two events always
			// come in pairs.
			if (beginUpdateRaised)
			{ // Call EndChange after all operations have been completed.
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}

		/// <summary>Add an undefined entry to the end of the Time History buffer.</summary>
		/// <param name="time">The time to add the entry at.</param>
		/// <param name="dataBreak">Add the entry as a data break if <see langword="true"/>.</param>
		/// <param name="userObject">The user data object to associate with the entry in the history.</param>
		public override void Add(DateTimeZone time, bool dataBreak, object userObject)
		{
			bool beginUpdateRaised = false;
			// The typed overload rejects a null value, so an empty marker stands in for the value
			// of the entry, which is added as undefined.
			AddEntry(time, new ParameterMarkerData(), dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised);
			if (beginUpdateRaised)
			{ // Call EndChange after all operations have been completed.
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}
		
		/// <summary>
		/// Get the record that was current for a particular date time.
		/// </summary>
		/// <param name="utcDateTime">The UTC date time to find the record for.</param>
		/// <returns>The record that was current for the specified date time.</returns>
		ITimeHistoryRecordMarker IParameterTimeHistoryMarker.Values(DateTime utcDateTime)
		{
			return (ITimeHistoryRecordMarker)(object)FindEntry(utcDateTime);
		}

		/// <summary>
		/// Get the value at a particular index within the Time History buffer.
		/// </summary>
		/// <param name="index">The index within the Time History buffer.</param>
		/// <returns>The value at the index within the buffer.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if the index is out of range.
		/// </exception>
		ITimeHistoryRecordMarker IParameterTimeHistoryMarker.Values(int index)
		{
			// The range check runs before the lock is taken, so it reads numberEntries without
			// synchronization.
			if ((index < 0) || (index >= numberEntries)) throw new ArgumentOutOfRangeException(
				String.Format("ParameterTimeHistoryMarker.Values - index must be between: 0 and {0}, has value: {1}",
				numberEntries, index));
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				int i = GetEntry(index);
				if (i < 0) throw new InvalidOperationException("ParameterTimeHistoryMarker.Values - no entries exist in the Time History parameter - Value cannot be changed");
				// Parameter readable in all access modes so don't check them!
				return values[i];
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>Get the record that was current at a particular time.</summary>
		/// <param name="time">The time to get the record for.</param>
		/// <returns>The record that was current for the specified time.</returns>
		ITimeHistoryRecordMarker IParameterTimeHistoryMarker.Values(DateTimeZone time)
		{
			if (time == null) throw new ArgumentNullException("time", "ParameterTimeHistoryMarker.Values - the 'time' argument cannot be 'null'");
			return (ITimeHistoryRecordMarker)(object)FindEntry(time.DateTime);
		}

		/// <summary>
		/// Convert the value of the parameter to a series of bytes.
		/// </summary>
		/// <seealso cref="IDataItem.ToBinary">IDataItem.ToBinary</seealso>
		/// <returns>
		/// An array containing the number of values, the values, an undefined values flag and an undefined value.
		/// </returns>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		public override byte[] ToBinary()
		{
			if (disposed) ObjectDisposed("ToBinary");
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				// The throw happens inside the try, so the finally block still releases the reader
				// lock.
				throw new NotSupportedException("ParameterTimeHistoryMarker.ToBinary - not yet supported");
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}
		
		/// <summary>Edit the Time History buffer by deleting a section of the file.</summary>
		/// <param name="time">The time to mark the start of the edit delete operation.</param>
		/// <param name="value">The value be used as the 'marker'.</param>
		public override void EditDelete(DateTimeZone time, object value)
		{
			if (time == null) throw new ArgumentNullException("time", "ParameterTimeHistoryMarker.EditDelete - 'time' must not be 'null'");
			if (value == null) throw new ArgumentNullException("value", "ParameterTimeHistoryMarker.EditDelete - 'value' must not be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.EditDelete - 'value' must implement interface IParameterMarkerData, the actual argument is of type: {0}",
					value.GetType().ToString()));
			// Write synchronization
			bool readLockHeld = false;
			LockCookie readerCookie = new LockCookie();
			if (synchronized)
			{
				// When the caller holds a reader lock, it is upgraded and later downgraded with
				// the cookie. Acquiring the writer lock directly while holding a reader lock would
				// block this thread on itself. The same pattern is used in every writer below.
				readLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readLockHeld)
				{
					readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				}
				else
				{
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			}
			bool beginUpdateRaised = false;
			try
			{
				// Get all entries enveloped by the value
				ITimeHistoryRecordMarker[] entries = FindEntries(val);
				IParameterMarkerData val1 = null, val2 = null;
				object user1 = null, user2 = null;
				int length = entries.Length;
				if (length > 0)
				{
					// Determine which ends of the envelop chop through the value being removed.
					IParameterMarkerData val0 = entries[0].ValueMarker;
					// When the first enveloped marker starts before the deleted span, its leading
					// part survives as a new marker. For example, deleting 11:00–11:30 from
					// 10:00–12:00 leaves 10:00–11:00.
					if (Overlaps(val0, val))
					{
						if (DateTimeZoneLessThan(val0.StartTime, val.StartTime))
						{
							val1 = new ParameterMarkerData(val0.StartTime, val.StartTime);
							user1 = entries[0].UserObject;
						}
					}
					// With a single enveloped entry, val3 is the same marker as val0. One marker
					// can therefore yield both a leading and a trailing piece. In the example
					// above, the trailing piece is 11:30–12:00.
					IParameterMarkerData val3 = length > 1 ? entries[length - 1].ValueMarker : val0;
					if (Overlaps(val3, val))
					{
						if (DateTimeZoneLessThan(val.EndTime, val3.EndTime))
						{
							// The trailing piece keeps the user object of the last enveloped
							// entry, just as the leading piece keeps that of the first.
							val2 = new ParameterMarkerData(val.EndTime, val3.EndTime);
							user2 = entries[length - 1].UserObject;
						}
					}
				}
				// Just delete all the entries, then add any left over at the beginning or end
				if (entries.Length > 0) DeleteEntries(entries[0].Index, entries.Length, ref beginUpdateRaised);
				if (val1 != null) InsertEntry(val1.StartTime, val1, false, false, user1, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
				if (val2 != null) InsertEntry(val2.StartTime, val2, false, false, user2, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			}
			finally
			{
				if (synchronized)
				{
					if (readLockHeld) // should be a write lock
					{
						readerWriterLock.DowngradeFromWriterLock(ref readerCookie);
					}
					else // write only lock
					{
						readerWriterLock.ReleaseWriterLock();
					}
				}
			}
			if (beginUpdateRaised)
			{ // Call EndChange after all operations have been completed.
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}
		
		/// <summary>Edit the Time History buffer by creating a section of the file.</summary>
		/// <param name="time">The time to mark the start of the edit delete operation.</param>
		/// <param name="value">The value be used as the 'marker'.</param>
		/// <param name="dataBreak">Insert a data break into the history if <see langword="true"/>.</param>
		/// <param name="userObject">The user data object to associate with the value in the history.</param>
		public override void EditCreate(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			if (time == null) throw new ArgumentNullException("time", "ParameterTimeHistoryMarker.EditCreate - 'time' must not be 'null'");
			if (value == null) throw new ArgumentNullException("value", "ParameterTimeHistoryMarker.EditCreate - 'value' must not be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.EditCreate - 'value' must implement interface IParameterMarkerData, the actual argument is of type: {0}",
					value.GetType().ToString()));
			// Write synchronization
			bool readLockHeld = false;
			LockCookie readerCookie = new LockCookie();
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readLockHeld)
				{
					readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				}
				else
				{
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			}
			bool beginUpdateRaised = false;
			try
			{
				// Get all entries enveloped by the value
				ITimeHistoryRecordMarker[] entries = FindEntries(val);
				int length = entries.Length;
				if (length > 0)
				{
					// Check for overlap at start and end
					bool checkOverlapAtStart = Overlaps(entries[0].ValueMarker, val);
					bool checkOverlapAtEnd = Overlaps(entries[length - 1].ValueMarker, val);
					// Overlap at start, adjust new marker to remove the overlap
					if (checkOverlapAtStart)
					{ // Adjust start time of new marker.
						DateTimeZone endTime = entries[0].ValueMarker.StartTime;
						// Only an earlier start is taken, so the new marker is never shortened. If
						// the new marker has a null start, it stays open at the start.
						if (val.StartTime != null && endTime.DateTime < val.StartTime.DateTime) val.StartTime = endTime;
					}
					// Overlap at end, adjust new marker to remove the overlap
					if (checkOverlapAtEnd)
					{ // Adjust end time of new marker.
						DateTimeZone endTime = entries[length - 1].ValueMarker.EndTime;
						// If the last overlapping marker has no end, the merged marker also
						// becomes open-ended. Otherwise only a later end is taken.
						if (endTime == null) val.EndTime = null; 
						else if (val.EndTime != null && val.EndTime.DateTime < endTime.DateTime) val.EndTime = endTime;
					}
				}
				if (entries.Length > 0) DeleteEntries(entries[0].Index, length, ref beginUpdateRaised);
				// Add the new entry to it's logical (perhaps not it's physical) position in the time history parameter 
				InsertEntry(val.StartTime, val, false, dataBreak, userObject, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			}
			finally
			{
				if (synchronized)
				{
					if (readLockHeld) // should be a write lock
					{
						readerWriterLock.DowngradeFromWriterLock(ref readerCookie);
					}
					else // write only lock
					{
						readerWriterLock.ReleaseWriterLock();
					}
				}
			}
			if (beginUpdateRaised)
			{ // Call EndChange after all operations have been completed.
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}

		/// <summary>Edit the Time History buffer starting at a specified time.</summary>
		/// <param name="startTime">The start time to modify the value of.</param>
		/// <param name="value">The value be used as the 'marker'.</param>
		public override void Edit(DateTimeZone startTime, object value)
		{
			if (startTime == null) throw new ArgumentNullException("startTime", "ParameterTimeHistoryMarker.Edit - 'start time' must not be 'null'");
			if (value == null) throw new ArgumentNullException("value", "ParameterTimeHistoryMarker.Edit - 'value' must not be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.Edit - 'value' must implement interface IParameterMarkerData, the actual argument is of type: {0}",
				value.GetType().ToString()));
			// Write synchronization
			bool readLockHeld = false;
			LockCookie readerCookie = new LockCookie();
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readLockHeld)
				{
					readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				}
				else
				{
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			}
			bool beginUpdateRaised = false;
			ITimeHistoryRecordMarker entry;
			ITimeHistoryRecord[] oldValues = null;
			try
			{
				//Do an entry find to remove the existing marker at the specified position
				entry = (ITimeHistoryRecordMarker)(object)FindEntry((DateTime)startTime);
				// Need to cache the old index.
				int index = entry.Index;
				// Need to cache the old user object
				object user = entry.UserObject;
				// Remove the entry at the index.
				oldValues = RemoveEntries(entry.Index, 1);
				// This removal event is raised while the write lock is still held. The later
				// insert events are queued through beginUpdateRaised.
				OnAfterChange(ParameterTimeHistoryChange.Delete, index, 1, oldValues);
				// Send a new value into the history.
				InsertEntry(val.StartTime, val, false, false, user, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			}
			finally
			{
				if (synchronized)
				{
					if(readLockHeld) // should be a write lock
					{
						readerWriterLock.DowngradeFromWriterLock(ref readerCookie);
					}
					else // write only lock
					{
						readerWriterLock.ReleaseWriterLock();
					}
				}
			}
			if (beginUpdateRaised)
			{ // Call EndChange after all operations have been completed.
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
		}

		/// <summary>Insert a marker into the Time History buffer in time order.</summary>
		/// <param name="time">The time to insert the value into the Time History buffer.</param>
		/// <param name="value">The value to insert into the Time History buffer.</param>
		/// <param name="dataBreak">Insert a data break into the history if <see langword="true"/>.</param>
		/// <param name="userObject">The user data object to associate with the value in the history.</param>
		public override int Insert(DateTimeZone time, object value, bool dataBreak, object userObject)
		{
			if (value == null) throw new ArgumentNullException("Value", "ParameterTimeHistoryMarker.Insert - 'value' cannot be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.Insert - 'value' must be an instance of 'IParameterMarkerData', type is '{0}'",
				value.GetType().ToString()));
			// The marker's start time replaces the time argument, so the history stays ordered by
			// marker start.
			return base.Insert(val.StartTime, value, dataBreak, userObject);
		}

		/// <summary>
		/// Find all entries BETWEEN a particular time and a marker
		/// </summary>
		/// <param name="time">The time starting point to find a marker.</param>
		/// <param name="value">The marker to find.</param>
		/// <returns>
		/// An array of the remaining (if appropriate) value plus all entries 
		/// matching the parameters
		/// </returns>
		public override ITimeHistoryRecord[] Find(DateTimeZone time, object value)
		{
			if (value == null) throw new ArgumentNullException("value", "ParameterTimeHistoryMarker.Find - 'value' must not be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.Find - 'value' must implement interface IParameterMarkerData, the actual argument is of type: {0}",
				 value.GetType().ToString()));
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				return FindEntries(val);
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>Move a value in the history from one index to another.</summary>
		/// <param name="index">The index of the value in the history array to move.</param>
		/// <param name="newTime">The new location to move the value to.</param>
		/// <returns>
		/// The actual index of the value in the history array.  This value may be different from the value 
		/// specified by the 'newTime' argument if 'newTime' would result in the history not being stored 
		/// in time order.
		/// </returns>
		public override int Move(int index, DateTimeZone newTime)
		{
			if (index < 0 || index >= numberEntries) throw new ArgumentOutOfRangeException(
				String.Format("ParameterTimeHistoryMarker.Move - index (value: {0}) is not between: 0 and {1}", index, numberEntries - 1));
			// Write synchronization
			bool readLockHeld = false;
			LockCookie readerCookie = new LockCookie();
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readLockHeld) { readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite); }
				else { readerWriterLock.AcquireWriterLock(Timeout.Infinite); }
			}
			bool beginUpdateRaised = false;
			int finalIndex = -1;
			ITimeHistoryRecord oldValue = null;
			try
			{
				// A listener that returns true from the before-change event cancels the move. The
				// method then returns -1 before BeginChange is raised or anything has changed.
				if (OnBeforeChange(ParameterTimeHistoryChange.Move,
					InternalValues(GetEntry(index)), index, 1)) return -1;
				if (!beginUpdateRaised)
				{ // Call BeginChange before any actual changes.
					OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);
					beginUpdateRaised = true;
				}
				// Move the entry to the correct place in the list
				oldValue = MoveEntry(index, newTime, out finalIndex);
				// Ensure the events raised in the Time and Value do not cause this
				// method to recurse
				ignoreEvents = true;
				// Set the internal record to the new values
				TimeHistoryRecordMarker entry = values[GetEntry(finalIndex)];
				DateTimeZone time = entry.ValueMarker.StartTime;
				DateTimeZone oldEndTime = entry.ValueMarker.EndTime;
				DateTime dateTime = newTime.DateTime;
				// The new end keeps the marker's length: it is the old end plus the shift of the
				// start. For example, a 10:00–10:30 marker moved to 11:00 gets an end of 10:30 +
				// 1:00 = 11:30. An open end (null) stays open.
				DateTime endTime = oldEndTime == null ? DateTime.MaxValue : oldEndTime.DateTime + (((DateTime)newTime) - time.DateTime);
				// This code removes the requirement 
				// for TimeHistoryRecordMarker/ParameterMarkerData to be immutable when 
				// the Time History record is inserted into the time history parameter.
				entry.ValueMarker.StartTime = null;
				entry.ValueMarker.EndTime = null;
				// The new start takes the time zone and daylight-saving setting of the old start.
				// The new end likewise keeps those of the old end.
				entry.ValueMarker.StartTime = new DateTimeZone(dateTime, time.TimeZone, time.UseDaylightSaving);
				if (oldEndTime != null) entry.ValueMarker.EndTime = new DateTimeZone(endTime, oldEndTime.TimeZone, oldEndTime.UseDaylightSaving);
			}
			finally
			{
				ignoreEvents = false;
				if (synchronized)
				{
					if (readLockHeld) { readerWriterLock.DowngradeFromWriterLock(ref readerCookie); }
					else { readerWriterLock.ReleaseWriterLock(); }
				}
			}
			// Now let any interested parties know what has happenned
			OnAfterChange(finalIndex, 1, oldValue);
			if (beginUpdateRaised)
			{ // Call EndChange after all operations have been completed.
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
			}
			return finalIndex;
		}

		#endregion

		#region Protected and Internal methods

		/// <summary>
		/// Add a new value to the time history parameter.
		/// </summary>
		/// <param name="time">The time to add the new value at.</param>
		/// <param name="value">The value to add.</param>
		/// <param name="dataBreak">Add the value as dataBreak.</param>
		/// <param name="undefined">The initial validity of the new value.</param>
		/// <param name="userObject">A user defined object.</param>
		/// <param name="addEvent">The addition event that caused the new value to be added.</param>
		/// <param name="beginUpdateRaised">
		/// A reference to a boolean value, which will be set to true 
		/// if event 'TimeHistoryBeginChange' was raised; false otherwise.  The beginUpdateRaised 
		/// argument is an <see langword="out">out</see> argument and need not be set prior to calling the method.
		/// </param>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		/// <exception cref="ArgumentNullException">Thrown if the 'time' argument is set to 'null'.</exception>
		/// <exception cref="InvalidCastException">Thrown if the 'value' argument cannot be cased to the appropriate type.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the 'value' arguments does not satisfy the parameter validation constraint - if used</exception>
		/// <exception cref="ArgumentException">Thrown if the time specified is equal to or less than the last time in the history.</exception>
		protected internal override void AddEntry(
			DateTimeZone time, object value, bool dataBreak, bool undefined, 
			object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
		{
			if (value == null) throw new ArgumentNullException("Value", "ParameterTimeHistoryMarker.AddEntry - 'value' cannot be 'null'");
			IParameterMarkerData val = value as IParameterMarkerData;
			if (val == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.AddEntry - 'value' must be an instance of 'IParameterMarkerData', type is '{0}'",
				value.GetType().ToString()));
			AddEntry(val.StartTime, val, dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
		}

		/// <summary>
		/// Add a new value to the time history parameter.
		/// </summary>
		/// <param name="time">The time to add the new value at.</param>
		/// <param name="value">The value to add.</param>
		/// <param name="dataBreak">Add the value as dataBreak.</param>
		/// <param name="undefined">The initial validity of the new value.</param>
		/// <param name="userObject">A user defined object.</param>
		/// <param name="addEvent">The addition event that caused the new value to be added.</param>
		/// <param name="beginUpdateRaised">
		/// A reference to a boolean value, which will be set to true 
		/// if an event such as 'TimeHistoryBeginChange' was raised; false otherwise.  The 
		/// beginUpdateRaised argument is an <see langword="out">out</see> argument and need not be set prior 
		/// to calling the method.
		/// </param>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		/// <exception cref="ArgumentNullException">Thrown if the 'time' argument is set to 'null'.</exception>
		/// <exception cref="InvalidCastException">Thrown if the 'value' argument cannot be cased to the appropriate type.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if the 'value' arguments does not satisfy the parameter validation constraint - if used</exception>
		/// <exception cref="ArgumentException">Thrown if the time specified is equal to or less than the last time in the history.</exception>
		protected internal void AddEntry(
			DateTimeZone time, IParameterMarkerData value, bool dataBreak, bool undefined, 
			object userObject, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised)
		{
			if (time == null) throw new ArgumentNullException("time", "ParameterTimeHistoryMarker.Add - the 'time' argument cannot be 'null'");
			if (value == null) throw new ArgumentNullException("value", "ParameterTimeHistoryMarker.Add - the 'value' argument cannot be 'null'");
			// Write synchronization
			bool readLockHeld = false;
			LockCookie readerCookie = new LockCookie();
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readLockHeld) { readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite); }
				else { readerWriterLock.AcquireWriterLock(Timeout.Infinite); }
			}
			// Initial index is set to invalid value
			int initialIndex = -1;
			ITimeHistoryRecord oldValue = null;
			try
			{
				// Only write mode parameters can be changed.
				if ((access & ParameterAccess.Write) == 0) throw new InvalidOperationException("ParameterTimeHistoryMarker.Add - parameter cannot be changed");
				// Check against validation function
				if (validating && !undefined && !Validate(value)) throw new ArgumentOutOfRangeException(
					String.Format("ParameterTimeHistoryMarker.Add - New value: {0} for parameter: {1} is not valid", value, Name));
				// Check the new time is after the last entry
				if (endTime != null && endTime.DateTime >= time.DateTime) throw new ArgumentOutOfRangeException(
					"ParameterTimeHistoryMarker.Add - Time for new value is not greater than the time for the last entry of the Time History");

				int oldNumberEntries, finalIndex;
				// AddBefore chooses the slot. When the buffer is full, it drops the oldest entry,
				// reports that through initialIndex, and returns the removed record in oldValue.
				AddBefore(value, out initialIndex, out oldNumberEntries, out finalIndex, out oldValue, addEvent, ref beginUpdateRaised);
				// Set the internal record to the new values
				ITimeHistoryRecordMarker entry = values[finalIndex];
				// Ensure the events raised in the Time and Undefined do not cause this
				// method to recurse
				ignoreEvents = true;
				// Fields are set with events off, so that each setter does not raise its own
				// change event for a half-built record.
				entry.Time = time;
				entry.Value = value;
				entry.Undefined = undefined;
				entry.DataBreak = dataBreak;
				entry.UserObject = userObject;
				// Allow events to be raised again;
				ignoreEvents = false;
				AddAfter(time, dataBreak, oldNumberEntries);
			}
			finally
			{
				// Ensure normal event raising returns.
				ignoreEvents = false;
				if (synchronized)
				{
					if(readLockHeld) { readerWriterLock.DowngradeFromWriterLock(ref readerCookie); }
					else { readerWriterLock.ReleaseWriterLock(); }
				}
			}
			// Now let any interested parties know what has happened
			if (initialIndex >= 0) OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { oldValue });
			OnAfterChange(addEvent, numberEntries - 1, 1);
			OnAfterChange(ParameterChange.Value, value);
		}
		
		/// <summary>Expands the circular buffer by the specified amount.</summary>
		/// <param name="extraSize">The amount to expand the circular buffer by (in records).</param>
		protected override void ExpandCircularBuffer(int extraSize)
		{
			// The ring is unrolled into logical order in the new array, so the oldest entry lands
			// at slot 0. For example, with capacity 4, firstIndex 2 and 4 entries, old slots
			// 2,3,0,1 become new slots 0,1,2,3.
			int newCapacity = capacity + extraSize;
			TimeHistoryRecordMarker[] newRecords = new TimeHistoryRecordMarker[newCapacity];
			// Copy existing records to the new array
			for (int i = 0; i < numberEntries; i++)
			{
				int index = GetEntry(i);
				newRecords[i] = values[index];
			}
			// Initialize all new records
			for (int i = numberEntries; i < newCapacity; i++)
			{
				// Every slot past the live entries gets a fresh record. No slot of values is ever
				// null.
				newRecords[i] = new TimeHistoryRecordMarker(this, i);
			}
			values = (TimeHistoryRecordMarker[])newRecords;
			capacity = newCapacity;
			// Now correct the indices
			firstIndex = 0;
			lastIndex = numberEntries - 1;
		}

		/// <summary>
		/// Evaluate whether the first date time is earlier than the second.
		/// </summary>
		/// <param name="value1">The first value.</param>
		/// <param name="value2">The second value.</param>
		/// <returns>
		/// TRUE if the first value is earlier than the second, otherwise FALSE.
		/// </returns>
		/// <remarks>
		/// If the first value is null then FALSE is always returned; otherwise, if the second value is 
		/// null then TRUE is returned.
		/// </remarks>
		protected internal virtual bool DateTimeZoneLessThan(DateTimeZone value1, DateTimeZone value2)
		{
			// This returns false whenever value1 is null, whatever value2 is. A null value2 with a
			// non-null value1 counts as later than any time, so a null end behaves as an open end.
			if (value1 == null) return value2 != null && false;
			if (value2 == null) return true;
			return value1.DateTime < value2.DateTime;
		}
		
		/// <summary>Find all continuous marked regions in the parameter.</summary>
		/// <param name="value">
		/// The value to find in the parameter (may be a cope if the parameter contains copes).
		/// </param>
		/// <returns>Retuns an array of records containing the marked regions in the parameter.</returns>
		protected internal virtual ITimeHistoryRecordMarker[] FindEntries(IParameterMarkerData value)
		{
			// Convert the time into a date time since that's what's 
			// stored in the history parameter
			DateTime searchStart = DateTime.MinValue, searchStop = DateTime.MaxValue;
			if (value.StartTime != null) searchStart = value.StartTime.DateTime;
			if (value.EndTime != null) searchStop = value.EndTime.DateTime;
			// Create an array of matching values
			ArrayList entries = new ArrayList();
			IParameterTimeHistoryMarker par = this;
			// Find all entries which match the criteria.
			for (int i = 0; i < numberEntries; i++)
			{
				ITimeHistoryRecordMarker val = (ITimeHistoryRecordMarker)par.Values(i);
				// Undefined entries are never returned, even if their times fall inside the range.
				if (!val.Undefined)
				{ // Ignore undefined entries
					bool match = false;
					// Get the extent of the range marked by the current value
					IParameterMarkerData valueMarker = val.ValueMarker;
					DateTimeZone markerStart = valueMarker.StartTime;
					DateTimeZone markerStop = valueMarker.EndTime;
					// Both bounds are inclusive, so a marker that only touches the search range at
					// one instant still matches. A marker with both ends null matches every
					// search.
					if (markerStart == null)
					{
						if (markerStop == null || searchStart <= markerStop.DateTime) match = true;
					}
					else if (markerStop == null)
					{
						if (markerStart.DateTime <= searchStop) match = true;
					}
					else if ((DateTime)markerStart <= searchStop && searchStart <= (DateTime)markerStop) match = true;
					if (match) entries.Add(val);
				}
			}
			// The result is in logical (time) order, because entries are read through Values(i)
			// rather than by physical slot.
			return (ITimeHistoryRecordMarker[])(entries.ToArray(typeof(ITimeHistoryRecordMarker)));
		}
		
		/// <summary>Get the specific entry in the history parameter.</summary>
		/// <param name="index">The index of the entry in the history.</param>
		/// <returns>The Time History Record at the specified index.</returns>
		protected internal override TimeHistoryRecord InternalValues(int index)
		{
			return values[index];
		}

		/// <summary>
		/// Updatge the contents of an historical record in the time history.
		/// </summary>
		/// <param name="index">The index of the entry in the time history.</param>
		/// <param name="value">The value to be set in the history.</param>
		protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
		{
			if (value == null) throw new ArgumentNullException("value", "ParameterTimeHistoryMarker.InternalValuesSet - 'value' must not be 'null'");
			TimeHistoryRecordMarker entry = value as TimeHistoryRecordMarker;
			if (entry == null) throw new ArgumentException(
				String.Format("ParameterTimeHistoryMarker.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordMarker'; type is: {0}",
				((object)value).GetType().ToString()), "value");
			values[index] = (TimeHistoryRecordMarker)entry;
		}

		/// <summary>Evaluate whether the value supplied is valid with regard to the type supported by the parameter.</summary>
		/// <param name="value">The value to evaluate.</param>
		/// <exception cref="ObjectDisposedException">Thrown if the contents of the paramter have been disposed.</exception>
		/// <returns>True if the value is valid; false otherwise.</returns>
		protected virtual bool Validate(IParameterMarkerData value)
		{
			if (disposed) ObjectDisposed("Validate");
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				if (valueDomain != null && !valueDomain.Validate(value)) return false;
				if (constraints != null && !constraints.Validate(ParameterConstraintMode.Immediate, this, value)) return false;
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
			return true;
		}
		
		/// <summary>Evaluate if two markers overlap in time.</summary>
		/// <param name="value1">The first marker to check.</param>
		/// <param name="value2">The second marker to check.</param>
		/// <returns>True if the markers overlap; false otherwise.</returns>
		protected internal virtual bool Overlaps(IParameterMarkerData value1, IParameterMarkerData value2)
		{
			DateTime value1Start = DateTime.MinValue, value1Stop = DateTime.MaxValue;
			if (value1.StartTime != null) value1Start = value1.StartTime.DateTime;
			if (value1.EndTime != null) value1Stop = value1.EndTime.DateTime;
			DateTime value2Start = DateTime.MinValue, value2Stop = DateTime.MaxValue;
			if (value2.StartTime != null) value2Start = value2.StartTime.DateTime;
			if (value2.EndTime != null) value2Stop = value2.EndTime.DateTime;
			// Overlap is inclusive at both ends. For example, 10:00–11:00 and 11:00–12:00 overlap.
			// Null ends count as unbounded, as in FindEntries.
			return value2Start <= value1Stop && value1Start <= value2Stop;
		}

		/// <summary>
		/// Remove the first entry from a 'Time History Parameter' by adjusting the index used to access 
		/// Time History Entries.
		/// </summary>
		/// <returns>The actual index that was removed.</returns>
		protected internal override int RemoveFirstEntry()
		{
			if (numberEntries == 0) throw new InvalidOperationException("ParameterTimeHistory.RemoveLastEntry - buffer is empty");
			int tempIndex = firstIndex;
			// firstIndex wraps around the ring. For example, with capacity 5, a firstIndex of 4
			// becomes 0.
			if (++firstIndex >= capacity) firstIndex = 0;
			numberEntries--;
			TimeHistoryRecord oldValue = InternalValues(tempIndex);
			ITimeHistoryRecord[] oldValues = new ITimeHistoryRecord[] { InternalValues(tempIndex).CreateDeletedRecord() };
			// Removing the last entry clears the start and end times and both counters, so the
			// next Add is not checked against a stale end time.
			if (numberEntries == 0)
			{
				// This is the last entry to be removed
				endTime = startTime = null;
				numberDataBreaks = numberNonEquidistant = 0;
			}
			else
			{
				// Now adjust any flags and start time to take account of the removed value
				TimeHistoryRecord firstValue = InternalValues(firstIndex);
				SetStartTime(firstValue.Time);
				if (oldValue.DataBreak) numberDataBreaks--;
				// The non-equidistant count drops only if the removed entry's gap to the new first
				// entry differed from the period. With a zero period, this count is not touched.
				if (period != TimeSpan.Zero && oldValue.Time.DateTime + period != firstValue.Time.DateTime) numberNonEquidistant--;
			}
			// The removed record is marked invalid after the deleted-record copy is taken, so the
			// event carries the record's old contents.
			oldValue.Valid = false;
			// Now let any interested parties know what has happenned
			OnAfterChange(ParameterTimeHistoryChange.Remove, tempIndex, 1, oldValues);
			return tempIndex;
		}

		/// <summary>Update the value of the first entry in a list of values.</summary>
		/// <param name="value">The value to set.</param>
		/// <exception cref="System.ObjectDisposedException">Thrown if the parameter has been disposed (locked or unlocked).</exception>
		/// <exception cref="InvalidCastException">Thrown if the value to be set is not of the type defined by the time history parameter.</exception>
		/// <exception cref="InvalidOperationException">Thrown if no entries exist in the Time History parameter.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if a value cannot be set to the specified value.</exception>
		/// <remarks>NOTE: The value is not changed if the list of values is a list of copes and the new value is not a cope or if the value is out of range.<p/>If the buffer is a list of copes and the value being set is not a cope then an exception will be 
		/// thrown.  Similarly if the contents of the buffer are not copes and the value being set is a cope then an exception will be thrown.</remarks>
		protected virtual void SetValue(IParameterMarkerData value)
		{
			if (disposed) ObjectDisposed("SetValue");
			// Write synchronization
			bool readLockHeld = false;
			LockCookie readerCookie = new LockCookie();
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsReaderLockHeld;
				if (readLockHeld)
				{
					readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				}
				else
				{
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
			}
			int indexOfChange = -1;
			try
			{
				// Only write mode parameters can be changed.
				if ((access & ParameterAccess.Write) == 0) throw new InvalidOperationException("ParameterTimeHistoryMarker.SetValue - property cannot be changed");
				// Check against validation function
				if (validating && !Validate(value)) throw new ArgumentOutOfRangeException(
						String.Format("New value: {0} for parameter: {1} is not valid",value, Name));
				// Get the index where the change is taking place.
				int i = LastEntry();
				if (i < 0) throw new InvalidOperationException("ParameterTimeHistoryMarker.SetValue - no entries exist in the Time History parameter - Value cannot be changed");
				ITimeHistoryRecordMarker entry = values[i];
				// Check the if the parameter is being set to the same value
				if (!alwaysUpdate && !entry.Undefined && entry.Value == value) return;
				// Record the index of the value that is to be changed.
				indexOfChange = entry.Index;
				// Listeners are asked first only when validating is on. Either before-change
				// handler can veto the set.
				if (validating)
				{
					// Let any interested parties know what is about to happen
					if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, indexOfChange, 1)) return;
					if (OnBeforeChange(ParameterChange.Value, value)) return;
				}
				// Ensure the events raised in the Time and Value do not cause this
				// method to recurse
				ignoreEvents = true;
				entry.Value = value;
				entry.Undefined = false;
				// Force the events to be raised again
				ignoreEvents = false;
				defaulted = false;
				ClearUndefined();
			}
			finally
			{
				ignoreEvents = false;
				if (synchronized)
				{
					if(readLockHeld)
					{
						readerWriterLock.DowngradeFromWriterLock(ref readerCookie);
					}
					else
					{
						readerWriterLock.ReleaseWriterLock();
					}
				}
			}
			// Now let any interested parties know what has happenned
			OnAfterChange(ParameterTimeHistoryChange.EntryValue, indexOfChange, 1);
			OnAfterChange(ParameterChange.Value, value);
		}
		
		/// <summary>Get and set the value of the parameter.</summary>
		protected virtual IParameterMarkerData ValueMarker
		{
			get
			{
				// Object must not be disposed.
				if (disposed) ObjectDisposed("ValueMarker");
				// Read synchronization
				bool readLockHeld = false;
				if (synchronized)
				{
					readLockHeld = readerWriterLock.IsWriterLockHeld;
					if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
				try
				{
					// Find the index of the last entry in the parameter
					int i = LastEntry();
					if (i < 0) throw new InvalidOperationException("ParameterTimeHistoryMarker.ValueMarker - no entries exist in the Time History parameter - Value cannot be returned");
					if (!undefined)
					{
						ITimeHistoryRecordMarker h = values[i];
						if (!h.Undefined) return h.Value;
					}
					// The null test after the is test adds nothing. An undefined value that is not
					// an IParameterMarkerData makes this throw.
					if (undefinedValue is IParameterMarkerData && undefinedValue != null) return ((IParameterMarkerData)undefinedValue);
					throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
				}
				finally
				{
					if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
				}
			}
			set
			{
				// Object must not be disposed.
				if (disposed) ObjectDisposed("ValueMarker");
				// Write synchronization
				bool readLockHeld = false;
				LockCookie readerCookie = new LockCookie();
				if (synchronized)
				{
					readLockHeld = readerWriterLock.IsReaderLockHeld;
					if (readLockHeld) { readerCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite); }
					else { readerWriterLock.AcquireWriterLock(Timeout.Infinite); }
				}
				// SetValue takes the lock again. The reader-writer lock is re-entrant for the
				// writer, so this nested acquire does not block.
				try { SetValue(value); }
				finally
				{
					if (synchronized)
					{
						if (readLockHeld) { readerWriterLock.DowngradeFromWriterLock(ref readerCookie); }
						else { readerWriterLock.ReleaseWriterLock(); }
					}
				}
			}
		}
	
		#endregion

		#region Construction, initialization, serialization, Dispose and finalizer

		// Semi-constants
		/// <summary>Version number for parameter object in the event that the representation changes.</summary>
		private const string versionTimeHistoryMarker = "1";

		// Parameters
		private TimeHistoryRecordMarker[] values;

		/// <summary>
		/// Holds the byte size of one Int16 as the marshaller sees it, which is 2.
		/// </summary>
		private static readonly int sizeValue = Marshal.SizeOf(ParameterUtil.typeInt16);

		/// <summary>Default constructor.</summary>
		public ParameterTimeHistoryMarker(): base() {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="valueDomain">A non-<see langword="null"/> value domain that is valid for the class.</param>
		/// <param name="capacity">The initial capacity of the circular buffer.</param>
		public ParameterTimeHistoryMarker(string name, IValueDomain valueDomain, int capacity) : this(name, valueDomain, capacity, (object)0) {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="valueDomain">A non-<see langword="null"/> value domain that is valid for the class.</param>
		/// <param name="capacity">The initial capacity of the circular buffer.</param>
		/// <param name="defaultValue">The default value added when ParameterTimeHistoryMarker.SetDefaulted is called.</param>
		public ParameterTimeHistoryMarker(string name, IValueDomain valueDomain, int capacity, object defaultValue): base(name, valueDomain, capacity)
		{
			// Slots are filled at construction so that later code can index any slot up to
			// capacity without a null check.
			this.DefaultValue = defaultValue;
			values = new TimeHistoryRecordMarker[this.capacity];
			for (int i = 0;i < this.capacity; i++)
			{
				values[i] = new TimeHistoryRecordMarker(this, i);
			}
		}

		/// <summary>Constructor from an existing parameter object.</summary>
		/// <param name="par">The object to copy.</param>
		public ParameterTimeHistoryMarker(ParameterTimeHistoryMarker par): base(par)
		{
			values = new TimeHistoryRecordMarker[this.capacity];
			IParameterTimeHistoryMarker th = par;
			// Entries are copied in logical order into slots starting at 0, and each index is
			// renumbered to match. The copy's ring therefore starts at slot 0.
			for (int i = 0; i < numberEntries; i++)
			{
				ITimeHistoryRecordMarker entry = th.Values(i);
				// Records are cloned rather than shared, so editing the copy does not change the
				// source.
				values[i] = (TimeHistoryRecordMarker)((ICloneable)entry).Clone();
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}
			for (int i = numberEntries; i < capacity; i++)
			{
				values[i] = new TimeHistoryRecordMarker(this, i);
			}
		}

		/// <summary>Serialization constructor.</summary>
		/// <param name="info">The serialization information structure.</param>
		/// <param name="context">The serialization context.</param>
		/// <remarks>The object will be fully constructed after this constructor has been called.</remarks>
		public ParameterTimeHistoryMarker(SerializationInfo info, StreamingContext context): base(info, context)
		{
			values = new TimeHistoryRecordMarker[this.capacity];
			// for Serializable objects, the types is known.
			defaultValue = (object)info.GetValue("DefaultValue", ParameterUtil.typeObject);
			// The keys Value0, Value1… must match those written by GetObjectData. The count comes
			// from the base deserialization.
			for (int i = 0; i < numberEntries; i++)
			{
				values[i] = (TimeHistoryRecordMarker)info.GetValue("Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordMarker);
				// A deserialized record does not hold its owning parameter, so it is reattached
				// here before use.
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}
			for (int i = numberEntries; i < capacity; i++)
			{
				values[i] = new TimeHistoryRecordMarker(this, i);
			}
		}

		/// <summary>Serialize the parameter.</summary>
		/// <param name="info">The serialization information structure.</param>
		/// <param name="context">The serialization context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				// Serialize the basic paramater
				base.GetObjectData(info, context);
				for (int i = 0; i < numberEntries; i++)
				{
					// Values(i) writes in logical order. This matches the slot-0-first layout the
					// deserializing constructor rebuilds.
					info.AddValue("Value" + i.ToString(), Values(i));
				}
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}
		
		/// <summary>XML serialization constructor.</summary>
		/// <param name="xmlReader">The serialization information structure.</param>
		/// <remarks>The object will be fully constructed after this constructor has been called.</remarks>
		public ParameterTimeHistoryMarker(BKXmlTextReader xmlReader) : base(xmlReader)
		{
			values = new TimeHistoryRecordMarker[this.capacity];
			for (int i = 0; i < numberEntries; i++)
			{
				// Elements are read in the order they were written, Value0 first, so the XML must
				// keep that order.
				values[i] = (TimeHistoryRecordMarker) BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordMarker);
				values[i].Parameter = this;
				values[i].IndexInternal = i;
			}
			for (int i = numberEntries; i < capacity; i++)
			{
				values[i] = new TimeHistoryRecordMarker(this, i);
			}
		}

		/// <summary>Serialize the parameter to XML.</summary>
		/// <param name="xmlTextWriter">The XML textWriter used to write the XML stream.</param>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				// Serialize the basic paramater
				base.BKXmlSerialize(xmlTextWriter);
				for (int i = 0; i < numberEntries; i++)
				{
					BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value" + i.ToString(), ParameterUtil.typeTimeHistoryRecordMarker, Values(i));
				}
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}

		#endregion

		#region Hash code, equals, clone

		/// <summary>Get a non unique integer which represents a hash of the value.</summary>
		/// <returns>An integer which represents the value of the object.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Determine if another ParameterTimeHistoryMarker holds the same value as this
		/// ParameterTimeHistoryMarker.
		/// </summary>
		/// <param name="obj">The object to compare to this.</param>
		/// <returns>True if the values are equal.</returns>
		public override bool Equals(object obj)
		{
			// Read synchronization
			bool readLockHeld = false;
			if (synchronized)
			{
				readLockHeld = readerWriterLock.IsWriterLockHeld;
				if (!readLockHeld) readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try
			{
				// Compare the base classes
				if (!base.Equals(obj)) return false;
				// The cast relies on base.Equals having already rejected objects of another type.
				ParameterTimeHistoryMarker val = (ParameterTimeHistoryMarker)obj;
				// Compare the UnDefinedValues
				if (!Equals(undefinedValue, val.undefinedValue)) return false;
				// Compare number of entries
				if (numberEntries != val.numberEntries) return false;
				// Compare the records
				for (int i = 0; i < numberEntries; i++)
				{
					// Records are compared in logical order, so two histories with the same
					// contents at different ring offsets compare equal.
					if (!Equals(Values(i), val.Values(i))) return false;
				}
				return true;
			}
			finally
			{
				if (synchronized && (!readLockHeld)) readerWriterLock.ReleaseReaderLock();
			}
		}

		/// <summary>Provide an explicit Clone method so that we can cast to the correct type.</summary>
		/// <remarks>The user must ensure that the clone object is disposed when no longer required.</remarks>
		/// <returns>A clone of the object.</returns>
		public override object Clone()
		{
			// The copy constructor clones each record, so the clone shares no records with this
			// object.
			return (ParameterTimeHistoryMarker)(new ParameterTimeHistoryMarker(this));
		}

		#endregion
	}
}
