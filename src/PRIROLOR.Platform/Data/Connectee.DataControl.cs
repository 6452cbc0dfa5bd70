using System;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Abstract super class for Producer and Consumer.
	/// </summary>
	internal abstract partial class Connectee : IDataControl
	{
		/// <summary>
		/// The DataBuffer we are connected to.
		/// </summary>
		protected DataBuffer databuffer;
		/// <summary>
		/// The clients eventhandler
		/// </summary>
		private IEventHandler clientEvents;
		private long id;
		/// <summary>
		/// Our window relative to the DataBuffer - its start.
		/// </summary>
		protected int windowStartIndex;
		/// <summary>
		/// Length of our window onto the data buffer.
		/// Used by the databuffer to move data that are no longer be used
		/// </summary>
		protected int windowLength;
		private long windowTimeThreshold = long.MinValue;

		/// <summary>
		/// Our tiem axis TimeAxis
		/// </summary>
		protected TimeAxis timeAxis;
		/// <summary>
		/// Size of buffer. We cache it to save two invocations using virtual functiosn per call to GetValuePointers.
		/// </summary>
		protected int cachedNumberOfEntries;
		/// <summary>
		/// Preallocated array to avoid allocation in GetValuePointers
		/// </summary>
		protected IntPtr[] valuePointers;
		/// <summary>
		/// The number of signals in the databuffer, cached to avoid virtual function calls
		/// </summary>
		protected int cachedSignalCount;

		/// <summary>
		/// Construct new connectee from data
		/// </summary>
		internal Connectee(DataBuffer databuffer, IEventHandler clientEvents, long id, int windowStartIndex, int windowLength)
		{
			this.databuffer = databuffer;
			this.clientEvents = clientEvents;
			this.id = id;
			this.windowStartIndex = windowStartIndex;
			this.windowLength = windowLength;
			// The time axis is derived from the shared buffer axis, offset by the window start
			// given here.
			this.timeAxis = databuffer.SignalGroup.DataBufferTimeAxis.DeriveTimeAxis(windowStartIndex);
			this.cachedNumberOfEntries = databuffer.NumberOfEntries;
			this.cachedSignalCount = databuffer.Dimensions.Length;
			this.valuePointers = new IntPtr[databuffer.Dimensions.Length];
		}

		#region IDataControl
		// Virtuals
		/// <summary>
		/// </summary>
		/// <param name="signalNumber">The signal number requested, which is the signal to which time has be calculated as well.</param>
		/// <param name="number">number of contiguous signalNumber samples requested</param>
		/// <param name="time">the indexing value.</param>
		/// <returns>An IntPtr to the actual data</returns>
		public abstract IntPtr GetValuePointer(int signalNumber, int number, long time);
		public abstract IntPtr GetValuePointer(int signalNumber, int number, int connecteeIndex);

		public abstract IntPtr GetValuePointer(int signalNumber, int number);
		public abstract IntPtr[] GetValuePointers(int number, long time);
		public abstract IntPtr[] GetValuePointers(int number, int connecteeIndex);
		public abstract IntPtr[] GetValuePointers(int number);

		public abstract void ReleaseData(int number);
		public abstract void ReleaseData(int number, long time);

		public abstract long TimeThreshold { get; set; }

		public long ActualTime
		{
			get
			{
				// ActualTime and TimeStart both give the time of the current window start.
				return timeAxis.IndexToTime(windowStartIndex);
			}
		}

		public long TimeStart
		{
			get
			{
				return timeAxis.IndexToTime(windowStartIndex);
			}
		}
		public long Time(int number)
		{
			// Gives the time of the entry that lies number positions past the window start.
			return timeAxis.IndexToTime(windowStartIndex + number);
		}

		public TimeAxis DataBufferTimeAxis { get { return timeAxis; } }
		/// <summary>
		/// Common to all subclasses
		/// </summary>
		public long Id { get { return id; } }

		/// <summary>
		/// Common to all, as we do not implement NewResult, only the Producer does.
		/// </summary>
		/// <param name="number">The number of results</param>
		/// <exception cref="InvalidOperationException">
		/// Thrown when any consumer (or anyone not registered as a producer) 
		/// attempts to call this method.
		/// </exception>
		public virtual void NewResult(int number)
		{
			// Must be implemented by Producer
			string str = "Attempt to report new result by consumer, id " + Id;
			// Consumers inherit these throwing versions; Producer overrides NewResult.
			throw new InvalidOperationException(str);
		}
		/// <summary>
		/// see above
		/// </summary>
		/// <param name="number"></param>
		/// <param name="time"></param>
		/// <exception cref="InvalidOperationException">
		/// Thrown when any consumer (or anyone not registered as a producer) 
		/// attempts to call this method.
		/// </exception>
		public virtual void NewResult(int number, long time)
		{
			// Must be implemented by Producer
			string str = "Attempt to report new result by consumer, id " + Id;
			throw new InvalidOperationException(str);
		}
		#endregion IDataControl
		#region internals

		/// <summary>
		/// The slots in the dataBuffer correspond to a big cyclic array, but our windows must not do that.
		/// These functions help us get back and forth from one representation to the other.
		/// </summary>
		/// <param name="c">index in connectee coordinates</param>
		/// <returns>index in data buffer coordinates</returns>
		protected int ConnecteeToDatabufferIndex(int c)
		{
			// Wraps once, so c must be below NumberOfEntries. Example: 1000 entries, start 900 and
			// c 150 give 50.
			int r = c + windowStartIndex;
			if (r >= cachedNumberOfEntries)
				r -= cachedNumberOfEntries;
			return r;
		}

		/// <summary>
		/// The slots in the dataBuffer correspond to a big cyclic array, but our windows must not do that.
		/// These functions help us get back and forth from one representation to the other.
		/// 
		/// </summary>
		/// <param name="d">index in data buffer coordinates</param>
		/// <returns>index in connectee coordinates</returns>
		protected int DatabufferToConnecteeIndex(int d)
		{
			// Inverse of the mapping above. Example: 1000 entries, start 900 and d 50 give 150. d
			// must lie in 0..NumberOfEntries-1.
			int r = d - windowStartIndex;
			if (r < 0)
				r += cachedNumberOfEntries;
			return r;
		}

		#endregion internals
	}
}
