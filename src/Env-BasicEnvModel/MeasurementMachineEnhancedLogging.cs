/*
 * Applies each change of a setup parameter to the measurement blocks, the display outputs and the
 * enabled state of dependent parameters. Each handler casts the sender to IParameter and does
 * nothing if the cast fails. On the Value or Undefined part it pushes the new value into the
 * averagers, peak blocks, trigger or frontend settings, but only when measurementsSupported is
 * true. It always updates the slow, logging and enhanced-logging output sets through
 * DisplayBufferBase and then calls ActionsAfterChange and SetupParameterChanged(true). Most
 * handlers only mark the setup as changed on the Validating part. All of them share the
 * setupParameters lookup by name, frontend.Settings and the per-output-set blocks.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    // Enhanced logging
    partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
    {
        #region Setup parameters events

        // Levelslope
        protected void LevelSlopesBeforeChangeHandler(Object sender,
          ParameterBeforeChangeEventArgs eventArgs)
        {
            // The sender must be the parameter itself; any other sender makes the handler a no-op,
            // and every handler below starts with the same guard.
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            // Only the Value part asks for confirmation; every other part of the before-change
            // event passes through untouched.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // If the user confirms a setup change, ActionsBeforeChange runs before the new
                    // level slope is applied; otherwise Fail is set on the event arguments so the
                    // code raising the event sees the change as refused.
                    if (ConfirmChange(ConfirmedChange.Setup))
                        ActionsBeforeChange();
                    else
                        eventArgs.Fail = true;
                    break;
            }
        }

        #region Timer trigger

        /// <summary>
        /// Copies the period onto timerTrigger, then records the change, so the trigger and the
        /// stored setup stay in step.
        /// </summary>
        protected virtual void TimerTriggerPeriodAfterChangeHandler(Object sender,
            ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                // Undefined is handled exactly like Value, so a parameter going undefined still
                // runs the full apply path with whatever ValueTimeSpan returns.
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        timerTrigger.Period = p.ValueTimeSpan;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                // Validating only flags the setup as changed; the trigger keeps its current period
                // until a Value or Undefined part arrives.
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Switches the timer trigger on or off and enables or disables the three timer settings
        /// that depend on it.
        /// </summary>
        protected virtual void
          TimerTriggerEnableAfterChangeHandler(Object sender,
                                               ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        timerTrigger.Enabled = p.ValueBoolean;
                    // The period, clock-sync and duration parameters follow the enable flag: all
                    // three are enabled when it is true and all three disabled when it is false.
                    // This runs whether or not measurementsSupported is true, so their enabled
                    // state is kept even without measurement blocks. The string keys must match
                    // the registered setup parameter names.
                    if (p.ValueBoolean == true)
                    {
                        setupParameters["TimerTriggerPeriod"].Enabled = true;
                        setupParameters["TimerTriggerSyncWithClock"].Enabled = true;
                        setupParameters["TimerTriggerDuration"].Enabled = true;
                    }
                    else
                    {
                        setupParameters["TimerTriggerPeriod"].Enabled = false;
                        setupParameters["TimerTriggerSyncWithClock"].Enabled = false;
                        setupParameters["TimerTriggerDuration"].Enabled = false;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the duration onto timerTrigger, in the same pattern as the period handler.
        /// </summary>
        protected virtual void
          TimerTriggerDurationAfterChangeHandler(Object sender,
                                                 ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        timerTrigger.Duration = p.ValueTimeSpan;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the clock-sync flag onto timerTrigger; p.ValueBoolean is read as the parameter's
        /// boolean value.
        /// </summary>
        protected virtual void
          TimerTriggerSyncWithClockAfterChangeHandler(Object sender,
                                                      ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        timerTrigger.SyncWithClock = p.ValueBoolean;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
        #endregion

        // Exposure
        #region General exposure and measurement

        protected override void SoundRecordingAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            // Applies the recording mode to the sound block and the frontend, then re-applies the
            // related recording-time parameters under the new mode.
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        // Init is saved and set to true for the whole apply block, then restored
                        // to the saved value rather than forced to false, so a caller that already
                        // had Init set keeps it afterwards.
                        bool init = Init;
                        Init = true; // Skip initial init of undefined
                        // The assert only checks in debug builds; in any build the unboxing cast
                        // on the next line throws if Value is not a SoundRecordingMode.
                        System.Diagnostics.Debug.Assert(p.Value is SoundRecordingMode);
                        // The mode is kept in actualRecordingMode as well as being pushed into
                        // soundRecordingBlock, so other members can read the active mode without
                        // going through the parameter.
                        actualRecordingMode = (SoundRecordingMode)p.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;

                        // The frontend only knows sound recording on or off
                        if (actualRecordingMode == SoundRecordingMode.Off)
                            frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
                        else
                            frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;

                        // While recording is on, each dependent time parameter is written back
                        // with its own value, with AlwaysUpdate switched on for just that write
                        // and reset at once. This re-applies the existing pre-recording time under
                        // the new mode without changing it.
                        if (actualRecordingMode != SoundRecordingMode.Off)
                        {
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            setupParameters["PreRecordingTime"].Value =
                                setupParameters["PreRecordingTime"].Value;
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;

                            // Maximum recording time is only touched when LimitedRecordingTime has
                            // a value. When that value is On, the stored maximum is re-applied the
                            // same way as the pre-recording time; when it is any other value, the
                            // block's limit is set to 0 seconds. When it is undefined, neither
                            // happens.
                            if (setupParameters["LimitedRecordingTime"].Undefined == false)
                            {
                                if ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value ==
                                  LimitedRecordingTimeType.On)
                                {
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = true;
                                    setupParameters["MaximumRecordingTime"].Value =
                                        setupParameters["MaximumRecordingTime"].Value;
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = false;
                                }
                                else
                                {
                                    if (soundRecordingBlock != null)
                                        soundRecordingBlock.MaximumRecordingSeconds = 0;
                                }
                            }
                        }
                        // Runs for every mode including Off, after the mode and times are applied,
                        // so the enabled state of the recording parameters reflects the final
                        // mode.
                        soundRecordingParamEnableDisable.Update();

                        Init = init;
                    }
                    // Runs even when measurementsSupported is false, so bookkeeping and the change
                    // flag do not depend on the measurement blocks.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies a new exchange rate. The display helper needs both exchange rate and time
        /// weighting, so the current TimeWeightingUS value is read and passed together with the new
        /// rate.
        /// </summary>
        protected override void ExchangeRateAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    IParameter weighting = setupParameters["TimeWeightingUS"];
                    // Unboxing cast: it throws if Value is not an ExchangeRateType; the weighting
                    // casts below have the same requirement.
                    ExchangeRateType exchangeRate = (ExchangeRateType)p.Value;
                    // The same rate goes to all three averagers (slow, logging, enhanced logging),
                    // so every output set averages with one rule.
                    if (measurementsSupported)
                    {
                        leqAverager.ExchangeRate = exchangeRate;
                        leqAveragerLogging.ExchangeRate = exchangeRate;
                        leqAveragerEnhancedLogging.ExchangeRate = exchangeRate;
                    }
                    // Display outputs are updated even without measurement blocks; each of the
                    // three output sets gets the same rate and weighting pair.
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, exchangeRate,
                                                                      (TimeWeight)weighting.Value);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, loggingMeasurementOutputs, exchangeRate,
                                                                      (TimeWeight)weighting.Value);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, enhancedLoggingMeasurementOutputs,
                                                                      exchangeRate, (TimeWeight)weighting.Value);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
        /// <summary>
        /// Mirrors the exchange-rate handler with the roles swapped: the new time weighting is
        /// paired with the stored ExchangeRate. Either parameter can change first and the outputs
        /// still get a consistent pair.
        /// </summary>
        protected override void TimeWeightingUSAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    IParameter exchangeRate = setupParameters["ExchangeRate"];
                    TimeWeight timeWeighting = (TimeWeight)p.Value;
                    if (measurementsSupported)
                    {
                        leqAverager.TimeWeightingUS = timeWeighting;
                        leqAveragerLogging.TimeWeightingUS = timeWeighting;
                        leqAveragerEnhancedLogging.TimeWeightingUS = timeWeighting;
                    }
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs,
                                                                      (ExchangeRateType)exchangeRate.Value,
                                                                      timeWeighting);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, loggingMeasurementOutputs,
                                                                      (ExchangeRateType)exchangeRate.Value,
                                                                      timeWeighting);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, enhancedLoggingMeasurementOutputs,
                                                                      (ExchangeRateType)exchangeRate.Value,
                                                                      timeWeighting);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
        /// <summary>
        /// Sets the exposure time on all three averagers; this handler calls only
        /// SetupParameterChanged and not ActionsAfterChange.
        /// </summary>
        protected override void ExposureTimeAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        // Each assignment unboxes p.Value and throws if it is not a TimeSpan.
                        leqAverager.ExposureTime = (TimeSpan)p.Value;
                        leqAveragerLogging.ExposureTime = (TimeSpan)p.Value;
                        leqAveragerEnhancedLogging.ExposureTime = (TimeSpan)p.Value;
                    }
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
        /// <summary>
        /// Sets the reference time on the three averagers, then runs the usual after-change steps.
        /// </summary>
        protected override void ReferenceTimeAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        leqAverager.ReferenceTime = (TimeSpan)p.Value;
                        leqAveragerLogging.ReferenceTime = (TimeSpan)p.Value;
                        leqAveragerEnhancedLogging.ReferenceTime = (TimeSpan)p.Value;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sets the threshold level on the three averagers; Value must be a boxed double or the
        /// cast throws.
        /// </summary>
        protected override void ThresholdLevelAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        leqAverager.ThresholdLevel = (double)p.Value;
                        leqAveragerLogging.ThresholdLevel = (double)p.Value;
                        leqAveragerEnhancedLogging.ThresholdLevel = (double)p.Value;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sets the criterion level on the three averagers in the same way as the threshold
        /// handler.
        /// </summary>
        protected override void CriterionLevelAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        leqAverager.CriterionLevel = (double)p.Value;
                        leqAveragerLogging.CriterionLevel = (double)p.Value;
                        leqAveragerEnhancedLogging.CriterionLevel = (double)p.Value;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
        /// <summary>
        /// Sets the peak-exceed threshold on the three peak blocks and re-sends the current peak
        /// frequency weighting to the display outputs.
        /// </summary>
        protected override void PeaksOverLevelAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        double exceedsLevel = (double)p.Value;
                        maxMinPeak.PeakExposureLimitThresholdLevel = exceedsLevel;
                        maxMinPeakLogging.PeakExposureLimitThresholdLevel = exceedsLevel;
                        maxMinPeakEnhancedLogging.PeakExposureLimitThresholdLevel = exceedsLevel;
                        // The peak weighting is read from its own parameter and re-sent to the
                        // slow, logging and enhanced-logging outputs. Unlike the PeakFreqWeight
                        // handler, this happens only inside the measurementsSupported block and
                        // leaves out fastMeasurementOutputs.
                        IParameter peakFreqWeight = setupParameters["PeakFreqWeight"];
                        DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, (FreqWeight)peakFreqWeight.Value);
                        DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, (FreqWeight)peakFreqWeight.Value);
                        DisplayBufferBase.SetPeakFreqWeight(model, enhancedLoggingMeasurementOutputs, (FreqWeight)peakFreqWeight.Value);
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        #endregion
        #region Logging and Enhanced Logging setup
        /// <summary>
        /// Maps the continuous-logging flag onto the frontend's preset-time mode: true gives EOn
        /// and false gives EOff. This handler has no Validating case, so Validating parts are
        /// ignored.
        /// </summary>
        protected virtual void
          ContinuousLoggingAfterChangeHandler(Object sender,
                                              ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        if (p.ValueBoolean)
                            frontend.Settings.PresetTimeMode = TOnOff.EOn;
                        else
                            frontend.Settings.PresetTimeMode = TOnOff.EOff;
                    }
                    // A total logging span only applies to non-continuous logging, so
                    // TotalLoggingTimespan is enabled exactly when continuous logging is off.
                    setupParameters["TotalLoggingTimespan"].Enabled = (p.ValueBoolean == false);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Passes the save date and time to the frontend; it has no Validating case.
        /// </summary>
        protected virtual void
          SaveLoggedDataAtNameAfterChangeHandler(Object sender,
                                                 ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // frontend.Settings is cast to SettingsEnhancedLogging, which throws if the
                    // frontend holds a different settings type; reading through sender gives the
                    // same parameter as p.
                    if (measurementsSupported)
                        ((SettingsEnhancedLogging)frontend.Settings).SaveLoggedDataAt =
                          ((IParameter)sender).ValueDateTime;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Normalises the enhanced-logging period, then pushes it to the frontend, the report
        /// buffer, the output recording sizes and the marker time histories.
        /// </summary>
        protected virtual void
          LoggingPeriodTimespanNamePeriodAfterChangeHandler
          (Object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // Seconds is the seconds component (0 to 59 for positive spans), not the
                    // total. A period with leftover seconds is cut down to its whole minutes, with
                    // a floor of one minute. Example: 2 min 30 s gives 2 min, and 45 s gives 0,
                    // which is then raised to 1 min. Milliseconds are not part of this check, so 1
                    // min 0.5 s passes unchanged.
                    if (p.ValueTimeSpan.Seconds != 0)
                    {
                        TimeSpan fix;
                        fix = p.ValueTimeSpan.Subtract(new TimeSpan(0, 0, 0, p.ValueTimeSpan.Seconds, 0));
                        if (fix < TimeSpan.FromMinutes(1.0))
                            fix = new TimeSpan(0, 0, 1, 0, 0);
                        // The corrected value is written back into the parameter, so the stored
                        // setting matches what is applied below.
                        p.ValueTimeSpan = fix;
                    }
                    IParameter totalLoggingTimespan = setupParameters["TotalLoggingTimespan"];
                    // The period is capped at the total span only when that total is at least 60
                    // s. Example: a period of 10 min with a total of 5 min becomes 5 min, while a
                    // total of 0 leaves the period alone. Both sides are truncated to whole
                    // seconds by the int casts.
                    if ((int)totalLoggingTimespan.ValueTimeSpan.TotalSeconds >= 60)
                        if ((int)p.ValueTimeSpan.TotalSeconds > (int)totalLoggingTimespan.ValueTimeSpan.TotalSeconds)
                            p.ValueTimeSpan = totalLoggingTimespan.ValueTimeSpan;

                    // EnhancedLogRate is given in whole seconds, so 5 min becomes 300.
                    if (measurementsSupported)
                    {
                        ((SettingsEnhancedLogging)frontend.Settings).EnhancedLogRate = (long)(int)p.ValueTimeSpan.TotalSeconds;
                        // The report buffer's update section is entered before its period changes
                        // and held until the recording sizes below are recomputed, so the buffer
                        // sees the new period and the new sizes together.
                        reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        reportLoggingDisplayBuffer.ProfilePeriodTime(p.ValueTimeSpan);
                    }
                    // ProfilePeriodTime first applies the period to the enhanced-logging outputs.
                    // SetStatisticsDataType then applies the current statistics base for the same
                    // period, and the size kept is the one from this second call.
                    enhancedLoggingRecordingSize = ProfilePeriodTime(enhancedLoggingMeasurementOutputs, p.ValueTimeSpan);
                    StatisticsBase statisticsBase = (StatisticsBase)setupParameters["StatisticsBase"].Value;
                    enhancedLoggingRecordingSize = SetStatisticsDataType(enhancedLoggingMeasurementOutputs, statisticsBase,
                    p.ValueTimeSpan);
                    if (reportLoggingDisplayBuffer != null)
                        reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();

                    // The result-side copy of the period is only updated while the Report group is
                    // the selected result.
                    if (resultSelector == OutputParameterGroupIndex.Report)
                        setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = p.ValueTimeSpan;
                    TimeSpan period = p.ValueTimeSpan;
                    // Each marker time history spans 100 periods; a 1 min period gives a 100 min
                    // axis.
                    TimeSpan timeAxisLength = new TimeSpan(100 * period.Ticks);
                    int noOfMarkerTimeHistoryDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
                    // Every marker history is cleared before its period and capacity change, so
                    // points recorded at the old period are discarded rather than mixed with new
                    // ones. Each named output must be an IParameterTimeHistory or the cast throws.
                    for (int i = 0; i < noOfMarkerTimeHistoryDescriptions; i++)
                    {
                        IParameterTimeHistory ith;
                        ith = (IParameterTimeHistory)outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name];
                        ith.Clear();
                        ith.Period = period;
                        ith.CapacityTime = timeAxisLength;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Enables as many check-time parameters as the daily check count asks for and passes the
        /// count to onTimeCICCheck.
        /// </summary>
        protected virtual void
          DailyCICAfterChangeHandler(Object sender,
                                     ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    DailyCICNumber oldDailyCICNumber = (DailyCICNumber)p.Value;

                    // Once, Twice, Thrice and FourTimes enable the first one, two, three or four
                    // check times in order. Any other value, handled by the default branch,
                    // disables all four.
                    switch (oldDailyCICNumber)
                    {
                        case DailyCICNumber.Once:
                            setupParameters["FirstCheck"].Enabled = true;
                            setupParameters["SecondCheck"].Enabled = false;
                            setupParameters["ThirdCheck"].Enabled = false;
                            setupParameters["FourthCheck"].Enabled = false;
                            break;
                        case DailyCICNumber.Twice:
                            setupParameters["FirstCheck"].Enabled = true;
                            setupParameters["SecondCheck"].Enabled = true;
                            setupParameters["ThirdCheck"].Enabled = false;
                            setupParameters["FourthCheck"].Enabled = false;
                            break;
                        case DailyCICNumber.Thrice:
                            setupParameters["FirstCheck"].Enabled = true;
                            setupParameters["SecondCheck"].Enabled = true;
                            setupParameters["ThirdCheck"].Enabled = true;
                            setupParameters["FourthCheck"].Enabled = false;
                            break;
                        case DailyCICNumber.FourTimes:
                            setupParameters["FirstCheck"].Enabled = true;
                            setupParameters["SecondCheck"].Enabled = true;
                            setupParameters["ThirdCheck"].Enabled = true;
                            setupParameters["FourthCheck"].Enabled = true;
                            break;
                        default:
                            setupParameters["FirstCheck"].Enabled = false;
                            setupParameters["SecondCheck"].Enabled = false;
                            setupParameters["ThirdCheck"].Enabled = false;
                            setupParameters["FourthCheck"].Enabled = false;
                            break;
                    }
                    // The enum's underlying integer value is passed as the number of checks, so
                    // any change to the enum's numbering changes the count the checker receives.
                    if (measurementsSupported)
                        onTimeCICCheck.NoOfCICChecks = (int)oldDailyCICNumber;

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }


        /// <summary>
        /// One handler serves all four check-time parameters and tells them apart by p.Name.
        /// </summary>
        protected virtual void CICParametersAfterChangeHandler(Object sender,
          ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        // The names map to checker slots 1 to 4. Any other name sets no slot but
                        // still runs the after-change steps below.
                        switch (p.Name)
                        {
                            case "FirstCheck":
                                onTimeCICCheck.SetCICTime(1, p.ValueTimeSpan);
                                break;
                            case "SecondCheck":
                                onTimeCICCheck.SetCICTime(2, p.ValueTimeSpan);
                                break;
                            case "ThirdCheck":
                                onTimeCICCheck.SetCICTime(3, p.ValueTimeSpan);
                                break;
                            case "FourthCheck":
                                onTimeCICCheck.SetCICTime(4, p.ValueTimeSpan);
                                break;
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
        #endregion

        #region Statistics
        /// <summary>
        /// Re-applies a new statistics base to the logging and enhanced-logging outputs and their
        /// statistics blocks while holding both display buffers' update sections.
        /// </summary>
        protected override void
        StatisticsBaseAfterChangeHandlerDerived(StatisticsBase statisticsBase)
        {
            // Each section is entered only if its buffer exists and left under the same test at
            // the end, so the enters and leaves match.
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            if (reportLoggingDisplayBuffer != null)
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            // The as cast yields null if the group is not an IParameterArray, and the indexing
            // below would then throw. Entry 1 supplies the period for the logging outputs and
            // entry 3 the period for the enhanced-logging outputs.
            IParameterArray loggingPeriodTimespans = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
            loggingRecordingSize = SetStatisticsDataType(loggingMeasurementOutputs,
                statisticsBase, loggingPeriodTimespans[1].ValueTimeSpan);
            // The statistics blocks may be absent, so each is updated only when present; the
            // recording-size recalculation runs regardless.
            if (statisticsLogging != null)
                statisticsLogging.StatisticsBase = statisticsBase;

            enhancedLoggingRecordingSize = SetStatisticsDataType(enhancedLoggingMeasurementOutputs,
                    statisticsBase, loggingPeriodTimespans[3].ValueTimeSpan);

            if (statisticsEnhancedLogging != null)
                statisticsEnhancedLogging.StatisticsBase = statisticsBase;

            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            if (reportLoggingDisplayBuffer != null)
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
        }

        /// <summary>
        /// Forwards the CPB statistics base to both CPB statistics blocks, skipping any that are
        /// absent.
        /// </summary>
        protected override void
        StatisticsBaseCpbAfterChangeHandlerDerived(StatisticsBaseCpb statisticsBase)
        {
            if (statisticsLoggingCpb != null)
                statisticsLoggingCpb.StatisticsBase = statisticsBase;
            if (statisticsEnhancedLoggingCpb != null)
                statisticsEnhancedLoggingCpb.StatisticsBase = statisticsBase;
        }
        #endregion
        #endregion

        #region Hardware setup/configuration
        /// <summary>
        /// Runs the base full-scale update first, then copies the frontend's level to the two
        /// enhanced-logging statistics blocks.
        /// </summary>
        public override void UpdateFullScale(TChannels channel)
        {
            base.UpdateFullScale(channel);
            if (measurementsSupported)
            {
                // The early return only skips the enhanced-logging part, because the base update
                // has already run for the channel.
                if (!model.ValidChannelUsed(channel))
                    return;

                // Propagate setting to dependent blocks
                float fullScaleLevel = frontend.Settings.GetFullScaleLevel(channel);
                statisticsEnhancedLogging.FullScaleLevel = fullScaleLevel;
                statisticsEnhancedLoggingCpb.FullScaleLevel = fullScaleLevel;
            }
        }
        #endregion


        #region Frequency weighting
        /// <summary>
        /// Applies a new broadband frequency weighting to the dependent parameters, the frontend
        /// and all five output sets.
        /// </summary>
        protected override void
          BroadBandFreqWeightAfterChangeHandler(Object sender,
                                                ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        BroadBandFreqWeight broadBandFreqWeight = (BroadBandFreqWeight)p.Value;
                        // Dependent parameters are adjusted to the requested weighting, before any
                        // read-back from the frontend.
                        AdjustParametersToNewBBFreqWeight(broadBandFreqWeight);

                        // If Reduce or Expand is enabled, this filter will not work therefore
                        // donot take its value but read from hardware.
                        if (measurementsSupported)
                        {
                            // The frontend may not accept the weighting, so its value is read
                            // back. The read-back value, not the requested one, then goes to
                            // loggingOverview and the display outputs. Without measurement blocks
                            // the requested value is used unchanged.
                            frontend.Settings.BroadBandFreqWeight = broadBandFreqWeight; // May be ignored
                            broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                            loggingOverview.FreqWeight = broadBandFreqWeight;
                        }
                        // All five output sets get the same weighting, including the fast and
                        // fast-logging sets that the other handlers here leave alone.
                        DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                        DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
                        DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
                        DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
                        DisplayBufferBase.SetBroadBandFreqWeight(model, enhancedLoggingMeasurementOutputs, broadBandFreqWeight);


                        // Called after every output set has the new weighting.
                        LAeqdTName();
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies a new peak frequency weighting to the frontend and to four output sets.
        /// </summary>
        protected override void PeakFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        FreqWeight peakFreqWeight = (FreqWeight)p.Value;
                        if (measurementsSupported)
                        {
                            // Same write-then-read-back pattern as the broadband handler, so the
                            // display outputs get the weighting the frontend actually holds.
                            frontend.Settings.PeakFreqWeight = peakFreqWeight;
                            peakFreqWeight = frontend.Settings.PeakFreqWeight;
                        }
                        DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                        DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
                        DisplayBufferBase.SetPeakFreqWeight(model, enhancedLoggingMeasurementOutputs, peakFreqWeight);
                        DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies the CPB weighting for enhanced logging, then hands the event to the base
        /// handler.
        /// </summary>
        protected override void CpbFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // Only Value and Undefined do local work here; the cast throws if Value is not
                    // a FreqWeight.
                    FreqWeight freqWeight = (FreqWeight)p.Value;
                    if (measurementsSupported)
                        leqAveragerCpbEnhancedLogging.FreqWeightCPB = freqWeight;
                    DisplayBufferBase.SetCPBFreqWeight(model, enhancedLoggingMeasurementOutputs, freqWeight);
                    // Called after the enhanced-logging display weighting is set.
                    TaiSILSetFrequencyNames();
                    break;
            }
            // The base handler runs for every part, including Validating, and always after the
            // enhanced-logging updates above.
            base.CpbFreqWeightAfterChangeHandler(sender, eventArgs);
        }
        /// <summary>
        /// Applies the DSP CPB bandwidth through the base first, then to the enhanced-logging CPB
        /// statistics block if it exists.
        /// </summary>
        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            base.SetDspCpbBandwidth(dSPCpbBandwidth);
            if (statisticsEnhancedLoggingCpb != null)
                statisticsEnhancedLoggingCpb.DSPBandwidth = dSPCpbBandwidth;
        }
        #endregion
    }
}
