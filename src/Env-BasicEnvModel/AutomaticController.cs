/*
 * Arms a timed measurement start from the model's active timer and, once the preset time is
 * reached, saves the data and powers the instrument off. The constructor copies the timer flag,
 * start time and preset time once. Start runs a worker thread that picks setup parameters by
 * template type, sleeps until about one second before the start time, and then issues
 * PauseContinue while every model user is held busy. PresetTimeReached starts a separate thread
 * that saves and then calls ShutdownInstrument in a finally block. Abort, called from another
 * thread, clears the model's active timer and stops the worker. The fields runTimer and
 * timerThreadId are shared between the caller's thread and these threads.
 */
using System;
using System.Threading;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class AutomaticController : IDisposable
	{

		#region Disposable functions
		private bool disposed = false;
		/// <summary>
		/// The finalizer only marks the object disposed; Stop, which joins the worker thread, runs
		/// only through Dispose().
		/// </summary>
		~AutomaticController()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Stop();
				}
				disposed = true;
			}
		}
		#endregion

		/// <summary>
		/// Only reached through a constructor that rejects a null model or a null Timers
		/// collection.
		/// </summary>
		private PRIROLOR.BasicEnv.Application.IModel model;

		/// <summary>
		/// These three values are copied from model.Timers in the constructor, so later changes to
		/// the model's timers are not seen by the worker thread.
		/// </summary>
		private DateTime startTime = DateTime.Now;
		private TimeSpan presetTime = new TimeSpan();
		private bool startTimer = false;

		private Thread autoStartThread = null;
		private bool runTimer = false;
		/// <summary>
		/// -1 means no thread id is recorded. The worker or the store thread sets it, and Abort
		/// compares it with the calling thread.
		/// </summary>
		private int timerThreadId = -1;

		public AutomaticController(PRIROLOR.BasicEnv.Application.IModel model)
		{
			if ((model == null) || (model.Timers == null))
			{
				throw new ArgumentNullException("Model -> Timers");
			}
			this.model = model;
			PRIROLOR.BasicEnv.Application.TimerControl tc = model.Timers;
			startTimer = tc.TimerStart;
			startTime = tc.ActiveTimerStartTime;
			presetTime = tc.ActiveTimerPresetTime;
		}

		/// <summary>
		/// A thread is created only when none is stored. The worker clears autoStartThread when it
		/// finishes, so a later Start launches a new one.
		/// </summary>
		public void Start()
		{
			if (autoStartThread == null)
			{
				autoStartThread = new Thread(new ThreadStart(AutomaticControllerFunction));
				autoStartThread.Name = "Automatic controller Thread";
				autoStartThread.Start();
			}
		}

		public bool RunByTimer
		{
			get
			{
				return runTimer;
			}
		}

		/// <summary>
		/// Waits up to 3000 ms for the worker and then aborts it. Any exception is swallowed, and
		/// the field is cleared in every case.
		/// </summary>
		public void Stop()
		{
			try
			{
				if (autoStartThread != null)
				{
					lock (autoStartThread)
					{
						if (!autoStartThread.Join(3000))
						{
							autoStartThread.Abort();
						}
					}
				}
			}
			catch
			{
			}
			finally
			{
				autoStartThread = null;
			}
		}

		/// <summary>
		/// The active timer is found and updated before the "Shutdown" command runs with
		/// "PowerOff".
		/// </summary>
		private void ShutdownInstrument()
		{
			model.Timers.FindFirstActiveTimer();
			model.Timers.Update();

			model.Commands["Shutdown"].Execute("PowerOff");
		}

		private void AutomaticControllerFunction()
		{
			try
			{
				timerThreadId = PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId();
				// The timer was not enabled at construction, so RunByTimer stays false and the
				// thread ends without starting anything.
				if (startTimer == false)
				{
					runTimer = false;
					return;
				}
				runTimer = true;

				string user = model.Timers[model.Timers.ActiveTimer].User;
				string template = model.Timers[model.Timers.ActiveTimer].UseTemplate;
				IPersistentDataTemplate template_model = model.PersistentData.Users[user].GetTemplateFromPath(template);

				// The four logging template types take the preset as TotalLoggingTimespan; every
				// other type uses PresetTimespan.
				if (template_model.TemplateTypeName == "LoggingSLM" ||
					template_model.TemplateTypeName == "LoggingCPB" ||
					template_model.TemplateTypeName == "EnhancedLoggingSLM" ||
					template_model.TemplateTypeName == "EnhancedLoggingCPB")
				{
					model.SetupParameters["TotalLoggingTimespan"].Enabled = true;
					model.SetupParameters["TotalLoggingTimespan"].Active = true;
					model.SetupParameters["TotalLoggingTimespan"].ValueTimeSpan = presetTime;
				}
				else
				{
					model.SetupParameters["PresetTimespan"].Enabled = true;
					model.SetupParameters["PresetTimespan"].Active = true;
					model.SetupParameters["PresetTimespan"].ValueTimeSpan = presetTime;
				}
				if (template_model.TemplateTypeName == "EnhancedLoggingSLM" ||
					template_model.TemplateTypeName == "EnhancedLoggingCPB")
				{
					model.SetupParameters["ContinuousLogging"].Value = false;
				}
				else
				{
					model.SetupParameters["StopMode"].Value = StopMode.Preset;
				}

				// Example: start at 10:00:00 and now 09:59:50 gives 10 s minus 1 s, so the thread
				// sleeps 9000 ms. If the start time has already passed, ms is at most zero and
				// there is no sleep.
				TimeSpan tms = startTime - DateTime.Now - TimeSpan.FromSeconds(1);
				int ms = (int)tms.TotalMilliseconds;
				if (ms > 0)
				{
					Thread.Sleep(ms);
				}

				// Abort or PresetTimeReached may clear runTimer while the thread sleeps; in that
				// case the measurement is not started.
				if (runTimer)
				{
					for (int user_index = 0; user_index < model.ModelUsers.Count; ++user_index)
					{
						model.ModelUsers[user_index].WaitBusy(true);
					}

					// The finally block releases every user even if PauseContinue throws.
					try
					{
						model.Commands["PauseContinue"].Execute();
					}
					finally
					{
						for (int user_index = 0; user_index < model.ModelUsers.Count; ++user_index)
						{
							model.ModelUsers[user_index].WaitBusy(false);
						}
					}
				}
			}
			finally
			{
				autoStartThread = null;
			}
		}

		/// <summary>
		/// Acts only when a timer thread is recorded and the timer is running, and only from a
		/// different thread, so Stop never waits on the thread that calls it.
		/// </summary>
		public void Abort()
		{
			if ((timerThreadId != -1) && (runTimer))
			{
				int currentThreadId = PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId();

				if (currentThreadId != timerThreadId)
				{
					runTimer = false;
					model.Timers.ActiveTimer = -1;
					model.Timers.ActiveTimerStartTime = DateTime.MinValue;
					timerThreadId = -1;
					Stop();
				}
			}
		}

		public void PresetTimeReached()
		{
			// -1 is the value Abort stores when no timer is active.
			if (model.Timers.ActiveTimer == -1)
			{
				return;
			}

			// within this function it should be prevented to boot-up again
			runTimer = false;

			// The save and shutdown run on their own thread, so the caller returns at once.
			Thread store_thread = new Thread(new ThreadStart(AutomaticStoreThread));
			store_thread.Name = "Automatic Store Thread";
			store_thread.Start();
		}

		private void AutomaticStoreThread()
		{
			try
			{
				timerThreadId = PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId();

				for (int user_index = 0; user_index < model.ModelUsers.Count; ++user_index)
				{
					model.ModelUsers[user_index].WaitBusy(true);
				}

				model.Commands["Save"].Execute(new object());

				for (int user_index = 0; user_index < model.ModelUsers.Count; ++user_index)
				{
					model.ModelUsers[user_index].WaitBusy(false);
				}
			}
			finally
			{
				// Runs even when saving throws, so the shutdown is always attempted.
				ShutdownInstrument();
			}
		}
	}
}
