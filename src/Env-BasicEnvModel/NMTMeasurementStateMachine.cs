using System;
using System.Linq;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region Enuerations

	/// <summary>
	/// Measurement state machine.
	/// </summary>
	public class NMTMeasurementStateMachine : PRIROLOR.Platform.Utility.StateMachine.StateMachine
	{
        /// <summary>
        /// The output functions, i.e., the actions performed after a transition
        /// has been executed in the model.
        /// </summary>
        public enum StateOutputs
        {
            /// <summary>
            /// Send <see cref="DoNoFunction"/> event
            /// </summary>
            DoNoFunction,
            /// <summary>
            /// Send <see cref="DoInitializeStopped"/> event
            /// </summary>
            DoInitializeStopped,
            /// <summary>
            /// Send <see cref="DoPauseRunning"/> event
            /// </summary>
            DoPauseRunning,
            /// <summary>
            /// Send <see cref="DoStartPaused"/> event.
            /// </summary>
            DoStartPaused,
            /// <summary>
            /// Send <see cref="DoStartRunning"/> event
            /// </summary>
            DoStartRunning,
            /// <summary>
            /// Send <see cref="DoStartAfterInternalCalib"/> event.
            /// </summary>
            DoStartAfterInternalCalib,
            /// <summary>
            /// Send <see cref="DoStopPaused"/> event
            /// </summary>
            DoStopPaused,
            /// <summary>
            /// Send <see cref="DoStopRunning"/> event
            /// </summary>
            DoStopRunning,
            /// <summary>
            /// Send <see cref="DoStopRunningCalib"/> event
            /// </summary>
            DoStopRunningCalib,
            /// <summary>
            /// Send <see cref="DoResetPaused"/> event
            /// </summary>
            DoResetPaused,
            /// <summary>
            /// Send <see cref="DoDiskRemovedPaused"/> event
            /// </summary>
            DoDiskRemovedPaused,
            /// <summary>
            /// Send <see cref="DoDiskRemovedRunning"/> event
            /// </summary>
            DoDiskRemovedRunning,
        }

		/// <summary>
		/// The possible transitions, i.e., the inputs to the state machine model.
		/// </summary>
		public enum StateTransitions
		{
			/// <summary>
			/// Initialize the UDI box
			/// </summary>
			Initialize,

			/// <summary>
			/// Start a measurement from full stop
			/// </summary>
			Start,
			/// <summary>
			/// Pause or Continue a measurement
			/// </summary>
			PauseContinue,
            /// <summary>
            /// Start a measurement after an internal calibration
            /// </summary>
            StartAfterInternalCalib,
			/// <summary>
			/// Abort, reset a paused measurement
			/// </summary>
			Reset,

			/// <summary>
			/// Stop a measurement (remove full data blocks)
			/// </summary>
			Stop,
			/// <summary>
			/// Stop a measurement immediatly (incomplete data blocks call DiskRemoved)
			/// </summary>
			Halt,

			/// <summary>
			/// Respond to a removed USR drive
			/// </summary>
			DiskRemoved
		}

		#endregion

		#region Private member variables

        /// <summary>
        /// Arguments of the <see cref="MeasurementControl"/> event
        /// </summary>
        public class TransitionArgs : EventArgs
        {
            /// <summary>
            /// Simple Constructor za use with transition table
            /// </summary>
            /// <param name="stateOutputs">
            /// Event to send after state transition
            /// </param>
            public TransitionArgs(StateOutputs stateOutputs)
            {
                this.stateOutputs = stateOutputs;
            }
            /// <summary>
            /// StateOutputs
            /// </summary>
            public StateOutputs stateOutputs;
        }

		#endregion

		#region Type of eventhandler

		/// <summary>
		/// see <see cref="TransitionEventHandler"/>
		/// </summary>
		/// <param name="source">
		/// The object that generated the event, i.e., the StateMachine object.
		/// </param>
		/// <param name="args">
		/// See <see cref="TransitionArgs.stateOutputs"/>
		/// </param>
		public delegate void TransitionEventHandler(Object source,
		                                            TransitionArgs args);

		#endregion

		#region Events to subscribe to

		/// <summary>
		/// Event to subscribe to. This event indicate to the MyMachineControl that it should
		/// execute the MyMachine transitions. The StateOutput variable decides what transition
		/// to be exeuted.
		/// </summary>
        public event TransitionEventHandler MeasurementControl;

		#endregion

		#region Constructor

		/// <summary>
        /// Constructor. Create transition table.
		/// </summary>
		public NMTMeasurementStateMachine()
			: base(6)
		{
			// The second argument looks like a per-state value of the base StateMachine, sized by
			// the 6 passed to base. Error is checked by DoTransition and treated as the error
			// state.
			RegisterState((int)States.Error, 0);
			RegisterState((int)States.Halted, 1);
			RegisterState((int)States.Stopped, 3);
			RegisterState((int)States.Paused, 5);
			RegisterState((int)States.Running, 5);
			RegisterState((int)States.RunningCalib, 2);

            // From Halted, Start leads to Paused and sends DoInitializeStopped.
            RegisterTransition((int)States.Halted, (int)StateTransitions.Start, (int)States.Paused, new OnTransitionHandler(DoInitializeStopped));
            RegisterTransition((int)States.Stopped, (int)StateTransitions.Initialize, (int)States.Paused, new OnTransitionHandler(DoInitializeStopped));
            RegisterTransition((int)States.Stopped, (int)StateTransitions.StartAfterInternalCalib, (int)States.RunningCalib, new OnTransitionHandler(DoStartAfterInternalCalib));
            // From Stopped, Halt leads to Halted without sending an event.
            RegisterTransition((int)States.Stopped, (int)StateTransitions.Halt, (int)States.Halted, new OnTransitionHandler(DoNothing));

            RegisterTransition((int)States.Paused, (int)StateTransitions.PauseContinue, (int)States.Running, new OnTransitionHandler(DoStartPaused));
            RegisterTransition((int)States.Paused, (int)StateTransitions.Stop, (int)States.Stopped, new OnTransitionHandler(DoStopPaused));
            // Reset keeps Paused and Running in their current state; only an output event is sent.
            RegisterTransition((int)States.Paused, (int)StateTransitions.Reset, (int)States.Paused, new OnTransitionHandler(DoResetPaused));
            RegisterTransition((int)States.Paused, (int)StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedPaused));
            RegisterTransition((int)States.Paused, (int)StateTransitions.Halt, (int)States.Halted, new OnTransitionHandler(DoStopPaused));

            RegisterTransition((int)States.Running, (int)StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPauseRunning));
            RegisterTransition((int)States.Running, (int)StateTransitions.Stop, (int)States.Stopped, new OnTransitionHandler(DoStopRunning));
            RegisterTransition((int)States.Running, (int)StateTransitions.Reset, (int)States.Running, new OnTransitionHandler(DoStartRunning));
            // A removed disk in Running forces Paused, so the measurement does not keep running
            // without storage.
            RegisterTransition((int)States.Running, (int)StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedRunning));
            RegisterTransition((int)States.Running, (int)StateTransitions.Halt, (int)States.Halted, new OnTransitionHandler(DoStopRunning));

            RegisterTransition((int)States.RunningCalib, (int)StateTransitions.Stop, (int)States.Stopped, new OnTransitionHandler(DoStopRunningCalib));
            RegisterTransition((int)States.RunningCalib, (int)StateTransitions.Halt, (int)States.Halted, new OnTransitionHandler(DoStopRunningCalib));

            // An unregistered transition is ignored through OnNullTransition instead of failing;
            // this is why DoTransition can be called in any state.
            AllowNullTransitions = true;		// We allow transitions to fail runtime for normal operation

            Start((int)States.Stopped);	// Start the machine in its initial state, Stopped
		}

		#endregion

		#region Public interface

		/// <summary>
        /// Handle state transition
		/// </summary>
		/// <param name="transition">
		/// State transition
		/// </param>
		public void DoTransition(StateTransitions transition)
		{
			// Serializes transitions, so CurrentState and the error check belong to one
			// transition. Handlers of MeasurementControl run while this lock is held.
			lock (this)
			{
				States prevState = this.CurrentState;

				DoTransition((int)transition);

				// Reaching Error is a fault. The exception names the transition and the state it
				// started from.
				if (CurrentState == States.Error)
				{
					throw new System.InvalidOperationException("Error State reached, transition " +
						transition.ToString() + " was executed in state " + prevState.ToString());
				}
			}
		}

		/// <summary>
		/// Current state, does a cast to enum type from finite state machine current state
		/// </summary>
		public new States CurrentState
		{
			get
			{
                return (States)base.CurrentState;
			}
		}

		#endregion

		#region Protected overrides

        /// <summary>
        /// KEEP, needed to allow null transitions
        /// </summary>
        /// <param name="transitionNumber">unused</param>
		protected override void OnNullTransition(int transitionNumber)
		{
			// Kept empty on purpose, so that ignored transitions do nothing.
			return;
		}

		#endregion

		#region Private output functions

		private void DoNothing()
		{
		}

		private void DoNoFunction()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoNoFunction);
			// MeasurementControl is raised without a null check, so a subscriber must be attached
			// before any transition that sends an event.
			MeasurementControl(this, tia);
		}

		private void DoInitializeStopped()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoInitializeStopped);
			MeasurementControl(this, tia);
		}

		private void DoResetPaused()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoResetPaused);
			MeasurementControl(this, tia);
		}

		private void DoDiskRemovedPaused()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoDiskRemovedPaused);
			MeasurementControl(this, tia);
		}

		private void DoPauseRunning()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoPauseRunning);
			MeasurementControl(this, tia);
		}

		private void DoDiskRemovedRunning()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoDiskRemovedRunning);
			MeasurementControl(this, tia);
		}

		private void DoStartPaused()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoStartPaused);
			MeasurementControl(this, tia);
		}

        private void DoStartAfterInternalCalib()
        {
            TransitionArgs tia = new TransitionArgs(StateOutputs.DoStartAfterInternalCalib);
            MeasurementControl(this, tia);
        }

		private void DoStartRunning()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoStartRunning);
			MeasurementControl(this, tia);
		}

		private void DoStopPaused()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoStopPaused);
			MeasurementControl(this, tia);
		}

		private void DoStopRunning()
		{
			TransitionArgs tia = new TransitionArgs(StateOutputs.DoStopRunning);
			MeasurementControl(this, tia);
		}

        private void DoStopRunningCalib()
        {
            TransitionArgs tia = new TransitionArgs(StateOutputs.DoStopRunningCalib);
            MeasurementControl(this, tia);
        }

		#endregion
	}
}
