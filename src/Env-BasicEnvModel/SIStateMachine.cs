using System;
using PRIROLOR.Platform.Utility.StateMachine;
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Base class for SI state machines. Introduced to facilitate reuse
    /// within the BasicEnv.Aplication assembly only. The mechanism may
    /// need to be refined in the future to better facilitate also other
    /// users (such as the Frontend Simulator device).
	/// </summary>
	public abstract class SIStateMachine : StateMachine
    {
        /// <summary>
        /// The StateTransition enumeration defines labels for
        /// allowable state transitions in the SI state machines. Not
        /// all classes in SI are subject to the same state diagram.
        /// A specific subset of states is applicable to each machine,
        /// possibly in combination with the state diagram that is
        /// specific to each machine.
        /// </summary>
        public enum StateTransitions
        {
            /// <summary>
            /// Values are passed as int to the base DoTransition, so each number is a transition
            /// index; renumbering changes which transition fires.
            /// </summary>
            Start = 0,
            Stop = 1,
            PauseContinue = 2,
            BackErase = 3,
            Reset = 4,
            Store = 5,
            HasStoredData = 6,
            PauseFromPresetTime = 7,
            HasNotStoredData = 8,
            StartAfterInternalCalib = 9,
            PresetTimeReached = 10,
            PresetTimeReachedStore = 11,
            DiskRemoved = 12,
            BufferOverrunInFrontend = 13,
            Autorange = 14,
            AutorangeDone = 15,

            /// <summary>
            /// Must stay last so its value equals the number of transitions, 16 here.
            /// </summary>
            Count			// Should be the last entry in this enumeration
        }

        /// <summary>
        /// Inputs of the SI state machines, named after what causes them. Each input has the number of
        /// the StateTransitions value that DoTransition passes on, so both name the same transition.
        /// </summary>
        public enum StateInputs
        {
            Start = (int)StateTransitions.Start,
            Stop = (int)StateTransitions.Stop,
            Continue = (int)StateTransitions.PauseContinue,
            BackErase = (int)StateTransitions.BackErase,
            Reset = (int)StateTransitions.Reset,
            StoreMeasurementPressed = (int)StateTransitions.Store,
            MeasurementStored = (int)StateTransitions.HasStoredData,
            PresetAcqTimePressed = (int)StateTransitions.PauseFromPresetTime,
            StoreMeasurementCancelled = (int)StateTransitions.HasNotStoredData,
            StartAfterInternalCalibSelected = (int)StateTransitions.StartAfterInternalCalib,
            PresetAcqTimeReached = (int)StateTransitions.PresetTimeReached,
            PresetAcqTimeReachedStore = (int)StateTransitions.PresetTimeReachedStore,
            DiskRemovedInAcqControl = (int)StateTransitions.DiskRemoved,
            BufferOverrunReportedFromFE = (int)StateTransitions.BufferOverrunInFrontend,
            AutorangeSelected = (int)StateTransitions.Autorange,
            AutorangeDone = (int)StateTransitions.AutorangeDone
        }


        /// <summary>
		/// Base class for event arguments.
		/// </summary>
		public abstract class TransitionArgsBase
		{
			/// <summary>
			/// Protected, so only derived argument classes can be created.
			/// </summary>
			protected TransitionArgsBase()
			{ }
		}

		/// <summary>
		/// The event signature for event that signals a state transition.
		/// </summary>
		public delegate void TransitionEventHandler( object source, TransitionArgsBase args );

        /// <summary>
        /// The measurement machine controlled by this state machine.
        /// </summary>
        protected IMeasurementMachine measurementMachine;

        /// <summary>
        /// Start or stop the measurement.
        /// </summary>
        public abstract bool Measuring { get; }

        /// <summary>
        /// Pause or restart the measurement.
        /// </summary>
        public abstract bool Pause { get; }

        /// <summary>
        /// Store. The intention is that it should be valid when measurement is
        /// started and no data has previously been stored. Pause and Stop
        /// should be invalid for most implementations.
        /// </summary>
        public abstract bool CanStore { get; }

        /// <summary>
        /// Start or stop the measurement.
        /// </summary>
        public abstract bool Running { get;}

        /// <summary>
        /// Start or stop the measurment when data can be stored.
        /// </summary>
        public abstract bool RunningAndCanStore { get; }

        /// <summary>
        /// Signals a state transition affecting measurement control.
        /// </summary>
        public abstract event TransitionEventHandler MeasurementControl;


		/// <summary>
		/// This function performs a state translation.
        /// If it is called with an unsupported transition for the
        /// measurement state mahine a StateMachineError shall be
        /// thrown. "Error State" is not a valid user generated
        /// transition.
		/// </summary>
		/// <param name="transition">
		/// StateMachine transition as an Enum.
		/// </param>
        public void DoTransition(StateTransitions transition)
        {
            // The lock keeps the transition and the error check on the same state when several
            // threads call in.
            lock (this)
            {
                // Read before the transition so the exception can name the state it started from.
                States state = (States)CurrentState;
                base.DoTransition((int)transition);
                States errorState = (States)CurrentState;
                // Landing in States.Error throws InvalidOperationException; this method does not
                // restore the previous state, so the machine stays in Error.
                if (errorState == States.Error)
                    throw new InvalidOperationException("Error State reached, transition " + transition.ToString() + " was executed in state " + state.ToString() );
            }
        }

        /// <summary>
        /// Redefining the CurrState property to provide an enum as the return value.
        /// Useful when switch on the state value by the derived class.
        /// </summary>
        public States CurrentState
        {
            // Hides the base int property with a States value so derived classes can switch on it.
            get { return (States)base.CurrentState; }
        }

        /// <summary>
		/// Basic constructor for all KogFw 4.3 state machines. Use this and not the base version to
		/// guarantee correct setup and reset.
		/// </summary>
		/// <param name="noStates">
		/// number of unique states in the state machine.
		/// </param>
        public SIStateMachine(int noStates)
            : base(noStates)
        {
        }
   }
}
