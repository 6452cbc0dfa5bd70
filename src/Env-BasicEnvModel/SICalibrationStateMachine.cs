/*
 * Runs a calibration sequence as a table of states, inputs and outputs, built on the StateMachine
 * base class. The constructor registers every CalibrationState with a per-state number. It then
 * wires each pair of source state and StateTransitions input to a target state and a Do* handler,
 * and starts in Stopped. Callers feed inputs through DoTransition, which locks the instance and
 * passes the input to the base as an int. Every Do* handler wraps one StateOutputs value in
 * TransitionArgs and raises it through the private delegate behind SICalibrationControl, so
 * subscribers learn what work a step asks for. Inputs with no registration in the current state
 * end in an empty OnNullTransition, and CurrentState and IsInLevelStableState report progress.
 */
#region Using directives

using System;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility.StateMachine;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The base class works only with integers, so every CalibrationState and StateTransitions
    /// value is cast to int when registering or firing. CurrentState casts the base's int back to
    /// CalibrationState for callers.
    /// </summary>
    public class SICalibrationStateMachine : StateMachine
    {
        #region Public members and events
        #region Enumerators

        /// <summary>
        /// These are the inputs callers pass to DoTransition. What an input does depends on the
        /// current state. For example, Run from Calib4231 enters LevelDetect4231Ch2, while Run from
        /// FirstPassDoneFieldCheck starts the second field-check pass. Members after NoTransition
        /// take implicit sequential numbers, so inserting one mid-list renumbers every later
        /// member.
        /// </summary>
        public enum StateTransitions
        {
            /// <summary>
            /// No registration in the constructor uses NoTransition, so no state has a transition
            /// for it.
            /// </summary>
            NoTransition = 0,
            /// <summary>
            /// The four Start inputs for the calibrators are registered only from Stopped. Each
            /// leads to its own Calib state and raises the matching StartWith output.
            /// </summary>
            Start4231,
            Start3541,
            Start4297,
            StartCustom,
            /// <summary>
            /// StartPhase3541 and StartPhase4297 lead to phase states that accept PhaseCalib and
            /// PhaseVerify. StartPhase4231 and StartPhaseCustom lead to states whose only exit is
            /// Terminate.
            /// </summary>
            StartPhase4231,
            StartPhase3541,
            StartPhase4297,
            StartPhaseCustom,
            StartFieldCheck,
            /// <summary>
            /// StartCalibDetails enters CalibDetails. That state has a single registered exit,
            /// Terminate back to Stopped, so the machine only parks there until it is terminated.
            /// </summary>
            StartCalibDetails,
            /// <summary>
            /// Run is registered in three places. From the four Calib states it starts level
            /// detection with StartMeas. From CalibFieldCheck it starts the first field-check pass.
            /// From FirstPassDoneFieldCheck it starts the second pass.
            /// </summary>
            Run,
            /// <summary>
            /// Update and Calculate are self-loops: the state does not change, but the handler
            /// still fires each time. A stream of Update inputs in LevelDetect4231Ch2 therefore
            /// raises UpdateCh2 once per input. The PResISpectrumMeas states accept Update but
            /// register no Calculate.
            /// </summary>
            Update,
            Calculate,
            /// <summary>
            /// Stop leads back to Stopped and raises the Stop output from every measuring,
            /// intermediate and result state. The exceptions are the Calib and CalibPhase setup
            /// states and CalibDetails, which use Terminate instead. MeasurementDone,
            /// PhaseMeasurementDone and LevelStableOutOfRange accept no Stop and must first reach a
            /// result state.
            /// </summary>
            Stop,
            /// <summary>
            /// LevelStable moves a LevelDetect state to its LevelStable twin, and LevelUnstable
            /// moves it back. CalibDone and CalibOutOfRange are registered only on the stable
            /// twins, so a result cannot be reported while the level is still being detected.
            /// </summary>
            LevelStable,
            LevelUnstable,
            /// <summary>
            /// Where CalibDone leads depends on the state. In the first-pass stable states (4231
            /// Ch2, Custom Ch1) it goes to a FirstMeasDone pause and raises NoFunction. In the
            /// final stable states it goes to MeasurementDone and raises CalibDone. In the phase
            /// states it goes to PhaseCorrDone (NoFunction) or PResIDone (SaveSpectrum).
            /// </summary>
            CalibDone,
            /// <summary>
            /// CalibOutOfRange enters LevelStableOutOfRange from any of the six stable states. That
            /// state's only exit is LimitsExceeded to Failed.
            /// </summary>
            CalibOutOfRange,
            /// <summary>
            /// Continue resumes from a pause. It moves FirstMeasDone4231 and FirstMeasDoneCustom to
            /// their second channel pass, PhaseCorrDone to the PResI spectrum measurement, and
            /// PResIDone to PhaseMeasurementDone.
            /// </summary>
            Continue,
            /// <summary>
            /// WithinLimits, LimitsExceeded and WrongDirection are verdict inputs. WithinLimits and
            /// LimitsExceeded are accepted from MeasurementDone and MeasurementDoneFieldCheck, and
            /// LimitsExceeded also from LevelStableOutOfRange. WrongDirection is registered only
            /// for the field check and leads to FailedFieldCheckDirection.
            /// </summary>
            WithinLimits,
            LimitsExceeded,
            WrongDirection,
            /// <summary>
            /// RejectedByUser is accepted from MeasurementDone, leading to UserReject, and from
            /// PhaseMeasurementDone, leading to UserRejectPhase.
            /// </summary>
            RejectedByUser,
            /// <summary>
            /// PhaseCalib runs the full phase path: acoustic phase correction first, then the PResI
            /// spectrum. PhaseVerify skips the correction and goes straight to the PResI spectrum
            /// measurement.
            /// </summary>
            PhaseCalib,
            PhaseVerify,
            /// <summary>
            /// PauseFieldCheck ends each field-check pass. After the first pass it waits for Run;
            /// after the second it enters MeasurementDoneFieldCheck for a verdict.
            /// </summary>
            PauseFieldCheck,
            /// <summary>
            /// Terminate is registered only from the ten setup states (the Calib, CalibPhase,
            /// CalibFieldCheck and CalibDetails states). Each of these transitions raises
            /// NoFunction, not the Terminate or Stop output.
            /// </summary>
            Terminate,
            /// <summary>
            /// PhaseCalibOk and PhaseVerifyOk are both accepted from PhaseMeasurementDone whichever
            /// path led there. The caller picks the one that matches the run it started.
            /// </summary>
            PhaseCalibOk,
            PhaseVerifyOk,
        }

        /// <summary>
        /// This is the value a subscriber receives in TransitionArgs, naming the work the
        /// transition asks for. One output can come from several transitions. For example, all four
        /// Run transitions into level detection raise StartMeas, so the output alone does not
        /// identify the calibrator.
        /// </summary>
        public enum StateOutputs
        {
            /// <summary>
            /// NoFunction is raised by transitions that only change state. Subscribers still
            /// receive an event for these and must treat it as having nothing to do.
            /// </summary>
            NoFunction = 0,
            Stop,
            Terminate,
            /// <summary>
            /// The four StartWith outputs are raised only when leaving Stopped with the matching
            /// Start input.
            /// </summary>
            StartWith4231Calibrator,
            StartWith3541Calibrator,
            StartWith4297Calibrator,
            StartWithCustomCalibrator,
            /// <summary>
            /// InitPhaseCalib is raised for both StartPhase3541 and StartPhase4297.
            /// </summary>
            InitPhaseCalib,
            StartFieldCheck,
            /// <summary>
            /// Channel choice follows the pass. Ch2 is used for the 4231 first pass and the Custom
            /// second pass, and Ch1 for the Custom first pass. Ch1Ch2 is used for the 4231 second
            /// pass and the single 3541 and 4297 passes.
            /// </summary>
            UpdateCh1,
            UpdateCh2,
            UpdateCh1Ch2,
            CalculateCh1,
            CalculateCh2,
            CalculateCh1Ch2,
            StableLevel,
            UnstableLevel,
            /// <summary>
            /// CalibDone is raised only on entering MeasurementDone from a final stable state,
            /// never on the first-pass pauses.
            /// </summary>
            CalibDone,
            CalibOutOfRange,
            /// <summary>
            /// Continue4231 and ContinueCustom announce the start of the second channel pass after
            /// a FirstMeasDone pause.
            /// </summary>
            Continue4231,
            ContinueCustom,
            StartMeas,
            SetCalibrator,
            StartPhaseCalib,  // start phase measurement
            StartPhaseVerify,  // start phase verification
            UpdatePI,  // update phase and levels 
            CalculatePhaseCorrection, // calculate phase correction
            StartFirstPResI, // start first pressure residual intensity
            UpdatePResI, // update pressure residual intensity
            SaveSpectrum, // save spectrum data
            RestoreCPBBandwidth,
            FirstPassFieldCheck, // Check the first CI1 signal
            FirstPassFieldCheckEnd,
            SecondPassFieldCheck, // Check the second CI2 signal
        }
        #endregion
        
        #region Eventargs

        /// <summary>
        /// Carries a single StateOutputs value through a public field. One instance is built per
        /// raise and the same object reaches every subscriber in the invocation list, so a change
        /// one handler makes to the field is seen by the handlers after it.
        /// </summary>
        public class TransitionArgs : EventArgs
        {
            public TransitionArgs(StateOutputs stateOutputs)
            {
                this.stateOutputs = stateOutputs;
            }
            public StateOutputs stateOutputs;
        }

        /// <summary>
        /// This signature matches each call of the form t(this, args): the state machine itself is
        /// the source, and the TransitionArgs holds the output.
        /// </summary>
        public delegate void TransitionEventHandler(object source, TransitionArgs args);
        #endregion

        #region Events

        /// <summary>
        /// The explicit accessors store handlers in the private field t. Being marked Synchronized,
        /// each add or remove holds the monitor of this instance. That is the same monitor
        /// DoTransition takes with lock(this), so subscribing or unsubscribing waits while a
        /// DoTransition call is in progress.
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
        /// This field is null until the first subscriber is added. Every Do* method invokes it
        /// without a null check, so at least one handler must be subscribed before DoTransition is
        /// used. Otherwise the call throws NullReferenceException.
        /// </summary>
        private TransitionEventHandler t;
        #region Transition event handlers
        /// <summary>
        /// Registered on transitions that only move the machine, such as the Terminate exits, the
        /// first-pass pauses, the verdicts and the phase done steps. It still calls every
        /// subscriber, with NoFunction.
        /// </summary>
        private void DoNoFunction()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.NoFunction);
            t(this, stateChanged);
        }

        /// <summary>
        /// All Do* handlers share one pattern: build a fresh TransitionArgs with one fixed output
        /// and invoke t with this as source. The multicast delegate calls subscribers one after
        /// another on the caller's thread, in the order they were added. An exception from one
        /// handler propagates out and skips the handlers after it.
        /// </summary>
        private void DoStart4231()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartWith4231Calibrator);
            t(this, stateChanged);
        }

        /// <summary>
        /// Registered only for Continue from FirstMeasDone4231, which starts the 4231 Ch1Ch2 pass.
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
        /// Shared by the StartPhase3541 and StartPhase4297 transitions, so the InitPhaseCalib
        /// output does not say which calibrator was chosen.
        /// </summary>
        private void DoInitPhaseCalib()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.InitPhaseCalib);
            t(this, stateChanged);
        }
        /// <summary>
        /// Registered for StartFieldCheck from Stopped. It only enters CalibFieldCheck; the first
        /// measuring pass begins on the later Run.
        /// </summary>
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
        /// Registered only for Continue from FirstMeasDoneCustom, which starts the Custom Ch2 pass.
        /// </summary>
        private void DoContinueCustom()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.ContinueCustom);
            t(this, stateChanged);
        }
 
        /// <summary>
        /// Shared by all four Run transitions from the Calib states into their first LevelDetect
        /// state.
        /// </summary>
        private void DoStartMeas()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartMeas);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised when a LevelDetect state receives LevelStable and moves to its LevelStable twin,
        /// in all six detect and stable pairs.
        /// </summary>
        private void DoStableLevel()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StableLevel);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised when a LevelStable state receives LevelUnstable and falls back to detection.
        /// Detection then continues with the same Update and Calculate outputs as before.
        /// </summary>
        private void DoUnstableLevel()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UnstableLevel);
            t(this, stateChanged);
        }

        /// <summary>
        /// The Update and Calculate handlers per channel are bound to the self-loops. Each one
        /// fires again for every repeated input while the state stays put.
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
        /// Shared by every registered Stop transition, so the Stop output reaches subscribers from
        /// any measuring, pause or result state that returns to Stopped.
        /// </summary>
        private void DoStop()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.Stop);
            t(this, stateChanged);
        }

        private void DoTerminate()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.Terminate);
            t(this, stateChanged);
        }

        /// <summary>
        /// Registered only where a final stable state receives CalibDone and moves to
        /// MeasurementDone. That state then waits for a verdict or RejectedByUser.
        /// </summary>
        private void DoCalibDone()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalibDone);
            t(this, stateChanged);
        }
        
        /// <summary>
        /// Shared by the CalibOutOfRange transitions from all six stable states into
        /// LevelStableOutOfRange.
        /// </summary>
        private void DoCalibOutOfRange()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalibOutOfRange);
            t(this, stateChanged);
        }

        /// <summary>
        /// Shared by PhaseCalib from CalibPhase3541 and CalibPhase4297, entering the matching
        /// AcousticPhaseCorrMeas state.
        /// </summary>
        private void DoStartPhaseCalib()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartPhaseCalib);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised when PhaseVerify jumps from a CalibPhase state directly into PResISpectrumMeas.
        /// Subscribers get this output instead of StartFirstPResI on that route.
        /// </summary>
        private void DoStartPhaseVerify()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartPhaseVerify);
            t(this, stateChanged);
        }

        /// <summary>
        /// Bound to the Update self-loop of both AcousticPhaseCorrMeas states.
        /// </summary>
        private void DoUpdatePI()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdatePI);
            t(this, stateChanged);
        }

        /// <summary>
        /// Bound to the Calculate self-loop of both AcousticPhaseCorrMeas states. CalibDone then
        /// leaves for PhaseCorrDone without raising anything but NoFunction.
        /// </summary>
        private void DoCalculatePhaseCorrection()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.CalculatePhaseCorrection);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raises StartFirstPResI, not a name matching the method. It is registered for Continue
        /// from PhaseCorrDone3541 and PhaseCorrDone4297, which is the route after a phase
        /// correction.
        /// </summary>
        private void DoStartPResI()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.StartFirstPResI);
            t(this, stateChanged);
        }

        /// <summary>
        /// Bound to the Update self-loop of the PResISpectrumMeas states, which register no
        /// Calculate input.
        /// </summary>
        private void DoUpdatePResI()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.UpdatePResI);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised when a PResISpectrumMeas state receives CalibDone and moves to PResIDone.
        /// Continue from there enters PhaseMeasurementDone.
        /// </summary>
        private void DoSaveSpectrum()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.SaveSpectrum);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised for Run from CalibFieldCheck, which starts the first field-check pass.
        /// </summary>
        private void DoFirstPassFieldCheck()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.FirstPassFieldCheck);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised for PauseFieldCheck at the end of the first pass. The pause at the end of the
        /// second pass raises NoFunction instead.
        /// </summary>
        private void DoFirstPassFieldCheckEnd()
        {
            TransitionArgs stateChanged = new TransitionArgs(StateOutputs.FirstPassFieldCheckEnd);
            t(this, stateChanged);
        }

        /// <summary>
        /// Raised for Run from FirstPassDoneFieldCheck, which starts the second field-check pass.
        /// </summary>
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
            // The 49 states registered here match the 49 passed to the base constructor. Each
            // second argument equals the number of transitions registered further down from that
            // state. For example, Stopped has ten start transitions, each LevelDetect state has
            // four and each LevelStable state has six. The two lists are kept in step.
            RegisterState((int)CalibrationState.Stopped, 10);
            RegisterState((int)CalibrationState.Calib4231, 2);
            RegisterState((int)CalibrationState.Calib3541, 2);
            RegisterState((int)CalibrationState.Calib4297, 2);
            RegisterState((int)CalibrationState.CalibCustom, 2);
            RegisterState((int)CalibrationState.CalibFieldCheck, 2);
            RegisterState((int)CalibrationState.CalibDetails, 1);
            RegisterState((int)CalibrationState.CalibPhase4231, 1);
            RegisterState((int)CalibrationState.CalibPhase3541, 3);
            RegisterState((int)CalibrationState.CalibPhase4297, 3);
            RegisterState((int)CalibrationState.CalibPhaseCustom, 1);
            RegisterState((int)CalibrationState.LevelDetect4231Ch2, 4);
            RegisterState((int)CalibrationState.LevelStable4231Ch2, 6);
            RegisterState((int)CalibrationState.FirstMeasDone4231, 2);
            RegisterState((int)CalibrationState.LevelDetect4231Ch1Ch2, 4);
            RegisterState((int)CalibrationState.LevelStable4231Ch1Ch2, 6);
            RegisterState((int)CalibrationState.LevelDetect3541Ch1Ch2, 4);
            RegisterState((int)CalibrationState.LevelStable3541Ch1Ch2, 6);
            RegisterState((int)CalibrationState.LevelDetect4297Ch1Ch2, 4);
            RegisterState((int)CalibrationState.LevelStable4297Ch1Ch2, 6);
            RegisterState((int)CalibrationState.LevelDetectCustomCh1, 4);
            RegisterState((int)CalibrationState.LevelStableCustomCh1, 6);
            RegisterState((int)CalibrationState.FirstMeasDoneCustom, 2);
            RegisterState((int)CalibrationState.LevelDetectCustomCh2, 4);
            RegisterState((int)CalibrationState.LevelStableCustomCh2, 6);
            RegisterState((int)CalibrationState.AcousticPhaseCorrMeas3541, 4);
            RegisterState((int)CalibrationState.PhaseCorrDone3541, 2);
            RegisterState((int)CalibrationState.PResISpectrumMeas3541, 3);
            RegisterState((int)CalibrationState.PResIDone3541, 2);
            RegisterState((int)CalibrationState.AcousticPhaseCorrMeas4297, 4);
            RegisterState((int)CalibrationState.PhaseCorrDone4297, 2);
            RegisterState((int)CalibrationState.PResISpectrumMeas4297, 3);
            RegisterState((int)CalibrationState.PResIDone4297, 2);
            RegisterState((int)CalibrationState.FirstPassFieldCheck, 2);
            RegisterState((int)CalibrationState.FirstPassDoneFieldCheck, 2);
            RegisterState((int)CalibrationState.SecondPassFieldCheck, 2);
            RegisterState((int)CalibrationState.MeasurementDoneFieldCheck, 4);
            RegisterState((int)CalibrationState.MeasurementDone, 3);
            RegisterState((int)CalibrationState.LevelStableOutOfRange, 1);
            RegisterState((int)CalibrationState.PhaseMeasurementDone, 3);
            RegisterState((int)CalibrationState.Success, 1);
            RegisterState((int)CalibrationState.SuccessFieldCheck, 1);
            RegisterState((int)CalibrationState.Failed, 1);
            RegisterState((int)CalibrationState.FailedFieldCheckLevel, 1);
            RegisterState((int)CalibrationState.FailedFieldCheckDirection, 1);
            RegisterState((int)CalibrationState.UserReject, 1);
            RegisterState((int)CalibrationState.SuccessPhaseCalib, 1);
            RegisterState((int)CalibrationState.SuccessPhaseVerify, 1);
            RegisterState((int)CalibrationState.UserRejectPhase, 1);
            #endregion

            #region Register transitions
            //Idle transitions
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.Start4231,
                               (int)CalibrationState.Calib4231,
                               new OnTransitionHandler(DoStart4231));
            // Each Stopped transition picks one sequence. The four calibrator starts and
            // StartFieldCheck raise their own outputs; the detail and phase starts are listed
            // after.
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.Start3541,
                               (int)CalibrationState.Calib3541,
                               new OnTransitionHandler(DoStart3541));
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.Start4297,
                               (int)CalibrationState.Calib4297,
                               new OnTransitionHandler(DoStart4297));
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartCustom,
                               (int)CalibrationState.CalibCustom,
                               new OnTransitionHandler(DoStartCustom));
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartFieldCheck,
                               (int)CalibrationState.CalibFieldCheck,
                               new OnTransitionHandler(DoStartFieldCheck));
            // CalibDetails, CalibPhase4231 and CalibPhaseCustom are entered with NoFunction. Their
            // only registered exit is Terminate, so no measurement is driven from them.
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartCalibDetails,
                               (int)CalibrationState.CalibDetails,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartPhase4231,
                               (int)CalibrationState.CalibPhase4231,
                               new OnTransitionHandler(DoNoFunction));
            // The 3541 and 4297 phase starts both raise InitPhaseCalib. Their states then accept
            // PhaseCalib, PhaseVerify or Terminate.
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartPhase3541,
                               (int)CalibrationState.CalibPhase3541,
                               new OnTransitionHandler(DoInitPhaseCalib));
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartPhase4297,
                               (int)CalibrationState.CalibPhase4297,
                               new OnTransitionHandler(DoInitPhaseCalib));
            RegisterTransition((int)CalibrationState.Stopped,
                               (int)StateTransitions.StartPhaseCustom,
                               (int)CalibrationState.CalibPhaseCustom,
                               new OnTransitionHandler(DoNoFunction));

            // Start4231Calibrator transitions
            RegisterTransition((int)CalibrationState.Calib4231,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.LevelDetect4231Ch2,
                               new OnTransitionHandler(DoStartMeas));
            // Terminate from a Calib state returns to Stopped with NoFunction. Before Run these
            // states accept no Stop input.
            RegisterTransition((int)CalibrationState.Calib4231,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // Start3541Calibrator transitions
            RegisterTransition((int)CalibrationState.Calib3541,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.LevelDetect3541Ch1Ch2,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.Calib3541,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // Start4297Calibrator transitions
            RegisterTransition((int)CalibrationState.Calib4297,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.LevelDetect4297Ch1Ch2,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.Calib4297,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartCustomCalibrator transitions
            RegisterTransition((int)CalibrationState.CalibCustom,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.LevelDetectCustomCh1,
                               new OnTransitionHandler(DoStartMeas));
            RegisterTransition((int)CalibrationState.CalibCustom,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartFieldCheck transitions
            RegisterTransition((int)CalibrationState.CalibFieldCheck,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.FirstPassFieldCheck,
                               new OnTransitionHandler(DoFirstPassFieldCheck));
            RegisterTransition((int)CalibrationState.CalibFieldCheck,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartSiteCalibration transitions
            RegisterTransition((int)CalibrationState.CalibDetails,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhase4231Calibrator transitions
            RegisterTransition((int)CalibrationState.CalibPhase4231,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhase3541Calibrator transitions
            RegisterTransition((int)CalibrationState.CalibPhase3541,
                               (int)StateTransitions.PhaseCalib,
                               (int)CalibrationState.AcousticPhaseCorrMeas3541,
                               new OnTransitionHandler(DoStartPhaseCalib));
            RegisterTransition((int)CalibrationState.CalibPhase3541,
                               (int)StateTransitions.PhaseVerify,
                               (int)CalibrationState.PResISpectrumMeas3541,
                               new OnTransitionHandler(DoStartPhaseVerify));
            RegisterTransition((int)CalibrationState.CalibPhase3541,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhase4297Calibrator transitions
            RegisterTransition((int)CalibrationState.CalibPhase4297,
                               (int)StateTransitions.PhaseCalib,
                               (int)CalibrationState.AcousticPhaseCorrMeas4297,
                               new OnTransitionHandler(DoStartPhaseCalib));
            RegisterTransition((int)CalibrationState.CalibPhase4297,
                               (int)StateTransitions.PhaseVerify,
                               (int)CalibrationState.PResISpectrumMeas4297,
                               new OnTransitionHandler(DoStartPhaseVerify));
            RegisterTransition((int)CalibrationState.CalibPhase4297,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));

            // StartPhaseCustomCalibrator transitions
            RegisterTransition((int)CalibrationState.CalibPhaseCustom,
                               (int)StateTransitions.Terminate,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoNoFunction));
            
            // StartCh2Meas4231 transitions
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelDetect4231Ch2,
                               new OnTransitionHandler(DoUpdateCh2));
            // The 4231 sequence first measures Ch2 alone in its LevelDetect and LevelStable pair.
            // Only after the FirstMeasDone4231 pause does it measure Ch1 and Ch2 together.
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelDetect4231Ch2,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch2,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.LevelStable4231Ch2,
                               new OnTransitionHandler(DoStableLevel));
            // Stop from detection returns to Stopped and raises Stop, discarding the pass in
            // progress as far as these states are concerned.
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh2Meas4231 transitions
            RegisterTransition((int)CalibrationState.LevelStable4231Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelStable4231Ch2,
                               new OnTransitionHandler(DoUpdateCh2));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelStable4231Ch2,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch2,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.LevelDetect4231Ch2,
                               new OnTransitionHandler(DoUnstableLevel));
            // An out-of-range result during the first 4231 pass skips the second pass entirely:
            // the only way on is LimitsExceeded to Failed.
            RegisterTransition((int)CalibrationState.LevelStable4231Ch2,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.LevelStableOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // CalibDone on the first 4231 pass only parks the machine in FirstMeasDone4231 and
            // raises NoFunction. The second pass needs an explicit Continue.
            RegisterTransition((int)CalibrationState.LevelStable4231Ch2,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.FirstMeasDone4231,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // AdjustmentMeasWait4231 transitions
            RegisterTransition((int)CalibrationState.FirstMeasDone4231,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.LevelDetect4231Ch1Ch2,
                               new OnTransitionHandler(DoContinue4231));
            RegisterTransition((int)CalibrationState.FirstMeasDone4231,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
    
            // StartCh1Ch2Meas4231 transitions
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch1Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelDetect4231Ch1Ch2,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            // In the second 4231 pass, Update and Calculate raise the Ch1Ch2 outputs instead of
            // the Ch2 ones used on the first pass.
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch1Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelDetect4231Ch1Ch2,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch1Ch2,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.LevelStable4231Ch1Ch2,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.LevelDetect4231Ch1Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1Ch2Meas4231 transitions
            RegisterTransition((int)CalibrationState.LevelStable4231Ch1Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelStable4231Ch1Ch2,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch1Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelStable4231Ch1Ch2,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch1Ch2,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.LevelDetect4231Ch1Ch2,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch1Ch2,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.LevelStableOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // Finishing the second 4231 pass enters MeasurementDone and raises CalibDone. From
            // there only WithinLimits, LimitsExceeded or RejectedByUser are registered.
            RegisterTransition((int)CalibrationState.LevelStable4231Ch1Ch2,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.MeasurementDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.LevelStable4231Ch1Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StartCh1Ch2Meas3541 transitions
            RegisterTransition((int)CalibrationState.LevelDetect3541Ch1Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelDetect3541Ch1Ch2,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            // The 3541 sequence has a single Ch1Ch2 pass with no FirstMeasDone pause. CalibDone on
            // its stable state leads straight to MeasurementDone.
            RegisterTransition((int)CalibrationState.LevelDetect3541Ch1Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelDetect3541Ch1Ch2,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelDetect3541Ch1Ch2,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.LevelStable3541Ch1Ch2,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.LevelDetect3541Ch1Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1Ch2Meas3541 transitions
            RegisterTransition((int)CalibrationState.LevelStable3541Ch1Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelStable3541Ch1Ch2,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelStable3541Ch1Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelStable3541Ch1Ch2,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelStable3541Ch1Ch2,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.LevelDetect3541Ch1Ch2,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.LevelStable3541Ch1Ch2,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.LevelStableOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            RegisterTransition((int)CalibrationState.LevelStable3541Ch1Ch2,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.MeasurementDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.LevelStable3541Ch1Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StartCh1Ch2Meas4297 transitions
            RegisterTransition((int)CalibrationState.LevelDetect4297Ch1Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelDetect4297Ch1Ch2,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            // The 4297 sequence mirrors 3541: one Ch1Ch2 pass with the same outputs and the same
            // exits.
            RegisterTransition((int)CalibrationState.LevelDetect4297Ch1Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelDetect4297Ch1Ch2,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelDetect4297Ch1Ch2,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.LevelStable4297Ch1Ch2,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.LevelDetect4297Ch1Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1Ch2Meas4297 transitions
            RegisterTransition((int)CalibrationState.LevelStable4297Ch1Ch2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelStable4297Ch1Ch2,
                               new OnTransitionHandler(DoUpdateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelStable4297Ch1Ch2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelStable4297Ch1Ch2,
                               new OnTransitionHandler(DoCalculateCh1Ch2));
            RegisterTransition((int)CalibrationState.LevelStable4297Ch1Ch2,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.LevelDetect4297Ch1Ch2,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.LevelStable4297Ch1Ch2,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.LevelStableOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            RegisterTransition((int)CalibrationState.LevelStable4297Ch1Ch2,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.MeasurementDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.LevelStable4297Ch1Ch2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StartCh1MeasCustom transitions
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh1,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelDetectCustomCh1,
                               new OnTransitionHandler(DoUpdateCh1));
            // The Custom sequence measures Ch1 first, the reverse of 4231's Ch2-first order, then
            // pauses in FirstMeasDoneCustom before the Ch2 pass.
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh1,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelDetectCustomCh1,
                               new OnTransitionHandler(DoCalculateCh1));
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh1,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.LevelStableCustomCh1,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh1,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh1MeasCustom transitions
            RegisterTransition((int)CalibrationState.LevelStableCustomCh1,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelStableCustomCh1,
                               new OnTransitionHandler(DoUpdateCh1));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh1,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelStableCustomCh1,
                               new OnTransitionHandler(DoCalculateCh1));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh1,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.LevelDetectCustomCh1,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh1,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.LevelStableOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // As on the 4231 first pass, CalibDone here only parks the machine and raises
            // NoFunction until Continue arrives.
            RegisterTransition((int)CalibrationState.LevelStableCustomCh1,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.FirstMeasDoneCustom,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh1,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // AdjustmentMeasWaitCustom transitions
            RegisterTransition((int)CalibrationState.FirstMeasDoneCustom,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.LevelDetectCustomCh2,
                               new OnTransitionHandler(DoContinueCustom));
            RegisterTransition((int)CalibrationState.FirstMeasDoneCustom,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            
            // StartCh2MeasCustom transitions
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelDetectCustomCh2,
                               new OnTransitionHandler(DoUpdateCh2));
            // The Custom second pass measures Ch2 alone, using the single-channel Ch2 outputs
            // rather than Ch1Ch2.
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelDetectCustomCh2,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh2,
                               (int)StateTransitions.LevelStable,
                               (int)CalibrationState.LevelStableCustomCh2,
                               new OnTransitionHandler(DoStableLevel));
            RegisterTransition((int)CalibrationState.LevelDetectCustomCh2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // StableLevelCh2MeasCustom transitions
            RegisterTransition((int)CalibrationState.LevelStableCustomCh2,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.LevelStableCustomCh2,
                               new OnTransitionHandler(DoUpdateCh2));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh2,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.LevelStableCustomCh2,
                               new OnTransitionHandler(DoCalculateCh2));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh2,
                               (int)StateTransitions.LevelUnstable,
                               (int)CalibrationState.LevelDetectCustomCh2,
                               new OnTransitionHandler(DoUnstableLevel));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh2,
                               (int)StateTransitions.CalibOutOfRange,
                               (int)CalibrationState.LevelStableOutOfRange,
                               new OnTransitionHandler(DoCalibOutOfRange));
            // Finishing the Custom second pass reaches the same MeasurementDone state as the other
            // calibrators, so the verdict handling is shared.
            RegisterTransition((int)CalibrationState.LevelStableCustomCh2,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.MeasurementDone,
                               new OnTransitionHandler(DoCalibDone));
            RegisterTransition((int)CalibrationState.LevelStableCustomCh2,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationMeas3541 transitions
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas3541,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.AcousticPhaseCorrMeas3541,
                               new OnTransitionHandler(DoUpdatePI));
            // Calculate in the acoustic phase correction raises CalculatePhaseCorrection and keeps
            // the state, so it may repeat any number of times before CalibDone.
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas3541,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.AcousticPhaseCorrMeas3541,
                               new OnTransitionHandler(DoCalculatePhaseCorrection));
            // The end of the phase correction moves to PhaseCorrDone3541 with NoFunction. The
            // PResI measurement starts only after Continue.
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas3541,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PhaseCorrDone3541,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationDone3541 transitions
            RegisterTransition((int)CalibrationState.PhaseCorrDone3541,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PResISpectrumMeas3541,
                               new OnTransitionHandler(DoStartPResI));
            // Stop is accepted at each pause of the phase sequence, giving up before the spectrum
            // measurement starts.
            RegisterTransition((int)CalibrationState.PhaseCorrDone3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyMeas3541 transitions
            RegisterTransition((int)CalibrationState.PResISpectrumMeas3541,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.PResISpectrumMeas3541,
                               new OnTransitionHandler(DoUpdatePResI));
            // CalibDone on the PResI measurement raises SaveSpectrum while moving to
            // PResIDone3541.
            RegisterTransition((int)CalibrationState.PResISpectrumMeas3541,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PResIDone3541,
                               new OnTransitionHandler(DoSaveSpectrum));
            RegisterTransition((int)CalibrationState.PResISpectrumMeas3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyDone3541 transitions
            RegisterTransition((int)CalibrationState.PResIDone3541,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PhaseMeasurementDone,
                               new OnTransitionHandler(DoNoFunction));
            // PResIDone3541 accepts Continue, which moves to PhaseMeasurementDone, or Stop.
            RegisterTransition((int)CalibrationState.PResIDone3541,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationMeas4297 transitions
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas4297,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.AcousticPhaseCorrMeas4297,
                               new OnTransitionHandler(DoUpdatePI));
            // The 4297 phase sequence repeats the 3541 one state for state, with the same outputs.
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas4297,
                               (int)StateTransitions.Calculate,
                               (int)CalibrationState.AcousticPhaseCorrMeas4297,
                               new OnTransitionHandler(DoCalculatePhaseCorrection));
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas4297,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PhaseCorrDone4297,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.AcousticPhaseCorrMeas4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseCalibrationDone4297 transitions
            RegisterTransition((int)CalibrationState.PhaseCorrDone4297,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PResISpectrumMeas4297,
                               new OnTransitionHandler(DoStartPResI));
            RegisterTransition((int)CalibrationState.PhaseCorrDone4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyMeas4297 transitions
            RegisterTransition((int)CalibrationState.PResISpectrumMeas4297,
                               (int)StateTransitions.Update,
                               (int)CalibrationState.PResISpectrumMeas4297,
                               new OnTransitionHandler(DoUpdatePResI));
            RegisterTransition((int)CalibrationState.PResISpectrumMeas4297,
                               (int)StateTransitions.CalibDone,
                               (int)CalibrationState.PResIDone4297,
                               new OnTransitionHandler(DoSaveSpectrum));
            RegisterTransition((int)CalibrationState.PResISpectrumMeas4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // PhaseVerifyDone4297 transitions
            RegisterTransition((int)CalibrationState.PResIDone4297,
                               (int)StateTransitions.Continue,
                               (int)CalibrationState.PhaseMeasurementDone,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PResIDone4297,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // CalibDone transitions
            RegisterTransition((int)CalibrationState.MeasurementDone,
                               (int)StateTransitions.LimitsExceeded,
                               (int)CalibrationState.Failed,
                               new OnTransitionHandler(DoNoFunction));
            // MeasurementDone accepts three inputs: WithinLimits leads to Success, LimitsExceeded
            // to Failed and RejectedByUser to UserReject. Each of those result states then needs
            // Stop to get back to Stopped.
            RegisterTransition((int)CalibrationState.MeasurementDone,
                               (int)StateTransitions.WithinLimits,
                               (int)CalibrationState.Success,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.MeasurementDone,
                               (int)StateTransitions.RejectedByUser,
                               (int)CalibrationState.UserReject,
                               new OnTransitionHandler(DoNoFunction));

            // PhaseDone transitions
            RegisterTransition((int)CalibrationState.PhaseMeasurementDone,
                               (int)StateTransitions.PhaseVerifyOk,
                               (int)CalibrationState.SuccessPhaseVerify,
                               new OnTransitionHandler(DoNoFunction));
            // Both phase success inputs are accepted regardless of whether PhaseCalib or
            // PhaseVerify began the run. The state alone does not enforce that the verdict matches
            // the path.
            RegisterTransition((int)CalibrationState.PhaseMeasurementDone,
                               (int)StateTransitions.PhaseCalibOk,
                               (int)CalibrationState.SuccessPhaseCalib,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.PhaseMeasurementDone,
                               (int)StateTransitions.RejectedByUser,
                               (int)CalibrationState.UserRejectPhase,
                               new OnTransitionHandler(DoNoFunction));

            // CommonStartFieldCheck transitions
            RegisterTransition((int)CalibrationState.FirstPassFieldCheck,
                               (int)StateTransitions.PauseFieldCheck,
                               (int)CalibrationState.FirstPassDoneFieldCheck,
                               new OnTransitionHandler(DoFirstPassFieldCheckEnd));
            // The first field-check pass accepts only PauseFieldCheck or Stop. It has no Update or
            // Calculate self-loops, so no per-update output is raised during a field-check pass.
            RegisterTransition((int)CalibrationState.FirstPassFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // CommonPauseFieldCheck transitions
            RegisterTransition((int)CalibrationState.FirstPassDoneFieldCheck,
                               (int)StateTransitions.Run,
                               (int)CalibrationState.SecondPassFieldCheck,
                               new OnTransitionHandler(DoSecondPassFieldCheck));
            // Between passes the machine waits in FirstPassDoneFieldCheck for Run. Stop abandons
            // the check.
            RegisterTransition((int)CalibrationState.FirstPassDoneFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            
            // CommonStartFieldCheckMeas transitions
            RegisterTransition((int)CalibrationState.SecondPassFieldCheck,
                               (int)StateTransitions.PauseFieldCheck,
                               (int)CalibrationState.MeasurementDoneFieldCheck,
                               new OnTransitionHandler(DoNoFunction));
            // Ending the second pass raises NoFunction and enters MeasurementDoneFieldCheck to
            // await a verdict.
            RegisterTransition((int)CalibrationState.SecondPassFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // CommonMeasDone transitions
            RegisterTransition((int)CalibrationState.MeasurementDoneFieldCheck,
                               (int)StateTransitions.LimitsExceeded,
                               (int)CalibrationState.FailedFieldCheckLevel,
                               new OnTransitionHandler(DoNoFunction));
            // Besides the level verdicts, the field check can fail on WrongDirection, which leads
            // to the separate FailedFieldCheckDirection result.
            RegisterTransition((int)CalibrationState.MeasurementDoneFieldCheck,
                               (int)StateTransitions.WrongDirection,
                               (int)CalibrationState.FailedFieldCheckDirection,
                               new OnTransitionHandler(DoNoFunction));
            RegisterTransition((int)CalibrationState.MeasurementDoneFieldCheck,
                               (int)StateTransitions.WithinLimits,
                               (int)CalibrationState.SuccessFieldCheck,
                               new OnTransitionHandler(DoNoFunction));
            // Unlike MeasurementDone, MeasurementDoneFieldCheck also accepts Stop directly, so a
            // field check can be abandoned without a verdict.
            RegisterTransition((int)CalibrationState.MeasurementDoneFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));

            // CalibOutOfRange transitions
            RegisterTransition((int)CalibrationState.LevelStableOutOfRange,
                               (int)StateTransitions.LimitsExceeded,
                               (int)CalibrationState.Failed,
                               new OnTransitionHandler(DoNoFunction));

            // Result state transitions
            RegisterTransition((int)CalibrationState.Success,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            // Each of the nine result states has exactly one exit, Stop back to Stopped, raising
            // the Stop output. Reaching Stopped again allows a new Start input.
            RegisterTransition((int)CalibrationState.SuccessFieldCheck,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.Failed,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.FailedFieldCheckLevel,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.FailedFieldCheckDirection,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.UserReject,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.SuccessPhaseVerify,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.SuccessPhaseCalib,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
            RegisterTransition((int)CalibrationState.UserRejectPhase,
                               (int)StateTransitions.Stop,
                               (int)CalibrationState.Stopped,
                               new OnTransitionHandler(DoStop));
        
            #endregion

            // Turned on together with the empty OnNullTransition override, so an input with no
            // registration for the current state leaves the state unchanged and raises no output.
            AllowNullTransitions = true;
            // The machine begins in Stopped. No subscriber can exist yet, since the event can only
            // be joined after construction.
            Start((int)CalibrationState.Stopped);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Overloads the base's int version with the typed input. lock(this) serializes calls from
        /// different threads, and uses the same monitor as the Synchronized event accessors. Since
        /// a Monitor lock is re-entrant, a nested call on the same thread is not blocked.
        /// </summary>
        public void DoTransition(StateTransitions transition)
        {
            lock (this)
            {
                CalibrationState state = CurrentState;
                // The cast relies on StateTransitions values matching the numbers used in
                // RegisterTransition, which use the same cast.
                base.DoTransition((int)transition);
            }
        }

        /// <summary>
        /// Left empty, so an input that the base reports as a null transition has no effect and
        /// raises no output.
        /// </summary>
        protected override void OnNullTransition(int transitionNumber)
        {
        }
        #endregion 

        #region Public properties

        /// <summary>
        /// Hides the base member of the same name with a typed view of the same value. It takes no
        /// lock, so a read reflects whatever state the base holds at that moment.
        /// </summary>
        public new CalibrationState CurrentState
        {
            get {  return (CalibrationState)base.CurrentState; }
        }

        /// <summary>
        /// True only in the six LevelStable measuring states. LevelStableOutOfRange is excluded.
        /// For example, it is true in LevelStable4231Ch2, and false again after LevelUnstable
        /// returns to LevelDetect4231Ch2.
        /// </summary>
        public bool IsInLevelStableState
        {
            get 
            {
                bool inLevelStableState = false;
                // Each comparison reads base.CurrentState again rather than using one saved copy,
                // and checks it against one of the six stable states.
                if (base.CurrentState == (int)CalibrationState.LevelStable3541Ch1Ch2 ||
                    base.CurrentState == (int)CalibrationState.LevelStable4231Ch1Ch2 ||
                    base.CurrentState == (int)CalibrationState.LevelStable4231Ch2 ||
                    base.CurrentState == (int)CalibrationState.LevelStable4297Ch1Ch2 ||
                    base.CurrentState == (int)CalibrationState.LevelStableCustomCh1 ||
                    base.CurrentState == (int)CalibrationState.LevelStableCustomCh2)
                {
                    inLevelStableState = true;
                }
                return inLevelStableState;
            }
        }

        #endregion 
    }
}
