/*
 * Reacts to changes of the logging-related setup parameters of a level measurement machine and
 * lets the user browse recorded logging data. Before-change handlers ask for confirmation of a
 * setup change and veto the new value through the event's Fail flag when it is refused.
 * After-change handlers copy the new value into the paired live and logging averagers or peak
 * trackers, refresh the slow and logging display outputs and flag the setup as changed. Browsing
 * works on shared state: freezeMode, resultSelector, currentLoggingTime, freezeTime and the begin
 * and end times of the loaded window. CurrentLoggingTimeSet_AfterChange snaps a requested time to
 * a recorded measurement, moves a window with AdjustBeginEnd and writes CurrentLoggingTime-Result;
 * CurrentLoggingTimeResult_AfterChange reloads through LoadLoggingAll under the display buffers'
 * update locks, and FreezeMode_AfterChange switches between live data and the frozen recording.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Data;
using STRING_LIST = System.Collections.Generic.List<string>;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Base class for machines that also supports measurement.
    /// </summary>
    internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
    {
        /// <summary>
        /// Confirm-or-veto handler for the total logging timespan. Only a change of the value
        /// itself is checked: ConfirmChange is asked about a setup change, and on consent
        /// ActionsBeforeChange runs before the value is taken; on refusal Fail is set on the event
        /// args so the change is rejected. Senders that are not IParameter, and other parts such as
        /// Defaulted or Validating, return without asking and without setting Fail, so those
        /// changes go through.
        /// </summary>
        protected virtual void TotalLoggingTimespanBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                // Returning without setting Fail lets the change proceed unconfirmed.
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            // ConfirmedChange.Setup asks about a setup change, the same category used by every
            // confirm-or-veto handler here.
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                // Fail rejects the new value; ActionsBeforeChange is skipped, so nothing is
                // prepared for a change that will not happen.
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps as TotalLoggingTimespanBeforeChangeHandler, for the
        /// LAeqTrendPeriods change.
        /// </summary>
        protected virtual void LAeqTrendPeriodsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the LoggingPeriodTimespanLogged change.
        /// </summary>
        protected virtual void LoggingPeriodTimespanLoggedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the SyncLoggingPeriodsWithClock change.
        /// </summary>
        protected virtual void SyncLoggingPeriodsWithClockBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the FullStatisticsLogged change.
        /// </summary>
        protected virtual void FullStatisticsLoggedBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the BroadbandLoggingSelector change.
        /// </summary>
        protected virtual void BroadbandLoggingSelectorBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the BroadbandLoggingParameters change.
        /// </summary>
        protected virtual void BroadbandLoggingParametersBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the FastLoggedParameter change.
        /// </summary>
        protected virtual void FastLoggedParameterBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        protected virtual void MarkerNamesBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
        }

        protected virtual void PreMarkerTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
        }

        /// <summary>
        /// Same confirm-or-veto steps, for the CICCheck change.
        /// </summary>
        protected virtual void CICCheckBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter? param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            ParameterChange part = eventArgs.Part;
            if (part != ParameterChange.Value)
            {
                return;
            }
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// On a value or default change, the new exchange rate goes to both the live averager and
        /// the logging averager. Both output sets then get the rate paired with the current
        /// TimeWeightingUS value, and ActionsAfterChange and SetupParameterChanged(true) follow. A
        /// Validating part only flags the setup as changed; other parts do nothing.
        /// </summary>
        protected override void ExchangeRateAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // TimeWeightingUS is read here because SetExchangeRateAndTimeWeighting takes
                    // both values at once; TimeWeightingUSAfterChangeHandler mirrors this by
                    // reading ExchangeRate.
                    IParameter timeWeighting = setupParameters["TimeWeightingUS"];
                    ExchangeRateType exchangeRate = (ExchangeRateType)parameter.Value;
                    // The averagers are set only when measurements are supported, while the
                    // display outputs below are updated either way.
                    if (measurementsSupported)
                    {
                        leqAverager.ExchangeRate = exchangeRate;
                        leqAveragerLogging.ExchangeRate = exchangeRate;
                    }
                    // The slow and the logging output sets get the same pair, so both show results
                    // under the same settings.
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, (ExchangeRateType)parameter.Value, (TimeWeight)timeWeighting.Value);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, loggingMeasurementOutputs, (ExchangeRateType)parameter.Value, (TimeWeight)timeWeighting.Value);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                // A validation pass flags the setup change without touching the averagers, the
                // outputs or ActionsAfterChange.
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the local names of the LAeqdT profile, result and maximum outputs after the
        /// base naming. The LAeqdTPeriodTime value in minutes replaces the xx placeholder: a
        /// 15-minute period gives 15 and a 90-second period gives 1.5, formatted with the current
        /// culture because ToString gets no format provider.
        /// </summary>
        internal override void LAeqdTName()
        {
            base.LAeqdTName();
            string time = model.SetupParameters["LAeqdTPeriodTime"].ValueTimeSpan.TotalMinutes.ToString();
            IParameter outputParameter = model.OutputParameters["LAeqdT-Profile"];
            // Each name is reloaded from its localization template before the replace, so a number
            // from an earlier call is never left in the name; profile and result share one
            // template, the maximum has its own.
            outputParameter.LocalName = model.Localization.GetString("LAeqdT.LocalName");
            outputParameter.LocalName = outputParameter.LocalName.Replace("xx", time);
            outputParameter = model.OutputParameters["LAeqdT-Result"];
            outputParameter.LocalName = model.Localization.GetString("LAeqdT.LocalName");
            outputParameter.LocalName = outputParameter.LocalName.Replace("xx", time);
            outputParameter = model.OutputParameters["MaxLAeqdT-Result"];
            outputParameter.LocalName = model.Localization.GetString("MaxLAeqdT.LocalName");
            outputParameter.LocalName = outputParameter.LocalName.Replace("xx", time);
        }

        /// <summary>
        /// Mirror of ExchangeRateAfterChangeHandler: the new time weighting goes to both averagers,
        /// and both output sets get it paired with the current ExchangeRate value.
        /// </summary>
        protected override void TimeWeightingUSAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    IParameter exchangeRate = setupParameters["ExchangeRate"];
                    TimeWeight timeWeighting = (TimeWeight)parameter.Value;
                    if (measurementsSupported)
                    {
                        leqAverager.TimeWeightingUS = timeWeighting;
                        leqAveragerLogging.TimeWeightingUS = timeWeighting;
                    }
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, slowMeasurementOutputs, (ExchangeRateType)exchangeRate.Value, (TimeWeight)parameter.Value);
                    DisplayBufferBase.SetExchangeRateAndTimeWeighting(model, loggingMeasurementOutputs, (ExchangeRateType)exchangeRate.Value, (TimeWeight)parameter.Value);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// On a value or default change the exposure time goes to both averagers only. It does not
        /// touch the display outputs, calls no ActionsAfterChange and reports the change through
        /// SetupParameterNotCriticalChanged instead of SetupParameterChanged.
        /// </summary>
        protected override void ExposureTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        leqAverager.ExposureTime = (TimeSpan)parameter.Value;
                        leqAveragerLogging.ExposureTime = (TimeSpan)parameter.Value;
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the reference time into both averagers, then runs ActionsAfterChange and flags a
        /// setup change; Validating only flags the change.
        /// </summary>
        protected override void ReferenceTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        leqAverager.ReferenceTime = (TimeSpan)parameter.Value;
                        leqAveragerLogging.ReferenceTime = (TimeSpan)parameter.Value;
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
        /// Same shape as ReferenceTimeAfterChangeHandler, for the threshold level, which is cast to
        /// double and given to both averagers.
        /// </summary>
        protected override void ThresholdLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        leqAverager.ThresholdLevel = (double)parameter.Value;
                        leqAveragerLogging.ThresholdLevel = (double)parameter.Value;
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
        /// Same shape again, for the criterion level given to both averagers.
        /// </summary>
        protected override void CriterionLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        leqAverager.CriterionLevel = (double)parameter.Value;
                        leqAveragerLogging.CriterionLevel = (double)parameter.Value;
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
        /// Sets the peak exposure limit threshold on both the live and the logging max/min/peak
        /// trackers and reapplies the current PeakFreqWeight to both output sets. Unlike the
        /// exchange rate handler, the display outputs here are updated only when measurements are
        /// supported.
        /// </summary>
        protected override void PeaksOverLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        double peakLevel = (double)parameter.Value;
                        maxMinPeak.PeakExposureLimitThresholdLevel = peakLevel;
                        maxMinPeakLogging.PeakExposureLimitThresholdLevel = peakLevel;
                        IParameter freqWeight = setupParameters["PeakFreqWeight"];
                        DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, (FreqWeight)freqWeight.Value);
                        DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, (FreqWeight)freqWeight.Value);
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
        /// The stop mode value itself is not read: on a value or default change the frontend preset
        /// time is taken from TotalLoggingTimespan in whole seconds and the preset time mode is
        /// switched off. The int cast truncates, so 1 h 30 min gives 5400 and 90.9 s gives 90.
        /// </summary>
        protected override void StopModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    IParameter totalLoggingTimespan = setupParameters["TotalLoggingTimespan"];
                    if (measurementsSupported)
                    {
                        frontend.Settings.PresetTime = (int)totalLoggingTimespan.ValueTimeSpan.TotalSeconds;
                        frontend.Settings.PresetTimeMode = TOnOff.EOff;
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.Validating:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Called when new logging time has been set.
        /// </summary>
        protected virtual void CurrentLoggingTimeSet_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            // Handles a request to move to a new logging time. When frozen on logged or fast
            // results, the request is snapped to a recorded measurement and the loaded window is
            // moved with AdjustBeginEnd; otherwise the window simply ends at the request and
            // reaches 99 steps back. The direct cast throws InvalidCastException for any other
            // sender type.
            IParameterDateTimeZone newCurTime = (IParameterDateTimeZone)sender;
            ParameterChange part = eventArgs.Part;
            // Only a value change moves the time; Validating and every other part return here.
            if (part == ParameterChange.Validating)
            {
                return;
            }
            if (part != ParameterChange.Value)
            {
                return;
            }

            IParameter loadLoggingTimeBeginParameter = setupParameters["LoadLoggingTimeBegin"];
            IParameter loadLoggingTimeEndParameter = setupParameters["LoadLoggingTimeEnd"];
            IParameter currentLoggingTimeRez = setupParameters["CurrentLoggingTime-Result"];
            // One logging period in whole seconds; multiplied by 10000000 below it becomes
            // TimeSpan ticks, the step size of the logged window.
            int totalLogged = (int)setupParameters["LoggingPeriodTimespan-Logged"].ValueTimeSpan.TotalSeconds;
            DateTimeZone newValue = (DateTimeZone)newCurTime.Value.Clone();
            // A zero tick count, the default DateTime, means no time was given, so the current
            // logging time is used instead.
            if (newValue.DateTime.Ticks == 0) // 00:00:00, 1.1.0001
            {
                newValue = currentLoggingTime;
            }
            if ((freezeMode) && (resultSelector != OutputParameterGroupIndex.Total))
            {
                if ((settingResultSelector == false) && (resultSelector == OutputParameterGroupIndex.Logged))
                {
                    currentFastLoggingTimeDirty = true; // skip loading unused measurements when dirty returned to logging mode
                }
                IStorageOpenRecording? openLogging = null;
                if (resultSelector == OutputParameterGroupIndex.Logged)
                {
                    openLogging = openLoggingRecording[currentLoggingRecording];
                }
                else if (resultSelector == OutputParameterGroupIndex.Fast)
                {
                    openLogging = openFastLoggingRecording[currentFastLoggingRecording];
                }
                if (openLogging == null) // nothing to read -> error
                {
                    // With no recording to read, the fast load time follows the logged one and the
                    // result is reassigned its own value; the early return leaves
                    // currentLoggingTime unchanged.
                    loadCurrentFastLoggingTime = loadCurrentLoggingTime;
                    currentLoggingTimeRez.Value = currentLoggingTimeRez.Value; // no RefreshDisplay call within Load*All when reading failed
                    return;
                }
                if (resultSelector != OutputParameterGroupIndex.Total)
                {
                    long startTimeTicks, endTimeTicks;
                    // Start and end come back as tick offsets from the recording's StartTime and
                    // are turned into wall-clock times below.
                    openLogging.GetTimes(out startTimeTicks, out endTimeTicks);
                    DateTime recStartTime = openLogging.StartTime + new BKTimeSpan(startTimeTicks).TimeSpan;
                    DateTime recEndTime = openLogging.StartTime + new BKTimeSpan(endTimeTicks).TimeSpan;

                    // The adjusted start becomes the first measurement time minus one period.
                    // Example in recording ticks: start 1000, period 1000, first measurement found
                    // at 1300 gives an adjustment of 300, which is under one period, so the start
                    // moves back 700 to 300, one period before the first measurement. If the first
                    // measurement lies a full period or more after the start, the start stays as
                    // it is.
                    DateTime recStartTimeAdjusted = recStartTime;
                    openLogging.SeekTime(startTimeTicks + 1, true, false); // set CurrentLoggingTimeRez to first measurement
                    openLogging.GetTime(out long startTimeTicks2, out bool _); // adjust recording start time to correspond to logging begin
                    long timeAdjustment = startTimeTicks2 - startTimeTicks;
                    if (timeAdjustment < openLogging.PeriodTime)
                    {
                        recStartTimeAdjusted -= new BKTimeSpan(openLogging.PeriodTime - timeAdjustment).TimeSpan;
                    }

                    // A request more than one period past the last measurement is pulled back to
                    // the recording end.
                    if (newValue.DateTime > (recEndTime + PeriodTime())) // if new load time greater than time of last measurement
                    {
                        newValue.DateTime = recEndTime;
                    }
                    // The request becomes a tick offset from recStartTime, clamped into 0 to
                    // endTimeTicks so the seek stays inside the recording.
                    startTimeTicks2 = new BKTimeSpan(newValue.DateTime - recStartTime).Ticks; // closest measurement to newValue
                    if (startTimeTicks2 < 0L)
                    {
                        startTimeTicks2 = 0L;
                    }
                    else if (startTimeTicks2 > endTimeTicks)
                    {
                        startTimeTicks2 = endTimeTicks;
                    }
                    long encodedTime = startTimeTicks2;
                    // The seek direction follows the request: forward when it is later than the
                    // current logging time, backward otherwise.
                    openLogging.SeekTime(startTimeTicks2, newValue.DateTime > currentLoggingTime.DateTime, false);
                    openLogging.GetTime(out startTimeTicks2, out bool timeFlag);
                    // When the flag is false and the seek landed after the requested offset, a
                    // second seek starts one period minus one tick before that offset and its
                    // result is used. Example with period 1000: a request at 5000 that lands on
                    // 5600 is retried from 4001.
                    if (!timeFlag && encodedTime < startTimeTicks2)
                    {
                        startTimeTicks2 = encodedTime - openLogging.PeriodTime + 1; // for equal decoded and encoded times zero returned
                        openLogging.SeekTime(startTimeTicks2, newValue.DateTime > currentLoggingTime.DateTime, false);
                        openLogging.GetTime(out startTimeTicks2, out bool _);
                    }
                    newValue.DateTime = recStartTime + new BKTimeSpan(startTimeTicks2).TimeSpan; // measurement closest to newValue, decoded
                    // Logged results move the window in steps of one logging period, fast results
                    // in steps of 1000000 TimeSpan ticks, that is 0.1 s.
                    if (resultSelector == OutputParameterGroupIndex.Logged)
                    {
                        AdjustBeginEnd(recStartTimeAdjusted, recEndTime, newValue.DateTime, 10000000L * totalLogged, ref loadLoggingTimeBegin, ref loadLoggingTimeEnd);
                        loadCurrentLoggingTime = newValue.DateTime;
                        loadLoggingTimeBeginParameter.ValueDateTime = this.loadLoggingTimeBegin;
                        loadLoggingTimeEndParameter.ValueDateTime = this.loadLoggingTimeEnd;
                    }
                    else if (resultSelector == OutputParameterGroupIndex.Fast)
                    {
                        AdjustBeginEnd(recStartTimeAdjusted, recEndTime, newValue.DateTime, 1000000, ref loadFastLoggingTimeBegin, ref loadFastLoggingTimeEnd);
                        loadCurrentFastLoggingTime = newValue.DateTime;
                        loadLoggingTimeBeginParameter.ValueDateTime = this.loadFastLoggingTimeBegin;
                        loadLoggingTimeEndParameter.ValueDateTime = this.loadFastLoggingTimeEnd;
                    }
                }
            }
            else if (resultSelector == OutputParameterGroupIndex.Logged)
            {
                loadLoggingTimeEnd = newValue.DateTime;
                loadLoggingTimeBegin = loadLoggingTimeEnd - new TimeSpan(totalLogged * 99L * 10000000);
                loadLoggingTimeBeginParameter.ValueDateTime = this.loadLoggingTimeBegin;
                loadLoggingTimeEndParameter.ValueDateTime = this.loadLoggingTimeEnd;
                loadCurrentLoggingTime = newValue.DateTime;
            }
            else if (resultSelector == OutputParameterGroupIndex.Fast)
            {
                // The fast window ends at the request and spans 99 steps of 0.1 s, 9.9 s in all.
                loadFastLoggingTimeEnd = newValue.DateTime;
                loadFastLoggingTimeBegin = loadFastLoggingTimeEnd - new TimeSpan(99L * 1000000);
                loadLoggingTimeBeginParameter.ValueDateTime = this.loadFastLoggingTimeBegin;
                loadLoggingTimeEndParameter.ValueDateTime = this.loadFastLoggingTimeEnd;
                loadCurrentFastLoggingTime = newValue.DateTime;
            }
            // Every path that gets here stores the final time and writes it to the result
            // parameter, so the snapped value, not the raw request, is what is shown.
            currentLoggingTime = newValue;
            currentLoggingTimeRez.Value = currentLoggingTime;
        }

        /// <summary>
        /// Adjusts begin and end of displayed recording part, according to existing recording start/end and current logging time.
        /// If (loggingTimeBegin == DateTime.MinValue) adjustment is forced, used for changing between {LiveData, Logging, FastLogging, Break}.
        /// </summary>
        protected void AdjustBeginEnd(DateTime recordingStartTime, DateTime recordingEndTime, DateTime newCurrentLoggingTime, long ticks, ref DateTime loggingTimeBegin, ref DateTime loggingTimeEnd)
        {
            // The window spans 99 steps of the given ticks, 100 measurement slots, and moves only
            // when forced by the MinValue or MaxValue sentinels or when the new time leaves it;
            // otherwise both refs stay unchanged. A recording of at most 100 steps gives a window
            // ending at the recording end, begin 99 steps earlier even if that precedes the
            // recording start. A longer one is placed so the new time sits 50 steps after begin.
            // Example with 1 s steps and a 1000 s recording: a time at 500 s gives 450 to 549 s.
            if ((loggingTimeBegin == DateTime.MinValue) || (loggingTimeEnd == DateTime.MaxValue) || (newCurrentLoggingTime > loggingTimeEnd) || (newCurrentLoggingTime < loggingTimeBegin))
            {
                // change of displayed recordings part has occured
                DateTime begin, end;
                TimeSpan forward = new TimeSpan(50 * ticks);
                if (recordingEndTime - recordingStartTime <= new TimeSpan(100L * ticks))
                {
                    end = recordingEndTime;
                    begin = end - new TimeSpan(99L * ticks);
                }
                else
                {
                    begin = newCurrentLoggingTime - forward;
                    end = begin + new TimeSpan(99L * ticks);
                    // A window that would start before the recording is shifted to start there;
                    // e.g. a time at 20 s gives 0 to 99 s.
                    if (begin < recordingStartTime)
                    {
                        begin = recordingStartTime;
                        end = begin + new TimeSpan(99L * ticks);
                    }
                    else if (end > freezeTime)
                    {
                        // When switching result selector with a freeze time already set, a window
                        // reaching past freezeTime is pinned to end at freezeTime.
                        if (settingResultSelector && freezeTime != DateTime.MinValue)
                        {
                            end = freezeTime;
                            begin = end - new TimeSpan(99L * ticks);
                        }
                        else
                        {
                            // Otherwise the end is clamped to the recording end if it lies beyond
                            // it, and freezeTime advances to the new end, so later moves compare
                            // against it.
                            if (end > recordingEndTime)
                            {
                                end = recordingEndTime;
                                begin = end - new TimeSpan(99L * ticks);
                                freezeTime = end;
                            }
                            else
                            {
                                freezeTime = end;
                            }
                        }
                    }
                }
                loggingTimeBegin = begin;
                loggingTimeEnd = end;
            }
        }

        /// <summary>
        /// Reloads the frozen window and refreshes every array output on a value change. The update
        /// sections of the logging and fast-logging display buffers are held throughout, entered in
        /// that order as in FreezeMode_AfterChange, and left in the finally block, so an exception
        /// during loading or updating still releases them; a buffer that does not exist is skipped
        /// on both sides.
        /// </summary>
        protected virtual void CurrentLoggingTimeResult_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameterDateTimeZone loggingTimeResult = (IParameterDateTimeZone)sender;
            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {
                switch (eventArgs.Part)
                {
                    case ParameterChange.Value:
                        LoadLoggingAll();
                        // Outputs that are not arrays, or whose UserObject is missing or has no
                        // IParameter ResultParameter, are skipped; the rest get their value and
                        // descriptors updated for the current result selector.
                        for (int i = 0, upper = ((System.Collections.ICollection)outputParameters).Count; i < upper; i++)
                        {
                            IParameterArray? parameter = outputParameters[i] as IParameterArray;
                            if (parameter == null)
                            {
                                continue;
                            }
                            if (!(((UserObject?)parameter.UserObject)?.ResultParameter is IParameter resultParameter))
                            {
                                continue;
                            }
                            // A fresh -1 is passed for each output, so nothing from one output's
                            // update carries into the next.
                            int parametersNeedingUpdating = -1;
                            UpdateResultParameter(resultSelector, parameter, ParameterChange.Value, null, ref parametersNeedingUpdating);
                            UpdateResultParameterDescriptors(resultSelector, parameter);
                        }
                        break;
                }
            }
            finally
            {
                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
                if (fastLoggingDisplayBuffer != null)
                {
                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
        }

        /// <summary>
        /// Switches between frozen browsing and live data on a value change. Turning freeze off
        /// loads the live logged or fast data under both update sections and marks the fast time
        /// dirty; turning it on stores the current logging time as freezeTime, which AdjustBeginEnd
        /// later moves. Either way freezeMode and the FreezeMode flag of each existing display
        /// buffer take the new value.
        /// </summary>
        protected virtual void FreezeMode_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter? parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value: // only when changed
                    bool newFreezeModeValue = parameter.ValueBoolean;
                    try
                    {
                        if (!newFreezeModeValue) // new value is false -> live data from measurement, freezeMode is still true
                        {
                            // The sections are held until the buffers' FreezeMode flags are
                            // switched below, so the live load and the switch happen inside one
                            // lock.
                            if (loggingDisplayBuffer != null)
                            {
                                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            }
                            if (fastLoggingDisplayBuffer != null)
                            {
                                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            }
                            if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                LoadLoggedLiveData();
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Fast)
                            {
                                LoadFastLiveData();
                            }
                            currentFastLoggingTimeDirty = true;
                        }
                        else if (currentLoggingTime != null) // new value is true -> switch from live data to logging
                        {
                            freezeTime = currentLoggingTime.DateTime; // displayed logging part will change parts according to currentLoggingTime
                        }
                        freezeMode = newFreezeModeValue;
                        if (loggingDisplayBuffer != null)
                        {
                            loggingDisplayBuffer.FreezeMode = newFreezeModeValue;
                        }
                        if (fastLoggingDisplayBuffer != null)
                        {
                            fastLoggingDisplayBuffer.FreezeMode = newFreezeModeValue;
                        }
                        if (slowDisplayBuffer != null)
                        {
                            slowDisplayBuffer.FreezeMode = newFreezeModeValue; 
                        }
                    }
                    finally
                    {
                        // Leaves only when the sections were entered, which is exactly the case of
                        // turning freeze off; turning it on entered nothing.
                        if (!newFreezeModeValue)
                        {
                            if (loggingDisplayBuffer != null)
                            {
                                loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                            }
                            if (fastLoggingDisplayBuffer != null)
                            {
                                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                            }
                        }
                    }
                    break;
                // A value check forces freeze mode on all three display buffers; as in the value
                // branch, a buffer that does not exist is skipped.
                case ParameterChange.Validating:
                    freezeMode = true;
                    if (loggingDisplayBuffer != null)
                    {
                        loggingDisplayBuffer.FreezeMode = true;
                    }
                    if (fastLoggingDisplayBuffer != null)
                    {
                        fastLoggingDisplayBuffer.FreezeMode = true;
                    }
                    if (slowDisplayBuffer != null)
                    {
                        slowDisplayBuffer.FreezeMode = true;
                    }
                    break;
                // Defaulted and other parts change nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads all logging results into output parameters.
        /// </summary>
        protected virtual void LoadLoggingAll()
        {
            // Loading from the recording happens only in freeze mode; with live data this returns
            // at once.
            if (!freezeMode)
            {
                return;
            }
            IParameter loadTimeBegin = setupParameters["LoadLoggingTimeBegin"];
            IParameter loadTimeEnd = setupParameters["LoadLoggingTimeEnd"];
            DateTime loadLoggingTimeBegin;
            // An undefined or null begin becomes DateTime.MinValue and an undefined or null end
            // DateTime.MaxValue, so the widest possible range is passed on.
            if (loadTimeBegin.Undefined || loadTimeBegin.Value == null)
            {
                loadLoggingTimeBegin = DateTime.MinValue;
            }
            else
            {
                loadLoggingTimeBegin = loadTimeBegin.ValueDateTime;
            }
            DateTime loadLoggingTimeEnd;
            if (loadTimeEnd.Undefined || loadTimeEnd.Value == null)
            {
                loadLoggingTimeEnd = DateTime.MaxValue;
            }
            else
            {
                loadLoggingTimeEnd = loadTimeEnd.ValueDateTime;
            }
            // Logged and fast results each have their own loader, both given the window and the
            // current logging time; for the total results nothing is loaded.
            if (resultSelector == OutputParameterGroupIndex.Logged)
            {
                LoadLoggedData(loadLoggingTimeBegin, loadLoggingTimeEnd, (DateTime)currentLoggingTime);
            }
            else if (resultSelector == OutputParameterGroupIndex.Fast)
            {
                LoadFastData(loadLoggingTimeBegin, loadLoggingTimeEnd, (DateTime)currentLoggingTime);
            }
        }

    }
}
