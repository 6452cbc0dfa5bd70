using System.Collections;
using System.Threading;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Utility
{
	partial class Parameter
	{
		/// <summary>
		/// Queues AfterChange events for one parameter and delivers them when the scheduler calls
		/// Execute. The queue and executeRunning are guarded by the scheduler object's monitor.
		/// </summary>
		protected class EventRaiser : IExecute
		{
			private Parameter		param;
			private Queue			eventArgsQueue;
			private object			eventScheduler;
			private volatile bool	executeRunning;
			private AutoResetEvent	waitExecuteFinished;

			/// <summary>
			/// Actually fire the events for all parameter change events!
			/// </summary>
			public bool	Execute()
			{
				// Wait until previous execute cycle has finished
				bool	waitCycleFinish = true;
				// Waits for a running Execute to finish, so delivery cycles never overlap and
				// events keep their order.
				while (waitCycleFinish)
				{
					Monitor.Enter(this.eventScheduler);

					if (this.executeRunning)
					{
						Monitor.Exit(this.eventScheduler);

						this.waitExecuteFinished.WaitOne();
					}
					else
						waitCycleFinish = false;
				}

				// Mark that we are running an execute
				this.executeRunning = true;

				// Copy event args queue to a local variable
				Queue	tempQueue	= new Queue(eventArgsQueue);
				// Handlers run on a copy, outside the monitor, so new events can be queued
				// meanwhile.
				eventArgsQueue.Clear();

				Monitor.Exit(this.eventScheduler);

				bool	readyNeeded = false;
				try
				{
					// Dequeue all event args, and execute them
					while (tempQueue.Count > 0)
						this.param.OnAfterChangeDirect((ParameterEventArgs)tempQueue.Dequeue());
				}
				finally
				{
					Monitor.Enter(this.eventScheduler);

					// Put undelivered event args back ahead of newly queued ones
					if (tempQueue.Count > 0)
					{
						readyNeeded = eventArgsQueue.Count == 0;
						while (eventArgsQueue.Count > 0)
							tempQueue.Enqueue(eventArgsQueue.Dequeue());
						eventArgsQueue = tempQueue;
					}

					// Mark that we're done
					this.executeRunning = false;

					// Wakes a single Execute waiting for this cycle to end.
					this.waitExecuteFinished.Set();

					Monitor.Exit(this.eventScheduler);

					if (readyNeeded)
						((IScheduler)this.eventScheduler).Ready(this);
				}

				// Return false since we do not have a more specific scheduling
				return false;
			}

			/// <summary>
			/// Queue an additional parameter change event into our scheduler queue.
			/// </summary>
			public void		Add(ParameterEventArgs e)
			{
				// The scheduler is told only when the queue goes from empty to one event: three
				// events before Execute cause one Ready call.
				int			queueCount;

				Monitor.Enter(this.eventScheduler);
				try
				{
					// Get current queue count
					queueCount = this.eventArgsQueue.Count;

					// Insert event into our private queue
					this.eventArgsQueue.Enqueue(e);
				}
				finally
				{
					Monitor.Exit(this.eventScheduler);
				}

				// If this was the first event dispatched initiate Ready message
				if (queueCount == 0)
					((IScheduler)this.eventScheduler).Ready(this);
			}

			public EventRaiser(Parameter param, object eventScheduler)
			{
				// Store the Parameter reference
				this.param				= param;

				// Store the scheduler reference
				this.eventScheduler		= eventScheduler;

				// Create a new event args queue
				this.eventArgsQueue		= new Queue();

				// Create an event used to wait for completing of an execute call
				this.waitExecuteFinished	= new AutoResetEvent(false);
			}
		}
	}
}
