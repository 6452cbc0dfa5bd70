/*
 * Drives FFT spectrum measurement. It builds the processing blocks and wires the frontend's
 * outputs into the level, limit-check, calibration, sound-recording and display blocks. It also
 * turns setup-parameter changes into frontend settings. User commands (Start, Stop, PauseContinue,
 * Store, Reset, calibration and trigger events) run inside Enter/Leave and become state-machine
 * transitions; the state machine calls back into UpdateState, which pauses, resets, starts or
 * stops the frontend and the sound recorder in a fixed order. Most setup changes go through a
 * before/after handler pair: the before handler asks ConfirmChange and can fail the change, and
 * the after handler pushes the value to the frontend and marks the setup changed. Internal
 * refreshes replay the after handlers with a synthetic Value event while Init is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PRIROLOR.Platform.Data;
using System.Configuration;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using XThread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Concrete FFT measurement machine. Members used here but not declared in it, such as
    /// frontend, postProcessing, stateMachine, the parameter collections and Enter/Leave, come from
    /// the base class.
    /// </summary>
    public class MeasurementMachineFFT : MeasurementMachineFFTBase
    {
        /// <summary>
        /// Minimum free bytes that AvailableDiskSpace holds back when sound recording is off; the
        /// reserve doubles to 1,024,000 when a measurement is being started.
        /// </summary>
        const int      MINAVAILABLESPACE       = 512000;
        /// <summary>
        /// Reserve used instead when any sound recording mode is active; it becomes 4,000,000 bytes
        /// at a start.
        /// </summary>
        const int MINAVAILABLESPACEWITHSOUND= 2000000;
        const float  MAX_HYSTERISIS = 10;    // 10V max Trigger-Hysterisis
        const short MIN_HOLDOFFTIME    = 200;   // 0.2Sec as Min Holdoff Time
        const short MAX_ALLOWEDTIME    = 60;  // 60Sec as Max Allowed Time for Delay and Holdoff
        const short MILLISECONDVALUE  = 1000;   // Millisecond Value (seconds = ms / 1000)
	    const float OVERLAPVALUE = (float)0.67; // in fraction (percentage)

        const double MAX_FSL = 200;
        /// <summary>
        /// Hysteresis step in hundredths: HysterisisAfterChangeHandler takes value*100 modulo 5, so
        /// the value sent to the frontend is cut down to a multiple of 0.05.
        /// </summary>
        const int RESOLUTION_HYSTERISIS = 5;
        /// <summary>
        /// External trigger level step in ten-thousandths: value*10000 modulo 125 cuts the level
        /// down to a multiple of 0.0125.
        /// </summary>
        const int RESOLUTION_EXTERNALLEVEL = 125;
        /// <summary>
        /// Step indices for the walk in RestoreDefaultSetupForStandard, run in this order from
        /// measurement mode (0) to tone-seek criterion (8).
        /// </summary>
        const int MM_MODE = 0;
        const int PW_WEIGHTING = 1;
        const int WINDOW_TYPE = 2;
        const int AVERAGING_TYPE = 3;
        const int NOOF_SPECTRA = 4;
        const int SCALING = 5;
        const int SPAN = 6;
        const int LINES = 7;
        const int TONESEEKCRITERIAN = 8;
        /// <summary>
        /// Number of loop passes in that walk, one per step index 0 to 8.
        /// </summary>
        const int FACTORY_COUNT = 9;

        /// <summary>
        /// Value of the FrontendSimulator app setting. Only the exact string "on" selects the
        /// simulator paths in frontend_ExecuteCommand and in the reset cases of UpdateState; null
        /// or any other text counts as real hardware.
        /// </summary>
        private string simulator;
        protected int noOfTriggers = 0;
        private Hardware.THpfFrequency oldHighPassFilter;
        /// <summary>
        /// Raised by UpdateState while it pauses, stores or resets. During that time, tolerance
        /// exceedances are reset to None instead of opening a sound recording.
        /// </summary>
        private bool suspendSoundRecording = false;
        private FFTFastDisplayBuffer fastDisplayBuffer;
        private bool stopCalibrationInProgress = false;    // used to prevent nested calls
        /// <summary>
        /// Calibration backups. CalibrationSettings(true) fills these before the calibration
        /// changes the setup, and CalibrationSettings(false) writes them back whatever the
        /// calibration outcome.
        /// </summary>
        private Application.BroadBandFreqWeight oldBroadBandFreqWeightParameter;
        private Hardware.TOnOff oldStopModeParameter;
        private float oldSensitivityParameter;
        private Application.AccelerometerType oldAccelerometerType;
        private Application.MicrophoneType oldMicrophoneType;
        private Application.SoundRecordingMode oldSoundRecordingMode;
        /// <summary>
        /// Level blocks created in Initialize and disposed in Dispose; each of them receives every
        /// frontend command in frontend_ExecuteCommand.
        /// </summary>
        protected LeqAverager leqAverager;
        protected MaxMinPeak maxMinPeak;
        protected TaktMax taktMax;
        protected LeqDifferences leqDifferences;
        private bool startCalibrationInProgress = false;   // used to prevent nested calls
        protected WeatherAverager weatherAverager;
        /// <summary>
        /// Average count saved by CopyNoResetSaveParameters and put back by
        /// RecallNoResetSaveParameters around the frontend reset of a recalled measurement.
        /// </summary>
        private int currSpectrumNumber;
        /// <summary>
        /// Restore-prompt flag used by RestoreDefaultSetupForStandard and exposed as
        /// IsDisplayMsgBox. Once false, the prompt is skipped and the tone-standard defaults are no
        /// longer restored until it is set true again.
        /// </summary>
        private bool isChkBoxClicked = true;
        protected bool soundAutomaticGainQuery = true;
        /// <summary>
        /// Hysteresis after rounding and clamping. This is the value sent to the frontend, and it
        /// can differ from the parameter's own value, which keeps the user's entry unless clamped.
        /// </summary>
        private double hysterysisValue =0;
        #region Constructor and Dispose

        public MeasurementMachineFFT(ITemplateModelSupport model,
                                          IBasicEnvTemplateModel templateModel,
                                          IParameterCollection outputParameters)
            : base(model, templateModel, outputParameters, true)
        {
            // The switch is read once, at construction; a missing key leaves simulator null, which
            // every check treats as not simulated.
            simulator = System.Configuration.ConfigurationManager.AppSettings["FrontendSimulator"];
            // The automatic controller is created for every instance; StartUp starts it only when
            // the timer start is set.
            autoStarter = new AutomaticController(model);
        }

		/// <summary>
		/// Teardown order: stop the windscreen thread, mark triggering stopped, dispose the blocks,
		/// unhook every handler hooked in InitializeFFTSetupParameterEvents, stop a still-active
		/// frontend, then call base.Dispose. The disposed check makes a second call do nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {

                    // The running flag is cleared before Join waits for the detect thread to
                    // finish, so the thread is gone before the blocks are disposed.
                    windScreenAutoDetectRunning = false;
                    if (windScreenAutoDetectThread != null)
                    {
                        windScreenAutoDetectThread.Join();
                        windScreenAutoDetectThread = null;
                    }
                    // Triggering is marked stopped before any block is disposed.
                    currentTriggerState = TriggerState.Stop;
                    if (fftDisplayBuffer != null)
                    {
                        fftDisplayBuffer.Dispose();
                        fftDisplayBuffer = null;
                    }

                    if (soundRecordingBlock != null)
                    {
                        // Did not make this part of BasicEnv-Dispose in AudioProcessing
                        // because of the dependency to FFT Domain.
                        soundRecordingBlock.Dispose();
                        soundRecordingBlock = null;
                    }

                    if (fastDisplayBuffer != null)
                    {
                        fastDisplayBuffer.Dispose();
                        fastDisplayBuffer = null;
                    }

                    if (leqDifferences != null)
                    {
                        leqDifferences.Dispose();
                        leqDifferences = null;
                    }

                    if (leqAverager != null)
                    {
                        leqAverager.Dispose();
                        leqAverager = null;
                    }

                    if (taktMax != null)
                    {
                        taktMax.Dispose();
                        taktMax = null;
                    }

                    if (maxMinPeak != null)
                    {
                        maxMinPeak.Dispose();
                        maxMinPeak = null;
                    }

                    // setup parameters
                    systemParameters["TransducerId"].AfterChange -= InputSignalAfterChangeHandler;
                    // Each removal mirrors a subscription in InitializeFFTSetupParameterEvents,
                    // including ExternalLevel sharing LevelBeforeChangeHandler. A handler left
                    // attached keeps this instance referenced by the parameter's event and keeps
                    // running after disposal.
                    systemParameters["TransducerId" + Model.ChannelName(Hardware.TChannels.Ch2)].AfterChange -= InputSignalAfterChangeHandler;

                    outputParameters["Momentory_Exceedence"].AfterChange -= ToleranceExceedanceAfterChangeHandler;

                    setupParameters["TriggerType"].AfterChange -= TriggerTypeAfterChangeHandler;
                    setupParameters["TriggerType"].BeforeChange -= TriggerTypeBeforeChangeHandler;

                    setupParameters["Slope"].AfterChange -= SlopeAfterChangeHandler;
                    setupParameters["Slope"].BeforeChange -= SlopeBeforeChangeHandler;
                    
                    setupParameters["Delay"].AfterChange -= DelayAfterChangeHandler;
                    setupParameters["Delay"].BeforeChange -= DelayBeforeChangeHandler;

                    setupParameters["HoldOffTime"].AfterChange -= HoldOffTimeAfterChangeHandler;
                    setupParameters["HoldOffTime"].BeforeChange -= HoldOffTimeBeforeChangeHandler;

                    setupParameters["Hysterisis"].AfterChange -= HysterisisAfterChangeHandler;
                    setupParameters["Hysterisis"].BeforeChange -= HysterisisBeforeChangeHandler;

                    setupParameters["Level"].AfterChange -= LevelAfterChangeHandler;
                    setupParameters["Level"].BeforeChange -= LevelBeforeChangeHandler;

                    setupParameters["ExternalLevel"].AfterChange -= ExternalLevelAfterChangeHandler;
                    setupParameters["ExternalLevel"].BeforeChange -= LevelBeforeChangeHandler;

                    setupParameters["GearRatio"].BeforeChange -= GearRatioBeforeChangeHandler;
                    setupParameters["GearRatio"].AfterChange -= GearRatioAfterChangeHandler;

                    setupParameters["Tacho"].BeforeChange -= TachoEnableDisableBeforeChangeHandler;
                    setupParameters["Tacho"].AfterChange -= TachoEnableDisableAfterChangeHandler;

                    setupParameters["PullUp"].BeforeChange -= TachoPullUpEnableDisableBeforeChangeHandler;
                    setupParameters["PullUp"].AfterChange -= TachoPullUpEnableDisableAfterChangeHandler;
                    // Tone Assessment
                    setupParameters["Gain"].AfterChange -= ToneGainAfterChangeHandler;
                    model.SetupParameters["ToneAssessmentStatus"].AfterChange-=ToneAssesmentStatusAfterChangeHandler;
                    setupParameters["ToneSeekCriterion"].AfterChange -= ToneSeekCriterionAfterChangeHandler;
                    setupParameters["ToneStandard"].AfterChange -= ToneStandardAfterChangeHandler;
                    setupParameters["ToneAtCursorStatus"].AfterChange -= ToneAtCursorStatusAfterChangeHandler;
                    setupParameters["ToneGeneratorFrequency"].AfterChange -= ToneGeneratorFrequencyAfterChangeHandler;
                    // Ten tolerance windows, TOTAL_RMS1 to TOTAL_RMS10, matching the subscription
                    // loop.
                    for (short j = 1; j <= 10; j++)
                    {
                        outputParameters["TOTAL_RMS" + j].AfterChange -= TotalRMSAfterChangeHandler;
                    }

                    if (stateMachine != null)
                    {
                        // A measurement that is not halted gets its frontend stopped and 500 ms
                        // before the transition handler is unhooked. A halted one skips both.
                        if (stateMachine.CurrentState != MeasurementStateMachine.States.Halted)
                        {
                            frontend.Stop();
                            XThread.Sleep(500);
                        }

                        // Unhooked last, so state-machine outputs raised while the frontend stops
                        // are still handled here.
                        stateMachine.MeasurementControl -= UpdateState;
                    }
                }

                // Base disposal runs for both values of disposing, but only on the first call.
                base.Dispose(disposing);
            }
        }

        #endregion Constructor and Dispose

        /// <summary>
        /// With createFunctionBlocks true, builds every processing block, connects producer outputs
        /// to consumer inputs and only then initializes the frontend. With false, only the event
        /// hookup and base initialization run. The events are hooked before base.Initialize in both
        /// cases.
        /// </summary>
        public override void Initialize(bool createFunctionBlocks)
        {
            if (createFunctionBlocks)
            {
                // Serial ports are set up before any block that reads weather or GPS data is
                // created.
                InitializeSerialPorts();

                // The weather averager is built first because both display buffers take its
                // outputs as inputs below.
                weatherAverager = new WeatherAverager(weatherHandler);
                fftDisplayBuffer = new FFTDisplayBuffer(this, model, frontend, outputParameters, templateModel);
                // Explicit cast of the frontend's outputs to the FFT variant; it throws
                // InvalidCastException for any other frontend output type.
                OutputsFFT Outputs = (OutputsFFT)frontend.Outputs;
                fastDisplayBuffer = new FFTFastDisplayBuffer(this, model, outputParameters);

                // Called after fastDisplayBuffer exists, so the override below also hands it the
                // fast measurement outputs.
                CreateSetMeasurementOutputs(true);
                // The sound block is created after the measurement outputs; Dispose disposes it
                // separately from the base.
                soundRecordingBlock = new SoundRecordingBlock((Application.Model)model, this, frontend);
                calibration = new Calibration(frontend);

                // fft level stuff
                leqAverager = new LeqAverager(Hardware.TChannels.Ch2, frontend);
                // The level blocks leqAverager and maxMinPeak work on channel 2.
                maxMinPeak = new MaxMinPeak(Hardware.TChannels.Ch2, frontend);
                taktMax = new TaktMax();
                leqDifferences = new LeqDifferences();
                // The limit checker must exist before the wiring below, which feeds its outputs
                // into the FFT display buffer.
                fftLimitChecker = new FFTLimitChecker((Application.Model)model, this);

                #region Inputs/Outputs
                // inputs
                fftDisplayBuffer.WeatherAveragerInputs = weatherAverager.Outputs;
                // Wiring is done by assigning output objects to input properties. No data flows
                // until the frontend is initialized and commands start arriving.
                fastDisplayBuffer.WeatherAveragerInputs = weatherAverager.Outputs;

                fastDisplayBuffer.GpsDataInputs = gpsData.Outputs;

                // The limit checker reads the full spectrum, instantaneous RPM and instantaneous
                // level straight from the frontend.
                fftLimitChecker.FFTSpectrumInput = Outputs.AllFFTSpectrumOutput;
                fftLimitChecker.IRPMInput = Outputs.IRPMOutput;
                fftLimitChecker.LinstInput = Outputs.LInstOutput;
                
                // The FFT display buffer reads the spectrum and every tolerance result produced by
                // the limit checker. frontend_ExecuteCommand therefore calls the checker before
                // the display buffer.
                fftDisplayBuffer.FFTSpectrumInput = Outputs.AllFFTSpectrumOutput;
                fftDisplayBuffer.TotalRMSValuesInput = fftLimitChecker.TotalRMSValuesOutput;
                fftDisplayBuffer.MaxRMSValuesInput = fftLimitChecker.MaxRMSValuesOutput;
                fftDisplayBuffer.TolWinSpectrumInput = fftLimitChecker.TolWinSpectrumOutput;
                fftDisplayBuffer.LafAtMaxValuesInput = fftLimitChecker.LafAtMaxValuesOutput;
                fftDisplayBuffer.RpmAtMaxValuesInput = fftLimitChecker.RpmAtMaxValuesOutput;
                fftDisplayBuffer.LatchedToleranceResultInput = fftLimitChecker.LatchedToleranceResultOutput;     // will use TotalRMSValuesOutput as well

                // leqAverager and maxMinPeak read the raw FFT outputs; leqDifferences and both
                // display buffers read the derived values from them and from taktMax.
                leqAverager.FrontendInputsFFT = Outputs;
                maxMinPeak.FrontendInputsFFT = Outputs;

                fftDisplayBuffer.SoundRecordingActiveInput = soundRecordingBlock.SoundRecordingActiveOutput;
                fftDisplayBuffer.SoundBufferStartInput = soundRecordingBlock.SoundBufferStartOutput;
                fftDisplayBuffer.LRPMInput = Outputs.LRPMOutput;
                fastDisplayBuffer.IRPMInput = Outputs.IRPMOutput;
                fftDisplayBuffer.InternalTriggerFlag = Outputs.InternalFlag;
                fftDisplayBuffer.ExternalTriggerFlag = Outputs.ExternalFlag;
                fftDisplayBuffer.CalibrationStateInput = calibration.CurrentCalibStateOutput;
                fastDisplayBuffer.LinstInput = Outputs.LInstOutput;
                fftDisplayBuffer.LinstInput = Outputs.LInstOutput;
                // Calibration reads the 100 ms Leq from the frontend, and its state feeds the
                // display buffer.
                calibration.Leq100msInput = Outputs.CalibrationLeq100msOutput;
                fftDisplayBuffer.CurrentTrigger = Outputs.TriggerNumberOutput;
                fftDisplayBuffer.CurrentSpectrum = Outputs.SpectrumNumberOutput;
                taktMax.LMaxInput = Outputs.LMaxOutput;
                fftDisplayBuffer.LpeakInput = maxMinPeak.LpkMaxOutput;
                fftDisplayBuffer.Lpeak1sInput = Outputs.LpkOutput;
                fftDisplayBuffer.LmaxInput = maxMinPeak.LMaxOutput;
                fftDisplayBuffer.LminInput = maxMinPeak.LMinOutput;
                // leqDifferences and the display buffer both consume leqAverager's outputs and
                // taktMax's LTm5 output.
                fftDisplayBuffer.LeqAveragerInputs = leqAverager.Outputs;
                leqDifferences.LeqAveragerInputs = leqAverager.Outputs;
                leqDifferences.LTeqInput = taktMax.LTm5Output;
                fftDisplayBuffer.LTeqInput = taktMax.LTm5Output;
                #endregion

                // The frontend is initialized only after every input is connected.
                frontend.Initialize();
            }

            // Runs for both values of createFunctionBlocks, before base initialization.
            InitializeFFTSetupParameterEvents();
            base.Initialize(true);
        }

        protected override void InitializeSoundRecordingSetupParameters()
        {
            // sound parameters
            if (frontend.Settings.SoundEnable == Application.FrontendSettings.SoundRecording.On)
            {
                // The mode starts as Manual when the frontend already has sound on and as Off
                // otherwise; other modes are chosen by the user later.
                setupParameters["SoundRecordingMode"].Value = Application.SoundRecordingMode.Manual;
            }
            else
            {
                setupParameters["SoundRecordingMode"].Value = Application.SoundRecordingMode.Off;
            }

            // The mode list is pruned before the mode becomes selectable.
            AdjustSoundRecordingSetupParameters();
            setupParameters["SoundRecordingMode"].Enabled = true;

            // Without measurement support the sample rate is set to 48 kHz instead of being read
            // from the frontend.
            setupParameters["SoundSampleFrequency"].Value = measurementsSupported ? frontend.Settings.SoundSampleFreq : Application.SoundSampleFrequency.SF48kHz;

            // MaxInputLevelA value must be setted before the values of the List are setted
            var input1level = frontend.Settings.GetMaxInputLevel(Hardware.TChannels.Ch1);
            // Both channels are handled the same way: the input level is set first, then the
            // peak-recording list is built from it.
            var input2level = frontend.Settings.GetMaxInputLevel(Hardware.TChannels.Ch2);
            this.setupParameters["MaxInputLevel" + Model.ChannelName(Hardware.TChannels.Ch1)].Value = input1level;
            this.setupParameters["MaxInputLevel" + Model.ChannelName(Hardware.TChannels.Ch2)].Value = input2level;

            // Current recording levels are read from the frontend so the rebuilt lists keep the
            // present selection.
            var maxPeakRecordingLevel = frontend.Settings.GetMaxRecordingLevel(Hardware.TChannels.Ch1);
            var maxPeakRecordingLevel2 = frontend.Settings.GetMaxRecordingLevel(Hardware.TChannels.Ch2);
            // Rebuilds each channel's peak-recording list from that channel's input level and
            // recording level.
            NewValueListMaxPeakRecordingLevel(input1level, maxPeakRecordingLevel, Hardware.TChannels.Ch1);
            NewValueListMaxPeakRecordingLevel(input2level, maxPeakRecordingLevel2, Hardware.TChannels.Ch2);

            // The AGC setup follows the frontend's boolean AGC setting.
            if (frontend.Settings.SoundRecordingAGC)
            {
                setupParameters["SoundRecordingAutomaticGainControl"].Value = Application.AutomaticGainControlType.On;
            }
            else
            {
                setupParameters["SoundRecordingAutomaticGainControl"].Value = Application.AutomaticGainControlType.Off;
            }

            // Fixed starting values: Z weighting, no pre- or post-recording time, a 5 s minimum
            // and a 2 min maximum recording time, with the time limit off.
            setupParameters["SoundRecordingFrequencyWeighting"].Value = Application.FreqWeight.Z;
            setupParameters["PreRecordingTime"].Value = new TimeSpan(0);
            setupParameters["PostRecordingTime"].Value = new TimeSpan(0);
            setupParameters["MinimumRecordingTime"].Value = new TimeSpan(0, 0, 0, 5);
            setupParameters["MaximumRecordingTime"].Value = new TimeSpan(0, 0, 2, 0);
            setupParameters["LimitedRecordingTime"].Value = Application.LimitedRecordingTimeType.Off;

            // Enable states are refreshed only after all sound values are set.
            soundRecordingParamEnableDisable.Update();
        }

        protected override void InitializeFFTSetupParameterEvents()
        {
            // Base subscriptions come first. Every handler added below has a matching removal in
            // Dispose, so a new subscription here needs one there too.
            base.InitializeFFTSetupParameterEvents();

            // setup parameters
            systemParameters["TransducerId"].AfterChange += InputSignalAfterChangeHandler;
            // One handler serves both channels' TransducerId parameters; it works out the channel
            // from the parameter name.
            systemParameters["TransducerId" + Model.ChannelName(Hardware.TChannels.Ch2)].AfterChange += InputSignalAfterChangeHandler;

            outputParameters["Momentory_Exceedence"].AfterChange += ToleranceExceedanceAfterChangeHandler;

            setupParameters["TriggerType"].AfterChange += TriggerTypeAfterChangeHandler;
            setupParameters["TriggerType"].BeforeChange += TriggerTypeBeforeChangeHandler;
            setupParameters["Slope"].AfterChange += SlopeAfterChangeHandler;
            setupParameters["Slope"].BeforeChange += SlopeBeforeChangeHandler;
            setupParameters["Delay"].AfterChange += DelayAfterChangeHandler;
            setupParameters["Delay"].BeforeChange += DelayBeforeChangeHandler;
            setupParameters["HoldOffTime"].AfterChange += HoldOffTimeAfterChangeHandler;
            setupParameters["HoldOffTime"].BeforeChange += HoldOffTimeBeforeChangeHandler;
            setupParameters["Hysterisis"].AfterChange += HysterisisAfterChangeHandler;
            setupParameters["Hysterisis"].BeforeChange += HysterisisBeforeChangeHandler;
            setupParameters["PullUp"].BeforeChange += TachoPullUpEnableDisableBeforeChangeHandler;
            setupParameters["PullUp"].AfterChange += TachoPullUpEnableDisableAfterChangeHandler;
            setupParameters["GearRatio"].BeforeChange += GearRatioBeforeChangeHandler;
            setupParameters["GearRatio"].AfterChange += GearRatioAfterChangeHandler;
            setupParameters["Tacho"].BeforeChange += TachoEnableDisableBeforeChangeHandler;
            setupParameters["Tacho"].AfterChange += TachoEnableDisableAfterChangeHandler;
            setupParameters["Level"].AfterChange += LevelAfterChangeHandler;
            setupParameters["Level"].BeforeChange += LevelBeforeChangeHandler;
            setupParameters["ExternalLevel"].AfterChange += ExternalLevelAfterChangeHandler;
            setupParameters["ExternalLevel"].BeforeChange += LevelBeforeChangeHandler;
            setupParameters["Gain"].AfterChange += ToneGainAfterChangeHandler;
            // The tone enable/disable helper is created before the ToneAssessmentStatus handler
            // that calls its Update is hooked, and before TransducerFamily can run.
            toneAssessmentParamEnableDisable = new Application.BasicEnv.ToneAssessmentParamEnableDisable(setupParameters);
            model.SetupParameters["ToneAssessmentStatus"].AfterChange += ToneAssesmentStatusAfterChangeHandler;
            setupParameters["ToneSeekCriterion"].AfterChange += ToneSeekCriterionAfterChangeHandler;
            setupParameters["ToneStandard"].AfterChange += ToneStandardAfterChangeHandler;
            setupParameters["ToneAtCursorStatus"].AfterChange += ToneAtCursorStatusAfterChangeHandler;
            setupParameters["ToneGeneratorFrequency"].AfterChange += ToneGeneratorFrequencyAfterChangeHandler;
            // One handler serves all ten windows; it parses the window number from the parameter
            // name.
            for (short j = 1; j <= 10; j++)
            {
                outputParameters["TOTAL_RMS" + j].AfterChange += TotalRMSAfterChangeHandler;
            }
        }
     
        /// <summary>
        /// Maps the momentary tolerance result to the tolerance-exceedance sound event. Passed or
        /// None stops the event, and any other result starts it.
        /// </summary>
        internal virtual void ToleranceExceedanceAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Events from a sender that is not an IParameter are ignored, as in every handler
            // here.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Only value changes matter; unit and undefined changes are ignored.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // While suspendSoundRecording is set by UpdateState, no recording is started
                    // or stopped from here.
                    if (!suspendSoundRecording)
                    {
                        // Both Passed and None count as within tolerance.
                        if(((Application.ToleranceResult)parameter.Value == Application.ToleranceResult.Passed || (Application.ToleranceResult)parameter.Value == Application.ToleranceResult.None))
                        {
                            SoundRecordingAction(false);
                        }
                        else
                        {
                            SoundRecordingAction(true);
                        }
                        
                    }
                    else
                    { // If suspendSoundRecording is true then the variable indicating whether there is exceedance will be set to Disabled because future tolerance
                        //judgment holdoff will not work.
                        parameter.SetValue(Application.ToleranceResult.None);
                    }
                break;
            }
        }

        /// <summary>
        /// Does nothing while the recording mode is Off or the measurement is not running, so
        /// exceedances while paused or stopped never open a recording.
        /// </summary>
        private void SoundRecordingAction(Boolean action)
        {
            if (this.actualRecordingMode == Application.SoundRecordingMode.Off || IsRunning() == false)
                return;

            // The tolerance-exceedance event is the only one set from here; true starts it and
            // false ends it.
            this.soundRecordingBlock.SetActiveEvent(Application.SoundRecordingMode.ToleranceExceedance,action);
        }

        #region ParameterChanged_eventhandler

        /// <summary>
        /// Maps the extended-low-frequency switch to the frontend high-pass filter: true selects
        /// Hz01 and false selects Hz5. Without measurement support, only the follow-up actions run.
        /// </summary>
        protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The frontend is touched only when measurements are supported.
                    if (measurementsSupported)
                    {
                            if (parameter.ValueBoolean)
                            {
                                frontend.Settings.HighPassFilter = Hardware.THpfFrequency.Hz01;
                            }
                            else
                            {
                                frontend.Settings.HighPassFilter = Hardware.THpfFrequency.Hz5;
                            }
                    }

                    // Actions and change marking run for both value and undefined changes.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                // A unit change only marks the setup changed.
                case ParameterChange.Unit:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Re-forces the axis descriptors of Proc_FFT and Proc_MAX when a transducer id changes. It
        /// uses the current Lines, Span, CentreFrequency, PreWeighting and the transducer type of
        /// the channel named by the parameter, then updates the post-processing input type.
        /// </summary>
        protected override void InputSignalAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // The channel is derived from the parameter name, which lets one handler serve both
            // TransducerId parameters.
            TChannels channel = Model.GetChannel(parameter.Name);

            // Changes on a channel that is not in use are ignored entirely, including the input
            // type.
            if (!model.ValidChannelUsed(channel))
            {
                return;
            }

            // the floor and dynamic range - used when changing the transducer
            float yMax = 0f;
            Int32 span = 0;
            Int32 lines = 0;
            string transducerType = "";
            // Stays Double.MinValue when Proc_FFT has no constant-bandwidth descriptor, and is
            // passed to ForceAxisDescriptor as such.
            double span100percent = Double.MinValue;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // While post-processing suspends transducer parameters, the axes are left
                    // alone and only the input type below is updated.
                    if (!postProcessing.SuspendTransducerParameters)
                    {
                        IParameter procFFTOutput = model.OutputParameters["Proc_FFT"];
                        IParameter procMaxOutput = model.OutputParameters["Proc_MAX"];

                        IParameter spanTemp = model.SetupParameters["Span"];
                        IParameter centreTemp = model.SetupParameters["CentreFrequency"];
                        IParameter linesTemp = model.SetupParameters["Lines"];
                        // PreWeighting is cast to its enum and then to short for the descriptor
                        // call.
                        short preweighting = (short)(PreWeighting)model.SetupParameters["PreWeighting"].Value;
                        if (linesTemp != null)
                        {
                            lines = linesTemp.ValueInt32; 
                        }

                        if (centreTemp != null)
                        {
                            yMax = (float)centreTemp.Value;
                        }

                        if (spanTemp != null)
                        {
                            span = spanTemp.ValueInt32; 
                        }

                        // The transducer type string comes from the FFT template model, which must
                        // be an FFTModel or the cast throws.
                        transducerType = ((FFTModel)templateModel).GetTypeOfTransducer(channel);

                        // A missing descriptor gives null here, and the total is then left
                        // unchanged.
                        var cd =  (ConstantBandwidthAxisDescriptor)procFFTOutput.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                        
                        if (cd != null)        
                        {
                            span100percent = ((ConstantBandwidthAxisDescriptor)procFFTOutput.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType]).Total;
                        }

                        // Proc_FFT and Proc_MAX receive the same lines, span, y value, transducer
                        // type and weighting; only the total can differ.
                        ForceAxisDescriptor(procFFTOutput, lines, span, yMax, transducerType, span100percent, preweighting);

                        // When Proc_MAX has no descriptor, span100percent keeps the total read
                        // from Proc_FFT.
                        cd = (ConstantBandwidthAxisDescriptor)procMaxOutput.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                        if (cd != null)                
                        {
                            span100percent = ((ConstantBandwidthAxisDescriptor)procMaxOutput.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType]).Total;
                        }
                       
                        ForceAxisDescriptor(procMaxOutput, lines, span, yMax, transducerType, span100percent, preweighting);

                        // The input-type suspension is lifted before the input type is assigned.
                        postProcessing.SuspendInputType = false;
                        postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;
                    }
                    // The input type is set on every value or undefined change, suspended or not.
                    postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;
                    break;
            }
        }

        protected override void InputAfterChangeHandlerDerived(TInputSignal inputSignal, TChannels channel)
        {
            // The input type and input-signal parameters are refreshed only while transducer
            // parameters are not suspended.
            if (!postProcessing.SuspendTransducerParameters)
            {
                postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;
                UpdateInputSignalParameters(inputSignal, channel);
            }
        }

        // If the channel is not used we will have to update the PreWeighting
        protected override void ChannelUsedAfterChangeHandlerDerived(Application.ChannelUsed channelUsed)
        {
            // updating the same value by force cause this will update the axis
            model.SetupParameters["PreWeighting"].AlwaysUpdate = true;
            // AlwaysUpdate is set for this one self-assignment and reset straight after, so only
            // this assignment is forced to raise the change event.
            model.SetupParameters["PreWeighting"].Value = model.SetupParameters["PreWeighting"].Value;
            model.SetupParameters["PreWeighting"].AlwaysUpdate = false;
        }

        protected override void TransducerFamily(TInputSignal inputSignal, TChannels channel, FamilyEnum family)
        {
            // The channel name is computed before the validity check.
            string channelName = Model.ChannelName(channel);

            if (!model.ValidChannelUsed(channel))
            {
                return;
            }

            // Y-axis updates are suspended for the whole step and resumed at the end, after the
            // new y range is set.
            model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SuspendYaxisUpdate].SetValue(true);

            // The tone status indicator is cleared whenever the family is re-evaluated.
            IParameter toneStatusIndicator = model.OutputParameters[Application.BasicEnv.CommonParametersSupport.ToneStatusIndicator];
            toneStatusIndicator.SetValue((short)Application.BasicEnv.CommonParametersSupport.ToneStatusIndicatorFlag.StatusIndicatorClear);
            if (!postProcessing.SuspendTransducerParameters)
            {
                // Input-signal parameters are refreshed only while transducer parameters are not
                // suspended.
                UpdateInputSignalParameters(inputSignal, channel);
            }

            // Tone assessment and tone-at-cursor are switched off for every family. Only the
            // microphone flag differs, and it decides what the tone helper enables in Update
            // below.
            if (model.GetCurrentTransducer(channel).Family != Hardware.FamilyEnum.Microphone)
            {
                toneAssessmentParamEnableDisable.isTransducerMicrophone = false;                
                model.SetupParameters["ToneAssessmentStatus"].Value = Application.ToneAssessmentState.Off;
                model.SetupParameters["ToneAtCursorStatus"].Value = Application.ToneAtCursorState.Off;    
            }
            else
            {
                toneAssessmentParamEnableDisable.isTransducerMicrophone = true;                
                model.SetupParameters["ToneAssessmentStatus"].Value = Application.ToneAssessmentState.Off;
                model.SetupParameters["ToneAtCursorStatus"].Value = Application.ToneAtCursorState.Off;    
            }
            // Accelerometers get a y range of -70 to 280; every other family gets -50 to 150.
            if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Accelerometer)
            {
                yMin = -70f;
                yMax = 280;
            }
            else
            {
                yMin = -50f;
                yMax = 150;
            }
            // Update runs after the microphone flag and the two Off values are set, so the enable
            // states reflect both.
            toneAssessmentParamEnableDisable.Update();
            model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SuspendYaxisUpdate].SetValue(false);
        }

        /// <summary>
        /// Turns a sensitivity into the frontend's dB calibration value and refreshes the derived
        /// levels. For a microphone the value is 93.98 - 20*log10(s), so s = 50 gives 93.98 - 33.98
        /// = 60.00; for other families it is 120 - 20*log10(s), so s = 10 gives 100.00. A zero s
        /// makes Log10 return negative infinity, and a negative s gives NaN.
        /// </summary>
        protected override void SensitivityAfterChangeHandlerDerived(float value, TChannels channel)
        {
            string channelName = Model.ChannelName(channel);

            IParameter parameter = outputParameters["MaxInputLevel" + channelName];
            IParameter parameter2 = setupParameters["MaxInputLevel" + channelName];
            float calibrationValue = 0;

            if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
            {
                calibrationValue = (float)(93.98 - 20 * System.Math.Log10(value));
            }
            else
            {
                calibrationValue = (float)(120 - 20 * System.Math.Log10(value));
            }

            // The sound block's sensitivity follows only the channel selected for sound recording.
            // BothChannels throws NotImplementedException before the frontend is updated.
            switch ((Application.ChannelUsed)(int)setupParameters["SoundRecordingChannel"].Value)
            {
                case Application.ChannelUsed.Channel1:    // Input1 / PU
                    if (channel == Hardware.TChannels.Ch1)
                    {
                        soundRecordingBlock.TransducerSensitivity = value;
                    }
                    break;
                case Application.ChannelUsed.Channel2:    // Input2 / Normal Sensitivity
                    if (channel == Hardware.TChannels.Ch2)
                    {
                        soundRecordingBlock.TransducerSensitivity = value;
                    }
                    break;
                case Application.ChannelUsed.BothChannels:
                    throw new NotImplementedException();
            }

            // The dB value is set before GetMaxInputLevel and GetFullScaleLevel are read back
            // below.
            frontend.Settings.SetSensitivity(channel, calibrationValue);
            postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;
            float fmsl = frontend.Settings.GetMaxInputLevel(channel);
            outputParameters["MaxInputLevel" + Model.ChannelName(channel)].SetValue(fmsl);

            // When the setup value already equals the new maximum input level, the peak-recording
            // list is rebuilt directly, with the -1 cast passed as the recording-level argument.
            // Otherwise the new level is assigned to the setup parameter.
            if (setupParameters["MaxInputLevel" + Model.ChannelName(channel)].ValueDouble == fmsl)
            {
                NewValueListMaxPeakRecordingLevel(fmsl, unchecked((Application.MaxRecordingLevel)(-1)), channel);
            }
            else
            {
                setupParameters["MaxInputLevel" + Model.ChannelName(channel)].Value = fmsl;
            }

            // Post-processing's y maximum and the full-scale output both take the frontend's
            // full-scale level for the channel.
            postProcessing.YMax = frontend.Settings.GetFullScaleLevel(channel);
            outputParameters["FullScaleLevel" + channelName].SetValue(frontend.Settings.GetFullScaleLevel(channel));
        }

        protected override void TransducerIsCCLDPowered(TInputSignal inputSignal, TChannels channel)
        {
            UpdateInputSignalParameters(inputSignal, channel);
        }

        // the value handling has to be in value because it has to work on powerup
        protected override void CalibrationStateAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The Value branch must also run on power-up, as the comment above says; Unit changes
            // are ignored.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Post-processing updates are suspended once the calibration level is stable,
                    // before the base handler sees the state.
                    if ((Application.CalibrationState)parameter.Value == CalibrationState.LevelStable)
                    {
                        postProcessing.SuspendUpdate = true;
                    }

                    base.CalibrationStateAfterChangeHandler(sender, eventArgs);
                    break;

                // An Undefined change goes straight to the base handler without touching
                // post-processing.
                case ParameterChange.Undefined:
                    base.CalibrationStateAfterChangeHandler(sender, eventArgs);
                    break;
            }
        }

        public override void ZoomOut()
        {
            // Stays 0 when Span holds a value not listed below. The scan then takes the first
            // entry greater than 0.
            float currentFrequency = 0;
            IParameter parameter = model.SetupParameters["Span"];

            // Converts the current span to Hz; for example, KHz2 becomes 2000.
            switch ((Application.FFTSpan)parameter.Value)
            {
                case Application.FFTSpan.Hz100:
                    currentFrequency = 100;
                    break;

                case Application.FFTSpan.Hz200:
                    currentFrequency = 200;
                    break;

                case Application.FFTSpan.Hz500:
                    currentFrequency = 500;
                    break;

                case Application.FFTSpan.KHz1:
                    currentFrequency = 1000;
                    break;

                case Application.FFTSpan.KHz2:
                    currentFrequency = 2000;
                    break;

                case Application.FFTSpan.KHz5:
                    currentFrequency = 5000;
                    break;

                case Application.FFTSpan.KHz10:
                    currentFrequency = 10000;
                    break;

                case Application.FFTSpan.KHz20:
                    currentFrequency = 20000;
                    break;
            }

            // Widens the span by one step: the first entry of the span array, in array order, that
            // is greater than the current frequency is selected. Starting at Hz500 (500), the
            // first entry above 500 wins. At KHz20, when no entry exceeds 20000, nothing changes.
            for (int i = 0; i < span.Length; i++)
            {
                if (span[i] > currentFrequency)
                {
                    // The entry is matched against the integer values of FFTSpan. An entry that
                    // matches none of them ends the scan without a change.
                    switch (span[i])
                    {
                        case (int)Application.FFTSpan.Hz100:
                            parameter.SetValue(Application.FFTSpan.Hz100);
                            break;

                        case (int)Application.FFTSpan.Hz200:
                            parameter.SetValue(Application.FFTSpan.Hz200);
                            break;

                        case (int)Application.FFTSpan.Hz500:
                            parameter.SetValue(Application.FFTSpan.Hz500);
                            break;

                        case (int)Application.FFTSpan.KHz1:
                            parameter.SetValue(Application.FFTSpan.KHz1);
                            break;

                        case (int)Application.FFTSpan.KHz2:
                            parameter.SetValue(Application.FFTSpan.KHz2);
                            break;

                        case (int)Application.FFTSpan.KHz5:
                            parameter.SetValue(Application.FFTSpan.KHz5);
                            break;

                        case (int)Application.FFTSpan.KHz10:
                            parameter.SetValue(Application.FFTSpan.KHz10);
                            break;

                        case (int)Application.FFTSpan.KHz20:
                            parameter.SetValue(Application.FFTSpan.KHz20);
                            break;
                    }

                    // Returns after the first larger entry whether or not the switch set a value.
                    return;
                }
            }
        }

        public override void NoZoom()
        {
            // Always goes back to the widest span, KHz20, whatever the current span is.
            model.SetupParameters["Span"].SetValue(Application.FFTSpan.KHz20);
        }

        protected override void frontend_ExecuteCommand(Application.CommandType commandType, object data)
        {
            // Sends one frontend command to every block in a fixed order: the level blocks, sound,
            // calibration, weather and GPS first, then the limit checker and FFT display buffer,
            // and the fast display buffer last.
            taktMax.CommandHandler(commandType, data);
            maxMinPeak.CommandHandler(commandType, data);
            leqAverager.CommandHandler(commandType, data);
            leqDifferences.CommandHandler(commandType, data);
            soundRecordingBlock.CommandHandler(commandType, data);
            calibration.CommandHandler(commandType, data);
            weatherAverager.CommandHandler(commandType, data);
            gpsData.CommandHandler(commandType, data);

            // Without the simulator, the checker and the display buffer get every command. With
            // it, CommandType.None commands are dropped while post-processing updates are
            // suspended, and all other commands still pass.
            if (simulator == null || simulator != "on") //(check to see if the config-file has FrontendSimulator setting "on" to use dummy frontend)
            {
                fftLimitChecker.CommandHandler(commandType, data);
                fftDisplayBuffer.CommandHandler(commandType, data);
            }
            else
            {
                // In simulator mode, only CommandType.None is subject to the suspend check.
                if (commandType == CommandType.None)
                {
                    if (!postProcessing.SuspendUpdate)
                    {
                        fftLimitChecker.CommandHandler(commandType, data);
                        fftDisplayBuffer.CommandHandler(commandType, data);
                    }
                }
                else
                {
                    fftLimitChecker.CommandHandler(commandType, data);
                    fftDisplayBuffer.CommandHandler(commandType, data);
                }
            }

            // The fast display buffer gets every command, simulator or not.
            fastDisplayBuffer.CommandHandler(commandType, data);
        }

        protected override void UpdateState(Object o, MeasurementStateMachine.TransitionArgs args)
        {
            Application.SoundRecordingMode soundRecordingMode =
                (Application.SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value;

            // Called by the state machine for each transition output. isMeasurementRunning is
            // cleared at entry and set again only by the cases that leave the frontend running.
            // Pause and PauseStore also report the preset time as reached after the switch.
            postProcessing.isMeasurementRunning = false;
            switch (args.stateOutputs)
            {
                // A frontend buffer overrun only clears the feedback indicator.
                case MeasurementStateMachine.StateOutputs.BufferOverrunInFrontend:
                    outputParameters["FeedBack"].Value = Application.FeedBack.NoFeedBack;
                    break;

                // Start: post-processing is frozen, the frontend is paused and sound writing is
                // waited for. Then either a fresh measurement is prepared, or a recalled one is
                // reset while keeping its no-reset values.
                case MeasurementStateMachine.StateOutputs.Start:
                    postProcessing.SuspendUpdate = true;

                    // Unlock is raised only around frontend and sound calls and lowered right
                    // after, here and in every case below.
                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    // Fresh start: the frontend and post-processing are reset and the averaging
                    // count is pushed before the setup is re-applied.
                    if (!((FFTModel)this.templateModel).isRecall)
                    {
                        Unlock = true;
                        frontend.Reset();
                        Unlock = false;
                        postProcessing.ResetParameters();
                        SetDspAverageNumber();
                        // The setup's axis, scaling and broadband weighting reach post-processing, frontend
                        // and display buffers here: a setup equal to the defaults raises no change event.
                        postProcessing.YAxisDisplay = (Application.YaxisDisplay)model.SetupParameters["YaxisDisplay"].Value;
                        // The scaling and broadband weighting set here also reach both measurement
                        // output sets through DisplayBufferBase.
                        postProcessing.ScalingType = (Application.Scaling)model.SetupParameters["Scaling"].Value;
                        frontend.Settings.BroadBandFreqWeight = (Application.BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;
                        DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, frontend.Settings.BroadBandFreqWeight);
                        DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, frontend.Settings.BroadBandFreqWeight);
                        // Y-axis updates are suspended and SetYAxisParameters is raised while the
                        // transducer type and full-scale level are applied. Both flags are lowered
                        // afterwards in reverse order.
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SuspendYaxisUpdate].SetValue(true);
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SetYAxisParameters].SetValue(true);

                        // Defaults to channel 1; BothChannels throws NotImplementedException.
                        TChannels channel1 = TChannels.Ch1;
                        switch ((Application.ChannelUsed)(int)model.SetupParameters["ChannelUsed"].Value)
                        {
                            case Application.ChannelUsed.Channel1:
                                channel1 = TChannels.Ch1;
                                break;

                            case Application.ChannelUsed.Channel2:
                                channel1 = TChannels.Ch2;
                                break;

                            case Application.ChannelUsed.BothChannels:
                                throw new NotImplementedException();
                        }
                        // The display axes are set from the transducer type of the channel in use.
                        string transducerType1 = GetTypeOfTransducer(channel1);
                        UpdateSpectrumDisplayAndYaxisParameters(transducerType1);

                        var availableChannel = Model.ChannelName(channel1);
                        outputParameters["FullScaleLevel" + availableChannel].SetValue(frontend.Settings.GetFullScaleLevel(channel1));
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SetYAxisParameters].SetValue(false);
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SuspendYaxisUpdate].SetValue(false);
                    }
                    else
                    {
                        // Recall: SetXAxis is raised, then the values that must survive are copied
                        // out, the frontend is reset and the values are put back in that order.
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SetXAxis].SetValue(true);
                        // Must come before frontend.Reset, and its counterpart after it.
                        CopyNoResetSaveParameters();
                        Unlock = true;
                        frontend.Reset();
                        Unlock = false;
                        RecallNoResetSaveParameters();
                    }

                    ((FFTModel)this.templateModel).isMeasurementStarted = false;
                    // Tone detection is cleared unless the assessment runs on Proc_RefSpectrum; in
                    // that case the detection flag is left as it is.
                    if (postProcessing.ToneAssessmentSpectrumType != "Proc_RefSpectrum")
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;

                    // A recalled measurement keeps its displays frozen after the start.
                    if (((FFTModel)this.templateModel).isRecall)
                    {
                        SuspendUpdate(true);
                    }
                    break;

                case MeasurementStateMachine.StateOutputs.Continue:
                    ((FFTModel)this.templateModel).isRecall = false;
                    // Zero elapsed time means nothing has been measured yet. The frontend is
                    // started, the project prefix is taken from its start time and the
                    // linear-average spectra counter is reset. Otherwise the frontend continues
                    // from where it paused.
                    if (fftDisplayBuffer.ElapsedTime == 0)
                    {
                        outputParameters["FeedBack"].Value = Application.FeedBack.Start; //Setting back the sensor feedback parameter to new value when measurement is started.
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                        // Reset only on a fresh start; a continued measurement keeps counting
                        // spectra.
                        linAvgSpectraCounter = 0;
                        
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = Application.FeedBack.Continue;//Setting back the sensor feedback parameter to new value when measurement is resumed.
                        Unlock = true;
                        frontend.Continue();
                        Unlock = false;
                    }

                    // In both branches, triggering waits for the next trigger and the current
                    // project is dropped.
                    currentTriggerState = TriggerState.TriggerWait;

                    model.CurrentProject = null;

                    if (postProcessing.ToneAssessmentSpectrumType != "Proc_RefSpectrum")
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;   
                    // Post-processing resumes only after the frontend has started or continued.
                    postProcessing.isMeasurementRunning = true;
                    postProcessing.SuspendUpdate = false;

                    break;

                // Pause: exceedances arriving during the pause are reset to None
                // (suspendSoundRecording) until sound writing has ended and active events are
                // stopped.
                case MeasurementStateMachine.StateOutputs.Pause:
                    outputParameters["FeedBack"].Value = Application.FeedBack.Pause;
                    postProcessing.SuspendUpdate = true;
                    // Raised before the frontend pauses and lowered only after active events stop.
                    suspendSoundRecording = true;

                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    // Events stop after sound writing has finished, so an open recording can
                    // complete first.
                    StopActiveEvents();
                    suspendSoundRecording = false;
                    break;

                // PauseStop: with Unlock held throughout, the frontend is paused, sound writing is
                // waited for, events are stopped, annotations removed and the frontend stopped.
                // Afterwards display updates resume, the averaging count is pushed and the display
                // buffers are cleared.
                case MeasurementStateMachine.StateOutputs.PauseStop:   // stop measurement triggered in watchdog
                    postProcessing.SuspendUpdate = true;
                    suspendSoundRecording = true;

                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    // Events stop before sound annotations are removed and before the frontend is
                    // stopped.
                    StopActiveEvents();
                    RemoveSoundRecordingAnnotations();
                    frontend.Stop();
                    Unlock = false;

                    // Displays are unfrozen here, after the stop, so the cleared buffers show.
                    SuspendUpdate(false);
                    SetDspAverageNumber();

                    // The FFT buffer is reset only when it has measurement outputs; the fast
                    // buffer is always reset.
                    if (fftDisplayBuffer.MeasurementOutputs != null)
                    {
                        fftDisplayBuffer.ResetParameters();
                    }
                    fastDisplayBuffer.ResetParameters();

                    suspendSoundRecording = false;
                    break;

                // PauseStore: the Y-axis parameters are flagged for saving, the frontend is paused
                // and sound writing is waited for. Then post-processing freezes and active events
                // stop.
                case MeasurementStateMachine.StateOutputs.PauseStore:
                    outputParameters["FeedBack"].Value = Application.FeedBack.Store;//Setting back the sensor feedback parameter to new value when measurement is stored.
                    // SaveYAxisParameters is set true twice and not lowered in this case.
                    outputParameters["SaveYAxisParameters"].SetValue(true);
                    suspendSoundRecording = true;
                    outputParameters["SaveYAxisParameters"].SetValue(true);

                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    suspendSoundRecording = false;
                    postProcessing.SuspendUpdate = true;
                    // Events stop after suspendSoundRecording is lowered, so an exceedance in
                    // between can still be handled.
                    StopActiveEvents();

                    break;

                // ResetStart from the watchdog: the frontend is paused and sound writing waited
                // for, annotations are removed, and the frontend is stopped unless simulated. Then
                // the frontend is reset and started, with post-processing reset and the averaging
                // count pushed in between.
                case MeasurementStateMachine.StateOutputs.ResetStart:       // triggered from watchdog
                    outputParameters["FeedBack"].Value = Application.FeedBack.Reset;//Setting back the sensor feedback parameter to new value when reset is done.
                    postProcessing.SuspendUpdate = true;
                    suspendSoundRecording = true;
                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    RemoveSoundRecordingAnnotations();
                    // The simulated frontend is not stopped before its reset.
                    if (simulator == null || simulator != "on") //(check to see if the config-file has FrontendSimulator setting "on" to use dummy frontend)
                    {
                        frontend.Stop();
                    }
                    // Unlock stays raised across reset, post-processing reset and start, and is
                    // lowered only after frontend.Start.
                    Unlock = true;

                    frontend.Reset();
                    model.CurrentProject = null;
                    suspendSoundRecording = false;
                    postProcessing.ResetParameters();
                    SetDspAverageNumber();
                    frontend.Start();
                    Unlock = false;


                    // The project prefix comes from the new start time, after the restart.
                    SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));

                    postProcessing.isMeasurementRunning = true;
                    // The status indicator is refreshed before post-processing updates resume.
                    postProcessing.UpdateStatusIndicator();
                    if (postProcessing.ToneAssessmentSpectrumType != "Proc_RefSpectrum")
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;   
                    postProcessing.SuspendUpdate = false;

                    break;

                // Erase-back while paused only clears the feedback indicator.
                case MeasurementStateMachine.StateOutputs.PauseBackErase:
                    outputParameters["FeedBack"].Value = Application.FeedBack.NoFeedBack;//Setting back the sensor feedback parameter to default value when Erase Back is selected.
                    break;

                // PresetPause: active events are stopped. Pausing itself is left to the state
                // machine.
                case MeasurementStateMachine.StateOutputs.PresetPause:  // triggered from threaded PresetTimer
                    outputParameters["FeedBack"].Value = Application.FeedBack.PresetPause;//Setting back the sensor feedback parameter to new value when preset time is reached.
                    StopActiveEvents();
                    break;

                // Stop: the recall flag is cleared, and tolerance outputs are reset before the
                // frontend stops. Unlike Pause, the frontend is stopped before sound writing is
                // waited for.
                case MeasurementStateMachine.StateOutputs.Stop:
                    ((FFTModel)this.templateModel).isRecall = false;
                    postProcessing.SuspendUpdate = true;
                    postProcessing.ResetToleranceOutputParameters();

                    Unlock = true;
                    frontend.Stop();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    // Annotations are removed after sound writing is done, and only then are
                    // displays unfrozen and cleared.
                    RemoveSoundRecordingAnnotations();
                    SuspendUpdate(false);
                    SetDspAverageNumber();

                    if (fftDisplayBuffer.MeasurementOutputs != null)
                    {
                        fftDisplayBuffer.ResetParameters();
                    }
                    fastDisplayBuffer.ResetParameters();
                    break;

                // StoreMeasFromPaused: the frontend stays as it is and only sound writing is
                // waited for. SaveYAxisParameters is set true then false around the feedback
                // change.
                case MeasurementStateMachine.StateOutputs.StoreMeasFromPaused:
                    Unlock = true;
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    outputParameters["SaveYAxisParameters"].SetValue(true);
                    outputParameters["FeedBack"].Value = Application.FeedBack.Pause;//Setting back the sensor feedback parameter to new value when preset time is reached and when measurement is stored.
                    outputParameters["SaveYAxisParameters"].SetValue(false);
                    break;

                case MeasurementStateMachine.StateOutputs.BackErase:
                    outputParameters["FeedBack"].Value = Application.FeedBack.NoFeedBack;//Setting back the sensor feedback parameter to default value when Erase Back is selected.
                    break;

                case MeasurementStateMachine.StateOutputs.ResetStartFromStored:     // after a store-state and reset has been pressed
                    // Playback of a stored recording stops before the restart.
                    if ((model.SoundPlayer != null))
                    {
                        model.SoundPlayer.StopPlaying();
                    }

                    postProcessing.SuspendUpdate = true;
                    outputParameters["FeedBack"].Value = Application.FeedBack.Reset;//Setting back the sensor feedback parameter to new value when reset is done.
                    // The simulated frontend is not stopped, as in ResetStart.
                    if (simulator == null || simulator != "on") 
                    {
                        frontend.Stop();
                    }

                    // Post-processing is reset and the averaging count pushed before the
                    // reset/start pair below.
                    postProcessing.ResetParameters();
                    SetDspAverageNumber();

                    Unlock = true;
                    // special reset-case: 
                    // After a Reset, the SFDT_RESULT-Event becomes asynchronous (and keeps the old StartTime).
                    // When restarting the measurement thereafter, firmware can get messed up w.r.t. the 
                    // timing conditions. We put this extra reset, to free firmware from it's stack, thus avoiding
                    // this issue.
                    frontend.Reset();
                    // Start follows the extra reset directly under the same Unlock.
                    frontend.Start();
                    Unlock = false;

                    model.CurrentProject = null;
                    SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));

                    // Triggering waits again from the first trigger after the restart.
                    currentTriggerState = TriggerState.TriggerWait;

                    if (postProcessing.ToneAssessmentSpectrumType != "Proc_RefSpectrum")
                        model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;   
                    postProcessing.SuspendUpdate = false;
                    break;

                case MeasurementStateMachine.StateOutputs.Reset:
                    // isResetMeasurement is true only for the duration of this case and is lowered
                    // at its end.
                    isResetMeasurement = true;
                    ((FFTModel)this.templateModel).isRecall = false;
                    // Post-processing freezes first, then annotations are removed and
                    // post-processing is reset.
                    postProcessing.SuspendUpdate = true;
                    RemoveSoundRecordingAnnotations();
                    outputParameters["FeedBack"].Value = Application.FeedBack.Reset;//Setting back the sensor feedback parameter to new value when reset button is selected.
                    postProcessing.ResetParameters();
                    
                    // A frontend that is not stopped is stopped, given the averaging count, then
                    // paused; a stopped one only gets the count. Both paths then reset it.
                    if (((Application.FrontendFFT)frontend).CurrentState != Application.mS.stopped)
                    {
                        Unlock = true;
                        frontend.Stop();
                        SetDspAverageNumber();
                        frontend.Pause();
                        Unlock = false;
                    }
                    else
                    {
                        SetDspAverageNumber();
                    }

                    Unlock = true;
                    frontend.Reset();
                    Unlock = false;

                    model.CurrentProject = null;
                    model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;//If reset is pressed the ToneDetected parameter has to be false
                    // The trigger counter restarts at zero after a reset.
                    currentTrigger = 0;
                    isResetMeasurement = false;
                    break;

                // Post-processing resumes before the frontend starts, and the current project is
                // dropped.
                case MeasurementStateMachine.StateOutputs.StartAfterInternalCalib:
                    postProcessing.SuspendUpdate = false;

                    Unlock = true;
                    frontend.Start();
                    Unlock = false;

                    model.CurrentProject = null;
                    break;

               // During general setup the feedback is cleared.
               case MeasurementStateMachine.StateOutputs.NoFunction:
                    outputParameters["FeedBack"].Value = Application.FeedBack.NoFeedBack;//Set feedback-null during general setup.
                    break;
                // Any output not listed throws an Exception naming it, so a new state-machine
                // output needs a case here. The outputs listed below it need no action.
                default:
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs);

                case MeasurementStateMachine.StateOutputs.Nothing:
                case MeasurementStateMachine.StateOutputs.PresetTimeReached:
                case MeasurementStateMachine.StateOutputs.WaitForTrigger:
                case MeasurementStateMachine.StateOutputs.TriggerEscape:
                    break;
            }

            // Pause and PauseStore also report the preset time as reached, after the case work is
            // done.
            if (args.stateOutputs == MeasurementStateMachine.StateOutputs.Pause
                || args.stateOutputs == MeasurementStateMachine.StateOutputs.PauseStore)
            {
                TimerPresetTimeReached(true);
            }
            // The new state is published after every handled output; an unknown output has already
            // thrown.
            outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
        }

        /// <summary>
        /// Writes the clear flag into the tone status indicator output, as TransducerFamily does.
        /// </summary>
        private void ResetstatusIndicator()
        {
            IParameter toneStatusIndicator = model.OutputParameters[Application.BasicEnv.CommonParametersSupport.ToneStatusIndicator];
            toneStatusIndicator.SetValue((short)Application.BasicEnv.CommonParametersSupport.ToneStatusIndicatorFlag.StatusIndicatorClear);
        }
        /// <summary>
        /// Saves post-processing's no-reset values and the current average number. It must be
        /// followed by RecallNoResetSaveParameters once the frontend has been reset.
        /// </summary>
        private void CopyNoResetSaveParameters()
        {
            postProcessing.CopyNoResetSaveParameters();
            currSpectrumNumber = model.OutputParameters["CurrentAverageNumber"].ValueInt32;
        }

        /// <summary>
        /// Restores what CopyNoResetSaveParameters saved, including CurrentAverageNumber from
        /// currSpectrumNumber.
        /// </summary>
        private void RecallNoResetSaveParameters()
        {
            postProcessing.RecallNoResetSaveParameters();
            model.OutputParameters["CurrentAverageNumber"].SetValue(currSpectrumNumber);
        }

        #endregion ParameterChanged_eventhandler

        #region Start/Stop

        /// <summary>
        /// Runs the Start transition inside Enter/Leave; UpdateState does the actual work for the
        /// resulting output.
        /// </summary>
        public override void Start()
        {
            Enter();
            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);
            Leave();
        }

        /// <summary>
        /// Power-up path. Init and the reference count are cleared, the measurement is started, the
        /// automatic controller starts when a timer start is set, and FFT post-processing is
        /// initialized unless a measurement is being recalled.
        /// </summary>
        public override void StartUp()
        {
            Init = false;
            refCount = 0;
            Start();

            // A set TimerStart counts as a store click, and then the automatic controller is
            // started after Start.
            bool isStoreClicked = model.Timers.TimerStart;
            if (isStoreClicked == true && autoStarter != null)
            {
                this.autoStarter.Start();
            }

            // A recalled measurement keeps its post-processing state.
            if (!((FFTModel)this.templateModel).isRecall)
            {
                postProcessing.InitializePostProcessingFFT();
            }
        }

        public override void Stop()
        {
            Enter();

            // The tone indicator is cleared before the Stop transition runs.
            ResetstatusIndicator();

            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
            Leave();
        }

        // PauseContinue()-command from User during Measurement-States 'Paused' and 'Stored'.
        protected override void LinearPauseMeasurementControl()  // called from a thread
        {
            // With auto-save on, the Save command replaces pause/continue. Otherwise the
            // measurement toggles, and the averaging count is pushed again for linear averaging so
            // the stored time accumulates across restarts.
            if (model.SetupParameters["AutoSaveMeasurement"] != null && (Application.AutoSaveMeasurement)model.SetupParameters["AutoSaveMeasurement"].Value == Application.AutoSaveMeasurement.On)
            {
                model.Commands["Save"].Execute(new object());
            }
            else
            {
                PauseContinue();
                
                //cumulative time when in linear mode after restart measurement is stored
                SetDspAverageNumber(Application.AveragingType.Linear);
            }

            // With measurement support, the ZH0666 state is cleared in both branches, and the LED
            // is switched off when that source is selected and enabled.
            if (measurementsSupported)
            {
                ZH0666On = false;

                // If Trigger input source is Matron, led is turned off when matron measurement is paused or get stored
                if (triggerInputSource == Application.TriggerInputType.ZH0666 &&
                        frontend.Settings.MatronEnable)
                {
                    frontend.Settings.MatronLed = ZH0666On;
                }
            }
        }

        /// <summary>
        /// Toggles between running and paused. From Paused or Stored, every check and prompt runs
        /// first, outside the lock; a failed check or a cancel returns before Enter, so no
        /// transition happens. Under Enter, the tone-standard defaults may be restored (when
        /// paused), the PauseContinue transition runs, tone assessment reruns and the ZH0666 LED
        /// follows the new state.
        /// </summary>
        public override void PauseContinue()
        {
            // The trace records the direction before the state changes.
            if (traceParameterUsage.TraceInfo)
            {
                TraceOutputParameterUsage(IsRunning() ? "Pausing" : "Continuing");
            }
            // Read before the transition, which can change the recall state.
            bool revisiting = ((FFTModel)this.templateModel).isRecall;

            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                // lC.Valid(), the speed test and setup validation must each pass before a start
                // from Paused or Stored.
                if (!lC.Valid())
                {
                    return;
                }

                if (!SpeedTestResult())
                {
                    return;
                }
                if (this.setupParamValidation.Validate() == false)
                {
                    return;
                }
            }

            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                    stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                // On the main device, any sound mode other than Off stops the start with a
                // warning.
                if (model.CurrentDevice.IsMainDevice && (Application.SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != Application.SoundRecordingMode.Off)
                {
                    model.QueryUser(model.Localization.GetString("GUI.SoundSDCardRequired"),
                                     Application.PopUpButtons.Ok,
                                     Application.PopUpSeverity.Warning);
                    return;
                }

                // The AGC question is asked only for a manual start (no timer start), with sound
                // on, AGC on and the query still enabled.
                if (!model.Timers.TimerStart)
                {
                    if ((Application.SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != Application.SoundRecordingMode.Off &&
                        (Application.AutomaticGainControlType)model.SetupParameters["SoundRecordingAutomaticGainControl"].Value == Application.AutomaticGainControlType.On &&
                        model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean)
                    {
                        Application.PopUpAnswer answer = model.QueryUser(model.Localization.GetString("GUI.SoundAutomaticGainQuery"),
                                                                          Application.PopUpButtons.YesAndNo,
                                                                          Application.PopUpSeverity.Information, 
                                                                          model.Localization.GetString("GUI.General.MessageBoxPrompt"));

                        // No answer or Cancel abandons the start. No continues and turns the
                        // question off for later starts, marking the setup changed; Yes continues
                        // without changes.
                        if (answer == Application.PopUpAnswer.None)
                        {
                            return;
                        }

                        if (answer == Application.PopUpAnswer.Cancel)
                        {
                            return;  // cancelled                        
                        }

                        if (answer == Application.PopUpAnswer.No)   // remove dialog box
                        {
                            model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean = false;
                            SetupParameterChanged(true);
                        }
                    }
                }

                // Channel from ChannelUsed, as elsewhere; BothChannels throws
                // NotImplementedException.
                Application.ChannelUsed currentInput = (Application.ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                TChannels channel = Hardware.TChannels.Ch1;
                string channelName = "";

                switch (currentInput)
                {
                    case Application.ChannelUsed.Channel1:
                        channel = TChannels.Ch1;
                        break;

                    case Application.ChannelUsed.Channel2:
                        channel = TChannels.Ch2;
                        break;

                    case Application.ChannelUsed.BothChannels:
                        throw new NotImplementedException();
                }

                channelName = Model.ChannelName(channel);

                // Zero elapsed time means a fresh measurement. Y-axis updates are suspended,
                // post-processing is reset and every suspension is lifted before the transducer
                // type and full scale are applied.
                if (fftDisplayBuffer.ElapsedTime == 0)
                {
                    model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SuspendYaxisUpdate].SetValue(true);

                    postProcessing.ResetParameters();
                    double span100percent = 0;
                    double cbMinimumSpan = 0;
                    postProcessing.SuspendInputType = false;
                    templateModel.PostProcessingResumeUpdate(false);
                    postProcessing.SuspendTransducerParameters = false;

                    // When revisiting a recall, the current transducer is re-read for the channel
                    // before its family is used.
                    if (revisiting == true)
                    { 
                        this.model.UpdateCurrentTransducer(channel);
                    }

                    postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;

                    string transducerType = GetTypeOfTransducer(channel);
                    UpdateSpectrumDisplayAndYaxisParameters(transducerType);
                    outputParameters["FullScaleLevel" + channelName].SetValue(frontend.Settings.GetFullScaleLevel(channel));

                    // With tolerance check off and tolerance for FFT, the check is turned on and
                    // off once, with the window limits zeroed and then restored in batch mode, so
                    // the tolerance is recalculated. For example, limits of 100 and 20 are saved,
                    // set to 0 and 0, then set back to 100 and 20. TemplateDirty is put back
                    // afterwards.
                    if ((Application.ToleranceCheck)model.SetupParameters["ToleranceCheck"].Value != Application.ToleranceCheck.On &&
                                    (Application.ToleranceFor)model.SetupParameters["ToleranceFor"].Value == Application.ToleranceFor.FFT)
                    {
                        bool isTemplateDirty = systemParameters["TemplateDirty"].ValueBoolean;
                        model.SetupParameters["ToleranceCheck"].Value = Application.ToleranceCheck.On;


                        span100percent = model.SetupParameters["ToleranceWindowUpperLimit"].ValueDouble;
                        cbMinimumSpan = model.SetupParameters["ToleranceWindowLowerLimit"].ValueDouble;
                        model.SetupParameters["ToleranceSetupBatchMode"].SetValue(true);
                        model.SetupParameters["ToleranceWindowUpperLimit"].SetValue(0);      // without this tolerance will not be recalculated
                        model.SetupParameters["ToleranceWindowLowerLimit"].SetValue(0);      // without this tolerance will not be recalculated
                        model.SetupParameters["ToleranceSetupBatchMode"].SetValue(false);
                        model.SetupParameters["ToleranceCheck"].Value = Application.ToleranceCheck.Off;
                        model.SetupParameters["ToleranceSetupBatchMode"].SetValue(true);
                        model.SetupParameters["ToleranceWindowUpperLimit"].SetValue(span100percent);
                        model.SetupParameters["ToleranceWindowLowerLimit"].SetValue(cbMinimumSpan);
                        model.SetupParameters["ToleranceSetupBatchMode"].SetValue(false);
                        systemParameters["TemplateDirty"].SetValue(isTemplateDirty);
                    }

                    //hardware and iCCLD incompatible 
                    if (HardwareCCLDIncompatible && !model.Timers.TimerStart)
                    {
                        // The incompatibility message is only shown; the start goes on.
                        model.QueryUser(model.Localization.GetString("GUI.CCLDRequireUpdate"),
                                                                        Application.PopUpButtons.Ok,
                                                                        Application.PopUpSeverity.Error);
                    }

                    // With a CCLD transducer on the top socket and a manual start, Cancel abandons
                    // the start.
                    if (CCLDTransducerOnTopSocket() && !model.Timers.TimerStart)
                    {
                        Application.PopUpAnswer popUpAnswer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"),
                                                                Application.PopUpButtons.OkAndCancel,
                                                                Application.PopUpSeverity.Error);

                        if (popUpAnswer == Application.PopUpAnswer.Cancel)
                        {
                            return;
                        }
                    }
                    //hardware and iCCLD incompatible
                    model.OutputParameters[Application.BasicEnv.CommonParametersSupport.SuspendYaxisUpdate].SetValue(false);
                }

                // Zero usable space, after the doubled start reserve, blocks the start with an
                // error.
                if (AvailableDiskSpace(true) == 0)
                {
                    model.QueryUser(model.Localization.GetString("GUI.NoDiskSpaceForMeas"),
                                    Application.PopUpButtons.Ok,
                                    Application.PopUpSeverity.Error);
                    return;
                }

                if (model.CurrentTemplate == null)  // open setup has to this point called it,but just in case this is # reached
                {
                    model.Commands["SaveTemplate"].Execute();
                }
            }
            // The checks above ran outside the lock; from here to Leave everything is under Enter,
            // and an active calibration makes it return without a transition.
            Enter();
            if (calibration.CalibrationActive)
            {
                Leave();
                return; // apply nothing during calibration
            }

            // Tone-standard defaults are offered only when leaving Paused; Stored goes straight to
            // the transition.
            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused)
            {
                RestoreDefaultSetupForStandard();
            }

            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);

            // The performed counter is zeroed so that DoToneAssessment assesses again after the
            // transition.
            int refPerform = postProcessing.toneAssessmentPerformedOnGraph;
            postProcessing.toneAssessmentPerformedOnGraph = 0;
            DoToneAssessment();

            // The ZH0666 LED is lit when the new state is Running and switched off in Paused or
            // Stored, if that source is selected and enabled.
            if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
            {
                if (triggerInputSource == Application.TriggerInputType.ZH0666)
                {
                    ZH0666On = true;

                    if (measurementsSupported && frontend.Settings.MatronEnable)
                    {
                        frontend.Settings.MatronLed = ZH0666On;
                    }
                }
            }
            else if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                    stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                if (triggerInputSource == Application.TriggerInputType.ZH0666)
                {
                    ZH0666On = false;
                    if (measurementsSupported && frontend.Settings.MatronEnable)
                    {
                        frontend.Settings.MatronLed = ZH0666On;
                    }
                }
            }

            Leave();
            // Display updates resume after Leave, outside the lock.
            fftDisplayBuffer.SuspendUpdate = false;

        }

        public override void Reset()
        {
            // Read before the state changes, since the reset clears the recall flag.
            bool revisiting = ((FFTModel)this.templateModel).isRecall;
            Enter();
            // Only the calibration check is done under Enter; the lock is released before playback
            // stops.
            bool wasCalibratingAtBeginning = calibration.CalibrationActive;
            Leave();

            // Playback stops even when an active calibration makes the reset return right after.
            if (model.SoundPlayer != null)
            {
                model.SoundPlayer.StopPlaying();
            }
            if (wasCalibratingAtBeginning)
            {
                return; //nothing to do during calibration
            }

            // Reset path: when running, tone-standard defaults may be restored first, and the
            // result picks the path. 0 asks ConfirmChange(Project), 1 resets without asking and 2
            // cancels the reset.
            bool doReset = false;
            int return_from_resetrest = 0;

            if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
            {
                // stopRestart is raised only for the duration of the restore call.
                stopRestart = true;
                return_from_resetrest = this.RestoreDefaultSetupForStandard();
                stopRestart = false;
            }
            if (return_from_resetrest == 0)
            {
                doReset = ConfirmChange(Application.ConfirmedChange.Project);
            }
            else if (return_from_resetrest == 1)
            {
                doReset = true;
            }
            else if (return_from_resetrest == 2)
            {
                doReset = false;
            }


            // A confirmed reset stops events and clears the tone indicator, then either runs the
            // Reset transition (0) or Start followed by PauseContinue (1).
            if (doReset)
            {
                StopActiveEvents();
                ResetstatusIndicator();
                if (return_from_resetrest == 0)
                {
                    Enter();
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Reset);
                    Leave();
                }
                else
                {
                    // After restored defaults, the measurement is restarted and resumed instead of
                    // reset.
                    Start();
                    PauseContinue();
                    postProcessing.SuspendUpdate = false;
                }

                // give it one more shot to find out about the input in use
                postProcessing.SuspendInputType = false;

                // Channel from ChannelUsed; BothChannels throws NotImplementedException after the
                // reset has already happened.
                Application.ChannelUsed currentInput =
                        (Application.ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                TChannels channel = Hardware.TChannels.Ch1;
                string channelName = "";

                switch (currentInput)
                {
                    case Application.ChannelUsed.Channel1:
                        channel = TChannels.Ch1;
                        break;

                    case Application.ChannelUsed.Channel2:
                        channel = TChannels.Ch2;
                        break;

                    case Application.ChannelUsed.BothChannels:
                        throw new NotImplementedException();
                }

                channelName = Model.ChannelName(channel);

                // Updates and transducer parameters are unsuspended before the input type and axes
                // are set.
                templateModel.PostProcessingResumeUpdate(false);
                postProcessing.SuspendTransducerParameters = false;

                if (revisiting)
                {
                    this.model.UpdateCurrentTransducer(channel);//CCLD detection
                }
                postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;

                string transducerType = GetTypeOfTransducer(channel);
                UpdateSpectrumDisplayAndYaxisParameters(transducerType);

                outputParameters["FullScaleLevel" + channelName].SetValue(frontend.Settings.GetFullScaleLevel(channel));

                // The performed counter is zeroed so DoToneAssessment assesses again after the
                // reset.
                int refPerform = postProcessing.toneAssessmentPerformedOnGraph;
                postProcessing.toneAssessmentPerformedOnGraph = 0;
                DoToneAssessment();

                // Display updates resume last.
                fftDisplayBuffer.SuspendUpdate = false;
            }
        }
        /*
        * Method Name: IsRestoreDefaultSetupRequired()
        * Input Parameters            : Void
        * Output Parameters           : bool
        * Description:To check whether the user changes in the standard is the same as the active standard
        */

        private bool IsRestoreDefaultSetupRequired()
        {
            System.TimeSpan AvgTimeWithOutBackgroundNoise = new System.TimeSpan(0, 1, 0);// parameter's default can't be trusted so avoid using them

            // ISO needs A pre-weighting and DS needs Z. Any other standard leaves Undefined.
            PreWeighting PreWeight = PreWeighting.Undefined;
            IParameter toneStandard = model.SetupParameters[Application.BasicEnv.CommonParametersSupport.ToneStandard];

            switch ((Application.ToneStandard)toneStandard.Value)
            {
                case Application.ToneStandard.ISO:
                    PreWeight = PreWeighting.A;
                    break;

                case Application.ToneStandard.DS:
                    PreWeight = PreWeighting.Z;
                    break;
            }

            // No restore is needed only when pre-weighting matches the standard, averaging is
            // linear, the window is rectangular and the total averaging time is over one minute.
            // ISO with A, linear, rectangular and 2 minutes returns false; exactly 1 minute
            // returns true, since Compare must be greater than 0.
            if ((PreWeighting)model.SetupParameters["PreWeighting"].Value == PreWeight &&
                     (Application.AveragingType)model.SetupParameters["AveragingType"].Value == Application.AveragingType.Linear &&
                     (Application.WindowType)model.SetupParameters["WindowType"].Value == Application.WindowType.Rectangular
                     && System.TimeSpan.Compare(model.SetupParameters["TotalAveragingTime"].ValueTimeSpan,
                                                               AvgTimeWithOutBackgroundNoise) > 0 // parameter's default can't be trusted so avoid using them
                )
            {

                return false;
            }
            else
            {
                return true;
            }
        }
        /*
		* Method Name: RestoreDefaultSetupForStandard()
		* Input Parameters            : Void
		* Output Parameters           : int
		* Description:To restore the standard defaults to epnl/pnlt standard by resetting all the required values
		*/
        public int RestoreDefaultSetupForStandard()
        {
            // Return codes read by Reset: 0 means nothing restored, 1 means defaults applied, and
            // 2 means cancelled midway with the earlier values written back.
            int returnValue = 0;
            Boolean resetFlag = false;
            PopUpAnswer DefaultSetupAction = PopUpAnswer.None;
            // IsCancelClicked is cleared at entry and checked at the start of every step of the
            // walk.
            IsCancelClicked = false;

            if (IsRestoreDefaultSetupRequired())
            {
                // The prompt appears only while isChkBoxClicked is true and tone assessment is on;
                // otherwise the answer stays None.
                if (isChkBoxClicked == true && (Application.ToneAssessmentState)this.model.SetupParameters["ToneAssessmentStatus"].Value == Application.ToneAssessmentState.On)
                    DefaultSetupAction = model.QueryUser(model.Localization.GetString("GUI.ToneAssessmentMessages.RestoreDefaultSettings"), Application.PopUpButtons.YesAndNo,
                                                                     Application.PopUpSeverity.Information, model.Localization.GetString("GUI.General.MessageBoxPrompt"));
                // Yes restores. No restores and stops later prompts. None (no prompt shown, or no
                // answer) stops later prompts without restoring.
                if (DefaultSetupAction == Application.PopUpAnswer.Yes)
                    resetFlag = true;
                else if (DefaultSetupAction == Application.PopUpAnswer.None || DefaultSetupAction == Application.PopUpAnswer.No)
                {
                    isChkBoxClicked = false;
                    if (DefaultSetupAction == Application.PopUpAnswer.No)
                        resetFlag = true;
                }
                if (resetFlag == true)
                {
                    // Target pre-weighting from the standard, mapped as in
                    // IsRestoreDefaultSetupRequired.
                    PreWeighting PreWeight = PreWeighting.Undefined;
                    IParameter standardparameter = model.SetupParameters["ToneStandard"];

                    switch ((Application.ToneStandard)standardparameter.Value)
                    {
                        case Application.ToneStandard.ISO:
                            PreWeight = PreWeighting.A;
                            break;

                        case Application.ToneStandard.DS:
                            PreWeight = PreWeighting.Z;
                            break;
                    }
                    // Set before the walk; a cancel inside it changes this to 2.
                    returnValue = 1;
                    
                    // Every value the walk may change is saved first, so a cancel can write them
                    // all back.
                    PostWeighting PostW = (PostWeighting)model.SetupParameters["PostWeighting"].Value;
                    PreWeighting PreW = (PreWeighting)model.SetupParameters["PreWeighting"].Value;
                    WindowType WinType = (WindowType)model.SetupParameters["WindowType"].Value;
                    AveragingType AvgType = (AveragingType)model.SetupParameters["AveragingType"].Value;
                    Scaling Scale = (Scaling)model.SetupParameters["Scaling"].Value;
                    FFTSpan Fspan = (FFTSpan)model.SetupParameters["Span"].Value;
                    FFTLines FLines = (FFTLines)model.SetupParameters["Lines"].Value;
                    double transCriterion = model.SetupParameters["ToneSeekCriterion"].ValueDouble;
                    int backGroundNoiseSpectraPriortoExceed = model.SetupParameters["NumberOfAverageSpectra"].ValueInt32;
                    Application.BroadBandFreqWeight BroadBandWeight = (Application.BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;

                    Application.MeasMode MeasMode = (Application.MeasMode)model.SetupParameters["MeasurementMode"].Value;
                    int setupParameterarrayindex = 0;
                    // Nine passes, one per step. The switch on setupParameterarrayindex runs steps
                    // 0 to 8 in order, each advancing the index, and the cancel check runs before
                    // each step.
                    for (int j = 0; j < FACTORY_COUNT; j++)
                    {
                        if (IsCancelClicked)
                        {
                            // On cancel, everything is restored and the walk ends. Pre- and
                            // post-weighting are written back only when they are defined.
                            returnValue = 2;
                            model.SetupParameters["MeasurementMode"].SetValue(MeasMode);//restoring the user previous settings if he selects cancel option
                            model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandWeight);
                            if (!model.SetupParameters["PreWeighting"].Undefined)
                                model.SetupParameters["PreWeighting"].SetValue(PreW);
                            if (!model.SetupParameters["PostWeighting"].Undefined)
                                model.SetupParameters["PostWeighting"].SetValue(PostW);
                            model.SetupParameters["WindowType"].SetValue(WinType);
                            model.SetupParameters["AveragingType"].SetValue(AvgType);
                            model.SetupParameters["NumberOfAverageSpectra"].SetValue(backGroundNoiseSpectraPriortoExceed);
                            model.SetupParameters["Scaling"].SetValue(Scale);
                            model.SetupParameters["Span"].SetValue(Fspan);
                            model.SetupParameters["Lines"].SetValue(FLines);
                            model.SetupParameters["ToneSeekCriterion"].SetValue(transCriterion);
                            break;
                        }

                        switch (setupParameterarrayindex)
                        {
                            // Triggered mode becomes Manual with triggering stopped; other modes
                            // are kept.
                            case MM_MODE:
                                if ((Application.MeasMode)model.SetupParameters["MeasurementMode"].Value == Application.MeasMode.Triggered)
                                {
                                    currentTriggerState = TriggerState.Stop;
                                    model.SetupParameters["MeasurementMode"].SetValue(Application.MeasMode.Manual);
                                }
                                setupParameterarrayindex = PW_WEIGHTING;
                                break;

                            // A pre-weighting change also moves B broadband weightings to their A
                            // counterparts, BC to AC and BZ to AZ, before the new pre-weighting is
                            // set.
                            case PW_WEIGHTING:
                                if ((PreWeighting)model.SetupParameters["PreWeighting"].Value != PreWeight && !IsCancelClicked)
                                {
                                    if ((Application.BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == Application.BroadBandFreqWeight.BC)
                                        model.SetupParameters["BroadBandFreqWeight"].SetValue(Application.BroadBandFreqWeight.AC);
                                    else if ((Application.BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == Application.BroadBandFreqWeight.BZ)
                                        model.SetupParameters["BroadBandFreqWeight"].SetValue(Application.BroadBandFreqWeight.AZ);
                                    if (!IsCancelClicked)
                                    {
                                        model.SetupParameters["PreWeighting"].SetValue(PreWeight);//set 'A' as pre-weighting filter if the standard is EPNL
                                        setupParameterarrayindex = WINDOW_TYPE;
                                        break;
                                    }
                                }

                                setupParameterarrayindex = WINDOW_TYPE;
                                break;

                            // Fixed defaults follow: rectangular window, linear averaging, 600
                            // spectra, RMS scaling, 20 kHz span, 6400 lines and a tone-seek
                            // criterion of 1.
                            case WINDOW_TYPE:
                                model.SetupParameters["WindowType"].SetValue(Application.WindowType.Rectangular);
                                setupParameterarrayindex = AVERAGING_TYPE;
                                break;

                            case AVERAGING_TYPE:
                                model.SetupParameters["AveragingType"].SetValue(Application.AveragingType.Linear);
                                setupParameterarrayindex = NOOF_SPECTRA;
                                break;

                            // Skipped if a cancel was registered during the earlier steps of this
                            // pass.
                            case NOOF_SPECTRA:
                                if (!IsCancelClicked)
                                    model.SetupParameters["NumberOfAverageSpectra"].SetValue(600);
                                setupParameterarrayindex = SCALING;
                                break;

                            case SCALING:
                                model.SetupParameters["Scaling"].SetValue(Application.Scaling.RMS);
                                setupParameterarrayindex = SPAN;
                                break;

                            case SPAN:
                                model.SetupParameters["Span"].SetValue(Application.FFTSpan.KHz20);
                                setupParameterarrayindex = LINES;
                                break;

                            case LINES:
                                model.SetupParameters["Lines"].SetValue(Application.FFTLines.Lines6400);
                                setupParameterarrayindex = TONESEEKCRITERIAN;
                                break;

                            // The last step does not advance the index; the loop ends after this
                            // ninth pass.
                            case TONESEEKCRITERIAN:

                                model.SetupParameters["ToneSeekCriterion"].SetValue(1);
                                break;

                            default:
                                break;

                        }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Reads and writes the restore-prompt flag. Setting it true brings the prompt back after a
        /// No or an unanswered prompt.
        /// </summary>
        public bool IsDisplayMsgBox
        {
            set { isChkBoxClicked = value; }
            get { return isChkBoxClicked; }
        }
        /// <summary>
        /// The Store transition and tone assessment run under Enter. After Leave, the call blocks
        /// until the display buffer has finished updating.
        /// </summary>
        public override void Store()
        {
            Enter();
            // During calibration nothing is stored.
            if (calibration.CalibrationActive)
            {
                Leave();
                return; // apply nothing during calibration
            }
            
            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Store);
            //Updates the "TONE_STATUS_INDICATOR" parameter based on evalution of tone @ cursor.
            DoToneAssessment();
            Leave();
            fftDisplayBuffer.WaitForUpdateDone();
        }

		// during BackErase, while in Stop- or Paused-State
        public override void BackErase()
        {
            // Erase-back only clears the feedback indicator here.
            outputParameters["FeedBack"].Value = Application.FeedBack.NoFeedBack;
        }

        /// <summary>
        /// Freezes or unfreezes both display buffers together.
        /// </summary>
        public override void SuspendUpdate(bool suspend)
        {
            fftDisplayBuffer.SuspendUpdate = suspend;
            fastDisplayBuffer.SuspendUpdate = suspend;
        }

        /// <summary>
        /// Stops background work before the frontend. The windscreen thread is joined, then the
        /// voltage generator thread is asked to stop and polled every 10 ms until it ends; finally
        /// the frontend is suspended under Enter.
        /// </summary>
        public override void Suspend()
        {
            windScreenAutoDetectRunning = false;
            windScreenAutoDetectThread.Join();

            stopGeneratingVoltageThread = true;
            if (voltageGeneratorThread != null)
            {
                while (voltageGeneratorThread.IsAlive)
                {
                    XThread.Sleep(10);
                }
            }
            // Cleared whether or not a generator thread existed.
            voltageGeneratorThread = null;

            Enter();
            frontend.Suspend();
            Leave();
        }

        /// <summary>
        /// Reverse of Suspend. The frontend and headphone annotation gain come back first (only
        /// with measurement support), then a new windscreen thread is started and the aux output is
        /// re-applied, all under Enter.
        /// </summary>
        public override void UnSuspend()
        {
            Enter();
            if (measurementsSupported)
            {
                frontend.UnSuspend();
                frontend.Settings.HeadphoneOutputAnnotationGain = systemParameters[Application.BasicEnv.CommonParametersSupport.HeadphoneGainAnnotation].ValueSingle;
            }

            windScreenAutoDetectRunning = true;
            // A new thread object is created on every resume, after Suspend has joined the
            // previous one.
            windScreenAutoDetectThread = new XThread(WindScreenAutoDetectThread);
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0);

            AuxOutputAfterChangeHandlerDerived();
            Leave();
        }

        #endregion Start/Stop

        #region Inherited from MeasurementMachine

        /// <summary>
        /// Decides whether a change may go ahead. Setup is always allowed. Project and Template ask
        /// OK/Cancel when measured data would be lost; otherwise a dirty, previously saved project
        /// is saved while Stored or Paused. CurrentTransducer and Save are refused with a timed
        /// message when data would be lost. PowerOff, DateTime and TimeZone are refused during a
        /// long measurement. AutoSuspend needs Paused or Stored and no timer-run.
        /// </summary>
        public override bool ConfirmChange(Application.ConfirmedChange change)
        {
            string question;
            PopUpAnswer result;

            switch (change)
            {
                case Application.ConfirmedChange.Setup:
                    return true;

                case Application.ConfirmedChange.Project:
                case Application.ConfirmedChange.Template:
                    // Reset warning
                    if (SetupChangeWarningNeeded())
                    {
                        question = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                        result = model.QueryUser(question, Application.PopUpButtons.OkAndCancel, Application.PopUpSeverity.Error);

                        // Cancel refuses the change; OK continues and, unless the assessment is on
                        // the reference spectrum, clears the tone indicator.
                        if (result == Application.PopUpAnswer.Cancel)
                        {
                            return false;
                        }
                        // clear the status after the second page of warning pops up and pressed ok.
                        if (postProcessing.ToneAssessmentSpectrumType != "Proc_RefSpectrum")
                            ResetstatusIndicator();
                    }
                    else if (model.CurrentProject != null)
                    {
                        if (change == Application.ConfirmedChange.Project ||
                            change == Application.ConfirmedChange.Template)
                        {
                            // The project is saved without a prompt only when it is dirty, was
                            // saved before and the measurement is Stored or Paused.
                            if (systemParameters["ProjectDirty"].ValueBoolean)
                            {
                                if (templateModel.CurrentProjectIsSaved)
                                {
                                    if (stateMachine.CurrentState == MeasurementStateMachine.States.Stored ||
                                        stateMachine.CurrentState == MeasurementStateMachine.States.Paused)
                                    {
                                        model.SaveProject(false);
                                    }
                                }
                            }

                        }
                    }

                    return true;

                case Application.ConfirmedChange.CurrentTransducer:
                case Application.ConfirmedChange.Save:
                    // No reset warning
                    if (SetupChangeWarningNeeded())
                    {
                        // A timed error message is shown (third argument 5), and the change is
                        // refused.
                        string message; message = model.Localization.GetString("GUI.Warning.NoChangeWhenUnsavedData");
                        model.ShowMessage(message, Application.PopUpSeverity.Error,5);

                        return false;
                    }
                    else if (model.CurrentProject != null)
                    {
                        if (change == Application.ConfirmedChange.Project ||
                            change == Application.ConfirmedChange.Template)
                        {
                            if (systemParameters["ProjectDirty"].ValueBoolean)
                            {
                                if (templateModel.CurrentProjectIsSaved)
                                {
                                    if (stateMachine.CurrentState == MeasurementStateMachine.States.Stored ||
                                        stateMachine.CurrentState == MeasurementStateMachine.States.Paused)
                                    {
                                        model.SaveProject(false);
                                    }
                                }
                            }
                        }

                    }

                    return true;

                // A long measurement takes precedence over unsaved data. Power-off is allowed only
                // when neither applies; CantStore false means there is data that could still be
                // stored.
                case Application.ConfirmedChange.PowerOff:
                    string message2 = null;

                    // No reset warning
                    if (HasBeenMeasuringForLongPeriod())
                    {
                        message2 = "GUI.Warning.NoPowerOffWhenMeasuring";
                    }
                    else if (CantStore == false)
                    {
                        message2 = "GUI.Warning.NoPowerOffWhenUnsavedData";
                    }
                    else
                    {
                        return true;
                    }

                    string message1 = model.Localization.GetString(message2);


                    model.ShowMessage(message1, Application.PopUpSeverity.Error);
                    return false;

                case Application.ConfirmedChange.DateTime:
                case Application.ConfirmedChange.TimeZone:
                    if (HasBeenMeasuringForLongPeriod())
                    {
                        string warningKey = "";

                        switch (change)
                        {
                            case Application.ConfirmedChange.DateTime: warningKey = "GUI.Warning.NoDateTimeChangeWhenMeasuring"; break;
                            case Application.ConfirmedChange.TimeZone: warningKey = "GUI.Warning.NoTimeZoneChangeWhenMeasuring"; break;
                        }

                        string warningText = model.Localization.GetString(warningKey);
                        model.ShowMessage(warningText, Application.PopUpSeverity.Error);
                        return false;
                    }

                    return true;

                // A timer-driven run is never auto-suspended; otherwise only Paused or Stored
                // allow it.
                case Application.ConfirmedChange.AutoSuspend:
                    if (autoStarter != null && autoStarter.RunByTimer)
                    {
                        return false;
                    }

                    return (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                                stateMachine.CurrentState == MeasurementStateMachine.States.Stored);
            }

            // Values not listed above are refused.
            return false;
        }

        /// <summary>
        /// Free bytes usable for measurement are the current free space minus a reserve. The
        /// reserve is 512,000 bytes, or 2,000,000 with sound on, doubled when starting, and raised
        /// to 5% of total space when that is larger; the total is divided by 100 before the
        /// multiply, so the remainder is dropped. For example, 10,000,000,000 total and 600,000,000
        /// free give a 500,000,000 reserve and 100,000,000 usable. A negative result or an
        /// IOException gives 0.
        /// </summary>
        protected override long AvailableDiskSpace(bool StartMeasurement)
        {
            long availableMeasurementSpace = 0;
            long requiredFreeSpace = 0;

            try
            {
                // by default, give it 2.0MB (1 min 20 sec of recording); also pads with 5% in case of configurations with small disk space
                model.SystemParameters["AvailableSpace"].ValueInt64 = model.CurrentDevice.AvailableSpace;
                // The raw free space is first published to AvailableSpace, before any reserve is
                // subtracted; the sound mode then picks the base reserve.
                if ((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    requiredFreeSpace = MINAVAILABLESPACEWITHSOUND;
                }
                else
                {
                    requiredFreeSpace = MINAVAILABLESPACE;
                }

                if (StartMeasurement)
                {
                    // A start needs twice the reserve: 1,024,000 or 4,000,000 bytes.
                    requiredFreeSpace *= 2;
                }

                // Get the amount of available space on disk.
                // That's most important here.
                long availableEntireSpace = model.CurrentDevice.AvailableSpace;
                // 5% of total space; a larger value replaces the fixed reserve.
                long dynamicMinSpace = model.CurrentDevice.TotalSpace / 100 * 5;

                if (dynamicMinSpace > requiredFreeSpace)
                {
                    requiredFreeSpace = dynamicMinSpace;
                }

                // Measurement space can become negative 
                availableMeasurementSpace = availableEntireSpace - requiredFreeSpace;

                // i.e. do not show negative values
                if (availableMeasurementSpace < 0)
                {
                    availableMeasurementSpace = 0;
                }
            }
            catch (System.IO.IOException)
            {
                availableMeasurementSpace = 0;
            }

            return availableMeasurementSpace;
        }

        /// <summary>
        /// True when a measurement with data would be lost. That is possible only while Paused or
        /// running. It is never true while waiting for the first trigger, or when paused in
        /// triggered mode before any trigger; otherwise it needs no calibration and an ElapsedTime
        /// of at least 1000, so 999 gives false. It also records wasRunning, all under Enter.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            bool WarningNeeded = false;

            Enter();

            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                            IsRunning())
            {
                // CurrentTrigger at 0 or below means no trigger has fired yet.
                if ((stateMachine.CurrentState == MeasurementStateMachine.States.WaitForTrigger &&
                    ((int)model.OutputParameters["CurrentTrigger"].ValueInt32 <= 0)) ||
                    (stateMachine.CurrentState == MeasurementStateMachine.States.Paused &&
                    Application.MeasMode.Triggered == (Application.MeasMode)model.SetupParameters["MeasurementMode"].Value &&
                    (int)model.OutputParameters["CurrentTrigger"].ValueInt32 <= 0))
                {
                    WarningNeeded = false;
                }
                else if ((!calibration.CalibrationActive) && (fftDisplayBuffer.ElapsedTime >= 1000))
                {
                    WarningNeeded = true;
                }
            }

            // wasRunning is updated on every call, whatever the result.
            if (IsRunning())
            {
                wasRunning = true;
            }
            else
            {
                wasRunning = false;
            }

            Leave();


            return WarningNeeded;
        }
        // Method used as a workaround to set intial Y axis values. 
        // Input(s)        : parameters name and value  
        // Output(s)      : void
        public override void OnIntParameterChange(string parameterName, int parameterValue)
        {
            // Maps a display-side name to its setup parameter; unknown names are ignored. The same
            // pattern is used for the double and bool variants below.
            switch (parameterName)
            {

                case "FFTYAxisScaleCounterName": model.SetupParameters["FFTYAxisScaleCounter"].SetValue(parameterValue); break;
                case "FFTYAxisZoomInCounterName": model.SetupParameters["FFTYAxisZoominCounter"].SetValue(parameterValue); break;
                case "FFTYAxisLinLogName": model.SetupParameters["IsFFTYAxisLinear"].SetValue(parameterValue); break;

            }

        }

        // Method used as a workaround to set intial Y axis values. 
        // Input(s)        : parameters name and value  
        // Output(s)      : void
        public override void OnDoubleParameterChange(string parameterName, double parameterValue)
        {
            // The max and min y values are stored as values shared by both graphs.
            switch (parameterName)
            {

                case "FFTYAxisMaxValName": model.SetupParameters["YAxisMaxValueOfBothGraphs"].SetValue((double)parameterValue); break;
                case "FFTYAxisMinValName": model.SetupParameters["YAxisMinValueOfBothGraphs"].SetValue((double)parameterValue); break;

            }
        }

        // Method used as a workaround to set intial Y axis values. 
        // Input(s)        : parameters name and value  
        // Output(s)      : void
        public override void OnBoolParameterChange(string parameterName, bool parameterValue)
        {
            // Auto-zoom, auto-scale and log x-axis flags each go to their own setup parameter.
            switch (parameterName)
            {

                case "FFTYAxisAutoZoomedName": model.SetupParameters["FFTYAxisAutoZoomed"].SetValue(parameterValue); break;
                case "FFTYAxisAutoScaledName": model.SetupParameters["FFTYAxisAutoScaled"].SetValue(parameterValue); break;
                case "IsFFTXAxisLogName": model.SetupParameters["IsFFTXAxisLog"].SetValue(parameterValue); break;

            }

        }
        /*
		* Method Name: MeasurementMachineAfterChangeHandler()
		* Input Parameters            : Sender, Event Arguments
		* Output Parameters           : Void
		* Description:Updation of Measurement State...Paused/Stopped/Running etc for instrument
		*/
        protected override void MeasurementMachineAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Mirrors the measurement state into MeasState and into the current user's
            // LastMeasState, folding internal states into the states the application shows.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Part is tested as a flag set: only changes that include a value change go on.
            if ((ParameterChange.Value & eventArgs.Part) == 0)
            {
                return;
            }

            // Without measurement support, MeasState is not updated.
            if (measurementsSupported)
            {
                // "outputParameters["MeasState"]" updated for Online ImagicA 

                switch ((MeasurementStateMachine.States)parameter.Value)
                {
                    // Transient states leave MeasState unchanged.
                    case MeasurementStateMachine.States.ptReached:
                    case MeasurementStateMachine.States.Escape:
                    case MeasurementStateMachine.States.Buildup:
                        break;

                    // Same as Halted
                    case MeasurementStateMachine.States.Error:
                        // Error reports Stopped, like Halted; every case writes the same value to
                        // the user's LastMeasState.
                        outputParameters["MeasState"].Value = Application.States.Stopped;
                        model.CurrentUser.LastMeasState = Application.States.Stopped;
                        break;

                    case MeasurementStateMachine.States.Halted:
                        outputParameters["MeasState"].Value = Application.States.Stopped;
                        model.CurrentUser.LastMeasState = Application.States.Stopped;
                        break;

                    case MeasurementStateMachine.States.Paused:
                    case MeasurementStateMachine.States.wfstore:
                        // A paused measurement with data reports Paused; one with no elapsed time
                        // reports Stopped, as idle.
                        if (fftDisplayBuffer.ElapsedTime == 0)
                        {
                            // A pause with zero elapsed time reports Stopped, as idle; with data
                            // it reports Paused.
                            outputParameters["MeasState"].Value = Application.States.Stopped;
                            model.CurrentUser.LastMeasState = Application.States.Stopped;
                        }
                        else
                        {
                            outputParameters["MeasState"].Value = Application.States.Paused;
                            model.CurrentUser.LastMeasState = Application.States.Paused;
                        }

                        break;

                    case MeasurementStateMachine.States.Running:
                        outputParameters["MeasState"].Value = Application.States.Running;
                        model.CurrentUser.LastMeasState = Application.States.Running;
                        break;

                    case MeasurementStateMachine.States.Stored:
                        outputParameters["MeasState"].Value = Application.States.Stopped; //continue button need change to pause button ..
                        model.CurrentUser.LastMeasState = Application.States.Stopped;
                        break;

                    case MeasurementStateMachine.States.WaitForTrigger:
                        outputParameters["MeasState"].Value = Application.States.WaitForTrigger;
                        model.CurrentUser.LastMeasState = Application.States.WaitForTrigger;
                        break;
                }
            }
        }

        /// <summary>
        /// True when there is nothing to store: during calibration, or when the measurement is
        /// neither running nor paused with elapsed time. Leave runs in finally, also after the
        /// early return.
        /// </summary>
        public override bool CantStore
        {
            get
            {
                bool result;

                Enter();

                try
                {
                    if (calibration.CalibrationActive)
                    {
                        return true;
                    }

                    // Paused with data, or running, means data could still be stored.
                    if ((stateMachine.CurrentState == MeasurementStateMachine.States.Paused &&
                                        fftDisplayBuffer.ElapsedTime != 0) ||
                                        IsRunning())
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
                finally
                {
                    Leave();
                }

                return result;
            }
        }

        /// <summary>
        /// Ignored during calibration; otherwise tells the state machine that data has been stored.
        /// </summary>
        public override void DataStored()
        {
            Enter();

            if (calibration.CalibrationActive)
            {
                Leave();
                return; // apply nothing during calibration
            }

            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.HasStoredData);
            Leave();
        }

        /// <summary>
        /// Counterpart of DataStored for data that was not stored, with the same calibration guard.
        /// </summary>
        public override void DataNotStored()
        {
            Enter();

            if (calibration.CalibrationActive)
            {
                Leave();
                return; // apply nothing during calibration
            }

            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.HasNotStoredData);
            Leave();
        }

        /// <summary>
        /// Sets Init. With suspend true it also freezes the FFT display buffer; false leaves the
        /// buffer's current state alone.
        /// </summary>
        public override void ReInitialize(bool suspend)
        {
            Init = true;
            if (suspend)//without this 'fftDisplayBuffer.SuspendUpdate' will not be true while recall in continuous mode
                fftDisplayBuffer.SuspendUpdate = suspend;
        }

        // Trigger Handling
        public override void EventVoltageLevel(bool level)
        {
            // Handled under Enter with Leave in finally, including the early return.
            Enter();

            try
            {
                // The listed Light instrument types ignore voltage-level events; all others act
                // only when the trigger source is VoltageLevel.
                switch (model.InstrumentType)
                {
                    // SN10
                    case InstrumentTypes.Type2250Light:
                    case InstrumentTypes.Type2250MatronLight:
                        return;

                    default: // SN9
                        if (TriggerInputType.VoltageLevel == triggerInputSource)
                        {
                            // A running measurement with auto-save on is saved instead of paused;
                            // in every other case the event toggles pause/continue.
                            if (Application.States.Running == (Application.States)model.OutputParameters["MeasState"].Value &&
                                model.SetupParameters["AutoSaveMeasurement"] != null && (Application.AutoSaveMeasurement)model.SetupParameters["AutoSaveMeasurement"].Value == Application.AutoSaveMeasurement.On)
                            {
                                model.Commands["Save"].Execute(new object());
                            }
                            else
                            {
                                PauseContinue();
                            }
                        }

                        break;
                }
            }
            finally
            {
                Leave();
            }
        }

        public override void ResetVoltageLevelEvent()
        {
            // TryLeave receives TryEnter's result, so it only releases what TryEnter took.
            bool mustUnlock = TryEnter();
            voltageLevelEvent = true;
            TryLeave(mustUnlock);
        }

        public override void EventZH0666()
        {
            // Handled under Enter with Leave in finally.
            Enter();

            try
            {
                switch (model.InstrumentType)
                {
                    // SN10
                    case InstrumentTypes.Type2250Light:
                        // On that Light type, generations below 4 ignore the event; newer ones go
                        // to the general path through goto default.
                        if ((int)model.SlmGeneration < 4)
                        {
                            return;
                        }
                        goto default;

                    default: // SN9
                        if (triggerInputSource == Application.TriggerInputType.ZH0666 &&
                            DoZH0666Event)
                        {
                            // Each accepted event flips the ZH0666 state, whatever the save or
                            // pause result.
                            ZH0666On = !ZH0666On;

                            if (Application.States.Running == (Application.States)model.OutputParameters["MeasState"].Value &&
                                model.SetupParameters["AutoSaveMeasurement"] != null && (Application.AutoSaveMeasurement)model.SetupParameters["AutoSaveMeasurement"].Value == Application.AutoSaveMeasurement.On)
                            {
                                model.Commands["Save"].Execute(new object());
                            }
                            else
                            {
                                PauseContinue();
                            }

                            // still toggle Matron if the above is disturbed
                            if (frontend.Settings.MatronEnable)
                            {
                                // The LED follows the flipped state even when the save or pause
                                // above did not change the measurement.
                                frontend.Settings.MatronLed = ZH0666On;
                            }
                        }
                        break;
                }
            }
            finally
            {
                Leave();
            }
        }

        public override void ResetZH0666Event()
        {
            // Clears the ZH0666 state and switches the LED off when enabled, bracketed by
            // TryEnter/TryLeave.
            bool mustUnlock = TryEnter();
            ZH0666On = false;
            if (frontend.Settings.MatronEnable)
            {
                frontend.Settings.MatronLed = ZH0666On;
            }
            TryLeave(mustUnlock);
        }
        /*
		* Method Name: StartCalibration()
		* Input Parameters            : None
		* Output Parameters           : Void
		* Description:To start the Calibration
		*/
        public override void StartCalibration()
        {
            // Only from Paused or Stored, with no calibration running and ConfirmChange(Project)
            // agreeing. From any other state it clears the start flag, leaves and throws
            // InvalidOperationException.
            Enter();

            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                   stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                if (calibration.CalibrationActive ||
                        !ConfirmChange(Application.ConfirmedChange.Project))
                {
                    Leave();
                    return;  // don't accept the command
                }

                // perform 'Start', but set 'running' after startup, hence not calling 'PauseContinue'
                Application.ChannelUsed currentInput = (Application.ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                // Channel from ChannelUsed; BothChannels throws NotImplementedException while the
                // lock is held.
                TChannels channel = Hardware.TChannels.Ch1;
                switch (currentInput)
                {
                    case Application.ChannelUsed.Channel1:
                        channel = TChannels.Ch1;
                        break;

                    case Application.ChannelUsed.Channel2:
                        channel = TChannels.Ch2;
                        break;

                    case Application.ChannelUsed.BothChannels:
                        throw new NotImplementedException();
                }


                string channelName = Model.ChannelName(channel);

                // Post-processing is reset, and its input type and axes are set for the channel's
                // transducer, before calibration starts.
                postProcessing.ResetParameters();
                postProcessing.CalibrationActive = true;   // not effective in PostProcessing

                postProcessing.SuspendInputType = false;
                postProcessing.InputType = (TInput)model.GetCurrentTransducer(channel).Family;

                string transducerType = GetTypeOfTransducer(channel);
                UpdateSpectrumDisplayAndYaxisParameters(transducerType);

                templateModel.PostProcessingResumeUpdate(false);
                postProcessing.SuspendTransducerParameters = false;

                InputEnum currentInputSignal = (InputEnum)model.SetupParameters["Input" + channelName].Value;
                IParameter cCLDParam = systemParameters["TransducerIsCCLDPowered" + channelName];
                bool currentCCLD = cCLDParam.ValueBoolean;

                // Only a CCLD-powered transducer on the top socket asks for confirmation. Cancel
                // returns before any calibration flag is set.
                switch (currentInputSignal)
                {
                    case InputEnum.TopSocket:
                        {
                            // if the transducer is CCLD powered, display a warning message
                            if (currentCCLD)
                            {
                                PopUpAnswer result = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCalibration"),
                                                                     Application.PopUpButtons.OkAndCancel,
                                                                     Application.PopUpSeverity.Error);

                                if (result == Application.PopUpAnswer.Cancel)
                                {
                                    Leave();
                                    return;
                                }
                            }
                        }
                        break;
                }

                // The flags are raised before the transitions. StopCalibration returns early while
                // startCalibrationInProgress is set.
                calibration.CalibrationActive = true;
                fftDisplayBuffer.CalibrationActive = true;                      // start processing
                startCalibrationInProgress = true;

                // needs active wrapper for proper operation
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);   // not calling 'PauseContinue' since it 'starts'
                ((Application.SettingsFFT)frontend.Settings).FFTEnabled = false;                           // disable FFT

                // LCZF is marked undefined when calibration starts and again when it stops.
                outputParameters["LCZF"].Undefined = true;

                // preparing for internal calibration signal
                frontend.Settings.DoInternalCalibration();
                // The calibration signal is switched on after the frontend has been prepared for
                // internal calibration.
                frontend.Settings.CalibrationSignal = true;
                // Init is held true while CalibrationSettings(true) saves and changes the setup.
                Init = true;
                calibration.TransducerFamily = (Hardware.FamilyEnum)model.GetCurrentTransducer(channel).Family;
                CalibrationSettings(true);
                Init = false;

                // and start
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);   // request measurement state 'running'
                // Start and then StartAfterInternalCalib, two transitions in this order.
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.StartAfterInternalCalib);
                // The lock is released before display updates resume, then taken again only to
                // clear the in-progress flag.
                Leave();

                fftDisplayBuffer.SuspendUpdate = false;

                Enter();
                startCalibrationInProgress = false;
                Leave();

                return;
            }

            startCalibrationInProgress = false;
            Leave();

            // Reached from any state other than Paused or Stored.
            throw new InvalidOperationException("MeasurementMachineFFT.StartCalibration - must be 'Paused' before starting Calibration");
        }
        /*
		* Method Name: StopCalibration()
		* Input Parameters            : None
		* Output Parameters           : Void
		* Description:To stop the calibration
		*/
        public override void StopCalibration()
        {
            // Returns at once when no calibration runs or a start or stop is already in progress.
            Enter();

            if (!calibration.CalibrationActive ||       // Calibration is not running already (STOPPED)
                        startCalibrationInProgress ||   // we are running in Measurement Start process
                        stopCalibrationInProgress)      // we are running in Measurement Stop process
            {
                Leave();
                return; // apply nothing during calibration
            }

            // Raised before any transition, so a nested StopCalibration returns early.
            stopCalibrationInProgress = true;

            // perform 'Stop'
            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);

            // turn off internal calibration signal, setup initial Settings
            Init = true;

            // Judges the result, asks the user and restores the saved setup, with Init true around
            // it.
            CalibrationSettings(false);

            Init = false;

            // The calibration signal goes off and FFT comes back on before the restart transition.
            frontend.Settings.CalibrationSignal = false;
            ((Application.SettingsFFT)frontend.Settings).FFTEnabled = true;

            // and restart 
            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);

            // LCZF is cleared again after the restart.
            outputParameters["LCZF"].Undefined = true;

            Leave();

            // The flags are cleared after Leave; stopCalibrationInProgress stays set until then.
            calibration.CalibrationActive = false;
            fftDisplayBuffer.CalibrationActive = false;                     // stop processing
            stopCalibrationInProgress = false;
            postProcessing.SuspendUpdate = false;

            postProcessing.CalibrationActive = false;       // not effective in PostProcessing
            return;
        }
        /*
        * Method Name: CalibrationSettings()
        * Input Parameters            : storeCurrentSetting(if it is true the current settings are stored)
        * Output Parameters           : Void
        * Description:TO set or reset the current calibration settings
        */
        protected void CalibrationSettings(bool storeCurrentSettings)
        {
            // With true, backs up the setup and switches it to calibration settings, then returns.
            // With false, judges the calibration result, lets the user accept it and restores
            // everything from the backups. BothChannels throws NotImplementedException.
            Application.ChannelUsed currentInput = (Application.ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
            TChannels channel = Hardware.TChannels.Ch1;
            switch (currentInput)
            {
                case Application.ChannelUsed.Channel1:
                    channel = TChannels.Ch1;
                    break;

                case Application.ChannelUsed.Channel2:
                    channel = TChannels.Ch2;
                    break;

                case Application.ChannelUsed.BothChannels:
                    throw new NotImplementedException();
            }

            string channelName = Model.ChannelName(channel);
            // Input selects the socket whose transducer is looked up; any input other than
            // TopSocket or Direct throws InvalidOperationException.
            inputSignal = (InputEnum)model.SetupParameters["Input" + channelName].Value;

            switch (inputSignal)
            {
                case InputEnum.TopSocket:
                    transducer = transducerDatabase.GetTopSocketTransducer(channel, false);
                    break;

                case InputEnum.Direct:
                    transducer = transducerDatabase.GetRearSocketTransducer(channel, false);
                    break;

                default:
                    throw new InvalidOperationException(string.Format("MeasurementMachineFFT.CalibrationSettings - unknown 'Input' value: {0}", inputSignal.ToString()));
            }

            // do we register a problem here?
            if (model.GetCurrentTransducer(channel) == null)
            {
                // A channel without a current transducer throws; the message names the looked-up
                // socket transducer's serial number.
                throw new InvalidOperationException(string.Format("MeasurementMachineFFT.CalibrationSettings - unknown transducer serial no: '{0}'", transducer.SerialNo));
            }

            // The socket transducer's history supplies the initial calibration checked in the
            // false branch.
            IPersistentDataCalibrationHistory calibrationHistory = transducer.CalibrationHistory;
            IPersistentDataCalibrator calibrator = transducerDatabase.CalibrationSetup.SelectedCalibrator(transducer);

            if (storeCurrentSettings)
            {
                // preparing measurement framework for calibration measurement and
                // setting up sound/vibration recording for a new calibration session
                oldBroadBandFreqWeightParameter = (Application.BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;
                // Backups are taken before anything changes. Of the family-specific types, only
                // the current transducer's one is saved.
                oldStopModeParameter = frontend.Settings.PresetTimeMode;
                oldSensitivityParameter = model.SetupParameters["Sensitivity" + channelName].ValueSingle;

                switch (model.GetCurrentTransducer(channel).Family)
                {
                    case Hardware.FamilyEnum.Accelerometer:
                        oldAccelerometerType = frontend.Settings.GetAccelerometerType(channel);
                        break;

                    case Hardware.FamilyEnum.Microphone:
                        oldMicrophoneType = frontend.Settings.GetMicrophoneType(channel);
                        break;
                        
                    default: /*do nothing*/ break; 
                }

                oldHighPassFilter = frontend.Settings.GetHighPassFilter(channel);
                oldSoundRecordingMode = (Application.SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value;

                // Sound recording is off for the calibration run.
                model.SetupParameters["SoundRecordingMode"].Value = Application.SoundRecordingMode.Off;

                // Top socket with the checked calibrator type: automatic calibration with A
                // weighting. A free-field microphone lowers the calibrator level by 0.15, so a
                // 94.00 reference becomes 93.85.
                if (inputSignal == InputEnum.TopSocket && calibrator.CalibratorType == PersistentDataCalibratorType.Type4231)
                {
                    calibration.FrequencyWeight = Application.FreqWeight.A;
                    model.SetupParameters["BroadBandFreqWeight"].Value = Application.BroadBandFreqWeight.AZ;     // 'A' -> 'z'
                    calibration.AutomaticCalibration = true;

                    if (model.GetCurrentTransducer(channel) is IPersistentDataMicrophoneTransducer &&
                            ((IPersistentDataMicrophoneTransducer)model.GetCurrentTransducer(channel)).IsFreeField)
                    {
                        calibration.CalibratorLevel = calibrator.ReferenceLevel - 0.15;
                    }
                    else
                    {
                        calibration.CalibratorLevel = calibrator.ReferenceLevel;
                    }
                }
                else if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    // Other microphones: manual calibration at the calibrator's reference level
                    // with A weighting.
                    calibration.AutomaticCalibration = false;
                    calibration.CalibratorLevel = calibrator.ReferenceLevel;
                    calibration.FrequencyWeight = Application.FreqWeight.A;
                    model.SetupParameters["BroadBandFreqWeight"].Value = Application.BroadBandFreqWeight.AZ;             // 'A' -> 'z'
                }
                else
                {
                    // Other families: Z weighting, AC broadband and the reference level converted
                    // from acceleration to dB.
                    calibration.FrequencyWeight = Application.FreqWeight.Z;
                    model.SetupParameters["BroadBandFreqWeight"].Value = Application.BroadBandFreqWeight.AC;
                    calibration.AutomaticCalibration = false;
                    calibration.CalibratorLevel = vibrationUnitConversionScaled.GetdBValueFromAcc(calibrator.ReferenceLevel);
                }

                // Preset time is turned off for the calibration run.
                frontend.Settings.PresetTimeMode = Hardware.TOnOff.EOff;

                // setting sensitivity value for the dB reference value in full scale mic/acc calibration
                model.SetupParameters["Sensitivity" + channelName].ValueSingle = (float)model.GetCurrentTransducer(channel).NominalSensitivity;

                // The expected dB value comes from the nominal sensitivity with the formulas of
                // SensitivityAfterChangeHandlerDerived: a nominal 50 on a microphone gives 60.00.
                // The family's type setting is set to Unknown.
                if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    frontend.Settings.SetMicrophoneType(channel, Application.MicrophoneType.Unknown);
                    calibration.CurrentSensitivity = (93.98 - 20 * System.Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity));
                }
                else
                {
                    if (Hardware.FamilyEnum.Accelerometer == model.GetCurrentTransducer(channel).Family)
                    {
                        frontend.Settings.SetAccelerometerType(channel, Application.AccelerometerType.Unknown);
                    }

                    calibration.CurrentSensitivity = 120 - 20 * System.Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity);
                }

                // High-pass at Hz5 for calibration; the state is set to internal calibration
                // before returning.
                frontend.Settings.SetHighPassFilter(channel, Hardware.THpfFrequency.Hz5);
                calibration.CurrentCalibrationState = Application.CalibrationState.InternalCalibration;
                return;
            }
            else
            {
                // get full scale calibration value from measurement framework and adjust channel parameters accordingly
                // closing sound input channels
                bool succeeded = true;

                // continue as appropriate
                // when the internal calibration process has been stopped, suppress any further calcucations
                // or interpretation
                if (calibration.CurrentCalibrationState != Application.CalibrationState.MeasurementDone &&
                        calibration.CurrentCalibrationState != Application.CalibrationState.LevelStableOutOfRange)
                {
                    // Stopped before a result exists: Stop transition with Init cleared, old
                    // sensitivity written to both the setup and LastCalibrationSensitivity, state
                    // Failed.
                    bool backupInit = Init;
                    Init = false;
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                    Init = backupInit;
                    succeeded = false;
                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = oldSensitivityParameter;
                    model.SetupParameters["Sensitivity" + channelName].ValueSingle = oldSensitivityParameter;
                    calibration.CalibrationSuccess = false;
                    calibration.CurrentCalibrationState = Application.CalibrationState.Failed;
                }
                else if (calibration.CurrentCalibrationState == Application.CalibrationState.LevelStableOutOfRange)  // protect for HW-calibration level over max limit
                {
                    // Stable level out of range: the old sensitivity is restored and the state is
                    // Failed. A warning is shown, with the range text only for microphones, then
                    // the Stop transition runs.
                    model.SetupParameters["Sensitivity" + channelName].ValueSingle = oldSensitivityParameter;
                    calibration.CalibrationSuccess = false;
                    calibration.CurrentCalibrationState = Application.CalibrationState.Failed;
                    succeeded = false;

                    string str = model.Localization.GetString("CalibrationState.Enum.Failed");
                    str += ".\r\n";
                    if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                    {
                        str += model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");
                    }
                    model.QueryUser(str, Application.PopUpButtons.Ok, Application.PopUpSeverity.Warning);

                    bool backupInit = Init;
                    Init = false;
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                    Init = backupInit;
                }
                else if (calibrationHistory.InitialCalibration != null && inputSignal == InputEnum.TopSocket &&
                              calibrationHistory.InitialCalibration.Input == InputEnum.TopSocket &&
                                   model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                {
                    // Check against the first calibration, only for a microphone on the top socket
                    // whose initial calibration was also on the top socket. An initial sensitivity
                    // of 50 gives 60.00, so a result outside 58.50 to 61.50 fails and the old
                    // sensitivity is restored.
                    double initialSensitivity = calibrationHistory.InitialCalibration.Sensitivity;
                    initialSensitivity = 93.98 - 20 * System.Math.Log10(initialSensitivity);

                    // the values should be equal at this point: allowing a small margin
                    if (calibration.CalculatedSensitivity > initialSensitivity + 1.5 ||
                                calibration.CalculatedSensitivity < initialSensitivity - 1.5)
                    {
                        model.SetupParameters["Sensitivity" + channelName].ValueSingle = oldSensitivityParameter;
                        calibration.CalibrationSuccess = false;
                        calibration.CurrentCalibrationState = Application.CalibrationState.Failed;
                        succeeded = false;

                        string str = model.Localization.GetString("CalibrationState.Enum.Failed");
                        str += ".\r\n";
                        str += model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");

                        model.QueryUser(str, Application.PopUpButtons.Ok, Application.PopUpSeverity.Warning);

                        bool backupInit = Init;
                        Init = false;
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                        Init = backupInit;
                    }
                }

                // ask context questions: 'If succeeded'
                if (succeeded)
                {
                    // A successful measurement shows the new sensitivity and its deviation, and
                    // lets the user accept it.
                    IParameter parameter = model.SystemParameters["CalibrationDeviationFromInitial" + channelName];
                    // The unit text gets a leading space, or is empty when the parameter has no
                    // output unit or text.
                    string deviationUnit = (parameter.UnitOutput != null && parameter.UnitOutput.UnitText != null) ?
                                        " " + parameter.UnitOutput.UnitText : "";

                    IParameter parameter2 = model.SystemParameters["CalibrationSensitivity" + channelName];
                    string sensitivityUnit = (parameter2.UnitOutput != null && parameter2.UnitOutput.UnitText != null) ?
                                        " " + parameter2.UnitOutput.UnitText : "";

                    string question = string.Empty;
                    float newSensitivity = 0;

                    // A temporary parameter used only to format the new sensitivity in the unit of
                    // CalibrationSensitivity.
                    IParameter sensitivityParameter = ParameterFactory.CreateScalarParameter("Sensitivity", ParameterDataType.Single);
                    sensitivityParameter.Unit = parameter2.Unit;
                    sensitivityParameter.UnitOutput = parameter2.UnitOutput;

                    // Inverse of the dB formula: a calculated 60.00 for a microphone gives
                    // 10^((93.98-60.00)/20) = 50.0.
                    if (model.GetCurrentTransducer(channel).Family == Hardware.FamilyEnum.Microphone)
                    {
                        newSensitivity = (float)System.Math.Pow(10, (93.98 - calibration.CalculatedSensitivity) / 20);
                    }
                    else
                    {
                        newSensitivity = (float)System.Math.Pow(10, (120 - calibration.CalculatedSensitivity) / 20);
                    }

                    sensitivityParameter.SetValue(newSensitivity);

                    // The sensitivity is formatted with the invariant culture, the deviation with
                    // the thread's culture.
                    question = string.Format(CultureInfo.InvariantCulture, model.Localization.GetString("GUI.Calibration.NewSensitivity"), sensitivityParameter.Text("f2"));
                    question += sensitivityUnit + "\r\n";

                    double deviation = 0;
                    // Deviation in dB from the sensitivity before calibration: 51 against 50 gives
                    // 20*log10(1.02) = 0.17.
                    deviation = 20 * System.Math.Log10(newSensitivity / oldSensitivityParameter);
                    question += string.Format(XThread.CurrentThread.CurrentCulture, model.Localization.GetString("GUI.Calibration.Deviation"), deviation);
                    question += deviationUnit + "\r\n\r\n";
                    question += model.Localization.GetString("GUI.Calibration.AcceptCalibration");

                    // The new value is in effect while the user decides; No writes the old value
                    // back.
                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = newSensitivity;
                    model.SetupParameters["Sensitivity" + channelName].ValueSingle = newSensitivity;

                    PopUpAnswer result = model.QueryUser(question, Application.PopUpButtons.YesAndNo, Application.PopUpSeverity.Information);

                    // The Stop transition runs after the answer and before the accepted or
                    // rejected value is finalised.
                    bool backupInit = Init;
                    Init = false;
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                    Init = backupInit;

                    if (result == Application.PopUpAnswer.Yes)
                    {
                        model.SetupParameters["Sensitivity" + channelName].ValueSingle = newSensitivity;
                        calibration.CalibrationSuccess = true;
                        calibration.CurrentCalibrationState = Application.CalibrationState.Success;
                    }
                    else
                    {
                        model.SetupParameters["Sensitivity" + channelName].ValueSingle = oldSensitivityParameter;
                        calibration.CalibrationSuccess = false;
                        calibration.CurrentCalibrationState = Application.CalibrationState.UserReject;
                    }
                }
            }

            // Shared restore for every false-path outcome: post-processing resumes, and weighting,
            // preset mode, family type, high-pass and sound mode return to their backups.
            postProcessing.SuspendUpdate = false;

            model.SetupParameters["BroadBandFreqWeight"].Value = oldBroadBandFreqWeightParameter;
            frontend.Settings.PresetTimeMode = oldStopModeParameter;

            switch (model.GetCurrentTransducer(channel).Family)
            {
                case Hardware.FamilyEnum.Accelerometer:
                    frontend.Settings.SetAccelerometerType(channel, oldAccelerometerType);
                    break;

                case Hardware.FamilyEnum.Microphone:
                    frontend.Settings.SetMicrophoneType(channel, oldMicrophoneType);
                    break;
                    
                default: /*do nothing*/ break; 
            }

            frontend.Settings.SetHighPassFilter(channel, oldHighPassFilter);
            model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;
        }

        /// <summary>
        /// After the base creates the outputs, the fast display buffer gets fastMeasurementOutputs
        /// once it exists; before Initialize creates it, the field is null and is skipped.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            base.CreateSetMeasurementOutputs(measurementsSupported);

            if(fastDisplayBuffer !=null)
                fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
        }

        #endregion Inherited from MeasurementMachine

        #region Setup parameters updates

        /// <summary>
        /// Treats a trigger type change as a project change. Refusal fails the change; otherwise
        /// ActionsBeforeChange runs before the value is taken.
        /// </summary>
        private void TriggerTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }
        }

        /// <summary>
        /// Replays TriggerTypeAfterChangeHandler with a synthetic Value event while Init is true,
        /// then restores the caller's Init.
        /// </summary>
        protected internal override void UpdateMeasurementModeParameters()
        {
            bool init = Init;
            Init = true;

            ParameterEventArgs eventArgs =
                    new ParameterEventArgs(ParameterChange.Value);

            TriggerTypeAfterChangeHandler(setupParameters["TriggerType"], eventArgs);

            Init = init;
        }

        /// <summary>
        /// The same replay for trigger type and then tacho, in that order.
        /// </summary>
        private void UpdateTachoTriggerParameters()
        {
            bool init = Init;
            Init = true;

            ParameterEventArgs eventArgs =
                new ParameterEventArgs(ParameterChange.Value);

            TriggerTypeAfterChangeHandler(setupParameters["TriggerType"], eventArgs);
            TachoEnableDisableAfterChangeHandler(setupParameters["Tacho"], eventArgs);

            Init = init;
        }

        /// <summary>
        /// Stores the trigger source. ZH0666 and VoltageLevel force Tacho On and TriggerType
        /// Internal and restart the trigger input; VoltageAt replays the trigger and tacho
        /// handlers.
        /// </summary>
        protected override void TriggerInputTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    triggerInputSource = (Application.TriggerInputType)parameter.Value;

                    if (measurementsSupported)
                    {
                        switch (triggerInputSource)
                        {
                            case Application.TriggerInputType.ZH0666:
                            case Application.TriggerInputType.VoltageLevel:
                                // Init is cleared for these two assignments and restored
                                // afterwards.
                                bool init = Init;
                                Init = false;

                                // Transfer setup parameter values with disabling Event Handling/Change Notification
                                setupParameters["Tacho"].Value = Application.TachoEnable.On;
                                // Setting Tacho first means the tacho handler runs before the
                                // trigger type one.
                                setupParameters["TriggerType"].Value = Application.TriggerType.Internal;
                                Init = init;

                                // Stop+Start framework trigger input source e.g. generator/hardware to update other related params
                                StartStopTriggerInput(true);
                                break;

                            case Application.TriggerInputType.VoltageAt:
                                // To Update-Parameters:
                                // Delay/ Hysteresis/ HoldOff/ Slope/ ExternalLevel/ PullUpOrDown/ LRPM/ IRPM
                                UpdateTachoTriggerParameters();
                                break;
                        }
                    }

                    // The measurement control refresh and change marking run for every source.
                    measurementControl.Update();

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Unit:
                    SetupParameterChanged(true);
                    break;
            }
        }

        // Update Internal Trigger:Delay,HoldOffTime and Level
        // Effect in Multiple Measurement Mode
        private void UpdateInternalTriggerParameters()
        {
            // Replays the delay, hold-off and level handlers under Init true;
            // LevelAfterChangeHandler then skips ActionsAfterChange.
            bool init = Init;
            Init = true;

            ParameterEventArgs eventArgs =
                new ParameterEventArgs(ParameterChange.Value);

            DelayAfterChangeHandler(setupParameters["Delay"], eventArgs);
            HoldOffTimeAfterChangeHandler(setupParameters["HoldOffTime"], eventArgs);
            LevelAfterChangeHandler(setupParameters["Level"], eventArgs);

            Init = init;
        }

        /// <summary>
        /// Enables the frontend tacho flag, then replays the six external-trigger handlers under
        /// Init true, in the same sequence as UpdateTachoParameters.
        /// </summary>
        private void UpdateExternalTriggerParameters()
        {
            bool init = Init;
            Init = true;

            ParameterEventArgs eventArgs =
                new ParameterEventArgs(ParameterChange.Value);

            ((Application.SettingsFFT)this.frontend.Settings).TachoEnableDisable = true;
            DelayAfterChangeHandler(setupParameters["Delay"], eventArgs);
            HoldOffTimeAfterChangeHandler(setupParameters["HoldOffTime"], eventArgs);
            ExternalLevelAfterChangeHandler(setupParameters["ExternalLevel"], eventArgs);
            HysterisisAfterChangeHandler(setupParameters["Hysterisis"], eventArgs);
            SlopeAfterChangeHandler(setupParameters["Slope"], eventArgs);
            TachoPullUpEnableDisableAfterChangeHandler(setupParameters["PullUp"], eventArgs);

            Init = init;
        }

        /// <summary>
        /// Pushes the trigger type to the frontend as its integer value, since GetHashCode of an
        /// int-based enum returns that value. Only for VoltageAt in triggered mode, it then
        /// refreshes internal or external trigger parameters and picks the sound channel mode.
        /// </summary>
        private void TriggerTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    Application.TriggerType triggerType = (Application.TriggerType)parameter.Value;

                    // store parameter to the framework
                    ((Application.SettingsFFT)frontend.Settings).TriggerType = (short)triggerType.GetHashCode();

                    // level, externalLevel, tacho, pullUp and hysterisis are looked up here; the
                    // branches below read setupParameters directly.
                    IParameter level = model.SetupParameters["Level"];
                    IParameter externalLevel = model.SetupParameters["ExternalLevel"];
                    IParameter tacho = model.SetupParameters["Tacho"];
                    IParameter pullUp = model.SetupParameters["PullUp"];
                    IParameter hysterisis = setupParameters["Hysterisis"];

                    // The post-processing unit is refreshed before any trigger parameter is
                    // replayed.
                    postProcessing.UpdateUnit();

                    if (measurementsSupported && Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        if (Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value)
                        {
                            // Internal trigger: delay, hold-off and level are replayed and the
                            // sound channel mode is SQ0.
                            if (triggerType.Equals(Application.TriggerType.Internal))
                            {
                                UpdateInternalTriggerParameters();
                                soundRecordingBlock.ChannelMode = "SQ0";
                            }
                            else
                            {
                                // SQ4 is used only for 48 kHz sampling with an external trigger in
                                // triggered mode; every other combination uses SQ0. The mode is
                                // chosen before the external parameters are replayed.
                                if ((Application.SoundSampleFrequency)setupParameters["SoundSampleFrequency"].Value == Application.SoundSampleFrequency.SF48kHz
                                   && (Application.TriggerType)setupParameters["TriggerType"].Value == Application.TriggerType.External
                                   && (Application.MeasMode)setupParameters["MeasurementMode"].Value == Application.MeasMode.Triggered)
                                {
                                    soundRecordingBlock.ChannelMode = "SQ4";
                                }
                                else
                                {
                                    soundRecordingBlock.ChannelMode = "SQ0";
                                }
                                UpdateExternalTriggerParameters();
                            }
                        }
                        else
                        {
                            soundRecordingBlock.ChannelMode = "SQ0";
                        }
                    }
                    
                    // Matron support is copied before measurementControl.Update.
                    if (measurementsSupported)
                    {
                        measurementControl.isMatronSupported = ((Application.SettingsFFT)frontend.Settings).MatronSupported;
                    }
                    measurementControl.Update();
                    ActionsAfterChange();
                    SetupParameterChanged(true);

                    break;
            }
        }

        /// <summary>
        /// Treats a tacho change as a project change: refusal fails it, and approval runs
        /// ActionsBeforeChange.
        /// </summary>
        private void TachoEnableDisableBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }

        }
        
        /// <summary>
        /// Identical sequence to UpdateExternalTriggerParameters.
        /// </summary>
        private void UpdateTachoParameters()
        {
            bool init = Init;
            Init = true;

            ParameterEventArgs eventArgs =
                new ParameterEventArgs(ParameterChange.Value);

            ((Application.SettingsFFT)this.frontend.Settings).TachoEnableDisable = true;
            DelayAfterChangeHandler(setupParameters["Delay"], eventArgs);
            HoldOffTimeAfterChangeHandler(setupParameters["HoldOffTime"], eventArgs);
            ExternalLevelAfterChangeHandler(setupParameters["ExternalLevel"], eventArgs);
            HysterisisAfterChangeHandler(setupParameters["Hysterisis"], eventArgs);
            SlopeAfterChangeHandler(setupParameters["Slope"], eventArgs);
            TachoPullUpEnableDisableAfterChangeHandler(setupParameters["PullUp"], eventArgs);

            Init = init;
        }

        /// <summary>
        /// Tacho On clears both RPM outputs to Double.MinValue and disables GearRatio; with
        /// VoltageAt in manual mode or internal trigger, the frontend tacho flag is set false.
        /// Tacho Off with VoltageAt replays the tacho parameters, enables GearRatio and recomputes
        /// LRPM and IRPM.
        /// </summary>
        private void TachoEnableDisableAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    IParameter triggerType = model.SetupParameters["TriggerType"];
                    IParameter pullUp = model.SetupParameters["PullUp"];

                    // Double.MinValue is written to both RPM outputs when tacho is switched on.
                    if ((Application.TachoEnable)parameter.Value == Application.TachoEnable.On)
                    {
                        model.OutputParameters["Proc_LRPM"].SetValue(Double.MinValue);
                        model.OutputParameters["Proc_IRPM"].SetValue(Double.MinValue);

                        if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                        {
                            // The frontend flag is cleared only for VoltageAt in manual mode or
                            // with an internal trigger.
                            if ((Application.MeasMode)setupParameters["MeasurementMode"].Value == Application.MeasMode.Manual ||
                                (Application.TriggerType)triggerType.Value == Application.TriggerType.Internal)
                            {
                                if (measurementsSupported)
                                {
                                    ((Application.SettingsFFT)frontend.Settings).TachoEnableDisable = false;
                                }
                            }
                        }

                        model.SetupParameters["GearRatio"].Enabled = false;
                    }
                    else if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        // TachoEnableDisableAfterChangeHandler will call TachoPullUpEnableDisableAfterChangeHandler and this handler will eventually call 
                        // ProcessLRPM() if task is enabled. LRPM is calculated from last IRPM.
                        if (measurementsSupported)
                        {
                            UpdateTachoParameters();
                        }

                        // GearRatio is enabled before LRPM and IRPM are recomputed.
                        model.SetupParameters["GearRatio"].Enabled = true;

                        ProcessLRPM();

                        model.OutputParameters["Proc_IRPM"].SetValue(ProcessIRPM(model.OutputParameters["Raw_IRPM"].ValueDouble));        // must be run after 'gearRatio' handling
                    }

                    if (measurementsSupported)
                    {
                        measurementControl.isMatronSupported = ((Application.SettingsFFT)frontend.Settings).MatronSupported;
                    }
                    measurementControl.Update();
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }



        /// <summary>
        /// A zero or negative ratio is refused with an error for every instrument. A positive one
        /// is confirmed as a project change only with measurement support, and is otherwise
        /// accepted directly; for example, 0 is refused and 2.5 goes to confirmation.
        /// </summary>
        private void GearRatioBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    float gearRatio;
                    // NewValue is unboxed as float; a value boxed as another type throws
                    // InvalidCastException.
                    gearRatio = (float)eventArgs.NewValue;
                    if (gearRatio <= 0)
                    {
                        string message = model.Localization.GetString("GUI.Warning.InvalidGearRatio");
                        model.QueryUser(message, Application.PopUpButtons.Ok, Application.PopUpSeverity.Error);
                        eventArgs.Fail = true;    // fail param change
                    }
                    else if (measurementsSupported)
                    {
                        if (ConfirmChange(Application.ConfirmedChange.Project))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;    // fail param change
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// A gear-ratio change only runs the follow-up actions and marks the setup changed.
        /// </summary>
        private void GearRatioAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }


        /// <summary>
        /// Treats a slope change as a project change, failing it on refusal.
        /// </summary>
        private void SlopeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }
        }

        /// <summary>
        /// The slope reaches the frontend only for VoltageAt, and then only in triggered mode with
        /// an external trigger or when tacho is off. The follow-up actions run in every case.
        /// </summary>
        private void SlopeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        if ((Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value &&
                            Application.TriggerType.External == (Application.TriggerType)setupParameters["TriggerType"].Value) ||
                            Application.TachoEnable.Off == (Application.TachoEnable)setupParameters["Tacho"].Value)
                        {
                            if (measurementsSupported)
                            {
                                // The enum's integer value is stored as short.
                                Application.Slope slope = (Application.Slope)parameter.Value;

                                ((Application.SettingsFFT)frontend.Settings).Slope = (short)slope.GetHashCode();
                            }
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

       
        // Method to handle Before Change event of TimeSpan type parameters used in Measurement Machine. 
        // Prevents parameter changes while monitoring.
        protected override void DelayBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // The delay change is confirmed as a project change; refusal fails it.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }
        }

        // Method to handle After Change event of TimeSpan type parameters used in Measurement Machine. 
        protected override void DelayAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Applied to the frontend only for VoltageAt when tacho is off or the mode is
            // triggered; UpdateDelayValue does the conversion.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        if (Application.TachoEnable.Off == (Application.TachoEnable)setupParameters["Tacho"].Value ||
                            Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value)
                        {
                            UpdateDelayValue(parameter);
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Unlike the other before handlers, confirmation is skipped while Init is set, so
        /// assignments made under Init are never refused here. ExternalLevel shares this handler.
        /// </summary>
        private void LevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    // Outside Init, the level change is confirmed as a project change and failed
                    // on refusal.
                    if (!Init)
                    {
                        if (ConfirmChange(Application.ConfirmedChange.Project))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;    // fail param change
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The internal trigger level reaches the frontend only for VoltageAt, internal trigger,
        /// triggered mode and measurement support.
        /// </summary>
        private void LevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // skip tacho handling though
                    IParameter triggerType = model.SetupParameters["TriggerType"];

                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value &&
                         Application.TriggerType.Internal == (Application.TriggerType)triggerType.Value &&
                         Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value &&
                         measurementsSupported)
                    {
                        ((Application.SettingsFFT)frontend.Settings).InternalTriggerLevel = (float)parameter.ValueDouble;
                    }

                    // Under Init, ActionsAfterChange is skipped, but the setup is still marked
                    // changed.
                    if (!Init)
                    {
                        ActionsAfterChange();
                    }

                    SetupParameterChanged(true);
                    break;
            }
        }
        /* Method ExternalLevelAfterChangeHandler() :helps to validate external
         * trigger range, to correctly display the entered value  
         * and set the correct value back to the instrument
         */
        private void ExternalLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Validates and rounds the external trigger level, clamps it to plus or minus 20 and
            // sends it to the frontend when applicable.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    double extlevel = 0;
                    // skip tacho handling though
                    IParameter triggerType = model.SetupParameters["TriggerType"];

                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        // && binds tighter than ||, so this reads as (triggered and external) or
                        // tacho off, the same test other handlers write with parentheses.
                        if (Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value &&
                            Application.TriggerType.External == (Application.TriggerType)triggerType.Value ||
                            Application.TachoEnable.Off == (Application.TachoEnable)setupParameters["Tacho"].Value)
                        {
                            // The raw value goes to externalTrigger, and extlevel is cut down to a
                            // 0.0125 step. For 1.31, 13100 % 125 = 100, i.e. 0.01, so about 1.30
                            // is sent. For negative values the remainder keeps the sign, so -1.31
                            // becomes -1.30 and values move toward zero.
                            extlevel = externalTrigger = (double)parameter.Value;
                            double remainder = (parameter.ValueDouble * 10000) % RESOLUTION_EXTERNALLEVEL;
                            //Getting the remainder based on with the user value should be rounded off
                            if (remainder != 0)
                            {
                                remainder = remainder / 10000;
                                extlevel = System.Math.Round((double)parameter.Value - remainder, 3);
                            }
                            // The limits are plus and minus 20. A clamped value is also written
                            // back to the parameter; a value that is only rounded is not.
                            if (extlevel < -20)
                            {
                                extlevel = -20;
                                parameter.SetValue(extlevel);

                            }
                            if (extlevel > 20)
                            {
                                extlevel = 20;
                                parameter.SetValue(extlevel);
                            }

                            if (measurementsSupported)
                            {
                                ((Application.SettingsFFT)frontend.Settings).ExternalTriggerLevel = (float)extlevel;
                            }


                            // Modified unit display(mV/V/dB) based on user input Value/Unit
                            if ((double)parameter.Value >= 1)
                            {
                                // At 1 or more the output unit becomes V; smaller values keep
                                // their current unit.
                                parameter.UnitOutput = ModelUnits.UnitV;
                            }
                        }
                    }

                    // Under Init only the change marking runs.
                    if (!Init)
                    {
                        ActionsAfterChange();
                    }

                    SetupParameterChanged(true);
                    break;
            }
        }

        /* Method HoldOffTimeBeforeChangeHandler() : helps to validate Holdofftime
         * range, to correctly display the entered value  
         * and set the correct value back to the instrument
         */
        protected override void HoldOffTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // The hold-off change is confirmed as a project change and failed on refusal.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }
        }

        // Method to handle After Change event of TimeSpan type parameters used in Measurement Machine. 
        protected override void HoldOffTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // Applied only for VoltageAt when tacho is off or the mode is triggered;
                    // UpdateHoldOffValue does the conversion.
                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        if (Application.TachoEnable.Off == (Application.TachoEnable)setupParameters["Tacho"].Value ||
                            Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value)
                        {
                            UpdateHoldOffValue(parameter);
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }


        private void HysterisisBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // The hysteresis change is confirmed as a project change and failed on refusal.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }
        }

        private void HysterisisAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        // Applied only for VoltageAt, in triggered mode with an external trigger
                        // or with tacho off; the follow-up actions run in every case.
                        if ((Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value &&
                             Application.TriggerType.External == (Application.TriggerType)setupParameters["TriggerType"].Value) ||
                            Application.TachoEnable.Off == (Application.TachoEnable)setupParameters["Tacho"].Value)
                        {
                            // A negative entry is first written back as 0.
                            if ((double)parameter.ValueDouble < 0)
                                parameter.SetValue(0.0);

                            hysterysisValue = (double)parameter.ValueDouble;
                            // Cut down to a 0.05 step: 0.37 gives 37 % 5 = 2, i.e. 0.02, so about
                            // 0.35 is sent while the parameter keeps 0.37.
                            double remainder = hysterysisValue * 100 % RESOLUTION_HYSTERISIS;

                            //Getting the remainder based on with the user value should be rounded off
                            if (remainder != 0)
                            {
                                remainder = remainder / 100;
                                hysterysisValue=System.Math.Round((double)hysterysisValue - remainder, 3);
                            }

                            // Above the 10 V limit, both the local value and the parameter are set
                            // to the limit.
                            if (hysterysisValue > MAX_HYSTERISIS || hysterysisValue < 0)
                            {
                                hysterysisValue = MAX_HYSTERISIS;
                                parameter.SetValue(MAX_HYSTERISIS);
                            }
                            

                            if (measurementsSupported)
                            {
                                ((Application.SettingsFFT)frontend.Settings).Hysterisis = (float)hysterysisValue;
                            }

                            // Modified unit display(mV/V/dB) based on user input Value/Unit
                            if ((double)parameter.Value >= 1)
                            {
                                parameter.UnitOutput = ModelUnits.UnitV;
                            }
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        private void TachoPullUpEnableDisableBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // The pull-up change is confirmed as a project change and failed on refusal.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }


            ParameterChange part = eventArgs.Part;
            switch (part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(Application.ConfirmedChange.Project))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;    // fail param change
                    }
                    break;
            }
        }

        private void TachoPullUpEnableDisableAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (Application.TriggerInputType.VoltageAt == (Application.TriggerInputType)setupParameters["TriggerInputType"].Value)
                    {
                        if ((Application.MeasMode.Triggered == (Application.MeasMode)setupParameters["MeasurementMode"].Value &&
                                    Application.TriggerType.External == (Application.TriggerType)setupParameters["TriggerType"].Value) ||
                            Application.TachoEnable.Off == (Application.TachoEnable)setupParameters["Tacho"].Value)
                        {
                            // Written only with measurement support and Matron support. The
                            // frontend flag is the inverse of the setup choice: PullUp On writes
                            // false.
                            if (measurementsSupported && frontend.Settings.MatronSupported)
                            {
                                if ((Application.TachoPullUp)parameter.Value == Application.TachoPullUp.On)
                                {
                                    ((Application.SettingsFFT)frontend.Settings).TachoPullUp = false;
                                }
                                else
                                {
                                    ((Application.SettingsFFT)frontend.Settings).TachoPullUp = true;
                                }
                            }
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        protected void ToneGainAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The gain goes straight to the tone generator level and is marked as a
                    // non-critical change; unit changes do nothing.
                    frontend.Settings.ToneGeneratorLevel = (float)parameter.Value;
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.Unit:
                    break;
            }
        }

        protected void ToneAtCursorStatusAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }


            // While a template is loading, the value is forced Off before the switch reads it.
            if (((FFTModel)this.templateModel).isTemplateLoading)
            {
                parameter.SetValue(Application.ToneAtCursorState.Off);
            }
            ParameterChange part = eventArgs.Part;
            // Apply parameter value to SLM Harware
            switch (part)
            {
                case ParameterChange.Value:

                    // Turning on re-applies the current Gain to the generator and routes the
                    // generator to the headphone; Off only removes the routing.
                    if ((Application.ToneAtCursorState)parameter.Value == Application.ToneAtCursorState.On)
                    {
                        frontend.Settings.ToneGeneratorLevel = (float)model.SetupParameters["Gain"].Value;
                        frontend.Settings.GeneratorSignalInHeadphone = true;

                    }
                    else
                    {
                        frontend.Settings.GeneratorSignalInHeadphone = false;


                    }

                    // The enable states are refreshed for both values.
                    toneAssessmentParamEnableDisable.Update();

                    SetupParameterNotCriticalChanged(true);

                    break;
            }
        }

        protected void ToneGeneratorFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The frequency goes straight to the generator without marking the setup
                    // changed.
                    frontend.Settings.GeneratorFrequency = (float)parameter.Value;
                    break;
            }
        }

        protected void ToneStandardAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            // Apply parameter value to SLM Harware
            switch (part)
            {
                case ParameterChange.Value:
                    // Tone detection is cleared, the standard is handed to post-processing and the
                    // assessment reruns.
                    model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;
                    postProcessing.Standard = (Application.ToneStandard)parameter.Value;
                    postProcessing.toneAssessmentPerformedOnGraph = 0; //initializing the Tone Assessment Performed reference to zero, so that the setup changes invokes a tone assessment. 
                    DoToneAssessment();
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        protected void ToneSeekCriterionAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;

            // Apply parameter value to SLM Harware
            switch (part)
            {
                case ParameterChange.Value:
                    // The same sequence as for the standard, without a post-processing field to
                    // update.
                    model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;
                    postProcessing.toneAssessmentPerformedOnGraph = 0; //initializing the Tone Assessment Performed reference to zero, so that the setup changes invokes a tone assessment. 
                    DoToneAssessment();
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        protected void ToneAssesmentStatusAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }


            TChannels channel;
            ParameterChange part = eventArgs.Part;
            // Apply parameter value to SLM Harware
            switch (part)
            {
                case ParameterChange.Value:
                    // Channel from ChannelUsed; BothChannels throws NotImplementedException.
                    channel = TChannels.Ch1;
                    switch ((Application.ChannelUsed)(int)model.SetupParameters["ChannelUsed"].Value)
                    {
                        case Application.ChannelUsed.Channel1:
                            channel = TChannels.Ch1;
                            break;

                        case Application.ChannelUsed.Channel2:
                            channel = TChannels.Ch2;
                            break;

                        case Application.ChannelUsed.BothChannels:
                            throw new NotImplementedException();
                    }
                    // For a transducer that is not a microphone the value is forced back to Off.
                    // For a microphone, the enable state is refreshed, the setup is marked, a
                    // detected tone is cleared and the assessment reruns.
                    if (model.GetCurrentTransducer(channel).Family != Hardware.FamilyEnum.Microphone)
                    {
                        parameter.SetValue(Application.ToneAssessmentState.Off);

                        toneAssessmentParamEnableDisable.Update();
                    }
                    else
                    {                       
                        toneAssessmentParamEnableDisable.Update();
                       
                        SetupParameterNotCriticalChanged(true);
                        
                        if ((bool)model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value)
                        {
                            model.OutputParameters[Application.BasicEnv.CommonParametersSupport.IsToneDetected].Value = false;
                        }
                        DoToneAssessment();
                    }

                    break;
            }
        }
        #endregion Setup parameters updates

        #region SoundRecording

        /// <summary>
        /// Cuts the sound-mode list down for FFT mode. Modes not removed here, such as Off, Manual
        /// and ToleranceExceedance used elsewhere in this class, stay in the list.
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter parameter = setupParameters["SoundRecordingMode"];
            ValueDomainListRecord record = null;

            // The Remove calls index by enum value into a list that shrinks as it goes. The list
            // order matches the enum, so the entries are removed from the highest position down
            // and earlier removals do not shift later indices.
            soundRecordingBlock.PostRecordingOffset = 1;

            //if ONLINEIMAGICA support is disabled then remove ONLINEIMAGICA option
            if (model.InstrumentType != InstrumentTypes.Type2270)
            {
                // ImageEvent is kept only for the one instrument type checked here.
                record = parameter.List[(int)SoundRecordingMode.ImageEvent];
                parameter.List.Remove(record);
            }

            record = parameter.List[(int)SoundRecordingMode.AllEvents];
            parameter.List.Remove(record);

            record = parameter.List[(int)SoundRecordingMode.Timer];
            parameter.List.Remove(record);

            record = parameter.List[(int)SoundRecordingMode.Level];
            parameter.List.Remove(record);

            record = parameter.List[(int)SoundRecordingMode.Exclude];
            parameter.List.Remove(record);

            record = parameter.List[(int)SoundRecordingMode.Automatic];
            parameter.List.Remove(record);
        }

        protected override void SoundRecordingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:

                    if (measurementsSupported)
                    {
                        bool backupInit = Init;
                        Init = true;

                        // With measurement support and under Init true, the recorder mode and the
                        // frontend sound switch follow the parameter: Off disables sound, and any
                        // other mode enables it.
                        actualRecordingMode = (Application.SoundRecordingMode)parameter.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;

                        switch (actualRecordingMode)
                        {
                            case Application.SoundRecordingMode.Off:
                                frontend.Settings.SoundEnable = Application.FrontendSettings.SoundRecording.Off;
                                break;
                            default:
                                frontend.Settings.SoundEnable = Application.FrontendSettings.SoundRecording.On;
                                break;
                        }

                        if (actualRecordingMode != Application.SoundRecordingMode.Off)
                        {
                            // For any mode other than Off, the pre-recording time is pushed
                            // through its handler with AlwaysUpdate set, and AlwaysUpdate is
                            // cleared again afterwards.
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;

                            // WORKAROUND to make sure that all pre-recording-samples
                            // are at least 15sec long to be stored in the WAV-buffers:
                            if (actualRecordingMode == Application.SoundRecordingMode.ToleranceExceedance)
                            {
                                // ToleranceExceedance fixes 1:50 of pre-recording and 2:00 of
                                // post-recording.
                                TimeSpan preTime = new TimeSpan(0, 1, 50);
                                TimeSpan postTime = new TimeSpan(0, 2, 0);
                                setupParameters["PreRecordingTime"].SetValue(preTime);
                                setupParameters["PostRecordingTime"].SetValue(postTime);
                            }
                            else
                            {
                                // Other modes re-assign the current value so its handler runs
                                // again.
                                setupParameters["PreRecordingTime"].Value = setupParameters["PreRecordingTime"].Value;
                            }
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;

                            // With LimitedRecordingTime On, the maximum time is pushed the same
                            // way; Off sets the recorder's maximum to 0 seconds; Undefined touches
                            // neither.
                            bool undefinedtest = setupParameters["LimitedRecordingTime"].Undefined;
                            if (!undefinedtest)
                            {
                                if ((Application.LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == Application.LimitedRecordingTimeType.On)
                                {
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = true;
                                    setupParameters["MaximumRecordingTime"].Value = setupParameters["MaximumRecordingTime"].Value;
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = false;
                                }
                                else
                                {
                                    if (soundRecordingBlock != null)
                                        soundRecordingBlock.MaximumRecordingSeconds = 0;
                                }
                            }
                        }

                        // Enable states are refreshed before Init is restored.
                        soundRecordingParamEnableDisable.Update();

                        Init = backupInit;
                    }

                    // Actions and change marking run with or without measurement support.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Unit:
                    SetupParameterChanged(true);
                    break;
            }
        }

        #endregion SoundRecording

        #region Load

        /// <summary>
        /// Sum of both display buffers' loads, or 0 until both exist.
        /// </summary>
        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                if (fftDisplayBuffer != null && fastDisplayBuffer != null)
                {
                    return fftDisplayBuffer.CpuInstantaneousLoad + fastDisplayBuffer.CpuInstantaneousLoad;
                }
                return 0f;
            }
        }

        /// <summary>
        /// The sound block's load, or 0 before it exists or after Dispose.
        /// </summary>
        public override float SoundCpuInstantaneousLoad
        {
            get
            {
                if (soundRecordingBlock != null)
                {
                    return soundRecordingBlock.CpuInstantaneousLoad;
                }
                return 0f;
            }
        }

        /// <summary>
        /// The frontend's load, or 0 without a frontend.
        /// </summary>
        public override float FrontendCpuInstantaneousLoad
        {
            get
            {
                if (frontend != null)
                {
                    return frontend.CpuInstantaneousLoad;
                }
                return 0f;
            }
        }
        #endregion
        /// <summary>
        /// Recomputes one tolerance window's result and then the overall result.
        /// </summary>
        private void TotalRMSAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            short winnumber;
            switch (part)
            {
                case ParameterChange.Value:
                    {
                        // The window number is the name after its first 9 characters, the length
                        // of TOTAL_RMS: TOTAL_RMS7 gives 7 and writes ToleranceResult7. A tail
                        // that is not a number makes short.Parse throw FormatException.
                        winnumber = short.Parse(parameter.Name.Substring(9));
                        model.OutputParameters["ToleranceResult" + winnumber].SetValue(postProcessing.CalculateToleranceResultForDeltaWindow(winnumber, parameter.ValueDouble));
                        // The overall result uses the running state and the first entry of the
                        // display buffer's latched tolerance result.
                        postProcessing.CalculateOverallAndPersistentResults(IsRunning(), fftDisplayBuffer.LatchedToleranceResultInput[0]);
                        break;
                    }
            }
        }
    }
}
