/*
 * Maps measurement control requests onto a fixed table of states and turns each accepted step into
 * a MeasurementControl event. The constructor registers every state and every allowed (state,
 * transition, next state, handler) entry, then starts in Halted. Callers drive it through
 * DoTransition with a BAMeasurementStateMachine.StateTransitions value. Each handler only wraps
 * its matching StateOutputs value in TransitionArgs and raises MeasurementControl, so the
 * subscriber does the real work. A normal start runs Halted to Paused on Initialize, then on to
 * Escape, BuildUp, Autorange and finally Running.
 */
using System;

using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Keeps the current state as an integer in the base class and exposes it through CurrentState
	/// as the States enum.
	/// </summary>
	public class BALeqMeasurementStateMachine : PRIROLOR.Platform.Utility.StateMachine.StateMachine
	{
		/// <summary>
		/// Defines the output functions from the state machine
		/// </summary>
		public enum StateOutputs
		{
			/// <summary>
			/// Sent for steps that only change state, such as the wfstore results and a repeated
			/// Store in Stored, so subscribers still see every accepted transition.
			/// </summary>
			DoNoFunction,
			DoInitializeHalted,
			DoStopPaused,
			DoStopRunning,
			DoStopRunningCalib,
			DoStopStored,
			DoPauseRunning,
			DoPauseRunningCalib,
			DoPauseEscape,
			DoPauseBuildup,
			/// <summary>
			/// Sent when Running moves to ptReached on PauseFromPresetTime; the later
			/// PresetTimeReached and PresetTimeReachedStore steps out of ptReached send their own
			/// values.
			/// </summary>
			DoPauseFromPresetptReached,
			DoStartPaused,
			DoStartRunning,
			DoStartStored,
			DoStartEscape,
			DoStartBuildup,
			DoStartAfterInternalCalib,
			DoResetPaused,
			DoResetStored,
			DoStorePaused,
			DoStoreRunning,
			DoEscapeTimeReachedEscape,
			DoBuildupTimeReachedBuildup,
			DoPresetPauseptReached,
			DoStorePresetPauseptReached,
			DoDiskRemovedPaused,
			DoDiskRemovedRunning,
			DoDiskRemovedStored,
			DoAutorangeDone,
			DoNextSerialFrequencyBand
		};

		/// <summary>
		/// Carries the single StateOutputs value for one raised event; the public field is set once
		/// by the constructor.
		/// </summary>
		public class TransitionArgs : EventArgs
		{
			public StateOutputs stateOutputs;

			public TransitionArgs(StateOutputs stateOutputs)
			{
				this.stateOutputs = stateOutputs;
			}
		};

        public delegate void TransitionEventHandler(object source, TransitionArgs args);
        /// <summary>
        /// Raised once for each transition that has a handler, with this machine as the source.
        /// </summary>
        public event TransitionEventHandler MeasurementControl;

		/// <summary>
		/// base(13) matches the thirteen states registered below. The second number for each state
		/// equals how many transitions the constructor registers from that state, e.g. Paused has
		/// seven and Error has none.
		/// </summary>
		public BALeqMeasurementStateMachine() : base(13)
		{
			RegisterState((int)States.Error, 0);
			RegisterState((int)States.Halted, 2);
			RegisterState((int)States.Paused, 7);
			RegisterState((int)States.wfpauseStore, 1);
			RegisterState((int)States.Running, 6);
			RegisterState((int)States.RunningCalib, 2);
			RegisterState((int)States.Stored, 5);
			RegisterState((int)States.wfstore, 2);
			RegisterState((int)States.ptReached, 3);
			RegisterState((int)States.Escape, 4);
			RegisterState((int)States.BuildUp, 3);
			RegisterState((int)States.Autorange, 2);
			RegisterState((int)States.AutorangeEnding, 1);

			// Stop while Halted stays in Halted and only sends DoNoFunction, so a repeated stop is
			// accepted.
			RegisterTransition((int)States.Halted, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int)States.Halted, (int)BAMeasurementStateMachine.StateTransitions.Initialize, (int)States.Paused, new OnTransitionHandler(DoInitializeHalted));
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopPaused));
			// PauseContinue from Paused starts a new run at Escape rather than going straight to
			// Running; Stored does the same further down.
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Escape, new OnTransitionHandler(DoStartPaused));
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.StartAfterInternalCalib, (int)States.RunningCalib, new OnTransitionHandler(DoStartAfterInternalCalib));
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Paused, new OnTransitionHandler(DoResetPaused));
			// Store from Paused or Running waits in wfstore until HasStoredData moves on to Stored
			// or HasNotStoredData falls back to Paused.
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedPaused));
			RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNoFunction));
			// wfpauseStore is entered only from ptReached through PresetTimeReachedStore, and it
			// reuses the DoStorePaused handler.
			RegisterTransition((int)States.wfpauseStore, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));

			RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopRunning));
			RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPauseRunning));
			RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.PauseFromPresetTime, (int)States.ptReached, new OnTransitionHandler(DoPauseFromPresetptReached));
			// Reset while Running restarts the sequence at Escape and sends DoStartRunning.
			RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoStartRunning));
			RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStoreRunning));
			// Disk removal sends Running or Stored back to Paused; in Paused the machine stays
			// where it is.
			RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedRunning));

			RegisterTransition((int)States.RunningCalib, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopRunningCalib));
			RegisterTransition((int)States.RunningCalib, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPauseRunningCalib));

			RegisterTransition((int)States.ptReached, (int)BAMeasurementStateMachine.StateTransitions.PresetTimeReached, (int)States.Paused, new OnTransitionHandler(DoPresetPauseptReached));
			RegisterTransition((int)States.ptReached, (int)BAMeasurementStateMachine.StateTransitions.PresetTimeReachedStore, (int)States.wfpauseStore, new OnTransitionHandler(DoStorePresetPauseptReached));
			RegisterTransition((int)States.ptReached, (int)BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand, (int)States.BuildUp, new OnTransitionHandler(DoNextSerialFrequencyBand));

			RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStored));
			RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Escape, new OnTransitionHandler(DoStartStored));
			RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Paused, new OnTransitionHandler(DoResetStored));
			RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.Stored, new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedStored));

			RegisterTransition((int)States.wfstore, (int)BAMeasurementStateMachine.StateTransitions.HasStoredData, (int)States.Stored, new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int)States.wfstore, (int)BAMeasurementStateMachine.StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNoFunction));

			RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPauseEscape));
			RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoStartEscape));
			RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.EscapeTimeReached, (int)States.BuildUp, new OnTransitionHandler(DoEscapeTimeReachedEscape));
            // NextSerialFrequencyBand skips the rest of the escape wait and goes straight to
            // BuildUp.
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand, (int)States.BuildUp, new OnTransitionHandler(DoNextSerialFrequencyBand));

			RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPauseBuildup));
			RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoStartBuildup));
			RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.BuildupTimeReached, (int)States.Autorange, new OnTransitionHandler(DoBuildupTimeReachedBuildup));

			// AutorangeDone passes through AutorangeEnding and needs a second AutorangeDone to
			// reach Running. AutorangeSkipped goes to Running at once. Both exits from Autorange
			// send DoAutorangeDone.
			RegisterTransition((int)States.Autorange, (int)BAMeasurementStateMachine.StateTransitions.AutorangeDone, (int)States.AutorangeEnding, new OnTransitionHandler(DoAutorangeDone));
			RegisterTransition((int)States.Autorange, (int)BAMeasurementStateMachine.StateTransitions.AutorangeSkipped, (int)States.Running, new OnTransitionHandler(DoAutorangeDone));
			RegisterTransition((int)States.AutorangeEnding, (int)BAMeasurementStateMachine.StateTransitions.AutorangeDone, (int)States.Running, new OnTransitionHandler(DoNoFunction));

			// Turned on before Start. The matching OnNullTransition override below is empty, so
			// this class adds no handling of its own for such transitions.
			AllowNullTransitions = true;

			// Started only after every state and transition is registered, and always in Halted.
			Start((int)States.Halted);
		}

		/// <summary>
		/// Runs one transition under a lock on this instance, so concurrent callers are serialized
		/// and the before and after states belong to the same step. If the machine ends in Error,
		/// an InvalidOperationException names the transition and the state it was tried in. None of
		/// the transitions registered in this class lead to Error.
		/// </summary>
		public void DoTransition(BAMeasurementStateMachine.StateTransitions transition)
		{
			States oldState;
			lock (this)
			{
				// Saved before the step so the error message can report the state the transition
				// started from.
				oldState = this.CurrentState;
				DoTransition((int)transition);
				if (CurrentState == States.Error)
				{
					throw new InvalidOperationException("Error State reached, transition " + transition.ToString() + " was executed in state " + oldState.ToString());
				}
			}
		}

		/// <summary>
		/// Ignores null transitions: no event is raised and no exception is thrown here.
		/// </summary>
		protected override void OnNullTransition(int transitionNumber)
		{
			// Do Nothing
		}


		private void DoNothing()
		{
			// Do Nothing
		}
		/// <summary>
		/// Each handler below builds TransitionArgs with the StateOutputs value of the same name
		/// and raises MeasurementControl synchronously.
		/// </summary>
		private void DoNoFunction()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoNoFunction);
			MeasurementControl(this, args);
		}
		private void DoInitializeHalted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoInitializeHalted);
			MeasurementControl(this, args);
		}
		private void DoStopPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopPaused);
			MeasurementControl(this, args);
		}
		private void DoResetPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetPaused);
			MeasurementControl(this, args);
		}
		/// <summary>
		/// Shared by Store from Paused and Store from wfpauseStore, so subscribers cannot tell
		/// those two cases apart by the output value.
		/// </summary>
		private void DoStorePaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStorePaused);
			MeasurementControl(this, args);
		}
		private void DoDiskRemovedPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedPaused);
			MeasurementControl(this, args);
		}
		private void DoStopRunning()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopRunning);
			MeasurementControl(this, args);
		}
		private void DoStopRunningCalib()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopRunningCalib);
			MeasurementControl(this, args);
		}
		private void DoPauseRunning()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseRunning);
			MeasurementControl(this, args);
		}
		private void DoPauseRunningCalib()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseRunningCalib);
			MeasurementControl(this, args);
		}
		private void DoDiskRemovedRunning()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedRunning);
			MeasurementControl(this, args);
		}
		private void DoStopStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopStored);
			MeasurementControl(this, args);
		}
		private void DoResetStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetStored);
			MeasurementControl(this, args);
		}
		private void DoDiskRemovedStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedStored);
			MeasurementControl(this, args);
		}
		private void DoStartPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartPaused);
			MeasurementControl(this, args);
		}
		private void DoStoreRunning()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStoreRunning);
			MeasurementControl(this, args);
		}
		private void DoStartAfterInternalCalib()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartAfterInternalCalib);
			MeasurementControl(this, args);
		}
		private void DoPresetPauseptReached()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPresetPauseptReached);
			MeasurementControl(this, args);
		}
		private void DoStorePresetPauseptReached()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStorePresetPauseptReached);
			MeasurementControl(this, args);
		}
		private void DoStartStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartStored);
			MeasurementControl(this, args);
		}
		private void DoPauseEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseEscape);
			MeasurementControl(this, args);
		}
		private void DoPauseFromPresetptReached()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseFromPresetptReached);
			MeasurementControl(this, args);
		}
		private void DoEscapeTimeReachedEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoEscapeTimeReachedEscape);
			MeasurementControl(this, args);
		}
		private void DoStartEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartEscape);
			MeasurementControl(this, args);
		}
		private void DoPauseBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseBuildup);
			MeasurementControl(this, args);
		}
		private void DoBuildupTimeReachedBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoBuildupTimeReachedBuildup);
			MeasurementControl(this, args);
		}
		private void DoStartBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartBuildup);
			MeasurementControl(this, args);
		}
		/// <summary>
		/// Sent for Reset while Running, which goes to Escape, and not for a start from Paused.
		/// </summary>
		private void DoStartRunning()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartRunning);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// Shared by the AutorangeDone and AutorangeSkipped exits from Autorange.
		/// </summary>
		private void DoAutorangeDone()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoAutorangeDone);
			MeasurementControl(this, args);
		}

        /// <summary>
        /// Shared by ptReached and Escape; both paths lead to BuildUp.
        /// </summary>
        private void DoNextSerialFrequencyBand()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoNextSerialFrequencyBand);
            MeasurementControl(this, args);
        }

		/// <summary>
		/// Casts the base state number back to States, matching the integer values registered in
		/// the constructor.
		/// </summary>
		public States CurrentState
		{
			get { return (States)base.CurrentState; }
		}
	}
}
