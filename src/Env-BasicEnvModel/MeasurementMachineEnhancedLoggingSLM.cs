/*
 * Handles change events for the setup parameters of the enhanced-logging SLM measurement machine.
 * On a Value or Defaulted change, a handler pushes the new value into the measurement blocks and
 * frontend settings, but only when measurementsSupported is true. Enabling dependent parameters
 * and configuring display-buffer outputs happen either way. Most handlers then call
 * ActionsAfterChange followed by SetupParameterChanged(true), and a Validating change only calls
 * SetupParameterChanged(true). The logging-period handlers hold each display buffer's
 * CriticalSectionUpdateParameters while they reprofile output recordings and recompute the shared
 * recording-size fields, so period and statistics data type change together.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class that implements Enchanced Logging (Leq for user-defined period) and Advanced CIC (On-time Check, Today so far, On-time Measurements, On-time Report, On-time Calibration) measurements.
    /// </summary>
    internal partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
    {
        /// <summary>
        /// Handler for "Timer Trigger period" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void TimerTriggerPeriodAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The parameter that raised the event arrives as sender. Any other sender type makes
            // the handler return without doing anything.
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                // Value and Defaulted share one path, so resetting to the default applies exactly
                // like a user edit.
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // Without measurement support the timer trigger block is left alone.
                    // ActionsAfterChange and SetupParameterChanged still run, so change
                    // notification follows the parameter even then.
                    if (measurementsSupported)
                    {
                        timerTrigger.Period = p.ValueTimeSpan;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                // Validating only marks the setup as changed. No block or frontend value is
                // written on this part.
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Timer Trigger enable" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void TimerTriggerEnableAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The enabled flag reaches the trigger block only with measurement
                        // support, but the enable/disable of the dependent parameters below runs
                        // in every case.
                        timerTrigger.Enabled = p.ValueBoolean;
                    }
                    // Period, clock sync and duration are editable only while the timer trigger is
                    // on. Turning it off greys out all three together, and turning it on
                    // re-enables all three.
                    if (p.ValueBoolean)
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
        /// Handler for "TimerTriggerDuration" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void TimerTriggerDurationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The duration is passed as a TimeSpan straight from the parameter, with
                        // no rounding or range check here.
                        timerTrigger.Duration = p.ValueTimeSpan;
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
        /// Handler for "TimerTriggerSyncWithClock" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void TimerTriggerSyncWithClockAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // Clock synchronisation is a plain boolean copied to the trigger block.
                        timerTrigger.SyncWithClock = p.ValueBoolean;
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
        /// Handler for "Sound recording" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void SoundRecordingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // Init is saved, forced true for the whole block and restored at its end.
                        // The parameter writes below therefore run with Init set, and the caller
                        // gets back whatever state it had before.
                        bool init = Init;
                        Init = true;

                        // p.Value is unboxed to SoundRecordingMode. The same mode is kept in
                        // actualRecordingMode and given to the recording block.
                        actualRecordingMode = (SoundRecordingMode)p.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;
                        // The frontend only has On and Off. Every recording mode other than Off
                        // maps to On.
                        switch (actualRecordingMode)
                        {
                            case SoundRecordingMode.Off:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
                                break;

                            default:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
                                break;
                        }
                        if (actualRecordingMode != SoundRecordingMode.Off)
                        {
                            // Re-assigning the current value with AlwaysUpdate set makes the
                            // parameter push its existing pre-recording time again for the new
                            // mode. AlwaysUpdate is cleared right after, so later same-value
                            // writes behave normally.
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            setupParameters["PreRecordingTime"].Value = setupParameters["PreRecordingTime"].Value;
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;
                            // An undefined LimitedRecordingTime skips both branches and leaves
                            // MaximumRecordingSeconds as it was.
                            if (!setupParameters["LimitedRecordingTime"].Undefined)
                            {
                                if ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value
                                    == LimitedRecordingTimeType.On)
                                {
                                    // The same AlwaysUpdate trick re-applies the stored maximum
                                    // recording time when limited recording is On.
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = true;
                                    setupParameters["MaximumRecordingTime"].Value = setupParameters["MaximumRecordingTime"].Value;
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = false;
                                }
                                else
                                {
                                    // With limited recording not On, the limit on the recording
                                    // block is set to 0 seconds.
                                    if (soundRecordingBlock != null)
                                        soundRecordingBlock.MaximumRecordingSeconds = 0;
                                }
                            }
                        }
                        // Enable/disable states of the sound-recording parameters are refreshed
                        // only after the mode and times have been applied.
                        soundRecordingParamEnableDisable.Update();

                        Init = init;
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
        /// Handler for "Exchange rate" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void ExchangeRateAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // Display buffers take exchange rate and time weighting as a pair. The other
                    // half is therefore read from TimeWeightingUS, and the time-weighting handler
                    // mirrors this.
                    IParameter s = setupParameters["TimeWeightingUS"];
                    ExchangeRateType v = (ExchangeRateType)p.Value;
                    if (measurementsSupported)
                    {
                        // All three Leq averagers (overall, logging and enhanced logging) get the
                        // same exchange rate, so their results stay comparable.
                        leqAverager.ExchangeRate = v;
                        leqAveragerLogging.ExchangeRate = v;
                        leqAveragerEnhancedLogging.ExchangeRate = v;
                    }
                    // The display outputs for slow, logging and enhanced-logging results are
                    // updated even without measurement support.
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, v, (TimeWeight)s.Value);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, loggingMeasurementOutputs, v, (TimeWeight)s.Value);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, enhancedLoggingMeasurementOutputs, v, (TimeWeight)s.Value);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Time weighting" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void TimeWeightingUSAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // Reads the current exchange rate so that the display buffers receive a
                    // matching pair with the new time weighting.
                    IParameter s = setupParameters["ExchangeRate"];
                    TimeWeight v = (TimeWeight)p.Value;
                    if (measurementsSupported)
                    {
                        // The same time weighting goes to all three averagers.
                        leqAverager.TimeWeightingUS = v;
                        leqAveragerLogging.TimeWeightingUS = v;
                        leqAveragerEnhancedLogging.TimeWeightingUS = v;
                    }
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, (ExchangeRateType)s.Value, v);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, loggingMeasurementOutputs, (ExchangeRateType)s.Value, v);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, enhancedLoggingMeasurementOutputs, (ExchangeRateType)s.Value, v);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Exposure time" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void ExposureTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // p.Value is unboxed as TimeSpan. Any other stored type would throw
                        // InvalidCastException.
                        leqAverager.ExposureTime = (TimeSpan)p.Value;
                        leqAveragerLogging.ExposureTime = (TimeSpan)p.Value;
                        leqAveragerEnhancedLogging.ExposureTime = (TimeSpan)p.Value;
                    }
                    // This handler ends with SetupParameterChanged alone. ActionsAfterChange is
                    // not called for exposure time.
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Reference time" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void ReferenceTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The reference time is copied to each of the three averagers as a
                        // TimeSpan.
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
        /// Handler for "Threshold level" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void ThresholdLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The threshold level is unboxed as double and set on all three averagers.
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
        /// Handler for "Criterion level" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void CriterionLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The criterion level follows the same pattern: a double is unboxed and
                        // given to all three averagers.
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
        /// Handler for "Peaks over level" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void PeaksOverLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The peak threshold is unboxed once and shared by the overall, logging
                        // and enhanced-logging max/min/peak blocks.
                        double x = (double)p.Value;
                        maxMinPeak.PeakExposureLimitThresholdLevel = x;
                        maxMinPeakLogging.PeakExposureLimitThresholdLevel = x;
                        maxMinPeakEnhancedLogging.PeakExposureLimitThresholdLevel = x;

                        // The current peak frequency weighting is re-applied to the three output
                        // groups. Unlike the other display updates, this one runs only with
                        // measurement support.
                        IParameter s = setupParameters["PeakFreqWeight"];
                        DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, (FreqWeight)s.Value);
                        DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, (FreqWeight)s.Value);
                        DisplayBufferBase.SetPeakFreqWeight(model, enhancedLoggingMeasurementOutputs, (FreqWeight)s.Value);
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
        /// Handler for "Continuous logging enable" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void ContinuousLoggingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // Continuous logging is expressed to the frontend as preset-time mode. On
                        // means continuous, Off means a preset logging time.
                        if (p.ValueBoolean)
                        {
                            frontend.Settings.PresetTimeMode = TOnOff.EOn;
                        }
                        else
                        {
                            frontend.Settings.PresetTimeMode = TOnOff.EOff;
                        }
                    }
                    // TotalLoggingTimespan is editable only while continuous logging is off. The
                    // enable state is set regardless of measurement support.
                    setupParameters["TotalLoggingTimespan"].Enabled = !p.ValueBoolean;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Save logged data at" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void SaveLoggedDataAtNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // frontend.Settings is cast to SettingsEnhancedLogging. If the settings object
                    // were another type, the explicit cast would throw InvalidCastException.
                    if (measurementsSupported)
                    {
                        ((SettingsEnhancedLogging)frontend.Settings).SaveLoggedDataAt = ((IParameter)sender).ValueDateTime;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "LoggingPeriodTimespanNamePeriod" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void LoggingPeriodTimespanNamePeriodAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // TimeSpan.Seconds is the seconds component (0–59), so subtracting it
                    // truncates the period to whole minutes. For example, 2:30 becomes 2:00, while
                    // 0:45 becomes 0:00 and is then raised to the 1:00 minimum. A period whose
                    // seconds component is already 0 skips this block.
                    if (p.ValueTimeSpan.Seconds != 0)
                    {
                        TimeSpan nt;
                        nt = p.ValueTimeSpan.Subtract(new TimeSpan(0, 0, 0, p.ValueTimeSpan.Seconds, 0));
                        if (nt < TimeSpan.FromMinutes(1))
                        {
                            nt = new TimeSpan(0, 0, 1, 0, 0);
                        }
                        // Writing back through p.ValueTimeSpan stores the adjusted period in the
                        // parameter itself, so later reads of p below use the rounded value.
                        p.ValueTimeSpan = nt;
                    }
                    IParameter theTotalLoggingTimeParameter = setupParameters["TotalLoggingTimespan"];
                    // The period is capped by the total logging time, but only when that total is
                    // at least 60 s. For example, with a total of 10 min a 15 min period becomes
                    // 10 min, and with a total of 30 s no cap applies.
                    if ((int)theTotalLoggingTimeParameter.ValueTimeSpan.TotalSeconds >= 60
                        && (int)p.ValueTimeSpan.TotalSeconds > (int)theTotalLoggingTimeParameter.ValueTimeSpan.TotalSeconds)
                    {
                        p.ValueTimeSpan = theTotalLoggingTimeParameter.ValueTimeSpan;
                    }
                    IParameterArray groupParameter = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                    // The enhanced log rate is written in whole seconds, truncated from
                    // TotalSeconds.
                    if (measurementsSupported)
                    {
                        ((SettingsEnhancedLogging)frontend.Settings).EnhancedLogRate = (int)p.ValueTimeSpan.TotalSeconds;
                        // The report display buffer's update lock is held across its reprofiling
                        // and both output-recording calls below, and it is released only after
                        // SetStatisticsDataType.
                        reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        reportLoggingDisplayBuffer.ProfilePeriodTime(p.ValueTimeSpan);
                    }
                    // The size from ProfilePeriodTime is replaced by the one SetStatisticsDataType
                    // returns. The period is applied first, then the statistics data type for that
                    // period.
                    enhancedLoggingRecordingSize = ProfilePeriodTime(enhancedLoggingMeasurementOutputs, p.ValueTimeSpan);
                    StatisticsBase statisticsBase;
                    statisticsBase = (StatisticsBase)setupParameters["StatisticsBase"].Value;
                    enhancedLoggingRecordingSize = SetStatisticsDataType(enhancedLoggingMeasurementOutputs, statisticsBase, p.ValueTimeSpan);
                    if (reportLoggingDisplayBuffer != null)
                    {
                        reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    }
                    // When the logged result group is selected, its displayed period mirrors the
                    // new value.
                    if (resultSelector == OutputParameterGroupIndex.Logged)
                    {
                        setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = p.ValueTimeSpan;
                    }
                    // Each marker recording is cleared and re-timed to the new period, with a
                    // capacity of 100 periods. For example, a 1 min period holds 100 min of
                    // markers, and a 15 min period holds 1500 min. Existing marker samples are
                    // dropped.
                    TimeSpan markerPeriod = p.ValueTimeSpan;
                    TimeSpan markerCapacityTime = new TimeSpan(100L * markerPeriod.Ticks);
                    // The marker count is read once before the loop. Each description's name
                    // indexes outputParameters, and the entry is cast to IParameterTimeHistory,
                    // which throws if it is another type.
                    for (int i = 0, nbrMarkers = LoggingSLMModel.NbrMarkerDescriptions; i < nbrMarkers; i++)
                    {
                        IParameterTimeHistory markerRecording = (IParameterTimeHistory)outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name];
                        markerRecording.Clear();
                        markerRecording.Period = markerPeriod;
                        markerRecording.CapacityTime = markerCapacityTime;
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
        /// Handler for "Daily CIC Number" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void DailyCICAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    DailyCICNumber noOfCICChecks = (DailyCICNumber)p.Value;
                    // The number of editable check times matches the selected count: Once enables
                    // only FirstCheck, and FourTimes enables all four. Any other value disables
                    // all four.
                    switch (noOfCICChecks)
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
                    if (measurementsSupported)
                    {
                        // The enum's underlying integer is passed to the on-time CIC check block
                        // as its check count.
                        onTimeCICCheck.NoOfCICChecks = (int)noOfCICChecks;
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
        /// Handler for the "On-Time CIC Check" time parameters. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void CICParametersAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // The parameter name selects a 1-based check slot. A name other than the
                        // four listed sets no time, but ActionsAfterChange and
                        // SetupParameterChanged still run.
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

        /// <summary>
        /// Handler for "Statistics" parameter. Updates setup parameters with actual values for Enhanced Logging.
        /// </summary>
        /// <param name="statisticsBase">New value.</param>
        protected override void StatisticsBaseAfterChangeHandlerDerived(StatisticsBase statisticsBase)
        {
            // Both display-buffer locks are taken before any output is changed, and released only
            // after the statistics blocks are updated. A null buffer is simply skipped.
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            if (reportLoggingDisplayBuffer != null)
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            IParameterArray groupParameter = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
            // Element 1 of the period group drives the logging outputs, and element 3 drives the
            // enhanced-logging outputs. Each recording size is recomputed for its own period.
            loggingRecordingSize = SetStatisticsDataType(loggingMeasurementOutputs, statisticsBase, groupParameter[1].ValueTimeSpan);
            // The statistics blocks may be null; when present, each receives the same statistics
            // base.
            if (statisticsLogging != null)
                statisticsLogging.StatisticsBase = statisticsBase;
            enhancedLoggingRecordingSize = SetStatisticsDataType(enhancedLoggingMeasurementOutputs, statisticsBase, groupParameter[3].ValueTimeSpan);
            if (statisticsEnhancedLogging != null)
            {
                statisticsEnhancedLogging.StatisticsBase = statisticsBase;
            }
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            if (reportLoggingDisplayBuffer != null)
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
        }

        /// <summary>
        /// Method that updates Full scale when Overload has occured and Autoscale is disabled.
        /// </summary>
        /// <param name="channel">Channel in overload.</param>
        public override void UpdateFullScale(TChannels channel)
        {
            // The base class handles its own outputs first. The enhanced statistics block is then
            // updated here.
            base.UpdateFullScale(channel);
            if (measurementsSupported)
            {
                // For a channel the model does not use, only the base update takes effect.
                if (!model.ValidChannelUsed(channel))
                {
                    return;
                }
                float newFullScale = frontend.Settings.GetFullScaleLevel(channel);
                // The full-scale level is read back from frontend settings for that channel, after
                // the base update has run.
                statisticsEnhancedLogging.FullScaleLevel = newFullScale;
            }
        }

        /// <summary>
        /// Handler for "Broad band freq. weight" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void BroadBandFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    BroadBandFreqWeight v = (BroadBandFreqWeight)p.Value;
                    // Dependent parameters are adjusted to the new weighting before it reaches the
                    // frontend.
                    AdjustParametersToNewBBFreqWeight(v);
                    if (measurementsSupported)
                    {
                        // The value is written and then read back. The displays and logging
                        // overview therefore use what the frontend reports, not just what was
                        // requested. Without measurement support the requested value is used.
                        frontend.Settings.BroadBandFreqWeight = v;
                        v = frontend.Settings.BroadBandFreqWeight;
                        loggingOverview.FreqWeight = v;
                    }
                    // All five output groups, including fast and fast-logging, get the same
                    // broadband weighting.
                    DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, v);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, v);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, v);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, v);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, enhancedLoggingMeasurementOutputs, v);
                    // LAeqdTName runs after every output group has the new weighting.
                    LAeqdTName();
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Peak freq. weight" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void PeakFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    FreqWeight v = (FreqWeight)p.Value;
                    if (measurementsSupported)
                    {
                        // As with the broadband weighting, the peak weighting is read back from
                        // the frontend before the display outputs are set.
                        frontend.Settings.PeakFreqWeight = v;
                        v = frontend.Settings.PeakFreqWeight;
                    }
                    DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, v);
                    DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, v);
                    DisplayBufferBase.SetPeakFreqWeight(model, enhancedLoggingMeasurementOutputs, v);
                    DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, v);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handler for "Logging period" parameter. Updates setup parameters with actual values.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="eventArgs">The event data.</param>
        protected override void LoggingPeriodTimespanLoggedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    TimeSpan v = p.ValueTimeSpan;
                    IParameter theTotalLoggingTimeParameter = setupParameters["TotalLoggingTimespan"];
                    // When the new period exceeds the total logging time, the total is raised to
                    // match. For example, a 30 min period with a 20 min total sets the total to 30
                    // min.
                    if ((int)v.TotalSeconds > (int)theTotalLoggingTimeParameter.ValueTimeSpan.TotalSeconds)
                    {
                        theTotalLoggingTimeParameter.ValueTimeSpan = v;
                    }
                    // Period group elements map to outputs as follows: 1 is logging, 2 is fast
                    // logging and 3 is enhanced/report logging. All three are reprofiled here
                    // whichever element changed.
                    IParameterArray groupParameter = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                    // The log rate goes to the frontend in whole seconds, truncated from
                    // TotalSeconds. The logging buffer's lock is then taken before it is
                    // reprofiled.
                    if (loggingDisplayBuffer != null)
                    {
                        ((SettingsLogging)frontend.Settings).LogRate = (long)groupParameter[1].ValueTimeSpan.TotalSeconds;
                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        loggingDisplayBuffer.ProfilePeriodTime(groupParameter[1].ValueTimeSpan);
                    }
                    // The report buffer is locked and reprofiled for element 3 while the logging
                    // buffer's lock is still held.
                    if (reportLoggingDisplayBuffer != null)
                    {
                        ((SettingsEnhancedLogging)frontend.Settings).EnhancedLogRate = (long)groupParameter[3].ValueTimeSpan.TotalSeconds;
                        reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        reportLoggingDisplayBuffer.ProfilePeriodTime(groupParameter[3].ValueTimeSpan);
                    }
                    // For each group, ProfilePeriodTime runs first and its size is then replaced
                    // by SetStatisticsDataType's result for the same period.
                    loggingRecordingSize = ProfilePeriodTime(loggingMeasurementOutputs, groupParameter[1].ValueTimeSpan);
                    StatisticsBase statisticsBase;
                    statisticsBase = (StatisticsBase)setupParameters["StatisticsBase"].Value;
                    loggingRecordingSize = SetStatisticsDataType(loggingMeasurementOutputs, statisticsBase, groupParameter[1].ValueTimeSpan);
                    enhancedLoggingRecordingSize = ProfilePeriodTime(enhancedLoggingMeasurementOutputs, groupParameter[3].ValueTimeSpan);
                    enhancedLoggingRecordingSize = SetStatisticsDataType(enhancedLoggingMeasurementOutputs, statisticsBase, groupParameter[3].ValueTimeSpan);
                    // Both locks are released before the fast-logging buffer is locked, so at most
                    // two of the three are held at once.
                    if (loggingDisplayBuffer != null)
                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    if (reportLoggingDisplayBuffer != null)
                        reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    if (fastLoggingDisplayBuffer != null)
                        fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                    // The fast-logging recording size depends only on the period. No statistics
                    // data type is applied to this group.
                    fastLoggingRecordingSize = ProfilePeriodTime(fastLoggingMeasurementOutputs, groupParameter[2].ValueTimeSpan);
                    if (fastLoggingDisplayBuffer != null)
                    {
                        fastLoggingDisplayBuffer.ProfilePeriodTime(groupParameter[2].ValueTimeSpan);
                        fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    }
                    // When the logged result group is shown, its period follows the new value.
                    if (resultSelector == OutputParameterGroupIndex.Logged)
                    {
                        setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = v;
                    }
                    if (resultSelector == OutputParameterGroupIndex.Logged)
                    {
                        setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = v;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }
    }
}
