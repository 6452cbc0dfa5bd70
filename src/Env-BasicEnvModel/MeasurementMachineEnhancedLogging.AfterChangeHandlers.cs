/*
 * Handles after-change events of setup parameters for a measurement machine with three recording
 * groups (logged, fast and report) plus a total view. Each group has its own display buffer,
 * recording size, and load begin, end and current snapshot times. Changing a period re-profiles
 * the recordings and display buffers. The time-set, result-time, freeze and result-selector
 * handlers coordinate through shared fields: freezeMode, resultSelector, settingResultSelector,
 * two dirty flags and the per-group snapshot fields. While frozen, a set time is snapped to a
 * recorded entry and stored in currentLoggingTime, and the result-time handler reloads data
 * between the load bounds. The remaining handlers pass day-period hours, penalties, a
 * report-logging switch, a user-interface lock and frequency-range settings to averagers,
 * recordings, model users and output names.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Measurement machine for log measurements including enhanced logger
    /// </summary>
    internal partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
    {
        /// <summary>
        /// AfterChangeHandler for logging time span
        /// </summary>
        protected override void LoggingPeriodTimespanLoggedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The handler returns without doing anything when the sender is not an IParameter.
            // Most handlers here open with the same guard.
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            // Only value and user-object changes recompute sizes and buffers. Undefined only marks
            // the setup as changed, and any other change part is ignored.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        TimeSpan timespan = p.ValueTimeSpan;
                        IParameter totalLoggingTimespanPar = setupParameters["TotalLoggingTimespan"];
                        // Whole seconds are compared, so fractions are dropped. With a new period
                        // of 3600 s and a total of 1800 s, the total is raised to 3600 s. A period
                        // of 1800.4 s against a total of 1800 s leaves the total unchanged. After
                        // this, the total is never shorter than the period just set.
                        if ((int)timespan.TotalSeconds > (int)totalLoggingTimespanPar.ValueTimeSpan.TotalSeconds)
                        {
                            //// Extend to fit synchronized logging periodic time
                            totalLoggingTimespanPar.ValueTimeSpan = timespan;
                        }

                        // Check for profiling in logging and report display buffers
                        IParameterArray setupTimespanArray = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                        // Each display buffer is optional. When a buffer is absent, its settings
                        // write and its profiling are skipped, but the recording sizes below are
                        // still recomputed.
                        if (loggingDisplayBuffer != null)
                        {
                            // to SetupSettings
                            ((SettingsLogging)frontend.Settings).LogRate = (long)setupTimespanArray[(int)OutputParameterGroupIndex.Logged].ValueTimeSpan.TotalSeconds;
                            // This section is entered here and left only after both the logged and
                            // the enhanced recording sizes have been recomputed below. That way
                            // the buffer's profile and the recording layout change under the same
                            // lock.
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            // The buffer is profiled with the Logged entry of the period group
                            // array, not with the sender's own value.
                            loggingDisplayBuffer.ProfilePeriodTime(setupTimespanArray[(int)OutputParameterGroupIndex.Logged].ValueTimeSpan);
                        }
                        if (reportLoggingDisplayBuffer != null)
                        {
                            // to SetupSettings
                            ((SettingsEnhancedLogging)frontend.Settings).EnhancedLogRate = (long)setupTimespanArray[(int)OutputParameterGroupIndex.Report].ValueTimeSpan.TotalSeconds;
                            // Like the logging section, this one is held until after the enhanced
                            // recording size is recomputed.
                            reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            reportLoggingDisplayBuffer.ProfilePeriodTime(setupTimespanArray[(int)OutputParameterGroupIndex.Report].ValueTimeSpan);
                        }

                        // Check for profiling in fast logging and logging periodic recordings
                        loggingRecordingSize = this.ProfilePeriodTime(loggingMeasurementOutputs, setupTimespanArray[(int)OutputParameterGroupIndex.Logged].ValueTimeSpan);
                        // This is a direct cast: the StatisticsBase parameter's value must be a
                        // StatisticsBase. The same base is applied to both the logged and the
                        // enhanced outputs.
                        StatisticsBase statisticsBase = (StatisticsBase)setupParameters["StatisticsBase"].Value;
                        loggingRecordingSize = this.SetStatisticsDataType(loggingMeasurementOutputs, statisticsBase, setupTimespanArray[(int)OutputParameterGroupIndex.Logged].ValueTimeSpan);

                        // The enhanced outputs follow the same two steps with the report period,
                        // which leaves the size from SetStatisticsDataType in
                        // enhancedLoggingRecordingSize.
                        enhancedLoggingRecordingSize = this.ProfilePeriodTime(enhancedLoggingMeasurementOutputs, setupTimespanArray[(int)OutputParameterGroupIndex.Report].ValueTimeSpan);
                        enhancedLoggingRecordingSize = this.SetStatisticsDataType(enhancedLoggingMeasurementOutputs, statisticsBase, setupTimespanArray[(int)OutputParameterGroupIndex.Report].ValueTimeSpan);

                        // The sections are left in the order they were entered: logging first,
                        // then report.
                        if (loggingDisplayBuffer != null)
                        {
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        }
                        if (reportLoggingDisplayBuffer != null)
                        {
                            reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        }
                        // The fast buffer is locked separately, only around the fast recording and
                        // buffer profiling, after the other two sections have been left.
                        if (fastLoggingDisplayBuffer != null)
                        {
                            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        }
                        // This calls the base class ProfilePeriodTime directly, bypassing any
                        // override of it in this class, and uses the fast period. Fast outputs get
                        // no statistics data type step.
                        fastLoggingRecordingSize = base.ProfilePeriodTime(fastLoggingMeasurementOutputs, setupTimespanArray[(int)OutputParameterGroupIndex.Fast].ValueTimeSpan);
                        if (fastLoggingDisplayBuffer != null)
                        {
                            // The fast buffer is profiled after the fast recording size is set,
                            // while its section is still held.
                            fastLoggingDisplayBuffer.ProfilePeriodTime(setupTimespanArray[(int)OutputParameterGroupIndex.Fast].ValueTimeSpan);
                            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        }

                        // Update result setup parameter
                        if (resultSelector == OutputParameterGroupIndex.Logged)
                        {
                            // The result period follows the new value only while the logged or the
                            // report group is shown. With Fast or Total selected,
                            // LoggingPeriodTimespan-Result keeps its previous value.
                            this.setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = timespan;
                        }

                        if (resultSelector == OutputParameterGroupIndex.Report)
                        {
                            this.setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = timespan;
                        }

                        // This runs only after all recording sizes and buffer profiles are
                        // settled, and the setup is flagged as changed last.
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
                // An undefined period only sets the changed flag. Sizes, buffers and the total
                // timespan stay as they were.
                case ParameterChange.Undefined:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// AfterChangeHandler for displaying recordings based on file time.
        /// </summary>
        protected override void CurrentLoggingTimeSet_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            // This is a hard cast, unlike the guarded handlers. The sender must be an
            // IParameterDateTimeZone, otherwise it throws InvalidCastException.
            IParameterDateTimeZone p = (IParameterDateTimeZone)sender;
            switch (eventArgs.Part)
            {
                // Undefined does nothing here, so currentLoggingTime and the result time keep
                // their values.
                case ParameterChange.Undefined:
                    break;
                case ParameterChange.Value:
                    {
                        // Find reasonable snapshot
                        IParameter loadTimeBegin = setupParameters["LoadLoggingTimeBegin"];
                        IParameter loadTimeEnd = setupParameters["LoadLoggingTimeEnd"];
                        // The result time is written at the end. When no file is open, it is
                        // instead re-assigned its own value.
                        IParameter resultTime = setupParameters["CurrentLoggingTime-Result"];
                        // Both periods are taken in whole seconds and size the load windows built
                        // below.
                        TimeSpan loggingTimeSpans = setupParameters["LoggingPeriodTimespan-Logged"].ValueTimeSpan;
                        int loggingTimeSpan = (int)loggingTimeSpans.TotalSeconds;
                        int loggingTimeSpanReport = (int)setupParameters["LoggingPeriodTimespan-Report"].ValueTimeSpan.TotalSeconds;
                        // A clone of the set value serves as the working time. While frozen it is
                        // snapped to a recorded entry, and in the end it becomes
                        // currentLoggingTime.
                        DateTimeZone currentTimeSelect = (DateTimeZone)p.Value.Clone();
                        // A value with zero ticks counts as no selection, and the time falls back
                        // to the current logging time.
                        if (currentTimeSelect.DateTime.Ticks == 0)
                        {
                            currentTimeSelect = this.currentLoggingTime;
                        }

                        // While frozen on any group other than Total, the time is looked up in
                        // that group's open recording. Otherwise the else branch below just builds
                        // a load window that ends at the selected time.
                        if (freezeMode && resultSelector != OutputParameterGroupIndex.Total)
                        {
                            // Dirty flags record which other groups' snapshot times are out of
                            // date after a seek, and ResultSelector_AfterChange reads them when
                            // switching groups. Seeking in Report marks both fast and logged as
                            // dirty, seeking in Logged marks only fast, and seeking in Fast marks
                            // nothing. No flag is set while settingResultSelector is true.
                            if (!this.settingResultSelector)
                            {
                                // Not when just setting result selector
                                if (resultSelector == OutputParameterGroupIndex.Report)
                                {
                                    // current snapshot time selected will only affect fast and logging file times
                                    this.currentFastLoggingTimeDirty =
                                    this.currentLoggingTimeDirty = true;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    // current snapshot time selected will only affect fast file time
                                    this.currentFastLoggingTimeDirty = true;
                                }
                            }

                            // Find wanted recording file and absolute time span
                            IStorageOpenRecording openBK = null;
                            // Each group has its own array of open recordings, indexed by that
                            // group's current recording number. A null entry means the group has
                            // no recording file.
                            if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                openBK = this.openLoggingRecording[this.currentLoggingRecording];
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Fast)
                            {
                                openBK = this.openFastLoggingRecording[this.currentFastLoggingRecording];
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Report)
                            {
                                openBK = this.openReportLoggingRecording[this.currentReportLoggingRecording];
                            }

                            // With no file, the fast snapshot time is reset to the logged snapshot
                            // time, or to the report time when the logged time has zero ticks. The
                            // result time is then assigned its own value, and the method returns
                            // before currentLoggingTime changes.
                            if (openBK == null)
                            {
                                // No files, Reset current snapshot time
                                this.loadCurrentFastLoggingTime = this.loadCurrentLoggingTime;
                                if (this.loadCurrentFastLoggingTime.Ticks == 0)
                                {
                                    this.loadCurrentFastLoggingTime = this.loadCurrentReportTime;
                                }
                                resultTime.Value = resultTime.Value;
                                return;
                            }
                            else
                            {
                                // Open recording at day with current snapshot time
                                // but check for time difference over midnight

                                if (resultSelector != OutputParameterGroupIndex.Total)
                                {
                                    // Find absolute time of recording
                                    long beginTicks, endTicks;
                                    // Begin and end come back as ticks relative to the recording's
                                    // StartTime, and are turned into absolute times through
                                    // BKTimeSpan.
                                    openBK.GetTimes(out beginTicks, out endTicks);

                                    DateTime beginTime = openBK.StartTime + new BKTimeSpan(beginTicks).TimeSpan;
                                    DateTime endTime = openBK.StartTime + new BKTimeSpan(endTicks).TimeSpan;
                                    // beginEnvelope starts at the first entry's time and may be
                                    // moved earlier below. beginTime stays unchanged as the
                                    // reference for converting seek offsets.
                                    DateTime beginEnvelope = beginTime;

                                    // Set before end
                                    openBK.SeekTime(beginTicks + 1, true, false);
                                    // Get period time and check if logging period
                                    // or continous
                                    openBK.GetTime(out long useLoggingPeriodMS, out bool useLoggingPeriod);
                                    // Seeking one tick past the begin and reading the entry found
                                    // gives the distance to the first entry after the begin. If
                                    // that distance is shorter than PeriodTime, beginEnvelope is
                                    // moved back by the shortfall. Example: with PeriodTime 100,
                                    // beginTicks 1000 and the entry found at 1040, the difference
                                    // is 40, so the envelope starts 60 recording ticks before
                                    // beginTime.
                                    long timeDiffUs = useLoggingPeriodMS - beginTicks;

                                    if (timeDiffUs < openBK.PeriodTime)
                                    {
                                        // Box has stopped before end or
                                        // has continous logging;
                                        // so adjust beginning time
                                        beginEnvelope -= new BKTimeSpan(openBK.PeriodTime - timeDiffUs).TimeSpan;
                                    }

                                    // This is the offset of the selected time from the recording
                                    // begin, clamped to the recording. A time before the begin
                                    // seeks to 0, and a time past the end seeks to endTicks.
                                    long recordingTime = new BKTimeSpan(currentTimeSelect.DateTime - beginTime).Ticks;
                                    if (recordingTime < 0)
                                    {
                                        recordingTime = 0;
                                    }
                                    else if (recordingTime > endTicks)
                                    {
                                        recordingTime = endTicks;
                                    }
                                    // The requested offset is kept so the code can tell below
                                    // whether the seek landed later than asked.
                                    long newRecordingTime = recordingTime;

                                    // The second SeekTime argument is true when the selected time
                                    // lies after the current logging time. GetTime then returns
                                    // the offset of the entry reached and whether that entry is a
                                    // logging period.
                                    openBK.SeekTime(recordingTime, (currentTimeSelect.DateTime > currentLoggingTime.DateTime), false);
                                    openBK.GetTime(out recordingTime, out useLoggingPeriod);
                                    // If the seek lands after the requested offset on an entry
                                    // that is not a logging period, it is treated as a logging
                                    // break. The seek is then repeated from just under one period
                                    // before the requested offset. Example: requested 5000,
                                    // PeriodTime 1000, reached 7000, so the new target is 4001.
                                    if (!useLoggingPeriod && newRecordingTime < recordingTime)
                                    {
                                        // We were in a logging break,
                                        // set to one before
                                        recordingTime = newRecordingTime - openBK.PeriodTime + 1;
                                        openBK.SeekTime(recordingTime, (currentTimeSelect.DateTime > currentLoggingTime.DateTime), false);
                                        openBK.GetTime(out recordingTime, out useLoggingPeriod);
                                    }
                                    // The selected time becomes the absolute time of the entry
                                    // actually reached, so it can differ from the time that was
                                    // set.
                                    currentTimeSelect.DateTime = beginTime + new BKTimeSpan(recordingTime).TimeSpan;

                                    // Each group keeps its own envelope and snapshot fields, and
                                    // ResultSelector_AfterChange writes them back when the group
                                    // is selected again. The logged span passed to AdjustBeginEnd
                                    // is the period in seconds times 10,000,000, so 60 s gives
                                    // 600,000,000. Fast uses a fixed 1,000,000, and report uses
                                    // its own period scaled the same way.
                                    if (resultSelector == OutputParameterGroupIndex.Logged)
                                    {
                                        // Adjust current envelope
                                        AdjustBeginEnd(beginEnvelope, endTime, currentTimeSelect.DateTime, 1000L * 10000L * loggingTimeSpan, ref loadLoggingTimeBegin, ref loadLoggingTimeEnd);
                                        // The logged snapshot is remembered here, and
                                        // ResultSelector_AfterChange later restores it or carries
                                        // it over to another group.
                                        this.loadCurrentLoggingTime = currentTimeSelect.DateTime;
                                        // The adjusted envelope is copied into the load parameters
                                        // that LoadLoggingAll reads as its bounds.
                                        loadTimeBegin.ValueDateTime = loadLoggingTimeBegin;
                                        loadTimeEnd.ValueDateTime = loadLoggingTimeEnd;
                                    }
                                    else if (resultSelector == OutputParameterGroupIndex.Fast)
                                    {
                                        // Adjust current envelope
                                        AdjustBeginEnd(beginEnvelope, endTime, currentTimeSelect.DateTime, 1 * 1000 * 1000L, ref loadFastLoggingTimeBegin, ref loadFastLoggingTimeEnd);
                                        // This is the fast counterpart of the step above, with its
                                        // own envelope fields.
                                        this.loadCurrentFastLoggingTime = currentTimeSelect.DateTime;
                                        loadTimeBegin.ValueDateTime = loadFastLoggingTimeBegin;
                                        loadTimeEnd.ValueDateTime = loadFastLoggingTimeEnd;
                                    }
                                    else if (resultSelector == OutputParameterGroupIndex.Report)
                                    {
                                        // Adjust current envelope
                                        AdjustBeginEnd(beginEnvelope, endTime, currentTimeSelect.DateTime, 1000L * 10000L * loggingTimeSpanReport, ref loadReportTimeBegin, ref loadReportTimeEnd);
                                        // This is the report counterpart, using the report period
                                        // span.
                                        this.loadCurrentReportTime = currentTimeSelect.DateTime;
                                        loadTimeBegin.ValueDateTime = loadReportTimeBegin;
                                        loadTimeEnd.ValueDateTime = loadReportTimeEnd;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // relay seek
                            if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                // Outside the frozen-recording case, the window ends at the
                                // selected time and reaches back 99 logged periods. TimeSpan
                                // counts 100 ns ticks, so a 60 s period puts the begin 99 minutes
                                // earlier.
                                loadLoggingTimeEnd = currentTimeSelect.DateTime;
                                loadLoggingTimeBegin = loadLoggingTimeEnd - new TimeSpan(99L * 1000L * 10000L * loggingTimeSpan);
                                loadTimeBegin.ValueDateTime = loadLoggingTimeBegin;
                                loadTimeEnd.ValueDateTime = loadLoggingTimeEnd;
                                this.loadCurrentLoggingTime = currentTimeSelect.DateTime;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Fast)
                            {
                                // Fast uses a fixed window of 99,000,000 ticks, which is 9.9
                                // seconds before the selected time.
                                loadFastLoggingTimeEnd = currentTimeSelect.DateTime;
                                loadFastLoggingTimeBegin = loadFastLoggingTimeEnd - new TimeSpan(1000L * 1000L * 99L);
                                loadTimeBegin.ValueDateTime = loadFastLoggingTimeBegin;
                                loadTimeEnd.ValueDateTime = loadFastLoggingTimeEnd;
                                this.loadCurrentFastLoggingTime = currentTimeSelect.DateTime;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Report)
                            {
                                // The report window is 99 report periods long, so a 900 s period
                                // puts the begin 24.75 hours earlier.
                                loadReportTimeEnd = currentTimeSelect.DateTime;
                                loadReportTimeBegin = loadReportTimeEnd - new TimeSpan(99L * 1000L * 10000L * loggingTimeSpanReport);
                                loadTimeBegin.ValueDateTime = loadReportTimeBegin;
                                loadTimeEnd.ValueDateTime = loadReportTimeEnd;
                                this.loadCurrentReportTime = currentTimeSelect.DateTime;
                            }
                        }

                        // Set to result time (Note might not be identical to set time if time format changed.)
                        this.currentLoggingTime = currentTimeSelect;
                        // Every Value path except the early no-file return reaches this point.
                        // With Total selected, this is the only change: no window or snapshot
                        // field is touched.
                        resultTime.Value = this.currentLoggingTime;
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the current logging result time changed.
        /// </summary>
        protected override void CurrentLoggingTimeResult_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameterDateTimeZone p = (IParameterDateTimeZone)sender;
            // The update sections of every existing buffer are entered in the order logging, fast,
            // report. They are left in the finally block even if loading or updating throws.
            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            if (reportLoggingDisplayBuffer != null)
            {
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {
                // Only a value change reloads data. Other change parts just take and release the
                // sections.
                switch (eventArgs.Part)
                {
                    case ParameterChange.Value:
                        {
                            // This reloads the selected group between the load begin and end
                            // parameters. It returns at once when not frozen.
                            this.LoadLoggingAll();

                            //// Update RecordingTime-Result parameters - not all time histories are updated on unfreeze
                            int cntOut = this.outputParameters.Count;
                            for (int i = 0; i < cntOut; i++)
                            {
                                IParameterArray par = this.outputParameters[i] as IParameterArray;
                                if (par != null)
                                {
                                    // This is a hard cast, so a non-null UserObject of another
                                    // type throws InvalidCastException.
                                    UserObject ob = (UserObject)par.UserObject;
                                    if (ob != null)
                                    {
                                        IParameter resPar = ob.ResultParameter;
                                        if (resPar != null)
                                        {
                                            // -1 is passed by reference to UpdateResultParameter,
                                            // and the value it comes back with is not used
                                            // afterwards.
                                            int recordingTime = -1;
                                            UpdateResultParameter(resultSelector, par, ParameterChange.Value, null, ref recordingTime);
                                            UpdateResultParameterDescriptors(resultSelector, par);
                                        }
                                    }
                                }
                            }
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
                if (reportLoggingDisplayBuffer != null)
                {
                    reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
        }

        /// <summary>
        /// Called when freezing measurement with memorized snaphot data or resuming logging again.
        /// </summary>
        protected override void FreezeMode_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // The new state decides both the work done in try and whether finally
                        // releases the sections, so entering and leaving always match.
                        bool newFreezeMode = p.ValueBoolean;
                        try
                        {
                            // Unfreezing reloads live data for the shown group under all existing
                            // update sections. Freezing takes no sections and only records
                            // freezeTime when a current time exists.
                            if (!newFreezeMode)
                            {
                                // Just Unfreezing
                                if (loggingDisplayBuffer != null)
                                {
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                }
                                if (fastLoggingDisplayBuffer != null)
                                {
                                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                }
                                if (reportLoggingDisplayBuffer != null)
                                {
                                    reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                }

                                // With Total selected, no live data is loaded, but the dirty flags
                                // are still set.
                                if (resultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    // from LL recordings
                                    LoadLoggedLiveData();
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Fast)
                                {
                                    // from Fast recordings
                                    LoadFastLiveData();
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Report)
                                {
                                    // from Report recordings
                                    LoadPeriodLiveData();
                                }

                                // After going live, both flags are set. The next frozen switch to
                                // Logged or Fast then derives its time from another group's
                                // snapshot instead of keeping its own.
                                currentFastLoggingTimeDirty = true;
                                currentLoggingTimeDirty = true;
                            }
                            else
                            {
                                // Just setting freezing
                                if (this.currentLoggingTime != null)
                                {
                                    // Memorize logging time at freeze time
                                    this.freezeTime = this.currentLoggingTime.DateTime;
                                }
                            }

                            // Set display buffer
                            SetFreezeMode(newFreezeMode);
                        }
                        finally
                        {
                            // Sections are released only in the unfreeze case, matching the ones
                            // entered above.
                            if (!newFreezeMode)
                            {
                                // Just Unfreezed
                                if (loggingDisplayBuffer != null)
                                {
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                }
                                if (fastLoggingDisplayBuffer != null)
                                {
                                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                }
                                if (reportLoggingDisplayBuffer != null)
                                {
                                    reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                }
                            }
                        }

                    }
                    break;
                // Undefined freezes without loading data or touching the dirty flags.
                case ParameterChange.Undefined:
                    {
                        // An undefined value defaults to frozen.
                        SetFreezeMode(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the freeze flag, then the freeze mode of each display buffer that exists.
        /// </summary>
        private void SetFreezeMode(bool frozen)
        {
            // freezeMode is set first, because LoadLoggingAll, CurrentLoggingTimeSet_AfterChange
            // and ResultSelector_AfterChange branch on it. The slow buffer is frozen too, even
            // though no handler here locks it.
            freezeMode = frozen;
            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.FreezeMode = frozen;
            }
            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.FreezeMode = frozen;
            }
            if (reportLoggingDisplayBuffer != null)
            {
                reportLoggingDisplayBuffer.FreezeMode = frozen;
            }
            if (slowDisplayBuffer != null)
            {
                slowDisplayBuffer.FreezeMode = frozen;
            }
        }

        /// <summary>
        /// Load logging results from open storage begin to end.
        /// </summary>
        protected override void LoadLoggingAll()
        {
            // Live data is loaded on the unfreeze path, so loading here happens only while frozen.
            if (!freezeMode)
            {
                // When not freezed at memorized snapshot
                // the snapshot data is already loaded.
                return;
            }
            // Load from memory cards
            IParameter loadBeginPar = this.setupParameters["LoadLoggingTimeBegin"];
            // Both bounds come from the setup parameters that the time-set and selector handlers
            // write.
            IParameter loadEndPar = this.setupParameters["LoadLoggingTimeEnd"];

            // An undefined or null begin means no lower bound, DateTime.MinValue. The end is
            // handled the same way with DateTime.MaxValue.
            DateTime loadBegin;
            if ((loadBeginPar.Undefined) || (loadBeginPar.Value == null))
            {
                loadBegin = DateTime.MinValue;
            }
            else
            {
                loadBegin = loadBeginPar.ValueDateTime;
            }
            DateTime loadEnd;
            if ((loadEndPar.Undefined) || (loadEndPar.Value == null))
            {
                loadEnd = DateTime.MaxValue;
            }
            else
            {
                loadEnd = loadEndPar.ValueDateTime;
            }
            // Data for the selected group is loaded around currentLoggingTime. With Total
            // selected, nothing is loaded.
            if (resultSelector == OutputParameterGroupIndex.Logged)
            {
                // The cast converts the DateTimeZone field to a DateTime through its explicit
                // conversion.
                this.LoadLoggedData(loadBegin, loadEnd, (DateTime)currentLoggingTime);
            }
            else if (resultSelector == OutputParameterGroupIndex.Fast)
            {
                this.LoadFastData(loadBegin, loadEnd, (DateTime)currentLoggingTime);
            }
            else if (resultSelector == OutputParameterGroupIndex.Report)
            {
                this.LoadPeriodLoggedData(loadBegin, loadEnd, (DateTime)currentLoggingTime);
            }
        }

        /// <summary>
        /// AfterChangeHandler for logging result group index selection.
        /// </summary>
        protected override void ResultSelector_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // settingResultSelector is true only while this handler runs, and is
                        // mirrored into the SettingResultSelector setup parameter. While it is
                        // set, CurrentLoggingTimeSet_AfterChange skips marking dirty flags.
                        settingResultSelector = true;
                        setupParameters["SettingResultSelector"].ValueBoolean = settingResultSelector;

                        DateTimeZone resetDateTime = null;
                        // Select new output group
                        OutputParameterGroupIndex oldSelector = resultSelector;
                        // The previous selector is kept because the frozen branch picks the new
                        // time from the pair of old and new groups.
                        resultSelector = (OutputParameterGroupIndex)p.Value;
                        // When live, the set time is reset to the new group's entry in
                        // StartDateTime-Group. For Total that value is used directly; for the
                        // others only when the time history has entries. Without a value,
                        // CurrentLoggingTime-Set is left untouched.
                        if (!this.freezeMode)
                        {
                            // Recording live
                            IParameterArray startTimeArray = (IParameterArray)this.outputParameters["StartDateTime-Group"];
                            // The group array is indexed by the selector's numeric value, so each
                            // group's entry must sit at its enum index.
                            IParameter par = startTimeArray[(int)resultSelector];
                            IParameterTimeHistory ptpar = par as IParameterTimeHistory;
                            switch (resultSelector)
                            {
                                case OutputParameterGroupIndex.Total:
                                    resetDateTime = (DateTimeZone)par.Value;
                                    break;
                                case OutputParameterGroupIndex.Logged:
                                    if (ptpar.NumberEntries > 0)
                                    {
                                        resetDateTime = (DateTimeZone)((IParameter)ptpar).Value;
                                    }
                                    break;
                                case OutputParameterGroupIndex.Fast:
                                    if (ptpar.NumberEntries > 0)
                                    {
                                        resetDateTime = (DateTimeZone)((IParameter)ptpar).Value;
                                    }
                                    break;
                                case OutputParameterGroupIndex.Report:
                                    if (ptpar.NumberEntries > 0)
                                    {
                                        resetDateTime = (DateTimeZone)((IParameter)ptpar).Value;
                                    }
                                    break;
                            }
                            if (resetDateTime != null)
                            {
                                this.setupParameters["CurrentLoggingTime-Set"].Value = resetDateTime;
                            }
                        }
                        else
                        {
                            // Recordings frozen
                            if (this.currentLoggingTime == null)
                            {
                                // A missing current time is replaced by a DateTimeZone at
                                // DateTime.MinValue before any switch.
                                this.currentLoggingTime = new DateTimeZone(DateTime.MinValue);
                            }
                            // Frozen switches are handled in this order. Coming from Total, the
                            // new group's own snapshot time is restored. Going to Total, the start
                            // time is used. Otherwise the time is carried over from the group
                            // being left, or the group keeps its own time, as the dirty flags
                            // decide.
                            if (oldSelector == OutputParameterGroupIndex.Total)
                            {
                                // Set to snapshot time
                                if (resultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    // This restores the logged group's own snapshot. The fast and
                                    // report branches below do the same for their fields.
                                    setupParameters["CurrentLoggingTime-Set"].Value = this.loadCurrentLoggingTime;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Fast)
                                {
                                    setupParameters["CurrentLoggingTime-Set"].Value = this.loadCurrentFastLoggingTime;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Report)
                                {
                                    setupParameters["CurrentLoggingTime-Set"].Value = this.loadCurrentReportTime;
                                }
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Total)
                            {
                                // Set to snapshot start time
                                setupParameters["CurrentLoggingTime-Set"].Value = this.outputParameters["StartDateTime"].Value;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                DateTime currentTime;
                                // Coming from Fast, the fast snapshot loses its millisecond part,
                                // so 10:15:30.750 becomes 10:15:30. Otherwise, a dirty flag
                                // selects the report snapshot, and a clean flag keeps the logged
                                // snapshot.
                                if (oldSelector == OutputParameterGroupIndex.Fast)
                                {
                                    // Set to fast logging snapshot
                                    currentTime = loadCurrentFastLoggingTime - new TimeSpan(loadCurrentFastLoggingTime.Millisecond * 10 * 1000L);
                                }
                                else
                                {
                                    //If fast logging time was last changed accordingly set to related reportlogging result time
                                    if (this.currentLoggingTimeDirty)
                                    {
                                        currentTime = loadCurrentReportTime;
                                    }
                                    else
                                    {
                                        //otherwise loadCurrentLoggingTime keeps unchanged
                                        currentTime = loadCurrentLoggingTime;
                                    }
                                }
                                // The flag is cleared once it is used, so a later switch back
                                // keeps the logged snapshot until another report seek or an
                                // unfreeze marks it again.
                                this.currentLoggingTimeDirty = false;
                                // Set begin and end too
                                setupParameters["LoadLoggingTimeBegin"].Value = (object)this.loadLoggingTimeBegin;
                                // The group's stored envelope is written before
                                // CurrentLoggingTime-Set, so the load bounds are already in place
                                // when the new time is set.
                                setupParameters["LoadLoggingTimeEnd"].Value = (object)this.loadLoggingTimeEnd;
                                setupParameters["CurrentLoggingTime-Set"].Value = currentTime;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Fast)
                            {
                                DateTime currentTime;
                                // A dirty fast snapshot is replaced by the logged snapshot when
                                // coming from Logged, and by the report snapshot otherwise. A
                                // clean one is kept. Example: seek in Logged, then switch to Fast,
                                // and the fast time becomes the logged time.
                                if (currentFastLoggingTimeDirty)
                                {
                                    //If periodic logging time was last changed accordingly set to related fast logging result time
                                    if (oldSelector == OutputParameterGroupIndex.Logged)
                                    {
                                        currentTime = loadCurrentLoggingTime;
                                    }
                                    else
                                    {
                                        currentTime = loadCurrentReportTime;
                                    }
                                }
                                else
                                {
                                    //otherwise loadCurrentFastLoggingTime keeps unchanged
                                    currentTime = loadCurrentFastLoggingTime;
                                }
                                // The flag is cleared after use, the same as the logged flag.
                                currentFastLoggingTimeDirty = false;
                                // Set begin and end too
                                setupParameters["LoadLoggingTimeBegin"].Value = (object)this.loadFastLoggingTimeBegin;
                                setupParameters["LoadLoggingTimeEnd"].Value = (object)this.loadFastLoggingTimeEnd;
                                setupParameters["CurrentLoggingTime-Set"].Value = currentTime;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Report)
                            {
                                // The report period is taken in whole seconds. The flooring below
                                // divides by it, so a report period under one second would throw
                                // DivideByZeroException.
                                int loggingTimeSpanReport = (int)setupParameters["LoggingPeriodTimespan-Report"].ValueTimeSpan.TotalSeconds;

                                DateTime currentTime;
                                // The fast or logged snapshot is floored to a multiple of the
                                // report period counted from DateTime zero. 10,000 × 1000 ticks
                                // and TimeSpan.TicksPerSecond are the same value. Example: with a
                                // 900 s period, 10:07:30.4 becomes 10:00:00.
                                if (oldSelector == OutputParameterGroupIndex.Fast)
                                {
                                    // Set to fast logging snapshot
                                    currentTime = new DateTime((loadCurrentFastLoggingTime.Ticks / 10000L / 1000L / loggingTimeSpanReport) * loggingTimeSpanReport * 10000L * 1000L);
                                }
                                else
                                {
                                    // Set to logging snapshot
                                    currentTime = new DateTime((loadCurrentLoggingTime.Ticks / TimeSpan.TicksPerSecond / loggingTimeSpanReport) * loggingTimeSpanReport * TimeSpan.TicksPerSecond);
                                }
                                // Set begin and end too
                                setupParameters["LoadLoggingTimeBegin"].Value = (object)loadReportTimeBegin;
                                // The report envelope is restored as for the other groups. No
                                // dirty flag is read for report.
                                setupParameters["LoadLoggingTimeEnd"].Value = (object)loadReportTimeEnd;
                                setupParameters["CurrentLoggingTime-Set"].Value = currentTime;
                            }
                        }

                        IParameterArray timespanArray = this.setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                        IParameter timespanResult = this.setupParameters["LoggingPeriodTimespan-Result"];
                        // On every path, the result period is copied from the group entry at the
                        // new selector's index, and the setting flag is cleared last.
                        timespanResult.Value = timespanArray[(int)resultSelector].Value;

                        settingResultSelector = false;
                        setupParameters["SettingResultSelector"].ValueBoolean = settingResultSelector;
                    }
                    break;
                case ParameterChange.Undefined:
                    {
                        // Undefined falls back to Logged without changing times, windows or the
                        // result period.
                        resultSelector = OutputParameterGroupIndex.Logged;
                    }
                    break;
            }
        }

        /// <summary>
        /// AfterChangeHandler for the day start hour.
        /// </summary>
        protected virtual void DayStartHourAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        // The averager is optional. Without it the hour is not stored here, but
                        // the follow-up actions and the changed flag still run.
                        if (this.leqAverager != null)
                        {
                            // The parameter's ValueDateTime is copied unchanged into the averager.
                            // The evening and night handlers below do the same with their own
                            // properties.
                            leqAverager.DayStartHour = ((IParameter)sender).ValueDateTime;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
            }
        }
        /// <summary>
        /// AfterChangeHandler for the evening start hour.
        /// </summary>
        protected virtual void EveningStartHourAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        // This follows the same pattern as the day start hour, for the evening
                        // start.
                        if (this.leqAverager != null)
                        {
                            leqAverager.EveningStartHour = ((IParameter)sender).ValueDateTime;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
            }
        }
        /// <summary>
        /// AfterChangeHandler for the night start hour.
        /// </summary>
        protected virtual void NightStartHourAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        // This follows the same pattern as the day start hour, for the night
                        // start.
                        if (this.leqAverager != null)
                        {
                            leqAverager.NightStartHour = ((IParameter)sender).ValueDateTime;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
            }
        }
        /// <summary>
        /// AfterChangeHandler for the evening penalty.
        /// </summary>
        protected virtual void EveningPenaltyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        if (this.leqAverager != null)
                        {
                            // The penalty is stored scaled by 100 and truncated toward zero, so
                            // 5.5 becomes 550 and 3.456 becomes 345. The scaled value must fit a
                            // short, so at most 327.67 before scaling.
                            leqAverager.EveningPenalty = (short)(((IParameter)sender).ValueDouble * 100);
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
            }
        }
        /// <summary>
        /// AfterChangeHandler for the night penalty.
        /// </summary>
        protected virtual void NightPenaltyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        if (this.leqAverager != null)
                        {
                            // This uses the same scaling as the evening penalty, so 10 becomes
                            // 1000.
                            leqAverager.NightPenalty = (short)(((IParameter)sender).ValueDouble * 100);
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// AfterChangeHandler for logging on off selection.
        /// </summary>
        protected virtual void StatisticsCpbEnhancedLoggingSelectorAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        // Only the report buffer is locked, and only around SaveParameter. The
                        // LANCPB-Report name and the boolean value are passed to it, and its
                        // result becomes the enhanced recording size.
                        if (this.reportLoggingDisplayBuffer != null)
                        {
                            this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        }
                        this.enhancedLoggingRecordingSize = this.SaveParameter(this.enhancedLoggingMeasurementOutputs, "LANCPB-Report", p.ValueBoolean);
                        if (this.reportLoggingDisplayBuffer != null)
                        {
                            this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;
                // Undefined only flags the setup as changed.
                case ParameterChange.Undefined:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the boolean value to UserInterFaceLock on every model user. Undefined is not
        /// handled, and the setup is not flagged as changed.
        /// </summary>
        protected virtual void UserInterfaceLockAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null) { return; }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    {
                        for (int i = 0; i < ((IModel)this.model).ModelUsers.Count; i++)
                        {
                            ((IModel)this.model).ModelUsers[i].UserInterFaceLock = p.ValueBoolean;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the selected TaiSIL frequency range, changed.
        /// </summary>
        protected internal override void TaiSILSetFrequencyNames()
        {
            // Add e.g.'(20Hz-12.5kHz)' to logged outputs
            string freqLower = setupParameters["LACZeqLowerFrequency"].ValueString;
            string freqHigher = setupParameters["LACZeqHigherFrequency"].ValueString;
            // The decimal character comes from the system parameters, not from setup.
            string decimalPoint = systemParameters["DecimalPoint"].ValueString;
            // Both limits have their points replaced by the system decimal character. Example:
            // limits 20 and 12.5 with a comma give " (20-12,5)".
            string fMark = string.Format(" ({0}-{1})", freqLower.Replace(".", decimalPoint), freqHigher.Replace(".", decimalPoint));

            // The base name is the localized equivalent-level name for the CPB frequency weighting
            // read from the model's setup. Any weighting not listed falls back to the A name.
            FreqWeight freqWeight = ((FreqWeight)((IModel)this.model).SetupParameters["CpbFreqWeight"].Value);
            string localBase = "";
            switch (freqWeight)
            {
                case FreqWeight.A:
                    localBase = ((IModel)this.model).Localization.GetString("LAeq.LocalName");
                    break;
                case FreqWeight.B:
                    localBase = ((IModel)this.model).Localization.GetString("LBeq.LocalName");
                    break;
                case FreqWeight.C:
                    localBase = ((IModel)this.model).Localization.GetString("LCeq.LocalName");
                    break;
                case FreqWeight.Z:
                    localBase = ((IModel)this.model).Localization.GetString("LZeq.LocalName");
                    break;
                default:
                    localBase = ((IModel)this.model).Localization.GetString("LAeq.LocalName");
                    break;
            }

            IParameter par;
            // All four TaiSIL outputs get the same name, base plus range, for example the A name
            // followed by " (20-12,5)".
            par = ((IModel)this.model).OutputParameters["CPBTaiSIL"];
            par.LocalName = localBase + fMark;
            par = ((IModel)this.model).OutputParameters["CPBTaiSIL-Profile"];
            par.LocalName = localBase + fMark;
            par = ((IModel)this.model).OutputParameters["CPBTaiSIL-Result"];
            par.LocalName = localBase + fMark;
            par = ((IModel)this.model).OutputParameters["CPBTaiSIL-Report"];
            par.LocalName = localBase + fMark;
        }

        /// <summary>
        /// Helper to Adjust frequency index range.
        /// </summary>
        /// <param name="adjust">Indicates if lower or upper range frequency has changed</param>
        protected override void TaiSILAdjustFrequencyRange(AdjustFreqType adjust)
        {
            // The base class adjusts its range first. The enhanced-logging averager then copies
            // the lower and higher frequency indices from the CPB logging averager, so both cover
            // the same band. Nothing is copied when measurements are not supported.
            base.TaiSILAdjustFrequencyRange(adjust);
            if (measurementsSupported)
            {
                leqAveragerCpbEnhancedLogging.LowerFrequencyIndex = leqAveragerCpbLogging.LowerFrequencyIndex;
                leqAveragerCpbEnhancedLogging.HigherFrequencyIndex = leqAveragerCpbLogging.HigherFrequencyIndex;
            }
        }
    }
}
