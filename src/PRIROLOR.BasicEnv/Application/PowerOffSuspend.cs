/*
 * Turns power key presses into suspend, power-off or cancel decisions, and also handles system
 * suspend requests and a named exit event. The keypad side calls PowerOffSuspendStart and
 * PowerOffSuspendEnd. These only record a new state in the volatile statePowerOffSuspend under
 * lock(this) and signal eventPowerOffSuspend. The worker thread in PowerOffSuspendThreadProc does
 * all dialogs, countdown messages and state machine transitions. Initialize starts work only for
 * the primary model in Instrument mode; a second thread waits for the BasicEnvExit event and runs
 * the Shutdown command. Dispose sets the End state, wakes both threads and joins them.
 */
using System;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.Win32;
using Threading = System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
	internal class PowerOffSuspend : IDisposable
	{
		#region Constants

		/// <summary>
		/// The length of time in seconds that the on/off (application down) key has to be depressed before powering off the instrument
		/// </summary>
		public const float PowerOffKeyTime = 4F;
		/// <summary>
		/// The length of time in seconds that the on/off (application down) key has to be depressed before receiving the power key event
		/// </summary>
		public const float SuspendKeyTime = 0.5F;

		#endregion

		#region Fields

		/// <summary>
		/// Wakes the worker thread early when a key callback changes the state, or when Dispose
		/// sets End.
		/// </summary>
		private Threading.AutoResetEvent eventPowerOffSuspend;
		
		private Model model;

		/// <summary>
		/// Handle of the named BasicEnvExit event; it is waited on by ExitThread and signalled by
		/// Dispose to end that wait.
		/// </summary>
		private IntPtr exitHandle = IntPtr.Zero;

		/// <summary>
		/// Written by the key callbacks and by the worker thread; writes are done under lock(this)
		/// so a worker update does not overwrite a newer key event.
		/// </summary>
		private volatile PowerOffSuspendMode statePowerOffSuspend;

        private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread threadPowerOffSuspend;

		private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread exitThread;
		
		#endregion

		#region Constructors

		public PowerOffSuspend(Model model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model", "PowerOffSuspend constructor - the 'model' instance must not be 'null'");
			}
			this.model = model;
		}
		#endregion

		#region Destructor


		~PowerOffSuspend()
		{
			Dispose(false);
		}

		#endregion

		#region Methods

		#region Public

        /// <summary>
        /// Finalization does no work, because Dispose(false) only acts when disposing is true.
        /// </summary>
        public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		public void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (model.IsPrimaryModel)
				{
					if (BKOperatingSystem.IsType22x0)
					{
						BKPowerManager.RemovePowerStateChangeCallback(new BKPowerManager.PowerStateChangeCallback(this.PowerStateChange));
						BKPowerManager.RemoveSuspendRequestCallback(new BKPowerManager.SuspendRequestCallback(this.SuspendRequest));
					}
				}

				// Threads exist only if Initialize got past its primary model and Instrument mode
				// checks.
				if ((object)this.threadPowerOffSuspend != null)
				{
					lock (this)
					{
						// End must be set before either wake-up so that both the worker loop and
						// ExitThread see it and return instead of doing more work.
						this.statePowerOffSuspend = PowerOffSuspendMode.End;
					}

					this.eventPowerOffSuspend.Set();
					
					// Each join waits at most 5000 ms, so Dispose still finishes if a thread is
					// blocked, for example in a user dialog.
					this.threadPowerOffSuspend.Join(5000);
					
					Synchronisation.SetEvent(this.exitHandle);

					this.exitThread.Join(5000);
					this.exitThread = null;

					this.eventPowerOffSuspend.Close();
					this.eventPowerOffSuspend = null;

					this.threadPowerOffSuspend = null;
				}
			}
		}

		/// <summary>
		/// Throws on a second call; for a non-primary model or a mode other than Instrument it
		/// returns without creating the event, so PowerOffSuspendStart then does nothing.
		/// </summary>
		public void Initialize()
		{
			if ((object)this.threadPowerOffSuspend != null)
			{
				throw new InvalidOperationException("PowerOffSuspend.Initialize - PowerOff/Suspend has already been initialized");
			}
			
			if (!this.model.IsPrimaryModel)
			{
				return;
			}

			IParameter modeParam = this.model.SystemParameters["ModelMode"];

			if ((ModelMode) modeParam.Value != ModelMode.Instrument)
			{
				return;
			}


			if (BKOperatingSystem.IsType22x0)
			{
				BKPowerManager.AddPowerStateChangeCallback(new BKPowerManager.PowerStateChangeCallback(this.PowerStateChange));
				BKPowerManager.AddSuspendRequestCallback(new BKPowerManager.SuspendRequestCallback(this.SuspendRequest));
			}

			this.eventPowerOffSuspend = new Threading.AutoResetEvent(false);

			this.threadPowerOffSuspend = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new Threading.ThreadStart(this.PowerOffSuspendThreadProc));
			this.threadPowerOffSuspend.Name = "PowerOff/Suspend";

			this.threadPowerOffSuspend.Start();

			// Event created with manual reset and initial state both 0, i.e. auto-reset and
			// non-signalled, so each signal releases one wait in ExitThread.
			this.exitHandle = Synchronisation.CreateEvent(null, 0, 0, "BasicEnvExit");
			this.exitThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new Threading.ThreadStart(this.ExitThread));
			this.exitThread.Name = "Exit Event Monitor";

			this.exitThread.Start();
		}

		/// <summary>
		/// Called by the keypad manager when the power key is released. Signals the power off/suspend thread if a key press is being monitored
		/// </summary>
		public void PowerOffSuspendEnd()
		{
			if (!this.model.IsPrimaryModel)
			{
				return;
			}

			Model.LogMessage("PowerOffSuspend - Power key up, model state: '{0}'", this.model.StateMachine.CurrentState.ToString());
			lock (this)
			{
				// A release counts only while a press is being tracked; a key up in the None state
				// is ignored.
				if ((this.statePowerOffSuspend != PowerOffSuspendMode.PowerOffSuspendMonitor) && (this.statePowerOffSuspend != PowerOffSuspendMode.PowerOffSuspendStart))
				{
					return;
				}

				// Setting the state while the worker may be showing the timer dialog lets that
				// branch see the release and discard it.
				this.statePowerOffSuspend = PowerOffSuspendMode.PowerOffSuspendEnd;
				this.eventPowerOffSuspend.Set();
			}
		}

		/// <summary>
		/// Called by the keypad manager when the power key is pressed. Signals the power off/suspend thread
		/// </summary>
		public void PowerOffSuspendStart()
		{
			if (!this.model.IsPrimaryModel)
			{
				return;
			}

			Model.LogMessage("PowerOffSuspend - Power key down, model state: '{0}'", this.model.StateMachine.CurrentState.ToString());
			lock (this)
			{
				// Null when Initialize did no work or after Dispose; the press is then ignored.
				if (this.eventPowerOffSuspend == null)
				{
					return;
				}
				// Overwrites any current state, so pressing again during a countdown restarts it
				// from the new key-down time.
				this.statePowerOffSuspend = PowerOffSuspendMode.PowerOffSuspendStart;
				this.eventPowerOffSuspend.Set();
			}
		}

		#endregion

		#region Private

		/// <summary>
		/// Thread procedure function for the Power Off and Suspend processing
		/// </summary>
		private void PowerOffSuspendThreadProc()
		{
			PowerOffSuspendMode newState;

			PowerOffSuspendMode currentState;

			// System.Environment.TickCount is in milliseconds and wraps around. The elapsed values below
			// rely on int subtraction.
			int tickCountKeyDown = 0;

			int msgShownPowerOff = -1;
			int msgShownSuspend = -1;
			// Poll interval: 1000 ms while idle, and 100 ms while a press is monitored, so the
			// countdown message is refreshed about ten times per second.
			int sleepTime = 1000;

			this.statePowerOffSuspend = PowerOffSuspendMode.None;

			while (this.statePowerOffSuspend != PowerOffSuspendMode.End)
			{
				if (this.statePowerOffSuspend == PowerOffSuspendMode.None)
				{
					sleepTime = 1000;
				}
				this.eventPowerOffSuspend.WaitOne(sleepTime, false);

				// currentState is the snapshot used to detect, at the end of the pass, whether a
				// key callback changed the state meanwhile.
				newState = currentState = this.statePowerOffSuspend;

				switch (this.statePowerOffSuspend)
				{
				case PowerOffSuspendMode.End:
					return;

				case PowerOffSuspendMode.None:
					break;

				case PowerOffSuspendMode.PowerOffSuspendStart:
					Model.LogMessage("PowerOffSuspendThread - Power key down, model state: '{0}'", this.model.StateMachine.CurrentState.ToString());

					// Resetting both shown values to -1 forces the first monitor pass to show a
					// message, since no computed value can be -1 at that point.
					tickCountKeyDown = System.Environment.TickCount;
					msgShownSuspend = -1;
					msgShownPowerOff = -1;

					newState = PowerOffSuspendMode.PowerOffSuspendMonitor;
					sleepTime = 100;
					// Falls straight into the monitor case so the first countdown message appears
					// without waiting one more poll interval.
					goto case PowerOffSuspendMode.PowerOffSuspendMonitor;

				case PowerOffSuspendMode.PowerOffSuspendMonitor:
					Model.LogMessage("PowerOffSuspendThread - Power key monitor, model state: '{0}'", this.model.StateMachine.CurrentState.ToString());

					string message = null;

					// With an active timer, the countdown is replaced by a blocking OK/Cancel
					// query, and the key hold time no longer decides anything.
					if (this.model.Timers.FindFirstActiveTimer() != -1)
					{
						string dateTimeFormat = this.model.SystemParameters["DateTimeFormat"].Value.ToString();

						message = string.Format(this.model.Localization.GetString("GUI.TimerWarnings.PowerOffWithTimer"), this.model.Timers.ActiveTimerStartTime.ToString(dateTimeFormat));

						PopUpAnswer answer = this.model.QueryUser(message, PopUpButtons.OkAndCancel, PopUpSeverity.Information);
						if (answer == PopUpAnswer.Ok)
						{
							this.model.Timers.Update();

 							message = this.model.Localization.GetString("GUI.PowerOffSuspend.PoweringOff");
							this.model.ShowMessage(message, PopUpSeverity.Information);

                            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(250);

							newState = PowerOffSuspendMode.PowerOffSuspendEnd;
							this.model.StateMachine.DoTransition(ModelStateTransition.PowerOff);
						}
						else
						{
							this.model.Timers.ActiveTimer = -1;
							newState = PowerOffSuspendMode.None;
							lock (this)
							{
								// If the key was released while the query was open, the pending
								// PowerOffSuspendEnd is discarded so the cancel is not followed by
								// a second decision.
								if (this.statePowerOffSuspend == PowerOffSuspendMode.PowerOffSuspendEnd)
								{
									this.statePowerOffSuspend = PowerOffSuspendMode.None;
								}
							}
							this.model.StateMachine.DoTransition(ModelStateTransition.TurnOffNotConfirmed);
						}
					}
					else
					{
						// Example: held 1.2 s gives round(4 - 1.2) = 3 for power off and round(0.5
						// - 1.2) = -1 for suspend, so the PowerOffWait message with 3 is shown.
						float sleepTimeInSeconds = (System.Environment.TickCount - tickCountKeyDown) / 1000F;
						int newMsgShownPowerOff = (int)Math.Round(PowerOffSuspend.PowerOffKeyTime - sleepTimeInSeconds);
						int newMsgShownSuspend = (int)Math.Round(PowerOffSuspend.SuspendKeyTime - sleepTimeInSeconds);

						// A message is shown only when one of the rounded values changes, not on
						// every 100 ms poll.
						if ((newMsgShownPowerOff != msgShownPowerOff) || (newMsgShownSuspend != msgShownSuspend))
						{
							msgShownPowerOff = newMsgShownPowerOff;
							msgShownSuspend = newMsgShownSuspend;

							if (msgShownPowerOff <= 0)
							{
								message = this.model.Localization.GetString("GUI.PowerOffSuspend.PoweringOff");
							}
							else if (msgShownSuspend <= 0)
							{
								message = string.Format(this.model.Localization.GetString("GUI.PowerOffSuspend.PowerOffWait"), msgShownPowerOff);
							}
							else
							{
                                message = string.Format(this.model.Localization.GetString("GUI.PowerOffSuspend.StandByPowerOffWait"), msgShownSuspend, msgShownPowerOff);
							}

							this.model.ShowMessage(message, PopUpSeverity.Information);

							// Example: at 3.6 s held, round(0.4) = 0, so the instrument powers off
							// while the key is still held.
							if (msgShownPowerOff <= 0)
							{
                                PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(250);

								newState = PowerOffSuspendMode.PowerOffSuspendEnd;
								this.model.StateMachine.DoTransition(ModelStateTransition.PowerOff);
							}
						}
					}

					break;

				case PowerOffSuspendMode.PowerOffSuspendEnd:
					Model.LogMessage("PowerOffSuspendThread - Power key up, model state: '{0}'", this.model.StateMachine.CurrentState.ToString());

					// The release decision below uses the shown values from the last monitor pass;
					// the elapsed time only picks which cancel message is shown.
					float sleepTime1 = (System.Environment.TickCount - tickCountKeyDown) / 1000F;
					
					string message2 = null;

					bool powerOff = false;
					bool suspend = false;
					
					bool cancel = false;
					if (msgShownPowerOff <= 0)
					{
						message2 = this.model.Localization.GetString("GUI.PowerOffSuspend.PoweringOff");
						powerOff = true;
					}
					else if (msgShownSuspend <= 0)
					{
						message2 = this.model.Localization.GetString("GUI.PowerOffSuspend.StandBy");
						suspend = true;
					}
					else
					{
						// A release within 0.5 s is reported as a cancelled standby, and a longer
						// one as a cancelled power off.
						if (sleepTime1 <= 0.5F)
						{
							message2 = this.model.Localization.GetString("GUI.PowerOffSuspend.StandByCancelled");
						}
						else
						{
							message2 = this.model.Localization.GetString("GUI.PowerOffSuspend.PowerOffCancelled");
						}
						cancel = true;
					}

					this.model.ShowMessage(message2, PopUpSeverity.Information);

					newState = PowerOffSuspendMode.None;

					if(cancel)
					{
						this.model.StateMachine.DoTransition(ModelStateTransition.TurnOffNotConfirmed);
					}
					else if (suspend)
					{
							this.model.StateMachine.DoTransition(ModelStateTransition.Suspend);
					}
					else if (powerOff)
					{
						this.model.StateMachine.DoTransition(ModelStateTransition.PowerOff);
					}					
					else
					{
						this.model.StateMachine.DoTransition(ModelStateTransition.TurnOffNotConfirmed);
					}

					break;

				default:
					throw new InvalidOperationException(string.Format("PowerOffSuspend.PowerOffSuspendThreadProc - state: {0} not handled", this.statePowerOffSuspend.ToString()));
				}

				// The new state is written back only if no key callback changed it during this
				// pass, so a press or release arriving meanwhile is processed on the next loop.
				if (currentState != newState)
				{
					lock (this)
					{
						if (this.statePowerOffSuspend == currentState)
						{
							this.statePowerOffSuspend = newState;
						}
					}
					Model.LogMessage("PowerOffSuspendThread - state changed from: '{0}' to '{1}' (model state: '{2}')", currentState.ToString(), this.statePowerOffSuspend.ToString(), this.model.StateMachine.CurrentState.ToString());
				}
				else if (currentState != this.statePowerOffSuspend)
				{
					Model.LogMessage("PowerOffSuspendThread - external state changed from: '{0}' to '{1}' (model state: '{2}')", currentState.ToString(), this.statePowerOffSuspend.ToString(), this.model.StateMachine.CurrentState.ToString());
				}
			}
		}

		/// <summary>
		/// Registered with the power manager only on the IsType22x0 platform; it only logs.
		/// </summary>
		private void PowerStateChange(string newState)
		{
			Model.LogMessage("New power state: '{0}' - no action taken, model state: '{1}'", newState, this.model.StateMachine.CurrentState.ToString());
		}

		/// <summary>
		/// Suspend request from the power manager: it suspends only when TurnOffAfter is non-zero,
		/// no instrument is connected, and the template model (if any) confirms.
		/// </summary>
		private void SuspendRequest(int time)
		{
			double autoSuspendTime = 0d;
			string autoSuspendString = null;
			try
			{
				autoSuspendString = this.model.SystemParameters["TurnOffAfter"].ValueString;
				autoSuspendTime = double.Parse(autoSuspendString);
			}
			catch (Exception ex)
			{
				string message = Model.GetFullExceptionText(ex, null);
				Model.LogMessage("PowerOffSuspend.SuspendRequest - Invalid value of '{0}' parameter, value is: '{1}'{2}", "TurnOffAfter", autoSuspendString != null ? autoSuspendString : "<Null>", message != null ? "\r\n" + message : "");
				// An unreadable TurnOffAfter value is logged and treated as 0, which means the
				// request is answered with simulated activity instead of a suspend.
				autoSuspendTime = 0d;
			}


			bool instrumentConnected = this.model.SystemParameters["InstrumentConnected"].ValueBoolean;
			if (autoSuspendTime == 0 || instrumentConnected)
			{
				BKPowerManager.SimulateSystemActivity();
				return;
			}

			ITemplateModel tm = this.model.TemplateModel;
			bool noActiveDevice = false;
			// With no template model, the suspend goes ahead without confirmation.
			if ((tm == null) || tm.ConfirmChange(ConfirmedChange.AutoSuspend, ref noActiveDevice))
			{
				this.model.StateMachine.DoTransition(ModelStateTransition.Suspend);
			}
			else
			{
				BKPowerManager.SimulateSystemActivity();
			}
		}

		/// <summary>
		/// Blocks with no timeout on the named exit event; each signal while not in End disables
		/// the watchdog and runs the Shutdown command with "Exit", and Dispose's signal after End
		/// lets the loop exit.
		/// </summary>
		private void ExitThread()
		{
			while (this.statePowerOffSuspend != PowerOffSuspendMode.End)
			{
				Synchronisation.WaitForSingleObject(this.exitHandle, -1);

				if (this.statePowerOffSuspend != PowerOffSuspendMode.End)
				{
					Model.LogMessage("Exit notification received");

					WatchdogWrapper.WatchDogControllerDisableWatchDog();
					
					this.model.Commands["Shutdown"].Execute("Exit");		
				}
			}
		}

		#endregion

		#endregion

		#region Nested Types

		private enum PowerOffSuspendMode
		{
			/// <summary>Initial value</summary>
			None,
			/// <summary>Exit thread</summary>
			End,
			/// <summary>Power key has been pressed first time</summary>
			PowerOffSuspendStart,
			/// <summary>Power key pressed longer than required not powering off, or power off/suspend confirmation dialog box shown, showing key pressed count down message</summary>
			PowerOffSuspendMonitor,
			/// <summary>Power key has been released first time</summary>
			PowerOffSuspendEnd
		}

		#endregion
	}
}
