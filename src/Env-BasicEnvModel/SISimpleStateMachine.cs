using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This implements the state machine to be used with the Simple app.
    /// It monitors the inputs and makes transitions to various states and also generates
    /// Outputs as a result of transitions.
    /// The inputs to the state machine are UI Inputs (like Start, Stop etc) and acquisition events.
    /// The outputs are specified in the form of an Enum (StateOutputs) and are passed on to measurement machine
    /// for control by an event.
    /// </summary>
    public class SISimpleStateMachine : SIStateMachine
    {
        /// <summary>
        /// The command sent to the measurement machine on each transition. Each handler below
        /// raises exactly one of these values. NoFunction is raised where a transition only changes
        /// state, so subscribers still see every transition. This set is separate from the scan
        /// machine's StateOutputs, so the numeric values of matching names need not be equal
        /// between the two machines.
        /// </summary>
        public enum StateOutputs
        {
            NoFunction,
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
            DiskRemovedFromRunning,
            DiskRemovedFromStored,
            DiskRemovedFromPaused,
            BufferOverrunInFrontend,
            Autorange,
            AutorangeDone,
        }

        /// <summary>
        /// Event payload that carries the single output command of a transition. Subscribers read
        /// stateOutputs to choose what the measurement machine does.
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
        /// Builds the whole transition table and then enters Init. The table is fixed after
        /// construction, and no transition is added or removed at run time.
        /// </summary>
        public SISimpleStateMachine(IMeasurementMachine measurementMachine)
            : base(8)
        {
            this.measurementMachine = measurementMachine;

            // The second argument of each RegisterState equals the number of transitions
            // registered from that state further down. Init has 1, Idle has 8, Running has 9 and
            // Stored has 8. Update the count whenever a transition is added or dropped for that
            // state.
            this.RegisterState((int)States.Halted, 1);
            this.RegisterState((int)States.Paused, 8);
            this.RegisterState((int)States.Running, 9);
            this.RegisterState((int)States.Stored, 8);
            this.RegisterState((int)States.wfstore, 3);
            this.RegisterState((int)States.ptReached, 2);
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
            this.RegisterTransition((int)States.Paused, (int)StateInputs.BackErase,
                (int)States.Paused, new OnTransitionHandler(DoBackErase));
            // Execute Background erase.
            this.RegisterTransition((int)States.Paused, (int)StateInputs.Reset,
                (int)States.Paused, new OnTransitionHandler(DoReset));
            // Storing from Idle passes through StoredPresetPause. The state becomes Stored only
            // when MeasurementStored arrives, and a cancel returns to Idle.
            this.RegisterTransition((int)States.Paused, (int)StateInputs.StoreMeasurementPressed,
                (int)States.wfstore, new OnTransitionHandler(DoStoreMeasFromPaused));
            // StartAfterInternalCalibSelected is accepted only from Idle. From any other state it
            // is an unregistered input.
            this.RegisterTransition((int)States.Paused, (int)StateInputs.StartAfterInternalCalibSelected,
                (int)States.Running, new OnTransitionHandler(DoStartAfterInternalCalib));
            // Removing the disk while paused keeps the machine in Idle and only reports the event.
            this.RegisterTransition((int)States.Paused, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromPaused));
            this.RegisterTransition((int)States.Paused, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // ResetDone is entered only after the preset time has been reached with store. Its
            // only ways out are a store, which waits for MeasurementStored, and a cancel back to
            // Idle.
            this.RegisterTransition((int)States.wfpauseStore, (int)StateInputs.StoreMeasurementPressed,
                (int)States.wfstore, new OnTransitionHandler(DoStoreMeasFromPaused));
            this.RegisterTransition((int)States.wfpauseStore, (int)StateInputs.StoreMeasurementCancelled,
                (int)States.Paused, new OnTransitionHandler(DoNoFunction));

            this.RegisterTransition((int)States.Running, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoPauseStop));
            // execute state output command
            this.RegisterTransition((int)States.Running, (int)StateInputs.Continue,
                (int)States.Paused, new OnTransitionHandler(DoPause));
            // statemachine notification & command to delta
            this.RegisterTransition((int)States.Running, (int)StateInputs.BackErase,
                (int)States.Paused, new OnTransitionHandler(DoPauseBackErase));
            // stop and then Idle.
            this.RegisterTransition((int)States.Running, (int)StateInputs.Reset,
                (int)States.Running, new OnTransitionHandler(DoResetStart));
            // just for safety's sake, we will stay in Running until the Frontend is done to be sure
            this.RegisterTransition((int)States.Running, (int)StateInputs.StoreMeasurementPressed,
                (int)States.wfstore, new OnTransitionHandler(DoPauseStore));
            // Preset time does not go straight to Idle. It waits in PresetPauseDone for the
            // acquisition to report PresetAcqTimeReached or PresetAcqTimeReachedStore, and those
            // reports decide whether a store follows.
            this.RegisterTransition((int)States.Running, (int)StateInputs.PresetAcqTimePressed,
                (int)States.ptReached, new OnTransitionHandler(DoPresetPause));
            // Disk removal and frontend buffer overrun both stop a run and leave the machine
            // paused in Idle. Each one sends its own output so the measurement machine can tell
            // them apart.
            this.RegisterTransition((int)States.Running, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromRunning));
            // A buffer overrun is registered only from Running. In Stored it is absorbed with
            // NoFunction, and in the other states it is an unregistered input.
            this.RegisterTransition((int)States.Running, (int)StateInputs.BufferOverrunReportedFromFE,
                (int)States.Paused, new OnTransitionHandler(DoBufferOverrunInFrontend));
            // Autorange can be entered from Idle, Running or Stored. The only way out is
            // AutorangeDone, which always lands in Idle whatever the state was before.
            this.RegisterTransition((int)States.Running, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            this.RegisterTransition((int)States.Stored, (int)StateInputs.Stop,
                (int)States.Halted, new OnTransitionHandler(DoStop));
            // execute state output command
            this.RegisterTransition((int)States.Stored, (int)StateInputs.Continue,
                (int)States.Running, new OnTransitionHandler(DoResetStartFromStored));
            // Back erase and a second store press in Stored are registered only so they are
            // swallowed. The state stays Stored and NoFunction is sent.
            this.RegisterTransition((int)States.Stored, (int)StateInputs.BackErase,
                (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            this.RegisterTransition((int)States.Stored, (int)StateInputs.Reset,
                (int)States.Paused, new OnTransitionHandler(DoReset));
            // execute state output command
            this.RegisterTransition((int)States.Stored, (int)StateInputs.StoreMeasurementPressed,
                (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            // The Stored state has its own disk-removed output, so the measurement machine knows
            // the stored result was already written.
            this.RegisterTransition((int)States.Stored, (int)StateInputs.DiskRemovedInAcqControl,
                (int)States.Paused, new OnTransitionHandler(DoDiskRemovedFromStored));
            // A buffer overrun after storing drops the machine to Idle and sends no command.
            this.RegisterTransition((int)States.Stored, (int)StateInputs.BufferOverrunReportedFromFE,
                (int)States.Paused, new OnTransitionHandler(DoNoFunction));
            this.RegisterTransition((int)States.Stored, (int)StateInputs.AutorangeSelected,
                (int)States.Autorange, new OnTransitionHandler(DoAutorange));

            // A repeated store press while a store is pending is ignored, so the store is not
            // issued twice.
            this.RegisterTransition((int)States.wfstore, (int)StateInputs.StoreMeasurementPressed,
                (int)States.wfstore, new OnTransitionHandler(DoNoFunction));
            // Completion of the store is reported back by the acquisition side as
            // MeasurementStored.
            this.RegisterTransition((int)States.wfstore, (int)StateInputs.MeasurementStored,
                (int)States.Stored, new OnTransitionHandler(DoNoFunction));
            this.RegisterTransition((int)States.wfstore, (int)StateInputs.StoreMeasurementCancelled,
                (int)States.Paused, new OnTransitionHandler(DoNoFunction));
            // don't register for back erase as this could cause problems if
            // back erase is executed at end of run

            this.RegisterTransition((int)States.ptReached, (int)StateInputs.PresetAcqTimeReached,
                (int)States.Paused, new OnTransitionHandler(DoPresetTimeReached));
            // Preset time reached with store goes to ResetDone rather than Idle. The following
            // StoreMeasurementPressed then triggers the actual store.
            this.RegisterTransition((int)States.ptReached, (int)StateInputs.PresetAcqTimeReachedStore,
                (int)States.wfpauseStore, new OnTransitionHandler(DoPresetTimeReachedStore));

            this.RegisterTransition((int)States.Autorange, (int)StateInputs.AutorangeDone,
                (int)States.Paused, new OnTransitionHandler(DoAutorangeDone));

            // Together with the empty OnNullTransition, this makes an input that has no transition
            // registered for the current state be passed over instead of treated as an error.
            AllowNullTransitions = true;
            Start((int)States.Halted);
        }

        #region Transition Handlers
        /// <summary>
        /// Left empty on purpose, so that unregistered inputs change neither state nor output.
        /// </summary>
        protected override void OnNullTransition(int transitionNumber)
        {
        }

        /// <summary>
        /// A single backing delegate serves all handlers. Every Do* method invokes it directly, so
        /// a subscriber has to be attached before the first transition fires.
        /// </summary>
        private TransitionEventHandler _OnTransition;

        /// <summary>
        /// The add and remove accessors are marked Synchronized, so subscribing and unsubscribing
        /// are serialised on the instance.
        /// </summary>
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
            // Raised so listeners are told about transitions that only change state.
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
        private void DoPause()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.Pause);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a StoreMeasFromPaused to the measurement machine
        /// </summary>
        private void DoPauseStore()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PauseStore);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a reset and then start
        ///       from paused
        /// </summary>
        private void DoResetStart()
        {
            // Reset while Running keeps the state at Running. The measurement restarts at once
            // instead of passing through Idle.
            TransitionArgs e = new TransitionArgs(StateOutputs.ResetStart);
            _OnTransition(this, e);
        }

        /// <summary>
        ///    Command a backerase
        ///       from paused
        /// </summary>
        private void DoPauseBackErase()
        {
            // Back erase while running also pauses, which is why the target is Idle and not
            // Running.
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
            // The same output is used when storing from Idle and from ResetDone.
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
        private void DoPresetPause()
        {
            TransitionArgs e = new TransitionArgs(StateOutputs.PresetPause);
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
            // Stop from Running uses PauseStop, because acquisition must be paused before
            // stopping. Stop from Idle and from Stored uses the plain Stop.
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
        ///    Command a Presetpauste to the measurement machine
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
        /// True while running, and also while paused in Idle once data has been measured. An Idle
        /// state with no data yet counts as not measuring.
        /// </summary>
        public override bool Measuring
        {
            get
            {
                return ((CurrentState == States.Running) ||
                        ((CurrentState == States.Paused) && (measurementMachine as MeasurementMachineSI).HasMeasured));
            }
        }

        /// <summary>
        /// Paused means Idle with data measured. Idle before the first run does not count.
        /// </summary>
        public override bool Pause
        {
            get
            {
                return ((CurrentState == States.Paused) && (measurementMachine as MeasurementMachineSI).HasMeasured);
            }
        }

        /// <summary>
        /// A store is allowed while running, or when paused in Idle or ResetDone with data present.
        /// StoredPresetPause and Stored are excluded, so a store cannot be started twice.
        /// </summary>
        public override bool CanStore
        {
            get
            {
                return ((CurrentState == States.Running) ||
                        (((CurrentState == States.Paused) ||
                          (CurrentState == States.wfpauseStore)) &&
                        (measurementMachine as MeasurementMachineSI).HasMeasured));
            }
        }

        public override bool Running
        {
            get
            {
                return (CurrentState == States.Running);
            }
        }

        /// <summary>
        /// In this single-run machine every running state can be stored, so this gives the same
        /// result as Running.
        /// </summary>
        public override bool RunningAndCanStore
        {
            get
            {
                return (CurrentState == States.Running);
            }
        }
        #endregion Public functions
    }
}
