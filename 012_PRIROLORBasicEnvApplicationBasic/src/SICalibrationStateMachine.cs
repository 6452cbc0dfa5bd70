#region Using directives

using System;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility.StateMachine;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Table-driven state machine for the calibration sequences. Its states come from
    /// CalibrationState, its inputs from StateTransitions, and its outputs go out through the
    /// SICalibrationControl event as StateOutputs values. All paths are fixed in the constructor.
    /// The only public way to move the machine is DoTransition.
    /// </summary>
    public class SICalibrationStateMachine : StateMachine
    {
        #region Public members and events
        #region Enumerators

        /// <summary>
        /// Inputs accepted by DoTransition. The numeric value of each member is what the base table
        /// is keyed on, so reordering members shifts the numbers. That is harmless only while every
        /// use goes through the enum, as it does in this class. NoTransition = 0 is never
        /// registered from any state.
        /// </summary>
        public enum StateTransitions
        {
            NoTransition = 0,
            Start4231,
            Start3541,
            Start4297,
            StartCustom,
            StartPhase4231,
            StartPhase3541,
            StartPhase4297,
            StartPhaseCustom,
            StartFieldCheck,
            StartCalibDetails,
            Run,
            Update,
            Calculate,
            Stop,
            LevelStable,
            LevelUnstable,
            CalibDone,
            CalibOutOfRange,
            Continue,
            WithinLimits,
            LimitsExceeded,
            WrongDirection,
            RejectedByUser,
            PhaseCalib,
            PhaseVerify,
            PauseFieldCheck,
            Terminate,
            PhaseCalibOk,
            PhaseVerifyOk,
        }

        /// <summary>
        /// Values raised to listeners through TransitionArgs. NoFunction is sent for transitions
        /// that only change state and need no action from the measurement code.
        /// RestoreCPBBandwidth, SetCalibrator and StartWith... members are only raised where a Do*
        /// handler below creates them.
        /// </summary>
        public enum StateOutputs
        {
            NoFunction = 0,
            Stop,
            Terminate,
            StartWith4231Calibrator,
            StartWith3541Calibrator,
            StartWith4297Calibrator,
            StartWithCustomCalibrator,
            InitPhaseCalib,
            StartFieldCheck,
            UpdateCh1,
            UpdateCh2,
            UpdateCh1Ch2,
            CalculateCh1,
            CalculateCh2,
            CalculateCh1Ch2,
            StableLevel,
            UnstableLevel,
            CalibDone,
            CalibOutOfRange,
            Continue4231,
            ContinueCustom,
            StartMeas,
            SetCalibrator,
            /// <summary>
            /// Raised when the PhaseCalib input arrives from a StartPhase3541 or StartPhase4297
            /// state.
            /// </summary>
            StartPhaseCalib,  // start phase measurement
            /// <summary>
            /// Raised when the PhaseVerify input arrives from the same two phase start states. It
            /// skips the calibration measurement and goes straight to verification.
            /// </summary>
            StartPhaseVerify,  // start phase verification
            UpdatePI,  // update phase and levels 
            CalculatePhaseCorrection, // calculate phase correction
            /// <summary>
            /// Raised on Continue out of PhaseCalibrationDone3541 or PhaseCalibrationDone4297. That
            /// makes it the first output of the verification measurement that follows a phase
            /// calibration.
            /// </summary>
            StartFirstPResI, // start first pressure residual intensity
            UpdatePResI, // update pressure residual intensity
            /// <summary>
            /// Raised when CalibDone arrives in a phase verify measurement state, before the
            /// machine waits in PhaseVerifyDone for Continue.
            /// </summary>
            SaveSpectrum, // save spectrum data
            RestoreCPBBandwidth,
            /// <summary>
            /// Raised on Run out of StartFieldCheck. FirstPassFieldCheckEnd follows on
            /// PauseFieldCheck, and SecondPassFieldCheck on the next Run.
            /// </summary>
            FirstPassFieldCheck, // Check the first CI1 signal
            FirstPassFieldCheckEnd,
            SecondPassFieldCheck, // Check the second CI2 signal
        }
        #endregion
        
        #region Eventargs

        /// <summary>
        /// Carries a single output value to listeners. The field is public and written once here,
        /// before the event is raised.
        /// </summary>
        public class TransitionArgs : EventArgs
        {
            public TransitionArgs(StateOutputs stateOutputs)
            {
                this.stateOutputs = stateOutputs;
            }
            public StateOutputs stateOutputs;
        }

        public delegate void TransitionEventHandler(object source, TransitionArgs args);
        #endregion

        #region Events

        /// <summary>
        /// Explicit accessors so that subscription shares the instance monitor with DoTransition.
        /// See the lock there.
        /// </summary>
        public event TransitionEventHandler SICalibrationControl
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                t += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                t -= value;
            }
        }
        #endregion
        #endregion

        #region Private and internal members
        /// <summary>
        /// Backing delegate for SICalibrationControl. Every Do* handler calls it directly, so a
        /// transition is only meant to run once at least one listener has been added.
        /// </summary>
        private TransitionEventHandler t;
        #region Transition event handlers
        /// <summary>
        /// Used for transitions that only move the machine: user decisions, limit results, and the
        /// waits before Continue. It still raises an event, so listeners receive an event on every
        /// registered transition.
        /// </summary>
        private void DoNoFunction()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.NoFunction);
            t(this, stateChanged);
        }

        /// <summary>
        /// The Start... handlers fire on leaving Idle, before Run. Listeners can prepare the
        /// calibrator-specific setup while the machine waits in the Start... state for Run or
        /// Terminate.
        /// </summary>
        private void DoStart4231()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartWith4231Calibrator);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised on Continue after the channel 2 step of the 4231 sequence. The machine moves on
        /// to the combined channel 1 and 2 measurement.
        /// </summary>
        private void DoContinue4231()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.Continue4231);
            t(this, stateChanged);
        }

        private void DoStart3541()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartWith3541Calibrator);
            t(this, stateChanged);
        }

        private void DoStart4297()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartWith4297Calibrator);
            t(this, stateChanged);
        }

        /// <summary>
        /// Shared by the 3541 and 4297 phase starts. Listeners cannot tell from the output which
        /// calibrator was chosen and have to read CurrentState for that.
        /// </summary>
        private void DoInitPhaseCalib()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.InitPhaseCalib);
            t(this, stateChanged);
        }
        private void DoStartFieldCheck()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartFieldCheck);
            t(this, stateChanged);
        }

        private void DoStartCustom()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartWithCustomCalibrator);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised on Continue after the channel 1 step of the custom sequence. The machine moves on
        /// to the channel 2 measurement.
        /// </summary>
        private void DoContinueCustom()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.ContinueCustom);
            t(this, stateChanged);
        }
 
        /// <summary>
        /// Shared by the Run transition of all four level calibrations. CurrentState after the
        /// transition tells which first measurement state was entered.
        /// </summary>
        private void DoStartMeas()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartMeas);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised on every entry into a StableLevel state. DoUnstableLevel is raised on the way
        /// back out when the level drifts. The two alternate as long as the level keeps changing.
        /// </summary>
        private void DoStableLevel()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StableLevel);
            t(this, stateChanged);
        }

        private void DoUnstableLevel()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UnstableLevel);
            t(this, stateChanged);
        }

        /// <summary>
        /// The Update and Calculate outputs name the channels the current measurement state covers.
        /// They carry no state change because those transitions loop back to their own state.
        /// </summary>
        private void DoUpdateCh1()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdateCh1);
            t(this, stateChanged);
        }

        private void DoUpdateCh2()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdateCh2);
            t(this, stateChanged);
        }

        private void DoUpdateCh1Ch2()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdateCh1Ch2);
            t(this, stateChanged);
        }

        private void DoCalculateCh1()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalculateCh1);
            t(this, stateChanged);
        }

        private void DoCalculateCh2()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalculateCh2);
            t(this, stateChanged);
        }

        private void DoCalculateCh1Ch2()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalculateCh1Ch2);
            t(this, stateChanged);
        }

        /// <summary>
        /// Every Stop transition returns to Idle. Stop is only registered where DoStop is the
        /// handler, so listeners get a Stop output every time the machine is stopped.
        /// </summary>
        private void DoStop()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.Stop);
            t(this, stateChanged);
        }

        /// <summary>
        /// Terminate only leads back to Idle from the Start... states, and those transitions use
        /// DoNoFunction. This handler is not attached to any transition in this table.
        /// </summary>
        private void DoTerminate()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.Terminate);
            t(this, stateChanged);
        }

        /// <summary>
        /// Attached only to the transitions into CalibDone. The intermediate CalibDone inputs of
        /// the 4231 channel 2 step and the custom channel 1 step use DoNoFunction and lead to an
        /// adjustment wait instead.
        /// </summary>
        private void DoCalibDone()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalibDone);
            t(this, stateChanged);
        }
        
        /// <summary>
        /// Raised as the machine enters CalibOutOfRange. From there only LimitsExceeded is
        /// registered, so the sequence can only end as CalibLimitsExceeded followed by Stop.
        /// </summary>
        private void DoCalibOutOfRange()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalibOutOfRange);
            t(this, stateChanged);
        }

        private void DoStartPhaseCalib()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartPhaseCalib);
            t(this, stateChanged);
        }

        private void DoStartPhaseVerify()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartPhaseVerify);
            t(this, stateChanged);
        }

        /// <summary>
        /// Attached to Update in the phase calibration measurement states, where it loops back to
        /// the same state.
        /// </summary>
        private void DoUpdatePI()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdatePI);
            t(this, stateChanged);
        }

        private void DoCalculatePhaseCorrection()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalculatePhaseCorrection);
            t(this, stateChanged);
        }

        private void DoStartPResI()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartFirstPResI);
            t(this, stateChanged);
        }

        /// <summary>
        /// Attached to Update in the phase verify measurement states, which have no Calculate
        /// transition.
        /// </summary>
        private void DoUpdatePResI()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdatePResI);
            t(this, stateChanged);
        }

        private void DoSaveSpectrum()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.SaveSpectrum);
            t(this, stateChanged);
        }

        private void DoFirstPassFieldCheck()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.FirstPassFieldCheck);
            t(this, stateChanged);
        }

        private void DoFirstPassFieldCheckEnd()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.FirstPassFieldCheckEnd);
            t(this, stateChanged);
        }

        private void DoSecondPassFieldCheck()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.SecondPassFieldCheck);
            t(this, stateChanged);
        }
        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Assigns delegates to transitions in the state machine and recognized states
        /// </summary>
        public SICalibrationStateMachine() : base(49)
        {
            #region Register states
            // The second argument equals the number of transitions registered below from that
            // state. Idle has 10: the four level starts, four phase starts, the field check, and
            // the site calibration details. Each count has to be updated together with that
            // state's RegisterTransition calls.
            RegisterState((int)CalibrationState.Idle, 10);
            RegisterState((int)CalibrationState.Start4231Calibrator, 2);
            RegisterState((int)CalibrationState.Start3541Calibrator, 2);
            RegisterState((int)CalibrationState.Start4297Calibrator, 2);
            RegisterState((int)CalibrationState.StartCustomCalibrator, 2);
            RegisterState((int)CalibrationState.StartFieldCheck, 2);
            // Only Terminate is registered from here. Reaching this state fires NoFunction, and
            // the only way on is back to Idle.
            RegisterState((int)CalibrationState.StartSiteCalibration, 1);
            // The 4231 and custom phase starts register only Terminate, so no phase measurement
            // can run for those calibrators. The 3541 and 4297 phase starts register three
            // transitions each.
            RegisterState((int)CalibrationState.StartPhase4231Calibrator, 1);
            RegisterState((int)CalibrationState.StartPhase3541Calibrator, 3);
            RegisterState((int)CalibrationState.StartPhase4297Calibrator, 3);
            RegisterState((int)CalibrationState.StartPhaseCustomCalibrator, 1);
            // The measurement states loop on Update and Calculate, move to StableLevel on
            // LevelStable, and leave on Stop. That is 4 transitions. StableLevel states add
            // LevelUnstable, CalibOutOfRange and CalibDone, which gives 6.
            RegisterState((int)CalibrationState.StartCh2Meas4231, 4);
            RegisterState((int)CalibrationState.StableLevelCh2Meas4231, 6);
            RegisterState((int)CalibrationState.AdjustmentMeasWait4231, 2);
            RegisterState((int)CalibrationState.StartCh1Ch2Meas4231, 4);
            RegisterState((int)CalibrationState.StableLevelCh1Ch2Meas4231, 6);
            RegisterState((int)CalibrationState.StartCh1Ch2Meas3541, 4);
            RegisterState((int)CalibrationState.StableLevelCh1Ch2Meas3541, 6);
            RegisterState((int)CalibrationState.StartCh1Ch2Meas4297, 4);
            RegisterState((int)CalibrationState.StableLevelCh1Ch2Meas4297, 6);
            RegisterState((int)CalibrationState.StartCh1MeasCustom, 4);
            RegisterState((int)CalibrationState.StableLevelCh1MeasCustom, 6);
            RegisterState((int)CalibrationState.AdjustmentMeasWaitCustom, 2);
            RegisterState((int)CalibrationState.StartCh2MeasCustom, 4);
            RegisterState((int)CalibrationState.StableLevelCh2MeasCustom, 6);
            RegisterState((int)CalibrationState.PhaseCalibrationMeas3541, 4);
            RegisterState((int)CalibrationState.PhaseCalibrationDone3541, 2);
            RegisterState((int)CalibrationState.PhaseVerifyMeas3541, 3);
            RegisterState((int)CalibrationState.PhaseVerifyDone3541, 2);
            RegisterState((int)CalibrationState.PhaseCalibrationMeas4297, 4);
            RegisterState((int)CalibrationState.PhaseCalibrationDone4297, 2);
            RegisterState((int)CalibrationState.PhaseVerifyMeas4297, 3);
            RegisterState((int)CalibrationState.PhaseVerifyDone4297, 2);
            RegisterState((int)CalibrationState.CommonStartFieldCheck, 2);
            RegisterState((int)CalibrationState.CommonPauseFieldCheck, 2);
            RegisterState((int)CalibrationState.CommonStartFieldCheckMeas, 2);
            // CommonMeasDone takes three result inputs plus Stop, which gives 4.
            RegisterState((int)CalibrationState.CommonMeasDone, 4);
            // CalibDone and PhaseDone take three user or limit decisions each and have no Stop.
            // The machine leaves them only through one of the result states.
            RegisterState((int)CalibrationState.CalibDone, 3);
            RegisterState((int)CalibrationState.CalibOutOfRange, 1);
            RegisterState((int)CalibrationState.PhaseDone, 3);
            // Each result state registers only Stop, so it waits for Stop and then returns to
            // Idle.
            RegisterState((int)CalibrationState.CalibWithinLimits, 1);
            RegisterState((int)CalibrationState.FieldCheckWithinLimits, 1);
            RegisterState((int)CalibrationState.CalibLimitsExceeded, 1);
            RegisterState((int)CalibrationState.FieldCheckLimitsExceeded, 1);
            RegisterState((int)CalibrationState.FieldCheckWrongDirection, 1);
            RegisterState((int)CalibrationState.CalibRejectedByUser, 1);
            RegisterState((int)CalibrationState.PhaseCalibOk, 1);
            RegisterState((int)CalibrationState.PhaseVerifyOk, 1);
            RegisterState((int)CalibrationState.PhaseRejectedByUser, 1);
            #endregion

            #region Register transitions
            //Idle transitions
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.Start4231,
                               (int)CalibrationState.Start4231Calibrator,
                               new OnTransitionHandler(DoStart4231));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.Start3541,
                               (int)CalibrationState.Start3541Calibrator,
                               new OnTransitionHandler(DoStart3541));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.Start4297,
                               (int)CalibrationState.Start4297Calibrator,
                               new OnTransitionHandler(DoStart4297));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartCustom,
                               (int)CalibrationState.StartCustomCalibrator,
                               new OnTransitionHandler(DoStartCustom));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartFieldCheck,
                               (int)CalibrationState.StartFieldCheck,
                               new OnTransitionHandler(DoStartFieldCheck));
            // StartCalibDetails enters StartSiteCalibration, whose only way out is Terminate. The
            // NoFunction output tells listeners the state changed.
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartCalibDetails,
                               (int)CalibrationState.StartSiteCalibration,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartPhase4231,
                               (int)CalibrationState.StartPhase4231Calibrator,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartPhase3541,
                               (int)CalibrationState.StartPhase3541Calibrator,
                               new OnTransitionHandler(DoInitPhaseCalib));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartPhase4297,
                               (int)CalibrationState.StartPhase4297Calibrator,
                               new OnTransitionHandler(DoInitPhaseCalib));
            RegisterTransition((int)CalibrationState.Idle,
                               (int)StateTransitions.StartPhaseCustom,
                               (int)CalibrationState.StartPhaseCustomCalibrator,
                               new OnTransitionHandler(DoNoFunction));

            // Start4231Calibrator transitions
            RegisterTransition((int)CalibrationState.Start4231Calibrator,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.StartCh2Meas4231,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.Start4231Calibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // Start3541Calibrator transitions
            RegisterTransition((int)CalibrationState.Start3541Calibrator,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.StartCh1Ch2Meas3541,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.Start3541Calibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // Start4297Calibrator transitions
            RegisterTransition((int)CalibrationState.Start4297Calibrator,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.StartCh1Ch2Meas4297,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.Start4297Calibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartCustomCalibrator transitions
            RegisterTransition((int)CalibrationState.StartCustomCalibrator,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.StartCh1MeasCustom,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.StartCustomCalibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartFieldCheck transitions
            RegisterTransition((int)CalibrationState.StartFieldCheck,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.CommonStartFieldCheck,
                               new OnTransitionHandler(DoFirstPassFieldCheck));
            RegisterTransition((int)CalibrationState.StartFieldCheck,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartSiteCalibration transitions
            RegisterTransition((int)CalibrationState.StartSiteCalibration,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhase4231Calibrator transitions
            RegisterTransition((int)CalibrationState.StartPhase4231Calibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhase3541Calibrator transitions
            RegisterTransition((int)CalibrationState.StartPhase3541Calibrator,
                               (int)StateTransitions.PhaseCalib,
                               (int)CalibrationState.PhaseCalibrationMeas3541,
                               new OnTransitionHandler(DoStartPhaseCalib));
            RegisterTransition((int)CalibrationState.StartPhase3541Calibrator,
                               (int)StateTransitions.PhaseVerify,
                               (int)CalibrationState.PhaseVerifyMeas3541,
                               new OnTransitionHandler(DoStartPhaseVerify));
            RegisterTransition((int)CalibrationState.StartPhase3541Calibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhase4297Calibrator transitions
            RegisterTransition((int)CalibrationState.StartPhase4297Calibrator,
                               (int)StateTransitions.PhaseCalib,
                               (int)CalibrationState.PhaseCalibrationMeas4297,
                               new OnTransitionHandler(DoStartPhaseCalib));
            RegisterTransition((int)CalibrationState.StartPhase4297Calibrator,
                               (int)StateTransitions.PhaseVerify,
                               (int)CalibrationState.PhaseVerifyMeas4297,
                               new OnTransitionHandler(DoStartPhaseVerify));
            RegisterTransition((int)CalibrationState.StartPhase4297Calibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhaseCustomCalibrator transitions
            RegisterTransition((int)CalibrationState.StartPhaseCustomCalibrator,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoNoFunction));
            
            // StartCh2Meas4231 transitions
            RegisterTransition((int)CalibrationState.StartCh2Meas4231,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StartCh2Meas4231,
                               new OnTransitionHandler(DoUpdateCh2));
            RegisterTransition((int)CalibrationState.StartCh2Meas4231,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StartCh2Meas4231,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.StartCh2Meas4231,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.StableLevelCh2Meas4231,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.StartCh2Meas4231,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh2Meas4231 transitions
            RegisterTransition((int)CalibrationState.StableLevelCh2Meas4231,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StableLevelCh2Meas4231,
                               new OnTransitionHandler(DoUpdateCh2));
            RegisterTransition((int)CalibrationState.StableLevelCh2Meas4231,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StableLevelCh2Meas4231,
                               new OnTransitionHandler(DoCalculateCh2));
            // A drop back from the stable to the measuring state keeps the same channel set, so
            // measurement resumes without restarting the sequence.
            RegisterTransition((int)CalibrationState.StableLevelCh2Meas4231,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.StartCh2Meas4231,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.StableLevelCh2Meas4231,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.CalibOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // CalibDone on the first 4231 step is not the end of the sequence. It leads to
            // AdjustmentMeasWait4231, which waits for Continue (to the channel 1 and 2 step) or
            // Stop.
            RegisterTransition((int)CalibrationState.StableLevelCh2Meas4231,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.AdjustmentMeasWait4231,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.StableLevelCh2Meas4231,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // AdjustmentMeasWait4231 transitions
            RegisterTransition((int)CalibrationState.AdjustmentMeasWait4231,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.StartCh1Ch2Meas4231,
                               new OnTransitionHandler(DoContinue4231));
            RegisterTransition((int)CalibrationState.AdjustmentMeasWait4231,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
    
            // StartCh1Ch2Meas4231 transitions
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4231,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StartCh1Ch2Meas4231,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4231,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StartCh1Ch2Meas4231,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4231,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4231,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1Ch2Meas4231 transitions
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.StartCh1Ch2Meas4231,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.CalibOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // Only here, after the second step of the 4231 sequence, does CalibDone finish the
            // calibration.
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.CalibDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4231,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StartCh1Ch2Meas3541 transitions
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas3541,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StartCh1Ch2Meas3541,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas3541,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StartCh1Ch2Meas3541,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas3541,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1Ch2Meas3541 transitions
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.StartCh1Ch2Meas3541,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.CalibOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.CalibDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StartCh1Ch2Meas4297 transitions
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4297,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StartCh1Ch2Meas4297,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4297,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StartCh1Ch2Meas4297,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4297,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.StartCh1Ch2Meas4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1Ch2Meas4297 transitions
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.StartCh1Ch2Meas4297,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.CalibOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.CalibDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.StableLevelCh1Ch2Meas4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StartCh1MeasCustom transitions
            RegisterTransition((int)CalibrationState.StartCh1MeasCustom,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StartCh1MeasCustom,
                               new OnTransitionHandler(DoUpdateCh1));
            RegisterTransition((int)CalibrationState.StartCh1MeasCustom,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StartCh1MeasCustom,
                               new OnTransitionHandler(DoCalculateCh1));
            RegisterTransition((int)CalibrationState.StartCh1MeasCustom,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.StableLevelCh1MeasCustom,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.StartCh1MeasCustom,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1MeasCustom transitions
            RegisterTransition((int)CalibrationState.StableLevelCh1MeasCustom,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StableLevelCh1MeasCustom,
                               new OnTransitionHandler(DoUpdateCh1));
            RegisterTransition((int)CalibrationState.StableLevelCh1MeasCustom,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StableLevelCh1MeasCustom,
                               new OnTransitionHandler(DoCalculateCh1));
            RegisterTransition((int)CalibrationState.StableLevelCh1MeasCustom,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.StartCh1MeasCustom,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.StableLevelCh1MeasCustom,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.CalibOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // As with 4231, CalibDone on the first custom step only leads to an adjustment wait.
            // Here the step was channel 1 and the wait leads on to channel 2.
            RegisterTransition((int)CalibrationState.StableLevelCh1MeasCustom,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.AdjustmentMeasWaitCustom,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.StableLevelCh1MeasCustom,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // AdjustmentMeasWaitCustom transitions
            RegisterTransition((int)CalibrationState.AdjustmentMeasWaitCustom,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.StartCh2MeasCustom,
                               new OnTransitionHandler(DoContinueCustom));
            RegisterTransition((int)CalibrationState.AdjustmentMeasWaitCustom,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            
            // StartCh2MeasCustom transitions
            RegisterTransition((int)CalibrationState.StartCh2MeasCustom,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StartCh2MeasCustom,
                               new OnTransitionHandler(DoUpdateCh2));
            RegisterTransition((int)CalibrationState.StartCh2MeasCustom,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StartCh2MeasCustom,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.StartCh2MeasCustom,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.StableLevelCh2MeasCustom,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.StartCh2MeasCustom,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh2MeasCustom transitions
            RegisterTransition((int)CalibrationState.StableLevelCh2MeasCustom,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.StableLevelCh2MeasCustom,
                               new OnTransitionHandler(DoUpdateCh2));
            RegisterTransition((int)CalibrationState.StableLevelCh2MeasCustom,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.StableLevelCh2MeasCustom,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.StableLevelCh2MeasCustom,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.StartCh2MeasCustom,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.StableLevelCh2MeasCustom,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.CalibOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            RegisterTransition((int)CalibrationState.StableLevelCh2MeasCustom,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.CalibDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.StableLevelCh2MeasCustom,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationMeas3541 transitions
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas3541,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.PhaseCalibrationMeas3541,
                               new OnTransitionHandler(DoUpdatePI));
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas3541,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.PhaseCalibrationMeas3541,
                               new OnTransitionHandler(DoCalculatePhaseCorrection));
            // This CalibDone carries NoFunction and waits in PhaseCalibrationDone3541. Continue
            // then starts verification through DoStartPResI.
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas3541,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PhaseCalibrationDone3541,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationDone3541 transitions
            RegisterTransition((int)CalibrationState.PhaseCalibrationDone3541,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PhaseVerifyMeas3541,
                               new OnTransitionHandler(DoStartPResI));
            RegisterTransition((int)CalibrationState.PhaseCalibrationDone3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyMeas3541 transitions
            RegisterTransition((int)CalibrationState.PhaseVerifyMeas3541,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.PhaseVerifyMeas3541,
                               new OnTransitionHandler(DoUpdatePResI));
            // Ending verification raises SaveSpectrum. Continue then leads to the shared PhaseDone
            // state.
            RegisterTransition((int)CalibrationState.PhaseVerifyMeas3541,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PhaseVerifyDone3541,
                               new OnTransitionHandler(DoSaveSpectrum));
            RegisterTransition((int)CalibrationState.PhaseVerifyMeas3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyDone3541 transitions
            RegisterTransition((int)CalibrationState.PhaseVerifyDone3541,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PhaseDone,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseVerifyDone3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationMeas4297 transitions
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas4297,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.PhaseCalibrationMeas4297,
                               new OnTransitionHandler(DoUpdatePI));
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas4297,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.PhaseCalibrationMeas4297,
                               new OnTransitionHandler(DoCalculatePhaseCorrection));
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas4297,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PhaseCalibrationDone4297,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseCalibrationMeas4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationDone4297 transitions
            RegisterTransition((int)CalibrationState.PhaseCalibrationDone4297,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PhaseVerifyMeas4297,
                               new OnTransitionHandler(DoStartPResI));
            RegisterTransition((int)CalibrationState.PhaseCalibrationDone4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyMeas4297 transitions
            RegisterTransition((int)CalibrationState.PhaseVerifyMeas4297,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.PhaseVerifyMeas4297,
                               new OnTransitionHandler(DoUpdatePResI));
            RegisterTransition((int)CalibrationState.PhaseVerifyMeas4297,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PhaseVerifyDone4297,
                               new OnTransitionHandler(DoSaveSpectrum));
            RegisterTransition((int)CalibrationState.PhaseVerifyMeas4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyDone4297 transitions
            RegisterTransition((int)CalibrationState.PhaseVerifyDone4297,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PhaseDone,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseVerifyDone4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // CalibDone transitions
            RegisterTransition((int)CalibrationState.CalibDone,
                               (int)StateTransitions.LimitsExceeded,
                               (int)CalibrationState.CalibLimitsExceeded,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.CalibDone,
                               (int)StateTransitions.WithinLimits,
                               (int)CalibrationState.CalibWithinLimits,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.CalibDone,
                               (int)StateTransitions.RejectedByUser,
                               (int)CalibrationState.CalibRejectedByUser,
                               new OnTransitionHandler(DoNoFunction));

            // PhaseDone transitions
            RegisterTransition((int)CalibrationState.PhaseDone,
                               (int)StateTransitions.PhaseVerifyOk,
                               (int)CalibrationState.PhaseVerifyOk,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseDone,
                               (int)StateTransitions.PhaseCalibOk,
                               (int)CalibrationState.PhaseCalibOk,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseDone,
                               (int)StateTransitions.RejectedByUser,
                               (int)CalibrationState.PhaseRejectedByUser,
                               new OnTransitionHandler(DoNoFunction));

            // CommonStartFieldCheck transitions
            RegisterTransition((int)CalibrationState.CommonStartFieldCheck,
                               (int)StateTransitions.PauseFieldCheck,
                               (int)CalibrationState.CommonPauseFieldCheck,
                               new OnTransitionHandler(DoFirstPassFieldCheckEnd));
            RegisterTransition((int)CalibrationState.CommonStartFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // CommonPauseFieldCheck transitions
            RegisterTransition((int)CalibrationState.CommonPauseFieldCheck,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.CommonStartFieldCheckMeas,
                               new OnTransitionHandler(DoSecondPassFieldCheck));
            RegisterTransition((int)CalibrationState.CommonPauseFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            
            // CommonStartFieldCheckMeas transitions
            RegisterTransition((int)CalibrationState.CommonStartFieldCheckMeas,
                               (int)StateTransitions.PauseFieldCheck,
                               (int)CalibrationState.CommonMeasDone,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.CommonStartFieldCheckMeas,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // CommonMeasDone transitions
            RegisterTransition((int)CalibrationState.CommonMeasDone,
                               (int)StateTransitions.LimitsExceeded,
                               (int)CalibrationState.FieldCheckLimitsExceeded,
                               new OnTransitionHandler(DoNoFunction));
            // WrongDirection is only registered from CommonMeasDone, so it applies to field checks
            // alone.
            RegisterTransition((int)CalibrationState.CommonMeasDone,
                               (int)StateTransitions.WrongDirection,
                               (int)CalibrationState.FieldCheckWrongDirection,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.CommonMeasDone,
                               (int)StateTransitions.WithinLimits,
                               (int)CalibrationState.FieldCheckWithinLimits,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.CommonMeasDone,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));

            // CalibOutOfRange transitions
            RegisterTransition((int)CalibrationState.CalibOutOfRange,
                               (int)StateTransitions.LimitsExceeded,
                               (int)CalibrationState.CalibLimitsExceeded,
                               new OnTransitionHandler(DoNoFunction));

            // Result state transitions
            RegisterTransition((int)CalibrationState.CalibWithinLimits,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.FieldCheckWithinLimits,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.CalibLimitsExceeded,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.FieldCheckLimitsExceeded,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.FieldCheckWrongDirection,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.CalibRejectedByUser,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.PhaseVerifyOk,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.PhaseCalibOk,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.PhaseRejectedByUser,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Idle,
                               new OnTransitionHandler(DoStop));
        
            #endregion

            // Must be set before Start. Without it, a transition number with no entry for the
            // current state would not be routed to the empty OnNullTransition override.
            AllowNullTransitions = true;
            // Start comes after every RegisterState and RegisterTransition call so that the whole
            // table exists before the first state is entered. Every sequence begins and ends in
            // Idle. Each result and run state has a Stop or Terminate path back to it.
            Start((int)CalibrationState.Idle);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Public entry point for all step reports from the measurement code. It takes the enum
        /// rather than an int so callers can only pass values declared in StateTransitions. A
        /// transition that has no entry for the current state goes to OnNullTransition rather than
        /// moving the machine, because AllowNullTransitions is set in the constructor.
        /// </summary>
        public void DoTransition(StateTransitions transition)
        {
            // MethodImplOptions.Synchronized on an instance member locks on the instance itself.
            // So this lock and the event add/remove accessors share one monitor. A subscriber
            // cannot be added or removed halfway through a transition. Every Do* handler, and with
            // it every SICalibrationControl listener, runs while this lock is held. A listener
            // that blocks here stalls every other thread that reports a step or changes the
            // subscription.
            lock (this)
            {
                // The current state is read while holding the lock, before the base transition
                // runs.
                CalibrationState state = CurrentState;
                // The state change and the output event both happen inside this call. Listeners
                // therefore see the machine already moving into the target state named in the
                // RegisterTransition entry.
                base.DoTransition((int)transition);
            }
        }

        /// <summary>
        /// Left empty on purpose, so a step report that does not apply to the current state is
        /// dropped with no event and no state change. For example, an Update arriving after
        /// CalibDone leaves the machine where it is. Results and Stop reports that race with the
        /// measurement loop therefore cannot push the machine into an unexpected path.
        /// </summary>
        protected override void OnNullTransition(int transitionNumber)
        {
        }
        #endregion 

        #region Public properties

        /// <summary>
        /// Hides the base int property with the typed enum. Casting back with (int) in comparisons,
        /// as IsInLevelStableState does, gives the same value.
        /// </summary>
        public new CalibrationState CurrentState
        {
            get {  return (CalibrationState)base.CurrentState; }
        }

        /// <summary>
        /// True in any of the six StableLevel states across the 4231, 3541, 4297 and custom
        /// sequences. The phase and field check states never count as level stable. A new
        /// StableLevel state has to be added to this list as well as to the table.
        /// </summary>
        public bool IsInLevelStableState
        {
            get 
            {
                bool inLevelStableState = false;
                if (base.CurrentState == (int)CalibrationState.StableLevelCh1Ch2Meas3541 ||
                    base.CurrentState == (int)CalibrationState.StableLevelCh1Ch2Meas4231 ||
                    base.CurrentState == (int)CalibrationState.StableLevelCh2Meas4231 ||
                    base.CurrentState == (int)CalibrationState.StableLevelCh1Ch2Meas4297 ||
                    base.CurrentState == (int)CalibrationState.StableLevelCh1MeasCustom ||
                    base.CurrentState == (int)CalibrationState.StableLevelCh2MeasCustom)
                {
                    inLevelStableState = true;
                }
                return inLevelStableState;
            }
        }

        #endregion 
    }
}
