/*
 * Drives a measurement sequence as a table-driven state machine. The constructor registers
 * fourteen states and a fixed transition matrix keyed by
 * BAMeasurementStateMachine.StateTransitions inputs, then starts in Halted. Callers feed inputs
 * through DoTransition, which serialises them under a lock and throws an InvalidOperationException
 * naming the input and the prior state if the machine lands in Error. Each registered transition
 * carries a private handler whose only work is to raise MeasurementControl with a StateOutputs
 * value naming that transition. A normal run goes from Stopped through Escape and BuildUp,
 * optionally Autorange, into Running, then through a wait state to Paused and optionally on to
 * storing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Wraps the int-based base StateMachine with typed access. DoTransition and CurrentState take
    /// and return enum values, while every registration below casts States and StateTransitions
    /// values to int.
    /// </summary>
    public class BARTInterruptedMeasurementStateMachine : StateMachine
    {
        /// <summary>
        /// List of all state machine outputs. Outputs have been grouped by input
        /// to improve readibility.
        /// </summary>
        public enum StateOutputs
        {
            /// <summary>
            /// Raised by every transition registered with DoNoFunction: Stop in Halted,
            /// HasNotStoredData in Paused, BuildupTimeReachedRunning in Running, both wfstore rows
            /// and AutorangeDone in AutorangeEnding. The value alone does not tell a subscriber
            /// which of these inputs arrived.
            /// </summary>
            DoNoFunction,

            /// <summary>
            /// Raised when Initialize moves Halted to Stopped, which is the only row leading out of
            /// Halted.
            /// </summary>
            DoInitializeHalted,

            /// <summary>
            /// The DoStop* values come from Stop in Paused, Running, Stopped, Stored, Escape and
            /// BuildUp, and each of those rows moves to Halted.
            /// </summary>
            DoStopPaused,
            DoStopRunning,
            DoStopStopped,
            DoStopStored,
            DoStopEscape,
            DoStopBuildup,

            /// <summary>
            /// DoPauseRunning, DoPauseEscape and DoPauseBuildup accompany PauseContinue from an
            /// active state, and all three land in Stopped, not Paused. Paused is entered only from
            /// wfpause or, on HasNotStoredData, from wfstore.
            /// </summary>
            DoPauseRunning,
            DoPausewfpause,
            DoPausewfpauseStore,
            DoPauseEscape,
            DoPauseBuildup,

            /// <summary>
            /// The DoStart* values pair with PauseContinue from Paused, Stopped and Stored, and all
            /// three enter Escape. Only StartAfterInternalCalib goes from Stopped straight to
            /// Running.
            /// </summary>
            DoStartPaused,
            DoStartAfterInternalCalibStopped,
            DoStartStopped,
            DoStartStored,

            /// <summary>
            /// Shared by MeasurementDone (to wfpause) and MeasurementDoneStore (to wfpauseStore),
            /// so this value does not say which wait state follows.
            /// </summary>
            DoMeasurementDone,

            /// <summary>
            /// Reset has two destinations. From Running, Escape and BuildUp it goes to Escape; from
            /// Paused, Stopped and Stored it goes to Stopped.
            /// </summary>
            DoResetPaused,
            DoResetRunning,
            DoResetStopped,
            DoResetStored,
            DoResetEscape,
            DoResetBuildup,

            /// <summary>
            /// Raised by Store from both Paused and PausedBeforeStore, and each row moves to
            /// wfstore.
            /// </summary>
            DoStorePaused,

            /// <summary>
            /// Both EscapeTimeReached rows, from Running and from Escape, move to BuildUp.
            /// </summary>
            DoEscapeTimeReachedRunning,
            DoEscapeTimeReachedEscape,

            /// <summary>
            /// DoBuildupTimeReachedBuildup leads into Autorange, while
            /// DoBuildupTimeReachedRunningBuildup bypasses it and goes to Running.
            /// </summary>
            DoBuildupTimeReachedBuildup,
            DoBuildupTimeReachedRunningBuildup,

            /// <summary>
            /// DiskRemoved lands in Stopped from every state that registers it, including Stopped
            /// itself.
            /// </summary>
            DoDiskRemovedPaused,
            DoDiskRemovedRunning,
            DoDiskRemovedStopped,
            DoDiskRemovedStored,
            DoDiskRemovedEscape,
            DoDiskRemovedBuildup,

            /// <summary>
            /// Shared by AutorangeDone (Autorange to AutorangeEnding) and AutorangeSkipped
            /// (Autorange to Running). The second AutorangeDone, from AutorangeEnding to Running,
            /// raises DoNoFunction instead.
            /// </summary>
            DoAutorangeDone,
            /// <summary>
            /// Raised by NextSerialFrequencyBand from either Running or Escape, and both rows enter
            /// BuildUp.
            /// </summary>
            DoNextSerialFrequencyBand,
        }

        /// <summary>
        /// EventArgs to transport the state transition to the subscribers
        /// </summary>
        public class TransitionArgs : EventArgs
        {
            /// <summary>
            /// The output chosen by the handler of the transition that fired. It is set by the
            /// constructor and read by MeasurementControl subscribers.
            /// </summary>
            public StateOutputs stateOutputs;

            public TransitionArgs(StateOutputs stateOutputs)
            {
                this.stateOutputs = stateOutputs;
            }
        }

        #region outputs

        /// <summary>
        /// Signature for any state outputs
        /// </summary>
        public delegate void TransitionEventHandler(object source, TransitionArgs args);

        /// <summary>
        /// Event that any subscribed machine can hook into
        /// </summary>
        public event TransitionEventHandler MeasurementControl;

        /// <summary>
        /// Helper method to hide the cumbersome syntax required to notify an event
        /// using the EventArgs
        /// </summary>
        /// <param name="stateOutputs"></param>
        void RaiseStateOutputEvent(StateOutputs stateOutputs)
        {
            // Each raise builds a new args object, so a subscriber holding one from an earlier
            // transition does not see it change.
            TransitionArgs transitionArgs = new TransitionArgs(stateOutputs);
            // Subscribers run synchronously on the calling thread, in subscription order, before
            // this method returns.
            MeasurementControl(this, transitionArgs);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor used for declaring the State Machine
        /// </summary>
        public BARTInterruptedMeasurementStateMachine()
            : base(14)
        {

            #region Register States

            // Error has no outgoing rows, and no row below targets it. DoTransition checks for it
            // after every input. In each registration the second argument equals the number of
            // rows registered below from that state (Halted two, Running nine, Error none), so
            // keep the two in step when rows are added or removed.
            RegisterState((int)States.Error, 0);

            RegisterState((int)States.Halted, 2);

            RegisterState((int)States.Paused, 6);
            RegisterState((int)States.PausedBeforeStore, 1);
            RegisterState((int)States.Running, 9);
            RegisterState((int)States.Stored, 4);
            RegisterState((int)States.wfstore, 2);
            RegisterState((int)States.wfpause, 1);
            RegisterState((int)States.wfpauseStore, 1);
            RegisterState((int)States.Stopped, 5);
            RegisterState((int)States.Escape, 6);
            RegisterState((int)States.BuildUp, 6);
            RegisterState((int)States.Autorange, 2);
            RegisterState((int)States.AutorangeEnding, 1);


            #endregion

            #region Register Transitions (defining the transition matrix)

            /********* initialize halted ***************/
            RegisterTransition((int)States.Halted, (int)BAMeasurementStateMachine.StateTransitions.Initialize, (int)States.Stopped, new OnTransitionHandler(DoInitializeHalted)); //SysInfo

            // Stop while already Halted loops back to Halted and raises only DoNoFunction. A
            // repeated Stop therefore produces no DoStop* value.
            RegisterTransition((int)States.Halted, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoNoFunction)); //Stop


            /********* paused ***************/
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopPaused));     //Stop
            // From Paused, PauseContinue acts as a start: it re-enters the sequence at Escape
            // rather than resuming in Running.
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Escape, new OnTransitionHandler(DoStartPaused));    //Start
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetPaused));    //Reset
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));  //Store DATA 
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedPaused));  //Disk Removed 

            // HasNotStoredData is accepted in Paused as a self-loop. It matches the wfstore row
            // that returns to Paused on the same input.
            RegisterTransition((int)States.Paused, (int)BAMeasurementStateMachine.StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNoFunction)); //Stop

            /********* paused store ***************/
            RegisterTransition((int)States.PausedBeforeStore, (int)BAMeasurementStateMachine.StateTransitions.Store, (int)States.wfstore, new OnTransitionHandler(DoStorePaused));  //Store DATA 


            /********* running ***************/
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopRunning));              //Stop
            // From Running, PauseContinue goes to Stopped, which is the opposite effect of the
            // same input in Paused, Stopped and Stored.
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Stopped, new OnTransitionHandler(DoPauseRunning));            //Pause
            // MeasurementDone and MeasurementDoneStore differ only in the wait state they lead to.
            // The Store variant ends in PausedBeforeStore, whose only registered input is Store.
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.MeasurementDone, (int)States.wfpause, new OnTransitionHandler(DoMeasurementDone));   //measurement done	
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.MeasurementDoneStore, (int)States.wfpauseStore, new OnTransitionHandler(DoMeasurementDone));//measurement done	
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoResetRunning));         //Reset
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.EscapeTimeReached, (int)States.BuildUp, new OnTransitionHandler(DoEscapeTimeReachedRunning)); //Escape Timereached
            // BuildupTimeReachedRunning while already Running is a self-loop with DoNoFunction,
            // the same input that moves BuildUp into Running.
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.BuildupTimeReachedRunning, (int)States.Running, new OnTransitionHandler(DoNoFunction));     //Escape Timereached no Buildup
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedRunning));    //Disk Removed
            RegisterTransition((int)States.Running, (int)BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand, (int)States.BuildUp, new OnTransitionHandler(DoNextSerialFrequencyBand));          //Start next Buildup
            /********* wfpause ***************/

            RegisterTransition((int)States.wfpause, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Paused, new OnTransitionHandler(DoPausewfpause));     //Pausewfpause
            // Each wait state registers only PauseContinue, which takes wfpause to Paused and
            // wfpauseStore to PausedBeforeStore.
            RegisterTransition((int)States.wfpauseStore, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.PausedBeforeStore, new OnTransitionHandler(DoPausewfpauseStore));     //Pausewfpause

            /********* halted ***************/
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStopped)); //Stop
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Escape, new OnTransitionHandler(DoStartStopped)); //Start
            // The only row into Running that skips Escape and BuildUp.
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.StartAfterInternalCalib, (int)States.Running, new OnTransitionHandler(DoStartAfterInternalCalibStopped)); //Start after internal calibration
            // Reset in Stopped stays in Stopped but still raises DoResetStopped.
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetStopped)); //Reset
            RegisterTransition((int)States.Stopped, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedStopped)); //Disk Removed 
            /********* stored ***************/
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopStored)); //Stop
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Escape, new OnTransitionHandler(DoStartStored)); //Start
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Stopped, new OnTransitionHandler(DoResetStored)); //Reset
            RegisterTransition((int)States.Stored, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedStored)); //Disk Removed 

            /********* storing data ***************/
            RegisterTransition((int)States.wfstore, (int)BAMeasurementStateMachine.StateTransitions.HasStoredData, (int)States.Stored, new OnTransitionHandler(DoNoFunction)); //Store DATA done
            RegisterTransition((int)States.wfstore, (int)BAMeasurementStateMachine.StateTransitions.HasNotStoredData, (int)States.Paused, new OnTransitionHandler(DoNoFunction)); //Stop

            /********* escape ***************/
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopEscape)); //Stop
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Stopped, new OnTransitionHandler(DoPauseEscape)); 
            // Reset in Escape re-enters Escape and raises DoResetEscape.
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoResetEscape)); 
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.EscapeTimeReached, (int)States.BuildUp, new OnTransitionHandler(DoEscapeTimeReachedEscape)); //Escape Timereached
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedEscape)); //Disk Removed 
            RegisterTransition((int)States.Escape, (int)BAMeasurementStateMachine.StateTransitions.NextSerialFrequencyBand, (int)States.BuildUp, new OnTransitionHandler(DoNextSerialFrequencyBand)); //Start next Buildup

            /********* buildup ***************/
            RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.Stop, (int)States.Halted, new OnTransitionHandler(DoStopBuildup)); //Stop
            RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.PauseContinue, (int)States.Stopped, new OnTransitionHandler(DoPauseBuildup)); 
            RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.Reset, (int)States.Escape, new OnTransitionHandler(DoResetBuildup)); //Reset
            // BuildUp has two routes forward: BuildupTimeReached passes through Autorange, and
            // BuildupTimeReachedRunning goes straight to Running.
            RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.BuildupTimeReached, (int)States.Autorange, new OnTransitionHandler(DoBuildupTimeReachedBuildup)); 
            RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.BuildupTimeReachedRunning, (int)States.Running, new OnTransitionHandler(DoBuildupTimeReachedRunningBuildup)); 
            RegisterTransition((int)States.BuildUp, (int)BAMeasurementStateMachine.StateTransitions.DiskRemoved, (int)States.Stopped, new OnTransitionHandler(DoDiskRemovedBuildup)); //Disk Removed 

            // On the AutorangeDone path, reaching Running takes two AutorangeDone inputs: one from
            // Autorange to AutorangeEnding and one from AutorangeEnding to Running.
            // AutorangeSkipped gets there with one.
            RegisterTransition((int)States.Autorange, (int)BAMeasurementStateMachine.StateTransitions.AutorangeDone, (int)States.AutorangeEnding, new OnTransitionHandler(DoAutorangeDone)); 
            RegisterTransition((int)States.Autorange, (int)BAMeasurementStateMachine.StateTransitions.AutorangeSkipped, (int)States.Running, new OnTransitionHandler(DoAutorangeDone)); 

            RegisterTransition((int)States.AutorangeEnding, (int)BAMeasurementStateMachine.StateTransitions.AutorangeDone, (int)States.Running, new OnTransitionHandler(DoNoFunction));

            #endregion

            // Works together with the empty OnNullTransition override below. Per that override's
            // summary, it is called when the current state does not react to an input, and nothing
            // is raised here in that case.
            AllowNullTransitions = true;

            // Runs after all states and rows are registered. From Halted, only Initialize and Stop
            // have rows.
            Start((int)States.Halted);
        }

        #endregion

        #region API

        /// <summary>
        /// Transition from the current state by executing state transition "transition"
        /// </summary>
        /// <param name="transition">State transition to be executed</param>
        public void DoTransition(BAMeasurementStateMachine.StateTransitions transition)
        {
            // Captured before the base transition so the exception can name the state the input
            // was applied in, rather than Error.
            States PreviousState;
            // Locks on the instance, so concurrent callers cannot interleave the capture of
            // PreviousState, the transition and the Error check.
            lock (this)
            {
                PreviousState = (States)CurrentState;
                // Calls the base int overload. Its argument is cast from the same StateTransitions
                // enum used in every RegisterTransition call, so the values line up.
                DoTransition((int)transition);
                //check if we've arrived in the error state and throw an exception,
                //so we know what transition caused it
                if (CurrentState == States.Error)
                    throw new InvalidOperationException("Error State reached, transition " + transition.ToString() + " was executed in state " +
                        PreviousState.ToString());
            }
        }

        /// <summary>
        /// Called when a transition is outside a valid state, that is when the current state does not react to the
        /// transition's input.
        /// </summary>
        /// <param name="transitionNumber">The transition number</param>
        protected override void OnNullTransition(int transitionNumber)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each private handler below only raises the StateOutputs value of the same name. Which
        /// transition produces which output is decided entirely by the RegisterTransition calls.
        /// </summary>
        void DoNoFunction()
        {
            RaiseStateOutputEvent(StateOutputs.DoNoFunction);
        }

        void DoInitializeHalted()
        {
            RaiseStateOutputEvent(StateOutputs.DoInitializeHalted);
        }

        void DoStopPaused()
        {
            RaiseStateOutputEvent(StateOutputs.DoStopPaused);
        }

        void DoStartPaused()
        {
            RaiseStateOutputEvent(StateOutputs.DoStartPaused);
        }

        void DoResetPaused()
        {
            RaiseStateOutputEvent(StateOutputs.DoResetPaused);
        }

        void DoStorePaused()
        {
            RaiseStateOutputEvent(StateOutputs.DoStorePaused);
        }

        void DoDiskRemovedPaused()
        {
            RaiseStateOutputEvent(StateOutputs.DoDiskRemovedPaused);
        }

        void DoStopRunning()
        {
            RaiseStateOutputEvent(StateOutputs.DoStopRunning);
        }

        void DoPauseRunning()
        {
            RaiseStateOutputEvent(StateOutputs.DoPauseRunning);
        }

        /// <summary>
        /// Registered on both MeasurementDone and MeasurementDoneStore from Running.
        /// </summary>
        void DoMeasurementDone()
        {
            RaiseStateOutputEvent(StateOutputs.DoMeasurementDone);
        }

        void DoResetRunning()
        {
            RaiseStateOutputEvent(StateOutputs.DoResetRunning);
        }

        void DoDiskRemovedRunning()
        {
            RaiseStateOutputEvent(StateOutputs.DoDiskRemovedRunning);
        }

        void DoStopStored()
        {
            RaiseStateOutputEvent(StateOutputs.DoStopStored);
        }

        void DoStartStored()
        {
            RaiseStateOutputEvent(StateOutputs.DoStartStored);
        }

        void DoResetStored()
        {
            RaiseStateOutputEvent(StateOutputs.DoResetStored);
        }

        void DoDiskRemovedStored()
        {
            RaiseStateOutputEvent(StateOutputs.DoDiskRemovedStored);
        }

        /// <summary>
        /// Fired when wfpause receives PauseContinue and moves to Paused.
        /// </summary>
        void DoPausewfpause()
        {
            RaiseStateOutputEvent(StateOutputs.DoPausewfpause);
        }

        /// <summary>
        /// Fired when wfpauseStore receives PauseContinue and moves to PausedBeforeStore, whose
        /// only registered input is Store.
        /// </summary>
        void DoPausewfpauseStore()
        {
            RaiseStateOutputEvent(StateOutputs.DoPausewfpauseStore);
        }

        void DoStopStopped()
        {
            RaiseStateOutputEvent(StateOutputs.DoStopStopped);
        }

        void DoStartStopped()
        {
            RaiseStateOutputEvent(StateOutputs.DoStartStopped);
        }

        /// <summary>
        /// Fired by the StartAfterInternalCalib row, which moves Stopped to Running.
        /// </summary>
        void DoStartAfterInternalCalibStopped()
        {
            RaiseStateOutputEvent(StateOutputs.DoStartAfterInternalCalibStopped);
        }

        void DoResetStopped()
        {
            RaiseStateOutputEvent(StateOutputs.DoResetStopped);
        }

        void DoDiskRemovedStopped()
        {
            RaiseStateOutputEvent(StateOutputs.DoDiskRemovedStopped);
        }

        void DoPauseEscape()
        {
            RaiseStateOutputEvent(StateOutputs.DoPauseEscape);
        }

        void DoStopEscape()
        {
            RaiseStateOutputEvent(StateOutputs.DoStopEscape);
        }

        void DoEscapeTimeReachedRunning()
        {
            RaiseStateOutputEvent(StateOutputs.DoEscapeTimeReachedRunning);
        }

        void DoEscapeTimeReachedEscape()
        {
            RaiseStateOutputEvent(StateOutputs.DoEscapeTimeReachedEscape);
        }

        void DoResetEscape()
        {
            RaiseStateOutputEvent(StateOutputs.DoResetEscape);
        }

        void DoDiskRemovedEscape()
        {
            RaiseStateOutputEvent(StateOutputs.DoDiskRemovedEscape);
        }

        void DoPauseBuildup()
        {
            RaiseStateOutputEvent(StateOutputs.DoPauseBuildup);
        }

        void DoStopBuildup()
        {
            RaiseStateOutputEvent(StateOutputs.DoStopBuildup);
        }

        /// <summary>
        /// Fired on BuildupTimeReached, which moves BuildUp into Autorange.
        /// </summary>
        void DoBuildupTimeReachedBuildup()
        {
            RaiseStateOutputEvent(StateOutputs.DoBuildupTimeReachedBuildup);
        }

        /// <summary>
        /// Fired on BuildupTimeReachedRunning, which moves BuildUp straight to Running.
        /// </summary>
        void DoBuildupTimeReachedRunningBuildup()
        {
            RaiseStateOutputEvent(StateOutputs.DoBuildupTimeReachedRunningBuildup);
        }

        void DoResetBuildup()
        {
            RaiseStateOutputEvent(StateOutputs.DoResetBuildup);
        }

        void DoDiskRemovedBuildup()
        {
            RaiseStateOutputEvent(StateOutputs.DoDiskRemovedBuildup);
        }

        /// <summary>
        /// Registered on both AutorangeDone and AutorangeSkipped out of Autorange.
        /// </summary>
        void DoAutorangeDone()
        {
            RaiseStateOutputEvent(StateOutputs.DoAutorangeDone);
        }

        /// <summary>
        /// Registered from both Running and Escape, and each row moves to BuildUp.
        /// </summary>
        void DoNextSerialFrequencyBand()
        {
            RaiseStateOutputEvent(StateOutputs.DoNextSerialFrequencyBand);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Access the currently set state
        /// </summary>
        public States CurrentState
        {
            // Hides base.CurrentState with a typed view. DoTransition reads this property, so its
            // Error check compares States values rather than ints.
            get { return (States)base.CurrentState; }
        }

        #endregion
    }
}
