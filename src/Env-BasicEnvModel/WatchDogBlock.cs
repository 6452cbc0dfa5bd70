/*
 * Keeps the model's watchdog told that the thread which built this block is still alive. The
 * constructor records that thread's id and name. CommandHandler passes them to the watchdog on
 * each Timer2 compute tick, and Dispose removes that id from the watchdog again.
 */
using System;
using System.Threading;
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class WatchDogBlock:IDisposable
	{
		private Model localModel=null;
		private int threadID=0;
		protected bool disposed=false;
		private bool running=false;
		private string threadName="";
        /// <summary>
        /// Construct this on the thread the watchdog should track, since the id and name are taken
        /// from the current thread here.
        /// </summary>
        public WatchDogBlock(Model model)
		{
            if (model == null)
            {
                throw new ArgumentNullException("Model");
            }
			localModel=model;
			running=false;
			threadID=((IntPtr)PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.ThreadId).ToInt32();
			threadName=PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.Name;
		}
		/// <summary>
		/// Reset and Start set running and Stop clears it. The listed no-op commands are accepted
		/// silently, and any other value throws ArgumentOutOfRangeException.
		/// </summary>
		public void CommandHandler(CommandType command, object data)
		{
			switch(command)
			{
                case CommandType.Reset:
					running=true;
					break;
                case CommandType.Start:
					running=true;
					break;
                case CommandType.Stop:
					running=false;
					break;
                case CommandType.Compute:
					// For Compute, data must box a FrontendBase.Timers value. The signal goes out
					// on Timer2 whether or not running is set.
					if((FrontendBase.Timers)data==FrontendBase.Timers.Timer2)
					{
						if(running)
						{
							if(localModel!=null && localModel.WatchDog!=null)
							{
								localModel.WatchDog.Signal(threadID, threadName);
							}
						}
						else
						{
							if(localModel!=null && localModel.WatchDog!=null)
							{
								localModel.WatchDog.Signal(threadID, threadName);
							}
						}
					}
					break;
                case CommandType.BackErase:
                case CommandType.Continue:
                case CommandType.AxisDescriptor:
                case CommandType.None:
                case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod: case CommandType.ResetTotalPeriodEarlyWarning:
					break;
				default:
					throw new ArgumentOutOfRangeException("Watchdog: Unknown command:" + command);
			}
		}
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}
		~WatchDogBlock()
		{
			Dispose(false);
		}
		/// <summary>
		/// The lock and the disposed flag turn a second call into a no-op. The finalizer path skips
		/// the model entirely.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				if(!this.disposed)
				{
					if(disposing)
					{
						running=false;
						if(localModel!=null)
						{
							if(localModel.WatchDog!=null)
							{
								localModel.WatchDog.Remove(threadID);
							}
							localModel=null;
						}
					}
					this.disposed=true;
				}
			}
		}
	}
}
