using System;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Consumer class for DataBuffer
	/// </summary>
	internal class Consumer: Connectee
	{
		/// <summary>
		/// The arguments reach Connectee as (window start, window length).
		/// </summary>
		internal Consumer(DataBuffer databuffer, IEventHandler clientEvents, long Id,
			int windowStartIndex, int windowLength) :base(databuffer, clientEvents, Id, windowStartIndex,  windowLength)
		{
		}

		#region IDataConsume implementation
		// Virtuals
		public override IntPtr GetValuePointer(int signalNumber, int number, long time)
		{
			// Find our time axis index (Producer can't be disturbed since we have a lock on DataBuffer
			int index;
			// Mapping time to an index takes the buffer lock; the window check after it does not.
			lock (databuffer)
			{
				index = timeAxis.TimeToIndex(time);
			}
			// Check our time limits
			if (DatabufferToConnecteeIndex(index) + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time", "Client is not allowed to access data outside its time window");

			return databuffer.ValueReadPointer(signalNumber, index, number);
		}

		public override IntPtr GetValuePointer(int signalNumber, int number, int connecteeIndex)
		{
			// Check our time limits
			if (connecteeIndex + number > windowLength)
				throw new ArgumentOutOfRangeException("number, connecteeIndex", "Client is not allowed to access data outside its time window");

			// Find our time axis index and convert to data buffer index
			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			return databuffer.ValueReadPointer(signalNumber, index, number);
		}
		public override IntPtr GetValuePointer(int signalNumber, int number)
		{
			return GetValuePointer(signalNumber, number, 0);
		}

		public override IntPtr[] GetValuePointers(int number, long time)
		{
			// Find our time axis index (Producer can't be disturbed since we have a lock on DataBuffer
			int index;
			lock (databuffer)
			{
				index = timeAxis.TimeToIndex(time);
			}
			// Check our time limits
			if (DatabufferToConnecteeIndex(index) + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time", "Client is not allowed to access data outside its time window");

			// The same array is returned on every call, so callers must copy any pointers they
			// keep before calling again.
			for (int ix = 0, nx = valuePointers.Length; ix < nx; ++ix)
			{
				valuePointers[ix] = databuffer.ValueReadPointer(ix, index, number);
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
				valuePointers[ix] = databuffer.ValueReadPointer(ix, i, number);
			}
			return valuePointers;
		}
		public override IntPtr[] GetValuePointers(int number)
		{
			return GetValuePointers(number, 0);
		}
		public override void ReleaseData(int number)
		{
			// Consumers cannot release data themselves; the DataBuffer frees their space when they
			// disconnect.
			string str = "Attempt to release data by consumer, id " + Id;
			throw new InvalidOperationException(str);
		}
		public override void ReleaseData(int number, long time)
		{
			string str = "Attempt to release data by consumer, id " + Id;
			throw new InvalidOperationException(str);
		}
		public override long TimeThreshold
		{
			get
			{
				return long.MinValue;
			}
			set
			{
				string str = "Attempt to set TimeCondition by consumer, id " + Id;
				throw new InvalidOperationException(str);
			}
		}
		#endregion IDataConsume implementation

		#region internals
		/// <summary>
		/// Notification of new data in buffer
		/// </summary>
		/// <param name="number">The number of new values</param>
		internal void NewData(int number)
		{
			// Called for each consumer from DataBuffer.NewResult. A block larger than this
			// consumer's window is rejected before the window moves.
			if (number > windowLength)
			{
				// This is impossible
				string str = "Databuffer has notified (id " + Id + ") about impossible number of new results: " + number;
				throw new InvalidOperationException(str);
			}
			windowStartIndex += number;
			if (windowStartIndex > cachedNumberOfEntries)
				windowStartIndex -= cachedNumberOfEntries;

			// The client is notified only after the window start has moved.
			ClientEvents.NewData();
		}
		#endregion internals
	}
}
