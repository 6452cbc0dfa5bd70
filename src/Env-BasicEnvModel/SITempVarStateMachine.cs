/*
 * Models the measurement's control cycle as a table-driven state machine that starts in STOPPED.
 * The constructor registers the states and, for each supported (state, transition) pair, a target
 * state and a Do* handler. Registration comes first, then AllowNullTransitions, then Start. When a
 * registered transition is taken, its handler wraps one StateOutputs value in TransitionArgs and
 * raises MeasurementControl, so subscribers act on outputs rather than on states.
 */
using PRIROLOR.Platform.Utility.StateMachine;
using PRIROLOR.Platform.Data;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// SITempVarStateMachine contains the states of the intensity measurement and handles transitions between the states.
	/// </summary>
	public class SITempVarStateMachine : SIStateMachine
	{
		// States
		private const int PAUSED = 0;
		/// <summary>
		/// The state values need not be contiguous. They serve as keys for RegisterState and
		/// RegisterTransition, and Running compares CurrentState with RUNNING.
		/// </summary>
		private const int RUNNING = 1;
		private const int STORED = 6;
		private const int STOPPED = 7;
		private const int STORE_PENDING = 8;
		private const int PRESET_TIMEOUT = 10;
		private const int AUTORANGING = 11;

		// Transitions
		private const int TRN_START_NEW = 0;
		/// <summary>
		/// One input can mean different things in different states. For example, TRN_PAUSE takes
		/// PAUSED to RUNNING but takes RUNNING to PAUSED.
		/// </summary>
		private const int TRN_STOP = 1;
		private const int TRN_PAUSE = 2;
		private const int TRN_RESET = 4;
		private const int TRN_STORE = 6;
		private const int TRN_PRESET_PAUSE = 7;
		private const int TRN_CANCEL_STORE = 8;
		private const int TRN_START_STORE = 9;
		private const int TRN_PRESETTIMEREACHED = 11;
		private const int TRN_TORNOFF = 12;
		private const int TRN_BUFFEROVERRUN = 13;
		private const int TRN_AUTORANGING = 14;
		private const int TRN_AUTORANGING_DONE = 15;

		/// <summary>
		/// Outputs of the state machine
		/// </summary>
		public enum StateOutputs
		{
			/// <summary>
			/// Each member after NoFunction takes the next number in declaration order, so
			/// inserting or reordering members changes the numbers that listeners see.
			/// </summary>
			NoFunction = 0,

			Start,

			Stop,

			Pause,  

			PauseStart,

			Reset,

			PresetPause,

			ResetStart,

			ResetStartFromStored,

			StartAfterInternalCalib,

			PauseStop,

			PresetTimeReachedStore,

			DiskRemovedFromRunning,

			DiskRemovedFromStored,

			DiskRemovedFromPaused,

			BufferOverrunInFrontend,

			Autorange,

			AutorangeDone
		}

        #region SIStateMachine event receivers (event-based state changes)
        /// <summary>
		/// Send events to listeners for measurement control
		/// </summary>
		private TransitionEventHandler eventHandler = delegate { };	// never null, also with no listener attached

		/// <summary>
		/// override the send event handler for this class
		/// </summary>
		public override event TransitionEventHandler MeasurementControl
		{
            // Synchronized locks the instance for add and remove, so two threads subscribing at
            // once cannot lose one another's += or -= on eventHandler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { eventHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { eventHandler -= value; }
		}
		#endregion

		/// <summary>
		/// SITempVarStateMachine constructor
		/// </summary>
		public SITempVarStateMachine(IMeasurementMachine measurementMachine) : base(STOPPED)
		{
			this.measurementMachine = measurementMachine;

			// Register states.
			RegisterState(STOPPED, 1);
			RegisterState(PAUSED, 6);
			RegisterState(RUNNING, 7);
			RegisterState(STORED, 6);
			RegisterState(STORE_PENDING, 2);
			RegisterState(PRESET_TIMEOUT, 1);
			RegisterState(AUTORANGING, 1);

			// Register transitions.
			// STOPPED
            RegisterTransition(STOPPED, TRN_START_NEW, PAUSED, DoStart);

			// PAUSED
            RegisterTransition(PAUSED, TRN_STOP, STOPPED, DoStop);
            // Resuming from PAUSED emits PauseStart, not Start; Start is emitted only when leaving
            // STOPPED.
            RegisterTransition(PAUSED, TRN_PAUSE, RUNNING, DoPauseStart);
			// This self-loop keeps the state at PAUSED but still raises Reset.
			RegisterTransition(PAUSED, TRN_RESET, PAUSED, DoReset);
            RegisterTransition(PAUSED, TRN_START_STORE, RUNNING, DoStartAfterInternalCalib);

            // Disk removed.
            RegisterTransition(PAUSED, TRN_TORNOFF, PAUSED, DoDiskRemovedFromPaused);
			// AUTORANGING is entered from PAUSED, RUNNING or STORED. Its one registered exit,
			// TRN_AUTORANGING_DONE, always leads to PAUSED, whichever state it came from.
			RegisterTransition(PAUSED, TRN_AUTORANGING, AUTORANGING, DoAutorange);
			
			// RUNNING
            RegisterTransition(RUNNING, TRN_STOP, STOPPED, DoPauseStop);
            RegisterTransition(RUNNING, TRN_PAUSE, PAUSED, DoPause);
            // Resetting while RUNNING stays in RUNNING and emits ResetStart, unlike the Reset
            // output used for PAUSED and STORED.
            RegisterTransition(RUNNING, TRN_RESET, RUNNING, DoResetStart);
            // In PRESET_TIMEOUT, only TRN_PRESETTIMEREACHED is registered, and it leads to STORED
            // with PresetTimeReachedStore.
            RegisterTransition(RUNNING, TRN_PRESET_PAUSE, PRESET_TIMEOUT, DoPresetPause);

			// Disk removed.
            RegisterTransition(RUNNING, TRN_TORNOFF, PAUSED, DoDiskRemovedFromRunning);
			RegisterTransition(RUNNING, TRN_BUFFEROVERRUN, PAUSED, DoBufferOverrunInFrontend);
			RegisterTransition(RUNNING, TRN_AUTORANGING, AUTORANGING, DoAutorange);

			// STORED
            RegisterTransition(STORED, TRN_STOP, STOPPED, DoStop);
            // From STORED, TRN_PAUSE goes straight to RUNNING and emits ResetStartFromStored.
            RegisterTransition(STORED, TRN_PAUSE, RUNNING, DoResetStartFromStored);
            RegisterTransition(STORED, TRN_RESET, PAUSED, DoReset);

			// Disk removed.
            RegisterTransition(STORED, TRN_TORNOFF, PAUSED, DoDiskRemovedFromStored);
			// An overrun while STORED still moves the machine to PAUSED, but listeners receive
			// only NoFunction.
			RegisterTransition(STORED, TRN_BUFFEROVERRUN, PAUSED, DoNoFunction);
			RegisterTransition(STORED, TRN_AUTORANGING, AUTORANGING, DoAutorange);

			// STORE_PENDING
			RegisterTransition(STORE_PENDING, TRN_STORE, STORED, DoNoFunction);
			// Cancelling a pending store returns to PAUSED and emits the same Reset output as a
			// reset from PAUSED.
			RegisterTransition(STORE_PENDING, TRN_CANCEL_STORE, PAUSED, DoReset);

			// PRESET_TIMEOUT
            RegisterTransition(PRESET_TIMEOUT, TRN_PRESETTIMEREACHED, STORED, DoPresetTimeReachedStore);
            
			// Autoranging
			RegisterTransition(AUTORANGING, TRN_AUTORANGING_DONE, PAUSED, DoAutorangeDone);

            // The OnNullTransition override below is empty, so an input with no entry for the
            // current state, such as TRN_STORE while RUNNING, raises no MeasurementControl event.
            AllowNullTransitions = true;            //(Nullpotent transitions, handled in OnNullTransition).
            // Start is called only after every state and transition has been registered.
            Start(STOPPED);     // Initial state.
		}


		#region Overrides for TransitionReaction - no events
		/// <summary>
		/// The core's null transition handler. Not used.
		/// </summary>
		/// <param name="transitionNumber">The invalid transition number supplied</param>
		protected override void OnNullTransition(int transitionNumber)
		{
		}
		#endregion

		#region Event receivers with event-based state changes
		/// <summary>
		/// DoNoFunction is shared by two transitions, STORED overrun and STORE_PENDING store, so a
		/// NoFunction event does not reveal which one occurred.
		/// </summary>
		private void DoNoFunction()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.NoFunction);
			// Because eventHandler starts as an empty delegate, it can be invoked without a null
			// check. Listeners run synchronously on the caller's thread, and any exception they
			// throw propagates out of this handler.
			eventHandler(this, args);
		}

		private void DoStart()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.Start);
			eventHandler(this, args);
		}

		private void DoPause()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.Pause);
			eventHandler(this, args);
		}

		private void DoStop()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.Stop);
			eventHandler(this, args);
		}

		private void DoPauseStart()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PauseStart);
			eventHandler(this, args);
		}

		private void DoResetStart()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ResetStart);
			eventHandler(this, args);
		}

		private void DoReset()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.Reset);
			eventHandler(this, args);
		}

		private void DoResetStartFromStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ResetStartFromStored);
			eventHandler(this, args);
		}

		private void DoPresetPause()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PresetPause);
			eventHandler(this, args);
		}

		private void DoStartAfterInternalCalib()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.StartAfterInternalCalib);
			eventHandler(this, args);
		}

		/// <summary>
		/// Stopping from RUNNING emits PauseStop, while stopping from PAUSED or STORED emits Stop.
		/// </summary>
		private void DoPauseStop()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PauseStop);
			eventHandler(this, args);
		}

		private void DoDiskRemovedFromRunning()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DiskRemovedFromRunning);
			eventHandler(this, args);
		}

		private void DoBufferOverrunInFrontend()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.BufferOverrunInFrontend);
			eventHandler(this, args);
		}

		private void DoDiskRemovedFromStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DiskRemovedFromStored);
			eventHandler(this, args);
		}

		private void DoDiskRemovedFromPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DiskRemovedFromPaused);
			eventHandler(this, args);
		}

		private void DoPresetTimeReachedStore()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PresetTimeReachedStore);
			eventHandler(this, args);
		}

		/// <summary>
		/// DoAutorange is shared by the transitions from PAUSED, RUNNING and STORED, so the event
		/// does not tell which state was left.
		/// </summary>
		private void DoAutorange()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.Autorange);
			eventHandler(this, args);
		}

		private void DoAutorangeDone()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.AutorangeDone);
			eventHandler(this, args);
		}

		
		#endregion

		#region Properties (state-based properties)

		/// <summary>
		/// Gets the status of the measurement
		/// </summary>
		public override bool Measuring
		{
			// Measuring returns false in every state, and so do Pause, CanStore and
			// RunningAndCanStore; only Running reads CurrentState.
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the status of the pause condition
		/// </summary>
		public override bool Pause
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the status of the can store condition
		/// </summary>
		public override bool CanStore
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the status of the running condition
		/// </summary>
		public override bool Running
		{
			get
			{
				// Running is true only when CurrentState, cast to int, equals 1 (RUNNING). It is
				// false in every other state, including AUTORANGING and PRESET_TIMEOUT.
				return (int)CurrentState == RUNNING;
			}
		}

		/// <summary>
		/// Gets the status of the can store while running condition
		/// </summary>
		public override bool RunningAndCanStore
		{
			get
			{
				return false;
			}
		}
		#endregion

		/// <summary>
		/// TransitionArgs carries the StateOutputs value that a handler raised; subscribers read
		/// its public, writable field to learn which action the transition requested.
		/// </summary>
		public class TransitionArgs : TransitionArgsBase
		{
			public StateOutputs stateOutputs;

			public TransitionArgs(StateOutputs stateOutputs)
			{
				this.stateOutputs = stateOutputs;
			}
		}
	}
}
