using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This implements the state machine to be used with the SCANEL Instrument.
    /// It monitors the inputs and makes transitions to various states and also generates
    /// Outputs as a result of transitions.
    /// The inputs to the state machine are UI Inputs (like Start, Stop etc) and acquisition events.
    /// The outputs are specified in the form of an Enum (StateOutputs) and are passed on to measurement machine
    /// for control by an event.
    /// A measurement consists of two scans, each of which can be paused.
    /// </summary>
    public class SIScanStateMachine : SIStateMachine
    {
        /// <summary>
        /// The command set for the two-scan machine. It has no plain Pause and no PauseStore, and
        /// uses PauseScan1 and PauseScan2 instead. StartScan2 and PresetPause2 exist only in this
        /// machine.
        /// </summary>
        public enum StateOutputs
        {
            NoFunction,
            Start,
            Stop,
            Continue,
            BackErase,
            Reset,
            StoreMeasFromPaused,
            PauseBackErase,
            PresetPause,
            ResetStart,
            ResetStartFromStored,
            StartAfterInternalCalib,
            PauseStop,
            PresetTimeReached,
            PresetTimeReachedStore,
            DiskRemovedFromRunning,
            DiskRemovedFromStored,
            DiskRemovedFromPaused,
            BufferOverrunInFrontend,
            Autorange,
            AutorangeDone,
            StartScan2,
            PauseScan1,
            PauseScan2,
            PresetPause2,
        }

        /// <summary>
        /// Event payload that carries the single output command of a transition.
        /// </summary>
        public class TransitionArgs : TransitionArgsBase
        {
            public StateOutputs stateOutputs;

            public TransitionArgs(StateOutputs stateOutputs)
            {
                this.stateOutputs = stateOutputs;
            }
        }

        /// <summary>
        /// Builds the two-scan transition table and then enters Init. A measurement runs Running,
        /// then PausedScan1, then RunningScan2, then PausedScan2, and can be stored only after the
        /// second scan.
        /// </summary>
        public SIScanStateMachine(IMeasurementMachine measurementMachine)
            : base(12)
        {
            this.measurementMachine = measurementMachine;

            // The second argument equals the number of transitions registered from that state.
            // Idle, PausedScan1, PausedScan2 and Stored have 6 each, and both running states have
            // 8. Keep these in step with the table.
            this.RegisterState((int)States.Halted, 1);
            this.RegisterState((int)States.Paused, 6);
            this.RegisterState((int)States.Scan1Done, 6);
            this.RegisterState((int)States.Scan2Done, 6);
            this.RegisterState((int)States.Running, 8);
            this.RegisterState((int)States.RunningScan2, 8);
            this.RegisterState((int)States.Stored, 6);
            this.RegisterState((int)States.wfstore, 2);
            this.RegisterState((int)States.ptReached, 2);
            this.RegisterState((int)States.ptReachedScan2, 2);
            this.RegisterState((int)States.Autorange, 1);
            this.RegisterState((int)States.wfpauseStore, 2);

            this.RegisterTransition((int)States.Halted, (int)StateInputs.Start,
                (int)States.Paused, new OnTransitionHandler(DoStart));
            // execute state output command
            this.RegisterTransition((int)States.Paused, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoStop));
            // execute state output command
            this.RegisterTransition((int)States.Paused, (int)StateInputs.Continue,
                (int)States.Running, new OnTransitionHandler(DoContinue));
            // execute state output command
            this.RegisterTransition((int)States.Paused, (int)StateInputs.Reset,
                (int)States.Paused, new OnTransitionHandler(DoReset));
            // execute state output command
            this.RegisterTransition((int)States.Paused, (int)StateInputs.StartAfterInternalCalibSelected,
                (int)States.Running, new OnTransitionHandler(DoStartAfterInternalCalib));
            // Unlike the simple machine, Idle has no back erase and no store here. Storing is
            // possible only after the second scan.
            this.RegisterTransition((int)States.Paused, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromPaused));
            this.RegisterTransition((int)States.Paused, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // ResetDone is reached only after the preset time of the second scan with store. A
            // cancel returns to PausedScan2, not Idle, so the scan-2 data can still be stored
            // later.
            this.RegisterTransition((int)States.wfpauseStore, (int)StateInputs.StoreMeasurementPressed,
                (int)States.wfstore, new OnTransitionHandler(DoStoreMeasFromPaused));
            this.RegisterTransition((int)States.wfpauseStore, (int)StateInputs.StoreMeasurementCancelled,
                (int)States.Scan2Done, new OnTransitionHandler(DoNoFunction));

            // first scan paused: continue starts the second scan
            this.RegisterTransition((int)States.Scan1Done, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoStop));
            // Continue after the first scan does not resume scan one. It starts the second scan.
            this.RegisterTransition((int)States.Scan1Done, (int)StateInputs.Continue,
                (int)States.RunningScan2, new OnTransitionHandler(DoStartScan2));
            this.RegisterTransition((int)States.Scan1Done, (int)StateInputs.Reset,
                (int)States.Paused, new OnTransitionHandler(DoReset));
            // Back erase from the first-scan pause discards that scan and returns to Idle.
            this.RegisterTransition((int)States.Scan1Done, (int)StateInputs.BackErase,
                (int)States.Paused, new OnTransitionHandler(DoBackErase));
            this.RegisterTransition((int)States.Scan1Done, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromPaused));
            this.RegisterTransition((int)States.Scan1Done, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // second scan paused: the measurement can be stored
            this.RegisterTransition((int)States.Scan2Done, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoStop));
            this.RegisterTransition((int)States.Scan2Done, (int)StateInputs.Reset,
                (int)States.Paused, new OnTransitionHandler(DoReset));
            // Back erase from the second-scan pause steps back only one scan, to PausedScan1, so
            // the first scan is kept.
            this.RegisterTransition((int)States.Scan2Done, (int)StateInputs.BackErase,
                (int)States.Scan1Done, new OnTransitionHandler(DoBackErase));
            // Store is registered only from PausedScan2 and ResetDone, so a measurement with a
            // single scan can never be stored.
            this.RegisterTransition((int)States.Scan2Done, (int)StateInputs.StoreMeasurementPressed,
                (int)States.wfstore, new OnTransitionHandler(DoStoreMeasFromPaused));
            this.RegisterTransition((int)States.Scan2Done, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromPaused));
            this.RegisterTransition((int)States.Scan2Done, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // Running here is the first scan, and Continue during it pauses into PausedScan1.
            this.RegisterTransition((int)States.Running, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoPauseStop));
            // execute state output command
            this.RegisterTransition((int)States.Running, (int)StateInputs.Continue,
                (int)States.Scan1Done, new OnTransitionHandler(DoPauseScan1));
            // statemachine notification & command to delta
            this.RegisterTransition((int)States.Running, (int)StateInputs.BackErase,
                (int)States.Paused, new OnTransitionHandler(DoPauseBackErase));
            // stop and then Idle.
            this.RegisterTransition((int)States.Running, (int)StateInputs.Reset,
                (int)States.Running, new OnTransitionHandler(DoResetStart));
            // just for safety's sake, we will stay in RunningScan1 until the Frontend is done to be sure
            this.RegisterTransition((int)States.Running, (int)StateInputs.PresetAcqTimePressed,
                (int)States.ptReached, new OnTransitionHandler(DoPresetPause1));
            // Disk removal and buffer overrun in either scan drop back to Idle. The partial
            // measurement is given up.
            this.RegisterTransition((int)States.Running, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromRunning));
            this.RegisterTransition((int)States.Running, (int)StateInputs.BufferOverrunReportedFromFE,
                (int)States.Paused, new OnTransitionHandler(DoBufferOverrunInFrontend));
            this.RegisterTransition((int)States.Running, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // The second scan has the same set of inputs as the first. Its targets keep the
            // progress of scan one, except Stop, Reset, disk removal, overrun and autorange.
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoPauseStop));
            // execute state output command
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.Continue,
                (int)States.Scan2Done, new OnTransitionHandler(DoPauseScan2));
            // statemachine notification & command to delta
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.BackErase,
                (int)States.Scan1Done, new OnTransitionHandler(DoPauseBackErase));
            // Reset during the second scan restarts at the first scan, in Running, and not at the
            // beginning of scan two.
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.Reset,
                (int)States.Running, new OnTransitionHandler(DoResetStart));
            // Preset time in scan two has its own output and its own waiting state, so the result
            // can be stored when the time is reached.
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.PresetAcqTimePressed,
                (int)States.ptReachedScan2, new OnTransitionHandler(DoPresetPause2));
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromRunning));
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.BufferOverrunReportedFromFE,
                (int)States.Paused, new OnTransitionHandler(DoBufferOverrunInFrontend));
            this.RegisterTransition((int)States.RunningScan2, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // Stored has no back erase or store transitions here. Such inputs are passed over as
            // unregistered.
            this.RegisterTransition((int)States.Stored, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoStop));
            // execute state output command
            this.RegisterTransition((int)States.Stored, (int)StateInputs.Continue,
                (int)States.Running, new OnTransitionHandler(DoResetStartFromStored));
            this.RegisterTransition((int)States.Stored, (int)StateInputs.Reset,
                (int)States.Paused, new OnTransitionHandler(DoReset));
            // execute state output command
            this.RegisterTransition((int)States.Stored, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromStored));
            // A buffer overrun after storing returns to Idle without a command.
            this.RegisterTransition((int)States.Stored, (int)StateInputs.BufferOverrunReportedFromFE,
                (int)States.Paused, new OnTransitionHandler(DoNoFunction));
            this.RegisterTransition((int)States.Stored, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // in stored state, do nothing when certain states occur
            this.RegisterTransition((int)States.wfstore, (int)StateInputs.MeasurementStored,
                (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            // A cancelled store falls back to PausedScan2, keeping both scans so the store can be
            // tried again.
            this.RegisterTransition((int)States.wfstore, (int)StateInputs.StoreMeasurementCancelled,
                (int)States.Scan2Done, new OnTransitionHandler(DoNoFunction));

            // In scan one, both preset-reached inputs only pause into PausedScan1 with the plain
            // PresetTimeReached output. A store request is not followed, because one scan cannot
            // be stored.
            this.RegisterTransition((int)States.ptReached, (int)StateInputs.PresetAcqTimeReached,
                (int)States.Scan1Done, new OnTransitionHandler(DoPresetTimeReached));
            this.RegisterTransition((int)States.ptReached, (int)StateInputs.PresetAcqTimeReachedStore,
                (int)States.Scan1Done, new OnTransitionHandler(DoPresetTimeReached));

            // These are for the intermediate state when second scan is done and we must wait a moment before stopping
            this.RegisterTransition((int)States.ptReachedScan2, (int)StateInputs.PresetAcqTimeReached,
                (int)States.Scan2Done, new OnTransitionHandler(DoPresetTimeReached));
            // Only the second-scan preset reached with store leads to ResetDone, where the store
            // is then carried out.
            this.RegisterTransition((int)States.ptReachedScan2, (int)StateInputs.PresetAcqTimeReachedStore,
                (int)States.wfpauseStore, new OnTransitionHandler(DoPresetTimeReachedStore));

            // Autorange from any state ends in Idle, so any scan progress is not resumed after it.
            this.RegisterTransition((int)States.Autorange, (int)StateInputs.AutorangeDone,
                (int)States.Paused, new OnTransitionHandler(DoAutorangeDone));

            // Inputs with no registered transition are ignored through the empty OnNullTransition.
            AllowNullTransitions = true;
            Start((int)States.Halted);
        }

        #region Transition Handlers
        protected override void OnNullTransition(int transitionNumber)
        {
        }

        /// <summary>
        /// A single backing delegate, invoked directly by every handler. A subscriber must be
        /// attached before any transition fires.
        /// </summary>
        private TransitionEventHandler _OnTransition;

        public override event TransitionEventHandler MeasurementControl
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            add
            {
                this._OnTransition += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]

            remove
            {
                this._OnTransition -= value;
            }
        }

        /// <summary>
        ///    Command no output to the SM
        /// </summary>
        private void DoNoFunction()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.NoFunction);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a start to the measurement machine
        /// </summary>
        private void DoStart()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.Start);
            _OnTransition(this, e);
        }

        /// <summary>
        /// Sent on Continue from PausedScan1 to start the second scan.
        /// </summary>
        private void DoStartScan2()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.StartScan2);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a stop to the measurement machine
        /// </summary>
        private void DoStop()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.Stop);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a continue in Idle to the measurement machine
        /// </summary>
        private void DoContinue()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.Continue);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a pause to the measurement machine
        /// </summary>
        private void DoPauseScan1()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PauseScan1);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a pause to the measurement machine
        /// </summary>
        private void DoPauseScan2()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PauseScan2);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a reset and then start
        ///       from paused
        /// </summary>
        private void DoResetStart()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.ResetStart);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a backerase
        ///       from paused
        /// </summary>
        private void DoPauseBackErase()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PauseBackErase);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a backerase
        /// </summary>
        private void DoBackErase()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.BackErase);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a StoreMeasFromPaused to the measurement machine
        /// </summary>
        private void DoStoreMeasFromPaused()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.StoreMeasFromPaused);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a reset to the measurement machine
        /// </summary>
        private void DoReset()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.Reset);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a reset from stored to the measurement machine
        /// </summary>
        private void DoResetStartFromStored()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.ResetStartFromStored);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a presetpause to the measurement machine
        /// </summary>
        private void DoPresetPause1()
        {
            // The first scan uses PresetPause, and the second scan uses PresetPause2 below.
            TransitionArgs e = new TransitionArgs(StateOutputs.PresetPause);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a presetpause2 to the measurement machine
        /// </summary>
        private void DoPresetPause2()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PresetPause2);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a StartAfterInternalCalib from paused to the measurement machine
        /// </summary>
        private void DoStartAfterInternalCalib()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.StartAfterInternalCalib);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a stop from pause state to the measurement machine
        /// </summary>
        private void DoPauseStop()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PauseStop);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a message to the measurement machine
        /// </summary>
        private void DoDiskRemovedFromRunning()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.DiskRemovedFromRunning);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a message to the measurement machine
        /// </summary>
        private void DoBufferOverrunInFrontend()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.BufferOverrunInFrontend);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a message to the measurement machine
        /// </summary>
        private void DoDiskRemovedFromStored()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.DiskRemovedFromStored);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a message to the measurement machine
        /// </summary>
        private void DoDiskRemovedFromPaused()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.DiskRemovedFromPaused);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a Presetpaust to the measurement machine
        /// </summary>
        private void DoPresetTimeReached()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PresetTimeReached);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a Presetpauste and store to the measurement machine
        /// </summary>
        private void DoPresetTimeReachedStore()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PresetTimeReachedStore);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command to autorange
        /// </summary>
        private void DoAutorange()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.Autorange);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a Autorange Done to return to Idle
        /// </summary>
        private void DoAutorangeDone()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.AutorangeDone);
            _OnTransition(this, e);
        }
        #endregion Transition Handlers

        #region Public functions
        /// <summary>
        /// In this machine, measuring is based on state alone: either running state or either
        /// paused state. Idle never counts, even with data.
        /// </summary>
        public override bool Measuring
        {
            get
            {
                return ((CurrentState == States.Scan1Done) ||
                        (CurrentState == States.Scan2Done) ||
                        (CurrentState == States.Running) ||
                        (CurrentState == States.RunningScan2));
            }
        }

        /// <summary>
        /// Paused counts Idle or PausedScan2 only when data has been measured. PausedScan1 is not
        /// reported as paused here.
        /// </summary>
        public override bool Pause
        {
            get
            {
                return (((CurrentState == States.Paused) ||
                       (CurrentState == States.Scan2Done)) &&
                       (measurementMachine as MeasurementMachineSI).HasMeasured);
            }
        }

        /// <summary>
        /// A store is allowed in the second scan, whether running or paused, and in ResetDone only
        /// when data is present. The first scan never allows a store.
        /// </summary>
        public override bool CanStore
        {
            get
            {
                return ((CurrentState == States.Scan2Done) ||
                         (CurrentState == States.RunningScan2) ||
                        ((CurrentState == States.wfpauseStore) &&
                         (measurementMachine as MeasurementMachineSI).HasMeasured));
            }
        }

        /// <summary>
        /// Both scans count as running.
        /// </summary>
        public override bool Running
        {
            get
            {
                return ((CurrentState == States.Running) || (CurrentState == States.RunningScan2));
            }
        }

        /// <summary>
        /// Only the second scan can be stored while running, so this is narrower than Running.
        /// </summary>
        public override bool RunningAndCanStore
        {
            get
            {
                return (CurrentState == States.RunningScan2);
            }
        }
        #endregion Public functions
    }
}
