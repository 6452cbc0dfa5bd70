/*
 * Drives a measurement run through a table of states and events and reports each step to the rest
 * of the program as an output code. The constructor fills a table that covers 13 usable states and
 * gives each of them an entry for every one of the 19 events. Each entry names a target state and
 * a handler, and the machine then starts in Halted. Callers send events through DoTransition,
 * which locks the instance, passes the event to the base class and throws
 * InvalidOperationException if the resulting state is Error. Every handler does only one thing: it
 * raises MeasurementControl with its own StateOutputs value, and the subscriber to that event does
 * the actual work. An event that has no meaning in a state is registered as a self-loop on
 * DoNothing, so no state has an empty entry.
 */
using System;
using PRIROLOR.Platform.Utility.StateMachine;
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Generated state machine: RTMeasurementStateMachine
	/// </summary>
	public class RTMeasurementStateMachine : PRIROLOR.Platform.Utility.StateMachine.StateMachine
	{
		#region Defines for States, Outputs, and Transition Events
		/// <summary>
		/// The values are cast to int and used as table indices, so their order fixes each state's
		/// number: Error is 0, Halted is 1, and so on up to Stopped at 13. Count (14) is passed to
		/// the base constructor as the size of the table. Count must stay last and is never
		/// registered as a state. A new state must go before Count and must get a RegisterState
		/// call plus 19 RegisterTransition lines, one for each event.
		/// </summary>
		public enum States 
		{
			/// <summary>
			/// Error is registered with zero transition slots, and no entry in the table names it
			/// as a target. DoTransition checks for it after every event and throws if the machine
			/// has landed there.
			/// </summary>
			Error,
			Halted,
			Paused,
			PausedBeforeStore,
			RunningInterrupted,
			RunningImpulse,
			Stored,
			/// <summary>
			/// These three are holding states with very few exits. wfstore leaves only on
			/// HasStoredData or HasNotStoredData. wfpause and wfpauseStore leave only on Pause.
			/// Every other event, including Stop, Reset and DiskRemoved, is ignored in them.
			/// </summary>
			wfstore,
			wfpause,
			wfpauseStore,
			WaitForTrigger,
			Escape,
			Buildup,
			Stopped,
			/// <summary>
			/// Count is a sentinel, not a state. It is the number of real states and is used as the
			/// size of the table.
			/// </summary>
			Count
		}

		/// <summary>
		/// This is the single value that TransitionArgs carries to subscribers, and each handler
		/// sends exactly one of these values. Most names join the event and the state it fired in.
		/// For example, DoStopPaused is sent for Stop received in Paused. Some values are shared by
		/// two table entries, and the subscriber can't tell those entries apart by the output
		/// alone.
		/// </summary>
		public enum StateOutputs
		{
			/// <summary>
			/// DoNothing is sent on every self-loop that ignores an event, so a subscriber also
			/// receives it for events that change nothing. For example, Trigged in Stopped or
			/// FileIOError in any state produces DoNothing.
			/// </summary>
			DoNothing,
			DoStartHalted,
			DoStopStopped,
			DoResetStored,
			DoPauseWaitForTrigger,
			DoStartImpulseStopped,
			DoResetPaused,
			DoResetStopped,
			DoHasNotStoredDatawfstore,
			DoHasStoredDatawfstore,
			DoStartImpulseStored,
			DoResetWaitForTrigger,
			DoPauseRunningImpulse,
			DoStartAfterInternalCalibStopped,
			DoStorePaused,
			DoPausewfpause,
			DoPausewfpauseStore,
			/// <summary>
			/// DoMeasurementDoneImpulse and DoMeasurementDoneInterrupted are each sent for both
			/// MeasurementDone and MeasurementDoneStore. Only the target state differs between
			/// those two events: wfpause for the first, wfpauseStore for the second.
			/// </summary>
			DoMeasurementDoneImpulse,
			DoMeasurementDoneInterrupted,
			DoResetRunningImpulse,
			DoTriggedWaitForTrigger,
			DoPauseRunningInterrupted,
			DoResetRunningInterrupted,
			/// <summary>
			/// This value is sent by the handler named DoBuildupTimeReachedRunningInterrupted,
			/// which runs on BuildupTimeReached in Buildup. Code that switches on the outputs must
			/// match on this name, not on the handler's name.
			/// </summary>
			DoBuildupTimeReachedBuildup,
			DoEscapeTimeReachedRunningInterrupted,
			DoResetBuildup,
			DoEscapeTimeReachedEscape,
			DoResetEscape,
			DoPauseBuildup,
			DoStartInterruptedStopped,
			DoPauseEscape,
			DoStartInterruptedStored,
			DoBufferOverrunInFrontend,
			DoStartImpulsePaused,
			DoStartInterruptedPaused,
			DoStopEscape,
			DoStopStored,
			DoStopBuildup,
			DoStopPaused,
			DoStopRunningImpulse,
			DoStopWaitForTrigger,
			DoStopRunningInterrupted,
			DoDiskRemovedStopped,
			DoDiskRemovedStored,
			DoDiskRemovedWaitForTrigger,
			DoDiskRemovedRunningImpulse,
			DoDiskRemovedEscape,
			DoDiskRemovedBuildup,
			DoDiskRemovedRunningInterrupted,
			DoDiskRemovedPaused,
			DoNoFunction,
			/// <summary>
			/// Both of these outputs answer NextSerialFrequencyBand and both lead into Buildup.
			/// DoFirstSerialFrequencyBand is sent when the event arrives in Escape, and
			/// DoNextSerialFrequencyBand is sent when it arrives in RunningInterrupted.
			/// </summary>
			DoFirstSerialFrequencyBand,
			DoNextSerialFrequencyBand
		}

		/// <summary>
		/// These are the events fed to DoTransition. Each value, cast to int (Start is 0,
		/// NextSerialFrequencyBand is 18), picks a slot in the current state's row. Count (19) is
		/// the number of slots each state gets. Because every non-Error state registers all 19
		/// events, a new event needs 13 new RegisterTransition lines, placed before Count.
		/// </summary>
		public enum StateTransitions
		{
			Start,
			Stop,
			Pause,
			StartInterrupted,
			StartImpulse,
			/// <summary>
			/// Trigged changes state only in WaitForTrigger, where it moves to RunningImpulse.
			/// Every other state ignores it.
			/// </summary>
			Trigged,
			EscapeTimeReached,
			BuildupTimeReached,
			/// <summary>
			/// MeasurementDone leads from a running state to wfpause, and MeasurementDoneStore
			/// leads to wfpauseStore. The second path then goes through PausedBeforeStore, where
			/// only Store can leave.
			/// </summary>
			MeasurementDone,
			MeasurementDoneStore,
			Reset,
			Store,
			HasStoredData,
			HasNotStoredData,
			/// <summary>
			/// StartAfterInternalCalib acts only in Stopped. There it jumps straight to
			/// RunningInterrupted.
			/// </summary>
			StartAfterInternalCalib,
			/// <summary>
			/// FileIOError and BufferOverrunInFrontend are self-loops on DoNothing in every state,
			/// so neither event ever changes the state.
			/// </summary>
			FileIOError,
			/// <summary>
			/// DiskRemoved sends Paused, Stored, WaitForTrigger, RunningImpulse, Escape, Buildup
			/// and RunningInterrupted to Stopped. Stopped stays where it is but sends its own
			/// output. Halted and the four holding states ignore the event.
			/// </summary>
			DiskRemoved,
			BufferOverrunInFrontend,
			/// <summary>
			/// NextSerialFrequencyBand changes state only in Escape and RunningInterrupted, and
			/// both lead to Buildup. Every other state ignores it.
			/// </summary>
			NextSerialFrequencyBand,
			Count
		}

		/// <summary>
		/// The source argument is always the machine itself, because every handler passes this. The
		/// args carry the output code for the transition just taken.
		/// </summary>
		public delegate void TransitionEventHandler(object source, TransitionArgs args);
		/// <summary>
		/// This event is the only channel through which the machine's decisions reach other code.
		/// It is raised once by whichever handler is registered for the event and state taken.
		/// </summary>
		public event TransitionEventHandler MeasurementControl;
		
		/// <summary>
		/// A new instance is created for each raise, so arguments from two different transitions
		/// are never the same object.
		/// </summary>
		public class TransitionArgs : EventArgs 
		{
			/// <summary>
			/// The constructor only stores the output code. No other data travels with the event.
			/// </summary>
			public TransitionArgs(StateOutputs stateOutputs)
			{
				this.stateOutputs = stateOutputs;
			}
			/// <summary>
			/// This is a public, writable field. Every handler sets it through the constructor and
			/// never changes it afterwards.
			/// </summary>
			public StateOutputs stateOutputs;
		}
		#endregion

		/// <summary> Constructor </summary>
		public RTMeasurementStateMachine() : base((int)States.Count)
		{
			#region State Definitions

			// Error gets zero slots, so no event is mapped out of it. It is listed first because
			// it is state 0.
			RegisterState((int)States.Error, 0);
			// Halted and every state after it get 19 slots, one for each StateTransitions value 0
			// to 18. RegisterTransition fills these slots below.
			RegisterState((int)States.Halted, (int)StateTransitions.Count);
			RegisterState((int)States.Paused, (int)StateTransitions.Count);
			RegisterState((int)States.PausedBeforeStore, (int)StateTransitions.Count);
			RegisterState((int)States.RunningInterrupted, (int)StateTransitions.Count);
			RegisterState((int)States.RunningImpulse, (int)StateTransitions.Count);
			RegisterState((int)States.Stored, (int)StateTransitions.Count);
			RegisterState((int)States.wfstore, (int)StateTransitions.Count);
			RegisterState((int)States.wfpause, (int)StateTransitions.Count);
			RegisterState((int)States.wfpauseStore, (int)StateTransitions.Count);
			RegisterState((int)States.WaitForTrigger, (int)StateTransitions.Count);
			RegisterState((int)States.Escape, (int)StateTransitions.Count);
			RegisterState((int)States.Buildup, (int)StateTransitions.Count);
			RegisterState((int)States.Stopped, (int)StateTransitions.Count);
			#endregion

			#region State Transition Definitions

			// From here on, each state gets a block of 19 lines in StateTransitions order. The
			// layout is (source state, event, target state, handler). In Halted, only Start
			// leaves: it goes to Stopped with DoStartHalted, and the other 18 events loop back on
			// DoNothing. Since the machine starts in Halted, Start is the first event that has any
			// effect.
			RegisterTransition((int)States.Halted, (int)StateTransitions.Start, (int)States.Stopped, new OnTransitionHandler(DoStartHalted));
			RegisterTransition((int)States.Halted, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.Pause, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.StartInterrupted, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.StartImpulse, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.Trigged, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.EscapeTimeReached, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.BuildupTimeReached, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.MeasurementDone, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.MeasurementDoneStore, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.Reset, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.Store, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.HasStoredData, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.HasNotStoredData, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.StartAfterInternalCalib, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.FileIOError, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.DiskRemoved, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Halted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Halted, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Halted, new OnTransitionHandler(DoNothing));
			// Paused has several exits. Stop goes to Halted and Reset or DiskRemoved go to
			// Stopped. The two start events begin a new run, and Store begins saving. Start itself
			// is ignored here, because it only has meaning in Halted.
			RegisterTransition((int)States.Paused, (int)StateTransitions.Start, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopPaused));
			RegisterTransition((int)States.Paused, (int)StateTransitions.Pause, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// Paused, Stored and Stopped all send StartInterrupted to Escape and StartImpulse to
			// WaitForTrigger. Each of those source states sends its own output, so the subscriber
			// learns where the new run began.
			RegisterTransition((int)States.Paused, (int)StateTransitions.StartInterrupted, (int)States.Escape, new OnTransitionHandler(DoStartInterruptedPaused));
			RegisterTransition((int)States.Paused, (int)StateTransitions.StartImpulse, (int)States.WaitForTrigger, new OnTransitionHandler(DoStartImpulsePaused));
			RegisterTransition((int)States.Paused, (int)StateTransitions.Trigged, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.EscapeTimeReached, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.BuildupTimeReached, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.MeasurementDone, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.MeasurementDoneStore, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// Reset from Paused goes to Stopped, not back to a running state. Stored behaves the
			// same way.
			RegisterTransition((int)States.Paused, (int)StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetPaused));
			// Store moves Paused to wfstore with DoStorePaused. The answer to whether data was
			// stored then decides between Stored and Paused.
			RegisterTransition((int)States.Paused, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));
			RegisterTransition((int)States.Paused, (int)StateTransitions.HasStoredData, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.StartAfterInternalCalib, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// This is an example of DiskRemoved while paused. Paused goes to Stopped with
			// DoDiskRemovedPaused, which drops the run.
			RegisterTransition((int)States.Paused, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedPaused));
			RegisterTransition((int)States.Paused, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Paused, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Paused, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// PausedBeforeStore is reached only by Pause from wfpauseStore, and Store is its only
			// exit. Stop, Reset and DiskRemoved are all ignored here.
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.Start, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.Stop, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.Pause, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.StartInterrupted, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.StartImpulse, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.Trigged, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.EscapeTimeReached, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.BuildupTimeReached, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.MeasurementDone, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.MeasurementDoneStore, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.Reset, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			// This entry reuses DoStorePaused, so Store sends the same output from
			// PausedBeforeStore as from Paused. Both entries lead to wfstore.
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.HasStoredData, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.HasNotStoredData, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.StartAfterInternalCalib, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.FileIOError, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.DiskRemoved, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.BufferOverrunInFrontend, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.PausedBeforeStore, (int)StateTransitions.NextSerialFrequencyBand, (int)States.PausedBeforeStore, new OnTransitionHandler(DoNothing));
			// RunningInterrupted is the measuring phase of the interrupted cycle, which runs
			// Escape to Buildup to RunningInterrupted. Its exits are Stop to Halted and Pause or
			// DiskRemoved to Stopped. EscapeTimeReached and NextSerialFrequencyBand go back to
			// Buildup, and the two MeasurementDone events go to the holding states.
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.Start, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopRunningInterrupted));
			// Pause from a running state goes to Stopped, not to Paused. Paused is reached only
			// through wfpause (on Pause) or through wfstore (on HasNotStoredData).
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.Pause, (int)States.Stopped, new OnTransitionHandler(DoPauseRunningInterrupted));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.StartInterrupted, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.StartImpulse, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.Trigged, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			// EscapeTimeReached loops the cycle back to Buildup. A worked trace: Stopped goes to
			// Escape on StartInterrupted, Escape goes to Buildup on EscapeTimeReached, Buildup
			// goes to RunningInterrupted on BuildupTimeReached, and RunningInterrupted returns to
			// Buildup on EscapeTimeReached. This loop repeats until MeasurementDone arrives.
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.EscapeTimeReached, (int)States.Buildup, new OnTransitionHandler(DoEscapeTimeReachedRunningInterrupted));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.BuildupTimeReached, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			// Both MeasurementDone events use DoMeasurementDoneInterrupted. MeasurementDone leads
			// to wfpause and MeasurementDoneStore leads to wfpauseStore.
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.MeasurementDone, (int)States.wfpause, new OnTransitionHandler(DoMeasurementDoneInterrupted));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.MeasurementDoneStore, (int)States.wfpauseStore, new OnTransitionHandler(DoMeasurementDoneInterrupted));
			// Reset from the interrupted cycle goes back to Escape with DoResetRunningInterrupted.
			// This restarts the cycle rather than stopping it. Buildup does the same.
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoResetRunningInterrupted));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.Store, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.HasStoredData, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.HasNotStoredData, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.StartAfterInternalCalib, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.FileIOError, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedRunningInterrupted));
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.BufferOverrunInFrontend, (int)States.RunningInterrupted, new OnTransitionHandler(DoNothing));
			// NextSerialFrequencyBand goes back to Buildup with DoNextSerialFrequencyBand. The
			// matching entry in Escape sends DoFirstSerialFrequencyBand instead.
			RegisterTransition((int)States.RunningInterrupted, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Buildup, new OnTransitionHandler(DoNextSerialFrequencyBand));
			// RunningImpulse is entered only through Trigged in WaitForTrigger. Its exits are
			// Stop, Pause, Reset, DiskRemoved and the two MeasurementDone events.
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.Start, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopRunningImpulse));
			// As in the interrupted mode, Pause during an impulse run goes to Stopped with
			// DoPauseRunningImpulse.
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.Pause, (int)States.Stopped, new OnTransitionHandler(DoPauseRunningImpulse));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.StartInterrupted, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.StartImpulse, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.Trigged, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.EscapeTimeReached, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.BuildupTimeReached, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			// The two MeasurementDone events share DoMeasurementDoneImpulse. MeasurementDone leads
			// to wfpause and MeasurementDoneStore leads to wfpauseStore.
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.MeasurementDone, (int)States.wfpause, new OnTransitionHandler(DoMeasurementDoneImpulse));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.MeasurementDoneStore, (int)States.wfpauseStore, new OnTransitionHandler(DoMeasurementDoneImpulse));
			// Reset during an impulse run goes back to WaitForTrigger, so the next Trigged starts
			// a new run.
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.Reset, (int)States.WaitForTrigger, new OnTransitionHandler(DoResetRunningImpulse));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.Store, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.HasStoredData, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.HasNotStoredData, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.StartAfterInternalCalib, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.FileIOError, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedRunningImpulse));
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.BufferOverrunInFrontend, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			// Unlike RunningInterrupted, impulse runs ignore NextSerialFrequencyBand,
			// EscapeTimeReached and BuildupTimeReached.
			RegisterTransition((int)States.RunningImpulse, (int)StateTransitions.NextSerialFrequencyBand, (int)States.RunningImpulse, new OnTransitionHandler(DoNothing));
			// Stored is reached only when wfstore receives HasStoredData. From here the two start
			// events begin new runs, Stop goes to Halted, and Reset or DiskRemoved go to Stopped.
			RegisterTransition((int)States.Stored, (int)StateTransitions.Start, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStored));
			RegisterTransition((int)States.Stored, (int)StateTransitions.Pause, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.StartInterrupted, (int)States.Escape, new OnTransitionHandler(DoStartInterruptedStored));
			RegisterTransition((int)States.Stored, (int)StateTransitions.StartImpulse, (int)States.WaitForTrigger, new OnTransitionHandler(DoStartImpulseStored));
			RegisterTransition((int)States.Stored, (int)StateTransitions.Trigged, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.EscapeTimeReached, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.BuildupTimeReached, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.MeasurementDone, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.MeasurementDoneStore, (int)States.Stored, new OnTransitionHandler(DoNothing));
			// Reset from Stored goes to Stopped with DoResetStored, which is the same target as
			// Reset from Paused.
			RegisterTransition((int)States.Stored, (int)StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetStored));
			RegisterTransition((int)States.Stored, (int)StateTransitions.Store, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.HasStoredData, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.HasNotStoredData, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.StartAfterInternalCalib, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.FileIOError, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedStored));
			RegisterTransition((int)States.Stored, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Stored, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stored, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Stored, new OnTransitionHandler(DoNothing));
			// wfstore waits for the answer to a Store request, and every event except the two
			// answers is ignored. This includes Stop, Reset and DiskRemoved.
			RegisterTransition((int)States.wfstore, (int)StateTransitions.Start, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.Stop, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.Pause, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.StartInterrupted, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.StartImpulse, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.Trigged, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.EscapeTimeReached, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.BuildupTimeReached, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.MeasurementDone, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.MeasurementDoneStore, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.Reset, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			// HasStoredData leads to Stored, and HasNotStoredData leads back to Paused. For
			// example, a store from Paused that saves nothing goes Paused, then wfstore, then
			// Paused again. A store from PausedBeforeStore that saves nothing ends in Paused, not
			// in PausedBeforeStore.
			RegisterTransition((int)States.wfstore, (int)StateTransitions.HasStoredData, (int)States.Stored, new OnTransitionHandler(DoHasStoredDatawfstore));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoHasNotStoredDatawfstore));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.StartAfterInternalCalib, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.FileIOError, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.DiskRemoved, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.BufferOverrunInFrontend, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfstore, (int)StateTransitions.NextSerialFrequencyBand, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			// wfpause follows MeasurementDone, and Pause is its only exit. All other events, Stop
			// included, loop back on DoNothing.
			RegisterTransition((int)States.wfpause, (int)StateTransitions.Start, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.Stop, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			// Pause completes the end of the measurement, leading to Paused with DoPausewfpause.
			RegisterTransition((int)States.wfpause, (int)StateTransitions.Pause, (int)States.Paused, new OnTransitionHandler(DoPausewfpause));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.StartInterrupted, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.StartImpulse, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.Trigged, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.EscapeTimeReached, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.BuildupTimeReached, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.MeasurementDone, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.MeasurementDoneStore, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.Reset, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.Store, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.HasStoredData, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.HasNotStoredData, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.StartAfterInternalCalib, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.FileIOError, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.DiskRemoved, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.BufferOverrunInFrontend, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpause, (int)StateTransitions.NextSerialFrequencyBand, (int)States.wfpause, new OnTransitionHandler(DoNothing));
			// wfpauseStore follows MeasurementDoneStore. As with wfpause, Pause is its only exit.
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.Start, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.Stop, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			// Pause leads to PausedBeforeStore with DoPausewfpauseStore. From there only Store can
			// move on.
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.Pause, (int)States.PausedBeforeStore, new OnTransitionHandler(DoPausewfpauseStore));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.StartInterrupted, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.StartImpulse, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.Trigged, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.EscapeTimeReached, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.BuildupTimeReached, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.MeasurementDone, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.MeasurementDoneStore, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.Reset, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.Store, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.HasStoredData, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.HasNotStoredData, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.StartAfterInternalCalib, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.FileIOError, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.DiskRemoved, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.BufferOverrunInFrontend, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.wfpauseStore, (int)StateTransitions.NextSerialFrequencyBand, (int)States.wfpauseStore, new OnTransitionHandler(DoNothing));
			// WaitForTrigger is the armed state of impulse mode, entered on StartImpulse from
			// Paused, Stored or Stopped, or on Reset from RunningImpulse.
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Start, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopWaitForTrigger));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Pause, (int)States.Stopped, new OnTransitionHandler(DoPauseWaitForTrigger));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.StartInterrupted, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.StartImpulse, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			// Trigged starts the impulse measurement, leading to RunningImpulse with
			// DoTriggedWaitForTrigger.
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Trigged, (int)States.RunningImpulse, new OnTransitionHandler(DoTriggedWaitForTrigger));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.EscapeTimeReached, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.BuildupTimeReached, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.MeasurementDone, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.MeasurementDoneStore, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			// Reset keeps the machine in WaitForTrigger but uses DoResetWaitForTrigger, not
			// DoNothing. The subscriber therefore still gets a distinct output although the state
			// doesn't change. Escape and Stopped handle Reset the same way.
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Reset, (int)States.WaitForTrigger, new OnTransitionHandler(DoResetWaitForTrigger));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Store, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.HasStoredData, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.HasNotStoredData, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.StartAfterInternalCalib, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.FileIOError, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedWaitForTrigger));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.BufferOverrunInFrontend, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.NextSerialFrequencyBand, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			// Escape is the first phase of the interrupted cycle. It is entered on
			// StartInterrupted, or on Reset from RunningInterrupted, Buildup or Escape itself.
			RegisterTransition((int)States.Escape, (int)StateTransitions.Start, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopEscape));
			RegisterTransition((int)States.Escape, (int)StateTransitions.Pause, (int)States.Stopped, new OnTransitionHandler(DoPauseEscape));
			RegisterTransition((int)States.Escape, (int)StateTransitions.StartInterrupted, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.StartImpulse, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.Trigged, (int)States.Escape, new OnTransitionHandler(DoNothing));
			// EscapeTimeReached moves Escape to Buildup with DoEscapeTimeReachedEscape. This is a
			// different output from the one sent when RunningInterrupted receives the same event.
			RegisterTransition((int)States.Escape, (int)StateTransitions.EscapeTimeReached, (int)States.Buildup, new OnTransitionHandler(DoEscapeTimeReachedEscape));
			RegisterTransition((int)States.Escape, (int)StateTransitions.BuildupTimeReached, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.MeasurementDone, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.MeasurementDoneStore, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoResetEscape));
			RegisterTransition((int)States.Escape, (int)StateTransitions.Store, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.HasStoredData, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.HasNotStoredData, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.StartAfterInternalCalib, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.FileIOError, (int)States.Escape, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Escape, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedEscape));
			RegisterTransition((int)States.Escape, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Escape, new OnTransitionHandler(DoNothing));
			// NextSerialFrequencyBand from Escape also leads to Buildup, but sends
			// DoFirstSerialFrequencyBand. This sets it apart from the same event in
			// RunningInterrupted, which sends DoNextSerialFrequencyBand.
			RegisterTransition((int)States.Escape, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Buildup, new OnTransitionHandler(DoFirstSerialFrequencyBand));
			// Buildup sits between Escape or RunningInterrupted and the next measuring phase.
			// BuildupTimeReached is the only event that moves it forward.
			RegisterTransition((int)States.Buildup, (int)StateTransitions.Start, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopBuildup));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.Pause, (int)States.Stopped, new OnTransitionHandler(DoPauseBuildup));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.StartInterrupted, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.StartImpulse, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.Trigged, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.EscapeTimeReached, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			// BuildupTimeReached moves Buildup to RunningInterrupted. Its handler sends the output
			// DoBuildupTimeReachedBuildup.
			RegisterTransition((int)States.Buildup, (int)StateTransitions.BuildupTimeReached, (int)States.RunningInterrupted, new OnTransitionHandler(DoBuildupTimeReachedRunningInterrupted));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.MeasurementDone, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.MeasurementDoneStore, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			// Reset during Buildup restarts the cycle at Escape with DoResetBuildup.
			RegisterTransition((int)States.Buildup, (int)StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoResetBuildup));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.Store, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.HasStoredData, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.HasNotStoredData, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.StartAfterInternalCalib, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.FileIOError, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedBuildup));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Buildup, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			// Stopped is the idle state after Start from Halted, after a Pause while running, and
			// after Reset or DiskRemoved. From here, the two start events or
			// StartAfterInternalCalib begin a run, and Stop returns to Halted.
			RegisterTransition((int)States.Stopped, (int)StateTransitions.Start, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStopped));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.Pause, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			// StartInterrupted from Stopped enters Escape, and StartImpulse enters WaitForTrigger.
			// Each start event sends its own Stopped-specific output.
			RegisterTransition((int)States.Stopped, (int)StateTransitions.StartInterrupted, (int)States.Escape, new OnTransitionHandler(DoStartInterruptedStopped));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.StartImpulse, (int)States.WaitForTrigger, new OnTransitionHandler(DoStartImpulseStopped));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.Trigged, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.EscapeTimeReached, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.BuildupTimeReached, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.MeasurementDone, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.MeasurementDoneStore, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			// Reset while already stopped stays in Stopped but still sends DoResetStopped.
			RegisterTransition((int)States.Stopped, (int)StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetStopped));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.Store, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.HasStoredData, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.HasNotStoredData, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			// StartAfterInternalCalib goes straight to RunningInterrupted. It skips Escape and
			// Buildup, so no escape or buildup phase precedes this first measurement.
			RegisterTransition((int)States.Stopped, (int)StateTransitions.StartAfterInternalCalib, (int)States.RunningInterrupted, new OnTransitionHandler(DoStartAfterInternalCalibStopped));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.FileIOError, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			// DiskRemoved in Stopped doesn't move the machine but sends DoDiskRemovedStopped. This
			// matches the outputs sent by the states that DiskRemoved moves into Stopped.
			RegisterTransition((int)States.Stopped, (int)StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedStopped));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			RegisterTransition((int)States.Stopped, (int)StateTransitions.NextSerialFrequencyBand, (int)States.Stopped, new OnTransitionHandler(DoNothing));
			#endregion

			// Start places the machine in Halted. Only Start leaves Halted, so callers have to
			// send Start before any other event has an effect.
			Start((int)States.Halted);
		}

		/// <summary> Sends a transition to the statemachine and causes the appropriate transition </summary>
		/// <remarks> If the new state is the Error state, an exception is thrown </remarks>
		public void DoTransition(StateTransitions transition)
		{
			// The lock on the instance makes transitions from several threads run one at a time.
			// Because of this, previousState and the Error check both refer to the same
			// transition.
			lock ( this ) 
			{
				// previousState is read before the transition, because afterwards CurrentState
				// reports the target state. The old state is needed only for the exception
				// message.
				States previousState = CurrentState;
				// The enum is cast to its slot index; for example, Store becomes 11. The base
				// class then looks up the entry for that slot in the current state's row.
				base.DoTransition((int)transition);
				// The state is checked after the transition. For example, Stop in Paused moves to
				// Halted and returns normally, while an event that leaves the machine in Error
				// throws.
				if (CurrentState == States.Error) 
				{
					// The enum values are concatenated by name, so the message reads like
					// "transition Store was executed in state Stopped". The exception doesn't undo
					// the move, so the machine remains in Error. The lock is released as the
					// exception leaves the block.
					throw new InvalidOperationException( "Error State reached, transition " + transition + " was executed in state " + previousState);
				}
			}
		}

		#region State Outputs

		/// <summary>
		/// Every handler below follows the same pattern. It builds TransitionArgs with its own
		/// output code and raises MeasurementControl with this as the source. DoNothing is the
		/// handler for every self-loop that ignores an event.
		/// </summary>
		private void DoNothing()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoNothing);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoStartHalted runs only for Start in Halted, which is the single entry that moves the
		/// machine from Halted to Stopped.
		/// </summary>
		private void DoStartHalted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartHalted);
			MeasurementControl( this, args );
		}
		private void DoStopStopped()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopStopped);
			MeasurementControl( this, args );
		}
		private void DoResetStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetStored);
			MeasurementControl( this, args );
		}
		private void DoPauseWaitForTrigger()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseWaitForTrigger);
			MeasurementControl( this, args );
		}
		private void DoStartImpulseStopped()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartImpulseStopped);
			MeasurementControl( this, args );
		}
		private void DoResetPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetPaused);
			MeasurementControl( this, args );
		}
		private void DoResetStopped()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetStopped);
			MeasurementControl( this, args );
		}
		private void DoHasNotStoredDatawfstore()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoHasNotStoredDatawfstore);
			MeasurementControl( this, args );
		}
		private void DoHasStoredDatawfstore()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoHasStoredDatawfstore);
			MeasurementControl( this, args );
		}
		private void DoStartImpulseStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartImpulseStored);
			MeasurementControl( this, args );
		}
		private void DoResetWaitForTrigger()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetWaitForTrigger);
			MeasurementControl( this, args );
		}
		private void DoPauseRunningImpulse()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseRunningImpulse);
			MeasurementControl( this, args );
		}
		private void DoStartAfterInternalCalibStopped()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartAfterInternalCalibStopped);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoStorePaused is registered for Store in both Paused and PausedBeforeStore, so the
		/// subscriber gets the same output from either state.
		/// </summary>
		private void DoStorePaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStorePaused);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoPausewfpause runs on Pause in wfpause, which ends a measurement that has no store
		/// request, leading to Paused.
		/// </summary>
		private void DoPausewfpause()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPausewfpause);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoPausewfpauseStore runs on Pause in wfpauseStore, leading to PausedBeforeStore, where
		/// Store is the only way on.
		/// </summary>
		private void DoPausewfpauseStore()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPausewfpauseStore);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoMeasurementDoneImpulse is registered for both MeasurementDone and MeasurementDoneStore
		/// in RunningImpulse.
		/// </summary>
		private void DoMeasurementDoneImpulse()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoMeasurementDoneImpulse);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoMeasurementDoneInterrupted is registered for both MeasurementDone and
		/// MeasurementDoneStore in RunningInterrupted. The two entries differ only in their target
		/// state.
		/// </summary>
		private void DoMeasurementDoneInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoMeasurementDoneInterrupted);
			MeasurementControl( this, args );
		}
		private void DoResetRunningImpulse()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetRunningImpulse);
			MeasurementControl( this, args );
		}
		private void DoTriggedWaitForTrigger()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoTriggedWaitForTrigger);
			MeasurementControl( this, args );
		}
		private void DoPauseRunningInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseRunningInterrupted);
			MeasurementControl( this, args );
		}
		private void DoResetRunningInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetRunningInterrupted);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// This handler runs on BuildupTimeReached in Buildup, and the value it sends is
		/// DoBuildupTimeReachedBuildup, not a value matching its own name.
		/// </summary>
		private void DoBuildupTimeReachedRunningInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoBuildupTimeReachedBuildup);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoEscapeTimeReachedRunningInterrupted runs when RunningInterrupted receives
		/// EscapeTimeReached, sending the machine back to Buildup.
		/// </summary>
		private void DoEscapeTimeReachedRunningInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoEscapeTimeReachedRunningInterrupted);
			MeasurementControl( this, args );
		}
		private void DoResetBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetBuildup);
			MeasurementControl( this, args );
		}
		private void DoEscapeTimeReachedEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoEscapeTimeReachedEscape);
			MeasurementControl( this, args );
		}
		private void DoResetEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoResetEscape);
			MeasurementControl( this, args );
		}
		private void DoPauseBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseBuildup);
			MeasurementControl( this, args );
		}
		private void DoStartInterruptedStopped()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartInterruptedStopped);
			MeasurementControl( this, args );
		}
		private void DoPauseEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseEscape);
			MeasurementControl( this, args );
		}
		private void DoStartInterruptedStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartInterruptedStored);
			MeasurementControl( this, args );
		}
		private void DoBufferOverrunInFrontend()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoBufferOverrunInFrontend);
			MeasurementControl( this, args );
		}
		private void DoNoFunction()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoNoFunction);
			MeasurementControl( this, args );
		}
		private void DoStartImpulsePaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartImpulsePaused);
			MeasurementControl( this, args );
		}
		private void DoStartInterruptedPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStartInterruptedPaused);
			MeasurementControl( this, args );
		}
		private void DoStopEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopEscape);
			MeasurementControl( this, args );
		}
		private void DoStopStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopStored);
			MeasurementControl( this, args );
		}
		private void DoStopBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopBuildup);
			MeasurementControl( this, args );
		}
		private void DoStopPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopPaused);
			MeasurementControl( this, args );
		}
		private void DoStopRunningImpulse()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopRunningImpulse);
			MeasurementControl( this, args );
		}
		private void DoStopWaitForTrigger()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopWaitForTrigger);
			MeasurementControl( this, args );
		}
		private void DoStopRunningInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoStopRunningInterrupted);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedStopped()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedStopped);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedStored()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedStored);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedWaitForTrigger()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedWaitForTrigger);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedRunningImpulse()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedRunningImpulse);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedEscape);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedBuildup);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedRunningInterrupted()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedRunningInterrupted);
			MeasurementControl( this, args );
		}
		private void DoDiskRemovedPaused()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedPaused);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoFirstSerialFrequencyBand runs on NextSerialFrequencyBand in Escape, moving the machine
		/// to Buildup.
		/// </summary>
		private void DoFirstSerialFrequencyBand()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoFirstSerialFrequencyBand);
			MeasurementControl( this, args );
		}
		/// <summary>
		/// DoNextSerialFrequencyBand runs on NextSerialFrequencyBand in RunningInterrupted, also
		/// moving the machine to Buildup.
		/// </summary>
		private void DoNextSerialFrequencyBand()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.DoNextSerialFrequencyBand);
			MeasurementControl( this, args );
		}
		#endregion

		/// <summary> Gets the current state as States </summary>
		public States CurrentState
		{
			// This property hides the base member and returns the state as the States enum.
			get 
			{
				// The base stores the state as an int, and the cast maps it back by enum position.
				// For example, 13 becomes Stopped and 1 becomes Halted.
				return (States)base.CurrentState;
			}
		}

	} // end of class RTMeasurementStateMachine
} // end of namespace PRIROLOR.BasicEnv.Application.BasicEnv
