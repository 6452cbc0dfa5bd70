namespace PRIROLOR.Platform.Utility
{
	using System;
	using System.Diagnostics;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;
	using System.Xml;
	using System.Threading;
	

	/// <summary>
	/// Implements time history parameter that stores time history records (triplets: value+time+invalid).
	/// The parameter has a circular buffer with capacity known at creation (Capacity + 1 slots).
	/// If more records are added after the capacity is reached the time history will reutilize the storage
	/// from buffer entries starting with the first (oldest) one. Optionally the capacity can be expressed
	/// in terms of time. In this case the parameter will be allowed to grow until the cumulative time
	/// for all records stored (i.e. the time elapsed between the first record store and the last record store)
	/// reaches the timeCapacity.
	/// A new record must have a time greater than the most recent one unless the flag AllowEqualTimes is set.
	/// </summary>
	[Serializable, Guid("12B8EFC6-3757-4142-9177-A8E38EEB65A4"), ClassInterface(ClassInterfaceType.None)]	
	abstract internal class ParameterTimeHistory : Parameter, IParameterTimeHistory
	{
		//
		// Constants
		//
		/// <summary>
		/// The default capacity of Time History circular buffer is 255 (records).
		/// The buffer will have 256 entries (one additional entry is required by implementation)
		/// </summary>
		public const int DefaultCapacity = 255;
		/// <summary>
		/// The default capacity increase when the capacity check expands buffer to honor Time Capacity
		/// (see CapacityTime)
		/// </summary>
		public const int ExpandCapacity = 10;

		/// <summary>
		/// Version Time History Parameter type.
		/// </summary>
		private const string versionTimeHistory = "1";
		private const int sizeValue  = 1;

		//
		// Instance data members
		//

		/// <summary>
		/// AllowEqualTimes specifies if the time history allows records to
		/// have equal time
		/// </summary>
		protected bool allowEqualTimes;

		/// <summary>
		/// Internal capacity of TimeHistoryParameter (Capacity + 1)
		/// The extra entry is required by underlying implementation
		/// </summary>
		protected int capacity;
		/// <summary>
		/// Capacity of time history buffer specified as time 'length' (usually the length of recording)
		/// </summary>
		protected TimeSpan capacityTime;
		/// <summary>
		/// The time of the most recent history record (if any)
		/// </summary>
		protected DateTimeZone endTime;
		/// <summary>
		/// Start time of the interval covered by time history.
		/// The actual time of the first entry (the oldest record) in time history circular buffer
		/// </summary>
		protected DateTimeZone startTime;
		/// <summary>
		/// The period (interval) of the time history - specified at creation.
		/// </summary>
		protected TimeSpan period;

		/// <summary>
		/// Location of first (oldest) entry in buffer
		/// </summary>
		protected int firstIndex;
		/// <summary>
		/// Location of last (most recent) entry in buffer
		/// </summary>
		protected int lastIndex;
		/// <summary>
		/// Number of data breaks in time history
		/// </summary>
		protected int numberDataBreaks;
		/// <summary>
		/// Number of time history records store in buffer (# used entries in circular buffer);
		/// actually used buffers are in the interval [firstIndex, lastIndex] (circular)
		/// </summary>
		protected int numberEntries;
		/// <summary>
		/// Number of non-equidistant data time steps in time history.
		/// </summary>
		protected int numberNonEquidistant;

		/// <summary>
		/// Event handling control
		/// </summary>
		protected internal bool ignoreEvents;

		//
		// Public methods
		//

		/// <summary>
		/// Creates a copy of the parameter. The copy doesn't include the Change event handlers.
		/// </summary>
		/// <returns>Returns the copy of Time History Parameter.</returns>
		public abstract override object Clone();
		/// <summary>
		/// Accesses history record. Specified index is zero-based, i.e. 0 for first (oldest) record,
		/// ..., NumberEntries - 1 for the last (most recent) entry. Returns the corresponding history record
		/// </summary>
		/// <param name="index">zero-based index of item to access on the interval [0, NuberEntries - 1].</param>
		/// <exception cref="ArgumentOutOfRangeException">If the index is outside the interval [0, NumberEntries - 1].</exception>
		public abstract ITimeHistoryRecord Values(int index);
		/// <summary>
		/// Specialized version of Values that takes 'dateTime' directly specified in UTC.
		/// This assumes that dateTime.kind is DateTimeKind.Utc
		/// </summary>
		public abstract ITimeHistoryRecord Values(DateTime utcDateTime);
		public abstract ITimeHistoryRecord Values(DateTimeZone time);
		/// <summary>
		/// Add specified value and time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public abstract void Add(DateTimeZone time, object value, bool dataBreak, object userObject);
		public abstract void Add(DateTimeZone time, bool dataBreak, object userObject);

		/// <summary>
		/// Internal version of public AddEntry not performing expand of circular buffer if there is a time capacity
		/// </summary>
		protected internal abstract void AddEntry(DateTimeZone time, object value, bool dataBreak, bool undefined, object userObject,
			ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised);
		/// <summary>
		/// Expands circular buffer (usually to honor time capacity)
		/// </summary>
		/// <param name="extraSize"></param>
		protected abstract void ExpandCircularBuffer(int extraSize);

		protected internal abstract TimeHistoryRecord InternalValues(int index);
		protected internal abstract void InternalValuesSet(int index, ITimeHistoryRecord value);

		//
		// ISerializable Members
		//

		/// <summary>
		/// Serializes ParameterTimeHistory object into a serialization info.
		/// </summary>
		/// <param name="info">SerializationInfo both to populate with data.</param>
		/// <param name="context">StreamingContext for the serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			bool readerLockHeld = false;
			// If this thread already holds the writer lock, it may not also take a reader lock, so
			// the reader lock is skipped and is not released afterwards.
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if(!readerLockHeld)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try {
				base.GetObjectData(info, context);

				info.AddValue("AllowEqualTimes", allowEqualTimes);
				info.AddValue("Capacity", capacity);
				info.AddValue("CapacityTime", capacityTime);
				info.AddValue("EndTime", endTime, ParameterUtil.typeDateTimeZone);
				info.AddValue("StartTime", startTime, ParameterUtil.typeDateTimeZone);
				info.AddValue("Period", period.Ticks);

				info.AddValue("NumberEntries", numberEntries);
				info.AddValue("NumberDataBreaks", numberDataBreaks);
				info.AddValue("NumberNonEquidistant", numberNonEquidistant);
			} finally {
				if(synchronized) {
					if(!readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		//
		// IBKXmlSerializable Members
		//

		/// <summary>
		/// Serializes ParameterTimeHistory object into an XmlTextWriter stream.
		/// </summary>
		/// <param name="xmlTextWriter">XmlTextWriter stream to serialize this object into.</param>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {
			bool readerLockHeld = false;
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if(!readerLockHeld)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try {
				base.BKXmlSerialize(xmlTextWriter);

				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "AllowEqualTimes", allowEqualTimes);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Capacity", capacity);
				BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "CapacityTime", ParameterUtil.typeTimeSpan, capacityTime);
				BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "EndTime", ParameterUtil.typeDateTimeZone, endTime);
				BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "StartTime", ParameterUtil.typeDateTimeZone, startTime);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Period", period.Ticks);

				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "NumberEntries", numberEntries);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "NumberDataBreaks", numberDataBreaks);
				BKXmlSerializationUtil.WriteElement(xmlTextWriter, "NumberNonEquidistant", numberNonEquidistant);
			} finally {
				if(synchronized) {
					if(!readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		//
		// Other overriden methods
		//

		/// <summary>
		/// Indicates whether this Time History Parameter instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">Object to check against, or null.</param>
		/// <returns>True if this instance is equal to the specified object by checking all properties, otherwise false.</returns>
		public override bool Equals(object obj) {
			bool readerLockHeld = false;
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if(!readerLockHeld)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try {
				if(!base.Equals(obj))
					return false;
				ParameterTimeHistory other = (ParameterTimeHistory)obj;

				// allowEqualTimes, capacityTime and the counters are not compared. Records are
				// compared only through base.Equals.
				if(capacity != other.capacity)
					return false;
				if(!object.Equals(endTime, other.endTime))
					return false;
				if(!object.Equals(startTime, other.startTime))
					return false;
				if(period != other.period)
					return false;

				return true;
			} finally {
				if(synchronized) {
					if(!readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Returns the hash code for the current Time History Parameter.
		/// </summary>
		/// <returns>The hash code for the current instance.</returns>
		public override int GetHashCode() {
			return base.GetHashCode();
		}

		//
		// Public properties
		//

		/// <summary>
		/// Specifies if Time History allows records to have equal times.
		/// If set to true this means that the record time can be different but also 'almost equal' to the
		/// time of another record.
		/// The default value is: false
		/// </summary>
		/// <exception cref="InvalidOperationException">If the property cannot be changed or the Time History isn't empty.</exception>
		public virtual bool AllowEqualTimes {
			get { 
				return allowEqualTimes; 
			}
			set {
				bool readerLockHeld = false;
				LockCookie writerLockCookie = new LockCookie();
				if(synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					// Holding a reader lock needs an upgrade, because taking the writer lock
					// directly would deadlock. The cookie is later used to downgrade back.
					if(readerLockHeld)
						writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
				try {
					// Changes are allowed only when access contains Write or WriteNoValue.
					// Otherwise the setter throws.
					if((access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("ParameterTimeHistory.AllowEqualTimes - property cannot be changed");
					// Changing this flag with records present could break the time ordering
					// already stored.
					if(numberEntries != 0)
						throw new InvalidOperationException("ParameterTimeHistory.AllowEqualTimes - cannot change 'AllowEqualTimes' when Time History isn't empty");

					// Raise 'BeforeChange' event
					if(validating)
						if(OnBeforeChange(ParameterTimeHistoryChange.AllowEqualTimes, value))
							return;

					allowEqualTimes = value;
				} finally {
					if(synchronized) {
						if(readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}

				// Raise 'AfterChange' event
				OnAfterChange(ParameterTimeHistoryChange.AllowEqualTimes);
			}
		}
		/// <summary>
		/// Gets buffer capacity, asserting that all entries are used (filled with data).
		/// The capacity must be at least equal to the value specified at creation, but can be greater.
		/// The Time History is a circular buffer with capacity internally set to (Capacity + 1).
		/// The internal buffer has one additional entry to guarantee that a selector obtained via
		/// FirstElements, LastElements, KeepRange can be based on a time interval that has none, some, or all items of the time history.
		/// </summary>
		public virtual int Capacity {
			get { 
				// The result is Capacity - 1 because protected member 'capacity' was specified as Capacity + 1.
				// The extra entry is required by underlying implementation.
				return capacity - 1;
			}
			set { throw new NotSupportedException("ParameterTimeHistory.Capacity - capacity cannot be changed"); }
		}
		/// <summary>
		/// Gets the total length of recording associated with Time History parameter (end time - start time).
		/// The time history parameter will be allowed to grow if current recording is less than CapacityTime.
		/// </summary>
		public virtual TimeSpan CapacityTime {
			get { return capacityTime; }
			set {
				if(value.TotalMilliseconds < 0)
					throw new ArgumentOutOfRangeException("ParameterTimeHistory.CapacityTime - the time capacity must not be negative");

				bool readerLockHeld = false;
				LockCookie writerLockCookie = new LockCookie();
				if(synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if(readerLockHeld)
						writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
				try {
					if((access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("ParameterTimeHistory.CapacityTime - property cannot be changed");

					// Raise 'BeforeChange' event
					if(validating)
						if(OnBeforeChange(ParameterTimeHistoryChange.CapacityTime, value))
							return;

					capacityTime = value;
				} finally {
					if(synchronized) {
						if(readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}

				// Raise 'AfterChange' event
				OnAfterChange(ParameterTimeHistoryChange.CapacityTime);
			}
		}
		/// <summary>
		/// Returns time of most recent history record.
		/// </summary>
		public virtual DateTimeZone EndTime {
			get { return endTime; }
		}
		
		/// <summary>
		/// Get number of data breaks in time history
		/// </summary>
		public virtual int NumberDataBreaks {
			get { return numberDataBreaks; }
		}
		/// <summary>
		/// Get number of history records in circular buffer (entries)
		/// </summary>
		public virtual int NumberEntries {
			get { return numberEntries; }
		}
		/// <summary>
		/// Gets number of non-equidistant data time steps in time history; this number is meaningful only if the
		/// 'Period' is set; if the 'Period' is zero, the return value is always negative.
		/// </summary>
		public virtual int NumberNonEquidistant {
			get { 
				// A zero period means the step count is not kept, and that is signalled by -1.
				if(period == TimeSpan.Zero)
					return -1;
				return numberNonEquidistant;
			}
		}
		/// <summary>
		/// Returns time of least recent history record.
		/// </summary>
		public virtual DateTimeZone StartTime {
			get { return startTime; }
		}
		/// <summary>
		/// Gets (or sets) the period (interval) of the time history - specified at creation. Usually the value is meaningless,
		/// but for TimeHistory with event period the value specifies the period (interval) to which the requested time is
		/// rouded up or down.
		/// </summary>
		public virtual TimeSpan Period {
			get { return period; }
			set {
				if(value.TotalMilliseconds <= 0)
					throw new ArgumentException("ParameterTimeHistory.Period - the 'Period' must be positive");

				bool readerLockHeld = false;
				LockCookie writerLockCookie = new LockCookie();
				if(synchronized) {
					readerLockHeld = readerWriterLock.IsReaderLockHeld;
					if(readerLockHeld)
						writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
					else
						readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				}
				try {
					if((access & (ParameterAccess.Write | ParameterAccess.WriteNoValue)) == 0)
						throw new InvalidOperationException("ParameterTimeHistory.Period - property cannot be changed");
					// Steps already counted against the old period would no longer match a new
					// period.
					if(numberEntries != 0)
						throw new InvalidOperationException("ParameterTimeHistory.Period - cannot change 'Period' when Time History isn't empty");

					// Raise 'BeforeChange' event
					if(validating)
						if(OnBeforeChange(ParameterTimeHistoryChange.Period, value))
							return;

					period = value;
				} finally {
					if(synchronized) {
						if(readerLockHeld)
							readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
						else
							readerWriterLock.ReleaseWriterLock();
					}
				}

				// Raise 'AfterChange' event
				OnAfterChange(ParameterTimeHistoryChange.Period);
			}
		}
		/// <summary>
		/// Gets the total time of Time History parameter (EndTime - StartTime) (00:00:00 (0) if undefined)
		/// </summary>
		public virtual TimeSpan TotalTime {
			get {
				bool readerLockHeld = false;
				if(synchronized) {
					readerLockHeld = readerWriterLock.IsWriterLockHeld;
					if(!readerLockHeld)
						readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
				try {
					return GetTotalTime();
				} finally {
					if(synchronized) {
						if(!readerLockHeld)
							readerWriterLock.ReleaseReaderLock();
					}
				}
			}
		}

		/// <summary>
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, object value, bool dataBreak) {
			Add(time, value, dataBreak, null);
		}
		/// <summary>
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, object value) {
			Add(time, value, false);
		}
		/// <summary>
		/// Add specified corresponding time to internal circular buffer as a data gap. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full. The value of parameter
		/// will be undefined.
		/// </summary>
		public virtual void Add(DateTimeZone time, bool dataBreak) {
			Add(time, dataBreak, null);
		}
		/// <summary>
		/// Add specified corresponding time to internal circular buffer as a data gap. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full. The value of parameter
		/// will be undefined.
		/// </summary>
		public virtual void Add(DateTimeZone time) {
			Add(time, false);
		}
		/// <summary>
		/// Removes all time history records from time history parameter. The value of the parameter
		/// remains unchanged.
		/// </summary>
		public virtual void Clear() {
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			try {
				// Passing capacity as the count is trimmed to numberEntries inside Remove, which
				// removes everything. An empty history is skipped because Remove throws on index
				// 0.
				if(numberEntries > 0)
					Remove(0, capacity);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}
		}
		/// <summary>
		/// Inserts a history record at specified time; no other entries are removed or added. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// If the time precisely matches the time of an existing entry, the position of the new record will
		/// be before the entry that has the time.
		/// Example:
		/// Time History record times:    #0, #1, #2, #3
		/// New record time:                    #2.5
		/// Position of new record in array:   #2
		/// </summary>
		/// <param name="time">DateTimeZone object specifying time.</param>
		/// <param name="value">Value to be stored (value to be enclosed in a HistoryRecord).</param>
		/// <param name="dataBreak">Flag that specifies if this record marks a data recording discontinuity.</param>
		/// <param name="userObject">Optional object instance defined by user.</param>
		/// <returns>Position of created record.</returns>
		public virtual int Create(DateTimeZone time, object value, bool dataBreak, object userObject) {
			if(value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistory.Create - 'value' cannot be 'null'");

			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			int addedIndex = -1;
			try {
				addedIndex = InsertEntry(time, value, false, dataBreak, userObject, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);

			return addedIndex;
		}
		/// <summary>
		/// Inserts a history record at specified time, returning the index to the added record; no other entries are removed or added.
		/// The value of the record is undefined.
		/// This operation changes the content of Time History,
		/// i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual int Create(DateTimeZone time, bool dataBreak, object userObject) {
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			int addedIndex = -1;
			try {
				addedIndex = InsertEntry(time, null, true, dataBreak, userObject, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);

			return addedIndex;
		}
		/// <summary>
		/// Deletes the specified entries from the history; the index and count can be outside the valid ranges.
		/// This function removes the entries in the range [index, index + count). If the range specified
		/// has some entries outside the valid range they are ignored (not deleted). This operation changes 
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="index">First entry to remove (zero based).</param>
		/// <param name="count">Number of entries to remove.</param>
		public virtual void Delete(int index, int count) {
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			try {
				DeleteEntries(index, count, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
		}
		/// <summary>
		/// Deletes the specified time range from the history; the start and end times can be outside the existing time range
		/// (same as Remove).
		/// This operation changes the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="startTime">Start time for remove operation.</param>
		/// <param name="endTime">End time for remove operation.</param>
		public virtual void Delete(DateTime startTime, DateTime endTime) {
			// This function removes the entries in the range [startTime, endTime).
			// The startTime is inclusive but endTime isn't.
			DateTime auxiliary;
			// Reversed bounds are swapped, so the order of the arguments does not matter.
			if(startTime > endTime) {
				auxiliary = endTime;
				endTime = startTime;
				startTime = auxiliary;
			}
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			try {
				// Values(time) is expected to return the first record at or after the time. The
				// end record is therefore always kept, so the range is [start,
				// end).
				ITimeHistoryRecord startRecord = Values(startTime);
				ITimeHistoryRecord endRecord = Values(endTime);

				if(startRecord == null)
					return;
				int index = startRecord.Index;
				int count;
				if(endRecord != null) {
					// Example: start resolves to 2 and end resolves to 5 with a later time, so the
					// range is 5 - 2 + 1 - 1 = 3 records (2, 3, 4).
					count = endRecord.Index - index + 1;
					if(endRecord.Time.DateTime >= endTime)
						count--;
				} else
					count = numberEntries - index;
				if(count <= 0)
					return;

				DeleteEntries(index, count, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
		}
		/// <summary>
		/// Deletes the specified time range from the history; the start and end times can be outside the existing time range
		/// (same as Remove).
		/// This operation changes the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="startTime">Start time for remove operation.</param>
		/// <param name="endTime">End time for remove operation.</param>
		public virtual void Delete(DateTimeZone startTime, DateTimeZone endTime) {
			if(startTime == null)
				throw new ArgumentNullException("startTime", "ParameterTimeHistory.Delete - 'startTime' must not be 'null'");
			if(endTime == null)
				throw new ArgumentNullException("endTime", "ParameterTimeHistory.Delete - 'endTime' must not be 'null'");

			Delete(startTime.DateTime, endTime.DateTime);
		}
		/// <summary>
		/// The method is not supported.
		/// </summary>
		public virtual void EditCreate(DateTimeZone time, object value, bool dataBreak, object userObject) {
			throw new NotSupportedException(string.Format(
				"ParameterTimeHistory.EditCreate is not supported by Time History Parameter: {0}", 
				this.GetType()));
		}
		/// <summary>
		/// The method is not supported.
		/// </summary>
		public virtual void EditDelete(DateTimeZone time, object value) {
			throw new NotSupportedException(string.Format(
				"ParameterTimeHistory.EditDelete is not supported by Time History Parameter: {0}",
				this.GetType()));
		}
		/// <summary>
		/// The method is not supported.
		/// </summary>
		public virtual void Edit(DateTimeZone startTime, object value) {
			throw new NotSupportedException(string.Format(
				"ParameterTimeHistory.Edit is not supported by Time History Parameter: {0}",
				this.GetType()));
		}
		/// <summary>
		/// The method is not supported.
		/// </summary>
		public virtual ITimeHistoryRecord[] Find(DateTimeZone time, object value) {
			throw new NotSupportedException(string.Format(
				"ParameterTimeHistory.Find is not supported by Time History Parameter: {0}",
				this.GetType()));
		}
		/// <summary>
		/// Inserts an entry into time history at specified time. If the specified time is beyond
		/// the existing circular buffer, the buffer content will be removed (overwritten) by
		/// the next entry. No other entries are removed or added. If the Time History parameter
		/// has flag AllowEqualTimes set, the time of inserted entry doesn't need to be different than
		/// the times of other entries.
		/// This operation changes the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="time">DateTimeZone object specifying the time for the new entry.</param>
		/// <param name="value">Value to be stored in this new entry.</param>
		/// <param name="dataBreak">Specifies if this entry marks a data#recording break.</param>
		/// <param name="userObject">Optional object instance defined by user.</param>
		public virtual int Insert(DateTimeZone time, object value, bool dataBreak, object userObject) {
			if(value == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistory.Insert - 'value' cannot be 'null'");

			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			int addedIndex = -1;
			try {
				addedIndex = InsertEntry(time, value, false, dataBreak, userObject, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);

			return addedIndex;
		}
		/// <summary>
		/// Inserts a history record marked as value gap at specified time; no other entries are removed or added. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual int Insert(DateTimeZone time, bool dataBreak, object userObject) {
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			int addedIndex = -1;
			try {
				addedIndex = InsertEntry(time, null, true, dataBreak, userObject, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);

			return addedIndex;
		}
		/// <summary>
		/// Inserts specified records into time history at specified times. If the specified time is beyond
		/// the existing circular buffer, the buffer content will be removed (overwritten) by
		/// the next entry. If the time precisely equals the time of an existing entry on time history,
		/// the new entries preceede the ones at the time. If the Time History parameter
		/// has flag AllowEqualTimes set, the time of inserted entries doesn't need to be different than
		/// the times of other entries.
		/// No other entries similar to the ones inserted, are removed or added.
		/// This operation changes the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual int Insert(ITimeHistoryRecord[] records, int numberRecords) {
			if(records == null)
				throw new ArgumentNullException("Value", "ParameterTimeHistory.Insert - 'records' cannot be 'null'");

			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			int addedIndex = -1;
			try {
				addedIndex = InsertEntries(records, numberRecords, ParameterTimeHistoryChange.Create, ref beginUpdateRaised);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);

			return addedIndex;
		}
		/// <summary>
		/// Moves a time history record from specified index to a new time. If the new time is before the time
		/// of entries that precede the index, more than one segment of entries will be moved toward the end of
		/// buffer to make space for the record with new time. The same thing will happen if the new time is after
		/// the time of entries that follow the index.
		/// This operation changes 
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual int Move(int index, DateTimeZone newTime) {
			if(index < 0 || index >= numberEntries)
				throw new ArgumentOutOfRangeException(string.Format(
					"ParameterTimeHistory.Move - index (value: {0}) is not between: 0 and {1}", index, numberEntries - 1));

			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			bool beginUpdateRaised = false;
			int movedIndex = -1;
			ITimeHistoryRecord movedRecord = null;
			try {
				// BeforeChange may cancel the move, in which case the method returns -1 without
				// raising BeginUpdate.
				if(OnBeforeChange(ParameterTimeHistoryChange.Move, InternalValues(GetEntry(index)), index, 1))
					return -1;
				if(!beginUpdateRaised) {
					OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);
					beginUpdateRaised = true;
				}

				movedRecord = MoveEntry(index, newTime, out movedIndex);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			this.OnAfterChange(movedIndex, 1, movedRecord);
			if(beginUpdateRaised)
				OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);

			return movedIndex;
		}
		/// <summary>
		/// Removes the specified entries from the history; the index and count can be outside the valid ranges.
		/// This function removes the entries in the range [index, index + count). If the range specified
		/// has some entries outside the valid range they are ignored (not removed). This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="index">First entry to remove (zero based).</param>
		/// <param name="count">Number of entries to remove.</param>
		public virtual void Remove(int index, int count) {
			ITimeHistoryRecord[] removedRecords = null;
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			try {
				// Trivial cases - parameter empty/index is invalid
				if(index < 0 || index >= numberEntries)
					throw new ArgumentOutOfRangeException(string.Format(
						"ParameterTimeHistory.Remove - index: {0} is invalid; must be between: 0 and {1}", index, numberEntries - 1));
				// If index is valid count will be adjusted
				if(count > numberEntries - index)
					count = numberEntries - index;
				if(count == 0)
					return;

				// Raise 'BeforeChange' event
				if(OnBeforeChange(ParameterTimeHistoryChange.Remove, InternalValues(GetEntry(index)), index, count))
					return;
				// Raise 'BeginUpdate' event
				OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);

				// Actual remove
				removedRecords = RemoveEntries(index, count);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			OnAfterChange(ParameterTimeHistoryChange.Remove, index, count, removedRecords);
			// Raise 'EndUpdate' event
			OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
		}
		/// <summary>
		/// Removes the specified time range from the history; the start and end times can be outside the existing time range.
		/// This operation changes the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="startTime">Start time for remove operation.</param>
		/// <param name="endTime">End time for remove operation.</param>
		public virtual void Remove(DateTime startTime, DateTime endTime) {
			// This function removes the entries in the range [startTime, endTime).
			// The startTime is inclusive but endTime isn't.
			DateTime auxiliary;
			if(startTime > endTime) {
				auxiliary = endTime;
				endTime = startTime;
				startTime = auxiliary;
			}
			ITimeHistoryRecord[] removedRecords = null;
			int removedIndex = -1;
			int removedCount = 0;
			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			try {
				ITimeHistoryRecord startRecord = Values(startTime);
				ITimeHistoryRecord endRecord = Values(endTime);

				if(startRecord == null)
					return;
				removedIndex = startRecord.Index;
				if(endRecord != null) {
					removedCount = endRecord.Index - removedIndex + 1;
					if(endRecord.Time.DateTime >= endTime)
						removedCount--;
				} else
					removedCount = numberEntries - removedIndex;
				if(removedCount <= 0)
					return;

				// Raise 'BeforeChange' event
				if(OnBeforeChange(ParameterTimeHistoryChange.Remove, InternalValues(GetEntry(removedIndex)), removedIndex, removedCount))
					return;
				// Raise 'BeginUpdate' event
				OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);

				// Actual remove
				removedRecords = RemoveEntries(removedIndex, removedCount);
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}

			// Raise 'AfterChange' event
			OnAfterChange(ParameterTimeHistoryChange.Remove, removedIndex, removedCount, removedRecords);
			// Raise 'EndUpdate' event
			OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0);
		}
		/// <summary>
		/// Removes the specified time range from the history; the start and end times can be outside the existing time range.
		/// This operation changes the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		/// <param name="startTime">Start time for remove operation.</param>
		/// <param name="endTime">End time for remove operation.</param>
		public virtual void Remove(DateTimeZone startTime, DateTimeZone endTime) {
			if(startTime == null)
				throw new ArgumentNullException("startTime", "ParameterTimeHistory.Remove - 'startTime' must not be 'null'");
			if(endTime == null)
				throw new ArgumentNullException("endTime", "ParameterTimeHistory.Remove - 'endTime' must not be 'null'");

			Remove(startTime.DateTime, endTime.DateTime);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, bool value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, short value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, int value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, DateTime value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, float value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, double value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, TimeSpan value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, short[] value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}
		/// <summary>
		/// Implementation of IParameterTimeHistory
		/// Add specified value and its corresponding time to internal circular buffer. This operation changes
		/// the content of Time History, i.e. replaces existing items in buffer if full.
		/// </summary>
		public virtual void Add(DateTimeZone time, int[] value, bool dataBreak, object userObject) {
			Add(time, (object)value, dataBreak, userObject);
		}

		/// <summary>
		/// Initializes the parameter from a binary buffer.
		/// </summary>
		/// <param name="array">Buffer from which to read the serialized parameter.</param>
		/// <param name="offset">Zero-based, on entry, index location of where the parameter is stored within the input buffer, 
		/// on return, the first available byte after parameter storage, if any, or the length of the buffer.</param>
		/// <exception cref="ObjectDisposedException">
		/// The access to Time History parameter is performed after calling Dispose or Close.</exception>
		/// <exception cref="NotSupportedException">
		/// This function is not suported by parameter.</exception>
		public override void FromBinary(byte[] array, ref int offset) {
			if(disposed)
				ObjectDisposed("ToBinary");

			bool readerLockHeld = false;
			LockCookie writerLockCookie = new LockCookie();
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsReaderLockHeld;
				if(readerLockHeld)
					writerLockCookie = readerWriterLock.UpgradeToWriterLock(Timeout.Infinite);
				else
					readerWriterLock.AcquireWriterLock(Timeout.Infinite);
			}
			try {
				throw new NotSupportedException("ParameterTimeHistory.FromBinary - not yet supported");
			} finally {
				if(synchronized) {
					if(readerLockHeld)
						readerWriterLock.DowngradeFromWriterLock(ref writerLockCookie);
					else
						readerWriterLock.ReleaseWriterLock();
				}
			}
		}
		/// <summary>
		/// Serializes the parameter in a binary buffer.
		/// </summary>
		/// <returns>Returns a byte array that contains the serialized current Parameter object.</returns>
		/// <exception cref="ObjectDisposedException">
		/// The access to Time History parameter is performed after calling Dispose or Close.</exception>
		/// <exception cref="NotSupportedException">
		/// This function is not suported by parameter.</exception>
		public override byte[] ToBinary() {
			if(disposed)
				ObjectDisposed("ToBinary");

			bool readerLockHeld = false;
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if(!readerLockHeld)
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			}
			try {
				throw new NotSupportedException("ParameterTimeHistory.ToBinary - not yet supported");
			} finally {
				if(synchronized) {
					if(!readerLockHeld)
						readerWriterLock.ReleaseReaderLock();
				}
			}
		}

		//
		// Methods that override Value property
		//

		/// <summary>
		/// Implementation of the Internal set Value method; the value is only set if there are elements.
		/// </summary>
		protected override void InternalSetValue(object value) {
			// An empty history has no record to hold a value, so a set is ignored.
			if(numberEntries == 0)
				return;
			base.InternalSetValue(value);
		}

		//
		// Protected internal methods
		//

		protected internal void AddBefore(object value,
			out int removedIndex, out int previousLastIndex, out int addedIndex,
			out ITimeHistoryRecord deletedRecord, // Additional output argument
			ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised) {
			removedIndex = -1;
			previousLastIndex = -1;
			addedIndex = -1;
			deletedRecord = null;
			// Adding not at end and considering the time capacity;
			if(numberEntries == capacity - 1)
				if(!CheckCapacityExpand())
					// This will DELETE the oldest entry
					removedIndex = FirstEntry();

			if(validating)
				if(removedIndex >= 0)
					if(OnBeforeChange(ParameterTimeHistoryChange.Remove, InternalValues(removedIndex), 0, 1))
						return;
			// Raise 'BeginUpdate' event if not yet raised
			if(!beginUpdateRaised) {
				OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);
				beginUpdateRaised = true;
			}

			// If there is a an entry remove the oldest entry
			if(removedIndex >= 0) {
				// Create the deleted record to use as output argument
				deletedRecord = InternalValues(removedIndex).CreateDeletedRecord();
				// Remove entry
				removedIndex = RemoveFirstEntry();
			}
			// Raise 'BeforeChange' event
			if(validating)
				if(OnBeforeChange(addEvent, numberEntries, numberEntries, 1))
					return;
			// Control change to value
			if(validating)
				if(OnBeforeChange(ParameterChange.Value, value))
					return;
			// If there is more than one entry there is a previous entry
			previousLastIndex = (numberEntries > 0 ? lastIndex : -1);
			// Increment entries and assign time to inserted entry
			addedIndex = AddEntryAtEnd();
		}
		protected internal void AddAfter(DateTimeZone time, bool dataBreak, int previousLastIndex) {
			// Update end time
			SetEndTime(time);
			if(startTime == null)
				SetStartTime(time);
			// Update number of data breaks
			if(dataBreak)
				numberDataBreaks++;
			// Update non-equidistant steps history, if change period "is on"
			if(previousLastIndex >= 0 && period != TimeSpan.Zero) {
				TimeHistoryRecord lastEntry = InternalValues(previousLastIndex);
				if(lastEntry.Time.DateTime + period != time.DateTime)
					numberNonEquidistant++;
			}
			// Reset the defaulted flag because the history now has one entry; 
			// this makes the Value calculate.
			defaulted = false;
			// Clear, i.e. mark as defined, value and time in added TimeHistoryRecord
			ClearUndefined();
		}
		protected internal int AddEntriesAtEnd(int numberAdd) {

			// Trivial case
			if(numberAdd <= 0)
				return -1;
			// Buffer cannot accomodate (circular buffer has capacity + 1 entries available)
			if(numberEntries + numberAdd >= capacity)
				throw new InvalidOperationException(string.Format("ParameterTimeHistory.AddEntriesAtEnd - buffer cannot accomodate {0} more entries", numberAdd));

			// Advance the entry at end 'lastIndex'
			for(int index = 0; index < numberAdd; index++) {
				// Move to next entry to the end, adjust if needed
				if(++lastIndex >= capacity)
					lastIndex = 0;
				// Grow size of history
				numberEntries++;
				// Mark entry as valid
				TimeHistoryRecord record = InternalValues(lastIndex);
				record.Valid = true;
			}
			
			// Compute the location of first added entry
			int addedIndex = lastIndex - numberAdd;
			if(addedIndex < 0)
				addedIndex += capacity;
			return addedIndex;
		}
		protected internal int AddEntryAtEnd() {
			// Buffer full - shouldn't happen, because caller makes sure there is space
			if(numberEntries == capacity - 1)
				throw new InvalidOperationException("ParameterTimeHistory.AddEntryAtEnd - buffer is full");
			// Move to next entry to the end, adjust if needed
			if(++lastIndex >= capacity)
				lastIndex = 0;
			// Grow size of history
			numberEntries++;
			// Mark entry as valid
			TimeHistoryRecord entry = InternalValues(lastIndex);
			entry.Valid = true;
			return lastIndex;
		}
		/// <summary>
		/// The buffer grows by ExpandCapacity slots only when it is full, a time capacity is set,
		/// and the recorded span is still shorter than that time capacity. A zero CapacityTime
		/// therefore never grows the buffer.
		/// </summary>
		protected internal bool CheckCapacityExpand() {
			bool expanded = false;
			// See if there is available space in the buffer or time capacity is zero
			if(numberEntries >= capacity - 1 && capacityTime != TimeSpan.Zero) {
				// Get total time represented by entries in buffer; 
				// if it is less than time capacity expand the buffer
				TimeSpan totalTime = GetTotalTime();
				if(totalTime < capacityTime) {
					ExpandCircularBuffer(ExpandCapacity);
					// Update buffer indexes after the expand
					for(int index = 0; index < capacity; index++)
						InternalValues(index).IndexInternal = index;
					expanded = true;
				}
			}
			return expanded;
		}
		/// <summary>
		/// Base implementation for DeleteEntries, overridden by other specialized classes
		/// </summary>
		protected internal virtual void DeleteEntries(int index, int count, ref bool beginUpdateRaised) {
			ITimeHistoryRecord[] deletedRecords = null;

			// Trivial cases - parameter empty/index is invalid
			if(index < 0 || index >= numberEntries)
				throw new ArgumentOutOfRangeException(string.Format(
					"ParameterTimeHistory.DeleteEntries - index: {0} is invalid; must be between: 0 and {1}", index, numberEntries - 1));
			// If index is valid count will be adjusted
			if(count > numberEntries - index)
				count = numberEntries - index;
			if(count == 0)
				return;

			// Raise 'BeforeChange' event
			if(OnBeforeChange(ParameterTimeHistoryChange.Delete, InternalValues(GetEntry(index)), index, count))
				return;
			// Raise 'BeginUpdate' event if not yet raised
			if(!beginUpdateRaised) {
				beginUpdateRaised = true;
				OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);
			}

			// Actual remove
			deletedRecords = RemoveEntries(index, count);

			// Raise 'AfterChange' event
			OnAfterChange(ParameterTimeHistoryChange.Delete, index, count, deletedRecords);
		}
		/// <summary>
		/// Binary search over logical indexes. It returns the first record whose time is at or
		/// after the given time, or null when every record is earlier. An exact match with equal
		/// times may return any of the equal records.
		/// </summary>
		protected internal virtual TimeHistoryRecord FindEntry(DateTime utcDateTime) {
			bool readerLockHeld = false;
			if(synchronized) {
				readerLockHeld = readerWriterLock.IsWriterLockHeld;
				if(!readerLockHeld) {
					readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				}
			}
			try {
				// Assert there is work to do
				if(numberEntries == 0) {
					return null;
				}

				// Declare local variables to avoid some property calls
				TimeHistoryRecord entry;
				DateTime entryTime;

				// Adjust for an array of 1 element
				int left = 0;
				int right = numberEntries - 1;

				// Identify entries that bound index and indicate not found if not withing range
				entry = InternalValues(GetEntry(left));
				entryTime = entry.Time.DateTime;
				// Any time at or before the oldest record maps to the oldest record. This is how
				// inserts before the start end up at index 0.
				if(utcDateTime <= entryTime)
					return entry;

				entry = InternalValues(GetEntry(right));
				entryTime = entry.Time.DateTime;
				if(utcDateTime > entryTime)
					return null;
			
				// Search until the half-way trial is the needed index
				while(left <= right) {
					int middle = (left + right) / 2;
					entry = InternalValues(GetEntry(middle));
					entryTime = entry.Time.DateTime;
					if(utcDateTime < entryTime)
						right = middle - 1;
					else
						if(utcDateTime > entryTime)
							left = middle + 1;
						else
							return entry;
				}
			
				// Did not find the needed key, return the lower bound of the array
				return InternalValues(GetEntry(left));
			} finally {
				if(synchronized) {
					if(!readerLockHeld)
					readerWriterLock.ReleaseReaderLock();
				}
			}
		}
		protected internal int FirstEntry() {
			if(numberEntries == 0)
				return -1;
			return firstIndex;
		}
		/// <summary>
		/// Maps a logical index (0 is the oldest) to a buffer slot. Example: capacity 11,
		/// firstIndex 8 and index 4 give 12 - 11 = 3.
		/// </summary>
		protected internal int GetEntry(int index) {
			// Process trivial cases
			if(index < 0 || index >= numberEntries)
				throw new ArgumentOutOfRangeException(string.Format(
					"ParameterTimeHistory.GetEntry - the specified index must be between 0 and {0}, the value is: {1}", numberEntries, index));
			if(numberEntries == 0)
				return -1;

			// The portion of entries available in the lower part of array
			if(firstIndex <= lastIndex)
				return firstIndex + index;

			// Compute index for entry that is outside low part
			int bufferIndex = firstIndex + index;
			if(bufferIndex >= capacity)
				bufferIndex -= capacity;
			return bufferIndex;
		}
		protected internal TimeSpan GetTotalTime() {
			if(endTime != null && startTime != null)
				return endTime.DateTime - startTime.DateTime;
			return TimeSpan.Zero;
		}
		/// <summary>
		/// This is the inverse of GetEntry, mapping a buffer slot to its logical index. When the
		/// buffer has wrapped, slots below firstIndex lie after the end of the array. Example:
		/// capacity 11, firstIndex 8 and slot 2 give 11 - 8 + 2 = 5.
		/// </summary>
		protected internal int GetUserIndex(int index) {
			// Process trivial cases
			if(index < 0 || index >= capacity)
				throw new ArgumentOutOfRangeException(string.Format(
					"ParameterTimeHistory.GetUserIndex - the specified index must be between 0 and {0}, the value is: {1}", capacity, index));
			if(numberEntries == 0)
				return -1;

			// The portion of entries starting with the least recent one, i.e. code is 'firstIndex'
			if(firstIndex <= lastIndex)
				return index - firstIndex;

			// Compute index for entry that is outside low part
			if(index >= firstIndex)
				return index - firstIndex;
			return capacity - firstIndex + index;
		}

		/// <summary>
		/// Base implementation for InsertEntries, overridden by other specialized classes
		/// </summary>
		protected internal virtual int InsertEntries(ITimeHistoryRecord[] records, int numberRecords, ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised) {
			if(records == null)
				throw new ArgumentNullException("records", "ParameterTimeHistory.InsertEntries - the 'records' argument must not be 'null'");
			// The count may equal capacity, but any count that exceeds the space left is trimmed
			// by the removals below. The whole batch must still fit inside capacity - 1 usable
			// slots.
			if(numberRecords < 0 || numberRecords > capacity || numberRecords > records.Length)
				throw new ArgumentOutOfRangeException(string.Format(
					"ParameterTimeHistory.InsertEntries - the 'numberRecords' argument (value: {0}) must be " +
					"positive, at most equal to the capacity ({1}) of the time history parameter, and at most equal to the length ({2}) " +
					"of the 'records' array", numberRecords, capacity, records.Length));

			// Reading records[0] before the count checks means an empty array throws here even
			// when numberRecords is 0.
			ITimeHistoryRecord firstRecord = records[0];
			if(numberRecords == 1)
				return InsertEntry(firstRecord.Time, firstRecord.Value, firstRecord.Undefined, firstRecord.DataBreak, firstRecord.UserObject, addEvent, ref beginUpdateRaised);

			ITimeHistoryRecord lastRecord = records[numberRecords - 1];
			for(int index = 0; index < numberRecords; index++)
				if(records[index].Time == null)
					throw new ArgumentException(string.Format(
					"ParameterTimeHistory.InsertEntries - record # {0} has 'null' Time; must be different from 'null'", index));
			// If the caller wants an insert function combined with remove, i.e. 'as if' the time history would have unlimited capacity,
			// the caller can first call CheckCapacityExpand
			
			// Check internal consistency of arguments
			for(int checkIndex = 1; checkIndex < numberRecords; checkIndex++) {
				if(allowEqualTimes) {
					if(records[checkIndex - 1].Time.DateTime > records[checkIndex].Time.DateTime)
						throw new ArgumentException(string.Format(
							"ParameterTimeHistory.InsertEntries - record # {0} (date time: {1}) has time greater than time from record # {2} (date time: {3})",
							checkIndex - 1, records[checkIndex - 1].Time.DateTime.ToString("G"), checkIndex, records[checkIndex].Time.DateTime.ToString("G")));
				} else {
					if(records[checkIndex - 1].Time.DateTime >= records[checkIndex].Time.DateTime)
						throw new ArgumentException(string.Format(
							"ParameterTimeHistory.InsertEntries - record # {0} (date time: {1}) has time greater than or equal to time from record # {2} (date time: {3})",
							checkIndex - 1, records[checkIndex - 1].Time.DateTime.ToString("G"), checkIndex, records[checkIndex].Time.DateTime.ToString("G")));
				}
			}
			// Check that there is enough space in buffer, and inserting in that space doesn't overlap existing records
			TimeHistoryRecord fittingIndexEntry = FindEntry(firstRecord.Time.DateTime);
			// The whole batch must fit strictly between two existing records. If the first
			// existing record at or after the batch start is not later than the batch end, the
			// ranges overlap.
			if(fittingIndexEntry != null)
				if(fittingIndexEntry.Time.DateTime <= lastRecord.Time.DateTime)
					throw new ArgumentException(string.Format(
						"ParameterTimeHistory.InsertEntries - the time range of inserted records (from: {0} to {1}) overlaps with at least one record of current content of Time History parameter",
						firstRecord.Time.DateTime.ToString("G"), lastRecord.Time.DateTime.ToString("G")));

			// If there isn't space in buffer, remove entries at the end or beginning (whatever is bigger obstruction) so there is enough space
			int aheadCount = (numberEntries + numberRecords) - (capacity - 1);
			if(aheadCount > 0) {
				// Remove entries after the fitting index
				int removeAfterFitting = 0;
				// Newer records from the insert point onward are dropped first. Only the remainder
				// is taken from the oldest end.
				if(fittingIndexEntry != null) {
					removeAfterFitting = numberEntries - fittingIndexEntry.Index;
					if(removeAfterFitting > aheadCount)
						removeAfterFitting = aheadCount;
				}
				// Remove entries from the beginning of history, i.e. the older entries
				int removeFromBegin = 0;
				if(removeAfterFitting < aheadCount)
					removeFromBegin = aheadCount - removeAfterFitting;

				// Remove at the fitting index, then at the beginning
				if(removeAfterFitting > 0)
					Remove(fittingIndexEntry.Index, removeAfterFitting);
				if(removeFromBegin > 0)
					Remove(0, removeFromBegin);
			}
			// Get the (fitting) index where to insert
			TimeHistoryRecord inserted = FindEntry(firstRecord.Time.DateTime);
			int fittingIndex = inserted != null ? inserted.Index : numberEntries;

			// Raise BeforeChange
			if(validating)
				if(OnBeforeChange(addEvent, fittingIndex, fittingIndex, numberRecords))
					return -1;
			// Raise 'BeginUpdate' event if not yet raised
			if(!beginUpdateRaised) {
				OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);
				beginUpdateRaised = true;
			}

			// Precompute values after one or more inserts
			DateTimeZone newStartTime = null;
			if(fittingIndex == 0 )
				newStartTime = firstRecord.Time; // New first entry record
			DateTimeZone newEndTime = null;
			if(inserted == null)
				newEndTime = lastRecord.Time;// New last entry record

			int recordIndex;
			// Update 'numberDataBreaks'
			for(recordIndex = 0; recordIndex < numberRecords; recordIndex++)
				if(records[recordIndex].DataBreak)
					numberDataBreaks++;

			// Update 'numberNonEquidistant' by removing from computations the entries just prior and right after the fitting index
			if(period != TimeSpan.Zero) {
				// The step prev→old-next stops counting; prev→first-inserted is counted instead.
				// The closing step last-inserted→old-next is added below.
				if(fittingIndex > 0 && fittingIndex != numberEntries) {
					TimeHistoryRecord leftRecord = InternalValues(GetEntry(fittingIndex - 1));
					if(leftRecord.Time.DateTime + period != inserted.Time.DateTime)
						numberNonEquidistant--;
					if(leftRecord.Time.DateTime + period != firstRecord.Time.DateTime)
						numberNonEquidistant++;
				} else if(fittingIndex > 0) {
					TimeHistoryRecord leftRecord = InternalValues(GetEntry(fittingIndex - 1));
					if(leftRecord.Time.DateTime + period != firstRecord.Time.DateTime)
						numberNonEquidistant++;
				}
				if(inserted != null)
					if((lastRecord.Time.DateTime + period) != inserted.Time.DateTime)
						numberNonEquidistant++;
				for(recordIndex = 1; recordIndex < numberRecords; recordIndex++)
					if(records[recordIndex - 1].Time.DateTime + period != records[recordIndex].Time.DateTime)
						numberNonEquidistant++;
			}

			// Add space at end for 'numberRecords'
			AddEntriesAtEnd(numberRecords);

			// Move those records that are 'ahead' in time into their place after insert
			if(inserted != null) {
				// Swap each record after the insert point numberRecords positions higher, newest
				// first. The freshly opened end slots then come down to the insert position.
				for(int recordIndex1 = numberEntries - numberRecords - 1; recordIndex1 >= fittingIndex; recordIndex1--) {
					int bufferIndex1 = GetEntry(recordIndex1 + numberRecords);
					int bufferIndex2 = GetEntry(recordIndex1);

					// Swap the entries
					TimeHistoryRecord swapRecord = InternalValues(bufferIndex1);
					InternalValuesSet(bufferIndex1, InternalValues(bufferIndex2));
					InternalValuesSet(bufferIndex2, swapRecord);
				}

				// Update 'IndexInternal' values
				for(int recordIndex9 = 0; recordIndex9 < capacity; recordIndex9++)
					InternalValues(recordIndex9).IndexInternal = recordIndex9;
			}

			// Make the actual changes
			ignoreEvents = true;
			// The slots now at fittingIndex hold the recycled record objects. Their fields are
			// overwritten from the input records, so the caller's record objects are not stored.
			for(int recordIndex4 = 0; recordIndex4 < numberRecords; recordIndex4++) {
				// Fill in inserted entry
				TimeHistoryRecord placeRecord = InternalValues(GetEntry(fittingIndex + recordIndex4));
				ITimeHistoryRecord insertRecord = records[recordIndex4];
				
				placeRecord.SetTime(insertRecord.Time, false);
				placeRecord.Value = insertRecord.Value;
				placeRecord.Undefined = insertRecord.Undefined;
				placeRecord.DataBreak = insertRecord.DataBreak;
				placeRecord.UserObject = insertRecord.UserObject;
			}
			ignoreEvents = false;
			ClearUndefined();
			// Update times
			if(newStartTime != null)
				SetStartTime(newStartTime);
			if(newEndTime != null)
				SetEndTime(newEndTime);
			// Raise AfterChange
			OnAfterChange(addEvent, fittingIndex, numberRecords);
			// Special case - the parameter has changed (replacing oldest with newest)
			if(newEndTime != null)
				// Raise 'AfterChange' event on the change of value
				OnAfterChange(ParameterChange.Value);

			return fittingIndex;
		}
		/// <summary>
		/// Base implementation for InsertEntry, overridden by other specialized classes
		/// </summary>
		protected internal virtual int InsertEntry(DateTimeZone time, object value, bool undefined, bool dataBreak, object userObject,
			ParameterTimeHistoryChange addEvent, ref bool beginUpdateRaised) {
			// The first lookup only decides whether a full buffer may drop its oldest entry.
			// Inserting before index 0 would drop the very record that is about to precede the new
			// one, so that case throws instead.
			TimeHistoryRecord inserted = FindEntry(time.DateTime);

			// If circular buffer is full 'remove' a entry to make place for new record;
			// only remove in add case
			int removedIndex = -1;
			if(numberEntries == capacity - 1)
				if(!CheckCapacityExpand()) {
					if(inserted != null && inserted.Index == 0)
						throw new InvalidOperationException("ParameterTimeHistory.InsertEntry - cannot insert a new Time History record at the beginning, as increase of Capacity is not allowed");
					// If we are adding 'at end' or 'not before the first' entry,
					// simply ADD (overwrite) the oldest entry
					removedIndex = FirstEntry();
				}
			if(validating)
				if(removedIndex >= 0)
					if(OnBeforeChange(ParameterTimeHistoryChange.Remove, InternalValues(removedIndex), 0, 1))
						return -1;
			// Raise 'BeginUpdate' event if not yet raised
			if(!beginUpdateRaised) {
				OnAfterChange(ParameterTimeHistoryChange.BeginUpdate, -1, 0);
				beginUpdateRaised = true;
			}

			// Remove the first entry first
			if(removedIndex >= 0)
				removedIndex = RemoveFirstEntry();
			// Look the position up again after RemoveFirstEntry, because dropping the oldest entry
			// shifts every logical index down by one and may leave the earlier result pointing at
			// a different slot.
			inserted = FindEntry(time.DateTime);

			// For all special cases, handle the insert within another method
			if(inserted == null) {
				AddEntry(time, value, dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);
				// AddEntry appends at the end, so the new record's logical index is the last one.
				// This matches the logical index returned on the insert path below.
				return numberEntries - 1;
			}

			// Temporarily store the added index here
			int fittingIndex = inserted.Index;

			if(validating)
				if(OnBeforeChange(addEvent, fittingIndex, fittingIndex, 1))
					return -1;

			// Precompute values after the insert
			DateTimeZone newStartTime = null;
			if(fittingIndex == 0) {
				// New first entry record
				newStartTime = time;
			}

			// Update number of data breaks
			if(dataBreak)
				numberDataBreaks++;

			// Update non-equidistant steps history, if change period isn't zero
			if(period != TimeSpan.Zero) {
				// Replace the step prev→next with the two steps prev→new and new→next. Example:
				// with a period of 1s and times 0s and 2s, inserting 1s removes one
				// non-equidistant step (0→2) and adds none.
				if(fittingIndex > 0) {
					TimeHistoryRecord leftRecord = InternalValues(GetEntry(fittingIndex - 1));
					if(leftRecord.Time.DateTime + period != inserted.Time.DateTime)
						numberNonEquidistant--;
					if(leftRecord.Time.DateTime + period != time.DateTime)
						numberNonEquidistant++;
				}
				if(time.DateTime + period != inserted.Time.DateTime)
					numberNonEquidistant++;
			}

			// Add space for one record; this actually moves the 'insert' position up
			int lastIndexUsed = AddEntryAtEnd();
			ITimeHistoryRecord lastRecord = InternalValues(lastIndexUsed);

			// Move the newest entry record cleaned up into its final spot;
			// It doesn't matter with what fields it is filled in, because we change them next
			for(int recordIndex = numberEntries - 1; recordIndex > fittingIndex; recordIndex--) {
				int bufferIndex1 = GetEntry(recordIndex);
				int bufferIndex2 = GetEntry(recordIndex - 1);
				InternalValuesSet(bufferIndex1, InternalValues(bufferIndex2));
			}

			// Put the new record at 'fittingIndex'
			InternalValuesSet(GetEntry(fittingIndex), lastRecord);
			// Update 'IndexInternal' values
			for(int recordIndex1 = 0; recordIndex1 < capacity; recordIndex1++)
				InternalValues(recordIndex1).IndexInternal = recordIndex1;
			// Make the actual change by accessing the internal time history record
			ignoreEvents = true;
			lastRecord.Time = time;
			if(!undefined)
				lastRecord.Value = value;
			lastRecord.Undefined = undefined;
			lastRecord.DataBreak = dataBreak;
			lastRecord.UserObject = userObject;
			ignoreEvents = false;

			// Update time history attributes affected by insert
			if(newStartTime != null)
				SetStartTime(newStartTime);

			OnAfterChange(addEvent, fittingIndex, 1);

			// Return the fitting index as the 'new record' index
			return fittingIndex;
		}
		protected internal int LastEntry() {
			if(numberEntries == 0)
				return -1;
			return lastIndex;
		}
		protected internal ITimeHistoryRecord MoveEntry(int index, DateTimeZone newTime, out int newIndex) {
			newIndex = -1;
			if(index < 0 || index >= numberEntries)
				return null;

			// Get the entry that will be moved
			TimeHistoryRecord movedRecord = InternalValues(GetEntry(index));
			// Find out if there is an existing entry at new time
			TimeHistoryRecord newRecord = FindEntry((DateTime)newTime);

			// Create a record that describes the entry before the move
			ITimeHistoryRecord deletedRecord = movedRecord.CreateDeletedRecord();
			// Declare temporary variables that indicate the new times of start
			// and end entries (only set if actually changed)
			DateTimeZone tempStartTime = null;
			DateTimeZone tempEndTime = null;

			// Precompute new start and end time based on old and new positiions:
			// 1. Start
			// 1.a. If no new entry is defined set new end time to record
			if(newRecord == null)
				tempEndTime = newTime;
			else
			// 1.b. If the new entry (new time) replaces existing FIRST entry, set new start time
			if(newRecord.Index == 0)
				tempStartTime = newTime;
			else
			// 1.c. If the OLD time replaces existing FIRST entry, set new start time
			if(movedRecord.Index == 0) {
				// If the new time is the second entry, the entry that was first and is removed,
				// set the new start time to the new time
				if(newRecord.Index == 1)
					tempStartTime = newTime;
				// If the new time is anywhere else, set the new start time to the time of new second entry
				else
					tempStartTime = InternalValues(GetEntry(1)).Time;
			}
			// Update non-equidistant steps history, if change period isn't zero
			// Special cases:
			// 1. The entry to move is the first; we don't update the counter for entries
			//    before (inexistent)
			// 2. The entry to move is the last; we don't update the counter for the entries
			//    after (inexistent)
			// 3. The new time matches an existing entry in time history;
			// 4. The new time (for entry to be moved) is not existent in time history
 			if(period != TimeSpan.Zero) {
				// Record time of record to be moved
				DateTime movedTime = movedRecord.Time.DateTime;
				// See if there is an entry in time history immediately before the entry to be moved
				TimeHistoryRecord previousRecord = (index > 0 ? InternalValues(GetEntry(index - 1)) : null);
				// See if there is an entry in time history immediately after the entry to be moved
				TimeHistoryRecord nextRecord = (index < numberEntries - 1 ? InternalValues(GetEntry(index + 1)) : null);

				// If there is a 'previous' entry, remove its matching time
				if(previousRecord != null) {
					DateTime previousTime = previousRecord.Time.DateTime;
					// If the 'previous' time called a non-equidistant event
					if(previousTime + period != movedTime)
						// Decrement count of non-equidistant steps
						numberNonEquidistant--;
				}
				// If there is a 'next' entry, remove its matching time
				if(nextRecord != null) {
					DateTime nextTime = nextRecord.Time.DateTime;
					// If the 'next' time called a non-equidistant event
					if(movedTime + period != nextTime)
						// Decrement count of non-equidistant steps
						numberNonEquidistant--;
				}
				// If there are a 'previous' and a 'next' (entries)
				// add to count of non-equidistant steps the 'connection' between
				// the previous and the next
				if(previousRecord != null && nextRecord != null) {
					DateTime previousTime = previousRecord.Time.DateTime;
					DateTime nextTime = nextRecord.Time.DateTime;
					// If the 'previous' and the 'next' time call a non-equidistant event
					if(previousTime + period != nextTime)
						// Increment count of non-equidistant steps
						numberNonEquidistant++;
				}

				// If the new time matches an existing record, check the previous entry of matching record
				TimeHistoryRecord matchingPreviousRecord = null;
				TimeHistoryRecord matchingNextRecord = null;
				if(newRecord != null) {
					// See if there is an entry in time history immediately before the matching entry
					matchingPreviousRecord = (newRecord.Index > 0 ? InternalValues(GetEntry(newRecord.Index - 1)) : null);
					// The matching 'next' is the matching entry for the new time
					matchingNextRecord = newRecord;
				} else {
					// The matching 'previous' is the last entry in time history
					matchingPreviousRecord = InternalValues(GetEntry(numberEntries - 1));
				}

				// If there is a 'matching previous' entry, add its matching time
				if(matchingPreviousRecord != null) {
					DateTime matchingPreviousTime = matchingPreviousRecord.Time.DateTime;
					// If the 'new time' now calls a non-equidistant event
					if(matchingPreviousTime + period != newTime.DateTime)
						// Increment count of non-equidistant steps
						numberNonEquidistant++;
				}
				// If there is a 'matching next' entry, add its matching time
				if(matchingNextRecord != null) {
					DateTime matchingNextTime = matchingNextRecord.Time.DateTime;
					// If the 'new time' called a non-equidistant event
					if(newTime.DateTime + period != matchingNextTime)
						// Increment count of non-equidistant steps
						numberNonEquidistant++;
				}
			}

			// Check if there is a target record;
			// if not the entry will be pushed back in time, i.e. more recent in time
			int targetIndex = (newRecord != null ? newRecord.Index : numberEntries);

			// The entry must be move:
			// 1. If the new time falls after the existing entry (that must be move)
			//    the movement involves all entires from [index, targetIndex)
			//    This is because the targetIndex is either the:
			// 1.a index of an existing record with time matching exactly, or greater, than the new time
			// 1.b the number of entries if there is no such record
			if(index < targetIndex) {
				// This local lastIndex hides the field of the same name, so the field itself is
				// not changed by the move.
				int lastIndex = targetIndex - 1;
				// Moving later, records in (index, targetIndex) shift down by one and the moved
				// record lands just before the target record.
				for(int recordIndex = index; recordIndex < lastIndex; recordIndex++) {
					// Actual move
					int bufferIndex1 = GetEntry(recordIndex);
					int bufferIndex2 = GetEntry(recordIndex + 1);
					InternalValuesSet(bufferIndex1, InternalValues(bufferIndex2));
				}
				// Fill in the very last entry
				InternalValuesSet(GetEntry(lastIndex), movedRecord);
			} else
			if(index > targetIndex) {
				// 2. If the new time falls before the existing entry (that must be move)
				//    the movement involves all entires from [targetIndex, index)
				//    This is because the targetIndex is the index of an existing record with
				//    time matching exactly, or lesser than the new time
				int firstIndex = targetIndex;
				// Moving earlier, records in [targetIndex, index) shift up by one and the moved
				// record takes targetIndex.
				for(int recordIndex = index; recordIndex > firstIndex; recordIndex--) {
					// Actual move
					int bufferIndex1 = GetEntry(recordIndex);
					int bufferIndex2 = GetEntry(recordIndex - 1);
					InternalValuesSet(bufferIndex1, InternalValues(bufferIndex2));
				}
				// Fill in the first entry
				InternalValuesSet(GetEntry(firstIndex), movedRecord);
			}
			// Update 'IndexInternal' values
			for(int recordIndex1 = 0; recordIndex1 < capacity; recordIndex1++)
				InternalValues(recordIndex1).IndexInternal = recordIndex1;
			// Make the actual change by accessing the internal time history record
			ignoreEvents = true;
			movedRecord.Time = newTime;
			ignoreEvents = false;

			// Set endTime and startTime, if they changed
			if(tempStartTime != null)
				SetStartTime(tempStartTime);
			if(tempEndTime != null)
				SetEndTime(tempEndTime);

			// Set out parameters
			newIndex = movedRecord.Index;
			return deletedRecord;
		}
		/// <summary>
		/// Returns the slot the next appended entry would use, or -1 when no free slot remains.
		/// </summary>
		protected internal int NextEntry() {
			if(numberEntries >= capacity - 1)
				return -1;
			int entryAtEnd = lastIndex + 1;
			if(entryAtEnd >= capacity)
				entryAtEnd = 0;
			return entryAtEnd;
		}
		protected internal virtual void OnAfterChange(ParameterTimeHistoryEventArgs eventArgs) {
			OnAfterChange((ParameterEventArgs)eventArgs);
		}
		protected virtual void OnAfterChange(ParameterTimeHistoryChange part, int index, int count) {
			ParameterTimeHistoryEventArgs eventArgs;

			eventArgs = new ParameterTimeHistoryEventArgs(ParameterChange.None, part, index, count);
			OnAfterChange((ParameterEventArgs)eventArgs);
		}
		protected virtual void OnAfterChange(ParameterTimeHistoryChange part, int index, int count, ITimeHistoryRecord[] deletedRecords) {
			ParameterTimeHistoryEventArgs eventArgs;

			eventArgs = new ParameterTimeHistoryEventArgs(ParameterChange.None, part, index, count, deletedRecords);
			OnAfterChange((ParameterEventArgs)eventArgs);
		}
		protected virtual void OnAfterChange(int index, int count, ITimeHistoryRecord movedRecord) {
			ParameterTimeHistoryEventArgs eventArgs;

			eventArgs = new ParameterTimeHistoryEventArgs(ParameterChange.None, ParameterTimeHistoryChange.Move, index, count, movedRecord);
			OnAfterChange((ParameterEventArgs)eventArgs);
		}
		protected internal virtual void OnAfterChange(ParameterTimeHistoryChange part) {
			OnAfterChange(part, -1, 0);
		}
		protected internal virtual void OnBeforeChange(ParameterTimeHistoryBeforeChangeEventArgs eventArgs) {
			OnBeforeChange((ParameterBeforeChangeEventArgs)eventArgs);
		}
		protected internal virtual bool OnBeforeChange(ParameterTimeHistoryChange part, object newValue, int index, int count) {
			ParameterTimeHistoryBeforeChangeEventArgs eventArgs;
			eventArgs = new ParameterTimeHistoryBeforeChangeEventArgs(ParameterChange.None, newValue, false, part, index, count);
			OnBeforeChange((ParameterBeforeChangeEventArgs)eventArgs);
			// Fail set by a handler cancels the pending change.
			return eventArgs.Fail;
		}
		protected internal virtual bool OnBeforeChange(ParameterTimeHistoryChange part, object newValue) {
			return OnBeforeChange(part, newValue, -1, 0);
		}

		/// <summary>
		/// Removed records are copied before any slot is touched, so event handlers receive a
		/// snapshot of the removed data.
		/// </summary>
		protected internal ITimeHistoryRecord[] RemoveEntries(int index, int count) {
			ITimeHistoryRecord[] removedRecords = null;

			// Trivial remove: empty history or invalid count
			if(count > numberEntries - index)
				count = numberEntries - index;
			if(count <= 0)
				return removedRecords;

			// Make a copy of removed entries
			removedRecords = new ITimeHistoryRecord[count];
			for(int entryIndex = index; entryIndex < index + count; entryIndex++) {
				int bufferIndex = GetEntry(entryIndex);
				removedRecords[entryIndex - index] = InternalValues(bufferIndex).CreateDeletedRecord();
			}

			// Removing everything resets to the empty state. firstIndex 0 with lastIndex -1 makes
			// the next AddEntryAtEnd use slot 0.
			if(count == numberEntries) {
				// Reset all local members
				firstIndex = 0;
				lastIndex = -1;
				startTime = null;
				endTime = null;
				numberEntries = 0;
				numberDataBreaks = 0;
				numberNonEquidistant = 0;
			} else {
				// Declare local variables that store 'new start and/or end' time
				int tempFirstIndex = -1;
				int tempLastIndex = -1;
				DateTimeZone tempStartTime = null;
				DateTimeZone tempEndTime = null;

				// Precompute new start and end time values
				if(index == 0) {
					// If the removed portion starts at first entry, new start entry will be the record immediately after removed portion
					tempFirstIndex = GetEntry(count);
					tempStartTime = InternalValues(tempFirstIndex).Time;
				}
				if(index + count == numberEntries) {
					// If the removed portion ends at last entry, new end entry will be the record immediately prior to removed portion
					tempLastIndex = GetEntry(index - 1);
					tempEndTime = InternalValues(tempLastIndex).Time;
				}

				// Update number of data breaks, etc.
				// Get the previous time before the range removal to verify exact time step period
				DateTime previousTime = DateTime.MinValue;
				// Subtract each non-equidistant step inside the removed range, including the step
				// into it from the record before it. previousTime stays MinValue when the range
				// starts at index 0, and then there is no preceding step.
				for(int entryIndex = index; entryIndex < index + count; entryIndex++) {
					int bufferIndex = GetEntry(entryIndex);
					TimeHistoryRecord entry = InternalValues(bufferIndex);
					if(entry.DataBreak)
						numberDataBreaks--;
					// Reduce count of non-equidistant steps
					if(period != TimeSpan.Zero) {
						if(index == entryIndex && entryIndex > 0) {
							int previousBufferIndex = GetEntry(index - 1);
							previousTime = InternalValues(previousBufferIndex).Time.DateTime;
						}
						DateTime entryTime = entry.Time.DateTime;
						if(previousTime != DateTime.MinValue)
							if(previousTime + period != entryTime)
								numberNonEquidistant--;

						previousTime = entryTime;
					}
					// Mark record as undefined; the IndexInternal still points to internal structure, which will only be updated below
					entry.Valid = false;
				}

				// Verify if the record after the 'interval' has equidistant step if removed from removed number of non-equidistant steps
				if(period != TimeSpan.Zero)
					if(index + count < numberEntries) {
						int afterBufferIndex = GetEntry(index + count);
						TimeHistoryRecord entryAfter = InternalValues(afterBufferIndex);
						DateTime entryAfterTime = entryAfter.Time.DateTime;

						// Compare with the previous step
						if(previousTime != DateTime.MinValue)
							if(previousTime + period != entryAfterTime)
								numberNonEquidistant--;
					}

				// When records survive on both sides, the gap that now joins them is a new step to
				// count.
				if(period != TimeSpan.Zero)
					if(index > 0)
						if(index + count < numberEntries) {
							int beforeBufferIndex = GetEntry(index - 1);
							int afterBufferIndex = GetEntry(index + count);
							TimeHistoryRecord entryBefore = InternalValues(beforeBufferIndex);
							TimeHistoryRecord entryAfter = InternalValues(afterBufferIndex);

							// Check if the record before the range and the record after the range are non-equidistant
							if(entryBefore.Time.DateTime + period != entryAfter.Time.DateTime)
								numberNonEquidistant++;
						}

				// If the removed records are in middle of buffer, they have to be moved by count towards beginning
				if(index > 0) {
					for(int recordIndex = index + count; recordIndex < numberEntries; recordIndex++) {
						int firstBufferIndex = GetEntry(recordIndex - count);
						int lastBufferIndex = GetEntry(recordIndex);

						// Swap the entries
						ITimeHistoryRecord swapRecord = InternalValues(firstBufferIndex);
						InternalValuesSet(firstBufferIndex, InternalValues(lastBufferIndex));
						InternalValuesSet(lastBufferIndex, swapRecord);
					}
				}
				// Update 'IndexInternal' values
				for(int recordIndex = 0; recordIndex < capacity; recordIndex++)
					InternalValues(recordIndex).IndexInternal = recordIndex;

				// Update number of available entries in circular buffer
				numberEntries -= count;

				// Update time history attributes affected by remove
				// 1. First entry index and start time
				if(tempFirstIndex >= 0)
					firstIndex = tempFirstIndex;
				if(tempStartTime != null)
					SetStartTime(tempStartTime);

				//  2. Last entry index and end time
				// When removing elements from 'first', the following recompute is unproductive, so to economize on calculations we
				// take this path instead
				if(index > 0) {
					lastIndex -= count;
					if(lastIndex < 0)
						lastIndex += capacity;
				}
				if(tempEndTime != null)
					SetEndTime(tempEndTime);
			}

			return removedRecords;
		}
		protected internal virtual int RemoveFirstEntry() {
			// Throw if there is no record in the circular buffer
			if(numberEntries == 0)
				throw new InvalidOperationException("ParameterTimeHistory.RemoveLastEntry - buffer is empty");

			// Get value of firstIndex to return to caller; update 'firstIndex' value to point to new first entry
			int removedIndex = firstIndex;
			// Only firstIndex advances and wraps. The record object stays in its slot and is only
			// marked invalid, so no data moves.
			if(++firstIndex >= capacity)
				firstIndex = 0;
			// Modify number of items in time history
			numberEntries--;

			// Modify EndTime - if numberEntries == 0 EndTime == StartTime == null; also adjust numberNonEquidistant
			TimeHistoryRecord entry = InternalValues(removedIndex);
			if(numberEntries == 0) {
				endTime = startTime = null;
				numberDataBreaks = 0;
				numberNonEquidistant = 0;
			} else {
				ITimeHistoryRecord entryFirst = InternalValues(firstIndex);
				SetStartTime(entryFirst.Time);

				// Adjust number of data breaks
				if(entry.DataBreak)
					numberDataBreaks--;
				// Adjust 'numberNonEquidistant' by removing the step between the 'removed' and the 'first remaining' entries
				if(period != TimeSpan.Zero)
					if(entry.Time.DateTime + period != entryFirst.Time.DateTime)
						numberNonEquidistant--;
			}
			// Reflect the 'removed' status of entry in time history
			entry.Valid = false;

			return removedIndex;
		}
		protected internal void SetEndTime(DateTimeZone endTime) {
			// Assert input argument
			if(endTime == null)
				this.endTime = null;
			else
				// If there is no prior end time, i.e. no prior records, set the object anew, otherwise just set the
				// fields in the date and time zone object
				if(this.endTime == null)
					this.endTime = (DateTimeZone)endTime.Clone();
				else {
					this.endTime.DateTime = endTime.DateTime;
					this.endTime.TimeZone = endTime.TimeZone;
					this.endTime.UseDaylightSaving = endTime.UseDaylightSaving;
				}
			// Raise 'AfterChange' event
			OnAfterChange(ParameterTimeHistoryChange.EndTime);
		}
		protected internal void SetStartTime(DateTimeZone startTime) {
			if(startTime == null)
				this.startTime = null;
			else
				// If there is no prior start time, i.e. no prior records, set the object anew, otherwise just set the
				// fields in the date and time zone object
				if(this.startTime == null)
					this.startTime = (DateTimeZone)startTime.Clone();
				else {
					this.startTime.DateTime = startTime.DateTime;
					this.startTime.TimeZone = startTime.TimeZone;
					this.startTime.UseDaylightSaving = startTime.UseDaylightSaving;
				}
			// Raise 'AfterChange' event
			OnAfterChange(ParameterTimeHistoryChange.StartTime);
		}

		//
		// Constructor/destructor
		//

		/// <summary>
		/// Default constructor used by derived implementations of ParameterTimeHistory.
		/// </summary>
		public ParameterTimeHistory() {
		}
		
		/// <summary>
		/// Constructs a Time History Parameter having the specified name and value domain.
		/// The capacity of the parameter (number of entries in time history circular buffer) has to be specified.
		/// The initial time history size is zero entries.
		/// Internal capacity is Capacity + 1. The extra entry is required by underlying implementation.
		/// </summary>
		/// <param name="name">Name (short ID) of parameter to construct time history parameter.</param>
		/// <param name="valueDomain">Value domain of parameter to construct time history parameter.</param>
		/// <param name="capacity">Capacity of circular buffer to store time history records.</param>
		/// <returns>Returns Time History Parameter.</returns>
		public ParameterTimeHistory(string name, IValueDomain valueDomain, int capacity)
			: base(name, valueDomain) {
			// Check input arguments
			if(capacity <= 0)
				throw new ArgumentOutOfRangeException("ParameterTimeHistory constructor - 'capacity' must be positive");

			// Specific members
			allowEqualTimes = false;
			// The extra slot lets a full buffer be told apart from an empty one.
			this.capacity = capacity + 1;
			capacityTime = TimeSpan.Zero;	// This allows the buffer content to 'grow' by adding more space to accommodate new records
			endTime = null;
			startTime = null;
			period = TimeSpan.Zero;	// Default period; computations with time period are not done
			firstIndex = 0;
			lastIndex = -1;
			numberEntries = 0;
			numberDataBreaks = 0;
			numberNonEquidistant = 0;
		}

		/// <summary>
		/// Public copy constructor.
		/// </summary>
		/// <param name="par">The source Time History Parameter.</param>
		public ParameterTimeHistory(ParameterTimeHistory par)
			: base(par) {
			allowEqualTimes = par.allowEqualTimes;
			capacity = par.capacity;
			capacityTime = par.capacityTime;
			DateTimeZone dateTimeZone = par.endTime;
			if(dateTimeZone != null)
				endTime = (DateTimeZone)dateTimeZone.Clone();
			dateTimeZone = par.startTime;
			if(dateTimeZone != null)
				startTime = (DateTimeZone)dateTimeZone.Clone();

			period = par.period;

			// The copy starts unwrapped at slot 0, so lastIndex is count - 1. Records are expected
			// to be copied in that order.
			firstIndex = 0;
			lastIndex = par.numberEntries - 1;
			numberEntries = par.numberEntries;
			numberDataBreaks = par.numberDataBreaks;
			numberNonEquidistant = par.numberNonEquidistant;
		}

		/// <summary>
		///  Public deserialization constructor.
		/// </summary>
		/// <param name="info">SerializationInfo both to populate with data.</param>
		/// <param name="context">StreamingContext for the serialization.</param>
		public ParameterTimeHistory(SerializationInfo info, StreamingContext context) 
			:base(info, context) {
			allowEqualTimes = info.GetBoolean("AllowEqualTimes");
			capacity = info.GetInt32("Capacity");
			capacityTime = (TimeSpan)info.GetValue("CapacityTime", ParameterUtil.typeTimeSpan);
			endTime = (DateTimeZone)info.GetValue("EndTime", ParameterUtil.typeDateTimeZone);
			startTime = (DateTimeZone)info.GetValue("StartTime", ParameterUtil.typeDateTimeZone);
			period = new TimeSpan(info.GetInt64("Period"));

			numberEntries = info.GetInt32("NumberEntries");
			numberDataBreaks = info.GetInt32("NumberDataBreaks");
			numberNonEquidistant = info.GetInt32("NumberNonEquidistant");

			// Deserialized state is always laid out unwrapped from slot 0.
			firstIndex = 0;
			lastIndex = numberEntries - 1;
		}

		/// <summary>
		/// Public deserialization constructor using XmlTextReader.
		/// </summary>
		/// <param name="xmlReader">The BKXmlTextReader to initialize the instance from.</param>
		public ParameterTimeHistory(BKXmlTextReader xmlReader)
			: base(xmlReader) {
			allowEqualTimes = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "AllowEqualTimes");
			capacity = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Capacity");
			capacityTime = (TimeSpan)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "CapacityTime", ParameterUtil.typeTimeSpan);
			endTime = (DateTimeZone)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "EndTime", ParameterUtil.typeDateTimeZone);
			startTime = (DateTimeZone)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "StartTime", ParameterUtil.typeDateTimeZone);
			period = new TimeSpan(BKXmlSerializationUtil.ReadElementInt64(xmlReader, "Period"));

			numberEntries = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "NumberEntries");
			numberDataBreaks = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "NumberDataBreaks");
			numberNonEquidistant = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "NumberNonEquidistant");

			firstIndex = 0;
			lastIndex = numberEntries - 1;
		}
	}
}
