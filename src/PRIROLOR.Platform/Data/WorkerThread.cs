using System;
using System.Threading;

namespace PRIROLOR.Platform.Data 
{
	/// <summary>
	/// One thread of a WrappedScheduler. When idle it waits in the scheduler's worker queue; it
	/// runs a work item until the item reports nothing more to do, then takes the next queued
	/// work item, or goes back to the worker queue.
	/// </summary>
	public class WorkerThread 
	{
		private WrappedScheduler scheduler;
		private Thread thread;
		private AutoResetEvent wakeEvent = new AutoResetEvent(false);
		private IExecute work = null;
		private bool stop = false;

		public WorkerThread(WrappedScheduler scheduler, int priority, string name) 
		{
			this.scheduler = scheduler;
			this.thread = new Thread(new ThreadStart(Run));
			this.thread.Name = name;
			this.thread.IsBackground = true;
			this.thread.Priority = (ThreadPriority)priority;
			this.thread.Start();
		}

		public string Name 
		{
			get 
			{
				return this.thread.Name;
			}
		}

		/// <summary>
		/// Hands a work item to this (idle) thread. Called by the scheduler under its lock.
		/// </summary>
		public void Wake(IExecute execute) 
		{
			this.work = execute;
			this.wakeEvent.Set();
		}

		/// <summary>
		/// Ends the thread after the work item it runs, if any.
		/// </summary>
		public void Stop() 
		{
			lock (this.scheduler) 
			{
				this.stop = true;
			}
			this.wakeEvent.Set();
			if (Thread.CurrentThread != this.thread) 
			{
				this.thread.Join();
			}
		}

		private void Run() 
		{
			while (true) 
			{
				IExecute execute;
				lock (this.scheduler) 
				{
					if (this.stop) 
					{
						return;
					}
					if (this.work == null) 
					{
						if (this.scheduler.WorkItems.Count > 0) 
						{
							this.work = (IExecute)this.scheduler.WorkItems.Dequeue();
						} 
						else 
						{
							this.scheduler.Workers.Enqueue(this);
						}
					}
					execute = this.work;
				}
				if (execute == null) 
				{
					this.wakeEvent.WaitOne();
					continue;
				}
				if (Scheduler.Logger.TraceVerbose) 
				{
					Scheduler.Logger.Log("{0} executes", this.Name);
				}
				while (execute.Execute()) 
				{
				}
				lock (this.scheduler) 
				{
					this.work = null;
				}
			}
		}
	}
}
