using System;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Producer class for DataBuffer
	/// </summary>
	internal class Producer : Connectee
	{
		public Producer(DataBuffer databuffer, IEventHandler clientEvents, long id, int windowStartIndex, int windowLength)
			: base(databuffer, clientEvents, id, windowStartIndex, windowLength)
		{
		}

		// Virtuals
		#region IDataControl implementation
		public override IntPtr GetValuePointer(int signalNumber, int number, long time)
		{
			// Find our time axis index (Consumer can't be disturbed since we have a lock on DataBuffer
			int index;
			lock (databuffer)
			{
				index = timeAxis.TimeToIndex(time);
			}
			// Check our time limits
			if (DatabufferToConnecteeIndex(index) + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time", "Client is not allowed to access data outside its time window");

			// The producer gets write pointers. Its window is checked in producer coordinates
			// after the time is mapped to a buffer index.
			return databuffer.ValueWritePointer(signalNumber, index, number);
		}

		public override IntPtr GetValuePointer(int signalNumber, int number, int connecteeIndex)
		{
			// Check our time limits
			if (connecteeIndex + number > windowLength)
				throw new ArgumentOutOfRangeException("number, connecteeIndex", "Client is not allowed to access data outside its time window");

			// Find our time axis index and convert to data buffer index
			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			return databuffer.ValueWritePointer(signalNumber, index, number);
		}
		public override IntPtr GetValuePointer(int signalNumber, int number)
		{
			return GetValuePointer(signalNumber, number, 0);
		}

		public override IntPtr[] GetValuePointers(int number, long time)
		{

			// Find our time axis index (Consumer can't be disturbed since we have a lock on DataBuffer
			int index;
			lock (databuffer)
			{
				index = timeAxis.TimeToIndex(time);
			}
			// Check our time limits
			if (DatabufferToConnecteeIndex(index) + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time", "Client is not allowed to access data outside its time window");

			for (int ix = 0, nx = valuePointers.Length; ix < nx; ++ix)
			{
				valuePointers[ix] = databuffer.ValueWritePointer(ix, index, number);
			}
			return valuePointers;
		}

		public override IntPtr[] GetValuePointers(int number, int connecteeIndex)
		{
			// Check our time limits
			if (connecteeIndex + number > windowLength)
				throw new ArgumentOutOfRangeException("number, connecteeIndex", "Client is not allowed to access data outside its time window");

			int i = ConnecteeToDatabufferIndex(connecteeIndex);

			for (int ix = 0, nx = valuePointers.Length; ix < nx; ++ix)
			{
				valuePointers[ix] = databuffer.ValueWritePointer(ix, i, number);
			}
			return valuePointers;
		}
		public override IntPtr[] GetValuePointers(int number)
		{
			return GetValuePointers(number, 0);
		}
		#endregion

		/// <summary>
		/// Space available event from  from consumer. Most often, windowsize needs to grow
		/// </summary>
		public void SpaceAvailable(int number)
		{
			// Entries freed by DataBuffer.ReleaseData enlarge the writable window. The client
			// hears of it only when UpdateCondition allows.
			windowLength += number;
			if (UpdateCondition())
			{
				ClientEvents.SpaceAvailable();
			}
		}

		/// <summary>
		/// Attempt to release data by producer. Not allowed for this class.
		/// </summary>
		public override void ReleaseData(int number)
		{
			string str = "Attempt to release data by producer, id " + Id;
			throw new InvalidOperationException(str);
		}

		public override void ReleaseData(int number, long time)
		{
			string str = "Attempt to release data by producer, id " + Id;
			throw new InvalidOperationException(str);
		}

		public override long TimeThreshold
		{
			get
			{
				// The producer reports MaxValue and consumers MinValue; neither side can set it.
				return long.MaxValue;
			}
			set
			{
				string str = "Attempt to set WindowTimeSpanCondition by producer, id " + Id;
				throw new InvalidOperationException(str);
			}
		}

		/// <summary>
		/// Announcement of new data from producer.
		/// </summary>
		/// <param name="number">The number of results available for the producer</param>
		public override void NewResult(int number)
		{

			// number must be 1..windowLength; the overload that takes a time also accepts 0.
			if (number > windowLength || number <= 0)
			{
				// This is an impossible situation
				throw new ArgumentOutOfRangeException("number", "Attempt to report invalid number of NewResult's");
			}

			// The time comes from the last entry of the block. Example: 1000 entries, start 990
			// and 20 new put the end at 1009, which wraps to 9.
			int endIndex = windowStartIndex + number - 1;
			if (endIndex >= cachedNumberOfEntries)
				endIndex -= cachedNumberOfEntries;

			// We are lazy...
			lock (databuffer)
			{
				// This runs under the DataBuffer lock, so consumers and signal outputs see one
				// consistent step.
				InternalNewResult(number, timeAxis.IndexToTime(endIndex));
			}
		}
		/// <summary>
		/// Announcement of new data from producer
		/// </summary>
		/// <param name="number">The number of results available for the producer</param>
		/// <param name="time">The time corresponding to the last of the allready created results</param>
		public override void NewResult(int number, long time)
		{
			if (number > windowLength || number < 0)
			{
				// This is an impossible situation
				throw new ArgumentOutOfRangeException("number", "Attempt to report invalid number of NewResult's");
			}

			lock (databuffer)
			{
				InternalNewResult(number, time);
			}
		}

		private void InternalNewResult(int number, long time)
		{
			// Advance window start
			int s = windowStartIndex + number;
			// The window start moves before DataBuffer.NewResult runs, so the producer has already
			// stepped past the block when consumers are notified.
			if (s >= cachedNumberOfEntries)
				s -= cachedNumberOfEntries;
			windowStartIndex = s;

			// True means consumers now hold the block, so the window shrinks by number until
			// ReleaseData returns space. False, meaning no consumers, leaves it unchanged. The
			// result of UpdateCondition is ignored here.
			if (databuffer.NewResult(Id, number, time))
			{
				// Data buffer wants us to shrink our window, netherless there is an override so we might have allocated buffer after all
				windowLength -= number;
				UpdateCondition();
			}
		}
	}
}
