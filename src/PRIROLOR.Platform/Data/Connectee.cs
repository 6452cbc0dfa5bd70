/*
 * Gives one client a sliding window over a circular DataBuffer. Window positions (connectee
 * indices) count from windowStartIndex and wrap past the buffer's entry count. Every time-axis or
 * descriptor lookup translates between the two index spaces and locks on the databuffer while it
 * touches shared state. Subclasses supply the value-pointer, release and result methods. The base
 * keeps the window, condition flags and thresholds, recomputes myCondition through UpdateCondition
 * whenever a flag or threshold changes, and lets GetActualWindow trim the window to the first
 * boundary the active flags select.
 */
using System;
using System.Collections;

using PRIROLOR.Platform.Data;


namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Shared window and condition logic; only the data access, release and result methods differ
	/// per subclass.
	/// </summary>
	internal abstract class Connectee : IDataAccess, IDataControl, ICondition
	{
		/// <summary>
		/// Buffer position of connectee index 0; subclasses move it forward as data is released,
		/// wrapping at cachedNumberOfEntries.
		/// </summary>
		protected int windowStartIndex;
		/// <summary>
		/// Number of entries currently in the window, counted from windowStartIndex; it bounds the
		/// connectee indices the public methods accept.
		/// </summary>
		protected int windowLength;

		/// <summary>
		/// Handlers keyed by descriptor type, filled by SetDescriptorChangedHandler and passed to
		/// ParseDataDescriptors; registering the same type again replaces the earlier handler.
		/// </summary>
		Hashtable descriptorChangeHandlers = new Hashtable();
		protected DataBuffer databuffer;
		protected TimeAxis timeAxis;
		private IEventHandler clientEvents;
		private long id;

		private int entriesThreshold;
		protected long timeThreshold;
		protected ConditionFlags conditionFlags;
		/// <summary>
		/// One slot per signal, filled and returned by subclass GetValuePointers calls, so each
		/// call overwrites the array an earlier call returned.
		/// </summary>
		protected IntPtr[] valuePointers;
		/// <summary>
		/// Result of the last UpdateCondition, returned by TestCondition.
		/// </summary>
		protected bool myCondition;
		/// <summary>
		/// Time up to which data has been released; the Time condition measures ActualTime against
		/// it.
		/// </summary>
		protected long consumedTime;
		/// <summary>
		/// These three are snapshots taken in the constructor; the index wraparound below uses this
		/// entry count, not a fresh one from the buffer.
		/// </summary>
		protected int cachedNumberOfSignals;
		protected int cachedNumberOfEntries;
		protected DataDescriptors cachedDataDescriptors;

		public Connectee(DataBuffer databuffer, IEventHandler clientEvents, long id,
		                 int windowStartIndex, int windowLength)
		{
			this.databuffer = databuffer;
			this.clientEvents = clientEvents;
			this.id = id;
			this.windowStartIndex = windowStartIndex;
			this.windowLength = windowLength;

			valuePointers = new IntPtr[databuffer.SignalGroup.Signals.Count];
			timeAxis = databuffer.SignalGroup.DataBufferTimeAxis as TimeAxis;
			myCondition = false;
			conditionFlags = ConditionFlags.None;
			// Both thresholds start at their maximum, so in practice the Entries and Time
			// conditions cannot hold until a threshold is set.
			entriesThreshold = int.MaxValue;
			timeThreshold = long.MaxValue;
			cachedNumberOfSignals = databuffer.SignalGroup.Signals.Count;
			cachedNumberOfEntries = databuffer.NumberOfEntries;
			cachedDataDescriptors = timeAxis.DataDescriptors;
		}

		public int[] Dimensions
		{
			get { return databuffer.SignalGroup.Dimensions; }
		}

		public int WindowStartIndex
		{
			get { return windowStartIndex; }
		}

		public int WindowLength
		{
			get { return windowLength; }
		}

		#region IDataAccess members

		public abstract IntPtr GetValuePointer(int signalNumber, int number, long time);
		public abstract IntPtr GetValuePointer(int signalNumber, int number, int connecteeIndex);
		public abstract IntPtr GetValuePointer(int signalNumber, int number);
		public abstract IntPtr[] GetValuePointers(int number, long time);
		public abstract IntPtr[] GetValuePointers(int number, int connecteeIndex);
		public abstract IntPtr[] GetValuePointers(int number);

		public void SetDescriptorChangedHandler(long type, DescriptorChangedHandler handler)
		{
			descriptorChangeHandlers[type] = handler;
		}

		#endregion

		#region IDataControl members

		public long ActualTime
		{
			get { lock(databuffer) { return databuffer.ActualTime; } }
		}

		public int NumberOfEntries
		{
			get { return cachedNumberOfEntries; }
		}

		public IDataAccess IDataAccess
		{
			get { return this; }
		}

		public abstract void NewResult(int number);

		public abstract void NewResult(int number, long time);

		public abstract void ReleaseData(int number);

		public abstract void ReleaseData(int number, long time);

		public abstract long TimeThreshold
		{
			get;
			set;
		}

		public DataType DataType
		{
			get { return databuffer.DataType; }
		}

		public IEventHandler ClientEvents
		{
			get { return clientEvents; }
			set { clientEvents = value; }
		}

		public long Id
		{
			get { return id; }
			set { id = value; }
		}

		public long PeriodTime
		{
			get { return timeAxis.PeriodTime; }
		}

		public int NumberOfSignals
		{
			get { return cachedNumberOfSignals; }
		}

		public string Name
		{
			get { return databuffer.Name; }
		}

		public void ParseDescriptors(int connecteeIndex, int count)
		{
			// A negative index is an error, but an index beyond the window or a buffer with no
			// descriptors is silently ignored.
			if (connecteeIndex < 0)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			if (connecteeIndex >= windowLength || cachedDataDescriptors.AnyDataDescriptors == false)
				return;

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			// The store receives both the window position and the translated buffer position.
			lock(databuffer)
				cachedDataDescriptors.ParseDataDescriptors(connecteeIndex, index, count, descriptorChangeHandlers);
		}

		public long GetTime(int connecteeIndex)
		{
			int index = ConnecteeToDatabufferIndex(connecteeIndex);
			long time;

			lock(databuffer)
				time = timeAxis.IndexToTime(index);

			return time;
		}

		public void SetTime(int connecteeIndex, long timeValue)
		{
			// A time earlier than the buffer's ActualTime is rejected; that check takes the lock
			// separately from the FixTime call below.
			if (timeValue < ActualTime)
				throw new ArgumentException("Trying to set a time in the past", "timeValue");

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			lock(databuffer)
				timeAxis.FixTime(index, timeValue);
		}

		public long Time
		{
			get { return GetTime(0); }
			set { SetTime(0, value); }
		}

		public int GetIndex(long time)
		{
			int index, foundIndex;

			lock(databuffer)
				index = timeAxis.TimeToIndex(time);

			// -1 means the time axis found no entry; a found entry whose translated position lies
			// at or past the window's end also yields -1.
			if (index == -1)
				return -1;

			foundIndex = DatabufferToConnecteeIndex(index);

			return foundIndex < windowLength ? foundIndex : -1;
		}

		public int GetNextFixedTimeIndex(int connecteeIndex)
		{
			if (connecteeIndex < 0)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			if (connecteeIndex >= windowLength || timeAxis.AnyFixedTimeIndices == false)
				return -1;

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			lock(databuffer)
				index = timeAxis.GetNextFixedTimeIndex(index);

			// Negative results from the time axis pass through unchanged; others are turned back
			// into window positions.
			return index < 0 ? index : DatabufferToConnecteeIndex(index);
		}

		protected int ConnecteeToDatabufferIndex(int connecteeIndex)
		{
			// With cachedNumberOfEntries 10 and windowStartIndex 7, connectee index 5 gives 12,
			// which wraps to buffer index 2; only one wrap is applied, so the sum must stay below
			// twice the entry count.
			connecteeIndex += windowStartIndex;
			return connecteeIndex < cachedNumberOfEntries ? connecteeIndex : connecteeIndex - cachedNumberOfEntries;
		}

		protected int DatabufferToConnecteeIndex(int databufferIndex)
		{
			// Inverse of the mapping above: buffer index 2 minus start 7 is -5, plus 10 gives
			// connectee index 5.
			databufferIndex -= windowStartIndex;
			return databufferIndex >= 0 ? databufferIndex : databufferIndex + cachedNumberOfEntries;
		}

		public void SetInitialDataDescriptor(IDataDescriptor descriptor)
		{
			lock(databuffer)
				cachedDataDescriptors.SetInitialDataDescriptor(descriptor);
		}

		public void SetDataDescriptor(int connecteeIndex, IDataDescriptor descriptor)
		{
			if (connecteeIndex < 0 || connecteeIndex >= windowLength)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			lock(databuffer) {
				// The descriptor is recorded in the cached store and reported to the databuffer
				// under the same lock.
				cachedDataDescriptors.SetDataDescriptor(index, descriptor);
				databuffer.NewDataDescriptor(index, descriptor);
			}
		}

		public IDataDescriptor[] GetChangedDataDescriptors(int connecteeIndex)
		{
			if (connecteeIndex < 0)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			// Out-of-window or descriptor-free cases return an empty array rather than null.
			if (connecteeIndex >= windowLength || cachedDataDescriptors.AnyDataDescriptors == false)
				return new IDataDescriptor[0];

			int index = ConnecteeToDatabufferIndex(connecteeIndex);
			IDataDescriptor[] descriptors;

			lock(databuffer)
				descriptors = cachedDataDescriptors.GetChangedDataDescriptors(index);

			return descriptors;
		}

		public IDataDescriptor GetDataDescriptor(int connecteeIndex, long descriptorType,
		                                         DataDescriptorCategory descriptorCategory, int descriptorIndex)
		{
			// -1 is accepted and passed to the store unchanged instead of being translated to a
			// buffer position.
			if (connecteeIndex < -1 || connecteeIndex >= windowLength)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			int index = (connecteeIndex == -1 ? -1 : ConnecteeToDatabufferIndex(connecteeIndex));
			IDataDescriptor descriptor;

			lock(databuffer)
				descriptor = cachedDataDescriptors.
					GetDataDescriptor(index, descriptorType, descriptorCategory, descriptorIndex);

			return descriptor;
		}

		public int GetNextDataDescriptorIndex(int connecteeIndex)
		{
			if (connecteeIndex < 0)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			if (connecteeIndex >= windowLength || cachedDataDescriptors.AnyDataDescriptors == false)
				return -1;

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			lock(databuffer)
				index = cachedDataDescriptors.GetNextDataDescriptorIndex(index);

			return index < 0 ? index : DatabufferToConnecteeIndex(index);
		}

		public int GetNextDataDescriptorIndex(int connecteeIndex, long type, DataDescriptorCategory category,
		                                      int dataDescriptorIndex, out IDataDescriptor foundDescriptor)
		{
			if (connecteeIndex < 0)
				throw new ArgumentOutOfRangeException("Index is not inside current window");

			// The out parameter must be assigned on every path, so the early return sets it to
			// null.
			if (connecteeIndex >= windowLength || cachedDataDescriptors.AnyDataDescriptors == false) {
				foundDescriptor = null;
				return -1;
			}

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			lock(databuffer) {
				index = cachedDataDescriptors.GetNextDataDescriptorIndex(index, type, category,
				                                                         dataDescriptorIndex, out foundDescriptor);
			}
			return index < 0 ? index : DatabufferToConnecteeIndex(index);
		}

		public bool AnyDataDescriptors
		{
			get { return cachedDataDescriptors.AnyDataDescriptors; }
		}

		public ConditionFlags ConditionFlags
		{
			get { return conditionFlags; }
			set {
				conditionFlags = value;
				UpdateCondition();
			}
		}
		#endregion

		#region ICondition members

		public bool TestCondition()
		{
			if (PRIROLOR.Platform.Tools.Debug.TraceVerbose)
				PRIROLOR.Platform.Tools.Debug.Trace("Connectee condition of {0} connected to databuffer {1} is {2}",
				                              ((IEventHandlerConfigure)ClientEvents).Name, databuffer.Name, myCondition);
			return myCondition;
		}

		public int EntriesThreshold
		{
			get { return entriesThreshold; }
			set {
				entriesThreshold = value;
				UpdateCondition();
			}
		}

		#endregion

		protected bool UpdateCondition()
		{
			// With no flags the condition is cleared but true is returned, so Consumer.NewData
			// notifies its client on every extension.
			if (conditionFlags == ConditionFlags.None) {
				myCondition = false;
				return true;
			}

			bool oldMyCondition = myCondition;
			// Holds when the Entries flag is set and the window has at least entriesThreshold
			// entries, or the Time flag is set and ActualTime is at least timeThreshold past
			// consumedTime; e.g. ActualTime 500, consumedTime 300 and threshold 200 give a gap of
			// 200, which meets it.
			myCondition = (conditionFlags & ConditionFlags.Entries) != 0 &&
				windowLength >= entriesThreshold ||
					(conditionFlags & ConditionFlags.Time) != 0 &&
						!(databuffer.ActualTime - consumedTime < timeThreshold);

			// Otherwise true only on a false-to-true transition, so repeated updates while the
			// condition already holds do not signal again.
			return !oldMyCondition && myCondition;
		}

		/// <summary>
		/// Chooses how much of the window a client should process now and the time of its last
		/// entry. Example: windowLength 8, Entries flag, entriesThreshold 5 gives length 5, and
		/// since 5 &lt; 8 the time is GetTime(4); an untrimmed window reports the buffer's
		/// ActualTime instead.
		/// </summary>
		public void GetActualWindow(out int length, out long time)
		{
			int index;

			lock (databuffer) {
				length = windowLength;
				if (length > 0) {
					if ((conditionFlags & ConditionFlags.Entries) != 0 && length > entriesThreshold)
						length = entriesThreshold;

					if ((conditionFlags & ConditionFlags.Descriptor) != 0) {
						// The search starts at position 1 and only results above 0 shorten the
						// window, so a non-empty window is never cut to zero; a boundary at
						// position k keeps entries 0 to k-1.
						index = GetNextDataDescriptorIndex(1);
						if (index > 0 && index < length)
							length = index;
					}

					if ((conditionFlags & ConditionFlags.FixedTime) != 0) {
						// Same trimming for the next fixed-time entry; whichever boundary comes
						// first wins.
						index = GetNextFixedTimeIndex(1);
						if (index > 0 && index < length)
							length = index;
					}
					if (length < windowLength)
						time = GetTime(length - 1);
					else
						time = databuffer.ActualTime;
				} else {
					time = databuffer.ActualTime;
				}
			}
		}

	}
}
