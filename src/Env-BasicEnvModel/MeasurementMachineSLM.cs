/*
 * Runs a sound level measurement on channel 1. It turns setup parameter changes into settings on
 * the frontend and on the analysis blocks, drives the measurement state machine, and publishes
 * state and feedback through output parameters. When measurements are supported, Initialize builds
 * the pipeline: it creates the display buffers and function blocks, wires them to the frontend
 * outputs and to each other, then hooks the setup parameter handlers and writes their defaults.
 * Before-change handlers stop the measurement through a shared refCount, and after-change handlers
 * restart it when the count returns to zero, unless Init is set. Each state machine transition
 * calls UpdateState, which pauses, starts, resets or stops the frontend and waits for sound
 * recording. Background loops poll the remaining time, the windscreen and CCLD state, and the
 * trigger input.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Configuration;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.BasicEnv.Hardware;
using IPersistentDataAnnotation = PRIROLOR.BasicEnv.Application.IPersistentDataAnnotation;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Most public operations take Enter before touching the state machine and Leave afterwards.
    /// While calibration is active, Store, BackErase, DataStored, DataNotStored and the transition
    /// in PauseContinue return without changing state, so a calibration cannot be interrupted by
    /// them.
    /// </summary>
    public class MeasurementMachineSLM : MeasurementMachineBase, IMeasurementMachine
    {
        #region Fields

        private const int MinAvailableSpace = 512000;
        private const int MinAvailableSpaceWithSound = 2000000;

        /// <summary>
        /// Created in the constructor, and only when measurements are supported. Its
        /// MeasurementControl event calls UpdateState for every transition. Members that read
        /// CurrentState directly need measurement support. IsRunning and Dispose are the members
        /// here that check it for null.
        /// </summary>
        protected MeasurementStateMachine stateMachine;
        /// <summary>
        /// Created by CreateSLMDisplayBuffers. The slow buffer's ElapsedTime is the test for an
        /// empty measurement throughout this class. Zero selects frontend Start rather than
        /// Continue, publishes a pause as Error, and allows noise post-processing to be reset on a
        /// pause. A value of at least 1000 makes setup changes, power off and date changes need a
        /// warning.
        /// </summary>
        protected DisplayBufferBase slowDisplayBuffer;
        protected DisplayBufferBase fastDisplayBuffer;
        /// <summary>
        /// Function blocks created by CreateSLMFunctionBlocks. They are fed from frontend outputs
        /// and, for leqDifferences and the slow display buffer, from one another. Every one of them
        /// receives frontend commands through frontend_ExecuteCommand and is disposed in Dispose.
        /// </summary>
        protected MaxMinPeak maxMinPeak;
        protected TaktMax taktMax;
        protected LeqAverager leqAverager;
        protected MovingLAeq movingLAeq;
        protected LeqDifferences leqDifferences;
        protected WeatherAverager weatherAverager;
        /// <summary>
        /// Receives the escape and buildup times and the start flags from UpdateState's escape,
        /// buildup and reset cases.
        /// </summary>
        protected SLMCPBStateFunctionBlock stateFunctionBlock;

        /// <summary>
        /// Snapshot written by SaveSettingsBeforeCalibration and written back by
        /// RestoreSettingsAfterCalibration. oldSensitivityParameter is also put back when a
        /// calibration fails or is rejected. It is the reference for the deviation shown after a
        /// good calibration.
        /// </summary>
        protected BroadBandFreqWeight oldBroadBandFreqWeightParameter;
        protected PRIROLOR.BasicEnv.Hardware.TOnOff oldStopModeParameter;
        protected float oldSensitivityParameter;
        protected PRIROLOR.BasicEnv.Hardware.THpfFrequency oldHighPassFilter;
        protected AccelerometerType oldAcceleromterType;
        protected MicrophoneType oldMicrophoneType;
        protected SoundRecordingMode oldSoundRecordingMode;

        /// <summary>
        /// Guards for StopCalibration. It returns at once while StartCalibration is still inside
        /// its sequence or while an earlier stop has not finished, so a second stop cannot run the
        /// result evaluation twice.
        /// </summary>
        protected bool stopCalibrationInProgress;
        protected bool startCalibrationInProgress;
        /// <summary>
        /// Copied into stateFunctionBlock.BuildupTime each time UpdateState restarts escape and
        /// buildup timing.
        /// </summary>
        protected int buildUpTime;
        /// <summary>
        /// Receives PauseContinue and Reset only when isToneAssessmentTemplate is set. It is
        /// disposed and cleared together with the other blocks.
        /// </summary>
        protected internal ToneProcessing toneProc;
        protected bool isToneAssessmentTemplate;

        /// <summary>
        /// State kept between TimeRemaining calls: the last disk-based second count and the last
        /// value returned. The returned value is counted down while the disk estimate repeats. The
        /// ResetStart output zeroes diskTimeRemainingSeconds so the next estimate starts afresh.
        /// </summary>
        protected long diskTimeRemainingSeconds;
        protected long timeRemaining;

        #endregion

        #region Constructor, Destructor

        /// <summary>
        /// Without measurement support no state machine and no automatic controller are created.
        /// StartUp's automatic start is therefore skipped, and members that read
        /// stateMachine.CurrentState must not be reached in that configuration.
        /// </summary>
        public MeasurementMachineSLM(ITemplateModelSupport model,
                                      IBasicEnvTemplateModel templateModel,
                                      IParameterCollection outputParameters,
                                      bool measurementsSupported) :
            base(model, templateModel, outputParameters, measurementsSupported)
        {
            if (measurementsSupported)
            {
                this.stateMachine = new MeasurementStateMachine();
                // Dispose removes this subscription with an equal delegate, after stopping the
                // frontend if the machine is not Halted.
                this.stateMachine.MeasurementControl += new MeasurementStateMachine.TransitionEventHandler(this.UpdateState);

                this.autoStarter = new AutomaticController(model);
            }
        }

        #endregion

        #region Setup Parameter Change Handlers

        /// <summary>
        /// For a value change with measurement support, the new mode goes to the recording block
        /// and to the frontend's sound enable. Dependent recording parameters are re-applied and
        /// their enablement refreshed, all with Init held true. A unit-output change only flags the
        /// setup as changed.
        /// </summary>
        protected override void SoundRecordingAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        // Init is saved and forced true, so any ActionsBeforeChange or
                        // ActionsAfterChange reached through the writes below returns at once,
                        // leaving refCount and the running measurement alone. It is restored
                        // before this handler's own ActionsAfterChange.
                        bool initValue = Init;

                        Init = true;
                        this.actualRecordingMode = (SoundRecordingMode)parameter.Value;
                        this.soundRecordingBlock.RecordingMode = this.actualRecordingMode;

                        // Every mode except Off turns the frontend's sound path on. The mode
                        // itself has already been handed to the recording block above.
                        switch (this.actualRecordingMode)
                        {
                            case SoundRecordingMode.Off:
                                this.frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
                                break;
                            default:
                                this.frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
                                break;
                        }

                        // With recording on, PreRecordingTime is written back to itself with
                        // AlwaysUpdate raised for that one write only, so the write is processed
                        // even though the value does not change. MaximumRecordingTime gets the
                        // same treatment when LimitedRecordingTime is On.
                        if (this.actualRecordingMode != SoundRecordingMode.Off)
                        {
                            this.setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            this.setupParameters["PreRecordingTime"].Value = this.setupParameters["PreRecordingTime"].Value;
                            this.setupParameters["PreRecordingTime"].AlwaysUpdate = false;

                            if (!this.setupParameters["LimitedRecordingTime"].Undefined)
                            {
                                if ((LimitedRecordingTimeType)this.setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On)
                                {
                                    this.setupParameters["MaximumRecordingTime"].AlwaysUpdate = true;
                                    this.setupParameters["MaximumRecordingTime"].Value = this.setupParameters["MaximumRecordingTime"].Value;
                                    this.setupParameters["MaximumRecordingTime"].AlwaysUpdate = false;
                                }
                                else if (this.soundRecordingBlock != null)
                                {
                                    this.soundRecordingBlock.MaximumRecordingSeconds = 0;
                                }
                            }
                        }

                        this.soundRecordingParamEnableDisable.Update();
                        Init = initValue;
                    }

                    // Runs with Init restored, so it decrements refCount and may restart the
                    // measurement. It is reached also when measurements are not supported.
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sends the exchange rate to the Leq averager and, together with the current
        /// TimeWeightingUS value, to the slow outputs. TimeWeightingUSAfterChangeHandler does the
        /// mirror image, so the display buffers get both settings in one call whichever one
        /// changed.
        /// </summary>
        protected virtual void ExchangeRateAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;
            ExchangeRateType exchangeRateParameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    IParameter timeWeightingParam = this.setupParameters["TimeWeightingUS"];
                    exchangeRateParameter = (ExchangeRateType)parameter.Value;

                    if (measurementsSupported)
                    {
                        // leqAverager exists only with measurement support, hence the guard. The
                        // display update below runs in either case.
                        this.leqAverager.ExchangeRate = exchangeRateParameter;
                    }

                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, exchangeRateParameter, (TimeWeight)timeWeightingParam.Value);

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }
        
        /// <summary>
        /// A value with a seconds component is rounded down to whole minutes, with a floor of one
        /// minute, and written back. The period is then handed to movingLAeq and used to rename the
        /// LAeqdT outputs.
        /// </summary>
        protected virtual void LAeqdTPeriodTimeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;
            TimeSpan minMeasurementTime;
            TimeSpan result;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Example: 2 min 40 s becomes 2 min. 0 min 45 s becomes 0, which is raised to
                    // 1 min. Only the seconds field is tested, so milliseconds with zero seconds
                    // pass unchanged and any hours part is kept.
                    if (parameter.ValueTimeSpan.Seconds != 0)
                    {
                        minMeasurementTime = TimeSpan.FromMinutes(1);

                        result = parameter.ValueTimeSpan.Subtract(new TimeSpan(0, 0, 0, parameter.ValueTimeSpan.Seconds, 0) );
                        if (result < minMeasurementTime)
                        {
                            result = new TimeSpan(0, 0, 1, 0, 0);
                        }

                        // The rounded value goes back into the parameter so that it and movingLAeq
                        // agree. If this write raises the handler again, the seconds are then zero
                        // and the value is left as it is.
                        parameter.ValueTimeSpan = result;
                    }
                    
                    if (measurementsSupported && this.movingLAeq != null)
                    {
                        this.movingLAeq.Period = parameter.ValueTimeSpan;
                    }
                    // LAeqdTName reads the period back from the model's setup parameters, so it
                    // sees the rounded value written above.
                    this.LAeqdTName();

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sends the time weighting to the Leq averager, and pairs it with the current ExchangeRate
        /// for the slow outputs. This keeps the pair consistent with
        /// ExchangeRateAfterChangeHandler.
        /// </summary>
        protected virtual void TimeWeightingUSAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;
            TimeWeight timeWeightingParameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    IParameter exchangeRateParam = this.setupParameters["ExchangeRate"];
                    timeWeightingParameter = (TimeWeight)parameter.Value;

                    if (measurementsSupported)
                    {
                        this.leqAverager.TimeWeightingUS = timeWeightingParameter;
                    }

                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, (ExchangeRateType)exchangeRateParam.Value, timeWeightingParameter);

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Exposure time only updates the averager and flags a non-critical change. Its
        /// before-change handler does no confirmation and no stop, and this handler matches that by
        /// not calling ActionsAfterChange, so refCount is untouched.
        /// </summary>
        protected virtual void ExposureTimeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        // The parameter value is unboxed directly to TimeSpan, so it must hold a
                        // TimeSpan or the cast throws.
                        this.leqAverager.ExposureTime = (TimeSpan)parameter.Value;
                    }

                    this.SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Reference time reaches the Leq averager, then goes through ActionsAfterChange. That
        /// pairs with the ActionsBeforeChange its before-change handler calls on a confirmed
        /// ValueDomain change.
        /// </summary>
        protected virtual void ReferenceTimeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        this.leqAverager.ReferenceTime = (TimeSpan)parameter.Value;
                    }

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The threshold level is unboxed to double for the averager, so the parameter must hold a
        /// double. The measurement restart follows through ActionsAfterChange.
        /// </summary>
        protected virtual void ThresholdLevelAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;
            
            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        this.leqAverager.ThresholdLevel = (double)parameter.Value;
                    }

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the threshold handler: the criterion level goes to the averager as a
        /// double, then the stop/restart bookkeeping runs.
        /// </summary>
        protected virtual void CriterionLevelAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        this.leqAverager.CriterionLevel = (double)parameter.Value;
                    }

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The level becomes maxMinPeak's peak exposure limit. The current PeakFreqWeight is also
        /// sent again to the slow outputs. Both happen only with measurement support.
        /// </summary>
        protected virtual void PeaksOverLevelAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        double peakExposureLimitThresholdLevel = (double)parameter.Value;

                        this.maxMinPeak.PeakExposureLimitThresholdLevel = peakExposureLimitThresholdLevel;

                        FreqWeight peakFreqWeight;
                        IParameter peakFreqWeightParameter = setupParameters["PeakFreqWeight"];

                        peakFreqWeight = (FreqWeight)peakFreqWeightParameter.Value;

                        DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                    }

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handles ValueDomain changes as well as value changes, so a rebuilt StopMode list
        /// re-applies PresetTimespan's enablement and the frontend preset mode. Only non-critical
        /// change flags are raised, so the measurement is not stopped or restarted.
        /// </summary>
        protected virtual void StopModeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.ValueDomain:
                case ParameterChange.Value:
                    IParameter stopTime = this.setupParameters["PresetTimespan"];

                    switch ((StopMode)parameter.Value)
                    {
                        // Manual hides and deactivates PresetTimespan and turns the frontend
                        // preset off. The stored span is kept for a later switch back to Preset.
                        case StopMode.Manual:
                            // disable parameter
                            stopTime.Enabled = false;
                            stopTime.Active = false;

                            if (this.measurementsSupported)
                            {
                                this.frontend.Settings.PresetTimeMode = PRIROLOR.BasicEnv.Hardware.TOnOff.EOff;
                            }
                            break;

                        // Preset re-enables the span and sends its whole seconds to the frontend
                        // before switching preset mode on, so the time is in place when the mode
                        // takes effect. For example, 90.7 s is sent as 90.
                        case StopMode.Preset:
                            // enable stopTime parameter
                            stopTime.Enabled = true;
                            stopTime.Active = true;

                            if (this.measurementsSupported)
                            {
                                this.frontend.Settings.PresetTime = (int)(stopTime.ValueTimeSpan.TotalSeconds);
                                this.frontend.Settings.PresetTimeMode = PRIROLOR.BasicEnv.Hardware.TOnOff.EOn;
                            }
                            break;
                    }

                    this.SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A value change sends the truncated seconds to the frontend whatever the stop mode is. A
        /// unit-output change here counts as a full setup change, unlike the value change.
        /// </summary>
        protected virtual void PresetTimespanAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (this.measurementsSupported)
                    {
                        this.frontend.Settings.PresetTime = (int)(parameter.ValueTimeSpan.TotalSeconds);
                    }
                    this.SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Adjusts the dependent weighting lists first, then sets the frontend and reads the
        /// weighting back. The value read back is what the display outputs get. The AUX and
        /// headphone values are sent again because the list adjustment may have moved them.
        /// </summary>
        protected virtual void BroadBandFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;
            BroadBandFreqWeight broadBandFreqWeight;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    broadBandFreqWeight = (BroadBandFreqWeight)parameter.Value;

                    // Must run before the frontend writes below, because it can change the
                    // selected AuxOutput and HeadphoneOutput values that are sent next.
                    this.AdjustParametersToNewBBFreqWeight(broadBandFreqWeight);

                    if (this.measurementsSupported)
                    {
                        // Set broad band for Frontend
                        this.frontend.Settings.BroadBandFreqWeight = broadBandFreqWeight;

                        // Gets the broad band from Frontend
                        broadBandFreqWeight = this.frontend.Settings.BroadBandFreqWeight;

                        this.frontend.Settings.AUXOutput = (AUXOutputType)this.setupParameters["AuxOutput"].Value;
                        this.frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)this.systemParameters["HeadphoneOutput"].Value;
                    }

                    /* Update display buffers */
                    DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
                    this.LAeqdTName();

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Same write-then-read-back pattern as the broadband handler. The display outputs get the
        /// weighting the frontend reports after the write, or the parameter value when measurements
        /// are not supported.
        /// </summary>
        protected virtual void PeakFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;
            FreqWeight peakFreqWeight;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    peakFreqWeight = (FreqWeight)parameter.Value;

                    if (this.measurementsSupported)
                    {
                        // Set peak frequency for Frontend
                        this.frontend.Settings.PeakFreqWeight = peakFreqWeight;

                        // Gets the peak frequency from Frontend
                        peakFreqWeight = this.frontend.Settings.PeakFreqWeight;
                    }

                    /* Update display buffers */
                    DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                    DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The statistics base reaches the frontend (with measurement support) and the statistics
        /// block (whenever one exists). Derived classes then get a hook with the value the block
        /// holds, and the percentile outputs are refreshed from the model.
        /// </summary>
        protected virtual void StatisticsBaseAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (this.measurementsSupported)
                    {
                        this.frontend.Settings.StatisticsBase = (StatisticsBase)parameter.Value;
                    }

                    if (this.statistics != null)
                    {
                        this.statistics.StatisticsBase = (StatisticsBase)parameter.Value;
                        this.StatisticsBaseAfterChangeHandlerDerived(this.statistics.StatisticsBase);
                    }

                    /* Update display buffer */
                    PostProcessing.GetSetPercentiles(model);

                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Empty here. StatisticsBaseAfterChangeHandler calls it only when a statistics block
        /// exists.
        /// </summary>
        protected virtual void StatisticsBaseAfterChangeHandlerDerived(StatisticsBase statisticsBase)
        {
        }

        /// <summary>
        /// Shared by StatisticsPercentile1 to StatisticsPercentile7. The parameter's own name tells
        /// PostProcessing which percentile to refresh. No stop or restart is involved.
        /// </summary>
        protected virtual void StatisticsPercentileNParameterAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Change percentile n
                    PostProcessing.GetSetPercentile(model, parameter.Name);
                    this.SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.UnitOutput:
                    this.SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        protected virtual void StatisticsPercentileNParameterBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
        }
        #endregion

        /// <summary>
        /// Overridden with no action for this machine.
        /// </summary>
        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            // do nothing (for SLM)
        }


        #region Public and protected methods

        #region Inherited from MeasurementMachineBase

        /// <summary>
        /// After the base update, the statistics block takes the frontend's full-scale level for
        /// the channel. Machines without measurement support, and channels the model does not
        /// accept, stop after the base call.
        /// </summary>
        public override void UpdateFullScale(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            base.UpdateFullScale(channel);

            if (this.measurementsSupported)
            {
                if (!model.ValidChannelUsed(channel))
                {
                    return;
                }
                
                this.statistics.FullScaleLevel = this.frontend.Settings.GetFullScaleLevel(channel);
            }
        }   

        /// <summary>
        /// Before-change handlers of this shape act only on ValueDomain changes. They ask
        /// ConfirmChange(Setup). On consent they call ActionsBeforeChange, which stops the
        /// measurement for the first pending change. On refusal they set eventArgs.Fail.
        /// </summary>
        protected virtual void ExchangeRateBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-then-stop pattern for the LAeqdT period. The matching after-change handler
        /// rounds the period and calls ActionsAfterChange.
        /// </summary>
        protected virtual void LAeqdTPeriodTimeBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-then-stop pattern for the US time weighting. Its after-change handler
        /// restarts through ActionsAfterChange.
        /// </summary>
        protected virtual void TimeWeightingUSBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Performs no confirmation, so an exposure time change never stops the measurement or
        /// raises refCount. Its after-change handler correspondingly skips ActionsAfterChange.
        /// </summary>
        protected virtual void ExposureTimeBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;
        }

        /// <summary>
        /// Confirm-then-stop for the reference time. A refused confirmation sets Fail and leaves
        /// refCount unchanged.
        /// </summary>
        protected virtual void ReferenceTimeBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Confirm-then-stop for the threshold level, only for ValueDomain changes.
        /// </summary>
        protected virtual void ThresholdLevelBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Confirm-then-stop for the criterion level, only for ValueDomain changes.
        /// </summary>
        protected virtual void CriterionLevelBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Confirm-then-stop for the peaks-over level, only for ValueDomain changes.
        /// </summary>
        protected virtual void PeaksOverLevelBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// No confirmation and no stop. The stop mode's after-change handler also avoids
        /// ActionsAfterChange, so refCount stays balanced.
        /// </summary>
        protected virtual void StopModeBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;
        }

        /// <summary>
        /// No confirmation and no stop, matching the preset span's after-change handler, which
        /// raises only change flags.
        /// </summary>
        protected virtual void PresetTimespanBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;
        }

        /// <summary>
        /// Confirm-then-stop for the broadband weighting. The after-change handler then rebuilds
        /// the dependent lists and restarts.
        /// </summary>
        protected virtual void BroadBandFreqWeightBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Confirm-then-stop for the peak weighting, only for ValueDomain changes.
        /// </summary>
        protected virtual void PeakFreqWeightBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Confirm-then-stop for the statistics base, only for ValueDomain changes.
        /// </summary>
        protected virtual void StatisticsBaseBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            if (eventArgs.Part != ParameterChange.ValueDomain)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }
        
        /// <summary>
        /// Reads the sender's value as a MeasurementStateMachine state. It publishes a coarser
        /// state on the MeasState output and in the current user's LastMeasState.
        /// </summary>
        protected override void MeasurementMachineAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter;

            parameter = sender as IParameter;

            if (null == parameter)
            {
                return;
            }

            // Part is tested as a bit flag here, so a change that carries Value together with
            // other parts is still handled.
            if ((eventArgs.Part & ParameterChange.Value) == 0)
            {
                return;
            }

            if (this.measurementsSupported)
            {
                switch ((MeasurementStateMachine.States)parameter.Value)
                {
                    case MeasurementStateMachine.States.Error:
                        this.outputParameters["MeasState"].Value = States.Error;
                        this.model.CurrentUser.LastMeasState = States.Error;
                        break;

                    // Halted is published as Error, like Error itself.
                    case MeasurementStateMachine.States.Halted:
                        this.outputParameters["MeasState"].Value = States.Error;
                        this.model.CurrentUser.LastMeasState = States.Error;
                        break;

                    // A pause, including wfstore, is published as Paused only once the slow buffer
                    // has elapsed time. A pause with nothing measured is published as Error.
                    case MeasurementStateMachine.States.Paused:
                    case MeasurementStateMachine.States.wfstore:
                        if (this.slowDisplayBuffer.ElapsedTime == 0)
                        {
                            this.outputParameters["MeasState"].Value = States.Error;
                            this.model.CurrentUser.LastMeasState = States.Error;
                        }
                        else
                        {
                            this.outputParameters["MeasState"].Value = States.Paused;
                            this.model.CurrentUser.LastMeasState = States.Paused;
                        }
                        break;

                    case MeasurementStateMachine.States.Running:
                        this.outputParameters["MeasState"].Value = States.Running;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;

                    // Stored is also published as Error.
                    case MeasurementStateMachine.States.Stored:
                        this.outputParameters["MeasState"].Value = States.Error;
                        this.model.CurrentUser.LastMeasState = States.Error;
                        break;

                    // Buildup and Escape show their own MeasState values but are recorded as
                    // Running in LastMeasState.
                    case MeasurementStateMachine.States.Buildup:
                        this.outputParameters["MeasState"].Value = States.BuildUp;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;

                    case MeasurementStateMachine.States.Escape:
                        this.outputParameters["MeasState"].Value = States.Escape;
                        this.model.CurrentUser.LastMeasState = States.Running;
                        break;
                }
                // Traces the recorded state after each handled change.
                DebugTraces.DebugPrint.Trace("LastMeasState is now: " + this.model.CurrentUser.LastMeasState.ToString());
            }
        }

        /// <summary>
        /// Initialize subscribes this handler on LAN1 to LAN7 and StdDev. For an after-change event
        /// whose change kind is None, post-processing is recalculated, called with a null argument.
        /// </summary>
        protected virtual void MeasurementMachine_EventChanged(Object sender, ParameterEventChangeArgs eventArgs)
        {
            if (eventArgs.Event != ParameterEvent.AfterChange)
            {
                return;
            }

            if (eventArgs.EventChange == ParameterEventChange.None)
            {
                this.templateModel.PostProcessing.ReCalculate(null);
            }
        }
   
        /// <summary>
        /// On a ValueDomain change, sends the broadband and peak weightings to both output sets
        /// again, refreshes the percentiles and rebuilds the LAeqdT names from localized strings.
        /// The weightings come from the frontend with measurement support, otherwise from the setup
        /// parameters.
        /// </summary>
        protected override void UILanguageParam_AfterChange(Object sender, PRIROLOR.Platform.Utility.ParameterEventArgs eventArgs)
        {
            BroadBandFreqWeight broadBandFreqWeight;
            FreqWeight peakFreqWeight;

            if ((eventArgs.Part & ParameterChange.ValueDomain) == 0)
            {
                return;
            }

            if (measurementsSupported)
            {
                broadBandFreqWeight = this.frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = this.frontend.Settings.PeakFreqWeight;
            }
            else
            {
                broadBandFreqWeight = (BroadBandFreqWeight)this.setupParameters["BroadBandFreqWeight"].Value;
                peakFreqWeight = (FreqWeight)model.SetupParameters["PeakFreqWeight"].Value;
            }

            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
            PostProcessing.GetSetPercentiles(model);
            LAeqdTName();
        }

        /// <summary>
        /// Forwards each frontend command to every block and buffer in a fixed order. The two
        /// display buffers, which read the other blocks' outputs, receive it last. Every field used
        /// here must be set, so this relies on Initialize having run with measurement support.
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType command, object data)
        {
            this.taktMax.CommandHandler(command, data);
            this.maxMinPeak.CommandHandler(command, data);
            this.leqAverager.CommandHandler(command, data);
            this.movingLAeq.CommandHandler(command, data);
            this.statistics.CommandHandler(command, data);
            this.leqDifferences.CommandHandler(command, data);
            this.weatherAverager.CommandHandler(command, data);
            this.gpsData.CommandHandler(command, data);

            this.stateFunctionBlock.CommandHandler(command, data);
            
            this.soundRecordingBlock.CommandHandler(command, data);
            this.calibration.CommandHandler(command, data);

            this.slowDisplayBuffer.CommandHandler(command, data);
            this.fastDisplayBuffer.CommandHandler(command, data);
        }

        /// <summary>
        /// Forces the BufferOverrunInFrontend transition, whose UpdateState case sets pause
        /// feedback and waits for sound recording. It then saves the project without a prompt and
        /// shows an error to the user.
        /// </summary>
        protected override void bufferOverrunInFrontend()
        {
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.BufferOverrunInFrontend);
            this.model.SaveProject(false);            
            this.model.QueryUser(this.model.Localization.GetString("GUI.BufferOverrun"),
                                    PopUpButtons.Ok,
                                    PopUpSeverity.Error);
        }

        /// <summary>
        /// Stops and joins the windscreen thread first, then releases buffers and blocks and
        /// unhooks event handlers. If the machine is not Halted, it stops the frontend and waits
        /// 500 ms before detaching UpdateState. The base Dispose runs whether or not disposing is
        /// set, but only on the first call.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Clearing the flag ends the thread's loop. The thread checks the flag after
                    // every WarningPeriodMs sleep and at the top of each pass, so Join can wait
                    // about one period, or longer while the thread is inside a user prompt.
                    this.windScreenAutoDetectRunning = false;
                    
                    if (null != this.windScreenAutoDetectThread)
                    {
                        this.windScreenAutoDetectThread.Join();
                        this.windScreenAutoDetectThread = null;
                    }

                    // Removes the occupational health handlers before the averager they write to
                    // is disposed below.
                    this.DisconnectOccupationalHealthParameterEventHandlers();

                    if (this.slowDisplayBuffer != null)
                    {
                        this.slowDisplayBuffer.Dispose();
                        this.slowDisplayBuffer = null;
                    }

                    if (this.fastDisplayBuffer != null)
                    {
                        this.fastDisplayBuffer.Dispose();
                        this.fastDisplayBuffer = null;
                    }

                    if (this.maxMinPeak != null)
                    {
                        this.maxMinPeak.Dispose();
                        this.maxMinPeak = null;
                    }

                    if (this.taktMax != null)
                    {
                        this.taktMax.Dispose();
                        this.taktMax = null;
                    }

                    if (this.leqAverager != null)
                    {
                        this.leqAverager.Dispose();
                        this.leqAverager = null;
                    }

                    if (this.movingLAeq != null)
                    {
                        this.movingLAeq.Dispose();
                        this.movingLAeq = null;
                    }

                    if (this.leqDifferences != null)
                    {
                        this.leqDifferences.Dispose();
                        this.leqDifferences = null;
                    }

                    if (this.soundRecordingBlock != null)
                    {
                        this.soundRecordingBlock.Dispose();
                        this.soundRecordingBlock = null;
                    }

                    if (toneProc != null)
                    {
                        toneProc.Dispose();
                        toneProc = null;
                    }

                    // Removes the EventChanged handler that Initialize attached to LAN1 to LAN7
                    // and StdDev. A new delegate for the same instance method compares equal to
                    // the subscribed one, so removing it works. Missing parameters are skipped.
                    for (int ix = 0; ix < 7; ix++)
                    {
                        IParameter laNParam = outputParameters["LAN" + (ix + 1).ToString()];
                        if (laNParam != null)
                        {
                            laNParam.EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                        }
                    }

                    IParameter stdDev = outputParameters["StdDev"];
                    if (stdDev != null)
                    {
                        stdDev.EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    }

                    if (this.stateMachine != null)
                    {
                        // A machine that is not Halted may still be driving the frontend, so the
                        // frontend is stopped and given 500 ms before the state machine
                        // subscription is dropped.
                        if (this.stateMachine.CurrentState != MeasurementStateMachine.States.Halted)
                        {
                            this.frontend.Stop();
                            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(500);
                        }

                        this.stateMachine.MeasurementControl -= new MeasurementStateMachine.TransitionEventHandler(this.UpdateState);
                    }
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// True while calibrating. False when Running, or when Paused with elapsed time. True in
        /// every other state, including Stored, an empty pause, buildup and escape.
        /// ConfirmChange(PowerOff) reads it to decide whether anything would be lost.
        /// </summary>
        public override bool CantStore
        {
            get
            {
                Enter();
                try
                {
                    if (calibration.CalibrationActive)
                    {
                        return true;
                    }

                    if ((stateMachine.CurrentState == MeasurementStateMachine.States.Paused &&
                         slowDisplayBuffer.ElapsedTime != 0) ||
                        stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                    {
                        return false;
                    }
                }
                finally
                {
                    Leave();
                }

                return true;
            }
        }

        /// <summary>
        /// Zero when no sound recording block exists.
        /// </summary>
        public override float SoundCpuInstantaneousLoad
        {
            get
            {
                if (this.soundRecordingBlock != null)
                {
                    return this.soundRecordingBlock.CpuInstantaneousLoad;
                }

                return 0;
            }
        }

        /// <summary>
        /// Sum of both display buffers' loads, or zero if either buffer is missing.
        /// </summary>
        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                if (
                    (this.slowDisplayBuffer != null) &&
                    (this.fastDisplayBuffer != null))
                {
                    return (this.slowDisplayBuffer.CpuInstantaneousLoad +
                            this.fastDisplayBuffer.CpuInstantaneousLoad);
                }

                return 0;
            }
        }

        public override float FrontendCpuInstantaneousLoad
        {
            get
            {
                return this.frontend.CpuInstantaneousLoad;
            }
        }

        public override string FrontendName
        {
            get
            {
                return this.frontend.Name;
            }
        }

        /* Check for wind screen or CCLD state changes */
        protected override void WindScreenAutoDetectThread()
        {
            // Each outer pass sleeps iterations times WarningPeriodMs, refreshing the
            // TimeRemaining output after every sleep, then checks the windscreen and CCLD state
            // under the lock. For example, with checkPeriod 3 and a 1000 ms period the check runs
            // about every 3 s, and a postponed check waits 30 sleeps, about 30 s.
            int ix;
            int checkPeriod = 3; // seconds, the checking period
            int postponeIterations = 30; // iterations to wait when the check is postponed

            int iterations = checkPeriod; // default

            int warningPeriodMs = WarningPeriodMs;

            PRIROLOR.BasicEnv.Application.WindScreenCorrection ch0WindScreenCorrection = PRIROLOR.BasicEnv.Application.WindScreenCorrection.NoCorrection;
            PRIROLOR.BasicEnv.Application.WindScreenCorrection ch1WindScreenCorrection = PRIROLOR.BasicEnv.Application.WindScreenCorrection.NoCorrection;

            bool windscreenChanged;
            bool ch1usingWindscreen;
            // Remembers the last state group (Running, or Paused/Stored) seen while CCLD power was
            // on, so the corrupt-data warning is raised once per change of group rather than on
            // every pass. It starts as Paused, so a machine that is already paused when the thread
            // starts gives no warning until it has run.
            MeasurementStateMachine.States lastState = MeasurementStateMachine.States.Paused;
            TimeSpan tr;

            IParameter trp = this.outputParameters["TimeRemaining"];
            // The output stays undefined until a non-negative value comes back. TimeRemaining
            // returns -1 s when neither sound recording nor a preset gives a limit, which keeps it
            // undefined.
            trp.Undefined = true;

            /* Windscreen autodection is only available to the 2250 and the 2270. */
            bool isToShow = true;
            // Any instrument type not named in this switch keeps isToShow at its initial true.
            switch (model.InstrumentType)
            {
                case PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2250:
                case PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2270:
                    isToShow = true;
                    break;
                case PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2250Light:
                case PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2250MatronLight:
                    isToShow = false;
                    break;
            }
            // The Light instruments get windscreen autodetection forced off on both channels.
            if (!isToShow)
            {
                setupParameters["WindScreenAutoDetect"].Value = WindScreenAutoDetect.Off; // in case we have a stored value
                
                string channel1Name = PRIROLOR.BasicEnv.Application.Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
                setupParameters["WindScreenAutoDetect" + channel1Name].Value = WindScreenAutoDetect.Off; // in case we have a stored value
            }

            /* Endless loop checking for wind screen changes */
            while (windScreenAutoDetectRunning)
            {
                /* Update Time Remaining Field */
                for (ix = 0; ix < iterations; ix++)
                {
                    // Sleeping before each refresh means a cleared running flag is noticed after
                    // at most one period.
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(warningPeriodMs);

                    // TimeRemaining may itself pause a running measurement on a full disk and
                    // prompt the user, so this refresh can block on that prompt.
                    tr = TimeRemaining();
                    if (tr.TotalSeconds < 0)
                    {
                        trp.Undefined = true;
                    }
                    else
                    {
                        trp.ValueTimeSpan = tr;
                    }
                    
                    if (!this.windScreenAutoDetectRunning)
                    {
                        // exit: don't wait windscreen plugging or CCLD transducer plugging
                        return;
                    }
                }

                // A postponed check waits once for the long count, then falls back to checkPeriod
                // for the following pass.
                iterations = checkPeriod;
                /* Check for WindScreen changed after checkPeriod */
                this.Enter();
                // Sampled once per pass under the lock. While calibrating, the windscreen prompt
                // and the CCLD checks are skipped for the whole pass.
                bool calibrationActive = this.calibration.CalibrationActive;
                windscreenChanged = false;
                ch1usingWindscreen = false;
                try
                {
                    // 
                    // windscreen autodetection
                    //
                    if (isToShow)
                    {
                        // The windscreen state is read only while Paused or Stored, so a change
                        // made during a measurement is picked up after it stops.
                        // ch1usingWindscreen alone is also enough to raise the prompt.
                        if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                            stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
                        {
                            this.CheckWindScreen(out ch0WindScreenCorrection,
                                                    out windscreenChanged,
                                                    out ch1WindScreenCorrection,
                                                    out ch1usingWindscreen);
                        }

                        if (
                                !calibrationActive &&
                                (windscreenChanged || ch1usingWindscreen))
                        {
                            if (this.WindscreenSuspendUpdate) 
                            {
                                // don't interrupt a possible contact with the browser for a suspendUpdate.
                                // we'll get the condition again later
                                iterations = postponeIterations;
                            }
                            else
                            {
                                // The lock is released while the user is asked, so other callers
                                // can use the machine in the meantime, and it is taken again
                                // before the try block continues. The corrections are written
                                // while the lock is not held. The finally clause releases the lock
                                // once.
                                this.Leave();
                                if (this.ConfirmWindScreenCorrection())
                                {
                                    this.model.SetupParameters["WindScreenCorrection"].Value = ch0WindScreenCorrection;
                                    this.model.SetupParameters["WindScreenCorrection" + PRIROLOR.BasicEnv.Application.Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)].Value = ch1WindScreenCorrection;
                                }
                                else
                                {
                                    // A declined correction is asked about again only after
                                    // postponeIterations sleeps, and only if the windscreen
                                    // condition still holds.
                                    iterations = postponeIterations;
                                }
                                this.Enter();
                            }
                        }
                    }

                    if (
                        !calibrationActive)
                    {
                        // TransducerCCLDPowered is called with the lock released and the lock is
                        // taken again afterwards, so the matching Leave in finally stays balanced.
                        this.Leave();
                        bool ccldPowered = TransducerCCLDPowered();
                        this.Enter();

                        if (ccldPowered)
                        {
                            switch (stateMachine.CurrentState)
                            {
                                case MeasurementStateMachine.States.Running:

                                    // Warns only on entry into Running, and only when the frontend
                                    // reports a CCL error and the model's TimerStart flag is not
                                    // set.
                                    if (lastState != MeasurementStateMachine.States.Running)
                                    {
                                        if (frontend.GetCCLError && 
                                            !model.Timers.TimerStart /* at POR */)
                                        {
                                            model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                        }
                                        lastState = MeasurementStateMachine.States.Running;
                                    }

                                break;

                                // Paused and Stored share one remembered state, so moving between
                                // them does not warn again.
                                case MeasurementStateMachine.States.Paused:
                                case MeasurementStateMachine.States.Stored:

                                    if (lastState != MeasurementStateMachine.States.Paused)
                                    {
                                        if (frontend.GetCCLError && 
                                            !model.Timers.TimerStart /* at POR */)
                                        {
                                            model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                        }
                                        lastState = MeasurementStateMachine.States.Paused;
                                    }
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// Read under the lock. True only in the Stored state.
        /// </summary>
        public override Boolean HasStored
        {
            get
            {
                bool result;

                Enter();
                result = (stateMachine.CurrentState == MeasurementStateMachine.States.Stored);
                Leave();

                return result;
            }
        }

        /// <summary>
        /// Passes straight through to the frontend settings, with no lock and no state check.
        /// </summary>
        public override Boolean TestSignal
        {
            get
            {
                return this.frontend.Settings.TestSignal;
            }

            set
            {
                this.frontend.Settings.TestSignal = value;
            }
        }

        /// <summary>
        /// Ignored while calibrating. Otherwise it only raises the BackErase transition under the
        /// lock, and UpdateState carries out whatever output follows.
        /// </summary>
        public override void BackErase()
        {
            Enter();
            if (this.calibration.CalibrationActive)
            {
                Leave();
                return;
            }

            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.BackErase);
            Leave();

        }
        /// <summary>
        /// Decides whether a change of the given kind may go ahead, prompting or informing the user
        /// as needed. A false result makes the before-change handlers set Fail. Kinds not listed
        /// are refused.
        /// </summary>
        public override Boolean ConfirmChange(ConfirmedChange change)
        {
            String errorText;

            switch (change)
            {
                #region No Measurements
                case ConfirmedChange.Template:
                case ConfirmedChange.Setup:
                    // User are asked whether he wants to change settings which cause a reset
                    // on the current measurement (to happen automatically)
                    if (this.SetupChangeWarningNeeded())
                    {
                        PopUpAnswer popUpAnswer;
                        String errorMessage;

                        errorMessage = this.model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                        popUpAnswer = this.model.QueryUser(errorMessage, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                        if (popUpAnswer == PopUpAnswer.Cancel)
                        {
                            return false;
                        }
                        
                        // Even after the user confirms, the change is refused in the ptReached
                        // state.
                        if (this.stateMachine.CurrentState == (MeasurementStateMachine.States.ptReached))
                        {
                            return false;
                        }
                    }
                    else if (
                             (this.model.CurrentProject != null) &&
                             ((change == ConfirmedChange.Template) || (change == ConfirmedChange.Setup))
                             )
                    {
                        if (
                            systemParameters["ProjectDirty"].ValueBoolean &&
                            templateModel.CurrentProjectIsSaved
                            )
                        {
                            if (
                                stateMachine.CurrentState == MeasurementStateMachine.States.Stored ||
                                stateMachine.CurrentState == MeasurementStateMachine.States.Paused
                                )
                            {
                                model.SaveProject(false); // no query to user
                            }
                        }
                    }

                    return true;
                #endregion

                #region Measurements
                case ConfirmedChange.Project:
                case ConfirmedChange.CurrentTransducer:
                    // Project and transducer changes are refused outright with a message
                    // instead of a question.
                    if (this.SetupChangeWarningNeeded())
                    {
                        // The refusal message is shown with a timeout argument of 5. When no
                        // warning is needed, the change is allowed.
                        errorText = this.model.Localization.GetString("GUI.Warning.NoChangeWhenUnsavedData");
                        this.model.ShowMessage(errorText, PopUpSeverity.Warning, 5);
                        return false;
                    }
                    else  if ((model.CurrentProject != null) && ((change == ConfirmedChange.Template) || (change == ConfirmedChange.Setup)))
                    {
                        if (systemParameters["ProjectDirty"].ValueBoolean && templateModel.CurrentProjectIsSaved)
                        {
                            if (stateMachine.CurrentState == MeasurementStateMachine.States.Stored || stateMachine.CurrentState == MeasurementStateMachine.States.Paused)
                            {
                                model.SaveProject(false); // no query to user
                            }
                        }
                    }
                    return true;
                #endregion

                #region No PowerOff
                // Power off is refused in two cases: a Running measurement with at least 1000
                // units of slow ElapsedTime, or any measurement CantStore reports as storable. It
                // proceeds only when there is nothing to store.
                case ConfirmedChange.PowerOff:
                    errorText = null; // will be set below

                    if (this.HasBeenMeasuringForLongPeriod())
                    {
                        errorText = "GUI.Warning.NoPowerOffWhenMeasuring";
                    }
                    else if (this.CantStore)
                    {
                        return true; // nothing to save
                    }
                    else
                    {
                        errorText = "GUI.Warning.NoPowerOffWhenUnsavedData";
                    }

                    errorText = this.model.Localization.GetString(errorText);
                    this.model.ShowMessage(errorText, PopUpSeverity.Warning);

                    return false;
                #endregion
                #region No Date / Time Change when measuring
                // Date and time zone changes are refused only during a long Running measurement,
                // each with its own message key. Otherwise they proceed.
                case ConfirmedChange.DateTime:
                case ConfirmedChange.TimeZone:
                    errorText = String.Empty;
                    
                    if (this.HasBeenMeasuringForLongPeriod())
                    {
                        switch (change)
                        {
                            case ConfirmedChange.DateTime:
                                errorText = "GUI.Warning.NoDateTimeChangeWhenMeasuring";
                                break;
                            case ConfirmedChange.TimeZone:
                                errorText = "GUI.Warning.NoTimeZoneChangeWhenMeasuring";
                                break;
                        }

                        errorText = this.model.Localization.GetString(errorText);
                        this.model.ShowMessage(errorText, PopUpSeverity.Warning);

                        return false;
                    }

                    return true;
                #endregion
            }

            // Any other ConfirmedChange value is refused.
            return false;
        }

        /// <summary>
        /// Rebuilds the slow and fast output arrays from the output parameters and hands them to
        /// any existing display buffers. It then applies the current weightings: from the frontend
        /// with measurement support, otherwise ZZ and Z.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            this.slowMeasurementOutputs = (MeasurementOutput[])SLMSlowDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            this.fastMeasurementOutputs = (MeasurementOutput[])SLMFastDisplayBuffer.CreateMeasurementOutputs(this.outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));

            if (this.slowDisplayBuffer != null)
            {
                this.slowDisplayBuffer.MeasurementOutputs = this.slowMeasurementOutputs;
            }

            if (this.fastDisplayBuffer != null)
            {
                this.fastDisplayBuffer.MeasurementOutputs = this.fastMeasurementOutputs;
            }

            BroadBandFreqWeight broadBandFreqWeight;
            FreqWeight peakFreqWeight;

            if (measurementsSupported)
            {
                broadBandFreqWeight = this.frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = this.frontend.Settings.PeakFreqWeight;
            }
            else
            {
                broadBandFreqWeight = BroadBandFreqWeight.ZZ;
                peakFreqWeight = FreqWeight.Z;
            }

            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
        }

        /// <summary>
        /// Ignored while calibrating. Otherwise it raises HasStoredData under the lock.
        /// </summary>
        public override void DataStored()
        {
            Enter();
            if (this.calibration.CalibrationActive)
            {
                Leave();
                return;
            }

            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.HasStoredData);
            Leave();

        }
        
        /// <summary>
        /// Ignored while calibrating. Otherwise it raises HasNotStoredData under the lock.
        /// </summary>
        public override void DataNotStored()
        {
            Enter();
            if (calibration.CalibrationActive)
            {
                Leave();
                return;
            }
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.HasNotStoredData);
            Leave();
        }

        /// <summary>
        /// Order matters. The pipeline is built before any setup handler is hooked. Handlers are
        /// hooked before their defaults are written, so the writes can reach the frontend and
        /// blocks. The base initialization runs before the SLM defaults.
        /// </summary>
        public override void Initialize(Boolean createFuntionBlocks)
        {
            ModelPerformance.Start(ModelPerformanceType.MeasurementMachineSLMCPBInitialize);

            // Attaches the recalculation handler to LAN1 to LAN7 and StdDev. Dispose removes the
            // same set.
            for (int ix = 0; ix < 7; ix++)
            {
                IParameter laNParam = outputParameters["LAN" + (ix + 1).ToString()];
                if (laNParam != null)
                {
                    laNParam.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                }
            }

            IParameter stdDev = outputParameters["StdDev"];
            if (stdDev != null)
            {
                stdDev.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            }

            if (this.measurementsSupported)
            {
                // Consumers are wired in dependency order: buffers and blocks are created, outputs
                // assigned, then connected to the frontend and to each other. frontend.Initialize
                // comes last, once every consumer is attached.
                this.InitializeSerialPorts();
                this.CreateDisplayBuffers();
                this.CreateFunctionBlocks();
                this.CreateSetMeasurementOutputs(true);
                this.ConnectDisplayBuffersToFrontend();
                this.ConnectFunctionBlocksToFrontend();
                this.ConnectFunctionBlocks();
                this.ConnectDisplayBuffersToFunctionBlocks();
                this.InitializeLoggingStuff();
                this.frontend.Initialize();
            }

            // Handlers are hooked before the occupational health defaults are written next, so
            // those writes can reach their after-change handlers and from there leqAverager and
            // maxMinPeak.
            this.InitializeSLMSetupParameterEvents();

            this.InitializeOccupationalHealthSetupParameterEvents();
            this.InitializeOccupationalHealthSetupParameters();

            base.Initialize(false /* we'll do it right below, every time, hence there's no need to do it from here */);
            // After the sound recording defaults, so the broadband weighting's lists take them in.
            this.InitializeSLMSetupParameters();
            
            // Clears event flags and the Matron LED left over from any earlier state.
            this.StopActiveEvents();
            
            PostProcessing.GetSetPercentiles(model);

            ModelPerformance.End(ModelPerformanceType.MeasurementMachineSLMCPBInitialize);

        }

        /// <summary>
        /// Virtual so derived machines can replace the SLM buffers. CreateSLMDisplayBuffers stays
        /// callable for them.
        /// </summary>
        virtual protected void CreateDisplayBuffers()
        {
            CreateSLMDisplayBuffers();
        }

        protected void CreateSLMDisplayBuffers()
        {
            this.slowDisplayBuffer = new SLMSlowDisplayBuffer(this, model, this.frontend, outputParameters, templateModel);
            this.fastDisplayBuffer = new SLMFastDisplayBuffer(this, model, this.outputParameters);
        }

        /// <summary>
        /// Builds the SLM blocks, then the state function block.
        /// </summary>
        virtual protected void CreateFunctionBlocks()
        {
            CreateSLMFunctionBlocks();
            CreateStateFunctionBlock();
            CreateStateFunctionBlock();
        }

        /// <summary>
        /// The peak and Leq blocks take channel 1 and the frontend. The sound recording block needs
        /// the concrete Model type and this machine. The weather averager wraps the base weather
        /// handler.
        /// </summary>
        protected void CreateSLMFunctionBlocks()
        {
            /* peaks */
            this.maxMinPeak = new MaxMinPeak(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, this.frontend);
            this.taktMax = new TaktMax();

            /* Leq & co */
            this.leqAverager = new LeqAverager(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1, this.frontend);
            this.movingLAeq = new MovingLAeq();

            this.statistics = new Statistics();

            this.leqDifferences = new LeqDifferences();

            this.soundRecordingBlock = new SoundRecordingBlock((Model)model,
                                                               this, /* IMeasurementMachine */ 
                                                               this.frontend);
            this.calibration = new Calibration(this.frontend);

            this.weatherAverager = new WeatherAverager(this.weatherHandler);
        }

        protected void CreateStateFunctionBlock()
        {
            this.stateFunctionBlock = new SLMCPBStateFunctionBlock(this);
        }
        
        virtual protected void ConnectDisplayBuffersToFrontend()
        {
            ConnectSLMDisplayBuffersToFrontend();
        }

        virtual protected void ConnectSLMDisplayBuffersToFrontend()
        {
            // The casts need buffers made by CreateSLMDisplayBuffers and a frontend whose Outputs
            // is an OutputsCPB. Anything else throws InvalidCastException.
            SLMSlowDisplayBuffer slowDisplayBuffer;
            SLMFastDisplayBuffer fastDisplayBuffer;

            // The SLM inputs take element 0 of the frontend output arrays: channel 1, as LeqAverager and MaxMinPeak.
            OutputsCPB out2CPB = (OutputsCPB)this.frontend.Outputs;

            /* Attach 'data available' handler for fast events (10 Hz)*/
            fastDisplayBuffer = (SLMFastDisplayBuffer)(this.fastDisplayBuffer);

            /* From instantaneous sound pressure level */
            fastDisplayBuffer.LinstInput = out2CPB.LInstOutput[0];

            /* Attach 'data available' handler for slow events (1 Hz)*/
            slowDisplayBuffer = (SLMSlowDisplayBuffer)(this.slowDisplayBuffer);

            /* from Lpeak1s */
            slowDisplayBuffer.Lpeak1sInput = out2CPB.LpkOutput[0];

            /* from inst. sound pressure level */
            slowDisplayBuffer.LinstInput = out2CPB.LInstOutput[0];

            /* from max sound pressure level */
            slowDisplayBuffer.LsplInput = out2CPB.LMaxOutput[0];
        }

        virtual protected void ConnectFunctionBlocksToFrontend()
        {
            ConnectSLMFunctionBlocksToFrontend();
        }

        /// <summary>
        /// maxMinPeak and leqAverager take the whole frontend output set, while the other blocks
        /// take single channel-1 streams. Calibration's CPB input takes element 1 of CpbLeqOutput
        /// rather than element 0.
        /// </summary>
        protected void ConnectSLMFunctionBlocksToFrontend()
        {
            OutputsCPB out2CPB = (OutputsCPB)this.frontend.Outputs;

            /* MaxMinPeak */
            this.maxMinPeak.FrontendInputs = out2CPB;

            /* TaktMax */
            this.taktMax.LMaxInput = out2CPB.LMaxOutput[0]; // lmax

            /* LeqAverager */
            this.leqAverager.FrontendInputs = out2CPB;
            
            /* MovingLAeq */
            this.movingLAeq.LeqInput = out2CPB.LeqOutput[0];

            /* Statistics */
            this.statistics.LInst10msInput = out2CPB.LInst10msOutput[0];
            this.statistics.Leq1sInput = out2CPB.LeqOutput[0];

            /* Calibration */
            this.calibration.Leq100msInput = out2CPB.CalibrationLeq100msOutput[0];
            this.calibration.LeqCpbInput = out2CPB.CpbLeqOutput[1];
        }

        virtual protected void ConnectFunctionBlocks()
        {
            ConnectSLMFunctionBlocks();
        }

        /// <summary>
        /// leqDifferences reads the averager's outputs and TaktMax's LTm5 output, so both blocks
        /// must exist before this runs.
        /// </summary>
        protected void ConnectSLMFunctionBlocks()
        {
            /* LeqDifferences */
            this.leqDifferences.LeqAveragerInputs = this.leqAverager.Outputs;
            this.leqDifferences.LTeqInput         = this.taktMax.LTm5Output;
        }

        virtual protected void ConnectDisplayBuffersToFunctionBlocks()
        {
            ConnectSLMDisplayBuffersToFunctionBlocks();
        }

        /// <summary>
        /// Wires the slow buffer to the block outputs. Every source block must already exist,
        /// including the base gpsData and calibration.
        /// </summary>
        protected void ConnectSLMDisplayBuffersToFunctionBlocks()
        {
            SLMSlowDisplayBuffer slowDisplayBuffer;

            slowDisplayBuffer = (SLMSlowDisplayBuffer)(this.slowDisplayBuffer);

            /* from peaks over */
            slowDisplayBuffer.PeaksOverInput = this.maxMinPeak.PeaksOverOutput;

            /* from peaks upper limit */
            slowDisplayBuffer.PeaksUpperLimitInput = this.maxMinPeak.PeaksUpperLimitOutput;

            /* from peaks lower limit */
            slowDisplayBuffer.PeaksLowerLimitInput = this.maxMinPeak.PeaksLowerLimitOutput;

            /* from time of maxpeak  */
            slowDisplayBuffer.TimeOfMaxPeakInput = this.maxMinPeak.TimeOfMaxPeakOutput;

            /* from max during leq period  */
            slowDisplayBuffer.LmaxInput = this.maxMinPeak.LMaxOutput;

            /* from min during leq period */
            slowDisplayBuffer.LminInput = this.maxMinPeak.LMinOutput;

            /* from peak during leq period */
            slowDisplayBuffer.LpeakInput = this.maxMinPeak.LpkMaxOutput;

            /* from Takt max  */
            slowDisplayBuffer.LTeqInput = this.taktMax.LTm5Output;

            /* from moving LAeq */
            slowDisplayBuffer.LAeqdTInput = this.movingLAeq.LAeqOutput;
            slowDisplayBuffer.MaxLAeqdTInput = this.movingLAeq.MaxLAeqOutput;

            /* from Leq */
            slowDisplayBuffer.LeqAveragerInputs = this.leqAverager.Outputs;

            /* from Statistics */
            slowDisplayBuffer.StatisticsInput = this.statistics.FullStatisticsOutput;

            /* from LeqDifferences */
            slowDisplayBuffer.LAIeq_LAeqInput = this.leqDifferences.LAIeq_LAeqOutput;
            slowDisplayBuffer.LCeq_LAeqInput = this.leqDifferences.LCeq_LAeqOutput;
            slowDisplayBuffer.LTeq_LAeqInput = this.leqDifferences.LTeq_LAeqOutput;


            /* from calibration functionblock */
            slowDisplayBuffer.CalibrationStateInput = this.calibration.CurrentCalibStateOutput;

            /* from functionblock */
            slowDisplayBuffer.SoundRecordingActiveInput = this.soundRecordingBlock.SoundRecordingActiveOutput;
            slowDisplayBuffer.SoundBufferStartInput = this.soundRecordingBlock.SoundBufferStartOutput;

            /* from weather averager functionblock */
            slowDisplayBuffer.WeatherAveragerInputs = this.weatherAverager.Outputs;

            /* from GPS functionblock */
            slowDisplayBuffer.GpsDataInputs = this.gpsData.Outputs;
        }

        virtual protected void InitializeLoggingStuff()
        {
            // overridden in the derived class
        }

        protected void InitializeSLMSetupParameters()
        {
            /* Setup parameters */
            // Undefined first, so the write of the default value reaches the handler, which turns the frontend's preset off.
            this.setupParameters["StopMode"].Undefined = true;
            // Writing Manual with the parameter undefined puts the frontend preset Off at start-up
            // through StopModeAfterChangeHandler.
            this.setupParameters["StopMode"].Value = StopMode.Manual;
            this.setupParameters["PresetTimespan"].Enabled = false;
            this.setupParameters["PresetTimespan"].Active = false;
            // The preset span is set to 30 s while disabled, so a later switch to Preset sends 30
            // to the frontend.
            this.setupParameters["PresetTimespan"].ValueTimeSpan = TimeSpan.FromSeconds(30);

            // Seeded from the frontend with measurement support, otherwise Z, so the parameter
            // starts out agreeing with the hardware.
            this.setupParameters["PeakFreqWeight"].Value = this.measurementsSupported ? this.frontend.Settings.PeakFreqWeight : FreqWeight.Z;

            // Seeded from the statistics block when one exists, otherwise Leq.
            this.setupParameters["StatisticsBase"].Value = this.statistics != null ? this.statistics.StatisticsBase : StatisticsBase.Leq;
            // After the values its lists hold, so a value that leaves a list moves to its counterpart.
            this.setupParameters["BroadBandFreqWeight"].Value = this.measurementsSupported ? this.frontend.Settings.BroadBandFreqWeight : BroadBandFreqWeight.ZZ;

            // The seven default percentiles go to StatisticsPercentile1 to StatisticsPercentile7
            // in order: 1 to Percentile1, 50 to Percentile4, 99 to Percentile7.
            float[] percentiles = new float[7] { 1, 5, 10, 50, 90, 95, 99 };
            for (int ix = 0; ix < percentiles.Length; ix++)
            {
                this.setupParameters["StatisticsPercentile" + (ix + 1).ToString()].ValueSingle = percentiles[ix];
            }
        }

        /// <summary>
        /// Hooks the SLM after-change and before-change handlers.
        /// DisconnectSetupParameterEventHandlers removes exactly this set, so the two lists must be
        /// kept in step.
        /// </summary>
        public void InitializeSLMSetupParameterEvents()
        {
            /* Setup parameter events */
            this.setupParameters["StopMode"].AfterChange += new ParameterEventHandler(this.StopModeAfterChangeHandler);
            this.setupParameters["StopMode"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StopModeBeforeChangeHandler);

            this.setupParameters["PresetTimespan"].AfterChange += new ParameterEventHandler(this.PresetTimespanAfterChangeHandler);
            this.setupParameters["PresetTimespan"].BeforeChange += new ParameterBeforeChangeEventHandler(this.PresetTimespanBeforeChangeHandler);

            this.setupParameters["BroadBandFreqWeight"].AfterChange += new ParameterEventHandler(this.BroadBandFreqWeightAfterChangeHandler);
            this.setupParameters["BroadBandFreqWeight"].BeforeChange += new ParameterBeforeChangeEventHandler(this.BroadBandFreqWeightBeforeChangeHandler);

            this.setupParameters["PeakFreqWeight"].AfterChange += new ParameterEventHandler(this.PeakFreqWeightAfterChangeHandler);
            this.setupParameters["PeakFreqWeight"].BeforeChange += new ParameterBeforeChangeEventHandler(this.PeakFreqWeightBeforeChangeHandler);

            this.setupParameters["StatisticsBase"].AfterChange += new ParameterEventHandler(this.StatisticsBaseAfterChangeHandler);
            this.setupParameters["StatisticsBase"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsBaseBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile1"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile1"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile2"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile2"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile3"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile3"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile4"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile4"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile5"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile5"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile6"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile6"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile7"].AfterChange += new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile7"].BeforeChange += new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["LAeqdTPeriodTime"].AfterChange += new ParameterEventHandler(this.LAeqdTPeriodTimeAfterChangeHandler);
            this.setupParameters["LAeqdTPeriodTime"].BeforeChange += new ParameterBeforeChangeEventHandler(this.LAeqdTPeriodTimeBeforeChangeHandler);

        }

        /// <summary>
        /// Returns a DateTime.MinValue stamp when recording is off or the measurement is not
        /// running. Off and Automatic are rejected as caller modes and throw
        /// InvalidOperationException.
        /// </summary>
        public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
        {
            // Enter sits inside the try, so Leave in finally runs on the early return, on the
            // exception and on the normal return of the block's SetActiveEvent stamp.
            DateTimeZone result;

            result = new DateTimeZone(DateTime.MinValue);

            try
            {
                Enter();

                if (
                    (actualRecordingMode == SoundRecordingMode.Off) ||
                    (stateMachine.CurrentState != MeasurementStateMachine.States.Running)
                   )
                {
                    return result;
                }
                if (
                    (callersMode == SoundRecordingMode.Off) ||
                    (callersMode == SoundRecordingMode.Automatic))
                {
                    throw new InvalidOperationException("MeasurementMachineSLMCPB.SoundRecording: callersMode not valid.");
                }

                return soundRecordingBlock.SetActiveEvent(callersMode, setSoundRecordingOn);
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Runs until triggerInputRunning is cleared, reading the trigger source at the top of each
        /// outer pass. The VoltageLevel and None cases loop on the same flag and do not read the
        /// source again, so leaving them also ends the outer loop.
        /// </summary>
        public override void ExecuteTriggerInput()
        {
            voltageLevelEvent = true;

            bool oldLevel = false;

            while (this.triggerInputRunning)
            {
                TriggerInputType triggerInput = this.triggerInputSource;

                switch (triggerInput)
                {
                    case TriggerInputType.VoltageAt:
                        {
                            // Both voltage displays are made undefined because this mode does not
                            // measure the voltage. The null checks tolerate models without these
                            // parameters.
                            if (this.model.SystemParameters["TriggerInputVoltageStatus"] != null)
                            {
                                this.model.SystemParameters["TriggerInputVoltageStatus"].Undefined = true;
                            }

                            if (this.model.OutputParameters["TriggerInputVoltage"] != null)
                            {
                                this.model.OutputParameters["TriggerInputVoltage"].Undefined = true;
                            }

                            // WaitForMatronSwitch blocks in the frontend. Each return fires one
                            // EventZH0666, and the outer loop then waits again.
                            frontend.WaitForMatronSwitch();
                            this.EventZH0666();

                            break;

                        }
                    case TriggerInputType.VoltageLevel:
                        {
                            if (this.model.SystemParameters["TriggerInputVoltageStatus"] != null)
                            {
                                this.model.SystemParameters["TriggerInputVoltageStatus"].Undefined = true;
                            }

                            if (this.model.OutputParameters["TriggerInputVoltage"] != null)
                            {
                                this.model.OutputParameters["TriggerInputVoltage"].Undefined = true;
                            }

                            // Polls the external trigger level every 500 ms until the running flag
                            // is cleared.
                            while (this.triggerInputRunning)
                            {
                                PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(500);

                                bool level = this.frontend.Settings.ExternalTrigger;

                                // voltageLevelEvent stays set while Running until the sound
                                // block's maximum duration is exhausted, and is cleared whenever
                                // the state is not Running.
                                if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                                {
                                    if (voltageLevelEvent)
                                    {
                                        if (soundRecordingBlock.MaxDurationExhausted)
                                        {
                                            voltageLevelEvent = false;
                                        }
                                    }
                                }
                                else
                                    voltageLevelEvent = false;

                                // A level change must be seen on two consecutive polls before it
                                // is taken, and a falling edge (new level false) sets
                                // voltageLevelEvent again. Example: with oldLevel false and polls
                                // true, true, levelCnt goes 1 then 2 and oldLevel becomes true. A
                                // lone true between falses resets the count.
                                if (level != oldLevel)
                                {
                                    levelCnt++;
                                    if (levelCnt >= 2)
                                    {
                                        oldLevel = level;
                                        levelCnt = 0;

                                        if (!level)
                                        {
                                            voltageLevelEvent = true;
                                        }
                                    }
                                }
                                else
                                {
                                    levelCnt = 0;
                                }

                                // While the flag is set, EventVoltageLevel is called on every poll
                                // with the current level, not only on edges.
                                if (voltageLevelEvent)
                                {
                                    EventVoltageLevel(level);
                                }
                            }
                            break;
                        }
                    case TriggerInputType.None:
                        {
                            while (this.triggerInputRunning)
                            {
                                // Without a trigger source, the tacho voltage is shown on both the
                                // system and output parameters.
                                float voltageVal = this.frontend.Settings.TachoVoltage;

                                if (this.model.SystemParameters["TriggerInputVoltageStatus"] != null)
                                {
                                    this.model.SystemParameters["TriggerInputVoltageStatus"].ValueSingle = voltageVal;
                                }

                                if (this.model.OutputParameters["TriggerInputVoltage"] != null)
                                {
                                    this.model.OutputParameters["TriggerInputVoltage"].ValueSingle = voltageVal;
                                }

                                // Ten 500 ms sleeps give about 5 s between readings, while the
                                // running flag is still checked every 500 ms so a stop is noticed
                                // quickly.
                                for( int ix = 10 ; (ix > 0) && this.triggerInputRunning ; ix-- )
                                {
                                    PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(500);
                                }
                            }

                            // Leaving this mode clears both voltage displays.
                            if (this.model.SystemParameters["TriggerInputVoltageStatus"] != null)
                            {
                                this.model.SystemParameters["TriggerInputVoltageStatus"].Undefined = true;
                            }

                            if (this.model.OutputParameters["TriggerInputVoltage"] != null)
                            {
                                this.model.OutputParameters["TriggerInputVoltage"].Undefined = true;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Removes sound recording choices this machine does not offer: entry 9 of the mode list
        /// for all but one instrument type, and the first frequency weighting entry whose value is
        /// 5.
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            IParameter soundRecordingModeParam = this.setupParameters["SoundRecordingMode"];
            ValueDomainListRecord valueDomainList = null;

            /* PreRecording values that are not allowed */
            this.soundRecordingBlock.PostRecordingOffset = 1;
            if (model.InstrumentType != InstrumentTypes.Type2250)
            {
                // List[9] is taken by position, so the mode list must hold at least ten entries or
                // the indexer throws.
                valueDomainList = soundRecordingModeParam.List[9];
                soundRecordingModeParam.List.Remove(valueDomainList);
            }

            IParameter soundRecordingFrequencyWeightingParam = this.setupParameters["SoundRecordingFrequencyWeighting"];
            for (int ix = 0; ix < soundRecordingFrequencyWeightingParam.List.Count; ix++)
            {
                // The loop breaks right after removing, so the index shift caused by Remove cannot
                // skip an entry.
                if ((int)(soundRecordingFrequencyWeightingParam.List[ix].Value) == 5 /*fw3*/)
                {
                    valueDomainList = soundRecordingFrequencyWeightingParam.List[ix];
                    soundRecordingFrequencyWeightingParam.List.Remove(valueDomainList);
                    break;
                }
            }
        }

        /// <summary>
        /// Hooks the seven occupational health parameters.
        /// DisconnectOccupationalHealthParameterEventHandlers removes the same set and is called
        /// from Dispose.
        /// </summary>
        public virtual void InitializeOccupationalHealthSetupParameterEvents()
        {
            this.setupParameters["ExchangeRate"].AfterChange += new ParameterEventHandler(this.ExchangeRateAfterChangeHandler);
            this.setupParameters["ExchangeRate"].BeforeChange += new ParameterBeforeChangeEventHandler(this.ExchangeRateBeforeChangeHandler);
            
            this.setupParameters["TimeWeightingUS"].AfterChange += new ParameterEventHandler(this.TimeWeightingUSAfterChangeHandler);
            this.setupParameters["TimeWeightingUS"].BeforeChange += new ParameterBeforeChangeEventHandler(this.TimeWeightingUSBeforeChangeHandler);

            this.setupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(this.ExposureTimeAfterChangeHandler);
            this.setupParameters["ExposureTime"].BeforeChange += new ParameterBeforeChangeEventHandler(this.ExposureTimeBeforeChangeHandler);

            this.setupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(this.ReferenceTimeAfterChangeHandler);
            this.setupParameters["ReferenceTime"].BeforeChange += new ParameterBeforeChangeEventHandler(this.ReferenceTimeBeforeChangeHandler);

            this.setupParameters["ThresholdLevel"].AfterChange += new ParameterEventHandler(this.ThresholdLevelAfterChangeHandler);
            this.setupParameters["ThresholdLevel"].BeforeChange += new ParameterBeforeChangeEventHandler(this.ThresholdLevelBeforeChangeHandler);

            this.setupParameters["CriterionLevel"].AfterChange += new ParameterEventHandler(this.CriterionLevelAfterChangeHandler);
            this.setupParameters["CriterionLevel"].BeforeChange += new ParameterBeforeChangeEventHandler(this.CriterionLevelBeforeChangeHandler);

            this.setupParameters["PeaksOverLevel"].AfterChange += new ParameterEventHandler(this.PeaksOverLevelAfterChangeHandler);
            this.setupParameters["PeaksOverLevel"].BeforeChange += new ParameterBeforeChangeEventHandler(this.PeaksOverLevelBeforeChangeHandler);
        }

        /// <summary>
        /// Mirror of InitializeSLMSetupParameterEvents. The base class then removes its own
        /// handlers.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            /* Setup parameter events */
            this.setupParameters["StopMode"].AfterChange -= new ParameterEventHandler(this.StopModeAfterChangeHandler);
            this.setupParameters["StopMode"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StopModeBeforeChangeHandler);

            this.setupParameters["PresetTimespan"].AfterChange -= new ParameterEventHandler(this.PresetTimespanAfterChangeHandler);
            this.setupParameters["PresetTimespan"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.PresetTimespanBeforeChangeHandler);

            this.setupParameters["BroadBandFreqWeight"].AfterChange -= new ParameterEventHandler(this.BroadBandFreqWeightAfterChangeHandler);
            this.setupParameters["BroadBandFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.BroadBandFreqWeightBeforeChangeHandler);

            this.setupParameters["PeakFreqWeight"].AfterChange -= new ParameterEventHandler(this.PeakFreqWeightAfterChangeHandler);
            this.setupParameters["PeakFreqWeight"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.PeakFreqWeightBeforeChangeHandler);

            this.setupParameters["StatisticsBase"].AfterChange -= new ParameterEventHandler(this.StatisticsBaseAfterChangeHandler);
            this.setupParameters["StatisticsBase"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsBaseBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile1"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile1"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile2"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile2"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile3"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile3"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile4"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile4"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile5"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile5"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile6"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile6"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["StatisticsPercentile7"].AfterChange -= new ParameterEventHandler(this.StatisticsPercentileNParameterAfterChangeHandler);
            this.setupParameters["StatisticsPercentile7"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.StatisticsPercentileNParameterBeforeChangeHandler);

            this.setupParameters["LAeqdTPeriodTime"].AfterChange -= new ParameterEventHandler(this.LAeqdTPeriodTimeAfterChangeHandler);
            this.setupParameters["LAeqdTPeriodTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.LAeqdTPeriodTimeBeforeChangeHandler);

            base.DisconnectSetupParameterEventHandlers();
        }
        
        /// <summary>
        /// Occupational health defaults: exchange rate dB4, exposure 7 h 30 min, reference 8 h,
        /// threshold 70, criterion 85, peaks-over 140. Initialize writes them after the handlers
        /// are hooked, so they reach the averager and maxMinPeak.
        /// </summary>
        protected virtual void InitializeOccupationalHealthSetupParameters()
        {
            this.setupParameters["ExchangeRate"].Value = ExchangeRateType.dB4;
            this.setupParameters["ExposureTime"].ValueTimeSpan = TimeSpan.FromHours(7) + TimeSpan.FromMinutes(30);
            this.setupParameters["ReferenceTime"].ValueTimeSpan = TimeSpan.FromHours(8);
            this.setupParameters["ThresholdLevel"].ValueDouble = 70;
            this.setupParameters["CriterionLevel"].ValueDouble = 85;
            this.setupParameters["PeaksOverLevel"].ValueDouble = 140;
        }

        #region Disconnect Parameter Events
            
        /// <summary>
        /// Removes the handlers InitializeOccupationalHealthSetupParameterEvents added. Removing a
        /// delegate that was never added does nothing, so a second call is harmless.
        /// </summary>
        public virtual void DisconnectOccupationalHealthParameterEventHandlers()
        {
            this.setupParameters["ExchangeRate"].AfterChange -= new ParameterEventHandler(this.ExchangeRateAfterChangeHandler);
            this.setupParameters["ExchangeRate"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.ExchangeRateBeforeChangeHandler);

            this.setupParameters["TimeWeightingUS"].AfterChange -= new ParameterEventHandler(this.TimeWeightingUSAfterChangeHandler);
            this.setupParameters["TimeWeightingUS"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.TimeWeightingUSBeforeChangeHandler);

            this.setupParameters["ExposureTime"].AfterChange -= new ParameterEventHandler(this.ExposureTimeAfterChangeHandler);
            this.setupParameters["ExposureTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.ExposureTimeBeforeChangeHandler);

            this.setupParameters["ReferenceTime"].AfterChange -= new ParameterEventHandler(this.ReferenceTimeAfterChangeHandler);
            this.setupParameters["ReferenceTime"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.ReferenceTimeBeforeChangeHandler);

            this.setupParameters["ThresholdLevel"].AfterChange -= new ParameterEventHandler(this.ThresholdLevelAfterChangeHandler);
            this.setupParameters["ThresholdLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.ThresholdLevelBeforeChangeHandler);

            this.setupParameters["CriterionLevel"].AfterChange -= new ParameterEventHandler(this.CriterionLevelAfterChangeHandler);
            this.setupParameters["CriterionLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.CriterionLevelBeforeChangeHandler);

            this.setupParameters["PeaksOverLevel"].AfterChange -= new ParameterEventHandler(this.PeaksOverLevelAfterChangeHandler);
            this.setupParameters["PeaksOverLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(this.PeaksOverLevelBeforeChangeHandler);
        }


        #endregion

        /// <summary>
        /// Adjust parameters to BroadBandFreqWeight
        /// </summary>
        /// <param name="freqWeight">BroadBandFreqWeight</param>
        protected void AdjustParametersToNewBBFreqWeight(BroadBandFreqWeight freqWeight)
        {
            // A pair without Z (AC, BC) turns every Z entry in the dependent lists into its C or A
            // counterpart, and a pair with Z (AZ, CZ, BZ, ZZ) does the reverse. Lists are rebuilt
            // position by position, and a selected value that leaves a list is moved to its
            // counterpart after the new list is set.
            IParameter parameter;
            FreqWeight broadBandSelected;
            IValueDomainExplicitList valueDomain;
            object[] aux;
            int ix;
            FreqWeight broadBand;
            HeadphoneOutputType headphoneSelected;
            object[] newVD;
            int i, j;
            HeadphoneOutputType headphone;
            FreqWeight soundRecPeakFW;
            int iy;
            FreqWeight freqW;
            AUXOutputType auxSelected;
            int iz;
            AUXOutputType aux2;
            StatisticsBase statisticsBaseSelected;
            int ixx;
            StatisticsBase statistic;
            FreqWeight cpbFreqWeightSelected;
            int ih;
            FreqWeight cpbFreqWeight;

            // Branch for weighting pairs without Z. A BroadBandFreqWeight named in neither branch
            // leaves every list untouched.
            if (freqWeight == BroadBandFreqWeight.AC ||
                 freqWeight == BroadBandFreqWeight.BC)
            {
                // PeakFreqWeight
                parameter = this.setupParameters["PeakFreqWeight"];

                // The selected value is read before the list is replaced, so it can be moved
                // afterwards if its entry has gone.
                broadBandSelected = (FreqWeight)parameter.Value;

                // The new list is written into the first value-domain element, which must be an
                // explicit list or the cast throws. The list is rebuilt from the parameter's
                // current entries, position by position.
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new object[parameter.List.Count];
                for (ix = 0; ix < parameter.List.Count; ix++)
                {
                    broadBand = (FreqWeight)parameter.List[ix].Value;

                    if (broadBand == FreqWeight.Z)
                    {
                        // replace
                        aux[ix] = FreqWeight.C;
                    }
                    else
                    {
                        // keep
                        aux[ix] = broadBand;
                    }
                }
                valueDomain.ListValues = aux;
                this.model.Localization.Localize(parameter, parameter.Name);

                // A selected Z is moved to C after the rebuilt list, which now holds C in its
                // place, is set.
                if (broadBandSelected == FreqWeight.Z)
                {
                    parameter.Value = FreqWeight.C;
                }

                // HeadphoneOutput
                parameter = this.systemParameters["HeadphoneOutput"];

                headphoneSelected = (HeadphoneOutputType)(parameter.Value);

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                // The headphone list is first reset to these five entries, then rebuilt from them
                // into four. Input is dropped and InputZWeighted becomes InputAWeighted. The
                // result is AnnotationsOnly, InputAWeighted, InputBWeighted, InputCWeighted.
                newVD = new object[5] {
                                        HeadphoneOutputType.AnnotationsOnly,
                                        HeadphoneOutputType.InputZWeighted,
                                        HeadphoneOutputType.InputBWeighted,
                                        HeadphoneOutputType.InputCWeighted,
                                        HeadphoneOutputType.Input};

                valueDomain.ListValues = newVD;

                // Count - 1 slots are enough because the fixed list holds exactly one Input entry,
                // and that is the only entry skipped.
                aux = new object[parameter.List.Count - 1];
                i = 0;
                j = 0;
                for (; i < parameter.List.Count; i++)
                {
                    headphone = (HeadphoneOutputType)parameter.List[i].Value;

                    if (headphone == HeadphoneOutputType.InputZWeighted)
                    {
                        // replace
                        aux[j++] = HeadphoneOutputType.InputAWeighted;
                    }
                    else if (headphone == HeadphoneOutputType.Input)
                    {
                        // We allow for implicit elimination (i.e. don't copy ...)
                    }
                    else
                    {
                        // keep all others
                        aux[j++] = headphone;
                    }
                }

                // A selected Input is moved to InputCWeighted while Input is still listed, before
                // the shortened list is set.
                if (headphoneSelected == HeadphoneOutputType.Input)
                {
                    // changed to be set normally
                    parameter.Value = HeadphoneOutputType.InputCWeighted;
                }
                valueDomain.ListValues = aux;
                // InputZWeighted is moved only after the new list, in which InputAWeighted now
                // exists, is in place.
                if (headphoneSelected == HeadphoneOutputType.InputZWeighted)
                {
                    parameter.Value = HeadphoneOutputType.InputAWeighted;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // SoundPeakFrequencyWeighting
                parameter = this.setupParameters["SoundRecordingFrequencyWeighting"];

                // Same Z-to-C substitution for the sound recording weighting, with the selected
                // value kept in step.
                soundRecPeakFW = (FreqWeight)parameter.Value;

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new object[parameter.List.Count];
                for (iy = 0; iy < parameter.List.Count; iy++)
                {
                    freqW = (FreqWeight)parameter.List[iy].Value;

                    if (freqW == FreqWeight.Z)
                    {
                        // replace
                        aux[iy] = FreqWeight.C;
                    }
                    else
                    {
                        // keep
                        aux[iy] = freqW;
                    }
                }
                valueDomain.ListValues = aux;
                if (soundRecPeakFW == FreqWeight.Z)
                {
                    // Reset value
                    parameter.Value = FreqWeight.C;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // AUXOutput
                parameter = this.setupParameters["AuxOutput"];

                // Both Z-weighted AUX choices, input and intensity, move to their A-weighted
                // counterparts, in the list and in the selected value.
                auxSelected = (AUXOutputType)parameter.Value;

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new Object[parameter.List.Count];
                for (iz = 0; iz < parameter.List.Count; iz++)
                {
                    aux2 = (AUXOutputType)parameter.List[iz].Value;

                    if (aux2 == AUXOutputType.InputZWeighted)
                    {
                        // replace
                        aux[iz] = AUXOutputType.InputAWeighted;
                    }
                    else if (aux2 == AUXOutputType.IntensityZWeighted)
                    {
                        // replace
                        aux[iz] = AUXOutputType.IntensityAWeighted;
                    }
                    else
                    {
                        // keep
                        aux[iz] = aux2;
                    }
                }
                valueDomain.ListValues = aux;
                if (auxSelected == AUXOutputType.InputZWeighted)
                {
                    // Reset value
                    parameter.Value = AUXOutputType.InputAWeighted;
                }
                else if (auxSelected == AUXOutputType.IntensityZWeighted)
                {
                    // Reset value
                    parameter.Value = AUXOutputType.IntensityAWeighted;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // StatisticsBase
                parameter = this.setupParameters["StatisticsBase"];

                // B-based statistics bases map to A-based ones or Leq: LBeq to Leq, LBF to LAF,
                // LBS to LAS, for both the list and the selected value.
                statisticsBaseSelected = (StatisticsBase)parameter.Value;

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new Object[parameter.List.Count];
                for (ixx = 0; ixx < parameter.List.Count; ixx++)
                {
                    statistic = (StatisticsBase)parameter.List[ixx].Value;

                    if (statistic == StatisticsBase.LBeq)
                    {
                        // replace
                        aux[ixx] = StatisticsBase.Leq;
                    }
                    else if (statistic == StatisticsBase.LBF)
                    {
                        // replace
                        aux[ixx] = StatisticsBase.LAF;
                    }
                    else if (statistic == StatisticsBase.LBS)
                    {
                        // replace
                        aux[ixx] = StatisticsBase.LAS;
                    }
                    else
                    {
                        // keep
                        aux[ixx] = statistic;
                    }
                }
                valueDomain.ListValues = aux;
                if (statisticsBaseSelected == StatisticsBase.LBeq)
                {
                    // Reset value
                    parameter.Value = StatisticsBase.Leq;
                }
                else if (statisticsBaseSelected == StatisticsBase.LBF)
                {
                    // Reset value
                    parameter.Value = StatisticsBase.LAF;
                }
                else if (statisticsBaseSelected == StatisticsBase.LBS)
                {
                    // Reset value
                    parameter.Value = StatisticsBase.LAS;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // CpbFreqWeight
                parameter = this.setupParameters["CpbFreqWeight"];

                // CpbFreqWeight is handled only when the parameter is present. Here the list is
                // localized before a selected Z is moved to C.
                if (parameter != null)
                {
                    cpbFreqWeightSelected = (FreqWeight)parameter.Value;

                    valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                    aux = new object[parameter.List.Count];
                    for (ih = 0; ih < parameter.List.Count; ih++)
                    {
                        cpbFreqWeight = (FreqWeight)parameter.List[ih].Value;

                        if (cpbFreqWeight == FreqWeight.Z)
                        {
                            // replace
                            aux[ih] = FreqWeight.C;
                        }
                        else
                        {
                            // keep
                            aux[ih] = cpbFreqWeight;
                        }
                    }
                    valueDomain.ListValues = aux;
                    this.model.Localization.Localize(parameter, parameter.Name);
                    if (cpbFreqWeightSelected == FreqWeight.Z)
                    {
                        parameter.Value = FreqWeight.C;
                    }
                }
            }
            else if (freqWeight == BroadBandFreqWeight.AZ || freqWeight == BroadBandFreqWeight.CZ ||
                      freqWeight == BroadBandFreqWeight.BZ || freqWeight == BroadBandFreqWeight.ZZ)
            {
                // PeakFreqWeight
                parameter = this.setupParameters["PeakFreqWeight"];

                broadBandSelected = (FreqWeight)parameter.Value;

                // Rebuilt position by position as in the other branch. A list that already held
                // both C and Z keeps the same number of entries.
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new object[parameter.List.Count];
                for (ix = 0; ix < parameter.List.Count; ix++)
                {
                    broadBand = (FreqWeight)parameter.List[ix].Value;

                    if (broadBand == FreqWeight.C)
                    {
                        // replace
                        aux[ix] = FreqWeight.Z;
                    }
                    else
                    {
                        // keep
                        aux[ix] = broadBand;
                    }
                }

                valueDomain.ListValues = aux;
                if (broadBandSelected == FreqWeight.C)
                {
                    // Reset value
                    parameter.Value = FreqWeight.Z;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // HeadphoneOutput
                parameter = this.systemParameters["HeadphoneOutput"];

                headphoneSelected = (HeadphoneOutputType)(parameter.Value);

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                // Same fixed five-entry reset. It holds no InputAWeighted, so the rebuilt list is
                // AnnotationsOnly, InputZWeighted, InputBWeighted, InputCWeighted.
                newVD = new object[5] {
                                        HeadphoneOutputType.AnnotationsOnly,
                                        HeadphoneOutputType.InputZWeighted,
                                        HeadphoneOutputType.InputBWeighted,
                                        HeadphoneOutputType.InputCWeighted,
                                        HeadphoneOutputType.Input };

                valueDomain.ListValues = newVD;

                aux = new object[parameter.List.Count - 1];
                i = 0;
                j = 0;
                for (; i < parameter.List.Count; i++)
                {
                    headphone = (HeadphoneOutputType)parameter.List[i].Value;

                    if (headphone == HeadphoneOutputType.InputAWeighted)
                    {
                        // replace
                        aux[j++] = HeadphoneOutputType.InputZWeighted;
                    }
                    else if (headphone == HeadphoneOutputType.Input)
                    {
                        // We allow for implicit elimination (i.e. don't copy ...)
                    }
                    else
                    {
                        // keep
                        aux[j++] = headphone;
                    }
                }

                // A selected Input moves to InputCWeighted before the shortened list is set, as in
                // the other branch.
                if (headphoneSelected == HeadphoneOutputType.Input)
                {
                    parameter.Value = HeadphoneOutputType.InputCWeighted;
                }
                valueDomain.ListValues = aux;
                // A selected InputAWeighted, no longer listed, moves to InputZWeighted.
                if (headphoneSelected == HeadphoneOutputType.InputAWeighted)
                {
                    // Reset value
                    parameter.Value = HeadphoneOutputType.InputZWeighted;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // SoundPeakFrequencyWeighting
                parameter = this.setupParameters["SoundRecordingFrequencyWeighting"];

                soundRecPeakFW = (FreqWeight)parameter.Value;

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new object[parameter.List.Count];
                for (iy = 0; iy < parameter.List.Count; iy++)
                {
                    freqW = (FreqWeight)parameter.List[iy].Value;

                    if (freqW == FreqWeight.C)
                    {
                        // replace
                        aux[iy] = FreqWeight.Z;
                    }
                    else
                    {
                        // keep
                        aux[iy] = freqW;
                    }
                }

                valueDomain.ListValues = aux;
                if (soundRecPeakFW == FreqWeight.C)
                {
                    // Reset value
                    parameter.Value = FreqWeight.Z;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // AUXOutput
                parameter = this.setupParameters["AuxOutput"];

                auxSelected = (AUXOutputType)parameter.Value;

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new Object[parameter.List.Count];
                for (iz = 0; iz < parameter.List.Count; iz++)
                {
                    aux2 = (AUXOutputType)parameter.List[iz].Value;

                    // Input and intensity A-weighted AUX choices move to their Z-weighted
                    // counterparts.
                    if (aux2 == AUXOutputType.InputAWeighted)
                    {
                        // replace
                        aux[iz] = AUXOutputType.InputZWeighted;
                    }
                    else if (aux2 == AUXOutputType.IntensityAWeighted)
                    {
                        // replace
                        aux[iz] = AUXOutputType.IntensityZWeighted;
                    }
                    else
                    {
                        // keep
                        aux[iz] = aux2;
                    }
                }

                valueDomain.ListValues = aux;
                if (auxSelected == AUXOutputType.InputAWeighted)
                {
                    // Reset value
                    parameter.Value = AUXOutputType.InputZWeighted;
                }
                else if (auxSelected == AUXOutputType.IntensityAWeighted)
                {
                    // Reset value
                    parameter.Value = AUXOutputType.IntensityZWeighted;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // StatisticsBase
                parameter = this.setupParameters["StatisticsBase"];

                statisticsBaseSelected = (StatisticsBase)parameter.Value;

                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                aux = new Object[parameter.List.Count];
                for (ixx = 0; ixx < parameter.List.Count; ixx++)
                {
                    statistic = (StatisticsBase)parameter.List[ixx].Value;

                    // Leq to LBeq, LAF to LBF, LAS to LBS, with the selected value following
                    // below.
                    if (statistic == StatisticsBase.Leq)
                    {
                        // replace
                        aux[ixx] = StatisticsBase.LBeq;
                    }
                    else if (statistic == StatisticsBase.LAF)
                    {
                        // replace
                        aux[ixx] = StatisticsBase.LBF;
                    }
                    else if (statistic == StatisticsBase.LAS)
                    {
                        // replace
                        aux[ixx] = StatisticsBase.LBS;
                    }
                    else
                    {
                        // keep
                        aux[ixx] = statistic;
                    }
                }
                valueDomain.ListValues = aux;

                if (statisticsBaseSelected == StatisticsBase.Leq)
                {
                    // Reset value
                    parameter.Value = StatisticsBase.LBeq;
                }
                else if (statisticsBaseSelected == StatisticsBase.LAF)
                {
                    // Reset value
                    parameter.Value = StatisticsBase.LBF;
                }
                else if (statisticsBaseSelected == StatisticsBase.LAS)
                {
                    // Reset value
                    parameter.Value = StatisticsBase.LBS;
                }

                this.model.Localization.Localize(parameter, parameter.Name);

                // CpbFreqWeight
                parameter = this.setupParameters["CpbFreqWeight"];

                // Optional CPB weighting: C becomes Z in the list and in the selected value, then
                // the parameter is localized.
                if (parameter != null)
                {
                    cpbFreqWeightSelected = (FreqWeight)parameter.Value;

                    valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                    aux = new object[parameter.List.Count];
                    for (ih = 0; ih < parameter.List.Count; ih++)
                    {
                        cpbFreqWeight = (FreqWeight)parameter.List[ih].Value;

                        if (cpbFreqWeight == FreqWeight.C)
                        {
                            // replace
                            aux[ih] = FreqWeight.Z;
                        }
                        else
                        {
                            // keep
                            aux[ih] = cpbFreqWeight;
                        }
                    }
                    valueDomain.ListValues = aux;

                    if (cpbFreqWeightSelected == FreqWeight.C)
                    {
                        parameter.Value = FreqWeight.Z;
                    }

                    this.model.Localization.Localize(parameter, parameter.Name);
                }
            }
        }

        /// <summary>
        /// Starting from Paused or Stored runs a chain of checks, any of which can abandon the
        /// start. A running measurement skips them and goes straight to the transition, which is
        /// then skipped only while calibrating.
        /// </summary>
        public override void PauseContinue()
        {
            // Traces parameter usage with a label chosen from the current state: Pausing when
            // Running, otherwise Continuing.
            if (traceParameterUsage.TraceInfo)
            {
                TraceOutputParameterUsage(
                    (this.stateMachine.CurrentState == MeasurementStateMachine.States.Running) ?
                    "Pausing" : "Continuing");
            }

            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused || stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                if (!lC.Valid())
                {
                    return;
                }
                
                // Each failed check returns silently, with no transition and no display resume.
                if (!SpeedTestResult())
                {
                    return;
                }

                if (!setupParamValidation.Validate())
                {
                    return;
                }

                // If this is the MainDevice and SoundRecordingMode is not off 
                // need a SD card to store & then display sound recordings
                if (model.CurrentDevice.IsMainDevice)
                {
                    SoundRecordingMode prop = (SoundRecordingMode)this.model.SetupParameters["SoundRecordingMode"].Value;
                    if (prop != SoundRecordingMode.Off)
                    {
                        model.QueryUser(this.model.Localization.GetString("GUI.SoundSDCardRequired"),
                                        PopUpButtons.Ok,
                                        PopUpSeverity.Error);
                        return;
                    }
                }  

                // With sound recording on, automatic gain on and the query flag set, the user is
                // asked, unless the model's TimerStart flag is set. No or Cancel abandon the
                // start. Yes clears the flag, so the question is not asked again, and the start
                // continues.
                if (
                    (!model.Timers.TimerStart) &&
                    (SoundRecordingMode.Off != (SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value) &&
                    (AutomaticGainControlType.On == (AutomaticGainControlType)model.SetupParameters["SoundRecordingAutomaticGainControl"].Value) &&
                    model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean
                    )
                {
                    // reset pre/postamp
                    PopUpAnswer popUpAnwser;
                    popUpAnwser = this.model.QueryUser(this.model.Localization.GetString("GUI.SoundAutomaticGainQuery"),
                                            PopUpButtons.YesAndNo,
                                            PopUpSeverity.Information, this.model.Localization.GetString("GUI.General.MessageBoxPrompt"));

                    if (popUpAnwser == PopUpAnswer.Cancel)
                    {
                        return;
                    }
                    else if (popUpAnwser == PopUpAnswer.No)
                    {
                        return;
                    }
                    else if (popUpAnwser == PopUpAnswer.Yes)
                    {
                        model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean = false;
                        this.SetupParameterChanged(true);
                    }
                }

                // Only a measurement with no elapsed time resumes post-processing and shows the
                // CCLD warnings. Cancelling the transducer warning abandons the start.
                if (this.slowDisplayBuffer.ElapsedTime == 0)
                {
                    templateModel.PostProcessingResumeUpdate(false);

                    if (HardwareCCLDIncompatible && !model.Timers.TimerStart)  // avoid confusion at POR
                    {
                        model.QueryUser(model.Localization.GetString("GUI.CCLDRequireUpdate"), PopUpButtons.Ok, PopUpSeverity.Warning);
                    }

                    if (
                        (CCLDTransducerOnTopSocket() && !model.Timers.TimerStart) /* avoid confusion at POR */
                        )
                    {
                        PopUpAnswer popUpAnswer;

                        popUpAnswer = this.model.QueryUser(this.model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"),
                                                            PopUpButtons.OkAndCancel,
                                                            PopUpSeverity.Warning);

                        if (popUpAnswer == PopUpAnswer.Cancel)
                        {
                            return;
                        }
                    }
                }

                // AvailableDiskSpace(true) doubles the fixed minimum for a start, so a start can
                // be refused on a disk that would still let a running measurement continue.
                if (AvailableDiskSpace(true) == 0)
                {
                    model.QueryUser(this.model.Localization.GetString("GUI.NoDiskSpaceForMeas"),
                                    PopUpButtons.Ok,
                                    PopUpSeverity.Warning);
                    return;
                }

                // Template must have, when measurement is started
                // make sure!! if a measurement was started with
                // no template defined (i.e in init measurement 
                // define template (in Peak and Max values))
                // save new template
                if (null == model.CurrentTemplate)
                {
                    model.Commands["SaveTemplate"].Execute();
                }
            }

            Enter();
            if (this.calibration.CalibrationActive)
            {
                Leave();
                return;
            }

            // Tone processing is toggled before the state transition, under the lock.
            if (this.isToneAssessmentTemplate && (toneProc != null))
            {
                toneProc.PauseContinue();
            }

            PostProcessingNoise postNoise = templateModel.PostProcessingNoise as PostProcessingNoise;

            // Noise post-processing is reset when leaving Stored or when starting an empty paused
            // measurement, but not when continuing a pause that already has elapsed time.
            if (postNoise != null)
            {
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
                {
                    postNoise.ResetParameters();
                }

                if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused && slowDisplayBuffer.ElapsedTime == 0)
                {
                    postNoise.ResetParameters();
                }
            }

            // With the AUX output set to Generator, the PauseContinueEscape transition is used
            // instead of PauseContinue.
            if ((AUXOutputType)setupParameters["AuxOutput"].Value == AUXOutputType.Generator)
            {
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinueEscape);    
            }
            else
            {
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
            }

            Leave();

            // Display updates are resumed after the lock is released, whichever transition ran.
            this.slowDisplayBuffer.SuspendUpdate = false;
            this.fastDisplayBuffer.SuspendUpdate = false;
        }

        public override void EventVoltageLevel(bool level)
        {
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }
                // Only the LCeqMarker mode driven by the Changed trigger source passes the level
                // on. The Light instruments ignore it.
                switch (model.InstrumentType)
                {
                    case InstrumentTypes.Type2250Light:
                    case InstrumentTypes.Type2250MatronLight:
                        break;
                    case InstrumentTypes.Type2250:
                    case InstrumentTypes.Type2270:
                    default:
                        if (
                            (this.actualRecordingMode == SoundRecordingMode.Level) &&
                            (this.triggerInputSource == TriggerInputType.VoltageLevel))
                        {
                            SoundRecording(SoundRecordingMode.Level, level);
                        }
                        break;
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Sets Init, which makes ActionsBeforeChange and ActionsAfterChange return early until
        /// something clears it. Passing false leaves the buffers' suspend state as it was.
        /// </summary>
        public override void ReInitialize(Boolean suspend)
        {
            Init = true;
            
            if (suspend)
            {
                this.slowDisplayBuffer.SuspendUpdate = suspend;
                this.fastDisplayBuffer.SuspendUpdate = suspend;
            }
        }

        /// <summary>
        /// Sound playback is stopped even while calibrating. The reset itself is skipped during
        /// calibration and needs the user's consent through ConfirmChange(Setup).
        /// </summary>
        public override void Reset()
        {
            bool calibrationActive;

            Enter();
            calibrationActive = calibration.CalibrationActive;
            Leave();

            if (this.model.SoundPlayer != null)
            {
                this.model.SoundPlayer.StopPlaying();
            }

            if (calibrationActive)
            {
                return;
            }

            if (this.ConfirmChange(ConfirmedChange.Setup))
            {
                this.StopActiveEvents();
                
                // Noise post-processing is suspended and reset before the transition and resumed
                // after it, so it does not update during the reset.
                PostProcessingNoise postNoise = templateModel.PostProcessingNoise as PostProcessingNoise;
                
                if (postNoise != null)
                {                    
                    postNoise.SuspendUpdate(true);                    
                    postNoise.ResetParameters();
                }
                
                Enter();

                // With the Generator AUX output, the ResetEscape transition is used.
                if ((AUXOutputType)setupParameters["AuxOutput"].Value == AUXOutputType.Generator)
                {
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.ResetEscape);
                }
                else
                {
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Reset);
                }

                Leave();
                
                // Tone processing is reset after the lock is released.
                if (this.isToneAssessmentTemplate && (toneProc != null))
                {
                    toneProc.Reset();
                }
                
                if (postNoise != null)
                {
                    postNoise.SuspendUpdate(false);
                }

                templateModel.PostProcessingResumeUpdate(false);
                // make sure to stop updates by clicking restart before buildup or escape times have elapsed
                this.slowDisplayBuffer.SuspendUpdate = false;
                this.fastDisplayBuffer.SuspendUpdate = false;
            }
        }

        /// <summary>
        /// Raises the Start transition under the lock. StartUp and ActionsAfterChange call this.
        /// </summary>
        public override void Start()
        {
            Enter();
            /* Change the state */
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);
            Leave();
        }

        public override void StartCICCalibration(CICType typeOfCIC)
        {
            // SLM isn't doing CIC calibration, ...
            throw new NotImplementedException("StartCICCalibration");
        }

        public override void StopCICCalibration()
        {
            // SLM isn't doing CIC calibration, ...
            throw new NotImplementedException("StopCICCalibration");
        }

        /// <summary>
        /// Allowed only from Paused or Stored. Any other state clears the start flag, releases the
        /// lock and throws. The sequence stops the measurement, turns on the internal calibration
        /// signal, applies the calibration settings under Init, then starts and moves to
        /// StartAfterInternalCalib.
        /// </summary>
        public override void StartCalibration()
        {
            Enter();

            if (this.stateMachine.CurrentState == MeasurementStateMachine.States.Paused ||
                this.stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                // Refuses to start a second calibration, and honours a declined
                // ConfirmChange(Setup), by releasing the lock and returning.
                if (this.calibration.CalibrationActive || (!this.ConfirmChange(ConfirmedChange.Setup)))
                {
                    Leave();
                    return;
                }
            
                templateModel.PostProcessingResumeUpdate(false);

                // A CCLD transducer on the top socket triggers a warning. Cancel returns with no
                // state change.
                if (this.CCLDTransducerOnTopSocket())
                {
                    PopUpAnswer popUpAnswer;

                    popUpAnswer = this.model.QueryUser(this.model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"),
                                                        PopUpButtons.OkAndCancel,
                                                        PopUpSeverity.Warning);
                    if (popUpAnswer == PopUpAnswer.Cancel)
                    {
                        Leave();
                        return;
                    }
                }

                // CalibrationActive is set before the Stop transition, so the calibration-guarded
                // methods already refuse work. startCalibrationInProgress keeps StopCalibration
                // out until the whole start sequence has finished.
                this.calibration.CalibrationActive = true;
                this.startCalibrationInProgress = true;

                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);

                // Generate internal calibration signal, start measurements and generate 94 or 124 Db
                this.frontend.Settings.DoInternalCalibration();
                this.frontend.Settings.CalibrationSignal = true;
                // Init stays true while CalibrationSettings writes setup parameters, so any
                // ActionsBeforeChange or ActionsAfterChange reached through those writes returns
                // early instead of cycling the measurement.
                Init = true;

                PRIROLOR.BasicEnv.Hardware.TChannels channel = PRIROLOR.BasicEnv.Hardware.TChannels.Ch1;

                switch ((ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value)
                {
                    case ChannelUsed.Channel1:
                        channel = PRIROLOR.BasicEnv.Hardware.TChannels.Ch1;
                        break;
                    case ChannelUsed.Channel2:
                        channel = PRIROLOR.BasicEnv.Hardware.TChannels.Ch1;
                        break;
                    // BothChannels is not supported here and throws.
                    case ChannelUsed.BothChannels:
                        throw new NotImplementedException();
                }

                // The transducer family read here decides how the calibration block treats the
                // signal.
                this.calibration.TransducerFamily = (FamilyEnum)this.model.GetCurrentTransducer(channel).Family;

                this.CalibrationSettings(true);

                Init = false;
                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);
                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.StartAfterInternalCalib);

                // The lock is released before display updates resume, and taken again only to
                // clear the in-progress flag.
                Leave();

                this.slowDisplayBuffer.SuspendUpdate = false;
                this.fastDisplayBuffer.SuspendUpdate = false;

                Enter();
                this.startCalibrationInProgress = false;
                Leave();
            }
            else
            {
                this.startCalibrationInProgress = false;
                Leave();
                throw new InvalidOperationException("MeasurementMachineSLM.StartCalibration - must be 'Paused' before starting Calibration");
            }
        }

        public override void ContinueCalibration()
        {
        }

        /// <summary>
        /// Clears Init and refCount and starts the machine. It then settles a recovered project,
        /// and either considers an automatic restart of a logging measurement or, when TimerStart
        /// is set, starts the automatic controller.
        /// </summary>
        public override void StartUp()
        {
            Init = false;

            refCount = 0; // just in case something was active before .. (editing via web)

            Start();

            IPersistentDataProject project = model.RecoveredProject;

            // With a recovered project, every model user is made busy while its settings are
            // applied. The dirty flag is cleared and the markers repaired, then the users are
            // released.
            if (project != null)
            {
                // Wait for our paused settings to take effect as a result of reading the project
                for (int i = 0; i < model.ModelUsers.Count; i++)
                {
                    model.ModelUsers[i].WaitBusy(true);
                }

                // Since we have waited for the project to read in its settings, reset its dirty flag
                model.SystemParameters["ProjectDirty"].SetValue(false);

                templateModel.RepairMarkers();

                for (int i = 0; i < model.ModelUsers.Count; i++)
                {
                    model.ModelUsers[i].WaitBusy(false);
                }
            }

            bool timerStarted = model.Timers.TimerStart;  // necessarily true if POR was timed.

            if (!timerStarted)  // just don't do evaluation at POR
            {
                // RestartProjectAutomatic is compared with YES after ToUpper, so any letter case
                // is accepted.
                bool automatic = (ConfigurationManager.AppSettings["RestartProjectAutomatic"].ToUpper() == "YES");

                // Automatic restart applies only when the user's initial last state was Running
                // and the last template is one of the logging types listed.
                if (
                    (this.model.CurrentUser.initialLastMeasState == States.Running) &&
                    (
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLMLight") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_1") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_3") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM-M") ||
                        (model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB-M1_3")
                    )
                   )
                {
                    if (automatic)
                    {
                        int i;
                        for (i = 0; i < model.ModelUsers.Count; i++)
                        {
                            model.ModelUsers[i].WaitBusy(true);
                        }

                        bool continuous = false;
                        if (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB" ||
                            model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM")
                        {
                            continuous = setupParameters["ContinuousLogging"].ValueBoolean;
                        }

                        // Continuous logging writes its own value back with AlwaysUpdate raised
                        // for that write, then restarts.
                        if (continuous)
                        {
                            // reset parameter in case we had entered a finite time to log
                            setupParameters["ContinuousLogging"].AlwaysUpdate = true;
                            setupParameters["ContinuousLogging"].ValueBoolean = setupParameters["ContinuousLogging"].ValueBoolean;
                            setupParameters["ContinuousLogging"].AlwaysUpdate = false;

                            PauseContinue();
                        }
                        else
                        {
                            // read again the total time to be logged
                            TimeSpan totalLoggingTimespanT = setupParameters["TotalLoggingTimespan"].ValueTimeSpan;
                            long totalLoggingTimespan = (long)totalLoggingTimespanT.TotalSeconds;


                            // reset the elapsed time which is the actual elapsed time so far
                            IParameterArray paPT = (IParameterArray)this.outputParameters["ElapsedTime-Group"];
                            IParameter elapTimeT = paPT[0];

                            long elapsedTime = (long)elapTimeT.ValueTimeSpan.TotalSeconds;

                            if ((totalLoggingTimespan - elapsedTime) > 0)
                            {
                                setupParameters["TotalLoggingTimespan"].AlwaysUpdate = true;
                                setupParameters["TotalLoggingTimespan"].ValueTimeSpan = setupParameters["TotalLoggingTimespan"].ValueTimeSpan - elapTimeT.ValueTimeSpan;
                                setupParameters["TotalLoggingTimespan"].AlwaysUpdate = false;

                                PauseContinue();
                            }
                        }
                        
                        this.model.CurrentUser.initialLastMeasState = States.Paused; // in this way it will not reenter

                        for (i = 0; i < model.ModelUsers.Count; i++)
                        {
                            model.ModelUsers[i].WaitBusy(false);
                        }
                    }
                }
            }
            else
            {
                // With TimerStart set, the automatic controller, when one was created, is started
                // instead.
                if (this.autoStarter != null)
                {
                    autoStarter.Start();
                }
            }
        }

        public override void Stop()
        {
            Enter();
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
            Leave();
        }

        /// <summary>
        /// Returns at once unless calibration is active and neither a start nor a stop is in
        /// progress. The result evaluation in CalibrationSettings(false) runs under Init, between
        /// the PauseContinue and Start transitions. CalibrationActive is cleared after the lock is
        /// released.
        /// </summary>
        public override void StopCalibration()
        {
            Enter();
            if (calibration.CalibrationActive == false || startCalibrationInProgress || stopCalibrationInProgress)
            {
                Leave();
                return;
            }
            stopCalibrationInProgress = true;
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);

            Init = true;
            this.CalibrationSettings(false);
            Init = false;
            // The calibration signal is switched off only after the result has been evaluated and
            // the settings restored.
            frontend.Settings.CalibrationSignal = false;
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);
            Leave();

            this.calibration.CalibrationActive = false;
            stopCalibrationInProgress = false;
        }

        /// <summary>
        /// After the Store transition, waits outside the lock for the slow display buffer to finish
        /// updating before returning.
        /// </summary>
        public override void Store()
        {
            Enter();
            if (this.calibration.CalibrationActive)
            {
                Leave();
                return;
            }
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Store);
            Leave();

            this.slowDisplayBuffer.WaitForUpdateDone();
        }

        /// <summary>
        /// Sets both buffers together, with no lock.
        /// </summary>
        public override void SuspendUpdate(bool suspend)
        {
            this.slowDisplayBuffer.SuspendUpdate = suspend;

            this.fastDisplayBuffer.SuspendUpdate = suspend;
        }

        /// <summary>
        /// Go inactive
        /// </summary>
        public override void Suspend()
        {
            // The base suspends first. The windscreen thread is then stopped and joined before the
            // frontend is suspended under the lock.
            base.Suspend();
            this.windScreenAutoDetectRunning = false;
            windScreenAutoDetectThread.Join();

            Enter();
            frontend.Suspend();
            Leave();
        }

        /// <summary>
        /// Wait until active again
        /// </summary>       
        public override void UnSuspend()
        {
            // The frontend resumes before the base class. A new windscreen thread is created on
            // every call, named, started, and given quantum 0 after starting.
            Enter();

            if (this.measurementsSupported)
            {
                frontend.UnSuspend();
            }

            base.UnSuspend();

            this.windScreenAutoDetectRunning = true;
            windScreenAutoDetectThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(WindScreenAutoDetectThread));
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0);
            Leave();
        }

        /// <summary>
        /// Returns null unless Running. Otherwise it opens a new sound recording annotation, with a
        /// generated name, in the model's current annotation container.
        /// </summary>
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations,
                                                                         DateTimeZone dateTimeZone)
        {
            IPersistentDataAnnotation soundAnnotation;

            soundAnnotation = null;

            this.Enter();
            try
            {
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                {
                    IPersistentDataAnnotationContainer annotations;

                    annotations = this.model.CurrentAnnotationContainer;
                    String newAnnotationName = annotations.GenerateAnnotationName(PersistentDataAnnotationType.SoundRec);
                    soundAnnotation = annotations.CreateAnnotationBegin(newAnnotationName, PersistentDataAnnotationType.SoundRec);
                }
            }
            finally
            {
                this.Leave();
            }
            return soundAnnotation;
        }

        public override void SoundMarker(IPersistentDataAnnotation annotation,
                                          DateTimeZone dateTimeZone)
        {
            // do nothing ...
        }

        /// <summary>
        /// Clears both event flags. The Matron LED is set to match ZH0666On, now false, only with
        /// measurement support and Matron enabled.
        /// </summary>
        protected override void StopActiveEvents()
        {
            eventButtonOn = false;

            ZH0666On = false;

            if (this.measurementsSupported && this.frontend.Settings.MatronEnable)
            {
                this.frontend.Settings.MatronLed = ZH0666On;
            }
        }

        /// <summary>
        /// refCount counts before-change calls not yet matched by an after-change call, and only
        /// the first one stops the measurement. Example with two nested changes: 0 to 1 with Stop,
        /// then 1 to 2. ActionsAfterChange brings it to 1, then to 0 and starts.
        /// </summary>
        protected override void ActionsBeforeChange()
        {
            if (
                (Init)
                )
            {
                return;
            }

            if (refCount == 0)
            {
                this.Stop();
            }

            refCount++;
        }

        /// <summary>
        /// When the count returns to zero, temporary transducers are replaced, post-processing
        /// resumes, and the measurement starts with display updates resumed. A count below zero
        /// means an after-change without a counted before-change, and throws.
        /// </summary>
        protected override void ActionsAfterChange()
        {
            if (Init)
            {
                return;
            }

            refCount--;
            if (refCount == 0)
            {
                templateModel.ReplaceTemporaryTransducers();
                templateModel.PostProcessingResumeUpdate(false); // this has the lowest level

                // Init is already false on this path, since the early return above handles true,
                // so the write leaves it unchanged.
                Init = false;
                this.Start();
                
                this.slowDisplayBuffer.SuspendUpdate = false;
                this.fastDisplayBuffer.SuspendUpdate = false;
            }
            else
            {
                if (refCount < 0)
                {
                    throw new Exception("Missing BeforeChangeHandler refCount < 0");
                }
            }
        }

        /// <summary>
        /// True only while Running with a slow ElapsedTime of at least 1000. A Paused measurement
        /// never counts, however long it ran.
        /// </summary>
        protected virtual Boolean HasBeenMeasuringForLongPeriod()
        {
            Enter();
            try
            {
                if (this.stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                {
                    return (this.slowDisplayBuffer.ElapsedTime >= 1000);
                }

                return false;
            }
            finally
            {
                Leave();
            }
        }
        /// <summary>
        /// True while Running, or while Paused with elapsed time, read under the lock.
        /// </summary>
        protected virtual Boolean IsMeasuring()
        {
            Enter();
            try
            {
                return ((this.stateMachine.CurrentState == MeasurementStateMachine.States.Running) ||
                        ((this.stateMachine.CurrentState == MeasurementStateMachine.States.Paused) && (this.slowDisplayBuffer.ElapsedTime != 0)));
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Does not wait for the lock. If it is taken, allow stays false and no transition happens.
        /// Otherwise a Running machine gets PauseFromPresetTime and allow becomes true.
        /// </summary>
        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false;
            
            if (this.criticalSection.TryEnter())
            {
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                {
                    allow = true;

                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseFromPresetTime);
                }

                this.criticalSection.Leave();
            }
        }

        /// <summary>
        /// TryEnter's result is passed to TryLeave, and the transition runs whether or not the lock
        /// was obtained.
        /// </summary>
        protected override void PresetTimeReached()
        {
            Boolean tryState = TryEnter();
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PresetTimeReached);
            TryLeave(tryState);
        }

        /// <summary>
        /// Same try-lock pattern for the escape timer: the transition runs even if another thread
        /// holds the lock.
        /// </summary>
        public override void EscapeTimeReached()
        {
            Boolean tryState = TryEnter();
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.EscapeTimeReached);

            TryLeave(tryState);
        }

        /// <summary>
        /// Same try-lock pattern for the buildup timer. The resulting output starts the frontend on
        /// a separate thread.
        /// </summary>
        public override void BuildupTimeReached()
        {
            Boolean tryState = TryEnter();
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.BuildupTimeReached);
            TryLeave(tryState);
        }

        public override void MeasurementDone()
        {
        }

        public override void AutorangeDone(bool done)
        {
        }

        /// <summary>
        /// A warning is needed only in Paused, Running, Buildup or Escape, outside calibration,
        /// with a slow ElapsedTime of at least 1000. As a side effect, wasRunning records whether
        /// the state is Running at this moment.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            bool setupChangeWarningNeeded;

            setupChangeWarningNeeded = false;
            this.Enter();

            if ((stateMachine.CurrentState == MeasurementStateMachine.States.Paused) ||
                (stateMachine.CurrentState == MeasurementStateMachine.States.Running) ||
                (stateMachine.CurrentState == MeasurementStateMachine.States.Buildup) ||
                (stateMachine.CurrentState == MeasurementStateMachine.States.Escape))
            {
                if (!this.calibration.CalibrationActive)
                {
                    /* if we are measuring all changes are critical,
                     * - so the current measurment will be lost ...
                     * - alscal active (i.e need some more time)
                     * alscal active -> changing settings result in alscal-range-change which took time */
                    if (this.slowDisplayBuffer.ElapsedTime >= 1000)
                    {
                        setupChangeWarningNeeded = true;
                    }
                }
            }

            if (this.IsRunning())
            {
                this.wasRunning = true;
            }
            else
            {
                this.wasRunning = false;
            }

            this.Leave();
            return setupChangeWarningNeeded;
        }

        /// <summary>
        /// False in Paused and Stored, true in every other state. Read without the lock.
        /// </summary>
        protected override bool DoZH0666Event
        {
            get
            {
                /* Let the SLM run the measurement when "stored" */
                if ((this.stateMachine.CurrentState == MeasurementStateMachine.States.Paused) ||
                    (this.stateMachine.CurrentState == MeasurementStateMachine.States.Stored))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Checks for a missing state machine and reads the state without Enter.
        /// </summary>
        protected bool IsRunning()
        {
            if (
                    ( this.stateMachine != null ) && 
                    ( this.stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the free bytes beyond a reserve, or 0 when the reserve is not met or an
        /// IOException occurs. A result of 0 makes PauseContinue refuse a start and makes
        /// TimeRemaining pause a running measurement.
        /// </summary>
        protected virtual long AvailableDiskSpace(bool StartMeasurement)
        {
            long result = 0;
            long neededFreeSpace = 0;
            long extraFreeSpace;
            long totalSpace;

            try
            {
                // The AvailableSpace system parameter is refreshed on every call.
                this.model.SystemParameters["AvailableSpace"].ValueInt64 = model.CurrentDevice.AvailableSpace;

                if ((SoundRecordingMode)this.model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    /* somewhere in the future we can set this to the sound record lenght. But when the measurement
                     * should be blocked in reasons of not enough space for sound recording we are still blocking sometimes when
                     * the sound duration expires and we won't have the log data saved because sound is recorded at "each" change logger (2sec)
                     * the parametric data is only stored if we have space */
                    neededFreeSpace = 2000000;
                }
                else
                {
                    neededFreeSpace = 512000; /* Minimum space correponding to an instrument with two channels open at all channels and 20 minutes */
                }

                if (StartMeasurement)
                {
                    neededFreeSpace *= 2; // start up criterion is especially strict - but run forever thereafter is OK
                }

                /* Get available disk space */
                long availableSpace = model.CurrentDevice.AvailableSpace;

                /* calculate extra space required */
                totalSpace = model.CurrentDevice.TotalSpace;
                // The reserve is at least 5% of the device's total space, with integer division
                // applied first. Example: 8,000,000,000 bytes total give 400,000,000, which
                // replaces 2,000,000 (sound on, not starting). With 1,000,000,000 bytes available
                // the result is 600,000,000.
                extraFreeSpace = (totalSpace / 100L) * 5L;
                if (extraFreeSpace > neededFreeSpace)
                {
                    neededFreeSpace = extraFreeSpace;
                }
                result = availableSpace - neededFreeSpace;

                if (result < 0)
                {
                    result = 0;
                }
            }

            catch (System.IO.IOException)
            {
                // Force stop of measurement because of error
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Combines the slow buffer's preset countdown with a disk-based estimate that is made only
        /// while sound is being recorded. The result is returned as a TimeSpan in whole seconds. As
        /// a side effect, it pauses a running measurement when the disk is full.
        /// </summary>
        protected override TimeSpan TimeRemaining()
        {
            int presetTime = this.slowDisplayBuffer.TimeRemaining;
            long timeAvailableDiskSpace = AvailableDiskSpace(false);
            int sampleSizeInBytes = 0;
            SoundSampleFrequency ssFreq;

            // Without an active recording, sampleSizeInBytes stays 0 and no disk estimate is made.
            if (this.soundRecordingBlock.RecStateMachine.CurrentState != RecordingStates.NotRecording)
            {
                int sampleFreq = 48000;
                ssFreq = this.frontend.Settings.SoundSampleFreq;

                switch (ssFreq)
                {
                    case SoundSampleFrequency.SF8kHz:
                        sampleFreq = 8000;
                        break;
                    case SoundSampleFrequency.SF16kHz:
                        sampleFreq = 16000;
                        break;
                    case SoundSampleFrequency.SF24kHz:
                        sampleFreq = 24000;
                        break;
                    case SoundSampleFrequency.SF48kHz:
                        sampleFreq = 48000;
                        break;
                }

                // Bytes per second of audio: sample rate times 2 bytes for 16-bit samples or 3
                // bytes otherwise. For example, 48 kHz at 24 bits gives 144,000 bytes/s, so
                // 144,000,000 free bytes give 1000 s.
                if ((SoundBitsPerSample)this.setupParameters["SoundBitsPerSample"].Value == SoundBitsPerSample.Bits16)
                {
                    /* 16 bits = 2 Bytes */
                    sampleSizeInBytes = sampleFreq * 2;
                }
                else
                {
                    /* 24 bits = 3 Bytes */
                    sampleSizeInBytes = sampleFreq * 3;
                }
            }

            Int64 diskTimeRemaining = -1;
            if (sampleSizeInBytes > 0)
            {
                diskTimeRemaining = timeAvailableDiskSpace / sampleSizeInBytes;

                // When the division gives the same second count as the previous call, a Running
                // measurement counts the previous result down by one instead, so the display keeps
                // moving while the free space reads unchanged. A different count replaces the
                // stored one.
                if (diskTimeRemaining == diskTimeRemainingSeconds)
                {
                    // Decrement time remaining ...
                    if (this.stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                    {
                        timeRemaining--;
                        diskTimeRemaining = timeRemaining;
                    }
                }
                else
                {
                    diskTimeRemainingSeconds = diskTimeRemaining;
                }
            }

            // With preset on, the smaller of the preset and disk times is used while recording,
            // otherwise the preset alone. With preset off it is the disk estimate, or -1 when not
            // recording.
            if (this.frontend.Settings.PresetTimeMode == PRIROLOR.BasicEnv.Hardware.TOnOff.EOn)
            {
                if (sampleSizeInBytes > 0)
                {
                    timeRemaining = Math.Min(presetTime, diskTimeRemainingSeconds);
                }
                else
                {
                    timeRemaining = presetTime;
                }
            }
            else
            {
                timeRemaining = diskTimeRemaining;
            }

            this.Enter();
            if (this.calibration.CalibrationActive)
            {
                this.Leave();
                // During calibration the value is returned without the disk-full check. 10,000,000
                // ticks of 100 ns make one second.
                return new TimeSpan(timeRemaining * 10000000L);
            }
            this.Leave();

            // A full disk while Running pauses the measurement under the lock, then informs the
            // user outside it.
            if (timeAvailableDiskSpace == 0 && this.stateMachine.CurrentState == MeasurementStateMachine.States.Running)
            {
                this.Enter();
                try
                {
                    this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                }
                finally
                {
                    this.Leave();
                }

                model.QueryUser(model.Localization.GetString("GUI.MeasPausedDiskFull"),
                            PopUpButtons.Ok,
                            PopUpSeverity.Error);
            }

            return new TimeSpan(timeRemaining * 10000000L);
        }

        /// <summary>
        /// Carries out the action the state machine asks for on each transition. Every case ends
        /// with goto case into the Nothing case, which keeps args.stateOutputs unchanged and
        /// publishes the new state. An unknown output throws.
        /// </summary>
        protected virtual void UpdateState(object o, MeasurementStateMachine.TransitionArgs args)
        {
            switch (args.stateOutputs)
            {
                #region BufferOverrunInFrontend
                // A frontend overrun shows pause feedback, turns the generator off, waits for
                // sound recording and clears the active events.
                case MeasurementStateMachine.StateOutputs.BufferOverrunInFrontend:
                    this.NoiseGenerator = false;   
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    StopActiveEvents();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region Start
                // Unlock is raised around the frontend pause and the wait for sound recording, and
                // lowered before the frontend reset.
                case MeasurementStateMachine.StateOutputs.Start:
                    Unlock = true;
                    // Pause the frontend (no callback functions)
                    frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    this.frontend.Reset();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion                
                #region Continue
                case MeasurementStateMachine.StateOutputs.Continue:
                    // A measurement with no elapsed time starts the frontend and names the project
                    // from the frontend's start time. Otherwise the frontend continues. Either way
                    // the current project is detached.
                    if (this.slowDisplayBuffer.ElapsedTime == 0)
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Start;
                        Unlock = true;
                        // Allow frontend callback functions
                        this.frontend.Start();
                        Unlock = false;
                        this.SetProjectPrefixFromDate(new DateTimeZone(this.frontend.startDateTime));
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Continue;
                        Unlock = true;
                        // Allow frontend callback functions
                        this.frontend.Continue();
                        Unlock = false;
                    }
                    this.model.CurrentProject = null;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region Pause
                // Pause: feedback first, then the frontend pause and the wait for sound recording
                // with Unlock raised, then events and generator off.
                case MeasurementStateMachine.StateOutputs.Pause:
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    Unlock = true;
                    // Pause the frontend
                    this.frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    StopActiveEvents();
                    this.NoiseGenerator = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region PauseStop
                // Pauses, waits for sound, removes the sound recording annotations and stops the
                // frontend. It then resumes display updates and resets both buffers.
                case MeasurementStateMachine.StateOutputs.PauseStop:
                    Unlock = true;

                    // Pause the frontend
                    this.frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    StopActiveEvents();

                    this.RemoveSoundRecordingAnnotations();
                    // Stop the frontend
                    this.frontend.Stop();
                    Unlock = false;

                    SuspendUpdate(false);
                    this.slowDisplayBuffer.ResetParameters();
                    this.fastDisplayBuffer.ResetParameters();
                    this.NoiseGenerator = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region PauseStore
                // Same pause sequence as Pause, with Store feedback.
                case MeasurementStateMachine.StateOutputs.PauseStore:
                    outputParameters["FeedBack"].Value = FeedBack.Store;
                    Unlock = true;
                    // Pause the frontend
                    this.frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    StopActiveEvents();
                    this.NoiseGenerator = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ResetStart
                // Zeroes diskTimeRemainingSeconds so TimeRemaining starts a fresh estimate. It
                // then pauses, waits for sound, clears the annotations, resets and restarts the
                // frontend, and sets a new project prefix.
                case MeasurementStateMachine.StateOutputs.ResetStart:
                    diskTimeRemainingSeconds = 0;
                    outputParameters["FeedBack"].Value = FeedBack.Reset;
                    Unlock = true;
                    // Pause the frontend (no callback functions)
                    this.frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    this.RemoveSoundRecordingAnnotations();
                    this.frontend.Reset();
                    this.model.CurrentProject = null;

                    Unlock = true;
                    // Allow frontend callback functions
                    this.frontend.Start();
                    Unlock = false;
                    this.SetProjectPrefixFromDate(new DateTimeZone(this.frontend.startDateTime));
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region PauseBackErase
                // Pauses and waits for sound before the frontend back-erase, then turns the
                // generator off.
                case MeasurementStateMachine.StateOutputs.PauseBackErase:
                    outputParameters["FeedBack"].Value = FeedBack.BackErase;
                    Unlock = true;
                    // Pause the frontend
                    this.frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    this.frontend.BackErase();
                    this.NoiseGenerator = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region PresetPause
                // Preset pause only sets feedback, clears events and the generator. The Nothing
                // case then skips TimerPresetTimeReached for this output.
                case MeasurementStateMachine.StateOutputs.PresetPause:
                    outputParameters["FeedBack"].Value = FeedBack.PresetPause;
                    StopActiveEvents();
                    this.NoiseGenerator = false;                    
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region Stop
                // Stop: the frontend is stopped before the wait for sound recording. Annotations
                // are then removed and both buffers reset, with updates resumed.
                case MeasurementStateMachine.StateOutputs.Stop:
                    Unlock = true;
                    // Stop the frontend
                    this.frontend.Stop();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    this.RemoveSoundRecordingAnnotations();
                    SuspendUpdate(false);
                    this.slowDisplayBuffer.ResetParameters();
                    this.fastDisplayBuffer.ResetParameters();
                    this.NoiseGenerator = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region StoreMeasFromPaused
                // Stores from a machine that is already paused, so only the wait for sound
                // recording is needed.
                case MeasurementStateMachine.StateOutputs.StoreMeasFromPaused:
                    Unlock = true;                    
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;                    
                    outputParameters["FeedBack"].Value = FeedBack.PauseStore;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region BackErase
                // The feedback depends on whether the averager allows back-erase, but the frontend
                // back-erase is issued in both cases.
                case MeasurementStateMachine.StateOutputs.BackErase:
                    if (this.leqAverager.BackEraseAllowed)
                    {
                        outputParameters["FeedBack"].Value = FeedBack.BackErase;
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                    }
                    // This must be free running to allow all operations to occur so just fire it off
                    this.frontend.BackErase();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ResetStartFromStored
                // Restart from Stored: stops playback, resets and starts the frontend, detaches
                // the project and sets a new project prefix, with no pause step.
                case MeasurementStateMachine.StateOutputs.ResetStartFromStored:
                    if (this.model.SoundPlayer != null)
                    {
                        this.model.SoundPlayer.StopPlaying();
                    }
                    outputParameters["FeedBack"].Value = FeedBack.Reset;

                    this.frontend.Reset();

                    Unlock = true;
                    // Allow frontend callback functions
                    this.frontend.Start();
                    Unlock = false;

                    this.model.CurrentProject = null; // deassociate project
                    this.SetProjectPrefixFromDate(new DateTimeZone(this.frontend.startDateTime));

                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region Reset
                // Reset without restart: annotations removed, frontend reset and project detached,
                // with BackErase feedback.
                case MeasurementStateMachine.StateOutputs.Reset:
                    RemoveSoundRecordingAnnotations();
                    outputParameters["FeedBack"].Value = FeedBack.BackErase;
                    this.frontend.Reset();
                    this.model.CurrentProject = null; // deassociate project

                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region StartAfterInternalCalib
                // After internal calibration the frontend is started directly, without Unlock, and
                // the project is detached.
                case MeasurementStateMachine.StateOutputs.StartAfterInternalCalib:
                    outputParameters["FeedBack"].Value = FeedBack.Start;
                    this.frontend.Start();
                    this.model.CurrentProject = null; // deassociate project

                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region NoFunction
                case MeasurementStateMachine.StateOutputs.NoFunction:
                    outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion 
                #region EscapeTimeReached
                // Escape time over: the noise generator is switched on, which only acts when the
                // AUX output is Generator.
                case MeasurementStateMachine.StateOutputs.EscapeTimeReached:
                    this.NoiseGenerator = true;  
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region BuildupTimeReached
                case MeasurementStateMachine.StateOutputs.BuildupTimeReached:
                    // don't wait for possible StopMeas process, e.g. when user is switching rapidly
                   StartThreadBuildTimeReached();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ContinueEscape
                // Continuing through escape: generator off, project detached, the escape and
                // buildup times loaded into stateFunctionBlock and both timers started.
                case MeasurementStateMachine.StateOutputs.ContinueEscape:
                    this.NoiseGenerator = false;                
                    this.model.CurrentProject = null;

                    stateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                    stateFunctionBlock.BuildupTime = buildUpTime;

                    stateFunctionBlock.StartEscape = true;
                    stateFunctionBlock.StartBuildup = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ResetStartFromStoredEscape
                // Restart from Stored with escape: playback stopped, frontend reset, project
                // detached, and escape and buildup timing restarted.
                case MeasurementStateMachine.StateOutputs.ResetStartFromStoredEscape:
                    this.NoiseGenerator = false;
                    if (this.model.SoundPlayer != null)
                    {
                        this.model.SoundPlayer.StopPlaying();
                    }
                    outputParameters["FeedBack"].Value = FeedBack.Reset;
                    this.frontend.Reset();
                    this.model.CurrentProject = null; // deassociate project

                    stateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                    stateFunctionBlock.BuildupTime = buildUpTime;

                    stateFunctionBlock.StartEscape = true;
                    stateFunctionBlock.StartBuildup = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region PauseBuildup
                // Pausing during buildup turns the generator off and stops both timers.
                case MeasurementStateMachine.StateOutputs.PauseBuildup:
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    this.NoiseGenerator = false;

                    stateFunctionBlock.StartEscape = false;
                    stateFunctionBlock.StartBuildup = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region PauseEscape
                // Pausing during escape stops both timers but leaves the generator as it is.
                case MeasurementStateMachine.StateOutputs.PauseEscape:
                    outputParameters["FeedBack"].Value = FeedBack.Pause;

                    stateFunctionBlock.StartEscape = false;
                    stateFunctionBlock.StartBuildup = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ResetStartEscape
                // Reset during escape: pause, wait for sound and annotation removal as in
                // ResetStart, then escape and buildup timing restarted instead of a frontend
                // start.
                case MeasurementStateMachine.StateOutputs.ResetStartEscape:
                    outputParameters["FeedBack"].Value = FeedBack.Reset;                    
                    this.NoiseGenerator = false;

                    Unlock = true;
                    // Pause the frontend (no callback functions)
                    this.frontend.Pause();
                    // Wait until the SoundRecording thread is done
                    this.soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;

                    this.RemoveSoundRecordingAnnotations();
                    this.frontend.Reset();
                    this.model.CurrentProject = null; // deassociate project

                    stateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                    stateFunctionBlock.BuildupTime = buildUpTime;

                    stateFunctionBlock.StartEscape = true;
                    stateFunctionBlock.StartBuildup = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ResetBuildup
                // Reset during buildup restarts both timers without touching the frontend.
                case MeasurementStateMachine.StateOutputs.ResetBuildup:
                    outputParameters["FeedBack"].Value = FeedBack.Reset;
                    this.NoiseGenerator = false;

                    stateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                    stateFunctionBlock.BuildupTime = buildUpTime;

                    stateFunctionBlock.StartEscape = true; // restarted
                    stateFunctionBlock.StartBuildup = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion
                #region ResetEscape
                // Same timer restart as ResetBuildup, but leaves the noise generator as it is.
                case MeasurementStateMachine.StateOutputs.ResetEscape:
                    outputParameters["FeedBack"].Value = FeedBack.Reset;

                    stateFunctionBlock.EscapeTime = setupParameters["EscapeTime"].ValueInt32;
                    stateFunctionBlock.BuildupTime = buildUpTime;

                    stateFunctionBlock.StartEscape = true;
                    stateFunctionBlock.StartBuildup = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;
                #endregion

                default:
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs.ToString());

                // Common tail for every output. TimerPresetTimeReached is skipped for PresetPause,
                // and when the caller is the windscreen thread, found by comparing the current
                // Win32 thread id with that thread's id.
                case MeasurementStateMachine.StateOutputs.Nothing:
                case MeasurementStateMachine.StateOutputs.PresetTimeReached:
                    bool isWindscreenDetect = false;
                    if (
                        (this.windScreenAutoDetectThread != null) &&
                        (new IntPtr(PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId()) == this.windScreenAutoDetectThread.ThreadId)
                       )
                    {
                        isWindscreenDetect = true;
                    }
                    if (
                        args.stateOutputs != MeasurementStateMachine.StateOutputs.PresetPause &&
                        !isWindscreenDetect
                        )
                    {
                        // avoids deadlocks starting from called (!) Browser thread
                        TimerPresetTimeReached(args.stateOutputs == MeasurementStateMachine.StateOutputs.PresetTimeReached);
                    }

                    // Publishes the state reached after the transition on the MeasurementMachine
                    // output.
                    outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
                break;
            }
        }

        /// <summary>
        /// Starts DoStart on its own thread with quantum 0 and does not wait for it.
        /// </summary>
        void StartThreadBuildTimeReached()
        {
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(DoStart));
            thread.Start();
            thread.SetThreadQuantum(0);
        }

        /// <summary>
        /// Same start-or-continue choice as UpdateState's Continue case, made under the lock on
        /// this thread.
        /// </summary>
        void DoStart()
        {
            Enter();
            if (this.slowDisplayBuffer.ElapsedTime == 0)
            {
                outputParameters["FeedBack"].Value = FeedBack.Start;
                Unlock = true;
                // Allow frontend callback functions
                this.frontend.Start();
                Unlock = false;
                this.SetProjectPrefixFromDate(new DateTimeZone(this.frontend.startDateTime));
            }
            else
            {
                outputParameters["FeedBack"].Value = FeedBack.Continue;
                Unlock = true;
                // Allow frontend callback functions
                this.frontend.Continue();
                Unlock = false;
            }
            Leave();
        }

        /// <summary>
        /// Blocks on stateEvent only when asked to.
        /// </summary>
        protected virtual void WaitForMajorState(bool wait)
        {
            if (wait)
            {
                this.stateEvent.WaitOne();
            }
        }

        /// <summary>
        /// Called with true to save the current settings and switch to calibration settings, and
        /// with false to judge the result, report it and restore the settings. The channel is
        /// channel 1 for every single-channel choice. The transducer comes from the top or rear
        /// socket according to the Input parameter, and a missing transducer or unknown input
        /// throws.
        /// </summary>
        protected virtual void CalibrationSettings(bool storeCurrentSettings)
        {
            IPersistentDataTransducerDatabase transducerDB;
            IPersistentDataTransducer transducer;
            PRIROLOR.BasicEnv.Hardware.TChannels channel;

            IPersistentDataCalibrationHistory calHistory;
            IPersistentDataCalibrator calibrator;

            String key;
            String errorMessage;
            bool lastCalibrationOK;
            string unitText;
            string unitOut;
            float dispNumber;

            IParameter param;
            double deviation;
            PopUpAnswer popUpAnswer;
            bool wasInit;

            transducerDB = this.model.PersistentData.TransducerDatabase;
            transducer = null;

            switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    channel = PRIROLOR.BasicEnv.Hardware.TChannels.Ch1;
                    break;
                case ChannelUsed.Channel2:
                    channel = PRIROLOR.BasicEnv.Hardware.TChannels.Ch1;
                    break;
                case ChannelUsed.BothChannels:
                    throw new NotImplementedException();
                default:
                    channel = PRIROLOR.BasicEnv.Hardware.TChannels.Ch1;
                    break;
            }
            key = Model.ChannelName(channel);
            InputEnum inputEnum = (InputEnum)model.SetupParameters["Input" + key].Value;

            switch (inputEnum)
            {
                case InputEnum.TopSocket:
                    transducer = transducerDB.GetTopSocketTransducer(channel, false);
                    break;
                case InputEnum.Direct:
                    transducer = transducerDB.GetRearSocketTransducer(channel, false);
                    break;
                default:
                    throw new InvalidOperationException(String.Format("MeasurementMachineSLM.CalibrationSettings - unknown 'Input' value: {0}", inputEnum.ToString()));
            }

            if (transducer == null)
            {
                throw new InvalidOperationException(String.Format("MeasurementMachineSLM.CalibrationSettings - no transducer on input: '{0}'", inputEnum.ToString()));
            }

            calHistory = transducer.CalibrationHistory;
            // The calibrator chosen for this transducer supplies the reference level in both
            // paths.
            calibrator = transducerDB.CalibrationSetup.SelectedCalibrator(transducer);

            if (storeCurrentSettings)
            {
                this.SaveSettingsBeforeCalibration(channel);

                // Top socket with the calibrator type tested here runs automatic calibration. A
                // free-field microphone uses the calibrator's reference level minus 0.15.
                if (inputEnum == InputEnum.TopSocket && calibrator.CalibratorType == PersistentDataCalibratorType.Type4231)
                {
                    // The calibration reads C, a weighting of the CZ pair that the front end
                    // measures during calibration.
                    this.calibration.FrequencyWeight = FreqWeight.C;
                    this.model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.CZ;
                    this.calibration.AutomaticCalibration = true;

                    if (
                        (transducer is IPersistentDataMicrophoneTransducer)
                        &&
                        ((IPersistentDataMicrophoneTransducer)transducer).IsFreeField)
                    {
                        this.calibration.CalibratorLevel = calibrator.ReferenceLevel - 0.15; // To adjust from diffuse field to free field. See spec.
                    }
                    else
                    {
                        this.calibration.CalibratorLevel = calibrator.ReferenceLevel;
                    }
                }
                else
                {
                    // Otherwise, microphones calibrate with C weighting at the reference level,
                    // and other transducers use Z weighting with a level converted from the
                    // reference by GetdBValueFromAcc.
                    if (this.model.GetCurrentTransducer(channel).Family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                    {
                        this.calibration.FrequencyWeight = FreqWeight.C;
                        this.model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.CZ;
                        this.calibration.AutomaticCalibration = false;
                        this.calibration.CalibratorLevel = calibrator.ReferenceLevel;
                    }
                    else
                    {
                        this.calibration.FrequencyWeight = FreqWeight.Z;
                        this.model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
                        this.calibration.AutomaticCalibration = false;
                        this.calibration.CalibratorLevel = this.vibrationUnitConversionScaled.GetdBValueFromAcc(calibrator.ReferenceLevel);
                    }
                }

                // Preset is turned off so the calibration run is not paused by the preset time.
                this.frontend.Settings.PresetTimeMode = PRIROLOR.BasicEnv.Hardware.TOnOff.EOff;

                // Sensitivity is reset to the transducer's nominal value before calibrating, and
                // the old value is kept in oldSensitivityParameter.
                model.SetupParameters["Sensitivity" + key].ValueSingle = (float)this.model.GetCurrentTransducer(channel).NominalSensitivity;

                if (this.model.GetCurrentTransducer(channel).Family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                {
                    this.frontend.Settings.SetMicrophoneType(channel, MicrophoneType.Unknown);
                    // Nominal sensitivity in dB: 93.98 − 20·log10(s) for microphones, 120 −
                    // 20·log10(s) otherwise. Example: s = 0.05 gives 93.98 + 26.02 = 120.0.
                    this.calibration.CurrentSensitivity = 93.98 - 20 * Math.Log10(this.model.GetCurrentTransducer(channel).NominalSensitivity);
                }
                else
                {
                    if (PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer == this.model.GetCurrentTransducer(channel).Family)
                    {
                        this.frontend.Settings.SetAccelerometerType(channel, AccelerometerType.Unknown);
                    }
                    this.calibration.CurrentSensitivity = 120 - 20 * Math.Log10(this.model.GetCurrentTransducer(channel).NominalSensitivity);
                }

                // The high-pass filter is set to DC for the calibration.
                // SaveSettingsBeforeCalibration has kept the old setting.
                this.frontend.Settings.SetHighPassFilter(channel, PRIROLOR.BasicEnv.Hardware.THpfFrequency.DC);
                this.calibration.CurrentCalibrationState = CalibrationState.InternalCalibration;
                // The save path ends here. The evaluation below runs only when called with false.
                return;
            }

            lastCalibrationOK = true;

            // Any state other than MeasurementDone (the level measured) or LevelStableOutOfRange
            // counts as a failed calibration. The old sensitivity goes back into both the system
            // and the setup parameter, and the measurement is stopped.
            if ((this.calibration.CurrentCalibrationState != CalibrationState.MeasurementDone) &&
                (this.calibration.CurrentCalibrationState != CalibrationState.LevelStableOutOfRange))
            {
                // Init is cleared only around the Stop transition and then restored, a pattern
                // repeated on each evaluation path below.
                wasInit = this.Init;
                this.Init = false;
                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                this.Init = wasInit;

                lastCalibrationOK = false;

                this.model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = oldSensitivityParameter;
                this.model.SetupParameters["Sensitivity" + key].ValueSingle = oldSensitivityParameter;

                this.calibration.CalibrationSuccess = false;
                this.calibration.CurrentCalibrationState = CalibrationState.Failed;
            }
            else
            {
                // A stable level that is out of range restores the setup sensitivity, marks the
                // calibration failed and tells the user before stopping.
                if (this.calibration.CurrentCalibrationState == CalibrationState.LevelStableOutOfRange)
                {
                    this.model.SetupParameters["Sensitivity" + key].ValueSingle = oldSensitivityParameter;

                    this.calibration.CalibrationSuccess = false;
                    this.calibration.CurrentCalibrationState = CalibrationState.Failed;

                    lastCalibrationOK = false;

                    errorMessage = this.model.Localization.GetString("CalibrationState.Enum.Failed");
                    errorMessage += ".\r\n";
                    errorMessage += this.model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");

                    this.model.QueryUser(errorMessage,
                                         PopUpButtons.Ok,
                                         PopUpSeverity.Error);
                    wasInit = this.Init;
                    this.Init = false;
                    this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                    this.Init = wasInit;
                }
                else
                {
                    // The ±1.5 window around the initial calibration applies only to top-socket
                    // microphones that have an initial top-socket calibration. Example: an initial
                    // sensitivity of 0.05 gives 120.0, so a calculated value outside 118.5 to
                    // 121.5 fails.
                    if ((calHistory.InitialCalibration != null) &&
                        inputEnum == InputEnum.TopSocket)
                    {
                        if (
                            calHistory.InitialCalibration.Input == InputEnum.TopSocket &&
                            model.GetCurrentTransducer(channel).Family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                        {
                            deviation = calHistory.InitialCalibration.Sensitivity;
                            deviation = 93.98 - 20 * Math.Log10(deviation);

                            if (
                                (calibration.CalculatedSensitivity > (deviation + 1.5)) ||
                                (calibration.CalculatedSensitivity < (deviation - 1.5)))
                            {
                                this.model.SetupParameters["Sensitivity" + key].ValueSingle = oldSensitivityParameter;

                                this.calibration.CalibrationSuccess = false;
                                this.calibration.CurrentCalibrationState = CalibrationState.Failed;

                                lastCalibrationOK = false;

                                errorMessage = this.model.Localization.GetString("CalibrationState.Enum.Failed");
                                errorMessage += ".\r\n";
                                errorMessage += this.model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");

                                this.model.QueryUser(errorMessage,
                                                     PopUpButtons.Ok,
                                                     PopUpSeverity.Error);
                                wasInit = this.Init;
                                this.Init = false;
                                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                                this.Init = wasInit;

                            }
                        }
                    }
                }
            }

            if (lastCalibrationOK)
            {
                param = this.model.SystemParameters["CalibrationDeviationFromInitial" + key];
                // Unit texts get a leading space, or are empty when the parameter has no unit
                // output or text.
                unitText = param.UnitOutput != null && param.UnitOutput.UnitText != null ? (" " + param.UnitOutput.UnitText) : "";

                param = this.model.SystemParameters["CalibrationSensitivity" + key];
                unitOut = param.UnitOutput != null && param.UnitOutput.UnitText != null ? (" " + param.UnitOutput.UnitText) : "";

                String errorText;
                errorText = String.Empty;

                dispNumber = 0.0f;
                // A temporary Sensitivity parameter takes the calibration sensitivity's units, so
                // the new value is formatted with two decimals in those units.
                IParameter numberParameter = ParameterFactory.CreateScalarParameter("Sensitivity", ParameterDataType.Single);

                numberParameter.Unit = param.Unit;
                numberParameter.UnitOutput = param.UnitOutput;

                if (model.GetCurrentTransducer(channel).Family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                {
                    // Converts back from dB: 10^((93.98 − c)/20) for microphones. Example: c =
                    // 120.0 gives 0.05.
                    dispNumber = (float)(Math.Pow(10, (93.98 - this.calibration.CalculatedSensitivity) / 20.0f));
                }
                else
                {
                    dispNumber = (float)(Math.Pow(10, (120 - this.calibration.CalculatedSensitivity) / 20.0f));
                }

                numberParameter.SetValue(dispNumber);

                errorText = String.Format(System.Globalization.CultureInfo.InvariantCulture, this.model.Localization.GetString("GUI.Calibration.NewSensitivity"), numberParameter.Text("f2"));

                errorText += unitOut + "\r\n";

                deviation = 0.0;

                // Deviation from the previous sensitivity in dB. For example, 0.0525 against 0.05
                // gives 20·log10(1.05), about 0.42.
                deviation = 20.0 * Math.Log10(dispNumber / oldSensitivityParameter);

                errorText += String.Format(System.Threading.Thread.CurrentThread.CurrentCulture, this.model.Localization.GetString("GUI.Calibration.Deviation"), deviation);

                errorText += unitText + "\r\n\r\n";

                errorText += this.model.Localization.GetString("GUI.Calibration.AcceptCalibration");


                // The new value is written before the user answers. The answer then keeps it or
                // restores oldSensitivityParameter, while LastCalibrationSensitivity keeps the new
                // value either way.
                this.model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = dispNumber;
                this.model.SetupParameters["Sensitivity" + key].ValueSingle = dispNumber;
                popUpAnswer = this.model.QueryUser(errorText, PopUpButtons.YesAndNo, PopUpSeverity.Information);

                // The measurement is stopped after the question, with Init cleared around the
                // transition.
                wasInit = this.Init;
                this.Init = false;
                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                this.Init = wasInit;

                if (popUpAnswer == PopUpAnswer.Ok)
                {
                    this.model.SetupParameters["Sensitivity" + key].ValueSingle = dispNumber;
                    this.calibration.CalibrationSuccess = true;
                    this.calibration.CurrentCalibrationState = CalibrationState.Success;
                }
                else
                {
                    this.model.SetupParameters["Sensitivity" + key].ValueSingle = oldSensitivityParameter;
                    this.calibration.CalibrationSuccess = false;
                    this.calibration.CurrentCalibrationState = CalibrationState.UserReject;
                }
            }

            // The settings are restored on every evaluation path, including failures.
            this.RestoreSettingsAfterCalibration(channel);
        }

        /// <summary>
        /// Records the weighting, preset mode, the transducer type for the transducer's family, the
        /// high-pass filter and the sensitivity, then turns sound recording off for the
        /// calibration.
        /// </summary>
        protected virtual void SaveSettingsBeforeCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            String key;

            key = Model.ChannelName(channel);

            oldBroadBandFreqWeightParameter = (BroadBandFreqWeight)this.model.SetupParameters["BroadBandFreqWeight"].Value;
            oldStopModeParameter = this.frontend.Settings.PresetTimeMode;

            switch (this.model.GetCurrentTransducer(channel).Family)
            {
                case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer:
                    oldAcceleromterType = this.frontend.Settings.GetAccelerometerType(channel);
                    break;
                case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone:
                    oldMicrophoneType = this.frontend.Settings.GetMicrophoneType(channel);
                    break;
                case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Auxiliary:
                    break;
            }

            oldHighPassFilter = this.frontend.Settings.GetHighPassFilter(channel);
            oldSensitivityParameter = this.model.SetupParameters["Sensitivity" + key].ValueSingle;

            this.oldSoundRecordingMode = (SoundRecordingMode)this.model.SetupParameters["SoundRecordingMode"].Value;
            this.model.SetupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;
        }

        /// <summary>
        /// Replaces the xx placeholder in both localized names with the period's total minutes,
        /// formatted in the current culture. For example, a 5 min period gives 5.
        /// </summary>
        internal virtual void LAeqdTName()
        {
            TimeSpan period = this.model.SetupParameters["LAeqdTPeriodTime"].ValueTimeSpan;
            double minutes = period.TotalMinutes;
            string minutesStr = minutes.ToString();
            IParameter parameter;
            
            parameter = this.model.OutputParameters["LAeqdT"];
            parameter.LocalName = this.model.Localization.GetString("LAeqdT.LocalName");
            parameter.LocalName = parameter.LocalName.Replace("xx", minutesStr);

            parameter = this.model.OutputParameters["MaxLAeqdT"];
            parameter.LocalName = this.model.Localization.GetString("MaxLAeqdT.LocalName");
            parameter.LocalName = parameter.LocalName.Replace("xx", minutesStr);
        }

        /// <summary>
        /// Writes back what SaveSettingsBeforeCalibration recorded, for the same transducer family
        /// and channel. Auxiliary transducers have no type to restore.
        /// </summary>
        protected virtual void RestoreSettingsAfterCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            this.model.SetupParameters["BroadBandFreqWeight"].Value = oldBroadBandFreqWeightParameter;
            this.frontend.Settings.PresetTimeMode = oldStopModeParameter;


            switch (this.model.GetCurrentTransducer(channel).Family)
            {
                case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer:
                    this.frontend.Settings.SetAccelerometerType(channel, oldAcceleromterType);
                    break;
                case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone:
                    this.frontend.Settings.SetMicrophoneType(channel, oldMicrophoneType);
                    break;
                case PRIROLOR.BasicEnv.Hardware.FamilyEnum.Auxiliary:
                    break;
            }

            this.frontend.Settings.SetHighPassFilter(channel, oldHighPassFilter);
            this.model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;
        }

        /// <summary>
        /// Write-only. It acts only with measurement support and an AUX output of Generator.
        /// Switching on sets the analog output first, then the generator. Switching off reverses
        /// that order.
        /// </summary>
        private bool NoiseGenerator
        {
            set
            {
                //  AUX used for Supersonic Noise Generator
                if (measurementsSupported && (null != setupParameters["AuxOutput"]) && (((AUXOutputType)setupParameters["AuxOutput"].Value) == AUXOutputType.Generator))
                {
                    if (value == true)
                    {
                        this.frontend.Settings.AnalogOutputOn = true;
                        SetNoiseGenerator(true);
                    }
                    else
                    {
                        SetNoiseGenerator(false);
                        this.frontend.Settings.AnalogOutputOn = false;
                    }
                }
            }
        }

        public override FrontendBase Frontend
        {
            get
            {
                return frontend;
            }
        }
        #endregion
        #endregion
    }
}
