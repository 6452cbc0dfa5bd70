/*
 * Handles parameter-change events for the logging measurement machine. It covers the setup of
 * logged and fast-logged measurements, the current logging time shown for the selected result
 * group, and the freeze and load of logged data. Before-change handlers ask for confirmation of
 * setup changes. After-change handlers push timing values to the frontend, resize recordings and
 * mark the setup as changed. The time handlers mirror one of three source times into the
 * "CurrentLoggingTime-Result" parameter, chosen by resultSelector. They share the fields
 * freezeMode, resultSelector, currentLoggingTime and currentLoggingTimeStored. Recording work on
 * the logging and fast-logging display buffers is bracketed by each buffer's
 * CriticalSectionUpdateParameters Enter/Leave pair.
 */
#region

using System;
using PRIROLOR.Platform.Tools;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Measurement machine handling the logging setup and the logged results.
    /// </summary>
    internal partial class MeasurementMachineLogging : MeasurementMachineSLMCPB
    {
        #region Protected members

        #region Handlers

        /// <summary>
        /// Vetoes or prepares a change to a logging setup parameter. Only a Source change is acted
        /// on; Object and Undefined parts pass through with no confirmation.
        /// </summary>
        protected virtual void CpbLoggingParametersBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            // type of change found in parameter
            ParameterChange change = eventArgs.Part;
            // The two handlers below follow the same pattern, keyed on the same ConfirmedChange
            // value, so all three parameters are gated by a single confirmation rule.
            switch (change)
            {
                case ParameterChange.Source:            // the value changed
                    {
                        // confirm ?
                        if (ConfirmChange(ConfirmedChange.ChangeMeasurementSetup))
                        {
                            // ActionsBeforeChange runs only after the user has confirmed, so a
                            // refused change leaves the measurement untouched.
                            ActionsBeforeChange();
                        }
                        else
                        {
                            // The refusal is reported back through the event args; nothing else is
                            // undone here.
                            eventArgs.Fail = true;
                        }
                        break;
                    }
            } // switch
        }

        /// <summary>
        /// Same confirmation gate as CpbLoggingParametersBeforeChangeHandler, applied to the
        /// statistics logging selector.
        /// </summary>
        protected virtual void StatisticsCpbLoggingSelectorBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            // type of change found in parameter
            ParameterChange change = eventArgs.Part;
            switch (change)
            {
                case ParameterChange.Source:            // the value changed
                    {
                        // confirm ?
                        if (ConfirmChange(ConfirmedChange.ChangeMeasurementSetup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
            } // switch
        }

        /// <summary>
        /// Same confirmation gate as CpbLoggingParametersBeforeChangeHandler, applied to the
        /// fast-logged parameters.
        /// </summary>
        protected virtual void FastLoggedParameterBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            // type of change found in parameter
            ParameterChange change = eventArgs.Part;
            switch (change)
            {
                case ParameterChange.Source:            // the value changed
                    {
                        // confirm ?
                        if (ConfirmChange(ConfirmedChange.ChangeMeasurementSetup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
            } // switch
        }

        /// <summary>
        /// Performs no action beyond the sender type check, so marker-name changes are never
        /// confirmed or vetoed here; an override can add that.
        /// </summary>
        protected virtual void MarkerNamesBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;
        }

        /// <summary>
        /// Like MarkerNamesBeforeChangeHandler, only checks the sender and lets every change
        /// through.
        /// </summary>
        protected virtual void PreMarkerTimeBeforeChangeHandler(Object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;
        }

        /// <summary>
        /// Reacts to a change of the stop mode by resending the total logging timespan, not the
        /// changed stop-mode value, as the frontend's preset time.
        /// </summary>
        protected override void StopModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:
                {
                    // Read from the setup parameters rather than from the sender, because the
                    // sender here is the stop-mode parameter.
                    IParameter pTotalLoggingTimespan = setupParameters["TotalLoggingTimespan"];
                    if (frontend != null)
                    {
                        // TotalSeconds is truncated to whole seconds by the int cast, e.g. 90.7 s
                        // becomes a preset time of 90.
                        frontend.PresetTime = (int)pTotalLoggingTimespan.ValueTimeSpan.TotalSeconds;
                        // preset time is always in Second mode
                        frontend.PresetTimeMode = TOnOff.EOff;
                    }
                    // Called whether or not a frontend exists, so the setup is marked changed even
                    // when nothing could be sent.
                    SetupParameterChanged(true);
                }
                    break;
                // An undefined stop mode sends nothing to the frontend and only marks the setup
                // changed.
                case ParameterChange.Undefined:        // the undefined value changed
                {
                    SetupParameterChanged(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies the live/current logging time into "CurrentLoggingTime-Result", but only while
        /// data is not frozen and the LiveOrCurrent group is selected. The Logged and Fast handlers
        /// below do the same for their groups, so exactly one source feeds the Result at a time.
        /// </summary>
        protected virtual void CurrentLoggingTimeTotal_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            // A hard cast: a sender that is not an IParameterDateTimeZone throws
            // InvalidCastException instead of being ignored.
            IParameterDateTimeZone pChanged = (IParameterDateTimeZone)sender;

            // In freeze mode the Result time is driven by scrolling through stored data, so live
            // updates must not overwrite it.
            if (freezeMode)
                return;

            // Other groups' times are ignored so that the Result follows only the selected group.
            if (resultSelector != OutputParameterGroupIndex.LiveOrCurrent)
                return;

            IParameter pCurrentLoggingTime = setupParameters["CurrentLoggingTime-Result"];
            // A missing Result parameter is treated as a setup error and raised as an exception,
            // not skipped.
            if (pCurrentLoggingTime == null)
                throw new InvalidOperationException("MeasurementMachineLogging.CurrentLoggingTimeTotal_AfterChange - 'CurrentLoggingTime' parameter has no 'Result' parameter registered");

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is corresponding time parameter, value of array window width and window pos changed, no value set
                    {
                        pCurrentLoggingTime.Value = pChanged.Value;
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        // Only the switch to undefined is passed on; a source becoming defined
                        // again does not clear the Result's undefined state here, which happens
                        // with the next value copy.
                        if (pChanged.Undefined)
                            pCurrentLoggingTime.Undefined = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Same mirroring as CurrentLoggingTimeTotal_AfterChange, active only when the Logging
        /// group is selected and data is not frozen.
        /// </summary>
        protected virtual void CurrentLoggingTimeLogged_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameterDateTimeZone pChanged = (IParameterDateTimeZone)sender;

            if (freezeMode)
                return;

            if (resultSelector != OutputParameterGroupIndex.Logging)
                return;

            IParameter pCurrentLoggingTime = setupParameters["CurrentLoggingTime-Result"];
            if (pCurrentLoggingTime == null)
                throw new InvalidOperationException("MeasurementMachineLogging.CurrentLoggingTimeLogged_AfterChange - 'CurrentLoggingTime-Logged' parameter has no 'Result' parameter registered");

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is corresponding time parameter, value of array window width and window pos changed, no value set
                    {
                        pCurrentLoggingTime.Value = pChanged.Value;
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        if (pChanged.Undefined)
                            pCurrentLoggingTime.Undefined = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Same mirroring as CurrentLoggingTimeTotal_AfterChange, active only when the FastLogging
        /// group is selected and data is not frozen.
        /// </summary>
        protected virtual void CurrentLoggingTimeFast_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameterDateTimeZone pChanged = (IParameterDateTimeZone)sender;

            if (freezeMode)
                return;

            if (resultSelector != OutputParameterGroupIndex.FastLogging)
                return;

            IParameter pCurrentLoggingTime = setupParameters["CurrentLoggingTime-Result"];
            if (pCurrentLoggingTime == null)
                throw new InvalidOperationException("MeasurementMachineLogging.CurrentLoggingTimeFast_AfterChange - 'CurrentLoggingTime-Fast' parameter has no 'Result' parameter registered");

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is corresponding time parameter, value of array window width and window pos changed, no value set
                    {
                        pCurrentLoggingTime.Value = pChanged.Value;
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        if (pChanged.Undefined)
                            pCurrentLoggingTime.Undefined = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Enters or leaves the parameter-update critical section of the display buffer that
        /// belongs to the selected result group. Callers must pair an enter with a leave while
        /// resultSelector stays the same, or a different buffer's section would be left.
        /// </summary>
        protected virtual void SaveLoadCriticalSection(bool enter)
        {
            // LiveOrCurrent has no display buffer lock, and a null buffer is skipped, so both
            // cases make the call a no-op.
            switch (resultSelector)
            {
                case OutputParameterGroupIndex.LiveOrCurrent:
                    break;
                case OutputParameterGroupIndex.Logging:
                    if (loggingDisplayBuffer != null)
                    {
                        if (enter)
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        else
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    }
                    break;
                case OutputParameterGroupIndex.FastLogging:
                    if (fastLoggingDisplayBuffer != null)
                    {
                        if (enter)
                            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        else
                            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    }
                    break;
            }
        }

        /// <summary>
        /// Central handler for changes of the Result time. In live mode it registers the new time
        /// with loggedDataAdmin. In freeze mode it snaps the time to stored data or profile
        /// entries, sets the load window and refreshes every array result parameter for the
        /// selected group.
        /// </summary>
        protected virtual void CurrentLoggingTimeResult_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameterDateTimeZone pChanged = (IParameterDateTimeZone)sender;

            // Only frozen data is read from the display buffers, so the lock is taken only then.
            // The finally block tests freezeMode again, so freezeMode must not change during the
            // handler.
            if (freezeMode)
                SaveLoadCriticalSection(true);

            try
            {

                switch (eventArgs.Part)
                {
                    case ParameterChange.Undefined:        // the undefined value changed
                        {
                            // An undefined Result time drops both the logged start/end times and
                            // the cached time, so the next Source change is treated as a first
                            // value.
                            loggedDataAdmin.ResetStartEndTimes();
                            this.currentLoggingTime = null;
                            break;
                        }
                    case ParameterChange.Source:     // the value changed
                        {
                            bool tracing = traceLoggingData.TraceInfo;
                            if (tracing)
                                Debug.Trace("CurrentLoggingTime-Result - Old value: {0}, New value: {1}, resultSelector={2}", this.currentLoggingTime == null ? "<Undefined>" : this.currentLoggingTime.DateTime.ToString(DateTimeFormatTrace),
                                      pChanged.ValueDateTime.ToString(DateTimeFormatTrace), resultSelector.ToString());


                            // With no cached time the old time is DateTime.MaxValue. That makes
                            // every later "new > old" test false, so the first move in freeze mode
                            // counts as backward.
                            DateTime oldCurrentLoggingTime = this.currentLoggingTime != null ? this.currentLoggingTime.DateTime : DateTime.MaxValue;
                            DateTime newCurrentLoggingTime = pChanged.ValueDateTime;

                            DateTimeZone newCurrentLoggingTimeZone = pChanged.Value;
                            // The first value is cloned so the cache never shares an object with
                            // the parameter. Later values are copied field by field into the same
                            // cached instance.
                            if (this.currentLoggingTime == null)
                                this.currentLoggingTime = (DateTimeZone)newCurrentLoggingTimeZone.Clone();
                            else
                            {
                                this.currentLoggingTime.DateTime = newCurrentLoggingTimeZone.DateTime;
                                this.currentLoggingTime.TimeZone = newCurrentLoggingTimeZone.TimeZone;
                                this.currentLoggingTime.UseDaylightSaving = newCurrentLoggingTimeZone.UseDaylightSaving;
                            }

                            if (freezeMode)
                            {
                                // In freeze mode the requested time is first moved onto times that
                                // exist in the open recording. LiveOrCurrent and Logging both use
                                // the logging recording and outputs, while FastLogging uses the
                                // fast ones.
                                bool adjusted = false;
                                switch (resultSelector)
                                {
                                    case OutputParameterGroupIndex.LiveOrCurrent:
                                    case OutputParameterGroupIndex.Logging:
                                        // The last flag is true while the current project is
                                        // unsaved; the adjusted time comes back through
                                        // newCurrentLoggingTime.
                                        adjusted =
                                            loggedDataAdmin.AdjustTimeTowardsData(
                                                openLoggingRecording[currentLoggingRecording],
                                                loggingMeasurementOutputs, resultSelector, paramStartDateTimeProfile,
                                                paramStopDateTimeProfile, paramElapsedTimeProfile,
                                                paramPersistentOverloadProfile, !templateModel.CurrentProjectIsSaved,
                                                ref newCurrentLoggingTime);
                                        break;
                                    case OutputParameterGroupIndex.FastLogging:
                                        adjusted =
                                            loggedDataAdmin.AdjustTimeTowardsData(
                                                openFastLoggingRecording[currentFastLoggingRecording],
                                                fastLoggingMeasurementOutputs, resultSelector,
                                                paramStartDateTimeProfileFast,
                                                paramStopDateTimeProfileFast, paramElapsedTimeProfileFast,
                                                paramPersistentOverloadProfileFast, !templateModel.CurrentProjectIsSaved,
                                                ref newCurrentLoggingTime);
                                        break;
                                }

                                // When the time was moved, the corrected value is written back to
                                // the parameter and this pass stops. Registration and the result
                                // refresh run only for a time that needed no adjustment.
                                if (adjusted)
                                {
                                    pChanged.ValueDateTime = newCurrentLoggingTime;
                                    return;
                                }
                            }


                            // Live data only records the time; the load window, profile snapping
                            // and result refresh below apply to frozen data only.
                            if (!freezeMode)
                            {
                                loggedDataAdmin.RegisterLiveTime(newCurrentLoggingTime);
                            }
                            else
                            {
                                // The load window starts at the previous time and ends at the
                                // requested one. For example, old 10:00:00 and new 10:00:05 give a
                                // window from 10:00:00 to 10:00:05 before loggedDataAdmin adjusts
                                // it for scrolling.
                                DateTime newCurrentLoggingTimeBegin = oldCurrentLoggingTime;
                                DateTime newCurrentLoggingTimeEnd = newCurrentLoggingTime;

                                // Frozen LiveOrCurrent has no stored recording to scroll, so it
                                // skips straight to the result refresh.
                                if (resultSelector != OutputParameterGroupIndex.LiveOrCurrent)
                                {
                                    loggedDataAdmin.AdjustLoadTimesWhenScrolling(resultSelector, ref newCurrentLoggingTimeBegin,
                                                                                 ref newCurrentLoggingTimeEnd);
                                    loggedDataAdmin.RegisterCurrentTime(resultSelector, newCurrentLoggingTime, LoadLoggingMode.NoAdjustment);

                                    // Begin is written before End because
                                    // LoadLoggingTimeEnd_AfterChange reads the Begin value when
                                    // End changes and starts the load.
                                    setupParameters["LoadLoggingTimeBegin"].ValueDateTime = newCurrentLoggingTimeBegin;
                                    setupParameters["LoadLoggingTimeEnd"].ValueDateTime = newCurrentLoggingTimeEnd;
                                    // adjust new current logging time towards profile
                                    DateTime profileTime = newCurrentLoggingTime;

                                    // The last argument gives the scroll direction: true when the
                                    // new time is later than the old one, false otherwise,
                                    // including the first move where the old time is MaxValue.
                                    switch (resultSelector)
                                    {
                                        case OutputParameterGroupIndex.Logging:
                                            loggedDataAdmin.AdjustTimeTowardsProfile(loggingMeasurementOutputs,
                                                                                     resultSelector,
                                                                                     paramStartDateTimeProfile,
                                                                                     paramStopDateTimeProfile,
                                                                                     paramElapsedTimeProfile,
                                                                                     paramPersistentOverloadProfile,
                                                                                     ref profileTime,
                                                                                     newCurrentLoggingTime > oldCurrentLoggingTime);
                                            break;
                                        case OutputParameterGroupIndex.FastLogging:
                                            loggedDataAdmin.AdjustTimeTowardsProfile(fastLoggingMeasurementOutputs,
                                                                                     resultSelector,
                                                                                     paramStartDateTimeProfileFast,
                                                                                     paramStopDateTimeProfileFast,
                                                                                     paramElapsedTimeProfileFast,
                                                                                     paramPersistentOverloadProfileFast,
                                                                                     ref profileTime,
                                                                                     newCurrentLoggingTime > oldCurrentLoggingTime);
                                            break;
                                    }

                                    // A time that does not fall on a profile entry is replaced by
                                    // the nearest one chosen by loggedDataAdmin, written back, and
                                    // this pass ends without the result refresh.
                                    if (profileTime != newCurrentLoggingTime)
                                    {
                                        if (tracing)
                                            Debug.Trace("CurrentLoggingTime-Result - value adjusted from: {0} to: {1}, resultSelector={2}",
                                                  newCurrentLoggingTime.ToString(DateTimeFormatTrace),
                                                  profileTime.ToString(DateTimeFormatTrace), resultSelector.ToString());
                                        pChanged.ValueDateTime = profileTime;
                                        return;
                                    }
                                }

                                // update group parameters "[Min-/Max-/Avg-/Num-/Last-/Value-/Overload-]OutputData-Group"
                                int oupSize = outputParameters.Count;
                                // selectedRecord starts at -1 and is passed by ref to every
                                // UpdateResultParameter call, so a record chosen for one output is
                                // reused by the following ones.
                                int selectedRecord = -1;
                                for (int i = 0; i < oupSize; ++i)
                                {
                                    IParameterArray pchParameter = outputParameters[i] as IParameterArray;
                                    if (pchParameter != null)
                                        UpdateResultParameter(resultSelector, pchParameter, ParameterChange.Source, null, ref selectedRecord);
                                }

                                // While ResultSelector_AfterChange is switching groups, the stored
                                // per-group times must survive. Any other frozen time change
                                // invalidates them all.
                                if (!this.resultSelectorChanging)
                                {
                                    // remove all the stored CurrentLoggingTime values that where set
                                    for (int i = 0; i < this.currentLoggingTimeStored.Length; i++)
                                    {
                                        this.currentLoggingTimeStored[i] = null;
                                    }
                                }
                            }
                        }
                        break;

                    }
            }
            finally
            {
                // Mirrors the enter at the top of the handler, also on the early returns above and
                // on exceptions.
                if (freezeMode)
                    SaveLoadCriticalSection(false);
            }
        }

        /// <summary>
        /// Switches between live and frozen data. Unfreezing reloads live data into both logging
        /// display buffers under their locks, then sets freezeMode and the FreezeMode flag of all
        /// three buffers together.
        /// </summary>
        protected virtual void FreezeMode_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Source:     // the value changed
                    {
                        bool freeze = pChanged.ValueBoolean;
                        try
                        {
                            // Live data is loaded while freezeMode and the buffers are still
                            // frozen, so the live path only resumes once the buffers have been
                            // refilled.
                            if (!freeze)
                            {
                                if (loggingDisplayBuffer != null)
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                LoadLoggedLiveData();
                                if (fastLoggingDisplayBuffer != null)
                                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                LoadFastLiveData();
                            }
                            // The field is set after the buffers are filled, so the time handlers
                            // above keep ignoring live updates until the reload is done.
                            freezeMode = freeze;
                            if (loggingDisplayBuffer != null)
                                loggingDisplayBuffer.FreezeMode = freeze;
                            if (fastLoggingDisplayBuffer != null)
                                fastLoggingDisplayBuffer.FreezeMode = freeze;

                            if (slowDisplayBuffer != null)
                                slowDisplayBuffer.FreezeMode = freeze;

                        }
                        finally
                        {
                            // Locks are taken only when unfreezing, so only then are they
                            // released. Freezing takes no locks.
                            if (!freeze)
                            {
                                if (loggingDisplayBuffer != null)
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                if (fastLoggingDisplayBuffer != null)
                                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                            }
                        }
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        // An undefined freeze value is treated as frozen. Unlike the Source case,
                        // there are no null checks here, so all three display buffers must already
                        // exist.
                        freezeMode = true;

                        // all three gets frozen at the same time
                        loggingDisplayBuffer.FreezeMode = true;
                        fastLoggingDisplayBuffer.FreezeMode = true;

                        slowDisplayBuffer.FreezeMode = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Starts a load of logged and fast-logged data for the window from "LoadLoggingTimeBegin"
        /// to the new end time, and only while data is frozen.
        /// </summary>
        protected virtual void LoadLoggingTimeEnd_AfterChange(Object sender, ParameterEventArgs eventArgs)
        {
            IParameterDateTimeZone pChanged = (IParameterDateTimeZone)sender;

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // a value in an array parameter changed
                    {
                        // freeze mode finished ?
                        if (!freezeMode)
                            return;
                        IParameter pLoadLoggingTimeBegin = setupParameters["LoadLoggingTimeBegin"];
                        // A Begin parameter without a value yields DateTime.MaxValue as the start
                        // passed to the loaders.
                        DateTime loadLoggingTimeBegin = pLoadLoggingTimeBegin.Value != null ? pLoadLoggingTimeBegin.ValueDateTime : DateTime.MaxValue;
                        DateTime loadLoggingTimeEnd = pChanged.ValueDateTime;

                        // Both loaders take the end time first and the begin time second.
                        LoadLoggedData(loadLoggingTimeEnd, loadLoggingTimeBegin);
                        LoadFastData(loadLoggingTimeEnd, loadLoggingTimeBegin);

                        // The End value is cleared after use, so each write of End acts as a
                        // single load request. An Undefined change on this parameter does nothing
                        // here.
                        pChanged.Undefined = true;
                        break;
                    }
                case ParameterChange.Undefined:    // the undefined value changed
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Seeds the group entry of the newly selected result with a clone of the current Result
        /// time. A time stored for that group by an earlier frozen switch takes precedence. The
        /// Result parameter must hold a value unless such a stored time exists.
        /// </summary>
        protected void TransferCurrentLoggingTime(OutputParameterGroupIndex oldResultSelector, OutputParameterGroupIndex resultSelector)
        {
                // transfer the CurrentLoggingTime to the group entry of the selected result
                IParameterArray pCurrentLoggingTimeGroup = setupParameters["CurrentLoggingTime-Group"] as IParameterArray;
                var pCurrentLoggingTime = setupParameters["CurrentLoggingTime-Result"];
                var storeDateTime = (DateTimeZone) pCurrentLoggingTime.Value;
                // A stored entry exists only for a group that was left while frozen; see the end
                // of ResultSelector_AfterChange.
                if (currentLoggingTimeStored[(int) resultSelector] != null)
                {
                    storeDateTime = currentLoggingTimeStored[(int) resultSelector];
                }
                // A clone is written so the group entry and the Result or stored value never share
                // one object.
                pCurrentLoggingTimeGroup[(int) resultSelector].Value = storeDateTime.Clone();
        }


        /// <summary>
        /// Switches the result group shown in the "-Result" parameters. It moves the current time
        /// and logging period into the Result parameters, moves the group event handler to the new
        /// group's entries and refreshes every array output. In freeze mode it stores the time of
        /// the group being left, so returning to it restores the same position.
        /// </summary>
        protected virtual void ResultSelector_AfterChange(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Source:     // the value changed
                    {
                        // This flag stops CurrentLoggingTimeResult_AfterChange from erasing
                        // currentLoggingTimeStored when the Result time is written further down
                        // during this switch.
                        resultSelectorChanging = true;

                        DateTimeZone storeCurrentLoggingTime = null;

                        OutputParameterGroupIndex resultSelectorPrior = resultSelector;
                        resultSelector = (OutputParameterGroupIndex)pChanged.Value;

                        TransferCurrentLoggingTime(resultSelectorPrior, resultSelector);
                        IParameterArray pCurrentLoggingTimeGroup = (IParameterArray)setupParameters["CurrentLoggingTime-Group"];
                        // When live, the selected group's entry is reset to its start time.
                        // Logging and FastLogging use it only if their profile has entries,
                        // otherwise the transferred time stays.
                        if (!freezeMode)
                        {
                            IParameter pCurrentLoggingTime = pCurrentLoggingTimeGroup[(int)resultSelector];
                            DateTimeZone dateTimeZone = null;

                            // get the DateTime Value from the correct output and select the correct result.
                            IParameterArray pStartDateTimeGroup = (IParameterArray)outputParameters["StartDateTime-Group"];
                            IParameter pStartDateTime = pStartDateTimeGroup[(int)resultSelector];
                            IParameterTimeHistory pStartDateTimeProfile = pStartDateTime as IParameterTimeHistory;
                            // The cast to IParameterTimeHistory is used only for Logging and
                            // FastLogging, so those group entries must be time-history parameters.
                            switch (resultSelector)
                            {
                                case OutputParameterGroupIndex.LiveOrCurrent:
                                    dateTimeZone = (DateTimeZone)pStartDateTime.Value; // "StartDateTime" - parameter
                                    break;
                                case OutputParameterGroupIndex.Logging:
                                    if (pStartDateTimeProfile.NumberEntries > 0)
                                        dateTimeZone = (DateTimeZone)pStartDateTimeProfile.Value; // "StartDateTime" - parameter
                                    break;
                                case OutputParameterGroupIndex.FastLogging:
                                    if (pStartDateTimeProfile.NumberEntries > 0)
                                        dateTimeZone = (DateTimeZone)pStartDateTimeProfile.Value; // "StartDateTime" - parameter
                                    break;
                            }

                            // to avoid the adjust to be not done we set the same value again.
                            if (dateTimeZone!=null)
                                pCurrentLoggingTime.Value = dateTimeZone;
                        }
                        else
                        {
                            // take a copy from the actual value in the setup parameter before setting the other to prevent the Result being overwritten at the end.
                            storeCurrentLoggingTime = (DateTimeZone) ((DateTimeZone) setupParameters["CurrentLoggingTime-Result"].Value).Clone();
                        }

                        // transfer 'Result' - Value to 'Current' parameter
                        IParameter pCurrentLoggingTimeResult = setupParameters["CurrentLoggingTime-Result"];
                        // Writing the Result time here goes through
                        // CurrentLoggingTimeResult_AfterChange, with resultSelector already
                        // holding the new group.
                        pCurrentLoggingTimeResult.Value = pCurrentLoggingTimeGroup[(int)resultSelector].Value;

                        // transfer 'Result' - Value to 'Current' parameter
                        IParameterArray pLoggingPeriodTimeSpanGroup = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                        IParameter pLoggingPeriodTimeSpanResult = setupParameters["LoggingPeriodTimespan-Result"];
                        // The logging period of the selected group is mirrored into its Result
                        // parameter the same way as the time.
                        pLoggingPeriodTimeSpanResult.Value = pLoggingPeriodTimeSpanGroup[(int)resultSelector].Value;

                        // register after change events for selected 'Result'
                        int oupSize = outputParameters.Count;
                        int selectedRecord = -1;
                        // Shared selectedRecord starts at -1, as in the refresh loop of
                        // CurrentLoggingTimeResult_AfterChange.
                        for (int i = 0; i < oupSize; ++i)
                        {
                            IParameterArray pOutParam = outputParameters[i] as IParameterArray;
                            if (pOutParam != null)
                            {
                                IParameter ppResult = ((UserObject)pOutParam.UserObject).ResultParameter;

                                // The group handler is moved only for outputs whose Result
                                // parameter has subscribers. It is removed from the prior group's
                                // entry and added to the new one, except for LiveOrCurrent, which
                                // gets no group handler.
                                if ((ppResult != null) && (ppResult.NumberAfterChangeEventHandlers > 0))
                                {
                                    // unregister after change event for prior 'Result'
                                    IParameter pResultPrior = pOutParam[(int)resultSelectorPrior];
                                    if (pResultPrior != null)
                                        pResultPrior.AfterChange -= groupEventHandler;
                                    if (resultSelector != OutputParameterGroupIndex.LiveOrCurrent)
                                    {
                                        // register after change event for selected 'Result'
                                        IParameter pResult = pOutParam[(int)resultSelector];
                                        if (pResult != null)
                                            pResult.AfterChange += groupEventHandler;
                                    }
                                }
                                // Runs for every array output, including those without
                                // subscribers, so all Result values and descriptors match the new
                                // group.
                                UpdateResultParameter(resultSelector, pOutParam, ParameterChange.Source, null,
                                                      ref selectedRecord);
                                UpdateResultParameterDescriptors(resultSelector, pOutParam);
                            }
                        }

                        // Cleared before the stored time is saved, so the next frozen time change
                        // may clear currentLoggingTimeStored again.
                        resultSelectorChanging = false;

                        // store the CurrentLoggingTime for the resultSelectorPrior
                        currentLoggingTimeStored[(int) resultSelectorPrior] = storeCurrentLoggingTime;
                        
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        // An undefined selector falls back to the Logging group, with none of the
                        // transfers above.
                        resultSelector = OutputParameterGroupIndex.Logging;
                        break;
                    }

            }
        }

        /// <summary>
        /// Keeps the total logging timespan at least as long as the logged period and sends it to
        /// the frontend as the preset time. For example, a total of 30 s with a period of 60 s is
        /// raised to 60 s.
        /// </summary>
        protected virtual void TotalLoggingTimespanAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is connected parameter, value of array window width and window pos changed, no value set
                    {
                        IParameter pLoggingPeriodTimeSpanLogged = setupParameters["LoggingPeriodTimespan-Logged"];
                        // Both sides are compared as truncated whole seconds, so sub-second
                        // differences never trigger the raise.
                        if ((int)pChanged.ValueTimeSpan.TotalSeconds < (int)pLoggingPeriodTimeSpanLogged.ValueTimeSpan.TotalSeconds)
                        {
                            pChanged.ValueTimeSpan = pLoggingPeriodTimeSpanLogged.ValueTimeSpan;
                        }

                        if (frontend != null)
                        {
                            // preset time is always in Second mode
                            frontend.PresetTime = (int)pChanged.ValueTimeSpan.TotalSeconds;
                        }

                        // Runs after the possible correction, so follow-up actions see the clamped
                        // total.
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Applies a new logged period. It raises the total timespan if needed, sends the log rate
        /// and resizes the logging and fast-logging recordings under their buffer locks. It also
        /// updates the Result period, resets every marker history and updates loggedDataAdmin's
        /// capacity time.
        /// </summary>
        protected virtual void LoggingPeriodTimespanLoggedAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is connected parameter, value of array window width and window pos changed, no value set
                    {
                        TimeSpan loggingPeriodLoggedTimeSpan = pChanged.ValueTimeSpan;

                        IParameter pTotalLoggingTimespan = setupParameters["TotalLoggingTimespan"];
                        // The counterpart of the check in TotalLoggingTimespanAfterChangeHandler;
                        // together they keep total >= period in whole seconds.
                        if ((int)loggingPeriodLoggedTimeSpan.TotalSeconds > (int)pTotalLoggingTimespan.ValueTimeSpan.TotalSeconds)
                        {
                            pTotalLoggingTimespan.ValueTimeSpan = loggingPeriodLoggedTimeSpan;
                        }

                        // LoggingPeriodTimespan-Logged -> calculated LAN bytes
                        IParameterArray pLoggingPeriodTimeSpan = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;

                        if (loggingDisplayBuffer != null)
                        {
                            // Both the log rate and the buffer period are read from the Logging
                            // group entry, not from the changed parameter. The group is expected
                            // to hold the same value by now. The log rate is sent only when
                            // frontend exists.
                            if (frontend != null)
                                frontend.LogRate = (long)pLoggingPeriodTimeSpan[(int)OutputParameterGroupIndex.Logging].ValueTimeSpan.TotalSeconds;
                            // The lock is taken only when the buffer exists, and the matching
                            // Leave below uses the same null test, so the pair stays balanced.
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                            loggingDisplayBuffer.ProfilePeriodTime(pLoggingPeriodTimeSpan[(int)OutputParameterGroupIndex.Logging].ValueTimeSpan);
                        }

                        loggingRecordingSize = ProfilePeriodTime(loggingMeasurementOutputs, pLoggingPeriodTimeSpan[(int)OutputParameterGroupIndex.Logging].ValueTimeSpan);
                        // in case of changes to 'LoggingSelector-Logged' by auto generated statistics setup
                        // the statistics output data type will be changed as well
                        IParameter pStatisticsBase = setupParameters["StatisticsBase"];   // read-only
                        StatisticsBase statisticsBase = (StatisticsBase)(object)pStatisticsBase.Value;
                        // The size from SetStatisticsDataType replaces the one from
                        // ProfilePeriodTime just above, so it is the size kept for the logging
                        // recording.
                        loggingRecordingSize = SetStatisticsDataType(loggingMeasurementOutputs, statisticsBase,
                                                                     pLoggingPeriodTimeSpan[(int) OutputParameterGroupIndex.Logging].ValueTimeSpan);

                        if (loggingDisplayBuffer != null)
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();

                        // Fast logging is resized with the FastLogging group's period, not with
                        // the changed logged period.
                        if (fastLoggingDisplayBuffer != null)
                            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        fastLoggingRecordingSize = ProfilePeriodTime(fastLoggingMeasurementOutputs, pLoggingPeriodTimeSpan[(int)OutputParameterGroupIndex.FastLogging].ValueTimeSpan);
                        if (fastLoggingDisplayBuffer != null)
                        {
                            fastLoggingDisplayBuffer.ProfilePeriodTime(pLoggingPeriodTimeSpan[(int)OutputParameterGroupIndex.FastLogging].ValueTimeSpan);
                            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        }

                        // transfer 'Result' - Value to 'Current' parameter
                        if (resultSelector == OutputParameterGroupIndex.Logging)
                        {
                            // Only the Logging group's Result follows this handler; other selected
                            // groups keep their own period.
                            setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = loggingPeriodLoggedTimeSpan;
                        }


                        // do set capacity time to 100 times logging period time
                        TimeSpan capacityTimeLoggingPeriod = new TimeSpan(100 * loggingPeriodLoggedTimeSpan.Ticks);
                        // Each marker history keeps 100 logging periods, e.g. a 1 s period gives
                        // 100 s of capacity. Clear discards the markers recorded under the old
                        // period.
                        int size = LoggingSLMModel.NbrMarkerDescriptions;
                        for (int i = 0; i < size; i++)
                        {
                            IParameterTimeHistory paramMarker =
                                (IParameterTimeHistory)outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name];
                            paramMarker.Clear();
                            paramMarker.Period = loggingPeriodLoggedTimeSpan;
                            paramMarker.CapacityTime = capacityTimeLoggingPeriod;
                        }
                        // do set capacity time in logged data administration
                        loggedDataAdmin.UpdateCapacityTime(OutputParameterGroupIndex.Logging);

                        // Capacity and sizes are settled before the follow-up actions and the
                        // setup-changed mark.
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Forwards the clock-synchronisation flag to the frontend when one exists, then marks the
        /// setup changed in every case.
        /// </summary>
        protected virtual void SyncLoggingPeriodsWithClockAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is connected parameter, value of array window width and window pos changed, no value set
                    {
                        if (frontend != null)
                        {
                            // The flag is read as a boolean; without a frontend it is not sent at
                            // all, and the next frontend sees it only if it is sent again.
                            frontend.SyncLoggingPeriodsWithClock = pChanged.ValueBoolean;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns saving of the "LAN-Profile" output on or off to match the boolean value, and
        /// stores the resulting logging recording size.
        /// </summary>
        protected virtual void FullStatisticsLoggedAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is connected parameter, value of array window width and window pos changed, no value set
                    {
                        if (loggingDisplayBuffer != null)
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        // SaveParameter returns the new recording size, so loggingRecordingSize
                        // always reflects the last save setting changed.
                        loggingRecordingSize = SaveParameter(loggingMeasurementOutputs, "LAN-Profile", pChanged.ValueBoolean);
                        if (loggingDisplayBuffer != null)
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();

                        ActionsAfterChange();
                        
                        
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the Enabled flag of one named setup parameter; the name must exist in
        /// setupParameters.
        /// </summary>
        protected void SetParameterEnabled(string parameterName, bool enabled)
        {

            IParameter pBroadbandLoggingParameter = setupParameters[parameterName];
            pBroadbandLoggingParameter.Enabled = enabled;

        }

        /// <summary>
        /// Turns saving on or off for the logging output named by a setup parameter's string value
        /// and updates the logging recording size. A parameter with an empty string is skipped.
        /// </summary>
        protected void SetParameterSaveEnabled(string parameterName, bool enabled)
        {
            IParameter pBroadbandLoggingParameter = setupParameters[parameterName];
            // The name is read from the parameter's value, not from parameterName, so the target
            // output changes with the user's selection.
            if (pBroadbandLoggingParameter.ValueString != "")
            {
                if (loggingDisplayBuffer != null)
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                loggingRecordingSize = SaveParameter(loggingMeasurementOutputs, pBroadbandLoggingParameter.ValueString, enabled);
                if (loggingDisplayBuffer != null)
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            }
        }


        /// <summary>
        /// Switches broadband logging between the standard set of parameters and ten individually
        /// chosen ones. It updates which selector parameters are editable and which outputs are
        /// saved. Selector values other than the two handled cases change nothing but still mark
        /// the setup changed.
        /// </summary>
        protected virtual void BroadbandLoggingSelectorAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter pChanged = sender as IParameter;
            if (pChanged == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Object:            // the parameter object changed
                case ParameterChange.Source:            // value changed, source is connect parameter, value of array window width and window pos changed, no value set
                    {
                        // Init is forced to true while the ten parameters are edited and restored
                        // afterwards.
                        bool oldInit = base.Init;
                        Init = true;
                        switch ((ParametersToLog)pChanged.Value)
                        {
                            case ParametersToLog.StandardSetup:
                                {

                                    // In the standard setup the ten individual selectors are
                                    // disabled before all broadband parameters are saved.
                                    SetParameterEnabled("BroadbandLoggingParameter1", false);
                                    SetParameterEnabled("BroadbandLoggingParameter2", false);
                                    SetParameterEnabled("BroadbandLoggingParameter3", false);
                                    SetParameterEnabled("BroadbandLoggingParameter4", false);
                                    SetParameterEnabled("BroadbandLoggingParameter5", false);
                                    SetParameterEnabled("BroadbandLoggingParameter6", false);
                                    SetParameterEnabled("BroadbandLoggingParameter7", false);
                                    SetParameterEnabled("BroadbandLoggingParameter8", false);
                                    SetParameterEnabled("BroadbandLoggingParameter9", false);
                                    SetParameterEnabled("BroadbandLoggingParameter10", false);

                                     if (loggingDisplayBuffer != null)
                                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();

                                    // true saves every broadband parameter, and the returned
                                    // recording size replaces the stored one.
                                    loggingRecordingSize = SaveAllBroadbandParameters(loggingMeasurementOutputs, true);
                                     if (loggingDisplayBuffer != null)
                                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                    break;
                                }
                            case ParametersToLog.IndividualSetup:
                                {
                                    if (loggingDisplayBuffer != null)
                                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                    // Saving of all broadband parameters is first turned off, then
                                    // turned back on below only for the outputs named by the ten
                                    // selectors.
                                    loggingRecordingSize = SaveAllBroadbandParameters(loggingMeasurementOutputs, false);
                                    if (loggingDisplayBuffer != null)
                                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();

                                    SetParameterEnabled("BroadbandLoggingParameter1", true);
                                    SetParameterEnabled("BroadbandLoggingParameter2", true);
                                    SetParameterEnabled("BroadbandLoggingParameter3", true);
                                    SetParameterEnabled("BroadbandLoggingParameter4", true);
                                    SetParameterEnabled("BroadbandLoggingParameter5", true);
                                    SetParameterEnabled("BroadbandLoggingParameter6", true);
                                    SetParameterEnabled("BroadbandLoggingParameter7", true);
                                    SetParameterEnabled("BroadbandLoggingParameter8", true);
                                    SetParameterEnabled("BroadbandLoggingParameter9", true);
                                    SetParameterEnabled("BroadbandLoggingParameter10", true);

                                    // Each selector with a non-empty name re-enables saving of
                                    // that output, and each call updates loggingRecordingSize.
                                    SetParameterSaveEnabled("BroadbandLoggingParameter1", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter2", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter3", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter4", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter5", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter6", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter7", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter8", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter9", true);
                                    SetParameterSaveEnabled("BroadbandLoggingParameter10", true);
                                    break;
                                }
                        }

                        // Restores the Init value read before the switch.
                        Init = oldInit;

                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.Undefined:        // the undefined value changed
                    {
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        #endregion

        #endregion

    } // class

} // namespace
