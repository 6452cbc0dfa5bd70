using System;
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This is a measurement state machine (also a TransitionTable). Each cell in the transition table can be executed in three steps:
    /// 1) Performing defined output (using the delegate)
    /// 2) Assigning new state
    /// 3) Send response - which has the return value and an input parameter.
    ///
    /// Variable and Method naming usage:
    /// - States: these are the actual states of the object at any given time.
    /// - Transitions: these are actions happening. Transitions are methods known from the IOCardFrontend interface
    /// - StateOutputs: these are not really states/transitions, only actions/reactions. Outputs are used to indicate errors and
    ///   return codes to the UI level
    /// </summary>
    public class MeasurementStateMachine : StateMachine
    {
        #region Type Definitions
        // StateTransitions
        //
        // Description:
        //      Used for indexing through the state machine, these are the variable that a program needs to check or to call to 
        //      change the "state" of the program.
        //
        // Used by:
        //      2270DoTransition
        //
        // Useful for:
        //      Changing the "state" of the program
        public enum StateTransitions
        {
            Start,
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
            FileIOError,
            DiskRemoved,
            BufferOverrunInFrontend,
			PauseContinueEscape,
			EscapeTimeReached,
			BuildupTimeReached,
            ResetEscape,
			TriggerWaiting,
			TriggerEscape,
            /// <summary>
            /// Count is not a transition. It sizes each state's row in the constructor and must
            /// remain last, or a row will be too short for the values after it.
            /// </summary>
            Count
        };

        
        // StateOutputs
        //
        // Description:
        //      This indicates what sort of functions should be perfomed based on the input from the "state" variable. This is in
        //      addition to actually changing the "state" variable. 
        //
        // Used by:
        //      MeasurementStateMachine->ArgumentTransition
        public enum StateOutputs
        {
            /// <summary>
            /// Nothing and NoFunction are different outputs. Nothing is sent when an event is
            /// accepted but needs no action from the host. NoFunction is sent when the user asks
            /// for something that has no meaning in the current state, such as BackErase while
            /// Halted.
            /// </summary>
            Nothing, Start, Stop, Pause, Continue, BackErase, Reset, StoreMeasFromPaused, PauseBackErase, PresetPause, ResetStart, 
            ResetStartEscape, PauseStore, ResetStartFromStored, StartAfterInternalCalib, PauseStop, PresetTimeReached, 
            DiskRemovedFromRunning, DiskRemovedFromStored, DiskRemovedFromPaused, BufferOverrunInFrontend, ContinueEscape,
			EscapeTimeReached, BuildupTimeReached, ResetStartFromStoredEscape, PauseEscape, PauseBuildup, ResetEscape,
            ResetBuildup, WaitForTrigger, TriggerEscape, NoFunction
        };

        // States
        //
        // Description: State Enum
        //
        public enum States
        {
            /// <summary>
            /// Count sizes the state table passed to the base constructor and must stay last. Error
            /// is the value that DoTransition treats as a failed move.
            /// </summary>
            Error, Halted, Paused, Running, Stored, wfstore, ptReached, Escape, Buildup,WaitForTrigger,Count
        };

        #endregion

        #region Event Handling and Triggers

        // EventHandler for the report of the Measurement State Machine Performance
        //
        // Description: 
        //      Used for signaling the Host during a state transition
        //
        // Changes:
        //      FBK0073
        public delegate void TransitionEventHandler(object source, TransitionArgs args);
        
        // TransitionEventHandler signal/form definition for the event
        public event TransitionEventHandler MeasurementControl;
        // TransitionArgs
        //
        // Description: State Transition Argument
        public class TransitionArgs : EventArgs 
        {
            /// <summary>
            /// This is the only payload. The host chooses its action from this value alone and
            /// receives no state information.
            /// </summary>
            public StateOutputs stateOutputs;

            public TransitionArgs(StateOutputs stateOutputs) 
            {
                this.stateOutputs = stateOutputs;
            }
        }
        #endregion
        #region Constructor
        // 2270MeasurmentStateMachine Constructor
        //
        // Description: Creates the instance of the State Machine and initially starts the State Machine
        public MeasurementStateMachine() : base (Convert.ToInt32(States.Count))
        {
            // Error is registered with zero transitions, so no row exists to leave it, and nothing
            // in this class moves the machine out of Error once it is reached.
            base.RegisterState((int)States.Error, 0);
            // Every other state gets one slot per StateTransitions value, so
            // StateTransitions.Count must stay the last enum member. A new transition must be
            // registered in each of these nine states below.
            base.RegisterState((int)States.Halted, (int)StateTransitions.Count);
            base.RegisterState((int)States.Paused, (int)StateTransitions.Count);
            base.RegisterState((int)States.Running, (int)StateTransitions.Count);
            base.RegisterState((int)States.Stored, (int)StateTransitions.Count);
            base.RegisterState((int)States.wfstore, (int)StateTransitions.Count);
            base.RegisterState((int)States.ptReached, (int)StateTransitions.Count);
            base.RegisterState((int)States.Escape, (int)StateTransitions.Count);
            base.RegisterState((int)States.Buildup, (int)StateTransitions.Count);
            base.RegisterState((int)States.WaitForTrigger, (int)StateTransitions.Count);

            // HALTED STATE
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.Start, (int)States.Paused, new OnTransitionHandler(DoStart));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.PauseContinue, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.BackErase, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.Reset, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.Store, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
            // HasStoredData and HasNotStoredData answer a store request, so they are only accepted
            // in wfstore. In every other state except Escape and Buildup they lead to Error.
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.HasStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            // Halted ignores a preset pause, so a late timer event after Stop does not raise an
            // error. In Paused and Stored the same event leads to Error.
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.PauseFromPresetTime, (int)States.Halted, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.HasNotStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            // A start after internal calibration is only valid from Paused, which Start reaches
            // from Halted.
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.StartAfterInternalCalib, (int)States.Error, new OnTransitionHandler(DoNothing));
            // PresetTimeReached is accepted only in ptReached. In Halted, Paused, Running, Stored,
            // wfstore and WaitForTrigger it leads to Error.
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.PresetTimeReached, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.FileIOError, (int)States.Halted, new OnTransitionHandler(DoNothing));			
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.DiskRemoved, (int)States.Halted, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Halted, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Halted, new OnTransitionHandler(DoNothing));
           
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.PauseContinueEscape, (int)States.Halted, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.EscapeTimeReached, (int)States.Halted, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.BuildupTimeReached, (int)States.Halted, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.ResetEscape, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.TriggerWaiting, (int)States.Halted, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Halted, (int)StateTransitions.TriggerEscape, (int)States.Halted, new OnTransitionHandler(DoNothing));

			// PAUSED STATE
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.Start, (int)States.Paused, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStop));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.PauseContinue, (int)States.Running, new OnTransitionHandler(DoContinue));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.BackErase, (int)States.Paused, new OnTransitionHandler(DoBackErase));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.Reset, (int)States.Paused, new OnTransitionHandler(DoReset));
            // The store request is sent to the host, and the machine then waits in wfstore for
            // HasStoredData or HasNotStoredData.
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStoreMeasFromPaused));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.HasStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.PauseFromPresetTime, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.HasNotStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.StartAfterInternalCalib, (int)States.Running, new OnTransitionHandler(DoStartAfterInternalCalib));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.PresetTimeReached, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));            
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromPaused));
            base.RegisterTransition((int)States.Paused, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// The escape variant of continue goes through Escape, then Buildup on
			// EscapeTimeReached, then Running on BuildupTimeReached.
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.PauseContinueEscape, (int)States.Escape, new OnTransitionHandler(DoContinueEscape));
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.EscapeTimeReached, (int)States.Paused, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.BuildupTimeReached, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// ResetEscape in Paused sends the plain Reset output and stays in Paused.
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.ResetEscape, (int)States.Paused, new OnTransitionHandler(DoReset));
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.TriggerWaiting, (int)States.Paused, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Paused, (int)StateTransitions.TriggerEscape, (int)States.Paused, new OnTransitionHandler(DoNothing));
			// RUNNING STATE
            base.RegisterTransition((int)States.Running, (int)StateTransitions.Start, (int)States.Running, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoPauseStop));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPause));
            // BackErase while Running pauses the measurement as well, and the host receives the
            // combined PauseBackErase output.
            base.RegisterTransition((int)States.Running, (int)StateTransitions.BackErase, (int)States.Paused, new OnTransitionHandler(DoPauseBackErase));
            // Reset while Running stays in Running, and the host receives ResetStart.
            base.RegisterTransition((int)States.Running, (int)StateTransitions.Reset, (int)States.Running, new OnTransitionHandler(DoResetStart));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoPauseStore));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.HasStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            // A preset pause goes to ptReached. There, only PresetTimeReached (to Paused) or
            // FileIOError (to Paused) moves on. Start, Stop and the data replies lead to Error,
            // and all other events are ignored.
            base.RegisterTransition((int)States.Running, (int)StateTransitions.PauseFromPresetTime, (int)States.ptReached, new OnTransitionHandler(DoPresetPause));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.HasNotStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.StartAfterInternalCalib, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.PresetTimeReached, (int)States.Error, new OnTransitionHandler(DoNothing));
            // A file error stops the measurement by moving to Paused, but the host only receives
            // Nothing.
            base.RegisterTransition((int)States.Running, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Running, (int)StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromRunning));
            // A frontend overrun pauses the measurement and sends a dedicated output. The same
            // event in Paused, Stored, wfstore or ptReached is ignored.
            base.RegisterTransition((int)States.Running, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Paused, new OnTransitionHandler(DoBufferOverrunInFrontend));
			base.RegisterTransition((int)States.Running, (int)StateTransitions.PauseContinueEscape, (int)States.Paused, new OnTransitionHandler(DoPause));
			base.RegisterTransition((int)States.Running, (int)StateTransitions.EscapeTimeReached, (int)States.Running, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Running, (int)StateTransitions.BuildupTimeReached, (int)States.Running, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Running, (int)StateTransitions.ResetEscape, (int)States.Escape, new OnTransitionHandler(DoResetStartEscape));
			// Only Running can enter WaitForTrigger. TriggerEscape there returns to Running.
			base.RegisterTransition((int)States.Running, (int)StateTransitions.TriggerWaiting, (int)States.WaitForTrigger, new OnTransitionHandler(DoTriggerWait));
			base.RegisterTransition((int)States.Running, (int)StateTransitions.TriggerEscape, (int)States.Running, new OnTransitionHandler(DoNothing));

			// STORED STATE
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.Start, (int)States.Stored, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStop));
            // PauseContinue from Stored restarts the measurement: the host receives
            // ResetStartFromStored and the machine goes straight to Running.
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.PauseContinue, (int)States.Running, new OnTransitionHandler(DoResetStartFromStored));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.BackErase, (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            // Reset from Stored moves to Paused, not Halted.
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.Reset, (int)States.Paused, new OnTransitionHandler(DoReset));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.Store, (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.HasStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.PauseFromPresetTime, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.HasNotStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.StartAfterInternalCalib, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.PresetTimeReached, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromStored));
            base.RegisterTransition((int)States.Stored, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Paused, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Stored, (int)StateTransitions.PauseContinueEscape, (int)States.Escape, new OnTransitionHandler(DoResetStartFromStoredEscape));
			// Escape and buildup timer events arriving in Stored move the machine to Paused
			// without notifying the host with a specific action.
			base.RegisterTransition((int)States.Stored, (int)StateTransitions.EscapeTimeReached, (int)States.Paused, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Stored, (int)StateTransitions.BuildupTimeReached, (int)States.Paused, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Stored, (int)StateTransitions.ResetEscape, (int)States.Paused, new OnTransitionHandler(DoReset));
			base.RegisterTransition((int)States.Stored, (int)StateTransitions.TriggerWaiting, (int)States.Stored, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Stored, (int)StateTransitions.TriggerEscape, (int)States.Stored, new OnTransitionHandler(DoNothing));
            
			// wfstore STATE
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.Start, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.Stop, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.PauseContinue, (int)States.wfstore, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.BackErase, (int)States.wfstore, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.Reset, (int)States.wfstore, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoNothing));
            // The store succeeded, so the machine moves to Stored.
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.HasStoredData, (int)States.Stored, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.PauseFromPresetTime, (int)States.Error, new OnTransitionHandler(DoNothing));
            // The store did not happen, so the machine returns to Paused and the measurement can
            // be stored or continued again.
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.StartAfterInternalCalib, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.PresetTimeReached, (int)States.Error, new OnTransitionHandler(DoNothing));
            // A file error during the store also returns to Paused. A removed disk is ignored
            // here, unlike in Paused, Running and Stored.
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.DiskRemoved, (int)States.wfstore, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.wfstore, (int)StateTransitions.BufferOverrunInFrontend, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.wfstore, (int)StateTransitions.PauseContinueEscape, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.wfstore, (int)StateTransitions.EscapeTimeReached, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.wfstore, (int)StateTransitions.BuildupTimeReached, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.wfstore, (int)StateTransitions.ResetEscape, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.wfstore, (int)StateTransitions.TriggerWaiting, (int)States.wfstore, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.wfstore, (int)StateTransitions.TriggerEscape, (int)States.wfstore, new OnTransitionHandler(DoNothing));

			// PRESETTIME REACHED STATE
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.Start, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.Stop, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.PauseContinue, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.BackErase, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.Reset, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.Store, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.HasStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.PauseFromPresetTime, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.HasNotStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.StartAfterInternalCalib, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.PresetTimeReached, (int)States.Paused, new OnTransitionHandler(DoPresetTimeReached));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.DiskRemoved, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.BufferOverrunInFrontend, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.PauseContinueEscape, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.EscapeTimeReached, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.BuildupTimeReached, (int)States.ptReached, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.ptReached, (int)StateTransitions.ResetEscape, (int)States.ptReached, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.ptReached, (int)StateTransitions.TriggerWaiting, (int)States.ptReached, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.ptReached, (int)StateTransitions.TriggerEscape, (int)States.ptReached, new OnTransitionHandler(DoNothing));

			// ESCAPE STATE
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.Start, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.Stop, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.PauseContinue, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.BackErase, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.Store, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.HasStoredData, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.PauseFromPresetTime, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.HasNotStoredData, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.StartAfterInternalCalib, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.PresetTimeReached, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.FileIOError, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.DiskRemoved, (int)States.Escape, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Escape, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Escape, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Escape, (int)StateTransitions.PauseContinueEscape, (int)States.Paused, new OnTransitionHandler(DoPauseEscape));
			base.RegisterTransition((int)States.Escape, (int)StateTransitions.EscapeTimeReached, (int)States.Buildup, new OnTransitionHandler(DoEscapeTimeReached));
			base.RegisterTransition((int)States.Escape, (int)StateTransitions.BuildupTimeReached, (int)States.Escape, new OnTransitionHandler(DoNothing));
			// ResetEscape restarts the escape period in place, and the state does not change.
			base.RegisterTransition((int)States.Escape, (int)StateTransitions.ResetEscape, (int)States.Escape, new OnTransitionHandler(DoResetEscape));
			base.RegisterTransition((int)States.Escape, (int)StateTransitions.TriggerWaiting, (int)States.Escape, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Escape, (int)StateTransitions.TriggerEscape, (int)States.Escape, new OnTransitionHandler(DoNothing));

			// BUILDUP STATE
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.Start, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.Stop, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.PauseContinue, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.BackErase, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.Reset, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.Store, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.HasStoredData, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.PauseFromPresetTime, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.HasNotStoredData, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.StartAfterInternalCalib, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.PresetTimeReached, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.FileIOError, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.DiskRemoved, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Buildup, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.Buildup, (int)StateTransitions.PauseContinueEscape, (int)States.Paused, new OnTransitionHandler(DoPauseBuildup));
			base.RegisterTransition((int)States.Buildup, (int)StateTransitions.EscapeTimeReached, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Buildup, (int)StateTransitions.BuildupTimeReached, (int)States.Running, new OnTransitionHandler(DoBuildupTimeReached));
			// Resetting during buildup goes back to Escape, so both the escape and buildup periods
			// run again.
			base.RegisterTransition((int)States.Buildup, (int)StateTransitions.ResetEscape, (int)States.Escape, new OnTransitionHandler(DoResetBuildup));
			base.RegisterTransition((int)States.Buildup, (int)StateTransitions.TriggerWaiting, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.Buildup, (int)StateTransitions.TriggerEscape, (int)States.Buildup, new OnTransitionHandler(DoNothing));
			

			// WAITFORTRIGGER STATE
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Start, (int)States.Running, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoPauseStop));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPause));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.BackErase, (int)States.Paused, new OnTransitionHandler(DoPauseBackErase));
            // Reset keeps waiting for the trigger, and the host receives the same ResetStart as in
            // Running.
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Reset, (int)States.WaitForTrigger, new OnTransitionHandler(DoResetStart));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoPauseStore));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.HasStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.PauseFromPresetTime, (int)States.ptReached, new OnTransitionHandler(DoPresetPause));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.HasNotStoredData, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.StartAfterInternalCalib, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.PresetTimeReached, (int)States.Error, new OnTransitionHandler(DoNothing));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.FileIOError, (int)States.Paused, new OnTransitionHandler(DoNothing));
            // WaitForTrigger reuses the Running outputs for disk removal and overrun, so the host
            // cannot tell these two states apart from these outputs.
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.DiskRemoved, (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromRunning));
            base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.BufferOverrunInFrontend, (int)States.Paused, new OnTransitionHandler(DoBufferOverrunInFrontend));
			base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.PauseContinueEscape, (int)States.Paused, new OnTransitionHandler(DoPause));
			// The escape and buildup timer events end the trigger wait by moving to Running, with
			// only Nothing sent to the host.
			base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.EscapeTimeReached, (int)States.Running, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.BuildupTimeReached, (int)States.Running, new OnTransitionHandler(DoNothing));
			// Like Running, ResetEscape here restarts through Escape.
			base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.ResetEscape, (int)States.Escape, new OnTransitionHandler(DoResetStartEscape));
			base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.TriggerWaiting, (int)States.WaitForTrigger, new OnTransitionHandler(DoNothing));
			base.RegisterTransition((int)States.WaitForTrigger, (int)StateTransitions.TriggerEscape, (int)States.Running, new OnTransitionHandler(DoTriggerEscape));
			// The machine is started only after every row has been registered, so the first
			// DoTransition always finds a complete table. It begins in Halted.
			base.Start(((int)States.Halted));
        }
        #endregion
        #region Miscellaneous Functions
        // 2270DoTransition Function
        //
        // Description: Performs the given transition; throws if the error state is reached
        // Parameters:
        // Notes:
        public void DoTransition(StateTransitions transition)
        {
            // Locking serialises every call made through this overload, so the prevState captured
            // before a move always belongs to that same move. The event handlers run inside this
            // lock.
            lock (this)
            {
                States prevState = CurrentState;
                // The registered handler raises MeasurementControl during the move, so the host is
                // notified even when the move lands in Error and the exception below follows.
                DoTransition((int)transition);
                // Reaching Error is how an invalid event for the current state is reported. The
                // exception names both the event and the state it came from, for example
                // "transition Start was executed in state wfstore".
                if (CurrentState == States.Error)
                {
                    throw new System.InvalidOperationException("Error State reached, transition " + transition.ToString() + " was executed in state " + prevState.ToString());
                }
            }
        }

        // Current State Get Property
        //
        // Description: Returns the current state of the state machine
        // Parameters:
        // Notes:
        public new States CurrentState
        {
            // Casts the base integer back to States. This is valid only while the integers passed
            // to RegisterState match the States values.
            get { return (States)base.CurrentState; }
        }
        #endregion     
   
        #region Measurement State Machine Outputs
        // DoStart() function
        //
        // Description: The DoStart() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'start' the frontend axis.
        // Notes:
        // Transition: Halted->Paused
        private void DoStart()
        {
            // Each Do method sends exactly one output to the host. The state change itself is
            // carried out by the base class.
            TransitionArgs args = new TransitionArgs(StateOutputs.Start);
            MeasurementControl(this, args);
        }

        // DoStop() function
        //
        // Description: The DoStop() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'stop' the measurement process.
        // Notes:
        // Transition: Paused - Halted Or Stored->Halted
        private void DoStop()
        {
            // Used from Paused and Stored. Running and WaitForTrigger send PauseStop instead, so
            // the host pauses before stopping.
            TransitionArgs args = new TransitionArgs(StateOutputs.Stop);
            MeasurementControl(this, args);
        }

        // DoContinue() function
        //
        // Description: The DoContinue() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'continue' the measurement process. 
        // Notes:
        // Transition: Paused->Running
        private void DoContinue()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.Continue);
            MeasurementControl(this, args);
        }

        // DoPause() function
        //
        // Description: The DoPause() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'pause' the measurement process.
        // Notes:
        // Transition: Running->Paused
        private void DoPause()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.Pause);
            MeasurementControl(this, args);
        }

		/// <summary>
		/// Sent when the machine leaves Escape for Paused.
		/// </summary>
		private void DoPauseEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PauseEscape);
			MeasurementControl(this, args);
		}
		/// <summary>
		/// Sent when the machine leaves Buildup for Paused.
		/// </summary>
		private void DoPauseBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PauseBuildup);
			MeasurementControl(this, args);
		}


        // DoPauseStore() function
        //
        // Description: The DoPauseStore() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'pauseStore' the measurement process.
        // Notes:
        private void DoPauseStore()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.PauseStore);
            MeasurementControl(this, args);
        }

        // DoResetStart() function
        //
        // Description: The DoResetStart() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'resetStart' the measurement process.
        // Notes:
        private void DoResetStart()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.ResetStart);
            MeasurementControl(this, args);
        }

		/// <summary>
		/// Sent from Running or WaitForTrigger when ResetEscape restarts the measurement in Escape.
		/// </summary>
		private void DoResetStartEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ResetStartEscape);
			MeasurementControl(this, args);
		}



        // DoPauseBackErase() function
        //
        // Description: The DoPauseBackErase() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'pauseBackErase' the measurement process.
        // Notes:
        private void DoPauseBackErase()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.PauseBackErase);
            MeasurementControl(this, args);
        }

        // DoBackErase() function
        //
        // Description: The DoBackErase() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'backErase' the measurement process.
        // Notes:
        private void DoBackErase()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.BackErase);
            MeasurementControl(this, args);
        }

        // DoStoreMeasFromPaused() function
        //
        // Description: The DoStoreMeasFromPaused() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'storeMeasFromPaused' the measurement process.
        // Notes:
        private void DoStoreMeasFromPaused()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.StoreMeasFromPaused);
            MeasurementControl(this, args);
        }

        // DoReset() function
        //
        // Description: The DoReset() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'reset' the measurement process.
        // Notes:
        private void DoReset()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.Reset);
            MeasurementControl(this, args);
        }

        // DoResetStartFromStored() function
        //
        // Description: The DoResetStartFromStored() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'resetStartFromStored' the measurement process.
        // Notes:
        private void DoResetStartFromStored()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.ResetStartFromStored);
            MeasurementControl(this, args);
        }

		/// <summary>
		/// Sent when a stored measurement is restarted through Escape instead of directly in
		/// Running.
		/// </summary>
		private void DoResetStartFromStoredEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ResetStartFromStoredEscape);
			MeasurementControl(this, args);
		}

        // DoPresetPause() function
        //
        // Description: The DoPresetPause() function determines how the overall software should react (what state should it move to)
        // when the measurement is paused because the preset time has been reached.
        // Notes:
        private void DoPresetPause()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.PresetPause);
            MeasurementControl(this, args);
        }

        // DoStartAfterInternalCalib() function
        //
        // Description: The DoStartAfterInternalCalib() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'startAfterInternalCalib' the measurement process.
        // Notes:
        private void DoStartAfterInternalCalib()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.StartAfterInternalCalib);
            MeasurementControl(this, args);
        }

        
        // DoNoFunction() function
        //
        // Description: The DoNoFunction() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to cause a transition that cannot happen 
        // Notes:
        private void DoNoFunction()
        {
            // NoFunction rows keep the current state. They are used only in Halted and Stored.
            TransitionArgs args = new TransitionArgs(StateOutputs.NoFunction);
            MeasurementControl(this, args);
        }

        // DoNothing() function
        //
        // Description: The DoNothing() funciton determines how the overall software should react (what state should it move to)
        // when the frontend is supposed to cause a transition, but should not actually do anything. 
        // Notes:
        private void DoNothing()
        {
            // Used both for accepted moves and for rows that lead to Error. In the Error case this
            // output is sent before DoTransition throws.
            TransitionArgs args = new TransitionArgs(StateOutputs.Nothing);
            MeasurementControl(this, args);
        }

        // DoPauseStop() function
        //
        // Description: The DoPauseStop() function determines how the overall software should react (what state should it move to)
        // when the user/test has attempted to 'PauseStop' the measurement process. 
        // Notes:
        private void DoPauseStop()
        {
            // Used from Running and WaitForTrigger, where the measurement must be paused before it
            // is stopped.
            TransitionArgs args = new TransitionArgs(StateOutputs.PauseStop);
            MeasurementControl(this, args);
        }

        // DoDiskRemovedFromRunning() function
        //
        // Description: The DoDiskRemovedFromRunning() function determines how the overall software should react (what state should it move to)
        // when the disk has been removed from the running state. 
        // Notes:
        private void DoDiskRemovedFromRunning()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DiskRemovedFromRunning);
            MeasurementControl(this, args);
        }

        
        // DoBufferOverrunInFrontend() function
        //
        // Description: The DoBufferOverrunInFrontend() function determines how the overall software should react (what state should it move to)
        // when the buffer has been overrun in the frontend.
        // Notes:
        private void DoBufferOverrunInFrontend()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.BufferOverrunInFrontend);
            MeasurementControl(this, args);
        }

        
        // DoDiskRemovedFromStored() function
        //
        // Description: The DoDiskRemovedFromStored() function determines how the overall software should react (what state should it move to)
        // when the disk has been removed from the stored state. 
        // Notes:
        private void DoDiskRemovedFromStored()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DiskRemovedFromStored);
            MeasurementControl(this, args);
        }

        
        // DoDiskRemovedFromPaused() function
        //
        // Description: The DoDiskRemovedFromPaused() function determines how the overall software should react (what state should it move to)
        // when the disk has been removed from the paused state. 
        // Notes:
        private void DoDiskRemovedFromPaused()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DiskRemovedFromPaused);
            MeasurementControl(this, args);
        }

		/// <summary>
		/// Paused to Escape. This is the only path from Paused into the escape sequence.
		/// </summary>
		private void DoContinueEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ContinueEscape);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// Escape to Buildup.
		/// </summary>
		private void DoEscapeTimeReached()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.EscapeTimeReached);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// Buildup to Running. This is where the escape sequence ends and the measurement actually
		/// runs.
		/// </summary>
		private void DoBuildupTimeReached()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.BuildupTimeReached);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// Buildup to Escape.
		/// </summary>
		private void DoResetBuildup()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ResetBuildup);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// Escape to Escape.
		/// </summary>
		private void DoResetEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.ResetEscape);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// ptReached to Paused. This completes the two-step preset stop that begins with
		/// PresetPause.
		/// </summary>
		private void DoPresetTimeReached()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.PresetTimeReached);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// WaitForTrigger to Running.
		/// </summary>
		private void DoTriggerEscape()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.TriggerEscape);
			MeasurementControl(this, args);
		}

		/// <summary>
		/// Running to WaitForTrigger. The output is named WaitForTrigger, not TriggerWaiting like
		/// the transition that causes it.
		/// </summary>
		private void DoTriggerWait()
		{
			TransitionArgs args = new TransitionArgs(StateOutputs.WaitForTrigger);
			MeasurementControl(this, args);
		}

        #endregion
    }
}
