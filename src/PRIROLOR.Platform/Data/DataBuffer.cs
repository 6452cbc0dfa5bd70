using System;
using System.Collections;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// A general purpose dataflow buffer.
	/// </summary>
	/// <remarks>
	/// <para>
	/// DataBuffer provides the following capabilities:
	/// </para>
	/// <list type="">
	/// <item><description>Methods for connection and disconnection of the single Producer (block transmitting new data downstream)
	/// as well as for connection and disconnection of one or many Consumers (blocks receiving data that is upstream from them)</description></item>
	/// <item><description>Signal buffers of type <see cref="IDataBufferSignal"/> with capability to send notification to the DataBuffer's 
	/// clients when some of its block has just written data to some of the signals.</description></item>
	///	<item><description>Capability to track elapsed time and to send notification to the clients when predetermined elapsed time increments are reached.</description></item>
	/// <item><description>The ability to count the number of consumers via the EndResult mechanism described below, and the ability to call back when all consumers have finished their operations on any particular data.</description></item>
	/// <item><description>A mechanism to remove signal data from the beginning of the DataBuffer when it has been used.</description></item>
	/// <item><description>The ability to handle any scalar or vector data type</description></item>
	/// </list>
	/// <para>
	/// The memory structures managed by a DataBuffer are to a large extent transparent to DataBuffer clients. This is achieved with the help
	/// of <see cref="TimeAxis"/>s that handle the mapping from time to index into the buffer and the wraparound at the end of the buffer
	/// (mapping actual index to buffer index). Each <see cref="Producer"/> and each <see cref="Consumer"/> have a timeaxis through which all
	/// access to the data buffer goes.
	/// </para>
	/// <para>
	/// The parallel functioning of Producer, Consumers and the DataBuffer itself is based on a model which involves the following basic
	/// operations that can be performed in any of the entities in the following order:
	/// </para>
	/// <list type="number">
	/// <item><description>GetValuePointers - in order to access data</description></item>
	/// <item><description>NewResult - publish new data for consumers or take notice that new data for the producer is available</description></item>
	/// 		<item><description>ReleaseData - to free up data space used.</description></item>
	/// </list>
	/// <para>
	/// This sequence is sort of natural, but not completely, so it should serve as a guideline rather than being literal truth.
	/// It is important to pay attention to how producers and consumers relate to the above scheme. Furthermore, to ensure that all consumers
	/// get their notification (events), not only at the same time, but before the producer, the following scheme is enforced:
	/// </para>
	/// <list type="number">
	/// <item><description>A Producer can always access all data available for consumers, and can thus always do NewResult
	/// (time window control is not enforced)</description></item>
	/// <item><description>The Producer is notified (by SpaceAvailable) by all consumers about how much data space they release - SpaceAvailable is called after the Producer is notified by all
	/// clients, and it is called only if all consumers (clients) allow for enough space.</description></item>
	/// </list>
	/// <para>
	/// DataBuffer is time centric, meaning that all operations must involve time correctly. 
	/// The proper usage of time in all operations is the primary suspect if improper results are obtained. 
	/// </para>
	/// </remarks>
	/// <threadsafety>
	/// To enable correct operations of the Databuffer ALL accesses to internal data must be synchronized.
	/// This can be done in at least to ways: using explicitly created shared locking objects, or by using the lock(this) statement
	/// As we need to lock both producer and consumer list operations use the standard method of locking the databuffer when accessing the lists.
	/// </threadsafety>
	public class DataBuffer : IDataConnect, IDisposable, IDataBufferDebug, IDataInitialize, ISignalOutput, IUpdateInterval
	{
		#region Logger
		private static Tools.Logger logger = Tools.Logger.Create(typeof(DataBuffer));
		#endregion

		/// <summary>
		/// Used to check whether the object has been disposed
		/// </summary>
		protected bool disposed = false;

		/// <summary>
		/// The signal group this DataBuffer gets its signals from.
		/// </summary>
		private IDataBufferSignalGroup signalGroup;

		/// <summary>
		/// The single producer (only one can exist at a time).
		/// </summary>
		private Producer producer;

		/// <summary>
		/// The list containing the consumers connected to this data buffer.
		/// </summary>
		private ArrayList consumers;

        /// <summary>
        /// The index
        /// </summary>
        private int currentIndex;

		/// <summary>
		/// The cached time to bookkeep the actual time of producer oper thus to control update rate.
		/// </summary>
		private long actualTime;
        
		/// <summary>
		/// The cached number of signals
		/// </summary>
		private long cachedSignalCount;

		/// <summary>
		/// The cached length of the data buffer - the number of entries/blocks the signals can contain, NOT the time length
		/// </summary>
		private int cachedNumberOfEntries;

		/// <summary>
		/// The desired update interval in ticks (100 nanosecs). This should be set by app or test classes
		/// </summary>
		private long updateInterval;

		/// <summary>
		/// The time of the previous update.
		/// </summary>
		private long lastUpdateTime;

		/// <summary>
		/// A collection containing all parameters that can be shown in a GUI
		/// </summary>
		private IParameterCollection signalParameters = new ParameterCollection();

		/// <summary>
		/// The scale factors to apply when transferring data to GUI representation
		/// </summary>
		private float[] scaleFactors;
		/// <summary>
		/// The offsets to apply when transferring data to GUI representation
		/// </summary>
		private float[] offsets;

		/// <summary>
		/// The unit strings to use in GUI representations
		/// 
		/// Typically set when a new descriptor is found
		/// </summary>
		private string[] units;

        /// <summary>
        /// A variable to help with IPP calls used in UpdateSignalOutputs
        /// </summary>
        SignalAnalysis.FunctionsImpl ipp = new SignalAnalysis.FunctionsImpl();

		/// <summary>
		/// For temporary storage whena ccessing signal
		/// </summary>
		private System.IntPtr[] tempVectors;

		/// <summary>
		/// The InterpretationDescriptor descriptors for the signals
		/// </summary>
		private InterpretationDescriptor[] signalDescriptors;
		/// <summary>
		/// The InterpretationDescriptor descriptor for the axis.
		/// </summary>
		private InterpretationDescriptor axisDescriptor;

		#region Constructors and initialization
		/// <summary>
		/// Parameterfree constructor for use with Initialize. 
		/// 
		/// Note that Initialize must be called before the object can do anything.
		/// </summary>
		public DataBuffer()
		{
		}

		/// <summary>
		/// Construct DataBuffer from ISignalGroup
		/// </summary>
		/// <param name="signalGroup">The signal group this ISignalBuffer will get its signals from</param>
		public DataBuffer(IDataBufferSignalGroup signalGroup)
		{
			// All setup happens in Initialize; the parameterless constructor leaves every field
			// unset until Initialize is called.
			Initialize(signalGroup);
		}

        /// <summary>
        /// Initialize the databuffer.
        /// </summary>
		public void Initialize(IDataBufferSignalGroup signalGroup)
		{
			// signalGroup must be set first, because CreateSignalOutputs reads the signal count,
			// dimensions and data type from it.
			this.signalGroup = signalGroup;
			// Create the parameters based on the signal group
			CreateSignalOutputs();

			// We don't want any general updates before the app says so.
			SetUpdateInterval(TimeSpan.FromDays(365));  // Don't count on it never being updated, but nearly

			// Nothing is ready yet
			producer = null;
			// Re-initializing drops any connected producer and consumers; nothing in this method
			// notifies them.
			consumers = new ArrayList();

			// Cache for fast and synchronized access
			cachedSignalCount = ((ICollection)((ISignalGroup)signalGroup).Signals).Count;
			// Cached so NewResult and the connect methods avoid calls on the group; only
			// Initialize refreshes these values.
			cachedNumberOfEntries = signalGroup.NumberOfEntries;
		}
		#endregion Constructors and initialization
		#region IDataConnect implementation

		/// <summary>
		/// Connect the data producer - also according to the IDataConnect interface.
		/// </summary>
		/// <param name="eventHandler">The object that is going to receive notifications from this databuffer</param>
		/// <returns>An IDataControl that must be use for all communication with the databuffer, including disconnection</returns>
		public IDataControl ConnectProducer(IEventHandler eventHandler)
		{
			// Producer and consumer ids come from one static counter, so an id is unique across
			// both kinds and across all buffers in the process.
			return ConnectProducer(eventHandler, IdGenerator.UniqueId);
		}

		/// <summary>
		/// Connect data consumer - also according to the IDataConnect interface
		/// 
		/// Will skip old data
		/// </summary>
		/// <param name="eventHandler">The object that is going to receive notifications from this databuffer</param>
		/// <returns>An IDataControl that must be use for all communication with the databuffer, including disconnection</returns>
		public IDataControl ConnectConsumer(IEventHandler eventHandler)
		{
			// By default old data is skipped: the new consumer starts with an empty window at the
			// current write position.
			return ConnectConsumer(eventHandler, true);
		}

		/// <summary>
		/// Connect data consumer - also according to the IDataConnect interface
		/// </summary>
		/// <param name="eventHandler">The object that is going to receive notifications from this databuffer</param>
		/// <param name="skipOldData">If set to true, the consumers time axis will be put at the current time of the
		///  producer, thus this consumer will be the only one allowed to access old data.</param>
		/// <returns>An IDataControl that must be use for all communication with the databuffer, including disconnection</returns>
		public IDataControl ConnectConsumer(IEventHandler eventHandler, bool skipOldData)
		{
			return ConnectConsumer(eventHandler, IdGenerator.UniqueId, skipOldData);
		}

		/// <summary>
		/// Disconnect. The only way the databuffer will allow us to disconnect is the found object.
		/// </summary>
		/// <param name="dataControl">The IDataControl retrieved at connect time</param>
		public void Disconnect(IDataControl dataControl)
		{
			// Dispatch is on the concrete type returned by the connect methods; any other
			// IDataControl throws.
			Producer producer = dataControl as Producer;
			if (producer != null)
			{
				DisconnectProducer(producer.Id);
				return;
			}
			Consumer consumer = dataControl as Consumer;
			if (consumer != null)
			{
				DisconnectConsumer(consumer.Id);
				return;
			}
			throw new InvalidOperationException("Attempt to disconnect an object that is not connected");
		}

		#endregion IDataConnect implementation

		/// <summary>
		/// Notification from producer that new data have been written.
		/// </summary>
		/// <param name="id">The id of the producer, can be used to identify and timecheck the producer</param>
		/// <param name="number">The number of new data</param>
		/// <param name="time">The time the new data refers to</param>
		/// <returns>True, if neecessary in this implementation, otherwise false</returns>
		public bool NewResult(long id, int number, long time)
		{
			// When reached from Producer.NewResult, the DataBuffer lock is held, so consumer
			// notifications and their client events also run inside that lock.
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("Id {0} ({1}) sent NewResult({2}, {3}) event", new object[] { id, IdToName(id), number, time });
			// There must have been a producer for this to work.
			Tools.Debug.Assert(producer != null && producer.Id == id);

			// Put data on the signals
			UpdateSignalOutputs(number, time);

			// Update clients about current time and index
			actualTime = time;

			// Notify data buffer about new data
			for (int s = 0; s < cachedSignalCount; ++s)
				((IDataBufferSignal)((ISignalGroup)signalGroup).Signals[s]).HasWritten(currentIndex, number);
			// currentIndex advances only after the outputs and signals have been told, because
			// both address the new block starting at the old currentIndex. The wrap subtracts
			// once, so number must not exceed NumberOfEntries. Example: 1000 entries, index 950
			// and 100 new give 50.
			currentIndex += number;
			if (currentIndex >= cachedNumberOfEntries)
				currentIndex -= cachedNumberOfEntries;

			// See if we can advance the time axis
			int consumerCount = consumers.Count;
			// With no consumer, nobody will release these entries, so the buffer's time axis
			// advances here directly; returning false tells the producer to keep its window
			// length.
			if( consumerCount == 0 )
			{
				signalGroup.DataBufferTimeAxis.AdvanceTime(number);
				return false;
			}
			// Each consumer's window start moves forward by number, in list order. Returning true
			// makes the producer shrink its window by the same amount until space comes back
			// through ReleaseData.
			for (int c = 0; c < consumerCount; ++c)
			{
				((Consumer)consumers[c]).NewData(number);
			}
			return true;
		}

		/// <summary>
		/// Notification from consumer or producer that it has ended use of the data (so it is now free to be removed unleass another consumer is using it)
		/// </summary>
		/// <param name="id">The id of the client releasing the data</param>
		/// <param name="oldWindowLength">The window length the client had before releasing</param>
		public void ReleaseData(long id, int oldWindowLength)
		{
			// Free data from time axis
			int max = 0;
			// Only the part of the released window that no remaining consumer still covers is
			// freed. Example: an old window of 300 with a largest remaining window of 200 frees
			// 100 entries; a remaining window of 300 or more frees nothing. The releasing consumer
			// must already be out of the list, or its own window counts toward the maximum.
			int n, consumerCount;
			for (consumerCount = consumers.Count, n = 0; n < consumerCount; ++n)
			{
				Consumer c = (Consumer)consumers[n];
				if (c.WindowLength > max)
					max = c.WindowLength;
			}
			int freeEntries = oldWindowLength > max ? oldWindowLength-max : 0;
			if (freeEntries > 0)
			{
				// Freed entries advance the shared time axis and are handed to the producer as
				// extra window length.
				signalGroup.DataBufferTimeAxis.AdvanceTime(freeEntries);
				// Notify producer about it (it may need the space)
				if (producer != null)
					producer.SpaceAvailable(freeEntries);
			}
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("Id {0} ({1}) called ReleaseData({2}), {3} entries freed", new object[] { id, IdToName(id), oldWindowLength, freeEntries });
		}

		/// <summary>
		/// The databuffer knows about time, and here it is. This can of course only be approximate, and reflect what the producer has reported as finished.
		/// </summary>
		public long ActualTime { get { return actualTime; } }

		/// <summary>
		/// Name of the databuffer, derived from the signal group.
		/// </summary>
		public string Name { get { return ((ISignalGroup)signalGroup).Name; } }

		/// <summary>
		/// DataType of the databuffer, derived from the signal group.
		/// </summary>
		public DataType DataType { get { return ((ISignalGroup)signalGroup).DataType; } }
		/// <summary>
		/// Dimensions of the databuffer, derived from the signal group.
		/// </summary>
		public int[] Dimensions { get { return ((ISignalGroup)signalGroup).Dimensions; } }
		/// <summary>
		/// Number of entries/block, derived from the signal group.
		/// </summary>
		public int NumberOfEntries { get { return cachedNumberOfEntries; } }
		/// <summary>
		/// BlockTime, derived from the signal group.
		/// </summary>
		public long PeriodTime { get { return ((ITimeAxis)signalGroup.DataBufferTimeAxis).PeriodTime; } }

		/// <summary>
		/// The signal group of the DataBuffer
		/// </summary>
		/// <remarks>
		/// Use with care.
		/// </remarks>
		public IDataBufferSignalGroup SignalGroup { get { return signalGroup; } }

		#region Producer per se

		private IDataControl ConnectProducer(IEventHandler clientEvents, long id)
		{
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("ConnectProducer by {0}, id {1}", new object[] { ((IEventHandlerConfigure)clientEvents).Name, id });

			// A second producer is rejected rather than replacing the first; the message names
			// both.
			lock (this)
			{
				// See if there already is a producer
				if (producer != null)
				{
					string str = "ConnectProducer call made by " + ((IEventHandlerConfigure)clientEvents).Name + ", id " + id + " will discard registered producer " +
						((IEventHandlerConfigure)producer.ClientEvents).Name + ", id " + producer.Id;
					throw new InvalidOperationException(str);
				}

				// Find the largest window length of any consumers
				int maxWindow = 0;
				foreach (Consumer con in consumers)
				{
					if (con.WindowLength > maxWindow)
						maxWindow = con.WindowLength;
				}

				// The producer gets every entry not held by the largest consumer window, starting
				// at the current write position. Example: 1000 entries and a largest consumer
				// window of 200 give a producer window of 800. The Producer constructor takes
				// (start index, length), so start is used as the length.
				int start = cachedNumberOfEntries - maxWindow; // Give the producer a window no coinciding with any consumer

				producer = new Producer(this, clientEvents, id, currentIndex, start);
				return producer;
			}
		}

		private void DisconnectProducer(long id)
		{
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("DisconnectProducer by id {0} ({1})", new object[] { id, IdToName(id) });
            
			// Throws when no producer is connected; the id is used only in trace and the message.
			if (producer == null)
			{
				string str = "DisconnectProducer by id " + id + " - currently there is no producer connected";
				throw new InvalidOperationException(str);
			}
			producer = null;
		}
		#endregion Producer per se

		/// <summary>
		/// Replace the consumes for this databuffer. 
		/// 
		/// Wndow start times will be remembered.
		/// Be careful
		/// </summary>
		/// <returns>The new dataControl</returns>
		public IDataControl SubstituteConsumer(IEventHandler clientEventsOld, IEventHandler clientEventsNew)
		{
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("SubstituteConsumer old: {0}, new: {1}", new object[] { clientEventsOld != null ? ((IEventHandlerConfigure)clientEventsOld).Name : "(null)", clientEventsNew != null ? ((IEventHandlerConfigure)clientEventsNew).Name : "(null)" });

			if (clientEventsOld == null)
				throw new ArgumentNullException("clientEventsOld", "May not be null");
			if (clientEventsNew == null)
				throw new ArgumentNullException("clientEventsNew", "May not be null");

			// The new client is checked against all consumers before anything is replaced, so a
			// failure leaves the list unchanged.
			lock (this)
			{
				// See if the new client is already connected - that must be an error
				for (int i = 0; i < consumers.Count; ++i)
				{
					if (((Consumer)consumers[i]).ClientEvents == clientEventsNew)
					{
						throw new InvalidOperationException("SubstituteConsumer - the new consumer (Name " + ((IEventHandlerConfigure)clientEventsNew).Name + ") is already connected");
					}
				}
				// Find the old consumer and replace it with its descendant
				for (int i = 0; i < consumers.Count; ++i)
				{
					if (((Consumer)consumers[i]).ClientEvents == clientEventsOld)
					{
						Consumer oldConsumer = (Consumer)consumers[i];
						// The replacement keeps the old window start and length but gets a fresh
						// id. It takes the same list slot, so notification order is kept.
						Consumer newConsumer = new Consumer(this, clientEventsNew, IdGenerator.UniqueId, oldConsumer.WindowStartIndex, oldConsumer.WindowLength);
						consumers[i] = newConsumer;
						return newConsumer;
					}
				}
			}
			// If we come this far, something is definitely wrong
			string str = "SubstituteConsumer - the old consumer (Name " + ((IEventHandlerConfigure)clientEventsOld).Name + ") is not connected";
			// Reached only when no consumer holds clientEventsOld.
			throw new InvalidOperationException(str);
		}

		#region Consumer per se
		
		/// <summary>
		/// Connect eventclient as datacConsumer
		/// </summary>
		/// <param name="clientEvents">The object that is going to receive notifications</param>
		/// <param name="id">An identifier that will accompany any notifications</param>
		/// <param name="skipOldData">Whether data that already exists should be left out of the consumers time-window</param>
		public IDataControl ConnectConsumer(IEventHandler clientEvents, long id, bool skipOldData)
		{
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("ConnectConsumer by {0}, id {1}", new object[] { ((IEventHandlerConfigure)clientEvents).Name, id });

			lock (this)
			{
				// See if this id is already used
				foreach (Consumer con in consumers)
				{
					// Duplicates are detected by event handler identity, not by id.
					if (con.ClientEvents == clientEvents)
					{
						string str = "ConnectConsumer - this consumer " + ((IEventHandlerConfigure)clientEvents).Name + " (id " + id + ") is already connected";
						throw new InvalidOperationException(str);
					}
				}

				// Without a producer, or with skipOldData, the window is empty (length 0) and
				// starts at the current write position.
				int windowStart = 0;
				int timeOffset = currentIndex;

				if( producer != null && !skipOldData )
				{
					// Otherwise the window covers every entry the producer does not own, ending at
					// the current write position. Example: 1000 entries, producer window 800 and
					// currentIndex 50 give length 200 and start (1000 + 50 - 200) % 1000 = 850,
					// that is entries 850..999 and 0..49. windowStart holds the length and
					// timeOffset the start, matching Connectee's (start, length) order.
					windowStart = cachedNumberOfEntries-producer.WindowLength;
					timeOffset = (cachedNumberOfEntries + currentIndex - windowStart)%cachedNumberOfEntries;
				}

				Consumer c = new Consumer(this, clientEvents, id, timeOffset, windowStart);
				consumers.Add(c);
				return c;
			}
		}

		/// <summary>
		/// Disconnect the consumer with the specified ID
		/// </summary>
		/// <param name="id">Connection id of consumer to disconnect</param>
		public void DisconnectConsumer(long id)
		{
			if (Tools.Debug.TraceVerbose)
				Tools.Debug.Trace("DisconnectConsumer by id {0} ({1})", new object[] { id, IdToName(id) });

			// Find the consumer and destroy it
			bool found = false;
			int Length = 0;
			lock (this)
			{
				for (int i = 0; i < consumers.Count; ++i)
				{
					if (((Consumer)consumers[i]).Id == id)
					{
						found = true;
						// The length is read before removal because ReleaseData needs the
						// departing window. Removal comes first so the maximum in ReleaseData
						// covers only the remaining consumers.
						Length = ((Consumer)consumers[i]).WindowLength;
						consumers.RemoveAt(i);
					} 
				}
				if( !found )
				{
					string str = "DisconnectConsumer - id " + id + " not connected";
					throw new InvalidOperationException(str);
				}
				// This runs inside the lock, so no consumer can connect between removal and
				// freeing.
				ReleaseData(id, Length); // To free up space as appropriate
			}
		}
		#endregion Consumer per se

		/// <summary>
		/// Get a direct pointer to the valuebuffer of a specific signal.
		/// </summary>
		/// <param name="signalNumber">The number of the signal requested</param>
		/// <param name="index">The buffer index index requested</param>
		/// <param name="number">The number of consecutive entries that are requested</param>
		/// <returns>A .NET IntPtr as the request is only to be as general as this</returns>
		/// <remarks>
		/// 	The databuffer has a non-interleaved memory structure, so when a signalnumber in conjunction
		/// 	with an index and a number of values is given, IPP calls are easily possible.
		/// </remarks>
		public IntPtr ValueReadPointer(int signalNumber, int index, int number)
		{
			// No window check is made here; Producer and Consumer check their own window before
			// asking for pointers.
			return ((IDataBufferSignal)((ISignalGroup)signalGroup).Signals[signalNumber]).GetReadPointer(index, number);
		}
		/// <summary>
		/// Get a direct pointer to the valuebuffer of a specific signal.
		/// </summary>
		/// <param name="signalNumber">The number of the signal requested</param>
		/// <param name="index">The buffer index index requested</param>
		/// <param name="number">The number of consecutive entries that are requested</param>
		/// <returns>A .NET IntPtr as the request is only to be as general as this</returns>
		/// <remarks>
		/// 	The databuffer has a non-interleaved memory structure, so when a signalnumber in conjunction
		/// 	with an index and a number of values is given, IPP calls are easily possible.
		/// </remarks>
		public IntPtr ValueWritePointer(int signalNumber, int index, int number)
		{
			return ((IDataBufferSignal)((ISignalGroup)signalGroup).Signals[signalNumber]).GetWritePointer(index, number);
		}
	
		/// <summary>
		/// A string version of the producer info in the databuffer
		/// </summary>
		/// <returns>The string representation</returns>
		public string ProducerAsString()
		{
			string str = "";
			lock (this)
			{
				if (producer == null)
				{
					str += "No producer registered\n";
				}
				else
				{
					str = str + "Producer: " + ((IEventHandlerConfigure)producer.ClientEvents).Name.PadLeft(12, ' ') + " (id = " + producer.Id + "), window = ";
					str += producer.WindowStartIndex;
					str += producer.WindowLength + " entries\n";
				}
			}
			return (str);
		}
		/// <summary>
		/// A string version of the consumers info in the databuffer
		/// </summary>
		/// <returns>The string representation</returns>
		public string ConsumersAsString()
		{
			string str = "";
			lock (this)
			{
				if (consumers.Count == 0)
				{
					str += "No consumers registered\n";
				}
				else
				{
					for (int i = 0; i < consumers.Count; ++i)
					{
						str = str + "Consumer: " + ((IEventHandlerConfigure)((Consumer)consumers[i]).ClientEvents).Name.PadLeft(12, ' ') + " (id = " + ((Consumer)consumers[i]).Id + "), window = ";
						str += ((Consumer)consumers[i]).WindowStartIndex;
						str += ((Consumer)consumers[i]).WindowLength + " entries\n";
					}
				}
			}
			return (str);
		}

		#region DataFlow IOutputProducer
		/// <summary>
		/// The parameter under this name
		/// </summary>
		public IParameterCollection SignalOutputParameters { get { return signalParameters; } }
		/// <summary>
		/// Index operator using signal name.
		/// </summary>
		public IParameter this[int signal] { get { return signalParameters[signal]; } }
		#endregion

		#region IUpdateInterval
		public int UpdateInterval
		{
			// The int form is scaled by a fixed factor into the stored interval, and the getter
			// divides by the same factor with integer truncation.
			get { return (int)(updateInterval/BKDateTime.OneMilliSecondAsTimeSpan); }
			set { updateInterval = ((long)value)*BKDateTime.OneMilliSecondAsTimeSpan; }
		}
		public void SetUpdateInterval(int updateInterval)
		{
			UpdateInterval = updateInterval;
		}
		public void SetUpdateInterval(long updateInterval)
		{
			// Stored unscaled, in the same unit that UpdateSignalOutputs compares against producer
			// time.
			this.updateInterval = updateInterval;
		}
		public void SetUpdateInterval(TimeSpan updateInterval)
		{
			// TimeSpan ticks are multiplied by a fixed factor. In unchecked code, products beyond
			// long.MaxValue wrap; the 365-day default from Initialize already comes to about
			// 7.3e18.
			this.updateInterval = updateInterval.Ticks*23121L;
		}
		#endregion Update interval

		internal void NewDataDescriptor(int dataBufferIndex, IDataDescriptor descriptor)
		{
			// Values are only stored here, and UpdateSignalOutputs applies them on its next run. A
			// descriptor has no visible effect until an update passes the interval check.
			// Parameter descriptors indexed beyond the signal count are ignored.
			if (descriptor.Category == DataDescriptorCategory.Signal && descriptor.Type == InterpretationDescriptor.DescriptorType
				&& descriptor.Index < ((ICollection)((ISignalGroup)signalGroup).Signals).Count )
			{
				InterpretationDescriptor iDesc = descriptor as InterpretationDescriptor;
				int idx = descriptor.Index;
				// Stored per signal index, so a later descriptor for the same signal overwrites
				// one not yet applied.
				signalDescriptors[idx] = iDesc;
				scaleFactors[idx] = iDesc.ScaleFactor;
				offsets[idx] = iDesc.Offset;
				units[idx] = iDesc.UnitString;

			}
			else if (descriptor.Category == DataDescriptorCategory.Axis && descriptor.Index == 0 && descriptor.Type == InterpretationDescriptor.DescriptorType)
			{
				// Axis descriptors are kept only for index 0.
				axisDescriptor = descriptor as InterpretationDescriptor;
			}
		}

		/// <summary>
		/// Create the signal outputs based on the sgnal group info
		/// </summary>
		private void CreateSignalOutputs()
		{
			// All per-signal arrays are sized by the signal count. Exactly one parameter is added
			// per signal, so signalParameters[i] always belongs to signal i.
			int signalCount = ((ICollection)((ISignalGroup)signalGroup).Signals).Count;

			this.scaleFactors = new float[signalCount];
			this.offsets = new float[signalCount];
			this.units = new string[signalCount];
			this.signalDescriptors = new InterpretationDescriptor[signalCount];
			this.tempVectors = new IntPtr[signalCount];

			this.signalParameters.Clear();
			for (int idx = 0; idx < signalCount; ++idx)
			{
				IParameter par;

				// Scale 1 and offset 0 leave values unchanged until a descriptor supplies others.
				scaleFactors[idx] = 1.0f;
				offsets[idx] = 0.0f;

				try
				{
					// The dimension count picks the parameter kind: rank 0 is a scalar and rank 1
					// a vector. Higher ranks get no real parameter.
					switch (((ISignalGroup)signalGroup).Dimensions.Length)
					{

					case 0:
						par = ParameterFactory.CreateScalarParameter("Signal" + idx.ToString(), ((ISignalGroup)signalGroup).DataType);
						par.Descriptors.Add(new InterpretationDescriptor(DataDescriptorCategory.Signal, 0, 0, PhysicalQuantityType.Voltage, ConversionType.Linear, 1, 0, 1));
						break;
					case 1:
						// This native scratch vector of Dimensions[0] elements is used only when a
						// vector must be scaled or offset.
						tempVectors[idx] = SignalAnalysis.Memory.Malloc(((ISignalGroup)signalGroup).DataType, ((ISignalGroup)signalGroup).Dimensions[0]);
						par = ParameterFactory.CreateVectorParameter("Signal" + idx.ToString(), ((ISignalGroup)signalGroup).DataType);
						par.AlwaysUpdate = true;
						par.Descriptors.Add(new InterpretationDescriptor(DataDescriptorCategory.Axis, 0, 0, PhysicalQuantityType.Time, ConversionType.Linear, 1, 0, 1));
						break;
					default:
						par = null; // We do not support multidim arrays yet
						break;
					}
				}
				catch (ArgumentOutOfRangeException)
				{
					par = null;
				}
				catch (NotSupportedException)
				{
					par = null;
				}
				// Unsupported ranks or types get an I32 placeholder named Dummy plus the index,
				// which keeps the index alignment.
				if (par == null)
				{
					par = ParameterFactory.CreateScalarParameter("Dummy" + idx.ToString(), DataType.Int);
				}
				signalParameters.Add(par);
				// Volts is the default unit; a unit from a descriptor replaces it at the next
				// output update.
				par.Unit = new Unit("V");
			}
		}
		/// <summary>
		/// Fill the signal outputs with the latest values
		/// </summary>
		/// <param name="number">Number of new (latest) values</param>
		/// <param name="time">Time corresponding to the latest value</param>
		private unsafe void UpdateSignalOutputs(int number, long time)
		{
			// Check that the last output is at least one interval behind
			if (time < lastUpdateTime + updateInterval || number <= 0)
				return;

			// Outputs update at most once per interval of producer time, and empty blocks never
			// publish. Example: with interval 100 and the last update at 1000, a block ending at
			// 1099 is skipped and one ending at 1100 is published.
			lastUpdateTime = time;

			for (int sig = 0; sig < cachedSignalCount; ++sig)
			{
				IParameter par = signalParameters[sig];
				if (par == null)
					continue;

				// A pending unit is applied once and then cleared to empty, so the Unit is rebuilt
				// only when a new descriptor arrives.
				if (units[sig] != null && units[sig].Length > 0)
				{
					par.Unit = new Unit(units[sig]);
					units[sig] = string.Empty;
				}

				// Only the last entry of the block just written is read. This relies on NewResult
				// not having advanced currentIndex yet.
				IntPtr src = ValueWritePointer(sig, currentIndex + number - 1, 1);

				if (((ISignalGroup)signalGroup).Dimensions.Length == 0)
				{
					// Scalar source and destination
					switch (((ISignalGroup)signalGroup).DataType)
					{
					case DataType.Double:
						// Scalar floats publish (raw + offset) * scale. Example: raw 2.0, offset
						// 0.5 and scale 10 give 25.0.
						par.ValueDouble = (*(double*)src + offsets[sig]) * scaleFactors[sig];
						break;
					case DataType.Float:
						par.ValueSingle = (*(float*)src + offsets[sig]) * scaleFactors[sig];
						break;
					case DataType.Int:
						// Integer values are published raw. Instead, a pending descriptor becomes
						// the parameter's first descriptor, once, and is then cleared.
						par.ValueInt32 = *(int*)src;
                        if (signalDescriptors[sig] != null)
                        {
                            par.Descriptors[0] = signalDescriptors[sig];
                            signalDescriptors[sig] = null;
                        }
						break;
					case DataType.Long:
						par.ValueInt64 = *(long*)src;
                        if (signalDescriptors[sig] != null)
                        {
                            par.Descriptors[0] = signalDescriptors[sig];
                            signalDescriptors[sig] = null;
                        }
                        break;
					case DataType.Short:
						par.ValueInt16 = *(short*)src;
                        if (signalDescriptors[sig] != null)
                        {
                            par.Descriptors[0] = signalDescriptors[sig];
                            signalDescriptors[sig] = null;
                        }
						break;
					}
				}
				else if (((ISignalGroup)signalGroup).Dimensions.Length == 1)
				{
					// Vector source and destination
					((IParameterLock)par).Lock(true);
					// The parameter stays locked while its array is overwritten, and the finally
					// unlocks it even if a copy throws.
					int length = ((ISignalGroup)signalGroup).Dimensions[0];
					try
					{
						switch (((ISignalGroup)signalGroup).DataType)
						{
						case DataType.Double:

							// The copy is direct when scale is 1 and offset 0. Otherwise the
							// scratch vector receives raw * scale + offset; for example, raw 2,
							// scale 10 and offset 0.5 give 20.5. Each branch then reassigns Value
							// to itself so the parameter registers the change.
							if (scaleFactors[sig] == 1.0F && offsets[sig] == 0.0F)
							{
								// Copies into the parameter's existing array in place, so that
								// array must hold at least Dimensions[0] elements.
								Marshal.Copy(src, ((IParameterVectorDouble)par).Value, 0, length);
							}
							else
							{
								IntPtr dest = tempVectors[sig];
								ipp.MulC_64f(src, scaleFactors[sig], dest, length);
								ipp.AddC_64f_I((double)offsets[sig], dest, length);
								Marshal.Copy(dest, ((IParameterVectorDouble)par).Value, 0, length);
							}
							((IParameterVectorDouble)par).Value = ((IParameterVectorDouble)par).Value;
							break;
						case DataType.Float:
							if (scaleFactors[sig] == 1.0F && offsets[sig] == 0.0F)
							{
								Marshal.Copy(src, ((IParameterVectorSingle)par).Value, 0, length);

							}
							else
							{
								IntPtr dest = tempVectors[sig];
								ipp.MulC_32f(src, scaleFactors[sig], dest, length);
                       
								ipp.AddC_32f_I(offsets[sig], dest, length);
								Marshal.Copy(dest, ((IParameterVectorSingle)par).Value, 0, length);
							}
							((IParameterVectorSingle)par).Value = ((IParameterVectorSingle)par).Value; // Signal that we have updated in a way GUI should be able to recognize
							break;

						case DataType.Int:
							if (signalDescriptors[sig] != null)
							{
								par.Descriptors[0] = signalDescriptors[sig];
								signalDescriptors[sig] = null;
							}
							Marshal.Copy(src, ((IParameterVectorInt32)par).Value, 0, length);
							((IParameterVectorInt32)par).Value = ((IParameterVectorInt32)par).Value;
							break;

						case DataType.Long:
							if (signalDescriptors[sig] != null)
							{
								par.Descriptors[0] = signalDescriptors[sig];
								signalDescriptors[sig] = null;
							}
							Marshal.Copy(src, ((IParameterVectorInt64)par).Value, 0, length);
							((IParameterVectorInt64)par).Value = ((IParameterVectorInt64)par).Value;
							break;

						case DataType.Short:
							if (signalDescriptors[sig] != null)
							{
								par.Descriptors[0] = signalDescriptors[sig];
								signalDescriptors[sig] = null;
							}
							Marshal.Copy(src, ((IParameterVectorInt16)par).Value, 0, length);
							((IParameterVectorInt16)par).Value = ((IParameterVectorInt16)par).Value;
							break;
						}
					}
					finally
					{
						((IParameterLock)par).Unlock(true);
					}
				}
			}
		}

		/// <summary>
		/// Find the name of a client from its id.
		/// </summary>
		/// <param name="id">The id of a connected client</param>
		/// <returns>The name of the object with that id, or a message that it is not registered</returns>
		protected string IdToName(long id)
		{
			// In this class it only feeds trace and message text.
			if (producer != null && producer.Id == id)
				return ((IEventHandlerConfigure)producer.ClientEvents).Name;
			foreach (Consumer c in consumers)
			{
				if (c.Id == id)
					return ((IEventHandlerConfigure)c.ClientEvents).Name;
			}
			return "(Not registered)";
		}

		#region Disposal and destruction
		/// <summary>
		/// Destructor
		/// </summary>
		~DataBuffer()
		{
			// The finalizer path leaves the signal buffers alone; they are managed objects.
			Dispose(false);
		}
		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			// Perform (only once) the disposal.
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Lock to avoid concurrency of operations on internal data in databuffer while
			// doing the disposal
			lock (this)
			{
				// The flag makes repeated calls no-ops. The group's signals are disposed here,
				// which affects every other holder of the signal group.
				if (!disposed)
				{
					// Release the signalbuffers
					if (disposing)
					{
						foreach (ISignal sig in ((ISignalGroup)signalGroup).Signals)
						{
							((IDisposable)sig).Dispose();
						}
					}

					disposed = true;
				}
			}
		}
		#endregion Disposal and destruction
	}
	// A class to make it easy to generate unique id numbers for each connectee
	internal class IdGenerator
	{
		/// <summary>
		/// Ids start at 1, so 0 is never handed out. The counter is static and shared by every
		/// DataBuffer.
		/// </summary>
		static private int id = 0;
		/// <summary>
		/// Get the next unique id
		/// </summary>
		static public int UniqueId
		{
			get
			{
				return ++id;
			}
		}
		private IdGenerator()
		{
		}
	}
}
