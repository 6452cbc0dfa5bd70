/*
 * Runs work items on a fixed pool of WorkerThread objects: Ready hands each item straight to an
 * idle worker waiting in the worker queue, or otherwise queues the item. Both queues are guarded
 * by locking this instance and are exposed through WorkItems and Workers.
 */
using System;
using System.Collections;


namespace PRIROLOR.Platform.Data 
{
	public class WrappedScheduler : IScheduler, IDisposable 
	{
		private Queue workItemQueue;
		private Queue workerThreadQueue;
		private int noOfThreads;
		internal WorkerThread[] myThreads;
	
		public WrappedScheduler(int noOfThreads, int priority, string name) 
		{
			this.workItemQueue = new Queue();
			this.workerThreadQueue = new Queue();
			// Counts below one fall back to four, so passing 0 with the name "io" creates threads
			// named io0 to io3.
			if (noOfThreads < 1) 
			{
				noOfThreads = 4;
			}
			this.noOfThreads = noOfThreads;
			this.myThreads = new WorkerThread[noOfThreads];
			for (int i = 0; i < noOfThreads; i++) 
			{
				this.myThreads[i] = new WorkerThread(this, priority, name + i.ToString());
			}
		}

		public void Dispose() 
		{
			if (Scheduler.Logger.TraceVerbose) 
			{
				Scheduler.Logger.Log("WrappedScheduler.Dispose() called");
			}
			this.Dispose(true);
		}

		private void Dispose(bool suppressFinalize) 
		{
			int index;
			for (index = 0; index < this.noOfThreads; index++) 
			{
				// Every thread is stopped before the pending items are cleared, and items still
				// queued are discarded rather than run.
				this.myThreads[index].Stop();
			}
			lock (this)
			{
				this.workItemQueue.Clear();
			}
			if (suppressFinalize)
			{
				GC.SuppressFinalize(this);
			}
		}
    
		public void Ready(IExecute execute) 
		{
			lock (this) 
			{
				// A dequeued worker leaves the idle queue, so each idle worker is woken for at
				// most one item here.
				if (this.workerThreadQueue.Count > 0) 
				{
					WorkerThread workerThread = this.workerThreadQueue.Dequeue() as WorkerThread;
					if (Scheduler.Logger.TraceVerbose) 
					{
						Scheduler.Logger.Log("Scheduler.Ready(), wake-up {0}", workerThread.Name);
					}
					workerThread.Wake(execute);
				} 
				else 
				{
					if (Scheduler.Logger.TraceVerbose) 
					{
						Scheduler.Logger.Log("Scheduler.Ready(), Queuing work item");
					}
					this.workItemQueue.Enqueue(execute);
				}
			}
		}

		public Queue WorkItems 
		{
			get 
			{
				return this.workItemQueue;
			}
		}

		public Queue Workers 
		{
			get 
			{
				return this.workerThreadQueue;
			}
		}
	}
}
