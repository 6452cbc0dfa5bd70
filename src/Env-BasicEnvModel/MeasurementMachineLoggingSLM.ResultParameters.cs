/*
 * Reacts to parameter-change events for the logging measurement machine. Trigger and
 * sound-recording setup parameters are pushed into internalLevelTrigger and soundRecordingBlock
 * (only when measurementsSupported), and their value handlers then call ActionsAfterChange and
 * SetupParameterChanged(true). Frontend commands are fanned out to the calibration, logging,
 * measurement, watchdog and display-buffer blocks, and Reset and Start also clear local state.
 * Each group output parameter has a "-Result" parameter that mirrors the group member chosen by
 * resultSelector, or the total parameter. Adding or removing after-change handlers on that result
 * parameter sets the sources' in-use flags and loads logged or fast data.
 */
using System;
using System.Collections.Generic;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    //###################################################################################
    //  class MeasurementMachineLoggingSLM
    //###################################################################################

    internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM
    {
        /// <summary>
        /// On a value or undefined change, Off disables the six trigger setup parameters and On
        /// enables them, together with internalLevelTrigger. Any other ILTrigger value leaves them
        /// as they are but still runs the follow-up calls.
        /// </summary>
        protected void ILTriggerAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Senders that are not IParameter are ignored without error. The same guard opens each
            // handler below.
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    switch ((ILTrigger)param.Value)
                    {
                        case ILTrigger.Off:
                            setupParameters["BBParameter"].Enabled = false;
                            setupParameters["LevelSlope"].Enabled = false;
                            setupParameters["StartDuration"].Enabled = false;
                            setupParameters["StartLevel"].Enabled = false;
                            setupParameters["StopDuration"].Enabled = false;
                            setupParameters["StopLevel"].Enabled = false;
                            // The trigger block is only touched when measurements are supported,
                            // while the setup parameters' enabled state always follows the switch.
                            if (measurementsSupported)
                                internalLevelTrigger.Enabled = false;
                            break;
                        case ILTrigger.On:
                            setupParameters["BBParameter"].Enabled = true;
                            setupParameters["LevelSlope"].Enabled = true;
                            setupParameters["StartDuration"].Enabled = true;
                            setupParameters["StartLevel"].Enabled = true;
                            setupParameters["StopDuration"].Enabled = true;
                            setupParameters["StopLevel"].Enabled = true;
                            if (measurementsSupported)
                                internalLevelTrigger.Enabled = true;
                            break;
                    }


                    // Every value handler here runs ActionsAfterChange before
                    // SetupParameterChanged(true), so the applied value is in place before the
                    // setup is flagged as changed.
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                // A descriptor-only change doesn't alter the trigger setup, so it skips
                // ActionsAfterChange and only flags the setup as changed.
                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The parameter's string value is used as a key into model.OutputParameters, so the output
        /// parameter with that name becomes the trigger's source.
        /// </summary>
        protected void BBParameterAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        internalLevelTrigger.TriggerParameter = model.OutputParameters[param.ValueString];
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The start level is handed over as a double, using the parameter's ValueDouble.
        /// </summary>
        protected void StartLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        internalLevelTrigger.StartLevel = param.ValueDouble;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the start-level handler, writing the value to StopLevel instead.
        /// </summary>
        protected void StopLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        internalLevelTrigger.StopLevel = param.ValueDouble;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Acts only on time-history deletions. It does nothing without a frontend, for plain
        /// ParameterEventArgs, and for entry, time, user-object or move changes.
        /// </summary>
        private void SoundMarkerAfterChangeHandler(object sender, ParameterEventArgs eventArtgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }

            if (this.frontend == null)
            {
                return;
            }

            // The event args must be the time-history subtype to carry PartTimeHistory and
            // DeletedRecords. Other args fall through with no action.
            ParameterTimeHistoryEventArgs parameterTimeHistoryEventArgs = eventArtgs as ParameterTimeHistoryEventArgs;
            if (parameterTimeHistoryEventArgs != null)
            {

                switch (parameterTimeHistoryEventArgs.PartTimeHistory)
                {
                    case ParameterTimeHistoryChange.EntryValue:
                    case ParameterTimeHistoryChange.EntryUndefined:
                        break;
                    case ParameterTimeHistoryChange.Delete:
                        // Each deleted record gives one SoundMarkerDeleted call with its marker's
                        // start and end time. For example, three deleted records give three calls,
                        // in array order.
                        int deletedCount = parameterTimeHistoryEventArgs.DeletedRecords.Length;
                        for (int i = 0; i < deletedCount; i++)
                        {
                            DateTimeZone startTime = parameterTimeHistoryEventArgs.DeletedRecords[i].ValueMarker.StartTime;
                            DateTimeZone endTime = parameterTimeHistoryEventArgs.DeletedRecords[i].ValueMarker.EndTime;
                            this.soundRecordingBlock.SoundMarkerDeleted(startTime, endTime);
                        }
                        break;
                    case ParameterTimeHistoryChange.EntryUserObject:
                    case ParameterTimeHistoryChange.EntryTime:
                    case ParameterTimeHistoryChange.Move:
                        break;
                }
            }
        }


        /// <summary>
        /// The integer duration goes to the trigger directly. The recording block receives it as a
        /// one-element array.
        /// </summary>
        protected void StartDurationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            int[] triggerStartDuration;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        internalLevelTrigger.StartDuration = param.ValueInt32;
                        // A fresh array is built on every change, so the recording block never
                        // gets an array that this handler later changes.
                        triggerStartDuration = new int[] { param.ValueInt32 };
                        soundRecordingBlock.TriggerStartDuration = triggerStartDuration;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the start-duration handler for the stop side, writing to StopDuration and
        /// TriggerStopDuration.
        /// </summary>
        protected void StopDurationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            int[] triggerStopDuration;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        internalLevelTrigger.StopDuration = param.ValueInt32;
                        triggerStopDuration = new int[] { param.ValueInt32 };
                        soundRecordingBlock.TriggerStopDuration = triggerStopDuration;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// RisingEdge is true only for LevelSlope.Rising. Any other slope value sets it to false.
        /// </summary>
        protected void LevelSlopeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                        internalLevelTrigger.RisingEdge = ((LevelSlope)param.Value) == LevelSlope.Rising ? true : false;
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies the recording mode to soundRecordingBlock and the frontend's SoundEnable, then
        /// re-pushes the dependent time settings. This runs only when measurements are supported.
        /// </summary>
        protected override void SoundRecordingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported)
                    {
                        bool init;

                        // The current Init flag is saved and forced to true while dependent
                        // parameters are rewritten. It is restored only after
                        // soundRecordingParamEnableDisable.Update().
                        init = Init;
                        Init = true;
                        actualRecordingMode = (SoundRecordingMode)param.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;
                        // Off switches frontend sound recording off. Level, TriggerInput and every
                        // other mode, through default, switch it on.
                        switch (actualRecordingMode)
                        {
                            case SoundRecordingMode.Off:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
                                break;
                            case SoundRecordingMode.Level:
                            case SoundRecordingMode.TriggerInput:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
                                break;
                            default:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
                                break;
                        }
                        // For any active mode, PreRecordingTime is assigned its own value with
                        // AlwaysUpdate raised, which pushes the unchanged value through again. The
                        // flag is lowered at once, so later ordinary writes behave normally.
                        if (actualRecordingMode != SoundRecordingMode.Off)
                        {
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            setupParameters["PreRecordingTime"].Value = setupParameters["PreRecordingTime"].Value;
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;
                            // If LimitedRecordingTime is undefined, neither branch runs and the
                            // block's maximum recording time stays as it was.
                            if (!setupParameters["LimitedRecordingTime"].Undefined)
                            {
                                if ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On)
                                {
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = true;
                                    setupParameters["MaximumRecordingTime"].Value = setupParameters["MaximumRecordingTime"].Value;
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = false;
                                }
                                else
                                {
                                    // With limited recording turned off, the block's maximum is
                                    // set to 0 seconds. With it on, MaximumRecordingTime is
                                    // re-pushed instead.
                                    if (soundRecordingBlock != null)
                                        soundRecordingBlock.MaximumRecordingSeconds = 0;
                                }
                            }
                        }
                        // The enable/disable update runs for every mode, Off included.
                        soundRecordingParamEnableDisable.Update();
                        Init = init;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Has no state of its own: value changes run the common follow-up and descriptor changes
        /// only flag the setup. It is virtual, so derived machines can add their own CIC handling.
        /// </summary>
        protected virtual void CICCheckAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Descriptors:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// No operation, Event Handler for the dummy boolean parameter which only
        /// exists to provide a parameter on the display.
        /// </summary>
        /// <param name="sender">Parameter</param>
        /// <param name="e">EventArgs</param>
        protected void dummyHandler(object sender, ParameterEventArgs e)
        {
        }

        /// <summary>
        /// Routes one frontend command to every block. Calibration and the logging blocks get
        /// anything but None. The watchdog, if present, gets everything. The measurement blocks get
        /// everything except None and AxisDescriptor. The four display buffers always get the
        /// command, last.
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            if (commandType != CommandType.None)
            {
                calibration.CommandHandler(commandType, data);

                taktMaxLogging.CommandHandler(commandType, data);

                maxMinPeakLogging.CommandHandler(commandType, data);

                leqAveragerLogging.CommandHandler(commandType, data);

                weatherAveragerLogging.CommandHandler(commandType, data);

                statisticsLogging.CommandHandler(commandType, data);

                leqDifferencesLogging.CommandHandler(commandType, data);
            }


            // The watchdog is optional and is null-checked, unlike the other blocks, which are
            // called directly.
            if (watchdog != null)
                watchdog.CommandHandler(commandType, data);

            // AxisDescriptor and None stop here for the measurement blocks, but they still reach
            // the display buffers below.
            switch (commandType)
            {
                case CommandType.AxisDescriptor:
                    break;

                case CommandType.None:
                    break;

                default:
                    taktMax.CommandHandler(commandType, data);

                    maxMinPeak.CommandHandler(commandType, data);

                    leqAverager.CommandHandler(commandType, data);

                    movingLAeq.CommandHandler(commandType, data);

                    weatherAverager.CommandHandler(commandType, data);

                    gpsData.CommandHandler(commandType, data);

                    statistics.CommandHandler(commandType, data);

                    leqDifferences.CommandHandler(commandType, data);

                    internalLevelTrigger.CommandHandler(commandType, data);

                    soundRecordingBlock.CommandHandler(commandType, data);

                    loggingOverview.CommandHandler(commandType, data);

                    break;
            }
            // The display buffers are served after all blocks, including for None and
            // AxisDescriptor commands.
            loggingDisplayBuffer.CommandHandler(commandType, data);

            fastLoggingDisplayBuffer.CommandHandler(commandType, data);

            fastDisplayBuffer.CommandHandler(commandType, data);

            slowDisplayBuffer.CommandHandler(commandType, data);
            


            // Reset widens both loaded time windows to MinValue..MaxValue, which means no limit.
            // It also marks the fast logging time dirty and clears freezeTime to MinValue.
            if (commandType == CommandType.Reset)
            {
                loadLoggingTimeBegin = DateTime.MinValue;
                loadLoggingTimeEnd = DateTime.MaxValue;
                loadFastLoggingTimeBegin = DateTime.MinValue;
                loadFastLoggingTimeEnd = DateTime.MaxValue;
                currentFastLoggingTimeDirty = true;
                freezeTime = DateTime.MinValue;
            }
            // On Start, the "First" and "Second" CIC parameters are reset only while
            // slowDisplayBuffer is not suspending updates. The LAeqdT result is reset either way.
            if (commandType == CommandType.Start)
            {
                if (!slowDisplayBuffer.SuspendUpdate)
                {
                    ResetCICParameters("First");
                    ResetCICParameters("Second");
                }
                ResetLAeqdTResult();
            }
        }

        /// <summary>
        /// Forwards a change of a group member to the group's result parameter. Only value,
        /// descriptor and synchronization changes pass, and frozen values are not overwritten.
        /// </summary>
        protected void GroupOutputParameter_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param;
            IParameterArray groupParameter;
            ParameterChange change;
            int indexTimeHistoryRecord;

            // Unlike the other handlers this casts directly, so the sender must be an IParameter
            // whose UserObject is a UserObject.
            param = (IParameter)sender;


            groupParameter = ((UserObject)param.UserObject).GroupParameter;
            if (groupParameter == null)
                return;
            // Element 0 of the group array never drives the result. Only the other members do.
            if (groupParameter[0] == param)
                return;


            change = eventArgs.Part;
            // Undefined and other change kinds are dropped here, so only Value, Descriptors and
            // Synchronized reach the result.
            if ((change != ParameterChange.Value) && (change != ParameterChange.Descriptors) && (change != ParameterChange.Synchronized))
                return;
            // In freeze mode, value changes are ignored so the result keeps its frozen value.
            // Descriptor and synchronization changes still pass through.
            if (freezeMode)
                if ((change != ParameterChange.Descriptors) && (change != ParameterChange.Synchronized))
                    return;

            // -1 means no cached record index, so UpdateResultParameter looks the record up by
            // time if it needs one.
            indexTimeHistoryRecord = -1;
            // The refresh reads the member selected by resultSelector, not necessarily the sender.
            // A change on any non-zero member therefore refreshes the result from the currently
            // selected member.
            UpdateResultParameter(resultSelector, groupParameter, change, eventArgs, ref indexTimeHistoryRecord);
        }

        /// <summary>
        /// Value and undefined changes of a total parameter reach its result only while
        /// resultSelector is Total. Descriptor and synchronization changes are always passed on.
        /// </summary>
        protected void TotalOutputParameter_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            ParameterChange change = eventArgs.Part;
            switch (change)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (resultSelector != OutputParameterGroupIndex.Total)
                        return;
                    UpdateResultParameterFromTotal(param, change, eventArgs);
                    break;
                case ParameterChange.Descriptors:
                case ParameterChange.Synchronized:
                    UpdateResultParameterFromTotal(param, change, eventArgs);
                    break;
            }
        }

        /// <summary>
        /// Watches handler subscriptions on group members. When the group's result parameter loses
        /// its last after-change handler, members 1 and 2 are marked not in use. When it gains its
        /// first, they are marked in use and the selected source is loaded and copied.
        /// </summary>
        protected virtual void MeasurementMachineLogging_EventChanged(object sender, ParameterEventChangeArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
                return;
            // Only changes to the AfterChange handler list matter. Before-change subscriptions are
            // ignored.
            if (eventArgs.Event != ParameterEvent.AfterChange)
                return;


            // Parameters without a UserObject, without a group, or that are group element 0 are
            // skipped.
            if (param.UserObject == null)
                return;
            IParameterArray groupParameter = ((UserObject)param.UserObject).GroupParameter;
            if (groupParameter == null)
                return;
            if (groupParameter[0] == param)
                return;


            IParameter resultParameter;
            IParameter sourceParameter;
            UserObject groupUserObject;
            MeasurementOutput measurementOutput = null;
            DateTime timeHistoryInterval_From;
            DateTime timeHistoryInterval_To;

            switch (eventArgs.EventChange)
            {
                case ParameterEventChange.Remove:
                    // A count of 0 after a Remove means the last listener just left. For example,
                    // the count going from 1 to 0 clears the in-use flags, while 2 to 1 does
                    // nothing.
                    if (param.NumberAfterChangeEventHandlers == 0)
                    {
                        groupUserObject = (UserObject)groupParameter.UserObject;
                        if (groupUserObject != null)
                        {
                            resultParameter = groupUserObject.ResultParameter;
                            if (resultParameter == param)
                            {
                                // Only members 1 and 2 are visited. Index 0 and any further
                                // members keep their flags.
                                for (int index = 1; index <= 2; index++)
                                {
                                    sourceParameter = groupParameter[index];
                                    if (sourceParameter != null)
                                    {
                                        measurementOutput = (MeasurementOutput)((UserObject)sourceParameter.UserObject).MeasurementOutput;
                                        if (measurementOutput != null)
                                            measurementOutput.ResultParameterInUse = false;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case ParameterEventChange.Add:
                    // A count of exactly 1 after an Add means this is the first listener. A second
                    // subscriber, at count 2, triggers no reload.
                    if (param.NumberAfterChangeEventHandlers == 1)
                    {
                        groupUserObject = (UserObject)groupParameter.UserObject;
                        if (groupUserObject != null)
                        {
                            resultParameter = groupUserObject.ResultParameter;
                            if (resultParameter == param)
                            {
                                for (int index = 1; index <= 2; index++)
                                {
                                    sourceParameter = groupParameter[index];
                                    if (sourceParameter != null)
                                    {
                                        measurementOutput = (MeasurementOutput)((UserObject)sourceParameter.UserObject).MeasurementOutput;
                                        if (measurementOutput != null)
                                            measurementOutput.ResultParameterInUse = true;
                                    }
                                }
                            }
                        }


                        // An undefined or null begin becomes DateTime.MinValue and an undefined or
                        // null end becomes DateTime.MaxValue, so an unset window covers all logged
                        // time.
                        IParameter loadedLoggingTimeBegin = setupParameters["LoadLoggingTimeBegin"];
                        IParameter loadedLoggingTimeEnd = setupParameters["LoadLoggingTimeEnd"];

                        if (loadedLoggingTimeBegin.Undefined || loadedLoggingTimeBegin.Value == null)
                            timeHistoryInterval_From = DateTime.MinValue;
                        else
                            timeHistoryInterval_From = loadedLoggingTimeBegin.ValueDateTime;

                        if (loadedLoggingTimeEnd.Undefined || loadedLoggingTimeEnd.Value == null)
                            timeHistoryInterval_To = DateTime.MaxValue;
                        else
                            timeHistoryInterval_To = loadedLoggingTimeEnd.ValueDateTime;

                        // The selector enum is used directly as the array index into the group.
                        sourceParameter = groupParameter[(int)resultSelector];
                        IParameterTimeHistory sourceParameterTimeHistory = sourceParameter as IParameterTimeHistory;
                        if (sourceParameterTimeHistory != null)
                        {
                            // If the newly subscribed parameter is itself the selected
                            // time-history source, the whole window is loaded for Logged or Fast.
                            // Other selector values load nothing.
                            if (sourceParameterTimeHistory == param)
                            {
                                if (resultSelector == OutputParameterGroupIndex.Logged)
                                    LoadLoggedData(sourceParameterTimeHistory, timeHistoryInterval_From, timeHistoryInterval_To);
                                else if (resultSelector == OutputParameterGroupIndex.Fast)
                                    LoadFastData(sourceParameterTimeHistory, timeHistoryInterval_From, timeHistoryInterval_To);
                            }
                            else
                            {
                                if (((UserObject)((IParameter)groupParameter).UserObject).ResultParameter == param)
                                {
                                    // A source nobody listens to gets a single record loaded, at
                                    // currentLoggingTime as both start and end, so the result has
                                    // something to copy.
                                    if (sourceParameterTimeHistory.NumberAfterChangeEventHandlers == 0)
                                    {
                                        if (resultSelector == OutputParameterGroupIndex.Logged)
                                            LoadLoggedData(sourceParameterTimeHistory, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
                                        else if (resultSelector == OutputParameterGroupIndex.Fast)
                                            LoadFastData(sourceParameterTimeHistory, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
                                    }
                                    // -1 lets the update search the record by time in freeze mode.
                                    int index = -1;
                                    UpdateResultParameter(resultSelector, groupParameter, ParameterChange.Value, null, ref index);
                                }
                            }
                        }
                        else
                        {
                            // A source without a time history is copied straight away, with no
                            // loading step.
                            if (sourceParameter != null)
                            {
                                int index = -1;
                                UpdateResultParameter(resultSelector, groupParameter, ParameterChange.Value, null, ref index);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies the member at paramArray[(int)index] into the group's "-Result" parameter
        /// according to the change kind. indexTimeHistoryRecord is an in/out cache of the
        /// time-history record used in freeze mode, which callers can pass back to skip the lookup
        /// by time.
        /// </summary>
        protected void UpdateResultParameter(OutputParameterGroupIndex index, IParameterArray paramArray, ParameterChange change, ParameterEventArgs extensionEventArgs, ref int indexTimeHistoryRecord)
        {
            UserObject userObject = (UserObject)paramArray.UserObject;
            IParameter resultParameter = userObject.ResultParameter;
            if (resultParameter == null)
            {
                if (traceParameterUsage.TraceVerbose)
                    Debug.Trace("UpdateResultParameterFromTotal - Group parameter: '{0}' has no associated '-Result' parameter", paramArray.Name);
                return;
            }


            // A missing source makes the result undefined for every change kind, descriptors
            // included.
            IParameter sourceParameter = paramArray[(int)index];
            if (sourceParameter == null)
            {
                resultParameter.Undefined = true;
                return;
            }


            switch (change)
            {
                case ParameterChange.Value:
                    // If the result has no before- or after-change handlers, the value copy is
                    // skipped. Descriptor and synchronization updates still run for such a result.
                    if ((resultParameter.NumberBeforeChangeEventHandlers == 0) && (resultParameter.NumberAfterChangeEventHandlers == 0))
                        return;


                    object value;
                    IParameterTimeHistory sourceHistoricalParameter = sourceParameter as IParameterTimeHistory;
                    if (sourceHistoricalParameter != null)
                    {
                        // In freeze mode with a current logging time, the value comes from the
                        // record at that time, not from the latest value.
                        if (freezeMode && currentLoggingTime != null)
                        {
                            ITimeHistoryRecord record = null;
                            // The cached index is reused only if it is in range and its record's
                            // time equals currentLoggingTime. Otherwise it is reset to -1. For
                            // example, if 5 is passed and record 5 has another time, the lookup by
                            // time runs, and if it finds index 7 the caller gets 7 back.
                            if ((indexTimeHistoryRecord >= 0) && (indexTimeHistoryRecord < sourceHistoricalParameter.NumberEntries))
                            {
                                record = sourceHistoricalParameter.Values(indexTimeHistoryRecord);
                                if (record.Time.DateTime != currentLoggingTime.DateTime)
                                    indexTimeHistoryRecord = -1;
                            }
                            if (indexTimeHistoryRecord < 0)
                                record = sourceHistoricalParameter.Values(currentLoggingTime.DateTime);
                            value = null;
                            if (record != null)
                            {
                                indexTimeHistoryRecord = record.Index;
                                // An undefined record, or no record at that time, leaves value
                                // null, so the result becomes undefined.
                                if (!record.Undefined)
                                    value = record.Value;
                            }
                        }
                        else
                        {
                            value = null;
                            // Outside freeze mode, the live value is used only if the source is
                            // defined and its history holds at least one entry. An empty history
                            // makes the result undefined.
                            if (!sourceParameter.Undefined && ((IParameterTimeHistory)sourceParameter).NumberEntries > 0)
                                value = sourceParameter.Value;
                        }
                    }
                    else
                    {
                        string sourceParameterName = sourceParameter.Name;
                        // Profile and report sources are recalculated for currentLoggingTime
                        // before their value is read. "LANCPB" is tested before "LAN" because
                        // every LANCPB name also starts with LAN. A name containing "-Profile" (8
                        // characters) or "-Report" (7) is long enough for Substring(0, 6).
                        if (sourceParameterName.IndexOf("-Profile") >= 0)
                        {
                            if (sourceParameterName.Substring(0, 6) == "LANCPB")
                                ((PostProcessingCpb)templateModel.LoggingPostProcessing).ReCalculate(currentLoggingTime);
                            else if (sourceParameterName.Substring(0, 3) == "LAN")
                                templateModel.LoggingPostProcessing.ReCalculate(currentLoggingTime);
                        }
                        else if (sourceParameterName.IndexOf("-Report") >= 0)
                        {
                            // Report sources starting with "LAep" go to the occupational-health
                            // post-processing's ReCalculateLepValues instead of ReCalculate.
                            if (sourceParameterName.Substring(0, 6) == "LANCPB")
                                ((PostProcessingCpb)templateModel.EnhancedLoggingPostProcessing).ReCalculate(currentLoggingTime);
                            else if (sourceParameterName.Substring(0, 3) == "LAN")
                                templateModel.EnhancedLoggingPostProcessing.ReCalculate(currentLoggingTime);
                            else if (sourceParameterName.Substring(0, 4) == "LAep")
                                templateModel.EnhancedLoggingPostProcessingOccHealth.ReCalculateLepValues(currentLoggingTime);
                        }

                        value = null;
                        if (!sourceParameter.Undefined)
                            value = sourceParameter.Value;
                    }
                    // A null value makes the result undefined and returns early, so the noise
                    // post-processing below is not recalculated.
                    if (value == null)
                    {
                        resultParameter.Undefined = true;
                        return;
                    }


                    resultParameter.Value = value;

                    // After one of these five result parameters gets a new value, the noise
                    // post-processing, if present, recalculates from it.
                    if (
                         resultParameter.Name == "CPBLACZeq-Result"
                      || resultParameter.Name == "CPBLACZFmax-Result"
                      || resultParameter.Name == "CPBLACZSmax-Result"
                      || resultParameter.Name == "CPBLACZFmin-Result"
                      || resultParameter.Name == "CPBLACZSmin-Result"
                        )
                    {
                        PostProcessingNoise postProcessingNoise = templateModel.PostProcessingNoise;
                        if (postProcessingNoise != null)
                            postProcessingNoise.ReCalculate(resultParameter);
                    }

                    break;

                case ParameterChange.Synchronized:
                    // Synchronization only carries undefinedness across. A defined source leaves
                    // the result's value as it is.
                    if (sourceParameter.Undefined)
                        resultParameter.Undefined = true;
                    break;

                case ParameterChange.Descriptors:
                    // Descriptor changes always come with ParameterDescriptorEventArgs; the cast
                    // throws for any other argument type.
                    ParameterDescriptorEventArgs descriptorEventArgs = (ParameterDescriptorEventArgs)extensionEventArgs;
                    // An Add puts the event's descriptor object itself on the result, without
                    // cloning it. A Remove looks the result's own descriptor up by Type and
                    // removes that, so it works even if the objects differ. Other descriptor
                    // changes are ignored.
                    switch (descriptorEventArgs.PartDescriptor)
                    {
                        case ParameterDescriptorChange.Add:
                            IDescriptor addDescriptor = descriptorEventArgs.Descriptor;
                            resultParameter.Descriptors.Add(addDescriptor);
                            break;

                        case ParameterDescriptorChange.Remove:
                            IDescriptor deleteDescriptor = descriptorEventArgs.Descriptor;
                            IDescriptor deleteDescriptorTmp = resultParameter.Descriptors[deleteDescriptor.Type];
                            if (deleteDescriptorTmp != null)
                                resultParameter.Descriptors.Remove(deleteDescriptorTmp);
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces all data descriptors of the result with clones of the selected source's data
        /// descriptors. Descriptors that are not data descriptors stay on the result and are not
        /// copied from the source.
        /// </summary>
        protected void UpdateResultParameterDescriptors(OutputParameterGroupIndex index, IParameterArray paramArray)
        {
            UserObject userObject = (UserObject)paramArray.UserObject;
            IParameter resultParameter = userObject.ResultParameter;
            if (resultParameter == null)
            {
                if (traceParameterUsage.TraceVerbose)
                    Debug.Trace("UpdateResultParameterDescriptors - Group parameter: '{0}' has no associated '-Result' parameter", paramArray.Name);
                return;
            }


            // As in UpdateResultParameter, a missing source makes the result undefined and leaves
            // its descriptors untouched.
            IParameter sourceParameter = paramArray[(int)index];
            if (sourceParameter == null)
            {
                resultParameter.Undefined = true;
                return;
            }


            IDescriptorCollection descriptors;
            int descriptorCount;

            descriptors = resultParameter.Descriptors;
            descriptorCount = descriptors.Count;
            for (int i = descriptorCount - 1; i >= 0; i--)
            {
                // Walking backwards keeps the lower indices valid after each removal, so every
                // data descriptor is removed while descriptors of other kinds stay in place.
                IDataDescriptor descriptor = descriptors[i] as IDataDescriptor;
                if (descriptor != null)
                    resultParameter.Descriptors.Remove(descriptor);
            }

            // Each source data descriptor is added as its Clone(), not as the source's own object,
            // in the source's order.
            descriptors = sourceParameter.Descriptors;
            descriptorCount = descriptors.Count;
            for (int i = 0; i < descriptorCount; i++)
            {
                IDataDescriptor descriptor = descriptors[i] as IDataDescriptor;
                if (descriptor != null)
                    resultParameter.Descriptors.Add((IDataDescriptor)descriptor.Clone());
            }
        }

        /// <summary>
        /// Mirrors UpdateResultParameter, except that the source is the total parameter itself and
        /// the result is taken from that parameter's own UserObject. There is no time-history or
        /// freeze handling. Synchronization resets the noise post-processing instead of
        /// recalculating it.
        /// </summary>
        protected void UpdateResultParameterFromTotal(IParameter param, ParameterChange change, ParameterEventArgs eventArgs)
        {
            UserObject userObject = (UserObject)param.UserObject;
            IParameter resultParameter = userObject.ResultParameter;
            if (resultParameter == null)
            {
                if (traceParameterUsage.TraceVerbose)
                    Debug.Trace("UpdateResultParameterFromTotal - Parameter: '{0}' has no associated '-Result' parameter", param.Name);
                return;
            }


            switch (change)
            {
                case ParameterChange.Value:
                    // The same listener check applies: with no handlers on the result, the value
                    // copy is skipped.
                    if ((resultParameter.NumberBeforeChangeEventHandlers == 0) && (resultParameter.NumberAfterChangeEventHandlers == 0))
                        return;

                    object value;

                    value = null;
                    if (!param.Undefined)
                        value = param.Value;
                    if (value == null)
                    {
                        resultParameter.Undefined = true;
                        return;
                    }
                    resultParameter.Value = value;


                    break;

                case ParameterChange.Descriptors:
                    ParameterDescriptorEventArgs descriptorEventArgs = (ParameterDescriptorEventArgs)eventArgs;
                    switch (descriptorEventArgs.PartDescriptor)
                    {
                        case ParameterDescriptorChange.Add:
                            IDescriptor addDescriptor = descriptorEventArgs.Descriptor;
                            resultParameter.Descriptors.Add(addDescriptor);
                            break;

                        case ParameterDescriptorChange.Remove:
                            IDescriptor deleteDescriptor = descriptorEventArgs.Descriptor;
                            IDescriptor deleteDescriptorTmp = resultParameter.Descriptors[deleteDescriptor.Type];
                            if (deleteDescriptorTmp != null)
                                resultParameter.Descriptors.Remove(deleteDescriptorTmp);
                            break;
                    }
                    break;
                // An undefined total makes the result undefined. For the five named results, the
                // noise post-processing, if present, resets its parameters. A defined total leaves
                // everything unchanged.
                case ParameterChange.Synchronized:
                    if (param.Undefined)
                    {
                        resultParameter.Undefined = true;
                        if (
                            resultParameter.Name == "CPBLACZeq-Result"
                         || resultParameter.Name == "CPBLACZFmax-Result"
                         || resultParameter.Name == "CPBLACZSmax-Result"
                         || resultParameter.Name == "CPBLACZFmin-Result"
                         || resultParameter.Name == "CPBLACZSmin-Result"
                           )
                        {
                            PostProcessingNoise postProcessingNoise = templateModel.PostProcessingNoise;
                            if (postProcessingNoise != null)
                                postProcessingNoise.ResetParameters();
                        }
                    }
                        break;
            }
        }
    }
}
