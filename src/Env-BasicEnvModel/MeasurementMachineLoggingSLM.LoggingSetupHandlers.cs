/*
 * Handles after-change events of the SLM logging setup parameters. It pushes each new value into
 * the frontend settings, the logging and fast-logging measurement output sets, their display
 * buffers, the marker time histories and the current marker file. Each handler casts the sender
 * and returns early if that fails, then acts on the value; a ValueDomain change only reports the
 * setup as changed. Most value paths end with ActionsAfterChange followed by
 * SetupParameterChanged(true), while marker-name and pre-marker changes use
 * SetupParameterNotCriticalChanged. Whenever outputs that a display buffer reads are reshaped,
 * that buffer's CriticalSectionUpdateParameters is entered before and left after the change, if
 * the buffer exists.
 */
using System;
using PRIROLOR;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class implementing SLM measurement point specific features for Logging mode. 
    /// </summary>
	internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
    {
        /// <summary>
        /// Reacts to the result selector switching between the Total, Logged and Fast result
        /// groups. It moves the current logging time to a matching instant and copies that group's
        /// logging period into LoggingPeriodTimespan-Result. The way the new time is found depends
        /// on freezeMode: live it comes from the group's start time output, frozen it comes from
        /// the loaded times kept in fields.
        /// </summary>
        protected virtual void ResultSelector_AfterChange(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
                return;

            // Only Value and ValueDomain are handled here; unlike the other setup handlers in this
            // file, a Defaulted change is ignored.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // The flag stays true, and is mirrored in its setup parameter, until the
                        // end of the Value case, so every CurrentLoggingTime-Set and
                        // LoggingPeriodTimespan-Result write below happens while it is set.
                        settingResultSelector = true;
                        setupParameters["SettingResultSelector"].ValueBoolean = settingResultSelector;

                        DateTimeZone newDateTimeZone = null;
                        // The previous selector is kept because in freeze mode the new time
                        // depends on the group being left as well as the one being entered.
                        OutputParameterGroupIndex oldResultSelector = resultSelector;

                        // The parameter value is cast straight to the enum, and its integer value
                        // is then used as the index into StartDateTime-Group and
                        // LoggingPeriodTimespan-Group.
                        resultSelector = (OutputParameterGroupIndex)parameter.Value;
                        if (freezeMode == false)
                        { // Set the StartTime = CurrentTime = the StartTime of the result. 
                            // The group entry at the selector's index is taken as the start
                            // parameter; for Logged and Fast it must also be an
                            // IParameterTimeHistory, because its NumberEntries is read.
                            IParameterArray parameterGroup = (IParameterArray)outputParameters["StartDateTime-Group"];
                            IParameter startParameter = parameterGroup[(int)resultSelector];
                            IParameterTimeHistory startParameterTimeHistory = startParameter as IParameterTimeHistory;

                            switch (resultSelector)
                            {
                                // Total takes the start parameter's plain value without any entry
                                // check.
                                case OutputParameterGroupIndex.Total:
                                    newDateTimeZone = (DateTimeZone)startParameter.Value;
                                    break;

                                // Logged and Fast read the time history's Value only when it holds
                                // at least one entry; with an empty history newDateTimeZone stays
                                // null.
                                case OutputParameterGroupIndex.Logged:
                                    if (startParameterTimeHistory.NumberEntries > 0)
                                    {
                                        newDateTimeZone = (DateTimeZone)startParameterTimeHistory.Value;
                                    }
                                    break;
                                case OutputParameterGroupIndex.Fast:
                                    if (startParameterTimeHistory.NumberEntries > 0)
                                    {
                                        newDateTimeZone = (DateTimeZone)startParameterTimeHistory.Value;
                                    }
                                    break;
                            }
                            // Only a found start time is written, so with an empty Logged or Fast
                            // history CurrentLoggingTime-Set keeps its previous value.
                            if (newDateTimeZone != null)
                            {
                                setupParameters["CurrentLoggingTime-Set"].Value = newDateTimeZone;
                            }
                        }
                        else
                        {
                            // In freeze mode a null currentLoggingTime is replaced by a
                            // DateTimeZone at DateTime.MinValue before the branches run.
                            if (currentLoggingTime == null)
                            {
                                currentLoggingTime = new DateTimeZone(DateTime.MinValue);
                            }

                            // Leaving Total: entering Logged restores loadCurrentLoggingTime and
                            // entering Fast restores loadCurrentFastLoggingTime; choosing Total
                            // again writes no time.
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
                            }
                            else
                            {
                                // Leaving Logged or Fast for Total jumps to the value of the
                                // StartDateTime output rather than a loaded time.
                                if (resultSelector == OutputParameterGroupIndex.Total)
                                {
                                    setupParameters["CurrentLoggingTime-Set"].Value = outputParameters["StartDateTime"].Value;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    // Choosing Logged uses the fast current time with its
                                    // millisecond component subtracted, e.g. 12:00:05.730 becomes
                                    // 12:00:05.000, so the time falls back to the start of its
                                    // second.
                                    DateTime loadCurrentFastLoggingTimeAdjusted = loadCurrentFastLoggingTime - new TimeSpan(loadCurrentFastLoggingTime.Millisecond * TimeSpan.TicksPerMillisecond);
                                    // The loaded begin and end of the logged range are written
                                    // before the current time, so the time is set only after the
                                    // new range is in place.
                                    setupParameters["LoadLoggingTimeBegin"].Value = loadLoggingTimeBegin;
                                    setupParameters["LoadLoggingTimeEnd"].Value = loadLoggingTimeEnd;
                                    setupParameters["CurrentLoggingTime-Set"].Value = loadCurrentFastLoggingTimeAdjusted;
                                }
                                else if (resultSelector == OutputParameterGroupIndex.Fast)
                                {
                                    DateTime value;
                                    // Choosing Fast starts from the loaded logged time when
                                    // currentFastLoggingTimeDirty is set and from the loaded fast
                                    // time otherwise; the flag is cleared either way, so the
                                    // logged time is used once per raising of the flag.
                                    if (currentFastLoggingTimeDirty)
                                    {
                                        value = loadCurrentLoggingTime;
                                    }
                                    else
                                    {
                                        value = loadCurrentFastLoggingTime;
                                    }
                                    currentFastLoggingTimeDirty = false;
                                    // As in the Logged branch, the fast range bounds are written
                                    // before the current time.
                                    setupParameters["LoadLoggingTimeBegin"].Value = loadFastLoggingTimeBegin;
                                    setupParameters["LoadLoggingTimeEnd"].Value = loadFastLoggingTimeEnd;
                                    setupParameters["CurrentLoggingTime-Set"].Value = value;
                                }
                            }
                        }

                        // Whichever branch ran, the result period is copied from the
                        // LoggingPeriodTimespan-Group entry at the selector's index, so the shown
                        // period follows the selected group.
                        IParameterArray parameterGroupLoggingPeriod = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                        IParameter loggingPeriodResult = setupParameters["LoggingPeriodTimespan-Result"];

                        loggingPeriodResult.Value = parameterGroupLoggingPeriod[(int)resultSelector].Value;

                        // Clearing the flag here ends the span in which the time and period writes
                        // above were made.
                        settingResultSelector = false;
                        setupParameters["SettingResultSelector"].ValueBoolean = settingResultSelector;
                    }
                    break;

                case ParameterChange.ValueDomain:
                    {
                        // A domain change does not read the parameter; the field is reset to
                        // Logged without touching the current time or the result period.
                        resultSelector = OutputParameterGroupIndex.Logged;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handle period time change in SLM mode
        /// </summary>
        protected virtual void TotalLoggingTimespanAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;

            if (newParameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // The total logging time is kept at least as long as the logged logging
                        // period, e.g. a new total of 30 s with a 60 s period is raised to 60 s.
                        IParameter totalLoggingParameter = setupParameters["LoggingPeriodTimespan-Logged"];
                        TimeSpan newTotalLoggingTimeSpan = newParameter.ValueTimeSpan;

                        // Both sides are truncated to whole seconds before comparing, so 59.9 s
                        // against 60 s is raised, while 60.5 s against 60 s counts as equal and
                        // stays.
                        if ((int)newTotalLoggingTimeSpan.TotalSeconds < (int)totalLoggingParameter.ValueTimeSpan.TotalSeconds)
                        {
                            // The correction is written to the sender itself, and the preset time
                            // below is read from it afterwards, so the frontend gets the corrected
                            // value.
                            newParameter.ValueTimeSpan = totalLoggingParameter.ValueTimeSpan;
                        }
                        if (measurementsSupported == true)
                        {
                            // The frontend preset time is set in whole seconds, truncated, and
                            // only when measurements are supported; the setup is reported as
                            // changed either way.
                            frontend.Settings.PresetTime = (int)newParameter.ValueTimeSpan.TotalSeconds;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Passes the new trend period count to the LAeq trend logging averager as a 16-bit value
        /// when measurements are supported, then reports the setup change.
        /// </summary>
        protected virtual void LAeqTrendPeriodsAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;

            if (newParameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        if (measurementsSupported == true)
                        {
                            lAeqAveragerTrendLogging.TrendPeriods = newParameter.ValueInt16;
                        }

                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies a new logged logging period. It keeps the total logging time at least as long,
        /// pushes the periods to the frontend log rate and to the logging and fast-logging outputs
        /// and buffers, updates the result period while Logged is selected, and resets every marker
        /// time history to the new period.
        /// </summary>
        protected virtual void LoggingPeriodTimespanLoggedAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    TimeSpan newLoggingTimeSpan = newParameter.ValueTimeSpan;
                    // Make sure Total logging time >= logging period
                    IParameter totalLoggingParameter = setupParameters["TotalLoggingTimespan"];
                    // Mirror of the check in TotalLoggingTimespanAfterChangeHandler, but here the
                    // total is raised to the period, e.g. a 2 h period with a 1 h total lifts the
                    // total to 2 h; seconds are compared truncated.
                    if ((int)newLoggingTimeSpan.TotalSeconds > (int)totalLoggingParameter.ValueTimeSpan.TotalSeconds)
                    {
                        totalLoggingParameter.ValueTimeSpan = newLoggingTimeSpan;
                    }

                    // The values pushed to the outputs below come from this group, entry 1 for the
                    // logging outputs and entry 2 for the fast-logging outputs, not from
                    // newLoggingTimeSpan.
                    IParameterArray parameterGroupLoggingPeriod = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                    // The frontend log rate is written only when the logging display buffer
                    // exists, as whole seconds from group entry 1, and the frontend settings are
                    // cast to SettingsLogging for it.
                    if (loggingDisplayBuffer != null)
                    {
                        ((SettingsLogging)frontend.Settings).LogRate = (long)parameterGroupLoggingPeriod[1].ValueTimeSpan.TotalSeconds;
                        // The section is entered before ProfilePeriodTime and
                        // SetStatisticsDataType reshape the logging outputs and left only after
                        // both, so the two changes happen inside one section.
                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        loggingDisplayBuffer.ProfilePeriodTime(parameterGroupLoggingPeriod[1].ValueTimeSpan);
                    }
                    // loggingRecordingSize is assigned twice; the value that remains comes from
                    // SetStatisticsDataType, which also takes the current StatisticsBase setup
                    // value.
                    loggingRecordingSize = this.ProfilePeriodTime(loggingMeasurementOutputs, parameterGroupLoggingPeriod[1].ValueTimeSpan);

                    StatisticsBase tmpStatisticsBase = (StatisticsBase)(setupParameters["StatisticsBase"].Value);
                    loggingRecordingSize = this.SetStatisticsDataType(loggingMeasurementOutputs, tmpStatisticsBase, parameterGroupLoggingPeriod[1].ValueTimeSpan);

                    if (loggingDisplayBuffer != null)
                    {
                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    }

                    // The fast-logging outputs get the same treatment under their own buffer's
                    // section with group entry 2; ProfilePeriodTime on the outputs runs even when
                    // no fast buffer exists.
                    if (fastLoggingDisplayBuffer != null)
                    {
                        fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                    }
                    fastLoggingRecordingSize = this.ProfilePeriodTime(fastLoggingMeasurementOutputs, parameterGroupLoggingPeriod[2].ValueTimeSpan);
                    if (fastLoggingDisplayBuffer != null)
                    {
                        fastLoggingDisplayBuffer.ProfilePeriodTime(parameterGroupLoggingPeriod[2].ValueTimeSpan);
                        fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    }

                    // The shown result period follows this change only while Logged is the
                    // selected group.
                    if (resultSelector == OutputParameterGroupIndex.Logged)
                    {
                        setupParameters["LoggingPeriodTimespan-Result"].ValueTimeSpan = newLoggingTimeSpan;
                    }

                    // Each marker time history is cleared, given the new period and a capacity
                    // time of 100 periods, e.g. a 10 s period gives 1000 s; clearing comes first,
                    // so no entries remain under the old period.
                    TimeSpan capacityTime = new TimeSpan(100L * newLoggingTimeSpan.Ticks);
                    int numberOfMarkerDescriptions, i;
                    for (numberOfMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions, i = 0; i < numberOfMarkerDescriptions; ++i)
                    {
                        IParameterTimeHistory marker = (IParameterTimeHistory)outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name];
                        marker.Clear();
                        marker.Period = newLoggingTimeSpan;
                        marker.CapacityTime = capacityTime;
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
        /// Passes the clock synchronisation flag to the logging frontend settings when measurements
        /// are supported, then reports the setup change.
        /// </summary>
        protected virtual void SyncLoggingPeriodsWithClockAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        ((SettingsLogging)frontend.Settings).SyncLoggingPeriodsWithClock = newParameter.ValueBoolean;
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
        /// Turns saving of the LAN-Profile output in the logging outputs on or off with the
        /// parameter's boolean, inside the logging buffer's section, and keeps the resulting
        /// recording size.
        /// </summary>
        protected virtual void FullStatisticsLoggedAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (loggingDisplayBuffer != null)
                    {
                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                    }

                    loggingRecordingSize = SaveParameter(loggingMeasurementOutputs, "LAN-Profile", newParameter.ValueBoolean);

                    if (loggingDisplayBuffer != null)
                    {
                        loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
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
        /// Looks the name up in setupParameters and sets only its Enabled flag; no output saving is
        /// changed.
        /// </summary>
        protected void SetParameterEnabled(string parameterName, bool enabled)
        {
            IParameter setupParameter = setupParameters[parameterName];
            setupParameter.Enabled = enabled;
        }

        /// <summary>
        /// Takes the setup parameter's string value as the name of a logging output and sets that
        /// output's saving inside the logging buffer's section. A parameter whose string is empty
        /// is skipped and leaves loggingRecordingSize unchanged.
        /// </summary>
        protected void SetParameterSaveEnabled(string parameterName, bool enabled)
        {
            IParameter setupParameter = setupParameters[parameterName];
            if (setupParameter.ValueString != String.Empty)
            {
                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                }

                loggingRecordingSize = SaveParameter(loggingMeasurementOutputs, setupParameter.ValueString, enabled);

                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
        }

        /// <summary>
        /// Switches broadband logging between All and Selected. All disables the ten parameter
        /// selectors and saves every broadband output; Selected first applies
        /// SaveAllBroadbandParameters with false, then enables the ten selectors and saves the
        /// outputs they name.
        /// </summary>
        protected virtual void BroadbandLoggingSelectorAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // The earlier Init value is saved and restored after the switch, so the
                        // enable and save calls run with Init set and the handler leaves Init as
                        // it found it.
                        bool init = Init;
                        Init = true;

                        // A ParametersToLog value other than All or Selected matches no case; then
                        // only the Init restore and the change reports run.
                        switch ((ParametersToLog)newParameter.Value)
                        {
                            case ParametersToLog.All:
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
                                {
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                }
                                loggingRecordingSize = SaveAllBroadbandParameters(loggingMeasurementOutputs, true);
                                if (loggingDisplayBuffer != null)
                                {
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                }
                                break;

                            case ParametersToLog.Selected:
                                if (loggingDisplayBuffer != null)
                                {
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                                }
                                // SaveAllBroadbandParameters with false runs before the
                                // per-selector saves, so the selector saves are the last changes
                                // applied to the logging outputs.
                                loggingRecordingSize = SaveAllBroadbandParameters(loggingMeasurementOutputs, false);
                                if (loggingDisplayBuffer != null)
                                {
                                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                                }

                                // The selectors are enabled before their outputs are saved, though
                                // saving reads only each selector's string value, not its Enabled
                                // flag.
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

                        Init = init;

                        ActionsAfterChange();
                        SetupParameterChanged(true);
                    }
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Re-applies the ten broadband selections when one of them changes, but only while
        /// BroadbandLoggingSelector is Selected; under All the logging outputs stay as they are and
        /// only the change reports run.
        /// </summary>
        protected virtual void BroadbandLoggingParametersAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if ((ParametersToLog)setupParameters["BroadbandLoggingSelector"].Value == ParametersToLog.Selected)
                    {
                        if (loggingDisplayBuffer != null)
                        {
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                        }

                        loggingRecordingSize = SaveAllBroadbandParameters(loggingMeasurementOutputs, false);

                        if (loggingDisplayBuffer != null)
                        {
                            loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                        }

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
        /// Maps one of three fast-logging setup flags to its 100 ms output and saves or drops that
        /// output by the flag's boolean, inside the fast buffer's section. The name is looked up in
        /// setupParameters before the checks; an unmatched name enters and leaves the section but
        /// changes nothing.
        /// </summary>
        protected void SetFastParameterSaveEnable(String parameterName)
        {
            IParameter setupParameter = setupParameters[parameterName];

            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }

            if (parameterName == "Leq100msLogged")
            {
                fastLoggingRecordingSize = this.SaveParameter(fastLoggingMeasurementOutputs, "LAeq100ms", setupParameter.ValueBoolean);
            }
            if (parameterName == "Inst100msLoggedFast")
            {
                fastLoggingRecordingSize = this.SaveParameter(fastLoggingMeasurementOutputs, "LAF100ms", setupParameter.ValueBoolean);
            }
            if (parameterName == "Inst100msLoggedSlow")
            {
                fastLoggingRecordingSize = this.SaveParameter(fastLoggingMeasurementOutputs, "LAS100ms", setupParameter.ValueBoolean);
            }

            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            }
        }

        /// <summary>
        /// All three fast flags are re-applied whatever parameter changed, so each 100 ms output
        /// ends up matching its current flag.
        /// </summary>
        protected virtual void FastLoggedParameterAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    SetFastParameterSaveEnable("Leq100msLogged");
                    SetFastParameterSaveEnable("Inst100msLoggedFast");
                    SetFastParameterSaveEnable("Inst100msLoggedSlow");

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Renames a marker. The new text becomes the local name of the marker's time history, its
        /// entry in descriptors and its descriptor name in the current marker file. A setup name
        /// with no marker description throws InvalidOperationException.
        /// </summary>
        protected virtual void MarkerNamesAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Defaulted:
                case ParameterChange.Value:
                    {
                        String setupName = parameter.Name;

                        // Find a marker description
                        LoggingSLMModel.MarkerDescription markerDescription = LoggingSLMModel.MarkerDescriptionBySetupName(setupName);
                        if (markerDescription == null)
                        {
                            throw new InvalidOperationException(String.Format("MeasurementMachineLogging.MarkerNamesAfterChangeHandler - unknown marker setup name received: {0}",
                                parameter.Name));
                        }
                        int markerIndex = markerDescription.Index;
                        char[] charsToTrim = { '\0' ,' ' };
                        // Only trailing NUL and space characters are removed, e.g. a value ending
                        // in a space and a NUL loses both, while spaces inside the name stay.
                        String newLocalizedName = parameter.ValueString.TrimEnd(charsToTrim); //remove trailing whitespaces and zero terminator if currently edited.

                        // update setup name
                        IParameter timeHistoryParameter = outputParameters[markerDescription.Name];
                        timeHistoryParameter.LocalName = newLocalizedName;
                        // The marker's Index selects its slot in descriptors, while the marker
                        // file is addressed by the description's Id cast to short.
                        if (descriptors != null)
                        {
                            descriptors[markerIndex].Name = newLocalizedName;
                        }

                        //update descriptors in current marker file
                        if (markerFile[currentMarkerFile] != null)
                        {
                            markerFile[currentMarkerFile].SetDescriptorName((short)markerDescription.Id, newLocalizedName);
                            // After the rename the slot is overwritten with the marker file's own
                            // descriptor at the same index.
                            descriptors[markerIndex] = markerFile[currentMarkerFile].Descriptors[markerIndex];
                        }
                        SetupParameterNotCriticalChanged(true); // some auto naming provider could depend on changed name of the marker.
                    }
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true); // some auto naming provider could depend on changed name of the marker.
                    break;
            }
        }
        /// <summary>
        /// Stores the pre-marker time as an Int32 in preMarkerTime and, like the marker name
        /// handler, reports only a non-critical setup change.
        /// </summary>
        protected virtual void PreMarkerTimeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Defaulted:
                case ParameterChange.Value:
                    preMarkerTime = parameter.ValueInt32;
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Mirrors edits of a marker time history into the current marker file: added records
        /// become inserted entries, deleted and removed records delete entries, a move updates one
        /// entry, and EndUpdate commits the file. Nothing happens without time-history event args,
        /// without a frontend or without a current marker file; an unknown marker name throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected virtual void Marker_AfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            ParameterTimeHistoryEventArgs parameterTimeHistoryEventArgs = eventArgs as ParameterTimeHistoryEventArgs;
            if (parameterTimeHistoryEventArgs == null)
                return;

            // Sanity check
            if (frontend == null)
            {
                return;
            }

            // The marker's name selects the description whose Id tags every file entry written
            // below.
            IParameter marker = sender as IParameter;
            String markerName = marker.Name;
            LoggingSLMModel.MarkerDescription description = LoggingSLMModel.MarkerDescriptionByName(markerName);
            if (description == null)
            {
                throw new IndexOutOfRangeException(String.Format("MeasurementMachineLogging.Marker_AfterChangeHandler - no marker found for name: '{0}'",
                    markerName));
            }
            if (markerFile[currentMarkerFile] != null)
            {
                IParameterTimeHistoryMarker markerTimeHistory = marker as IParameterTimeHistoryMarker;
                // The annotation index is set again for every record in the loops: to the
                // record's annotation index, or to -1 when the record carries no annotation.
                Int32 annotationIndex = -1;

                switch (parameterTimeHistoryEventArgs.PartTimeHistory)
                {
                    case ParameterTimeHistoryChange.EndUpdate:
                        markerFile[currentMarkerFile].Commit();
                        break;
                    case ParameterTimeHistoryChange.Add:
                        // Added records are read back from the history at Index through
                        // Index+Count-1, e.g. Index 4 and Count 2 read records 4 and 5; a marker
                        // without an end time is stored with DateTime.MaxValue as its end.
                        for (int j = parameterTimeHistoryEventArgs.Count, i_Marker = 0; i_Marker < j; ++i_Marker)
                        {
                            ITimeHistoryRecordMarker record = markerTimeHistory.Values(parameterTimeHistoryEventArgs.Index + i_Marker);
                            DateTime startTime = record.ValueMarker.StartTime.DateTime;
                            DateTime endTime = record.ValueMarker.EndTime != null ? record.ValueMarker.EndTime.DateTime : DateTime.MaxValue;
                            //Find annotation
                            IPersistentDataProfileAnnotation annotation = record.UserObject as IPersistentDataProfileAnnotation;
                            annotationIndex = annotation != null ? annotation.AnnotationIndex : -1;

                            markerFile[currentMarkerFile].InsertEntry((short)description.Id, startTime, endTime, annotationIndex);
                        }
                        break;
                    case ParameterTimeHistoryChange.Delete:
                        for (int j = parameterTimeHistoryEventArgs.Count, i_Marker = 0; i_Marker < j; ++i_Marker)
                        {
                            // Deleted records come from the event's DeletedRecords, not from the
                            // history, and each is found in the file by its start time and
                            // annotation index.
                            ITimeHistoryRecord record = parameterTimeHistoryEventArgs.DeletedRecords[i_Marker];
                            DateTime startTime = record.ValueMarker.StartTime.DateTime;
                            //Find annotation
                            IPersistentDataProfileAnnotation annotation = record.UserObject as IPersistentDataProfileAnnotation;
                            annotationIndex = annotation != null ? annotation.AnnotationIndex : -1;

                            markerFile[currentMarkerFile].DeleteEntry((short)description.Id, startTime, annotationIndex);
                            //Delete Annotation from disk
                            if (annotation != null)
                            {
                                // Delete also removes the annotation's storage file and, when it
                                // has one, its thumbnail; Remove below drops the file entries but
                                // leaves these files.
                                annotation.StorageFile.Delete(false);
                                if (annotation.HasThumbnail) annotation.StorageFileThumbnail.Delete(false);
                            }

                        }
                        break;
                    case ParameterTimeHistoryChange.Move:
                        // The moved entry is found by its old start time and annotation, then
                        // rewritten with the new start and end. As in Add, a marker without an
                        // end time is written with DateTime.MaxValue as its end.
                        ITimeHistoryRecord temp = parameterTimeHistoryEventArgs.MovedRecord;
                        IPersistentDataProfileAnnotation oldAnnotation = temp.UserObject as IPersistentDataProfileAnnotation;
                        DateTime tempDateTime = temp.ValueMarker.StartTime.DateTime;
                        // annotationIndex stays -1 when the moved record has no annotation.
                        if (oldAnnotation != null)
                        {
                            annotationIndex = oldAnnotation.AnnotationIndex;
                        }
                        // The new start and end are read from the history at the event Index.
                        ITimeHistoryRecord record2 = markerTimeHistory.Values(parameterTimeHistoryEventArgs.Index);
                        IParameterMarkerData data = record2.ValueMarker;
                        DateTime startTime1 = data.StartTime.DateTime;
                        DateTime endTime1 = data.EndTime != null ? data.EndTime.DateTime : DateTime.MaxValue;
                        markerFile[currentMarkerFile].UpdateEntry((short)description.Id, tempDateTime, annotationIndex, startTime1, endTime1);
                        break;
                    // Remove finds and deletes file entries the same way as Delete, without
                    // touching annotation files.
                    case ParameterTimeHistoryChange.Remove:
                        for (int j = parameterTimeHistoryEventArgs.Count, i_Marker = 0; i_Marker < j; ++i_Marker)
                        {
                            ITimeHistoryRecord record = parameterTimeHistoryEventArgs.DeletedRecords[i_Marker];
                            DateTime startTime = record.ValueMarker.StartTime.DateTime;
                            //Find annotation
                            IPersistentDataProfileAnnotation annotation = record.UserObject as IPersistentDataProfileAnnotation;
                            annotationIndex = annotation != null ? annotation.AnnotationIndex : -1;

                            markerFile[currentMarkerFile].DeleteEntry((short)description.Id, startTime, annotationIndex);
                        }
                        break;
                }
            }
        }
        
        /// <summary>
        /// When the statistics base changes, the logging outputs' statistics data type is reset
        /// with group entry 1's period inside the logging buffer's section, and the statistics
        /// logger, if present, gets the new base within the same section.
        /// </summary>
        protected override void StatisticsBaseAfterChangeHandlerDerived(StatisticsBase statisticsBase)
        {
            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            IParameterArray parameterGroupLoggingPeriod = setupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
            loggingRecordingSize = this.SetStatisticsDataType(loggingMeasurementOutputs, statisticsBase, parameterGroupLoggingPeriod[1].ValueTimeSpan);
            if (statisticsLogging != null)
            {
                statisticsLogging.StatisticsBase = statisticsBase;
            }
            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            }
        }

        public override void UpdateFullScale(TChannels channel)
        {
            // The base class update runs first; the statistics logger's full-scale level is then
            // taken from the frontend for this channel, only when measurements are supported and
            // the model reports the channel as valid.
            base.UpdateFullScale(channel);
            if (measurementsSupported)
            {
                if (!((IModel)model).ValidChannelUsed(channel))
                {
                    return;
                }

                statisticsLogging.FullScaleLevel = frontend.Settings.GetFullScaleLevel(channel);
            }
        }

        /// <summary>
        /// Handle the change of the preset period time in Timer mode.
        /// </summary>
        protected override void PresetTimespanAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        { // Do nothing. The preset time takes no effect for logging measurement.
        }

        /// <summary>
        /// Applies a new broadband frequency weighting to the dependent setup parameters, the
        /// frontend, the logging overview and all four measurement output sets, then refreshes the
        /// LAeq,dT name.
        /// </summary>
        protected override void BroadBandFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    BroadBandFreqWeight broadBandFreqWeight = (BroadBandFreqWeight)newParameter.Value;
                    AdjustParametersToNewBBFreqWeight(broadBandFreqWeight);

                    if (measurementsSupported == true)
                    {
                        // The weighting is read back from the frontend after setting it, and that
                        // value, not the requested one, reaches the overview and the output sets;
                        // without measurement support the requested value is used.
                        frontend.Settings.BroadBandFreqWeight = broadBandFreqWeight;
                        broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                        // The recording weighting may just have moved between Z and C.
                        frontend.Settings.SoundRecordingFreqWeight = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].Value;

                        loggingOverview.FreqWeight = broadBandFreqWeight;
                    }

                    // The four output sets are updated whether or not measurements are supported.
                    DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, loggingMeasurementOutputs, broadBandFreqWeight);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastLoggingMeasurementOutputs, broadBandFreqWeight);
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);

                    // Update LAeq,dT parameter
                    LAeqdTName();

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies a new peak frequency weighting with the same read-back from the frontend as the
        /// broadband weighting, and passes the result to the slow, logging and fast output sets.
        /// </summary>
        protected override void PeakFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            IParameter newParameter = sender as IParameter;
            if (newParameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    FreqWeight peakFreqWeight = (FreqWeight)newParameter.Value;

                    if (measurementsSupported == true)
                    {
                        frontend.Settings.PeakFreqWeight = peakFreqWeight;
                        peakFreqWeight = frontend.Settings.PeakFreqWeight;
                    }

                    DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                    DisplayBufferBase.SetPeakFreqWeight(model, loggingMeasurementOutputs, peakFreqWeight);
                    DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }
    }

}
