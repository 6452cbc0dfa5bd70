/*
 * Reacts to after-change events of setup parameters for a measurement machine whose results can be
 * viewed as Logged, Fast, Report or Total data, either live or frozen. When the result selector
 * changes, ResultSelector_AfterChange picks a time for the new view and writes it to
 * CurrentLoggingTime-Set. CurrentLoggingTimeSet_AfterChange turns a new time into a position in
 * the open recording and a load window, then writes CurrentLoggingTime-Result.
 * CurrentLoggingTimeResult_AfterChange reloads data under the display-buffer locks and refreshes
 * each output result parameter. These handlers share freezeMode, resultSelector, per-view cached
 * times and windows, two dirty flags and settingResultSelector. The remaining handlers copy setup
 * values into an averager and into four internal level triggers, which are found by name suffix.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
    {
        #region Members

        #region Parameter handlers

        /// <summary>
        /// Turns a requested logging time into the position shown for the selected view. When
        /// frozen on Logged, Fast or Report, it snaps the time to a record in that view's open
        /// recording and rebuilds the load window through AdjustBeginEnd. In every other case it
        /// builds a window that ends at the time and spans 99 periods. Only a Value change does any
        /// work.
        /// </summary>
        protected override void CurrentLoggingTimeSet_AfterChange(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameterDateTimeZone parameter = (IParameterDateTimeZone) sender;

            switch (eventArgs.Part)
            {
                case ParameterChange.ValueDomain:
                    break;
                case ParameterChange.Value:
                    // These three parameters are written in whichever branch applies. Both periods
                    // are truncated to whole seconds, so a 1.9 s period counts as 1 s in the
                    // window arithmetic below.
                    IParameter parameterLoadLoggingTimeBegin = setupParameters["LoadLoggingTimeBegin"];
                    IParameter parameterLoadLoggingTimeEnd = setupParameters["LoadLoggingTimeEnd"];
                    IParameter parameterLoggedCurrentLoggingTime = setupParameters["CurrentLoggingTime-Result"];
                    int loggedLoggingPeriod =
                        (int) setupParameters["LoggingPeriodTimespan-Logged"].ValueTimeSpan.TotalSeconds;
                    int reportLoggingPeriod =
                        (int) setupParameters["LoggingPeriodTimespan-Report"].ValueTimeSpan.TotalSeconds;

                    // Later steps assign newLoggingTime.DateTime, so the work starts from the
                    // Clone result rather than from the Value object the parameter holds.
                    DateTimeZone newLoggingTime = (DateTimeZone) parameter.Value.Clone();
                    // Zero ticks is DateTime.MinValue. It is taken to mean that no time was given,
                    // so the view keeps the current logging time.
                    if (newLoggingTime.DateTime.Ticks == 0L)
                    {
                        newLoggingTime = currentLoggingTime;
                    }
                    // Frozen on a recorded view: seek in the stored recording. Live mode, or the
                    // Total view, takes the simple window path in the else branch.
                    if (freezeMode && resultSelector != OutputParameterGroupIndex.Total)
                    {
                        // settingResultSelector is true while ResultSelector_AfterChange runs, so
                        // time changes made during a view switch mark no view dirty. Any other
                        // move in Report marks both Fast and Logged dirty, and a move in Logged
                        // marks only Fast. ResultSelector_AfterChange reads these flags to choose
                        // which cached time to start from.
                        if (!settingResultSelector)
                        {
                            if (resultSelector == OutputParameterGroupIndex.Report)
                            {
                                currentFastLoggingTimeDirty = true;
                                currentLoggingTimeDirty = true;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                currentFastLoggingTimeDirty = true;
                            }
                        }
                        // Each view has its own table of open recordings, indexed by the current
                        // recording number of that view. The variable stays null if the view has
                        // no entry open.
                        IStorageOpenRecording openStorageRecording = null;
                        if (resultSelector == OutputParameterGroupIndex.Logged)
                        {
                            openStorageRecording = openLoggingRecording[currentLoggingRecording];
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Fast)
                        {
                            openStorageRecording = openFastLoggingRecording[currentFastLoggingRecording];
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Report)
                        {
                            openStorageRecording = openReportLoggingRecording[currentReportLoggingRecording];
                        }

                        DateTime firstTime;
                        DateTime lastTime;

                        // With no open recording there is nothing to seek. The fast time is copied
                        // from the logged time, or from the report time if the logged time is
                        // MinValue. The method then returns before currentLoggingTime and the
                        // result parameter are updated.
                        if (openStorageRecording == null)
                        {
                            loadCurrentFastLoggingTime = loadCurrentLoggingTime;
                            if (loadCurrentFastLoggingTime.Ticks == 0L)
                            {
                                loadCurrentFastLoggingTime = loadCurrentReportTime;
                            }
                            return;
                        }
                        else
                        {
                            if (resultSelector != OutputParameterGroupIndex.Total)
                            {
                                long firstOffset;
                                long lastOffset;
                                // GetTimes gives the first and last offsets relative to StartTime,
                                // and BKTimeSpan converts each one into a TimeSpan to form
                                // absolute times.
                                openStorageRecording.GetTimes(out firstOffset, out lastOffset);
                                firstTime = openStorageRecording.StartTime + new BKTimeSpan(firstOffset).TimeSpan;
                                lastTime = openStorageRecording.StartTime + new BKTimeSpan(lastOffset).TimeSpan;

                                DateTime seekBeginTime = firstTime;

                                // Seeking just past the first entry finds the next entry. If that
                                // gap is shorter than one period, the window start is moved back
                                // by the shortfall. For example, with a period of 10 s and the
                                // next entry 4 s after the first, seekBeginTime moves 6 s earlier.
                                openStorageRecording.SeekTime(firstOffset + 1, true, false);

                                long seekOffset;
                                bool stored;
                                openStorageRecording.GetTime(out seekOffset, out stored);
                                long delta = seekOffset - firstOffset;
                                if (delta < openStorageRecording.PeriodTime)
                                {
                                    seekBeginTime -= new BKTimeSpan(openStorageRecording.PeriodTime - delta).TimeSpan;
                                }

                                // The requested time becomes an offset from the first entry,
                                // clamped to the recording. With lastOffset worth 100 s, a request
                                // 130 s after firstTime is clamped to 100 s, and one before
                                // firstTime is clamped to 0.
                                seekOffset = new BKTimeSpan(newLoggingTime.DateTime - firstTime).Ticks;
                                if (seekOffset < 0L)
                                {
                                    seekOffset = 0L;
                                }
                                else if (seekOffset > lastOffset)
                                {
                                    seekOffset = lastOffset;
                                }

                                long seekEndTime = seekOffset;
                                // The second argument is true when the new time is later than the
                                // current one. GetTime then reports the offset actually reached
                                // and whether an entry is stored there.
                                openStorageRecording.SeekTime(seekOffset, (newLoggingTime.DateTime > currentLoggingTime.DateTime), false);
                                openStorageRecording.GetTime(out seekOffset, out stored);
                                // If the seek landed on an unstored position past the request, it
                                // retries just inside the preceding period. For example, with a
                                // request at 25 s, a landing at 30 s and a period of 10 s, the
                                // retry is at 16 s.
                                if (!stored && seekEndTime < seekOffset)
                                {
                                    seekOffset = seekEndTime - openStorageRecording.PeriodTime + 1;
                                    openStorageRecording.SeekTime(seekOffset, (newLoggingTime.DateTime > currentLoggingTime.DateTime), false);
                                    openStorageRecording.GetTime(out seekOffset, out stored);
                                }

                                // The shown time snaps to the offset actually reached, so it
                                // always matches a recording position rather than the raw request.
                                newLoggingTime.DateTime = firstTime + new BKTimeSpan(seekOffset).TimeSpan;

                                // The step passed to AdjustBeginEnd is one period in ticks: 60 s
                                // of logging gives 600,000,000, and Fast uses a fixed 100 ms, or
                                // 1,000,000. The window fields are updated by ref and then copied
                                // into the LoadLoggingTime parameters.
                                if (resultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    AdjustBeginEnd(
                                        seekBeginTime, 
                                        lastTime, 
                                        newLoggingTime.DateTime, 
                                        (long) loggedLoggingPeriod * TimeSpan.TicksPerSecond, 
                                        ref loadLoggingTimeBegin, 
                                        ref loadLoggingTimeEnd
                                        );

                                    // The cached per-view time is what ResultSelector_AfterChange
                                    // restores when the user returns to this view.
                                    loadCurrentLoggingTime = newLoggingTime.DateTime;
                                    parameterLoadLoggingTimeBegin.ValueDateTime = loadLoggingTimeBegin;
                                    parameterLoadLoggingTimeEnd.ValueDateTime = loadLoggingTimeEnd;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Fast)
                                {
                                    AdjustBeginEnd(
                                        seekBeginTime,
                                        lastTime,
                                        newLoggingTime.DateTime,
                                        TimeSpan.TicksPerMillisecond * 100L,
                                        ref loadFastLoggingTimeBegin,
                                        ref loadFastLoggingTimeEnd
                                        );

                                    loadCurrentFastLoggingTime = newLoggingTime.DateTime;
                                    parameterLoadLoggingTimeBegin.ValueDateTime = loadFastLoggingTimeBegin;
                                    parameterLoadLoggingTimeEnd.ValueDateTime = loadFastLoggingTimeEnd;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Report)
                                {
                                    AdjustBeginEnd(
                                        seekBeginTime,
                                        lastTime,
                                        newLoggingTime.DateTime,
                                        (long) reportLoggingPeriod * TimeSpan.TicksPerSecond,
                                        ref loadReportTimeBegin,
                                        ref loadReportTimeEnd
                                        );

                                    loadCurrentReportTime = newLoggingTime.DateTime;
                                    parameterLoadLoggingTimeBegin.ValueDateTime = loadReportTimeBegin;
                                    parameterLoadLoggingTimeEnd.ValueDateTime = loadReportTimeEnd;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (resultSelector == OutputParameterGroupIndex.Logged)
                        {
                            loadLoggingTimeEnd = newLoggingTime.DateTime;
                            loadLoggingTimeBegin = loadLoggingTimeEnd - new TimeSpan(TimeSpan.TicksPerSecond * loggedLoggingPeriod * 99L);
                            parameterLoadLoggingTimeBegin.ValueDateTime = loadLoggingTimeBegin;           
                            parameterLoadLoggingTimeEnd.ValueDateTime = loadLoggingTimeEnd;           
                            loadCurrentLoggingTime = newLoggingTime.DateTime;
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Fast)
                        {
                            loadFastLoggingTimeEnd = newLoggingTime.DateTime;
                            // Fast uses a fixed 100 ms period, so this window is 9.9 s long.
                            loadFastLoggingTimeBegin = loadFastLoggingTimeEnd - new TimeSpan(TimeSpan.TicksPerMillisecond * 100L * 99L);
                            parameterLoadLoggingTimeBegin.ValueDateTime = loadFastLoggingTimeBegin;           
                            parameterLoadLoggingTimeEnd.ValueDateTime = loadFastLoggingTimeEnd;           
                            loadCurrentFastLoggingTime = newLoggingTime.DateTime;
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Report)
                        {
                            loadReportTimeEnd = newLoggingTime.DateTime;
                            loadReportTimeBegin = loadReportTimeEnd - new TimeSpan(TimeSpan.TicksPerSecond * reportLoggingPeriod * 99L);
                            parameterLoadLoggingTimeBegin.ValueDateTime = loadReportTimeBegin;           
                            parameterLoadLoggingTimeEnd.ValueDateTime = loadReportTimeEnd;           
                            loadCurrentReportTime = newLoggingTime.DateTime;
                        }
                    }
                    // Both the recording path and the live path end here and publish the time. The
                    // early return for a missing recording skips this step.
                    currentLoggingTime = newLoggingTime;
                    parameterLoggedCurrentLoggingTime.Value = currentLoggingTime;
                    break;
            }
        }

        /// <summary>
        /// Reloads the data for the current time and refreshes every output array that has a result
        /// parameter. All three display buffers stay locked so they cannot update parameters while
        /// this runs. Only a Value change triggers the reload.
        /// </summary>
        protected override void CurrentLoggingTimeResult_AfterChange(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameterDateTimeZone parameter = (IParameterDateTimeZone)sender;

            // The locks are taken in the order logging, fast, report, the same order
            // FreezeMode_AfterChange uses. A buffer that does not exist is skipped.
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
                switch (eventArgs.Part)
                {
                    case ParameterChange.Value:
                        // LoadLoggingAll returns at once unless frozen, so in live mode this only
                        // refreshes the result parameters.
                        this.LoadLoggingAll();

                        int numberOutputParameters = outputParameters.Count;
                        int index = 0;
                        // Only entries that are parameter arrays, whose UserObject is set and
                        // whose ResultParameter is set, are refreshed. All others are skipped.
                        while (index < numberOutputParameters)
                        {
                            IParameterArray array = outputParameters[index] as IParameterArray;
                            if (array != null)
                            {
                                UserObject userObject = (UserObject)array.UserObject;
                                if (userObject != null)
                                {
                                    IParameter resultParameter = userObject.ResultParameter;
                                    if (resultParameter != null)
                                    {
                                        // -1 is passed by reference as the start element. The
                                        // value the call leaves in it is not used afterwards.
                                        int startElement = -1;
                                        // Get the result parameter reasonably up-to-date.
                                        UpdateResultParameter(resultSelector, array, ParameterChange.Value, null, ref startElement);
                                        UpdateResultParameterDescriptors(resultSelector, array);
                                    }
                                }
                            }
                            ++index;
                        }
                        break;
                }
            }
            finally
            {
                // The locks are released in a finally block, so an exception from loading or
                // updating still frees every buffer that was entered.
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
        /// Unfreezing locks the display buffers, reloads live data for the current view, marks both
        /// cached times dirty and then clears the freeze flag. Freezing only records freezeTime
        /// before setting the flag. A ValueDomain change always forces frozen mode.
        /// </summary>
        protected override void FreezeMode_AfterChange(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    bool newFreezeMode = parameter.ValueBoolean;
                    try
                    {
                        if (newFreezeMode == false)
                        {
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
                            // Only the selected view is reloaded. The Total view loads nothing
                            // here.
                            if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                LoadLoggedLiveData();
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Fast)
                            {
                                LoadFastLiveData();
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Report)
                            {
                                LoadPeriodLiveData();
                            }

                            // After live data has run, the cached frozen times are stale, so the
                            // next switch between views takes its time from another view's cache
                            // instead of from the stale one.
                            currentFastLoggingTimeDirty = true;
                            currentLoggingTimeDirty = true;
                        }
                        else
                        {
                            // Freezing takes no locks. A null currentLoggingTime leaves freezeTime
                            // unchanged.
                            if (currentLoggingTime != null)
                            {
                                freezeTime = currentLoggingTime.DateTime;
                            }
                        }
                        // When unfreezing, the display buffers are still locked at this point, so
                        // they change mode only after the live data is loaded.
                        SetFreezeMode(newFreezeMode);
                    }
                    finally
                    {
                        // The release mirrors the entry condition: locks are released only when
                        // newFreezeMode is false, because only that path entered them.
                        if (newFreezeMode == false)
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
                    break;

                // A change of value domain always forces frozen mode without reading the parameter
                // value.
                case ParameterChange.ValueDomain:
                    SetFreezeMode(true);
                    break;
            }
        }

        /// <summary>
        /// Sets the freeze flag, then the freeze mode of each display buffer that exists.
        /// </summary>
        private void SetFreezeMode(bool frozen)
        {
            // LoadLoggingAll and the time handlers read this flag.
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

        #endregion
        
        #region Data loaders and storage interfacing

        /// <summary>
        /// Loads stored data for the selected view between the LoadLoggingTimeBegin and
        /// LoadLoggingTimeEnd parameters, centred on currentLoggingTime. It does nothing in live
        /// mode.
        /// </summary>
        protected override void LoadLoggingAll()
        {
            if (freezeMode == false)
            {
                return;
            }

            IParameter loadLoggingTimeBegin = setupParameters["LoadLoggingTimeBegin"];
            IParameter loadLoggingTimeEnd = setupParameters["LoadLoggingTimeEnd"];
            DateTime firstTime;
            // An undefined or null bound leaves that end open: MinValue for the begin, MaxValue
            // for the end.
            if (loadLoggingTimeBegin.Undefined || loadLoggingTimeBegin.Value == null)
            {
                firstTime = DateTime.MinValue;
            }
            else
            {
                firstTime = loadLoggingTimeBegin.ValueDateTime;
            }
            DateTime lastTime;
            if (loadLoggingTimeEnd.Undefined || loadLoggingTimeEnd.Value == null)
            {
                lastTime = DateTime.MaxValue;
            }
            else
            {
                lastTime = loadLoggingTimeEnd.ValueDateTime;
            }
            // The Total view matches none of these branches, so nothing is loaded for it.
            if (resultSelector == OutputParameterGroupIndex.Logged)
            {
                LoadLoggedData(firstTime, lastTime, (DateTime) currentLoggingTime);
                return;
            }
            if (resultSelector == OutputParameterGroupIndex.Fast)
            {
                LoadFastData(firstTime, lastTime, (DateTime) currentLoggingTime);
                return;
            }
            if (resultSelector == OutputParameterGroupIndex.Report)
            {
                LoadPeriodLoggedData(firstTime, lastTime, (DateTime)currentLoggingTime);
            }
        }

        /// <summary>
        /// Switches the result view. In live mode, the new time comes from the view's start
        /// date-time output. In frozen mode, it comes from the time cached for the target view or
        /// from the view being left. The new time is written to CurrentLoggingTime-Set, and the
        /// logging period shown is updated.
        /// </summary>
        protected override void ResultSelector_AfterChange(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // The flag is mirrored into the SettingResultSelector parameter. While it is
                    // true, CurrentLoggingTimeSet_AfterChange leaves the dirty flags alone.
                    settingResultSelector = true;
                    setupParameters["SettingResultSelector"].ValueBoolean = settingResultSelector;

                    DateTimeZone newLoggingTime = null;
                    // The view being left decides which cached time the frozen branch starts from.
                    OutputParameterGroupIndex oldResultSelector = resultSelector;
                    resultSelector = (OutputParameterGroupIndex)parameter.Value;

                    if (freezeMode == false)
                    {
                        // Not frozen - sync with measurement.
                        IParameterArray startDateTimesGroup = (IParameterArray)this.outputParameters["StartDateTime-Group"];
                        // The enum value is used as an index, so StartDateTime-Group must be
                        // ordered the same way as OutputParameterGroupIndex.
                        IParameter outputParameter = startDateTimesGroup[(int) resultSelector];
                        IParameterTimeHistory timeParameter = outputParameter as IParameterTimeHistory;

                        // Total takes the start time directly. The other views use it only when
                        // their time history has at least one entry. Otherwise newLoggingTime
                        // stays null.
                        switch (resultSelector)
                        {
                            case OutputParameterGroupIndex.Total:
                                newLoggingTime = (DateTimeZone) outputParameter.Value;
                                break;
                            case OutputParameterGroupIndex.Logged:
                                if(timeParameter.NumberEntries > 0)
                                {
                                    newLoggingTime = (DateTimeZone)((IParameter)timeParameter).Value;
                                }
                                break;
                            case OutputParameterGroupIndex.Fast:
                                if (timeParameter.NumberEntries > 0)
                                {
                                    newLoggingTime = (DateTimeZone)((IParameter)timeParameter).Value;
                                }
                                break;
                            case OutputParameterGroupIndex.Report:
                                if (timeParameter.NumberEntries > 0)
                                {
                                    newLoggingTime = (DateTimeZone)((IParameter)timeParameter).Value;
                                }  
                                break;
                        }

                        // With no start time available, CurrentLoggingTime-Set is not written and
                        // the current time stays as it is.
                        if (newLoggingTime != null)
                        {
                            setupParameters["CurrentLoggingTime-Set"].Value = newLoggingTime;
                        }
                    }
                    else
                    {
                        // Frozen - sync with last logging time.

                        if (currentLoggingTime == null)
                        {
                            // CurrentLoggingTimeSet_AfterChange reads currentLoggingTime.DateTime
                            // and can fall back to currentLoggingTime. A MinValue placeholder
                            // keeps that object non-null.
                            currentLoggingTime = new DateTimeZone(DateTime.MinValue);
                        }

                        // When leaving Total, the time cached for the target view is restored as
                        // it stands.
                        if (oldResultSelector == OutputParameterGroupIndex.Total)
                        {
                            if (resultSelector == OutputParameterGroupIndex.Logged)
                            {
                                setupParameters["CurrentLoggingTime-Set"].Value = loadCurrentLoggingTime;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Fast)
                            {
                                setupParameters["CurrentLoggingTime-Set"].Value = loadCurrentFastLoggingTime;
                            }
                            else if (resultSelector == OutputParameterGroupIndex.Report)
                            {
                                setupParameters["CurrentLoggingTime-Set"].Value = loadCurrentReportTime;
                            }
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Total)
                        {
                            // Entering center summary so might as well re-sync with measurement.
                            setupParameters["CurrentLoggingTime-Set"].Value = outputParameters["StartDateTime"].Value;
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Logged)
                        {
                            // Entering Logged from Fast or Report.
                            DateTime dateTime;
                            // From Fast, whole milliseconds are removed, so 14:30:05.730 becomes
                            // 14:30:05.000. Any sub-millisecond ticks remain.
                            if (oldResultSelector == OutputParameterGroupIndex.Fast)
                            {
                                // Align to the last fast logging period.  This ensures the time is always 
                                // good for fast logging
                                dateTime = loadCurrentFastLoggingTime - new TimeSpan(loadCurrentFastLoggingTime.Millisecond * TimeSpan.TicksPerMillisecond);
                            }
                            else
                            {
                                // A dirty flag means the time moved in Report since Logged was
                                // last shown, so Report's time is used. Otherwise the last logged
                                // time is kept.
                                if (currentLoggingTimeDirty == true)
                                {
                                    dateTime = loadCurrentReportTime;
                                }
                                else
                                {
                                    dateTime = loadCurrentLoggingTime;
                                }
                            }
                            // The flag is cleared, and Logged's own saved window is restored
                            // before the new time is written.
                            currentLoggingTimeDirty = false;
                            setupParameters["LoadLoggingTimeBegin"].Value = loadLoggingTimeBegin;
                            setupParameters["LoadLoggingTimeEnd"].Value = loadLoggingTimeEnd;
                            setupParameters["CurrentLoggingTime-Set"].Value = dateTime;
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Fast)
                        {
                            DateTime dateTime;
                            // A dirty fast time is replaced by the time of the view being left:
                            // the logged time if coming from Logged, otherwise the report time.
                            if (currentFastLoggingTimeDirty == true)
                            {
                                if (oldResultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    dateTime = loadCurrentLoggingTime;
                                }
                                else
                                {
                                    dateTime = loadCurrentReportTime;
                                }
                            }
                            else
                            {
                                dateTime = loadCurrentFastLoggingTime;
                            }
                            currentFastLoggingTimeDirty = false;
                            setupParameters["LoadLoggingTimeBegin"].Value = loadFastLoggingTimeBegin;
                            setupParameters["LoadLoggingTimeEnd"].Value = loadFastLoggingTimeEnd;
                            setupParameters["CurrentLoggingTime-Set"].Value = dateTime;
                        }
                        else if (resultSelector == OutputParameterGroupIndex.Report)
                        {
                            // The period is in whole seconds and must be non-zero, because it is
                            // used as a divisor below.
                            int reportLoggingPeriod = (int)setupParameters["LoggingPeriodTimespan-Report"].ValueTimeSpan.TotalSeconds;
                            DateTime dateTime;

                            if (oldResultSelector == OutputParameterGroupIndex.Fast)
                            {
                                // The time is rounded down to a multiple of the report period,
                                // counted from tick zero. With a 900 s period, 10:07:42.500
                                // becomes 10:00:00. Coming from Fast, the time is first reduced to
                                // whole seconds via milliseconds, so both branches round the same
                                // way.
                                dateTime = new DateTime((loadCurrentFastLoggingTime.Ticks / TimeSpan.TicksPerMillisecond / 1000L / reportLoggingPeriod) * reportLoggingPeriod * TimeSpan.TicksPerSecond);
                            }
                            else
                            {
                                dateTime = new DateTime((loadCurrentLoggingTime.Ticks / TimeSpan.TicksPerSecond / reportLoggingPeriod) * reportLoggingPeriod * TimeSpan.TicksPerSecond);
                            } 
                            setupParameters["LoadLoggingTimeBegin"].Value = loadReportTimeBegin;
                            setupParameters["LoadLoggingTimeEnd"].Value = loadReportTimeEnd;
                            setupParameters["CurrentLoggingTime-Set"].Value = dateTime;
                        }
                    }

                    // The period shown follows the new view. LoggingPeriodTimespan-Group is
                    // indexed by the enum value, just as StartDateTime-Group is.
                    IParameterArray loggingPeriodArray = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                    IParameter loggingPeriodCurrent = setupParameters["LoggingPeriodTimespan-Result"];
                    loggingPeriodCurrent.Value = loggingPeriodArray[(int)resultSelector].Value;

                    // The flag is cleared only after every write above, so the handlers triggered
                    // by those writes all see it set.
                    settingResultSelector = false;
                    setupParameters["SettingResultSelector"].ValueBoolean = settingResultSelector;
                    break;
                case ParameterChange.ValueDomain:
                    // A change of value domain resets the view to Logged without writing any
                    // parameter.
                    resultSelector = OutputParameterGroupIndex.Logged;
                    break;
            }
        }

        #endregion

        #region Setup afterchange handlers

        /// <summary>
        /// <see cref="ParameterEventHandler"/> to handle changes to the local start time used to
        /// accumulate data loaded using Lday.
        /// </summary>
        /// <param name="sender"><see cref="IParameterDateTime"/>.</param>
        /// <param name="eventArgs"><see cref="ParameterEventArgs.Part"/> indicates the part that
        /// changed.</param>
        protected virtual void DayStartHourAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                // Both a new value and a reset to default are copied.
                case ParameterChange.Defaulted:

                    // Copy to the averager (no need to lock down the averager because no measurement
                    // is likely to be running when the user interface tweaks these parameters).

                    if (leqAverager != null)
                    {
                        // The averager is updated only if it exists. The rebuild steps below run
                        // either way.
                        leqAverager.DayStartHour = ((IParameter)sender).ValueDateTime;
                    }

                    // After the averager is updated, ActionsAfterChange runs and then
                    // SetupParameterChanged(true), the same order every trigger handler below
                    // uses.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// <see cref="ParameterEventHandler"/> to handle changes to the local start time used to
        /// accumulate data loaded using Leve.
        /// </summary>
        /// <param name="sender"><see cref="IParameterDateTime"/>.</param>
        /// <param name="eventArgs"><see cref="ParameterEventArgs.Part"/> indicates the part that
        /// changed.</param>
        protected virtual void EveningStartHourAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:

                    // Copy to the averager (no need to lock down the averager because no measurement
                    // is likely to be running when the user interface tweaks these parameters).

                    if (leqAverager != null)
                    {
                        // Same pattern as the day start hour, applied to the evening start.
                        leqAverager.EveningStartHour = ((IParameter)sender).ValueDateTime;
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// <see cref="ParameterEventHandler"/> to handle changes to the local start time used to
        /// accumulate data loaded using Lnig.
        /// </summary>
        /// <param name="sender"><see cref="IParameterDateTime"/>.</param>
        /// <param name="eventArgs"><see cref="ParameterEventArgs.Part"/> indicates the part that
        /// changed.</param>
        protected virtual void NightStartHourAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:

                    // Copy to the averager (no need to lock down the averager because no measurement
                    // is likely to be running when the user interface tweaks these parameters).

                    if (leqAverager != null)
                    {
                        // Same pattern again for the night start.
                        leqAverager.NightStartHour = ((IParameter)sender).ValueDateTime;
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// <see cref="ParameterEventHandler"/> to handle changes to the evening noise time weighting penalty 
        /// accumulate data loaded using Leve.
        /// </summary>
        /// <param name="sender"><see cref="IParameterDateTime"/>.</param>
        /// <param name="eventArgs"><see cref="ParameterEventArgs.Part"/> indicates the part that
        /// changed.</param>
        protected virtual void EveningPenaltyAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:

                    // Copy to the averager (no need to lock down the averager because no measurement
                    // is likely to be running when the user interface tweaks these parameters).

                    if (leqAverager != null)
                    {
                        // The penalty is stored in hundredths as a short, truncating toward zero:
                        // 5.0 becomes 500, 2.5 becomes 250 and 4.999 becomes 499.
                        leqAverager.EveningPenalty = (short)(((IParameter)sender).ValueDouble * 100);
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// <see cref="ParameterEventHandler"/> to handle changes to the night noise time weighting penalty 
        /// accumulate data loaded using Lnig.
        /// </summary>
        /// <param name="sender"><see cref="IParameterDateTime"/>.</param>
        /// <param name="eventArgs"><see cref="ParameterEventArgs.Part"/> indicates the part that
        /// changed.</param>
        protected virtual void NightPenaltyAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:

                    // Copy to the averager (no need to lock down the averager because no measurement
                    // is likely to be running when the user interface tweaks these parameters).

                    if (leqAverager != null)
                    {
                        // The night penalty is scaled to hundredths in the same way as the evening
                        // penalty.
                        leqAverager.NightPenalty = (short)(((IParameter)sender).ValueDouble * 100);
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the lock flag to every model user on a new or defaulted value. Unlike the other
        /// setup handlers, it calls neither ActionsAfterChange nor SetupParameterChanged.
        /// </summary>
        protected virtual void UserInterfaceLockAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // An empty ModelUsers list leaves nothing to update.
                    for (int i = 0; i < model.ModelUsers.Count; ++i)
                    {
                        model.ModelUsers[i].UserInterFaceLock = parameter.ValueBoolean;
                    }
                    break;
            }
        }

        /// <summary>
        /// Switches one of four internal level triggers on or off, together with its nine related
        /// setup parameters. The sender is matched to a trigger by comparing its name with each
        /// ILTrigger parameter's name. A ValueDomain change only marks the setup as changed.
        /// </summary>
        private void ILTriggerEnhancedAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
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
                        // Set enabled on internal level triggers
                        ILTrigger ilTrigger = (ILTrigger)parameter.Value;
                        // Trigger 0 uses no suffix and triggers 1 to 3 use their digit, so index 2
                        // maps to ILTrigger2, StartTime2 and so on.
                        for (int i = 0; i < 4; ++i)
                        {
                            string iString = i == 0 ? "" : i.ToString();
                            // Only the parameter whose name matches is acted on. A sender matching
                            // none of the four changes no trigger, but the setup is still marked
                            // changed.
                            if (parameter.Name == setupParameters["ILTrigger" + iString].Name)
                            {
                                switch (ilTrigger)
                                {
                                    // Off disables the trigger and greys out every parameter that
                                    // only matters when it runs. On reverses each of these
                                    // settings exactly. Any other ILTrigger value changes nothing.
                                    case ILTrigger.Off:
                                        internalLevelTriggerEnhanced[i].Enabled = false;
                                        setupParameters["StartTime" + iString].Enabled = false;
                                        setupParameters["StopTime" + iString].Enabled = false;
                                        setupParameters["HoldOffTime" + iString].Enabled = false;
                                        setupParameters["LevelSlope" + iString].Enabled = false;
                                        setupParameters["StartLevel" + iString].Enabled = false;
                                        setupParameters["StartDuration" + iString].Enabled = false;
                                        setupParameters["StopLevel" + iString].Enabled = false;
                                        setupParameters["StopDuration" + iString].Enabled = false;
                                        setupParameters["BBParameter" + iString].Enabled = false;
                                        break;
                                    case ILTrigger.On:
                                        internalLevelTriggerEnhanced[i].Enabled = true;
                                        setupParameters["StartTime" + iString].Enabled = true;
                                        setupParameters["StopTime" + iString].Enabled = true;
                                        setupParameters["HoldOffTime" + iString].Enabled = true;
                                        setupParameters["LevelSlope" + iString].Enabled = true;
                                        setupParameters["StartLevel" + iString].Enabled = true;
                                        setupParameters["StartDuration" + iString].Enabled = true;
                                        setupParameters["StopLevel" + iString].Enabled = true;
                                        setupParameters["StopDuration" + iString].Enabled = true;
                                        setupParameters["BBParameter" + iString].Enabled = true;
                                        break;
                                }
                            }
                        }
                    }
                    // This runs even when measurementsSupported is false, so the setup is marked
                    // changed whether or not triggers exist.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies a start time to the trigger whose StartTime parameter has the sender's name. This
        /// uses the same suffix mapping as the ILTrigger handler.
        /// </summary>
        protected void StartTimesAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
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
                        TimeSpan startTime = parameter.ValueTimeSpan;
                        for (int i = 0; i < 4; ++i)
                        {
                            string iString = i == 0 ? "" : i.ToString();
                            // Each of the four names is compared, and at most one is expected to
                            // match the sender.
                            if (parameter.Name == setupParameters["StartTime" + iString].Name)
                            {
                                internalLevelTriggerEnhanced[i].StartTime = startTime;
                            }
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies a stop time to the matching trigger, using the same name-suffix lookup.
        /// </summary>
        protected void StopTimesAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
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
                        TimeSpan stopTime = parameter.ValueTimeSpan;
                        for (int i = 0; i < 4; ++i)
                        {
                            string iString = i == 0 ? "" : i.ToString();
                            if (parameter.Name == setupParameters["StopTime" + iString].Name)
                            {
                                internalLevelTriggerEnhanced[i].StopTime = stopTime;
                            }
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies a hold-off time to the matching trigger as an integer number of seconds.
        /// </summary>
        protected void HoldOffTimesAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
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
                        // TotalSeconds is truncated, so 90.7 s becomes 90.
                        int holdOffTime = (int)parameter.ValueTimeSpan.TotalSeconds;
                        for (int i = 0; i < 4; ++i)
                        {
                            string iString = i == 0 ? "" : i.ToString();
                            if (parameter.Name == setupParameters["HoldOffTime" + iString].Name)
                            {
                                internalLevelTriggerEnhanced[i].HoldOffTime = holdOffTime;
                            }
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the slope to the matching trigger as a flag on the RisingEdge property.
        /// </summary>
        protected void LevelSlopesAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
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
                        // Rising gives true, and every other LevelSlope value gives false.
                        bool levelSlope = ((LevelSlope)parameter.Value) == LevelSlope.Rising;
                        for (int i = 0; i < 4; ++i)
                        {
                            string iString = i == 0 ? "" : i.ToString();
                            if (parameter.Name == setupParameters["LevelSlope" + iString].Name)
                            {
                                internalLevelTriggerEnhanced[i].RisingEdge = levelSlope;
                            }
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies a start level, as a double, to the trigger whose StartLevel parameter has the
        /// sender's name. Like the other trigger handlers, it skips the copy when measurements are
        /// not supported but still marks the setup changed.
        /// </summary>
        protected void StartLevelsAfterChangeHandler(
            object sender,
            ParameterEventArgs eventArgs
            )
        {
            IParameter parameter = sender as IParameter;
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
                        double level = parameter.ValueDouble;
                        for (int i = 0; i < 4; ++i)
                        {
                            string iString = i == 0 ? "" : i.ToString();
                            if (parameter.Name == setupParameters["StartLevel" + iString].Name)
                            {
                                internalLevelTriggerEnhanced[i].StartLevel = level;
                            }
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        #endregion
        
        #endregion
    } // MeasurementMachineEnhancedLoggingSLM
} // PRIROLOR.BasicEnv.Application.BasicEnv
