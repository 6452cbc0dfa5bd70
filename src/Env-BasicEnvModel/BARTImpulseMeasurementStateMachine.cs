/*
 * Drives the impulse measurement workflow as an eleven-state machine built on the platform
 * StateMachine base. The constructor registers every state and every allowed pair of state and
 * transition, binds each pair to a private output method, and then starts in Halted. Callers pass
 * BAMeasurementStateMachine.StateTransitions values to DoTransition, which serializes them under a
 * lock on the instance and hands them to the base class. Each output method only wraps its
 * matching StateOutputs value in TransitionArgs and raises MeasurementControl, so the subscriber
 * to that event does the real work. Null transitions are enabled, and their hook,
 * OnNullTransition, is overridden to do nothing.
 */
using System;
using PRIROLOR.Platform.Utility.StateMachine;

using States = PRIROLOR.BasicEnv.Application.States;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	  public class BARTImpulseMeasurementStateMachine : StateMachine
    {

        // Display action of each state; its value is the number of transitions the state registers.
        private enum Actions
        {
            DisplayMessage = 0,
            ShowStorable = 1,
            RefreshButtons = 2,
            ShowStored = 4,
            ShowStopped = 5,
            ShowActive = 6
        }

        # region constructor
        /// <summary>
        /// The constructor of the Measurement StateMachine.
        /// </summary>
        public BARTImpulseMeasurementStateMachine() : base(11)
        {
            #region registration of the states
            // The eleven RegisterState calls match the 11 passed to the base constructor. As an
            // example of the second argument, Stored gets ShowStored (4), and it registers exactly
            // four transitions below: Stop, PauseContinue, Reset and DiskRemoved. Error registers
            // no transitions leading out of it.
            RegisterState((int)States.Error, (int)Actions.DisplayMessage);
            RegisterState((int)States.Halted, (int)Actions.RefreshButtons);            
            RegisterState((int)States.Paused, (int)Actions.ShowActive);
            RegisterState((int)States.PausedBeforeStore, (int)Actions.ShowStorable);
            RegisterState((int)States.Running, (int)Actions.ShowActive);
            RegisterState((int)States.Stored, (int)Actions.ShowStored);
            RegisterState((int)States.wfstore, (int)Actions.RefreshButtons);
            RegisterState((int)States.wfpause, (int)Actions.ShowStorable);
            RegisterState((int)States.wfpauseStore, (int)Actions.ShowStorable);
            RegisterState((int)States.WaitForTrigger, (int)Actions.ShowStopped);
            RegisterState((int)States.Stopped, (int)Actions.ShowStopped);
            #endregion

            #region registration of all allowed transitions

            // Halted is the start state, and Initialize is its only registered transition that
            // leads somewhere else, to Stopped. Stop while Halted re-enters Halted and raises only
            // DoNoFunction.
            RegisterTransition((int)States.Halted, (int)BAMeasurementStateMachine.StateTransitions.Initialize, (int)States.Stopped, new OnTransitionHandler(DoInitializeHalted));
            RegisterTransition((int)States.Halted, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoNoFunction));
            
            // Paused is entered from wfpause on PauseContinue, or from wfstore on
            // HasNotStoredData. From Paused, PauseContinue resumes through WaitForTrigger rather
            // than going straight to Running.
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopPaused));
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.WaitForTrigger, new OnTransitionHandler(DoStartPaused));
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetPaused));
            // Store only moves to wfstore; the outcome arrives later as a separate HasStoredData
            // or HasNotStoredData transition.
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedPaused));
            // HasNotStoredData arriving while already Paused keeps the state and raises only
            // DoNoFunction.
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNoFunction));

            // Store is the only transition registered for PausedBeforeStore. It reuses
            // DoStorePaused, so subscribers see the same StateOutputs value as for a store from
            // Paused.
            RegisterTransition((int)States.PausedBeforeStore, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));

            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopRunning));
            // PauseContinue while Running lands in Stopped, not Paused, and raises DoPauseRunning.
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Stopped, new OnTransitionHandler(DoPauseRunning));
            // Reset while Running returns to WaitForTrigger, unlike Reset in Paused or Stored,
            // which go to Stopped.
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.WaitForTrigger, new OnTransitionHandler(DoResetRunning));
            // Both completion transitions raise DoMeasurementDone, so only the resulting state
            // tells them apart. Traced path: Running, then MeasurementDone to wfpause,
            // PauseContinue to Paused, Store to wfstore, and HasStoredData to Stored.
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.MeasurementDone, (int)States.wfpause, new OnTransitionHandler(DoMeasurementDone));
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.MeasurementDoneStore, (int)States.wfpauseStore, new OnTransitionHandler(DoMeasurementDone));
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedRunning));
            

            RegisterTransition((int)States.WaitForTrigger, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopWaitForTrigger));
            RegisterTransition((int)States.WaitForTrigger, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Stopped, new OnTransitionHandler(DoPauseWaitForTrigger));
            // Trigged is the only registered way from WaitForTrigger to Running. It raises just
            // DoNoFunction, so there is no dedicated output value for the start of acquisition.
            RegisterTransition((int)States.WaitForTrigger, (int)BAMeasurementStateMachine.StateTransitions.Trigged, (int)States.Running, new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)States.WaitForTrigger, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.WaitForTrigger, new OnTransitionHandler(DoResetWaitForTrigger));
            RegisterTransition((int)States.WaitForTrigger, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedWaitForTrigger));

            // wfpause and wfpauseStore each accept only PauseContinue, leading to Paused and
            // PausedBeforeStore respectively.
            RegisterTransition((int)States.wfpause, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPausewfpause));
            RegisterTransition((int)States.wfpauseStore, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.PausedBeforeStore, new OnTransitionHandler(DoPausewfpauseStore));

            // From Stopped, PauseContinue goes through WaitForTrigger, whereas
            // StartAfterInternalCalib skips it and enters Running directly.
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStopped));
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.WaitForTrigger, new OnTransitionHandler(DoStartStopped));
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.StartAfterInternalCalib, (int)States.Running, new OnTransitionHandler(DoStartAfterInternalCalibStopped));
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetStopped));
            // DiskRemoved is registered for Paused, Running, WaitForTrigger, Stored and Stopped.
            // In each case the target is Stopped, and each state raises its own output value.
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedStopped));

            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStored));
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.WaitForTrigger, new OnTransitionHandler(DoStartStored));
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetStored));
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedStored));
            
            // wfstore resolves a pending store: HasStoredData leads to Stored, and
            // HasNotStoredData returns to Paused, where Store can be issued again.
            RegisterTransition((int)States.wfstore, (int)BAMeasurementStateMachine.StateTransitions.HasStoredData, (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)States.wfstore, (int)BAMeasurementStateMachine.StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNoFunction));
            #endregion

            // This is set after all registrations and before Start. It pairs with the empty
            // OnNullTransition override below.
            AllowNullTransitions = true;

            //Start the Statemachine.
            Start((int)States.Halted);
        }
        #endregion

        #region DoTransition
        /// <summary>
        /// Performs the requested transition if possible.
        /// </summary>
        /// <param name="transition">The state machine transition action to perform</param>
        public void DoTransition(BAMeasurementStateMachine.StateTransitions transition)
        {
            // The state is captured before the base transition because CurrentState already shows
            // the new state afterwards. The exception message needs the state in which the
            // transition was issued.
            States prevState;
            // Locking the instance makes reading the previous state, the transition itself and the
            // Error check one step for concurrent callers. Any other code that locks this same
            // object contends with it.
            lock (this)
            {
                prevState = CurrentState;
                //do state transition and execute corresponding output function
                base.DoTransition((int)transition);
                // Reaching Error is the only outcome that throws here; every other resulting state
                // returns normally.
                if (CurrentState == States.Error)
                    throw new InvalidOperationException("Error State reached, transition " + transition.ToString() + " was executed in state " + prevState);
            }
        }
        #endregion

        #region OnNullTransition
        /// <summary>
        /// Override of the base class implementation to modify its behaviour.
        /// </summary>
        /// <param name="transitionNumber">The current state transition number</param>
        protected override void OnNullTransition(int transitionNumber)
        {
            //Simply do nothing.
        }
        #endregion

        #region events
        /// <summary>
        /// TransitionEventHandler. Called when the state machine transition is being initiated.
        /// </summary>
        public event TransitionEventHandler MeasurementControl;
        /// <summary>
        /// Delegate type to handle events of this class.
        /// </summary>
        /// <param name="source">The object which generated the event.</param>
        /// <param name="args">Additional event arguments which are passed to the callback function.</param>
        public delegate void TransitionEventHandler(Object source, TransitionArgs args);       
        #endregion

        #region TransitionArgs
        /// <summary>
        /// Replaces the outputs of the StateMachine defined in states descriptions.
        /// </summary>
        public class TransitionArgs : EventArgs
        {
            /// <summary>
            /// This public field carries the StateOutputs value of the output method that raised
            /// the event, and subscribers switch on it.
            /// </summary>
            public StateOutputs stateOutputs;
            /// <summary>
            /// The constructor of this class.
            /// </summary>
            /// <param name="stateOutputs">The event param of this event.</param>
            public TransitionArgs(StateOutputs stateOutputs)
            {
                this.stateOutputs = stateOutputs;
            }
        }
        #endregion

        #region input actions
        /// <summary>
        /// The Statemachine actions for the outputs.
        /// </summary>
        public enum StateOutputs
        {
            //Actions
            DoNoFunction = 0,
            /// <summary>
            /// Every member except DoNoFunction names exactly one output method below. The values
            /// run from 0 to 26 without gaps.
            /// </summary>
            DoInitializeHalted = 1,         
            DoStopPaused = 2,      
            DoStopRunning = 3,
            DoStopWaitForTrigger=4,
            DoStopStopped=5,
            DoStopStored=6,
            DoPauseRunning = 7,
            DoPausewfpause=8,
            DoPausewfpauseStore =9,
            DoPauseWaitForTrigger =10,
            DoStartPaused = 11,
            DoStartAfterInternalCalibStopped=12,
            DoStartStopped = 13,
            DoStartStored=14,      
            DoMeasurementDone = 15,
            DoResetPaused = 16,
            DoResetRunning = 17,
            DoResetWaitForTrigger=18,
            DoResetStopped=19,
            DoResetStored=20,
            DoStorePaused=21,
            DoDiskRemovedPaused=22,
            DoDiskRemovedRunning=23,
            DoDiskRemovedWaitForTrigger =24,
            DoDiskRemovedStored=25,
            DoDiskRemovedStopped=26
        };
        #endregion

        #region output functions
        
        /// <summary>
        /// Empty output function to allow registration of no function for a certain transition. Every transition needs an output function.
        /// </summary>
        private void DoNoFunction()
        {
            // Five registered transitions use this output: Stop in Halted, HasNotStoredData in
            // Paused, Trigged in WaitForTrigger, and both results in wfstore. MeasurementControl
            // is invoked without a null check, so a handler has to be attached before any of the
            // output methods runs.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoNoFunction);
            MeasurementControl(this, args);
        }

        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoInitializeHalted()
        {
            // Like every output method here, this one builds TransitionArgs with its own
            // StateOutputs value and raises MeasurementControl synchronously on the calling
            // thread.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoInitializeHalted);
            MeasurementControl(this, args);
        }
     
        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoStopPaused()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStopPaused);
            MeasurementControl(this, args);
        }
     
        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoStartPaused()
        {
            // Raised when Paused resumes into WaitForTrigger.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStartPaused);
            MeasurementControl(this, args);
        }

        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoResetPaused()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoResetPaused);
            MeasurementControl(this, args);
        }

        private void DoStorePaused()
        {
            // Raised by Store from both Paused and PausedBeforeStore.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStorePaused);
            MeasurementControl(this, args);
        }

        private void DoDiskRemovedPaused()
        {
            // Raised when the disk is removed while Paused; the state becomes Stopped.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedPaused);
            MeasurementControl(this, args);
        }


        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoStopRunning()
        {
            // Raised when Stop takes Running to Halted.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStopRunning);
            MeasurementControl(this, args);
        }
     
        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoPauseRunning()
        {
            // Raised on the pause from Running, which ends in Stopped.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseRunning);
            MeasurementControl(this, args);
        }
        private void DoMeasurementDone()
        {
            // Raised by both MeasurementDone (to wfpause) and MeasurementDoneStore (to
            // wfpauseStore).
            TransitionArgs args = new TransitionArgs(StateOutputs.DoMeasurementDone);
            MeasurementControl(this, args);
        }

        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoResetRunning()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoResetRunning);
            // Raised when Reset takes Running back to WaitForTrigger.
            MeasurementControl(this, args);
        }
        private void DoDiskRemovedRunning()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedRunning);
            MeasurementControl(this, args);
        }


        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoStopStored()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStopStored);
            MeasurementControl(this, args);
        }
     
        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoStartStored()
        {
            // Raised when Stored resumes into WaitForTrigger.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStartStored);
            MeasurementControl(this, args);
        }
     
        /// <summary>
        ///	Handles the transition-function of the corresponding state.
        /// </summary>
        private void DoResetStored()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoResetStored);
            // Raised when Reset takes Stored to Stopped.
            MeasurementControl(this, args);
        }

        private void DoDiskRemovedStored()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedStored);
            MeasurementControl(this, args);
        }
        private void DoPausewfpause()
        {
            // Raised when wfpause completes into Paused.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoPausewfpause);
            MeasurementControl(this, args);
        }
        private void DoPausewfpauseStore()
        {
            // Raised when wfpauseStore completes into PausedBeforeStore, whose only accepted
            // transition is Store.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoPausewfpauseStore);
            MeasurementControl(this, args);
        }



        private void DoStopWaitForTrigger()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStopWaitForTrigger);
            // Raised when Stop takes WaitForTrigger to Halted.
            MeasurementControl(this, args);
        }

        private void DoPauseWaitForTrigger()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoPauseWaitForTrigger);
            // Raised when PauseContinue takes WaitForTrigger to Stopped.
            MeasurementControl(this, args);
        }

        private void DoResetWaitForTrigger()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoResetWaitForTrigger);
            // Raised when Reset leaves WaitForTrigger in the same state.
            MeasurementControl(this, args);
        }

        private void DoDiskRemovedWaitForTrigger()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedWaitForTrigger);
            MeasurementControl(this, args);
        }

        private void DoStopStopped()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStopStopped);
            MeasurementControl(this, args);
        }

        private void DoStartStopped()
        {
            // Raised when Stopped starts through WaitForTrigger.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStartStopped);
            MeasurementControl(this, args);
        }
        private void DoStartAfterInternalCalibStopped()
        {
            // Raised when Stopped enters Running directly, skipping WaitForTrigger.
            TransitionArgs args = new TransitionArgs(StateOutputs.DoStartAfterInternalCalibStopped);
            MeasurementControl(this, args);
        }
        private void DoResetStopped()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoResetStopped);
            // Raised when Reset in Stopped keeps the state unchanged.
            MeasurementControl(this, args);
        }

        private void DoDiskRemovedStopped()
        {
            TransitionArgs args = new TransitionArgs(StateOutputs.DoDiskRemovedStopped);
            // Raised when DiskRemoved in Stopped keeps the state unchanged.
            MeasurementControl(this, args);
        }

        #endregion
      
        #region properties
        /// <summary>
        /// The current state of this FSM.
        /// </summary>
        public new States CurrentState
        {
            // The base class holds the state as an int, and this cast turns it into a States
            // value. Because the property is declared with new, code holding a base-typed
            // reference still gets the int version.
            get { return (States)base.CurrentState; }
        }
        #endregion
	}
}
