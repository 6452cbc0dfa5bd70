/*
 * Reacts to setup-parameter changes, frontend commands and output-parameter events for the
 * enhanced-logging measurement machine. Each level trigger handler reads the changed setup
 * parameter and finds which of the four trigger slots it belongs to by comparing its name with
 * suffixed setup keys. It copies the value into that slot of internalLevelTriggerEnhanced
 * (durations also go to internalLevelTriggerEnhancedSwitch), then calls ActionsAfterChange and
 * SetupParameterChanged. frontend_ExecuteCommand passes each command to the logging, measurement,
 * enhanced-logging, display-buffer and CIC blocks in a fixed order, and skips some groups for None
 * and ResetTotalPeriodEarlyWarning. The other handlers keep result-parameter usage flags and the
 * current logging time in step with subscribers and update notifications, loading logged, fast or
 * report data for the group element that resultSelector picks.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using PRIROLOR.Platform.Utility;

    /// <summary>
    /// MeasurementMachine control of the BasicEnv model.
    /// </summary>
    internal partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
    {
        #region methods

        /// <summary>
        /// Turns one of the four internal level triggers on or off, together with the nine setup
        /// parameters that configure that slot. For a sender whose name matches
        /// setupParameters["ILTrigger2"], i is 2 and the suffix "2" selects StartTime2, StopTime2
        /// and the rest. Slot 0 uses the bare names with no suffix.
        /// </summary>
        private void ILTriggerEnhancedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter ilTriggerParameter = sender as IParameter;
            // A sender that is not an IParameter is dropped before any follow-up action, so
            // ActionsAfterChange and SetupParameterChanged do not run for it.
            if (ilTriggerParameter == null)
            {
                return;
            }
            // Value and Defaulted apply the new setting. Validating only flags the setup as
            // changed. Every other change part leaves the method with no effect.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // When measurements are not supported, the trigger objects and the enabled
                    // state of the dependent parameters are left as they are. ActionsAfterChange
                    // and SetupParameterChanged still run below.
                    if (measurementsSupported == true)
                    {
                        // The value is cast straight to ILTrigger. Values other than Off and On
                        // match neither case in the switch below and change nothing.
                        ILTrigger iLTrigger = (ILTrigger)ilTriggerParameter.Value;
                        for (int i = 0; i < 4; i++)
                        {
                            // Slot 0 maps to the unsuffixed key and slots 1 to 3 to keys ending in
                            // "1", "2" and "3". So "ILTrigger" is slot 0 and "ILTrigger3" is slot
                            // 3.
                            string istr = (i == 0) ? "" : i.ToString();
                            // The slot is found by comparing names, and the loop does not stop at
                            // a match. All four keys are looked up on each change.
                            if (ilTriggerParameter.Name == setupParameters["ILTrigger" + istr].Name)
                            {
                                switch (iLTrigger)
                                {
                                    // Off disables the slot's trigger object and greys out its
                                    // nine configuration parameters, so they cannot be edited
                                    // while the trigger is off.
                                    case ILTrigger.Off: internalLevelTriggerEnhanced[i].Enabled = false; setupParameters["StartTime" + istr].Enabled = false; setupParameters["StopTime" + istr].Enabled = false; setupParameters["HoldOffTime" + istr].Enabled = false; setupParameters["LevelSlope" + istr].Enabled = false; setupParameters["StartLevel" + istr].Enabled = false; setupParameters["StartDuration" + istr].Enabled = false; setupParameters["StopLevel" + istr].Enabled = false; setupParameters["StopDuration" + istr].Enabled = false; setupParameters["BBParameter" + istr].Enabled = false; break;
                                    // On enables the same trigger object and the same nine
                                    // parameters again, one for one with the Off case.
                                    case ILTrigger.On: internalLevelTriggerEnhanced[i].Enabled = true; setupParameters["StartTime" + istr].Enabled = true; setupParameters["StopTime" + istr].Enabled = true; setupParameters["HoldOffTime" + istr].Enabled = true; setupParameters["LevelSlope" + istr].Enabled = true; setupParameters["StartLevel" + istr].Enabled = true; setupParameters["StartDuration" + istr].Enabled = true; setupParameters["StopLevel" + istr].Enabled = true; setupParameters["StopDuration" + istr].Enabled = true; setupParameters["BBParameter" + istr].Enabled = true; break;
                                }
                            }
                        }
                    }
                    // Runs for both Value and Defaulted after any slot update, including when
                    // measurements are unsupported or no slot matched.
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                // Validating skips both the slot update and ActionsAfterChange.
                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }
        /// <summary>Call back method, for NotifyParAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void StartTimesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The start-time handler follows the same shape as the trigger switch handler: cast
            // the sender, update the matching slot only when measurements are supported, then run
            // the follow-up calls.
            IParameter StartTime = sender as IParameter;
            if (StartTime == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // The TimeSpan is read once, before the slot search, and written
                        // unchanged. A sender with the same name as setupParameters["StartTime1"]
                        // sets internalLevelTriggerEnhanced[1].StartTime.
                        TimeSpan startTime = StartTime.ValueTimeSpan;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (StartTime.Name == setupParameters["StartTime" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].StartTime = startTime;
                            }
                        }
                    }
                    // Follow-up actions run whether or not any of the four keys matched the
                    // sender.
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void StopTimesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // A sender that is not an IParameter leaves the stop times and the setup-changed state
            // untouched.
            IParameter StopTime = sender as IParameter;
            if (StopTime == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // The stop time is copied as a TimeSpan with no conversion. The slot is
                        // chosen from the sender's name, in the same way as for the start time.
                        TimeSpan stopTime = StopTime.ValueTimeSpan;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (StopTime.Name == setupParameters["StopTime" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].StopTime = stopTime;
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void HoldOffTimesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The hold-off handler differs from the time handlers only in the unit it writes to
            // the slot.
            IParameter HoldOffTime = sender as IParameter;
            if (HoldOffTime == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // The hold-off is passed on as whole seconds. The int cast truncates
                        // toward zero, so 90.7 s becomes 90 and any span shorter than one second
                        // becomes 0.
                        int holdOffTime = (int)HoldOffTime.ValueTimeSpan.TotalSeconds;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (HoldOffTime.Name == setupParameters["HoldOffTime" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].HoldOffTime = holdOffTime;
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void LevelSlopesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Turns the slope setting into the boolean the trigger object takes.
            IParameter levelSlope = sender as IParameter;
            if (levelSlope == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // Only LevelSlope.Rising sets RisingEdge to true. Every other slope value
                        // gives false.
                        bool edgeFlag = ((LevelSlope)levelSlope.Value == LevelSlope.Rising);
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (levelSlope.Name == setupParameters["LevelSlope" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].RisingEdge = edgeFlag;
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void StartLevelsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Start levels go to the slot as the parameter's double value, without scaling or
            // range checks here.
            IParameter StartLevel = sender as IParameter;
            if (StartLevel == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        double startLevel = StartLevel.ValueDouble;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            // Only the slot whose StartLevel key matches the sender's name is
                            // written. The other three slots keep their levels.
                            if (StartLevel.Name == setupParameters["StartLevel" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].StartLevel = startLevel;
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void StartDurationsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The duration handlers are the only ones that also update the shared trigger switch.
            IParameter StartDuration = sender as IParameter;
            if (StartDuration == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // The duration is read as an Int32 and passed on unchanged.
                        int startDuration = StartDuration.ValueInt32;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (StartDuration.Name == setupParameters["StartDuration" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].StartDuration = startDuration;
                                // The same slot index and value go to the switch, so the switch
                                // input for slot i always gets the same duration as
                                // internalLevelTriggerEnhanced[i].
                                internalLevelTriggerEnhancedSwitch.SetStartDurationInput(i, startDuration);
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void StopLevelsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Stop levels are handled exactly like start levels, with the "StopLevel" key family.
            IParameter StopLevel = sender as IParameter;
            if (StopLevel == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // Read once, before the slot loop, as a double.
                        double stopLevel = StopLevel.ValueDouble;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (StopLevel.Name == setupParameters["StopLevel" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].StopLevel = stopLevel;
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void StopDurationsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Stop durations, like start durations, go to both the slot and the switch.
            IParameter StopDuration = sender as IParameter;
            if (StopDuration == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        int stopDuration = StopDuration.ValueInt32;
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (StopDuration.Name == setupParameters["StopDuration" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].StopDuration = stopDuration;
                                // Keeps the switch's stop-duration input for slot i equal to the
                                // slot's own StopDuration.
                                internalLevelTriggerEnhancedSwitch.SetStopDurationInput(i, stopDuration);
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void BBParametersAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The sender's string value names an output parameter of the model, and that output
            // becomes a trigger's source.
            IParameter TriggerParameter = sender as IParameter;
            if (TriggerParameter == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported == true)
                    {
                        // The lookup happens once, before the loop. The parameter found under that
                        // name, not the string itself, becomes the slot's TriggerParameter.
                        IParameter triggerParameter = model.OutputParameters[TriggerParameter.ValueString];
                        for (int i = 0; i < 4; i++)
                        {
                            string istr = (i == 0) ? "" : i.ToString();
                            if (TriggerParameter.Name == setupParameters["BBParameter" + istr].Name)
                            {
                                internalLevelTriggerEnhanced[i].TriggerParameter = triggerParameter;
                            }
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Validating:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// SoundMarkerAfterChangeHandler
        /// </summary>
        /// <param name="sender">object that was changed</param>
        /// <param name="eventArtgs">change arguments</param>
        private void SoundMarkerAfterChangeHandler(object sender, ParameterEventArgs eventArtgs)
        {
            // check sender parameter
            IParameter soundMarker = sender as IParameter;
            if (soundMarker == null)
            {
                return; // sound marker parameter not defined
            }

            // check measurement object
            if (frontend == null)
            {
                return; // measurement object not defined (e.g. MaxEditionOnly)
            }

            // obtain change arguments
            ParameterTimeHistoryEventArgs eventArgs = eventArtgs as ParameterTimeHistoryEventArgs;
            if (eventArgs == null)
            {
                return; // change arguments are not of type timehistory*
            }

            // Only Delete does any work. Remove and all other time-history change kinds leave the
            // sound recording untouched.
            switch (eventArgs.PartTimeHistory)
            {
                case ParameterTimeHistoryChange.Remove:
                    break;

                case ParameterTimeHistoryChange.Delete:
                    {
                        // Each deleted record passes its marker's start and end time to the sound
                        // recording block, one call per record in array order. An empty array
                        // makes no calls.
                        int deletedRecords = eventArgs.DeletedRecords.Length;
                        for (int i = 0; i < deletedRecords; i++)
                        {
                            DateTimeZone startTime = eventArgs.DeletedRecords[i].ValueMarker.StartTime;
                            DateTimeZone endTime = eventArgs.DeletedRecords[i].ValueMarker.EndTime;
                            this.soundRecordingBlock.SoundMarkerDeleted(startTime, endTime);
                        }
                    }

                    break;
            }
        }
        #region overriden methods

        /// <summary>
        /// Sends one frontend command to the processing blocks in four groups, and which groups run
        /// depends on the command. An ordinary command such as Start reaches all of them. None
        /// reaches the watchdog, enhanced logging, display buffers, sound recording and CIC checks.
        /// ResetTotalPeriodEarlyWarning reaches only the watchdog, display buffers, sound recording
        /// and CIC checks. After sending, None also resets the load windows, and Start resets the
        /// CIC and LAeq results.
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            // The plain logging blocks are called first, in this order, and are skipped for None
            // and ResetTotalPeriodEarlyWarning.
            if ((commandType != CommandType.None) && (commandType != CommandType.ResetTotalPeriodEarlyWarning))
            {
                this.calibration.CommandHandler(commandType, data);
                this.timerTrigger.CommandHandler(commandType, data);
                this.taktMaxLogging.CommandHandler(commandType, data);
                this.maxMinPeakLogging.CommandHandler(commandType, data);
                this.leqAveragerLogging.CommandHandler(commandType, data);
                this.weatherAveragerLogging.CommandHandler(commandType, data);
                this.statisticsLogging.CommandHandler(commandType, data);
                this.statisticsLoggingCpb.CommandHandler(commandType, data);
                this.maxMinCpbLogging.CommandHandler(commandType, data);
                this.leqAveragerCpbLogging.CommandHandler(commandType, data);
                this.leqDifferencesLogging.CommandHandler(commandType, data);
            }

            // The watchdog is optional. When present, it gets every command, including None and
            // ResetTotalPeriodEarlyWarning.
            if (watchdog != null)
            {
                this.watchdog.CommandHandler(commandType, data);
            }

            switch (commandType)
            {//NOTE: manual processing of time critical command executions
                case CommandType.ResetTotalPeriodEarlyWarning:
                case CommandType.None:
                    // in this case DO NOT call command handlers of classes
                    break;

                default:
                    // Measurement blocks, the trigger slots, their switch and the logging overview
                    // run only for ordinary commands, after the plain logging blocks and the
                    // watchdog.
                    this.taktMax.CommandHandler(commandType, data);
                    this.maxMinPeak.CommandHandler(commandType, data);
                    this.leqAverager.CommandHandler(commandType, data);
                    this.movingLAeq.CommandHandler(commandType, data);
                    this.weatherAverager.CommandHandler(commandType, data);
                    this.gpsData.CommandHandler(commandType, data);
                    this.statistics.CommandHandler(commandType, data);
                    this.statisticsCpb.CommandHandler(commandType, data);
                    this.maxMinCpb.CommandHandler(commandType, data);
                    this.leqAveragerCpb.CommandHandler(commandType, data);
                    this.leqDifferences.CommandHandler(commandType, data);
                    // All four trigger slots get the command, in slot order, before
                    // internalLevelTriggerEnhancedSwitch.
                    for (int i = 0; i < 4; i++)
                    {
                        this.internalLevelTriggerEnhanced[i].CommandHandler(commandType, data);
                    }
                    this.internalLevelTriggerEnhancedSwitch.CommandHandler(commandType, data);
                    this.loggingOverview.CommandHandler(commandType, data);
                    break;
            }

            // do processing for all command types except Startmeasurement
            if (commandType != CommandType.ResetTotalPeriodEarlyWarning)
            {
                // This enhanced-logging group also runs for None, because only
                // ResetTotalPeriodEarlyWarning is left out by the condition above.
                this.taktMaxEnhancedLogging.CommandHandler(commandType, data);
                this.maxMinPeakEnhancedLogging.CommandHandler(commandType, data);
                this.leqAveragerEnhancedLogging.CommandHandler(commandType, data);
                this.weatherAveragerEnhancedLogging.CommandHandler(commandType, data);
                this.statisticsEnhancedLogging.CommandHandler(commandType, data);
                this.statisticsEnhancedLoggingCpb.CommandHandler(commandType, data);
                this.maxMinCpbEnhancedLogging.CommandHandler(commandType, data);
                this.leqAveragerCpbEnhancedLogging.CommandHandler(commandType, data);
                this.leqDifferencesEnhancedLogging.CommandHandler(commandType, data);
            }

            // The display buffers and the sound recording block get every command type without
            // filtering.
            loggingDisplayBuffer.CommandHandler(commandType, data);
            fastLoggingDisplayBuffer.CommandHandler(commandType, data);
            fastDisplayBuffer.CommandHandler(commandType, data);
            reportLoggingDisplayBuffer.CommandHandler(commandType, data);
            slowDisplayBuffer.CommandHandler(commandType, data);
            soundRecordingBlock.CommandHandler(commandType, data);

            // The CIC running reset is called for every command, before onTimeCICCheck handles the
            // same command.
            CICAutomaticRunningReset();
            this.onTimeCICCheck.CommandHandler(commandType, data);
            // None widens every load window to the full DateTime range, so the next load is not
            // limited by an earlier begin or end. It also flags both current logging times as
            // dirty and clears freezeTime to DateTime.MinValue.
            if (commandType == CommandType.None)
            {
                loadLoggingTimeBegin = DateTime.MinValue;
                loadLoggingTimeEnd = DateTime.MaxValue;
                loadFastLoggingTimeBegin = DateTime.MinValue;
                loadFastLoggingTimeEnd = DateTime.MaxValue;
                loadReportTimeBegin = DateTime.MinValue;
                loadReportTimeEnd = DateTime.MaxValue;
                currentFastLoggingTimeDirty = true;
                currentLoggingTimeDirty = true;
                freezeTime = DateTime.MinValue;
            }

            if (commandType == CommandType.Start)
            {
                // On Start, the four CIC parameter sets are reset only while the slow display
                // buffer is not suspended. ResetLAeqdTResult runs on every Start regardless.
                if (!slowDisplayBuffer.SuspendUpdate)
                {
                    this.ResetCICParameters("First");
                    this.ResetCICParameters("Second");
                    this.ResetCICParameters("Third");
                    this.ResetCICParameters("Fourth");
                }
                this.ResetLAeqdTResult();
            }
        }

        /// <summary>
        /// actions performed when an overrun occurs in the FDQueue buffer of the frontend (WAYYYYYY too slow)
        /// </summary>
        protected override void bufferOverrunInFrontend()
        {
            // initiate the stop part of the measurement
            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.BufferOverrunInFrontend);

            // save the project in case the swap switch is off
            if (swapTemporaryProjectSource == 0)
            {
                // The save runs after the overrun transition has been requested and before the
                // state output is forced to Running for the message.
                this.model.SaveProject(false);
            }

            // set state machine to Running, otherwise the message can not be displayed
            outputParameters["MeasurementMachine"].SetValue(MeasurementStateMachine.States.Running);

            // this pops up the message window
            model.QueryUser(model.Localization.GetString("GUI.BufferOverrun"), PopUpButtons.Ok, PopUpSeverity.Error);

            // set the state machine to Stored, in all other circumstances the transition from Stored to Stored is done from 
            // the Abort and Escape commands in method StateMachineAfterEnteredHandler, but in this case the state machine is not 
            // yet in state running when these command arrive, this misses the Actions for the state transition Running to Stored
            // which puts the State machine in the visible state (inactive in this case) 
            this.outputParameters["MeasurementMachine"].SetValue(MeasurementStateMachine.States.Stored);
        }

        /// <summary>Call back method, for NotifyAfterChange.</summary>
        /// <param name="sender">Notifying object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected override void MeasurementMachineLogging_EventChanged(object sender, ParameterEventChangeArgs eventArgs)
        {
            // Handles subscribers being added to or removed from measurement result parameters.
            // The first subscriber or the last unsubscriber to a group's result parameter toggles
            // the in-use flags, and a first subscriber also loads data.
            IParameter eventOutput = sender as IParameter;

            // Only changes to the set of AfterChange handlers are handled. Subscriptions to other
            // event kinds are ignored.
            if (eventArgs.Event != ParameterEvent.AfterChange)
            {
                return;
            }
            if (eventOutput.UserObject == null)
            {
                return; // not a measurement result variable
            }

            // The group array is reached through the parameter's UserObject. Elements 1 to 3 are
            // the ones whose measurement outputs are flagged below.
            IParameterArray groupParameter = (((UserObject)eventOutput.UserObject).GroupParameter);
            if (groupParameter == null)
            {
                return;
            }

            // Adding or removing subscribers on element 0 never changes flags or loads data.
            if (groupParameter[0] == eventOutput)
            {
                return; // not celected value
            }

            IParameter param;
            switch (eventArgs.EventChange)
            {
                case ParameterEventChange.Remove:
                    // Only removing the last AfterChange handler counts. A parameter that still
                    // has subscribers keeps its outputs marked in use.
                    if (eventOutput.NumberAfterChangeEventHandlers == 0)
                    {
                        MeasurementOutput measurementOutput = null;

                        UserObject groupUserObject = (UserObject)groupParameter.UserObject;
                        if (groupUserObject != null)
                        {
                            IParameter parameterResult = groupUserObject.ResultParameter;
                            // Flags are cleared only when the unsubscribed parameter is the
                            // group's result parameter. Then every element from 1 to 3 that exists
                            // and has a MeasurementOutput is set to not in use.
                            if ((parameterResult != null) && (parameterResult == eventOutput))
                            {
                                for (int i = 1; i <= 3; i++)
                                {
                                    param = groupParameter[i];
                                    if (param != null)
                                    {
                                        measurementOutput = (MeasurementOutput)((UserObject)param.UserObject).MeasurementOutput;
                                        if (measurementOutput != null)
                                        {
                                            measurementOutput.ResultParameterInUse = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case ParameterEventChange.Add:
                    // A count of exactly 1 means this Add brought the first subscriber. Later
                    // subscribers change nothing.
                    if (eventOutput.NumberAfterChangeEventHandlers == 1)
                    {
                        MeasurementOutput measurementOutput = null;

                        UserObject groupUserObject = (UserObject)groupParameter.UserObject;
                        if (groupUserObject != null)
                        {
                            IParameter parameterResult = groupUserObject.ResultParameter;
                            if (parameterResult != null)
                            {
                                // Mirrors the Remove case: the result parameter's first subscriber
                                // marks the measurement outputs of elements 1 to 3 as in use.
                                if (parameterResult == eventOutput)
                                {
                                    for (int i = 1; i <= 3; i++)
                                    {
                                        param = groupParameter[i];
                                        if (param != null)
                                        {
                                            measurementOutput = (MeasurementOutput)((UserObject)param.UserObject).MeasurementOutput;
                                            if (measurementOutput != null)
                                            {
                                                measurementOutput.ResultParameterInUse = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        IParameter startDateTime2 = setupParameters["LoadLoggingTimeBegin"];
                        IParameter stopDateTime2 = setupParameters["LoadLoggingTimeEnd"];
                        DateTime startlogging;
                        // An undefined or null begin opens the window at DateTime.MinValue, and an
                        // undefined or null end at DateTime.MaxValue. With begin undefined and end
                        // set, the window covers everything up to that end.
                        if ((startDateTime2.Undefined == true) || (startDateTime2.Value == null))
                        {
                            startlogging = DateTime.MinValue;
                        }
                        else
                        {
                            startlogging = startDateTime2.ValueDateTime;
                        }
                        DateTime stoplogging;
                        if ((stopDateTime2.Undefined == true) || (stopDateTime2.Value == null))
                        {
                            stoplogging = DateTime.MaxValue;
                        }
                        else
                        {
                            stoplogging = stopDateTime2.ValueDateTime;
                        }
                        // The element that resultSelector picks decides what is loaded. The
                        // selector's numeric value is used directly as the array index.
                        param = groupParameter[(int)this.resultSelector];
                        IParameterTimeHistory resultParameter = param as IParameterTimeHistory;
                        if (resultParameter != null)
                        {
                            // When the subscriber attached to the selected element itself, its
                            // history is loaded over the whole window by the loader for that
                            // selector. Selector values other than Logged, Fast and Report load
                            // nothing.
                            if (resultParameter == eventOutput)
                            {
                                if (this.resultSelector == OutputParameterGroupIndex.Logged)
                                {
                                    this.LoadLoggedData(resultParameter, startlogging, stoplogging);
                                }
                                else if (this.resultSelector == OutputParameterGroupIndex.Fast)
                                {
                                    this.LoadFastData(resultParameter, startlogging, stoplogging);
                                }
                                else if (this.resultSelector == OutputParameterGroupIndex.Report)
                                {
                                    this.LoadPeriodLoggedData(resultParameter, startlogging, stoplogging);
                                }
                            }
                            else 
                            {
                                // Otherwise the subscriber is on the group's result parameter. If
                                // the selected history has no subscribers of its own, only the
                                // entry at currentLoggingTime is loaded, with begin and end equal.
                                // The result parameter is then refreshed from the group.
                                IParameter parameterResult = ((UserObject)groupParameter.UserObject).ResultParameter;
                                if (parameterResult != null)
                                {
                                    if (parameterResult == eventOutput)
                                    {
                                        if (resultParameter.NumberAfterChangeEventHandlers == 0)
                                        {
                                            if (this.resultSelector == OutputParameterGroupIndex.Logged)
                                            {
                                                this.LoadLoggedData(resultParameter, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
                                            }
                                            else if (this.resultSelector == OutputParameterGroupIndex.Fast)
                                            {
                                                this.LoadFastData(resultParameter, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
                                            }
                                            else if (this.resultSelector == OutputParameterGroupIndex.Report)
                                            {
                                                this.LoadPeriodLoggedData(resultParameter, (DateTime)currentLoggingTime, (DateTime)currentLoggingTime);
                                            }
                                        }
                                        // selectedIndex starts at -1 and is passed by reference
                                        // for UpdateResultParameter to fill. Its final value is
                                        // not used here.
                                        int selectedIndex = -1;
                                        this.UpdateResultParameter(this.resultSelector, groupParameter, ParameterChange.Value, null, ref selectedIndex);
                                    }
                                }
                            }
                        }
                        else if (param != null)
                        {
                            // A selected element that is not a time history is not loaded. It only
                            // serves to refresh the result parameter.
                            int selectedIndex = -1;
                            this.UpdateResultParameter(this.resultSelector, groupParameter, ParameterChange.Value, null, ref selectedIndex);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// AfterChangeHandler for UpdateFinished event alias "UpdateFinished-X"
        /// </summary>
        /// <param name="sender">object that triggered the change</param>
        /// <param name="eventArgs">change arguments</param>
        protected override void UpdateFinishedGroup_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameterArray eventParameterGroup = sender as IParameterArray;
            if (eventParameterGroup == null)
            {
                return;     // required event parameter group not defined
            }

            // A Part of Int32.MinValue marks an array-level notification. Element-level parts
            // return here, before the array arguments are read.
            if ((int)eventArgs.Part != Int32.MinValue)
            {
                return;     // only general events are processed
            }

            // Array-level notifications are read as ParameterArrayEventArgs. Only Change does any
            // work, while Assign and Clear fall through.
            ParameterArrayEventArgs args = eventArgs as ParameterArrayEventArgs;
            switch (args.PartArray)
            {
                case ParameterArrayChange.Change: // Element of array has changed
					ParameterChange partElement = args.PartElement;
                    switch (partElement)
                    {
                        case ParameterChange.Value:
                        // Both a new value and a validation read from the instrument are handled,
                        // and only for the cell whose index equals the numeric resultSelector.
                        case ParameterChange.Validating: // read from instrument caused a change
				            int arrayIndex = args.Index;

                            IParameter groupIndexOfCellChanged = eventParameterGroup[arrayIndex];
                            if (arrayIndex == (int)this.resultSelector)
                            {
                                // In freeze mode the result output is updated and the current
                                // logging time is left alone.
                                if (this.freezeMode == true)
                                {
                                    this.outputParameters["UpdateFinished-Result"].Value = groupIndexOfCellChanged.Value;
                                }
                                else
                                {
                                    switch (partElement)
                                    {
                                        case ParameterChange.Value:
                                            DateTimeZone newcurrentLoggingTime = null;
                                            // The start-time source follows the cell index. Index
                                            // 0 always reads StartDateTime. Indexes 1 to 3 read
                                            // StartDateTime-Profile, -ProfileFast and -Report, and
                                            // only if that history holds at least one entry. Any
                                            // other index throws. For example, index 2 with an
                                            // empty fast history leaves newcurrentLoggingTime
                                            // null.
                                            switch (arrayIndex)
                                            {
                                                case 0:
                                                    newcurrentLoggingTime = (DateTimeZone)this.outputParameters["StartDateTime"].Value;
                                                    break;
                                                case 1:
                                                    if (((IParameterTimeHistory)this.outputParameters["StartDateTime-Profile"]).NumberEntries > 0)
                                                    {
                                                        newcurrentLoggingTime = ((DateTimeZone)this.outputParameters["StartDateTime-Profile"].Value);
                                                    }
                                                    break;
                                                case 2:
                                                    if (((IParameterTimeHistory)this.outputParameters["StartDateTime-ProfileFast"]).NumberEntries > 0)
                                                    {
                                                        newcurrentLoggingTime = (DateTimeZone)this.outputParameters["StartDateTime-ProfileFast"].Value;
                                                    }
                                                    break;
                                                case 3:
                                                    if (((IParameterTimeHistory)this.outputParameters["StartDateTime-Report"]).NumberEntries > 0)
                                                    {
                                                        newcurrentLoggingTime = (DateTimeZone)this.outputParameters["StartDateTime-Report"].Value;
                                                    }
                                                    break;
                                                default:
                                                    throw new InvalidOperationException(string.Format("MeasurementMachineLogging.UpdateFinishedGroup_AfterChangeHandler - unknown value='{0}' for 'OutputParameterGroupIndex'", arrayIndex));
                                            }
                                            // When no start time was found, CurrentLoggingTime-Set
                                            // keeps its previous value, but UpdateFinished-Result
                                            // is still written.
                                            if (newcurrentLoggingTime != null)
                                            {
                                                this.setupParameters["CurrentLoggingTime-Set"].Value = newcurrentLoggingTime;
                                            }
                                            this.outputParameters["UpdateFinished-Result"].Value = groupIndexOfCellChanged.Value;
                                            break;

                                        case ParameterChange.Validating:
                                            // Validating reacts only to an undefined cell, by
                                            // marking CurrentLoggingTime-Set undefined.
                                            // UpdateFinished-Result is not written in this branch.
                                            if (groupIndexOfCellChanged.Undefined == true)
                                            {
                                                this.setupParameters["CurrentLoggingTime-Set"].Undefined = true;
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                    break;

                case ParameterArrayChange.Assign:   // Element of array has been inserted
                    break;

                case ParameterArrayChange.Clear:   // Element of array has been removed
                    break;
            }
       }
       #endregion
       #endregion
    }
}
