/*
 * Drives a measurement through start, pause, run, store, reset, autorange and preset-time phases
 * as a table of states and transitions registered on the StateMachine base. A caller fires a
 * StateTransitions value through DoTransition, and the handler registered for the current state
 * and that transition raises MeasurementControl with one StateOutputs value. Subscribers act on
 * that value. Some transitions land in intermediate PreReset states that wait for a follow-up
 * transition before settling. Reaching States.Error makes DoTransition throw.
 */
using System;
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class SIMeasurementStateMachine : StateMachine
	{
		/// <summary>
		/// Each value is raised by exactly one private handler below, and every value has one.
		/// NoFunction comes from DoNoFunction, which several transitions share.
		/// </summary>
		public enum StateOutputs : int
		{
			NoFunction = 0,
			Start,
			Stop,
			Pause,
			Continue,
			BackErase,
			Reset,
			StoreMeasFromPaused,
			PauseBackErase,
			PresetPause,
			ResetStart,
			PauseStore,
			ResetStartFromStored,
			StartAfterInternalCalib,
			PauseStop,
			PresetTimeReached,
			PresetTimeReachedStore,
			DiskRemovedFromRunning,		// # 17, possible error
			DiskRemovedFromStored,		// # 18, possible error
			DiskRemovedFromPaused,		// # 19, possible error
			BufferOverrunInFrontend,		// # 20
			Autorange,					// # 21
			AutorangeDone,				// # 22
		}


		/// <summary>
		/// Inputs to DoTransition, and each member before Count is registered from at least one
		/// state below. Count evaluates to 16, the number of members before it.
		/// </summary>
		public enum StateTransitions :int
		{
			Start = 0,
			Stop,
			PauseContinue,
			BackErase,
			Reset,
			Store,
			HasStoredData,
			PauseFromPresetTime,
			HasNotStoredData,
			StartAfterInternalCalib,
			PresetTimeReached,
			PresetTimeReachedStore,
			DiskRemoved,
			BufferOverrunInFrontend,
 			Autorange,
			AutorangeDone,
			// Keep this always the last element!!!
			Count,
		}


		public SIMeasurementStateMachine()
			: base((int)States.NotStarted)
		{
			// Registers the seven states that appear as sources or targets in the transitions
			// below, each paired with a second States value.
			RegisterState((int)States.NotStarted, (int)States.Running); // # 7
			RegisterState((int)States.Paused, (int)States.PreResetStart); // # 0
			RegisterState((int)States.Running, (int)States.Autorange);		// # 1
			RegisterState((int)States.RunningStored, (int)States.PreResetStart);	// # 6
			RegisterState((int)States.PreResetStart, (int)States.Idle);	// # 8
			RegisterState((int)States.PreResetTimePreset, (int)States.PreResetTimePresetBackup);	// # 10
			RegisterState((int)States.PreResetAutorange, (int)States.Running);		// # 11

			// Start is the only transition registered from NotStarted, and it lands in Paused
			// rather than Running.
			RegisterTransition((int) States.NotStarted, (int)StateTransitions.Start, (int) States.Paused,
									new OnTransitionHandler(DoStart));

			RegisterTransition((int) States.Paused, (int)StateTransitions.Stop, (int) States.NotStarted,
									new OnTransitionHandler(DoStop));
			// PauseContinue goes from Paused to Running and from Running back to Paused, so the
			// same input toggles pausing.
			RegisterTransition((int) States.Paused, (int)StateTransitions.PauseContinue, (int) States.Running,
									new OnTransitionHandler(DoContinue));
			RegisterTransition((int) States.Paused, (int)StateTransitions.BackErase, (int) States.Paused,
									new OnTransitionHandler(DoBackErase));
			RegisterTransition((int) States.Paused, (int)StateTransitions.Reset, (int) States.Paused,
									new OnTransitionHandler(DoReset));
			// Store leaves Paused or Running for PreResetStart, where a later HasStoredData or
			// HasNotStoredData decides between RunningStored and Paused.
			RegisterTransition((int) States.Paused, (int)StateTransitions.Store, (int) States.PreResetStart,
									new OnTransitionHandler(DoStoreMeasFromPaused));
			RegisterTransition((int) States.Paused, (int)StateTransitions.StartAfterInternalCalib, (int) States.Running,
									new OnTransitionHandler(DoStartAfterInternalCalib));
			RegisterTransition((int) States.Paused, (int)StateTransitions.DiskRemoved, (int) States.Paused, 
									new OnTransitionHandler(DoDiskRemovedFromPaused));
			RegisterTransition((int) States.Paused, (int)StateTransitions.Autorange, (int) States.PreResetAutorange,	
									new OnTransitionHandler(DoAutorange));

			// Stop from Running raises PauseStop, while Stop from Paused or RunningStored raises
			// plain Stop, and all three return to NotStarted.
			RegisterTransition((int) States.Running, (int)StateTransitions.Stop, (int) States.NotStarted,
									new OnTransitionHandler(DoPauseStop));
			RegisterTransition((int) States.Running, (int)StateTransitions.PauseContinue, (int) States.Paused, 
									new OnTransitionHandler(DoPause));
			RegisterTransition((int) States.Running, (int)StateTransitions.BackErase, (int) States.Paused, 
									new OnTransitionHandler(DoPauseBackErase));
			// Reset from Running stays in Running and raises ResetStart, whereas Reset from Paused
			// stays in Paused and raises Reset.
			RegisterTransition((int) States.Running, (int)StateTransitions.Reset, (int) States.Running,
									new OnTransitionHandler(DoResetStart));
			RegisterTransition((int) States.Running, (int)StateTransitions.Store, (int) States.PreResetStart,
									new OnTransitionHandler(DoPauseStore));
			// A preset-time pause enters PreResetTimePreset, which only PresetTimeReached or
			// PresetTimeReachedStore leave, both for Paused.
			RegisterTransition((int) States.Running, (int)StateTransitions.PauseFromPresetTime, (int) States.PreResetTimePreset,
									new OnTransitionHandler(DoPresetPause));
			RegisterTransition((int) States.Running, (int)StateTransitions.DiskRemoved, (int) States.Paused, 
									new OnTransitionHandler(DoDiskRemovedFromRunning));
			RegisterTransition((int) States.Running, (int)StateTransitions.BufferOverrunInFrontend, (int) States.Paused, 
									new OnTransitionHandler(DoBufferOverrunInFrontend));
			// Autorange is registered from Paused, Running and RunningStored. PreResetAutorange
			// accepts only AutorangeDone, which goes to Paused, so a measurement that was running
			// ends up paused after autoranging.
			RegisterTransition((int) States.Running, (int)StateTransitions.Autorange, (int) States.PreResetAutorange,	
									new OnTransitionHandler(DoAutorange));

			// From RunningStored, BackErase, Store and BufferOverrunInFrontend use DoNoFunction,
			// so subscribers still get an event, but with NoFunction. BufferOverrunInFrontend also
			// moves to Paused.
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.Stop, (int) States.NotStarted, 
									new OnTransitionHandler(DoStop));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.PauseContinue, (int) States.Running, 
									new OnTransitionHandler(DoResetStartFromStored));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.BackErase, (int) States.RunningStored, 
									new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.Reset, (int) States.Paused, 
									new OnTransitionHandler(DoReset));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.Store, (int) States.RunningStored, 
									new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.DiskRemoved, (int) States.Paused, 
									new OnTransitionHandler(DoDiskRemovedFromStored));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.BufferOverrunInFrontend, (int) States.Paused, 
									new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int) States.RunningStored, (int)StateTransitions.Autorange, (int) States.PreResetAutorange,	
									new OnTransitionHandler(DoAutorange));

			// For example, Running takes Store to PreResetStart, and then HasStoredData leads to
			// RunningStored. A repeated Store while in PreResetStart keeps the state and raises
			// NoFunction.
			RegisterTransition((int) States.PreResetStart, (int)StateTransitions.Store, (int) States.PreResetStart,
									new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int) States.PreResetStart, (int)StateTransitions.HasStoredData, (int) States.RunningStored,
									new OnTransitionHandler(DoNoFunction));
			RegisterTransition((int) States.PreResetStart, (int)StateTransitions.HasNotStoredData, (int) States.Paused,
									new OnTransitionHandler(DoNoFunction));

			RegisterTransition((int) States.PreResetTimePreset, (int)StateTransitions.PresetTimeReached, (int) States.Paused,
									new OnTransitionHandler(DoPresetTimeReached));
			RegisterTransition((int) States.PreResetTimePreset, (int)StateTransitions.PresetTimeReachedStore,
								(int) States.Paused,
									new OnTransitionHandler(DoPresetTimeReachedStore));

			RegisterTransition((int) States.PreResetAutorange, (int)StateTransitions.AutorangeDone, (int) States.Paused,
									new OnTransitionHandler(DoAutorangeDone));

			// With AllowNullTransitions set and OnNullTransition overridden empty, this class adds
			// no handling of its own for state and transition pairs not registered above.
			this.AllowNullTransitions = true;

			// Called after every RegisterState and RegisterTransition, so the whole table exists
			// before the machine begins in NotStarted.
			Start((int)States.NotStarted);
		}

		/// <summary>
		/// Hides the base's int CurrentState with a States-typed view, and code holding the object
		/// as StateMachine still sees the int.
		/// </summary>
		public new States CurrentState 
		{ 
			get 
			{ 
				return (States)base.CurrentState; 
			} 
		}

		/// <summary>
		/// The instance lock serializes concurrent callers. The source state is captured first so
		/// the error can name it. For example, if firing Store in NotStarted left the machine in
		/// Error, the message would read "Error State reached, transition Store was executed in
		/// state NotStarted".
		/// </summary>
		public void DoTransition(StateTransitions transition) 
		{
			lock (this)
			{
				States sourceState = CurrentState;

				base.DoTransition((int)transition);

				if(CurrentState == States.Error)
					throw new System.InvalidOperationException("Error State reached, transition " 
						+ transition.ToString() + " was executed in state " + sourceState.ToString());
			}
		}

		/// <summary>
		/// Carries the single StateOutputs value a handler raises, exposed as the public field
		/// stateOutputs.
		/// </summary>
		public class TransitionArgs : EventArgs
		{
			public TransitionArgs(StateOutputs stateOutputs)
			{
				this.stateOutputs = stateOutputs;
			}
			public StateOutputs stateOutputs;
		}

		public delegate void TransitionEventHandler(Object source, TransitionArgs args);

		/// <summary>
		/// Every handler invokes this event directly, so a subscriber must be attached before the
		/// first registered transition fires.
		/// </summary>
		public event TransitionEventHandler MeasurementControl;

		/// <summary>
		/// Empty, so no MeasurementControl event is raised from here.
		/// </summary>
		protected override void OnNullTransition(int transitionNumber)
		{
		}

		/// <summary>
		/// Shared by BackErase, Store and BufferOverrunInFrontend in RunningStored and by all three
		/// PreResetStart transitions.
		/// </summary>
		private void DoNoFunction()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.NoFunction);
			MeasurementControl(this, eventArgs);
		}

		private void DoStart()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.Start);
			MeasurementControl(this, eventArgs);
		}

		private void DoStop()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.Stop);
			MeasurementControl(this, eventArgs);
		}

		private void DoContinue()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.Continue);
			MeasurementControl(this, eventArgs);
		}

		private void DoPause()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.Pause);
			MeasurementControl(this, eventArgs);
		}

		private void DoPauseStore()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.PauseStore);
			MeasurementControl(this, eventArgs);
		}

		private void DoResetStart()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.ResetStart);
			MeasurementControl(this, eventArgs);
		}

		private void DoPauseBackErase()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.PauseBackErase);
			MeasurementControl(this, eventArgs);
		}

		private void DoBackErase()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.BackErase);
			MeasurementControl(this, eventArgs);
		}

		private void DoStoreMeasFromPaused()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.StoreMeasFromPaused);
			MeasurementControl(this, eventArgs);
		}

		/// <summary>
		/// Shared by Reset from Paused, which stays there, and Reset from RunningStored, which
		/// moves to Paused.
		/// </summary>
		private void DoReset()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.Reset);
			MeasurementControl(this, eventArgs);
		}

		/// <summary>
		/// Raised when PauseContinue leaves RunningStored for Running.
		/// </summary>
		private void DoResetStartFromStored()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.ResetStartFromStored);
			MeasurementControl(this, eventArgs);
		}

		private void DoPresetPause()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.PresetPause);
			MeasurementControl(this, eventArgs);
		}

		private void DoStartAfterInternalCalib()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.StartAfterInternalCalib);
			MeasurementControl(this, eventArgs);
		}

		private void DoPauseStop()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.PauseStop);
			MeasurementControl(this, eventArgs);
		}

		/// <summary>
		/// The three DiskRemoved handlers differ only in their output, so subscribers can tell
		/// whether the source was running, stored or paused. All three transitions end in Paused.
		/// </summary>
		private void DoDiskRemovedFromRunning()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.DiskRemovedFromRunning);
			MeasurementControl(this, eventArgs);
		}

		private void DoBufferOverrunInFrontend()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.BufferOverrunInFrontend);
			MeasurementControl(this, eventArgs);
		}

		private void DoDiskRemovedFromStored()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.DiskRemovedFromStored);
			MeasurementControl(this, eventArgs);
		}

		private void DoDiskRemovedFromPaused()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.DiskRemovedFromPaused);
			MeasurementControl(this, eventArgs);
		}
		
		/// <summary>
		/// This output and PresetTimeReachedStore both end PreResetTimePreset in Paused, and
		/// subscribers tell them apart by the value.
		/// </summary>
		private void DoPresetTimeReached()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.PresetTimeReached);
			MeasurementControl(this, eventArgs);		
		}

		private void DoPresetTimeReachedStore()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.PresetTimeReachedStore);
			MeasurementControl(this, eventArgs);		
		}

		/// <summary>
		/// Shared by the Autorange transitions from Paused, Running and RunningStored.
		/// </summary>
		private void DoAutorange()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.Autorange);
			MeasurementControl(this, eventArgs);		
		}

		/// <summary>
		/// Raised on the only transition out of PreResetAutorange.
		/// </summary>
		private void DoAutorangeDone()
		{
			TransitionArgs eventArgs;

			eventArgs = new TransitionArgs(StateOutputs.AutorangeDone);
			MeasurementControl(this, eventArgs);		
		}
	}
}
