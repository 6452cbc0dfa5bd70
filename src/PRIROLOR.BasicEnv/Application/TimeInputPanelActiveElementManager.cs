#region Namespaces

using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
#endregion

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// ActiveElementManager for the TimeInputPanel
	/// as they use the spinning mechanic
	/// </summary>
	public class TimeInputPanelActiveElementManager: ActiveElementManager
	{
		#region Fields
		/// <summary> The thread handling spinning </summary>
		private Thread spinnerThread;
		/// <summary> Determines when to spin the selected digit </summary>
		private bool spin = false;
		/// <summary> Determines if you spin up or down </summary>
		private bool spinUp;
		/// <summary> Run the thread when true </summary>
		private bool runThread = false;
		/// <summary> 
		/// Is set to false when pressing the up/down key
		/// and is set to true if a spin occurs.
		/// When this is still false on key release, the key event handler must spin an item at least once
		/// </summary>
		private bool hasSpinned = false;
		/// <summary>
		/// Used to determine whether the thread has stopped running.
		/// needed for stopping and restarting
		/// </summary>
		private bool spinThreadEnded = false;
		/// <summary>
		/// The panel using the active element manager
		/// </summary>
		CppDigitalInputPanel panel;
		#endregion Fields

		#region Initialization
		/// <summary>
		/// Initializes class with parameters given contructor.
		/// </summary>
		/// <param name="panel">The panel containing the active elements</param>
		/// <param name="form">The form on which the panel is placed</param>
		/// <param name="noOfRows">The number of rows in the panel</param>
		/// <param name="noOfColumns">The number of columns in the panel</param>
		public TimeInputPanelActiveElementManager(CppDigitalInputPanel panel,DynamicForm form, int noOfRows, int noOfColumns)
			: base(panel.CppControls, form, noOfRows, noOfColumns)

		{
			// The base constructor has already run before panel is assigned, so panel must not be
			// used by code that the base constructor reaches.
			this.panel = panel;
		}
		#endregion Initialization

		#region Dispose
		/// <summary>
		/// called when the instance is being disposed.
		/// Ensure that threads are stopped first, before Disposing
		/// those attributes
		/// </summary>
		/// <param name="disposing">true : The method have been called directly or indirectly by a user's code.<br />
		/// false : This method have been called by the runtime from inside the finalizer and shouldn't be referenced
		/// other objects in the Application Domain.<br />
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The lock is the same one ReceiveKeyUp holds. A key release therefore cannot spin the
			// panel while disposal is tearing the manager down, and disposed is checked there.
			if (!disposed)
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
							if (runThread)
							{
								runThread = false;
								//block until thread is stopped.
								while (!spinThreadEnded)
								{
									// This busy wait ends only when the Spin loop sees runThread
									// set to false and sets spinThreadEnded; the wait is in steps
									// of up to one spin period.
									Thread.Sleep(100);										// wait until spinning has ended before returning
								}
							}
						}
					}
				}
				finally
				{
					// This is in finally so that the base cleanup still runs if the wait above
					// throws.
					base.Dispose(disposing);
				}
			}
		}
		#endregion Dispose

		#region Starting/Stopping
		/// <summary>
		/// Startup, starts a thread and sets attributes accordingly
		/// </summary>
		private void StartThread()
		{
			// The spin flags are reset before the thread is created, because the new thread reads
			// them straight away.
			panel.FirstDigits();						// Initially set the first digit as the selected for each number
			spin		= false;		// Do not spin
			spinUp		= true;			// determines the direction in case of spinning
			runThread	= true;		// Allows the thread to continue to run. When this one is set to fals, the thread must stop
			hasSpinned  = false;	// Needed to check up/down key was pressed before was released imidiately
			spinThreadEnded	= false;	// Indicated whether the thread has completed or not

			spinnerThread = new Thread(new System.Threading.ThreadStart(Spin));						//set up a "Spin" thread
			spinnerThread.Name = "Act.Elem.Spin";
			spinnerThread.Start();		
		}
		/// <summary>
		/// Stops the spinner thread.
		/// </summary>
		private void StopThread()
		{
			runThread = false;				
			//block until thread is stopped.
			while (!spinThreadEnded)
			{
				Thread.Sleep(100);										// wait until spinning has ended before returning
			}
		}
		/// <summary>
		/// Set the running status of the ActiveElementManager to on
		/// and starts the spinner thread and the handling of the events
		/// </summary>
		public override void Start()
		{
			// The thread is started before the base Start so that spinning is ready before key
			// events arrive. Resume repeats this because Suspend stopped the thread.
			StartThread();
			base.Start();
		}
		/// <summary>
		/// Set the running status of the ActiveElementManager to on
		/// and starts the spinner thread and the handling of the events
		/// </summary>
		protected override void Resume()
		{
			StartThread();
			base.Resume();
		}
		/// <summary>
		/// Set the running status of the ActiveElementManager to off
		/// so that it doesn't respond to key events
		/// and remove the form event handlers
		/// </summary>
		public override void Stop()
		{
			// The thread is stopped and joined before key handling is removed, so no spin can
			// happen after Stop returns.
			StopThread();
			base.Stop();
		}
		/// <summary>
		/// Set the running status of the ActiveElementManager to off
		/// so that it doesn't respond to key events
		/// and remove the form event handlers
		/// </summary>
		protected override void Suspend()
		{
			StopThread();
			base.Suspend();
		}
		#endregion Starting/Stopping

		#region MethodsForSpinning
		/// <summary>
		/// Spins the active control once
		/// </summary>
		private void SpinOnce()
		{
			// currentActive is passed as an index into the panel. This assumes the panel numbers
			// its digits in the same order as the base manager's flattened control list.
			panel.Spin(currentActive, spinUp);
			hasSpinned = true;
		}

		/// <summary>
		/// Thread routine, which performs the spin.
		/// </summary>
		private void Spin()
		{
			while (runThread)
			{
				// While a key is held, the digit is stepped about once every 100 ms. The first
				// step can come up to 100 ms after the key press.
				if (spin) //spin for each 100 millisecond
				{
					SpinOnce();
				}
				Thread.Sleep(100);
			}
			spinThreadEnded = true;
		}
		#endregion MethodsForSpinning

		#region event and key handling
		/// <summary>
		/// Handles all key down events. Triggered by pressing a combination
		/// of keys that results in activating this method.
		/// </summary>
		/// <param name="sender">Object invoking the event.</param>
		/// <param name="e">Argument used for passing data related to key activated.</param>
		protected override void ReceiveKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Only Left and Right go to base navigation. Up and Down become spin requests, and the
			// key is not forwarded to the active control.
			switch (e.KeyData)
			{
				case System.Windows.Forms.Keys.Left:
					base.ReceiveKeyDown(sender,e);
					panel.FirstDigits();
					break;
				case System.Windows.Forms.Keys.Right:
					base.ReceiveKeyDown(sender,e);
					panel.FirstDigits();
					break;
				case System.Windows.Forms.Keys.Down:
					// hasSpinned is cleared on each press so that a quick tap, released before the
					// thread has spun even once, still changes the digit once on key up.
					hasSpinned = false;
					spinUp	= false;
					spin	= true;
					break;
				case System.Windows.Forms.Keys.Up:
					hasSpinned = false;
					spinUp	= true;
					spin	= true;
					break;
				case System.Windows.Forms.Keys.Return:
					if (panel.TimeSuffix.IsActive)
					{
						Return();
					}
					else
					{
						// Enter confirms and closes the panel unless the time suffix is
						// highlighted; in that case it activates the suffix.
						panel.Close(true);
					}
					break;
			}
		}
		/// <summary>
		/// Handles all key up events. Triggered by releasing a combination
		/// of keys that results in activating this method.
		/// </summary>
		/// <param name="sender">Object invoking the event.</param>
		/// <param name="e">Argument used for passing data related to key activated.</param>
		protected override void ReceiveKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case System.Windows.Forms.Keys.Up:
					// Spinning is stopped before the tap check, so the thread starts no new spin
					// while the lock is held.
					spin = false;
					lock (this)
					{
						// The disposed check prevents a key release that arrives during or after
						// disposal from spinning a panel that is being torn down.
						if (!disposed && !hasSpinned) //if the key has been released without the thread 'handling the key down'
						{							
							SpinOnce();
						}
					}
					break;
				case System.Windows.Forms.Keys.Down:
					spin = false;
					lock (this)
					{
						if (!disposed && !hasSpinned) //if the key has been released without the thread 'handling the key down'
						{							
							SpinOnce();
						}
					}
					break;
			}
		}
		#endregion event and key handling
	}
}
