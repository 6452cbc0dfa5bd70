/*
 * Read-only window over a DataBuffer. Value pointers are handed out only for ranges inside the
 * window, and a release advances windowStartIndex and shrinks the window before the databuffer is
 * told. NewData grows the window and notifies the client when UpdateCondition reports the
 * condition newly met. Any NewResult call throws.
 */
using System;




namespace PRIROLOR.Platform.Data
{
	internal class Consumer : Connectee
	{
		public Consumer(DataBuffer databuffer, IEventHandler clientEvents,
		                long id, int windowStartIndex, int windowLength)
			: base(databuffer, clientEvents, id, windowStartIndex, windowLength)
		{
		}

		#region IDataAccess members

		public override IntPtr GetValuePointer(int signalNumber, int number, long time)
		{
			int index;

			lock(databuffer)
				index = timeAxis.TimeToIndex(time);

			// The time is mapped to a buffer index and then to a window position; a request whose
			// start plus count runs past windowLength is refused.
			if (DatabufferToConnecteeIndex(index) + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time",
				                                      "Client is not allowed to access data outside its time window");

			return databuffer.ValueReadPointer(signalNumber, index, number);
		}

		public override IntPtr GetValuePointer(int signalNumber, int number, int connecteeIndex)
		{
			// A range ending exactly at windowLength is allowed: position 3 with number 5 in a
			// window of 8 passes.
			if (connecteeIndex + number > windowLength)
				throw new ArgumentOutOfRangeException("number, connecteeIndex",
				                                      "Client is not allowed to access data outside its time window");

			int index = ConnecteeToDatabufferIndex(connecteeIndex);

			return databuffer.ValueReadPointer(signalNumber, index, number);
		}

		public override IntPtr GetValuePointer(int signalNumber, int number)
		{
			return GetValuePointer(signalNumber, number, 0);
		}


		public override IntPtr[] GetValuePointers(int number, long time)
		{
			int index, i, s;

			lock(databuffer)
				index = timeAxis.TimeToIndex(time);

			if (DatabufferToConnecteeIndex(index) + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time", "Client is not allowed to access data outside its time window");

			// Fills the shared valuePointers array, so callers must copy any pointers they still
			// need before the next call.
			for (s = valuePointers.Length, i = 0; i < s; i++)
				valuePointers[i] = databuffer.ValueReadPointer(i, index, number);

			return valuePointers;
		}

		public override IntPtr[] GetValuePointers(int number, int connecteeIndex)
		{
			int index, i, s;

			if (connecteeIndex + number > windowLength)
				throw new ArgumentOutOfRangeException("number, time", "Client is not allowed to access data outside its time window");

			index = ConnecteeToDatabufferIndex(connecteeIndex);

			for (s = valuePointers.Length, i = 0; i < s; i++)
				valuePointers[i] = databuffer.ValueReadPointer(i, index, number);

			return valuePointers;
		}

		public override IntPtr[] GetValuePointers(int number)
		{
			return GetValuePointers(number, 0);
		}

		#endregion

		#region IDataControl members

		public override void ReleaseData(int number)
		{ // release data to a certain index in window
			// Releases the first number entries; zero is rejected here although the overload
			// taking a time accepts it.
			if (number > windowLength || number <= 0)
				throw new ArgumentOutOfRangeException("number", "Attempt to release invalid number of entries");

			// The consumed time becomes the time of the last released entry, at position number -
			// 1.
			int index = ConnecteeToDatabufferIndex(number - 1);
			long time;

			lock(databuffer) {
				time = timeAxis.IndexToTime(index);
				InternalReleaseData(number, time);
			}
		}

		public override void ReleaseData(int number, long time)
		{
			lock(databuffer) {
				if (number > windowLength || number < 0)
					throw new ArgumentOutOfRangeException("number", "Attempt to release invalid number of entries");
				if (time > databuffer.ActualTime)
					throw new ArgumentOutOfRangeException("time", "Time is outside valid interval");
				// Consumed time never moves backwards: an earlier time is raised to the current
				// consumedTime.
				if (time < consumedTime)
					time = consumedTime;

				InternalReleaseData(number, time);
			}
		}

		private void InternalReleaseData(int number, long time)
		{
			// Example: 10 entries, start 7, releasing 3 moves the start to 10, wrapped to 0, and
			// shortens the window by 3.
			int index = windowStartIndex + number;
			if (index >= cachedNumberOfEntries)
				index -= cachedNumberOfEntries;

			int oldWindowLength = windowLength;
			windowLength -= number;
			windowStartIndex = index;
			consumedTime = time;
			// The condition is recomputed with the shorter window and the new consumedTime before
			// the databuffer is told; the buffer receives the window length as it was before the
			// release.
			UpdateCondition();

			databuffer.ReleaseData(Id, oldWindowLength);
		}

		#endregion

		public void NewData(int number)
		{ // extended window
			// The window grows by number entries, and the client is notified only when
			// UpdateCondition returns true.
			windowLength += number;
			if (UpdateCondition()) {
				ClientEvents.NewData();
			}
		}

		public override long TimeThreshold
		{
			get { return timeThreshold; }
			set {
				// A new threshold recomputes the condition but never notifies the client;
				// notification only comes through NewData.
				timeThreshold = value;
				UpdateCondition();
			}
		}

		/// <summary>
		/// Consumers are not allowed to write to the DataBuffer and therefore this method is not allowed
		/// </summary>
		/// <param name="number">not used</param>
		public override void NewResult(int number)
		{
			string message = "Consumer with Id " + Id + " called NewResult";
			throw new System.InvalidOperationException(message);
		}
		/// <summary>
		/// Consumers are not allowed to write to the DataBuffer and therefore this method is not allowed
		/// </summary>
		/// <param name="number">not used</param>
		/// <param name="time">not used</param>
		public override void NewResult(int number, long time)
		{
			string message = "Consumer with Id " + Id + " called NewResult";
			throw new System.InvalidOperationException(message);
		}
	}
}
