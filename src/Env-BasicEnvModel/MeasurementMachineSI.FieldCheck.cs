/*
 * Controls a two-pass acoustic field check, recovers an interrupted logging measurement at
 * start-up, suspends and resumes the front end, and decides whether requested changes may go
 * ahead. Most public entry points wrap their work in Enter/Leave and drive the measurement through
 * stateMachine transitions. siCalibration's current state chooses what StartFieldCheck,
 * StopFieldCheck and PresetTimeReached do. InitializeFieldCheck saves three setup values that the
 * passes overwrite, and TerminateFieldCheck restores them, so the two must be called as a pair
 * around any StartFieldCheck calls. ConfirmChange returns true to allow a change and false to
 * refuse it, and may warn, query the user, save or reset on the way.
 */
using System;
using System.Configuration;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using System.Diagnostics;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	internal partial class MeasurementMachineSI : MeasurementMachineBase
	{
        #region Public methods

        /// <summary>
        /// Marks calibration active and moves it to its field-check start state. It then saves the
        /// AutoSave, StopMode and PresetTimespan setup values that StartFieldCheck overwrites. It
        /// runs without Enter/Leave and must come before StartFieldCheck, or TerminateFieldCheck
        /// will restore whatever the old* fields last held.
        /// </summary>
        public void InitializeFieldCheck()
        {
            siCalibration.CalibrationActive = true;
            siCalibration.SetFieldCheckStartState();
            // The casts require these parameters to hold AutoSave and StopMode values; any other
            // boxed type throws InvalidCastException here.
            oldAutoSave = (AutoSave)setupParameters["AutoSave"].Value;
            oldStopMode = (StopMode)setupParameters["StopMode"].Value;
            oldPresetTime = setupParameters["PresetTimespan"].ValueTimeSpan;
        }

        /// <summary>
        /// Ends the field check inside the critical section. It terminates calibration and marks
        /// both field-check outputs undefined so their last values no longer count as results. It
        /// restarts the state machine and puts back the setup values saved by InitializeFieldCheck.
        /// </summary>
        public void TerminateFieldCheck()
        {
            Enter();
            siCalibration.Terminate();
            outputParameters["FieldCheckDifferenceCPB"].Undefined = true;
            outputParameters["IntensityCPBLZeq"].Undefined = true;
            stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
            stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            setupParameters["AutoSave"].Value = oldAutoSave;
            setupParameters["StopMode"].Value = oldStopMode;
            setupParameters["PresetTimespan"].ValueTimeSpan = oldPresetTime;
            // Cleared last. While CalibrationActive is true, ResetSI returns early and
            // SetupChangeWarningNeeded reports no warning, so both stay suppressed until every
            // step above has finished.
            siCalibration.CalibrationActive = false;
            Leave();
        }

        /// <summary>
        /// Starts the pass that matches the calibration state. The first pass runs until stopped by
        /// hand. The second pass runs in preset mode for as long as the first pass lasted, so both
        /// passes cover the same duration. In any other state only Enter/Leave run.
        /// </summary>
        public void StartFieldCheck()
        {
            Enter();
            switch (siCalibration.CurrentCalibrationState)
            {
                // The state machine is stopped before the simulation type and calibration signal
                // change, then started again. AutoSave is forced off and StopMode set to Manual,
                // so this pass ends only through StopFieldCheck.
                case CalibrationState.FirstPassFieldCheck:
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                    ((SettingsSI)frontend.Settings).SimulationTypeSI = SimulationTypeSI.SIFieldCheck1;
                    frontend.Settings.CalibrationSignal = true;
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
                    setupParameters["AutoSave"].Value = AutoSave.off;
                    setupParameters["StopMode"].Value = StopMode.Manual;
                    siCalibration.AcousticCalibrationRunning = true;
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.StartAfterInternalCalib);
                    break;
                case CalibrationState.FirstPassDoneFieldCheck:
                    outputParameters["IntensityCPBLZeq"].Undefined = true;
                    // The first pass's elapsed time is read before the state machine is stopped
                    // and restarted below. It later becomes the second pass's preset length.
                    long elapsedTime = slowDisplayBuffer.ElapsedTime;
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                    ((SettingsSI)frontend.Settings).SimulationTypeSI = SimulationTypeSI.SIFieldCheck2;
                    frontend.Settings.CalibrationSignal = true;
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
                    setupParameters["AutoSave"].Value = AutoSave.off;
                    setupParameters["StopMode"].Value = StopMode.Preset;
                    // elapsedTime is divided by 1000 with integer division, so fractions are
                    // dropped. For example, 65 432 becomes 65 and gives a preset of 00:01:05,
                    // after which PresetTimeReached ends the second pass.
                    setupParameters["PresetTimespan"].Value = new TimeSpan(0, 0, (int)(elapsedTime / 1000));
                    siCalibration.AcousticCalibrationRunning = true;
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.StartAfterInternalCalib);
                    break;
            }
            Leave();
        }

        /// <summary>
        /// Stops according to the calibration state. During either pass it pauses the state machine
        /// and lets siCalibration handle the stop. During internal calibration, phase calibration
        /// or level detection it only turns off the calibration signal and the acoustic-running
        /// flag, with no state transition. LevelStable, FirstPassDoneFieldCheck and any unlisted
        /// state do nothing.
        /// </summary>
        public void StopFieldCheck()
        {
            Enter();
            switch (siCalibration.CurrentCalibrationState)
            {
                case CalibrationState.FirstPassFieldCheck:
                case CalibrationState.SecondPassFieldCheck:
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseContinue);
                    siCalibration.StopHandler();
                    break;
                case CalibrationState.InternalCalibration:
                case CalibrationState.InternalPhaseCalibration:
                case CalibrationState.LevelDetect:
                    frontend.Settings.CalibrationSignal = false;
                    siCalibration.AcousticCalibrationRunning = false;
                    break;
                case CalibrationState.LevelStable:
                    break;
                case CalibrationState.FirstPassDoneFieldCheck:
                    break;
            }
            Leave();
        }

        /// <summary>
        /// Finds the calibrator that goes with channel 1's active input. TopSocket selects the
        /// top-socket transducer and Direct the rear-socket one. The calibration setup's selected
        /// calibrator for that transducer then supplies siCalibration.CalibratorType. Any other
        /// input value throws InvalidOperationException.
        /// </summary>
        public void SetCalibratorType()
        {
            Enter();
            IPersistentDataTransducerDatabase td = model.PersistentData.TransducerDatabase;
            IPersistentDataTransducer socket = null;
            String acCh = Model.ChannelName(TChannels.Ch1);
            // The setup key is "Input" followed by the channel name that Model.ChannelName returns
            // for Ch1.
            InputEnum input = (InputEnum)model.SetupParameters["Input" + acCh].Value;
            switch (input)
            {
                case InputEnum.TopSocket: socket = td.GetTopSocketTransducer(TChannels.Ch1, true); break;
                case InputEnum.Direct: socket = td.GetRearSocketTransducer(TChannels.Ch1, true); break;
                default: throw new InvalidOperationException(String.Format("MeasurementMachineSI.CalibrationSettings - unknown Channel 1 'Input' value: {0}", input.ToString()));
            }

            IPersistentDataCalibrator cal = td.CalibrationSetup.SelectedCalibrator(socket);

            siCalibration.CalibratorType = cal.CalibratorType;
            Leave();
        }

        /// <summary>
        /// Clears Init and refCount so the nesting in ActionsBeforeChange/ActionsAfterChange starts
        /// fresh. It starts the measurement and, if a recovered project exists, clears its dirty
        /// flag and repairs markers. It then decides whether a logging measurement cut off by a
        /// power loss should continue.
        /// </summary>
        public override void StartUp()
        {
            Init = false;
            refCount = 0;

            // The GridCursor handler is detached while Start runs and attached again afterwards.
            // Removing before adding also means repeated StartUp calls leave exactly one
            // subscription.
            setupParameters["GridCursor"].AfterChange -= new ParameterEventHandler(GridCursorAfterChangeHandler);
            Start();
            setupParameters["GridCursor"].AfterChange += new ParameterEventHandler(GridCursorAfterChangeHandler);

            IPersistentDataProject templateProject = model.RecoveredProject;

            if (templateProject != null)
            {
                // Every model user is held busy, and later released, around the dirty-flag reset
                // and marker repair.
                for (int i = 0; i < model.ModelUsers.Count; i++) model.ModelUsers[i].WaitBusy(true); // nobody wants this event - we just want to clean the trace data        
                model.SystemParameters["ProjectDirty"].SetValue(false);
                templateModel.RepairMarkers();
                for (int i = 0; i < model.ModelUsers.Count; i++) model.ModelUsers[i].WaitBusy(false);
            }

            // First check if meas is running. At a power outage in Pause mode nothing will happen.
            bool measRun = model.Timers.TimerStart;

            // The timer is not running, so recovery is attempted. The appSetting
            // RestartProjectAutomatic must exist, because ToUpper is called on it directly, and
            // "yes" in any letter case enables the restart. Recovery also needs the user's last
            // state to be Running and the last template to be one of the nine logging types listed
            // below. Template names are matched exactly, including case.
            if (measRun == false)
            {
                // First check if this is automatic after blackout - identified on last saved project is a logging
                bool autoProjectRestart = ConfigurationManager.AppSettings["RestartProjectAutomatic"].ToUpper() == "YES";

                if (model.CurrentUser.initialLastMeasState == States.Running &&
                    (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLMLight" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_1" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPBLight1_3" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM-M" ||
                    model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB-M1_3"))
                {
                    // Without the automatic-restart setting nothing happens, and
                    // initialLastMeasState keeps its Running value.
                    if (autoProjectRestart)
                    {
                        for (int i = 0; i < model.ModelUsers.Count; i++)
                            model.ModelUsers[i].WaitBusy(true);

                        // Only the two enhanced logging templates read ContinuousLogging. Every
                        // other template goes to the remaining-time path.
                        bool continueLogging = false;
                        if (model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB" ||
                            model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingSLM")
                        {
                            continueLogging = setupParameters["ContinuousLogging"].ValueBoolean;
                        }
                        if (continueLogging == true)
                        {
                            // Let the PausContinue create a new outputParameters StartField.
                            PauseContinue();
                        }
                        else
                        {
                            // The remaining logging time is the total setting minus the first
                            // element of the ElapsedTime-Group output. For example, a total of
                            // 02:00:00 with 00:45:00 elapsed resets the total to 01:15:00 and
                            // resumes. If elapsed is equal to or greater than the total, logging
                            // is not resumed.
                            TimeSpan totTimeTotalSeconds = setupParameters["TotalLoggingTimespan"].ValueTimeSpan;

                            // The comparison uses whole seconds, truncated. A total of 3600 s
                            // against 3599.7 s elapsed gives 3600 − 3599 = 1, so logging resumes.
                            long totTimeSeconds = (long)totTimeTotalSeconds.TotalSeconds;
                            IParameterArray paramArray = (IParameterArray)outputParameters["ElapsedTime-Group"];
                            IParameter param = paramArray[0];
                            long elapsedSeconds = (long)param.ValueTimeSpan.TotalSeconds;

                            if ((totTimeSeconds - elapsedSeconds) > 0)
                            {
                                // Make totalLoggingTimespan equal to actual logging time remaining.
                                setupParameters["TotalLoggingTimespan"].AlwaysUpdate = true;
                                // The new total subtracts the exact TimeSpan, not the truncated
                                // seconds. AlwaysUpdate is set to true only around this one write.
                                setupParameters["TotalLoggingTimespan"].ValueTimeSpan = setupParameters["TotalLoggingTimespan"].ValueTimeSpan - param.ValueTimeSpan;
                                setupParameters["TotalLoggingTimespan"].AlwaysUpdate = false;
                                // Let the PausContinue create a new outputParameters StartField.
                                PauseContinue();
                            }
                        }
                        // Set to Paused whether or not logging resumed, so the Running condition
                        // above fails for this user on a later StartUp.
                        model.CurrentUser.initialLastMeasState = States.Paused;

                        for (int i = 0; i < model.ModelUsers.Count; i++)
                            model.ModelUsers[i].WaitBusy(false);
                    }
                }
            }
            else            // RepOn logging should always restart automatically.
            {
                // The timer was already running at start-up, so the auto-starter is started if one
                // exists.
                if (autoStarter != null)
                {
                    autoStarter.Start();
                }
            }
        }

        public override void Stop()
        {
            Enter();
            stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
            Leave();
        }

        /// <summary>
        /// WaitForUpdateDone is called only after Leave, so the wait does not hold the critical
        /// section.
        /// </summary>
        public override void Store()
        {
            Enter();
            stateMachine.DoTransition(SIStateMachine.StateTransitions.Store);
            Leave();
            slowDisplayBuffer.WaitForUpdateDone();
        }

        /// <summary>
        /// base.Suspend runs first. The detection flag is then cleared and Join blocks until the
        /// windscreen thread has ended. Only after that is the front end suspended inside the
        /// critical section.
        /// </summary>
        public override void Suspend()
        {
            base.Suspend();
            windScreenAutoDetectRunning = false;
            this.windScreenAutoDetectThread.Join();
            Enter();
            frontend.Suspend();
            Leave();
        }

        /// <summary>
        /// Reverses Suspend. The front end is resumed and started only when measurements are
        /// supported, and base.UnSuspend runs after it. A fresh Thread is created because a .NET
        /// Thread that has finished cannot be started again. The running flag is set before Start.
        /// </summary>
        public override void UnSuspend()
        {
            Enter();
            if (measurementsSupported)
            {
                frontend.UnSuspend();
                frontend.Start();
            }
            base.UnSuspend();

            windScreenAutoDetectRunning = true;
            windScreenAutoDetectThread = new Thread(WindScreenAutoDetectThread);
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0);
            Leave();
        }

        public override void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>
        /// Each case either allows the change, refuses it with a localized warning, or does the
        /// work that the change needs. Any change not listed falls to the default and is refused.
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change)
        {
            switch (change)
            {
                // Always allowed. During a measurement the DiskRemoved transition runs, and
                // try/finally makes sure Leave is called even if the transition throws.
                case ConfirmedChange.CurrentDeviceRemoved:
                    if (IsMeasuring())
                    {
                        Enter();
                        try
                        {
                            stateMachine.DoTransition(SIStateMachine.StateTransitions.DiskRemoved);
                        }
                        finally
                        {
                            Leave();
                        }
                    }
                    return true;

                // Refused during a measurement. Otherwise it records the project being left, which
                // is the current project if there is one and the temporary project if not, in
                // changedFromProject.
                case ConfirmedChange.CurrentDevice:
                    if (IsMeasuring())
                    {
                        String msg = model.Localization.GetString("GUI.Warning.NoDeviceChangeWhenMeasuring");
                        model.ShowMessage(msg, PopUpSeverity.Warning);
                        return false;
                    }
                    IPersistentDataProject project = null;
                    IPersistentDataProject currProject = model.CurrentProject;

                    if (currProject != null)
                    {
                        project = currProject;
                    }
                    else
                    {
                        project = model.TemporaryProject;
                    }
                    changedFromProject = project;
                    return true;

                case ConfirmedChange.CurrentJob:
                    if (IsMeasuring())
                    {
                        string msg = model.Localization.GetString("GUI.Warning.NoJobChangeWhenMeasuring");
                        model.ShowMessage(msg, PopUpSeverity.Warning);
                        return false;
                    }
                    return true;

                // Always allowed, with no measuring check. If a project is open, its recordings
                // are copied into a new temporary project. Its annotations then move to the device
                // level and are copied back, so both levels end up with the same set. Surfaces are
                // loaded from the temporary project, the current project is cleared, and the
                // measurement is reset and recalculated.
                case ConfirmedChange.CurrentJobSameDevice:

                    // Without an open project, the existing temporary project stays the source
                    // that surfaces are loaded from.
                    IPersistentDataProject oldProjectSI = model.TemporaryProject;
                    if (model.CurrentProject != null)
                    {
                        // Remove all temporary projects.
                        model.DeleteTemporaryProjects();

                        // Get the new temporary project.
                        oldProjectSI = model.TemporaryProject;

                        // Copy all sound recordings in the projhect to the new temporary project.
                        foreach (IStorageNode node in model.CurrentProject.StorageFolder.Nodes)
                        {
                            if (node.Type == StorageNodeType.Recording)
                            {
                                // Only Recording nodes are copied; every other node type in the
                                // project folder is left behind.
                                node.CopyTo(oldProjectSI.StorageFolder);
                            }
                        }

                        // Remove device level annotations.
                        IPersistentDataAnnotationCollection deviceAnnotations = model.CurrentDevice.AnnotationJob.Annotations;
                        // Always deletes index 0. The loop ends only if each Delete removes the
                        // entry from the collection.
                        while (deviceAnnotations.Count > 0)
                        {
                            deviceAnnotations[0].Delete();
                        }

                        // Move all current project annotations to the device level.
                        IPersistentDataAnnotationCollection projectAnnotations = model.CurrentProject.Annotations;
                        while (projectAnnotations.Count > 0)
                        {
                            // The same rule applies here: each MoveTo must take the annotation out
                            // of projectAnnotations, or Count never reaches 0.
                            projectAnnotations[0].MoveTo(model.CurrentDevice.AnnotationJob);
                        }

                        // Copy the device level annotations to the project level.
                        projectAnnotations = model.CurrentDevice.AnnotationJob.Annotations;
                        // An indexed loop is used here because CopyTo leaves the source collection
                        // unchanged.
                        for (int i = 0; i < projectAnnotations.Count; i++)
                        {
                            projectAnnotations[i].CopyTo(model.CurrentProject);
                        }
                    }

                    // Load saved surface(s) from previous project.
                    if (oldProjectSI != null)
                    {
                        LoadSurfaceData(GetPath(oldProjectSI, true, true));
                    }

                    model.CurrentProject = null;

                    SetupParameterChanged(false);

                    // The surface is put back on its first segment before the Reset transition, so
                    // measuring restarts from the beginning.
                    if (TotalSurface.CurrentSurface != null)
                    {
                        // Make sure the startSegment is the first segment.
                        TotalSurface.CurrentSurface.CurrentSegment = TotalSurface.CurrentSurface.FirstSegment;
                    }

                    Enter();
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                    Leave();

                    ((SIModel)templateModel).ResetSaveParameters();

                    // Segment and surface values are recalculated only when a current surface
                    // exists, but all surfaces are always recalculated.
                    if (TotalSurface.CurrentSurface != null)
                    {
                        TotalSurface.RecalculateSegmentValues();
                        TotalSurface.RecalculateSurfaceValues();
                    }
                    TotalSurface.RecalculateAllSurfaces();
          
                    return true;

                // Project and Template changes go through WarnIfNeeded, which may ask the user or
                // save a dirty project first.
                case ConfirmedChange.Project: // Controls when applying new time setting (not when confirm press ok).
                case ConfirmedChange.Template:
                    return WarnIfNeeded(change);

                // Power-off is refused after a long measurement. It is also refused while
                // CantStore is false, which is when there is data that could still be stored. Only
                // when neither holds is it allowed.
                case ConfirmedChange.PowerOff:
                    if (HasBeenMeasuringForLongPeriod())
                    {
                        String msg = model.Localization.GetString("GUI.Warning.NoPowerOffWhenMeasuring");
                        model.ShowMessage(msg, PopUpSeverity.Warning);
                        return false;
                    }
                    else if (CantStore == false)
                    {
                        String msg = model.Localization.GetString("GUI.Warning.NoPowerOffWhenUnsavedData");
                        model.ShowMessage(msg, PopUpSeverity.Warning);
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                // Refused with a warning while a setup-change warning would apply. Otherwise it is
                // allowed after a pass through the critical section.
                case ConfirmedChange.CurrentTransducer:
                case ConfirmedChange.Save:
                    if (SetupChangeWarningNeeded() == true)
                    {
                        String msg = model.Localization.GetString("GUI.Warning.NoChangeWhenUnsavedData");
                        model.ShowMessage(msg, PopUpSeverity.Warning, 5);
                        return false;
                    }
                    else
                    {
                        Enter();

                        if (model.CurrentProject != null)
                        {
                            if (change == ConfirmedChange.Project ||
                                change == ConfirmedChange.Template)
                            {
                                if (systemParameters["ProjectDirty"].ValueBoolean == true &&
                                    templateModel.CurrentProjectIsSaved == true &&
                                    stateMachine.Running == false)
                                {
                                    model.SaveProject(false);
                                }
                            }
                        }
                        Leave();
                    }
                    return true;

                // Date and time-zone changes are refused only after a long measurement, and the
                // message key chosen depends on which of the two was requested.
                case ConfirmedChange.DateTime:
                case ConfirmedChange.TimeZone:
                    if (HasBeenMeasuringForLongPeriod())
                    {
                        string msgKey = "";
                        switch (change)
                        {
                            case ConfirmedChange.DateTime:
                                msgKey = "GUI.Warning.NoDateTimeChangeWhenMeasuring";
                                break;
                            case ConfirmedChange.TimeZone:
                                msgKey = "GUI.Warning.NoTimeZoneChangeWhenMeasuring";
                                break;
                        }
                        string msg = model.Localization.GetString(msgKey);
                        model.ShowMessage(msg, PopUpSeverity.Warning);
                        return false;
                    }
                    return true;

                // Refused while the auto-starter runs by timer. Otherwise it is allowed only when
                // the state machine is not running, and that state is read inside the critical
                // section.
                case ConfirmedChange.Setup:
                    if (autoStarter != null &&
                        autoStarter.RunByTimer == true)
                    {
                        return false;
                    }
                    else
                    {
                        Enter();
                        bool retVal = (stateMachine.Running == false);
                        Leave();
                        return retVal;
                    }

                // Refused once the current surface has any recorded segments. Otherwise
                // WarnIfNeeded decides. With no surface at all the change is allowed.
                case ConfirmedChange.Surface: // When pressing the SURFACE button.
                    if (TotalSurface != null && TotalSurface.CurrentSurface != null)
                    {
                        if (TotalSurface.CurrentSurface.SegmentRecordings > 0)
                        {
                            String msg = model.Localization.GetString("GUI.Warning.SegmentsMeasured");
                            model.ShowMessage(msg, PopUpSeverity.Warning);
                            return false;
                        }
                        else
                        {
                            return WarnIfNeeded(change);
                        }
                    }
                    return true;

                // Allowed only when no surface holds data. A null TotalSurface refuses this
                // change, while the single-surface case above allows it.
                case ConfirmedChange.AllSurfaces:
                    if (TotalSurface != null)
                    {
                        if (TotalSurface.AnyData() == true)
                        {
                            String msg = model.Localization.GetString("GUI.Warning.SegmentsMeasured");
                            model.ShowMessage(msg, PopUpSeverity.Warning);
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes are ignored while Init is true, and negative values are stored as 0. For example,
        /// setting −1 leaves 0.
        /// </summary>
        private int DontStopStartMeasurement
        {
            get { return dontStopStartMeasurement; }
            set
            {
                if (Init) return;

                dontStopStartMeasurement = value;
                if (dontStopStartMeasurement < 0) dontStopStartMeasurement = 0;
            }
        }
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Reports through stopMeasurement whether the running measurement must stop. Unsupported
        /// measurements and the idle state return true with a stop. Pause returns true without a
        /// stop. An active measurement asks the user: Cancel returns false, and OK returns true
        /// with a stop.
        /// </summary>
        private bool ConfirmChangeSurface(out bool stopMeasurement)
        {
            if (measurementsSupported == false)
            {
                stopMeasurement = true;
                return true;
            }

            stopMeasurement = true;
            if (stateMachine.Pause == true)
            {
                stopMeasurement = false;
                return true;
            }
            else if (IsMeasuring() == true)
            {
                stopMeasurement = true;

                String msg = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                PopUpAnswer ans = model.QueryUser(msg, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);

                if (ans == PopUpAnswer.Cancel)
                {
                    return false;
                }
            }
            else
            {
                stopMeasurement = true;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Does nothing while a field check is active. The flag is read inside the critical
        /// section, which is released before ConfirmChange because that call may query the user and
        /// enters the section itself. The Reset transition runs only if ConfirmChange allows the
        /// change.
        /// </summary>
        public void ResetSI()
        {
            Enter();
            Boolean calibActive = siCalibration.CalibrationActive;
            Leave();
            if (calibActive)
                return;
            if (ConfirmChange(ConfirmedChange.Project))
            {
                Enter();
                stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                Leave();
            }
        }

        /// <summary>
        /// While a warning applies, it asks the user and refuses only on Cancel. With no warning,
        /// and for Project or Template changes only, it saves the open project first if that
        /// project is dirty, already saved and not running. Every path except Cancel returns true.
        /// </summary>
        private bool WarnIfNeeded(ConfirmedChange change)
        {
            if (SetupChangeWarningNeeded() == true)
            {
                string msg = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                PopUpAnswer ans = model.QueryUser(msg, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                if (ans == PopUpAnswer.Cancel)
                {
                    return false;
                }
            }
            else
            {
                Enter();
                if (model.CurrentProject != null)
                {
                    if (change == ConfirmedChange.Project ||
                        change == ConfirmedChange.Template)
                    {
                        if (systemParameters["ProjectDirty"].ValueBoolean == true &&
                            templateModel.CurrentProjectIsSaved == true &&
                            stateMachine.Running == false)
                        {
                            model.SaveProject(false);
                        }
                    }
                }
                Leave();
            }
            return true;
        }

        /// <summary>
        /// Warns only while a measurement is running and no field check is active; a null
        /// siCalibration counts as inactive.
        /// </summary>
        protected override bool SetupChangeWarningNeeded()
        {
            bool ret = false;
            if (IsMeasuring())
            {
                // Any control measurement functions active gives no warnings.
                if (siCalibration == null || !siCalibration.CalibrationActive)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Does nothing when measurements are unsupported. With an open project of this template
        /// type, the setup is saved to the project. A template parameter also marks the template
        /// dirty, both in that case and when no project is open. A project of another template type
        /// changes nothing.
        /// </summary>
        protected override void SetupParameterChanged(bool templateParameter)
        {
            if (measurementsSupported)
            {
                if (model.CurrentProject != null)
                {
                    if (model.CurrentProject.TemplateTypeName == templateModel.TemplateTypeName)
                    {
                        SaveSetupToProject(false);

                        if (templateParameter == true)
                        {
                            systemParameters["TemplateDirty"].SetValue(true);
                        }
                    }
                }
                else if (templateParameter == true)
                {
                    systemParameters["TemplateDirty"].SetValue(true);
                }
            }
        }

        /// <summary>
        /// awaitChangesToSetup counts batched setup changes. A final change decrements it, and the
        /// setup is saved only when it reaches 0. For example, starting at 2, two calls with true
        /// give 1 with no save, then 0 with a save. A call with false saves only if the count is
        /// already 0. When saving is not possible, the count is reset to 0.
        /// </summary>
        protected void SaveSetupToProject(bool finalChangesMade)
        {
            if (measurementsSupported &&
                model.CurrentProject != null &&
                model.IsLoadingTemplateOrProject == false)
            {
                if (finalChangesMade == true)
                {
                    awaitChangesToSetup--;
                }
                if (awaitChangesToSetup == 0)
                {
                    templateModel.SaveSetup(model.CurrentProject.StorageFolder, false);
                }
            }
            else
            {
                awaitChangesToSetup = 0;
            }
        }

        /// <summary>
        /// Returns null for every call, so no sound annotation is created.
        /// </summary>
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            return null;
        }

        /// <summary>
        /// Runs only when measurements are supported. For a single channel both range settings end
        /// up disabled. For both channels they are disabled and then enabled, so the net result is
        /// enabled. Any other value leaves them unchanged.
        /// </summary>
        protected override void ChannelUsedAfterChangeHandlerDerived(ChannelUsed channelUsed)
        {
            if (measurementsSupported)
            {
                switch (channelUsed)
                {
                    case ChannelUsed.Channel1:
                    case ChannelUsed.Channel2:
                        model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch1)].Enabled = false;
                        model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
                        break;
                    
                    case ChannelUsed.BothChannels:
                        model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch1)].Enabled = false;
                        model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
                        model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch1)].Enabled = true;
                        model.SetupParameters["RangeSetting" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
                        break;
                }

            }
        }

        public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
        {
        }

        #endregion Private methods

        #region Methods
        public override void ExecuteTriggerInput()
        {
        }

        /// <summary>
        /// Moves a list parameter one step forward. The value is matched as a string against the
        /// first explicit-list element of its value domain. With a list [a, b, c] and the value b,
        /// the result is c, and at c it stays c. The loop has no break, but it compares against the
        /// value captured before the loop, so the parameter moves at most one step. Objects that
        /// are not IParameter are ignored.
        /// </summary>
        public void NextFrequency(Object anObject)
        {
            IParameter parameter = anObject as IParameter;
            if (parameter != null)
            {
                String paramValue = parameter.ValueString;
                IValueDomainExplicitList domList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                Object[] dirs = domList.ListValues;
                for (int i = 0; i < dirs.Length; i++)
                {
                    if (paramValue == (String)dirs[i])
                    {
                        if (i != dirs.Length - 1)
                        {
                            parameter.Value = dirs[i + 1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of NextFrequency: with [a, b, c] and the value b, the result is a, and the
        /// first entry stays where it is.
        /// </summary>
        public void PreviousFrequency(Object anObject)
        {
            IParameter parameter = anObject as IParameter;
            if (parameter != null)
            {
                String paramValue = parameter.ValueString;
                IValueDomainExplicitList domList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];

                Object[] dirs = domList.ListValues;
                for (int i = 0; i < dirs.Length; i++)
                {
                    if (paramValue == (String)dirs[i])
                    {
                        if (i != 0)
                        {
                            parameter.Value = dirs[i - 1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for every mode and flag value.
        /// </summary>
        public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
        {
            return null;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Before a change, the measurement is stopped only at the outermost level. Each nested
        /// call raises refCount by one, and both of these methods are skipped while Init is true.
        /// </summary>
        protected override void ActionsBeforeChange()
        {
            if (Init) return;
            if (refCount == 0)
            {
                Stop();
            }
            refCount++;
        }
        /// <summary>
        /// Each call lowers refCount, and the measurement restarts when the count reaches 0. For
        /// example, two nested changes give Stop and 1, then 2, then 1, then 0 and Start. An extra
        /// call without a matching Before call drives the count below 0 and throws.
        /// </summary>
        protected override void ActionsAfterChange()
        {
            if (Init) return;
            refCount--;

            if (refCount == 0)
            {
                Init = false;
                Start();
            }
            else if (refCount < 0)
            {
                throw new Exception("Missing BeforeChangeHandler refCount < 0");
            }
        }
        #endregion

        //-----------------------------------------------------------------
        // CallBacks from FrontEnd
        //-----------------------------------------------------------------

        protected override void PresetTimeAllowed(out bool allow)
        {
            // Does not block. If the critical section is busy, allow stays false. When the section
            // is taken and the measurement is running, it pauses through PauseFromPresetTime and
            // reports allow as true.
            allow = false;
            if (criticalSection.TryEnter() == true)
            {
                if (stateMachine.Running == true)
                {
                    allow = true;
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseFromPresetTime);
                }
                criticalSection.Leave();
            }
        }

        /// <summary>
        /// The second field-check pass ends here: PresetTimeReached is sent and siCalibration
        /// handles the stop, without TryEnter. In every other case the preset end either stores or
        /// only cleans up. Storing happens when temporal variability is enabled, and otherwise only
        /// if AutoSave is on.
        /// </summary>
        protected override void PresetTimeReached()
        {
            if (siCalibration != null)
            {
                if (siCalibration.CurrentCalibrationState == CalibrationState.SecondPassFieldCheck)
                {
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.PresetTimeReached);
                    siCalibration.StopHandler();
                    return;
                }
            }

            // The value returned by TryEnter is handed back unchanged to TryLeave at the end.
            bool restoreThreadMode = TryEnter();

            bool autoStore;

            if (siTemporalVariability.Enabled == true)
            {
                autoStore = true;
            }
            else
            {
                autoStore = (AutoSave)model.SetupParameters["AutoSave"].Value == AutoSave.on;
                if (TotalSurface.CurrentSurface != null)
                {
                    // The surface is paused only on the non-temporal path; with temporal
                    // variability enabled its state is left unchanged.
                    TotalSurface.CurrentSurface.State = SegmentState.Paused;
                }
            }

            switch (autoStore)
            {
                case false:
                    // Let stateMachine clean up
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.PresetTimeReached);
                    break;

                case true:
                    stateMachine.DoTransition(SIStateMachine.StateTransitions.PresetTimeReachedStore);
                    break;
            }

            TryLeave(restoreThreadMode);
        }

        public override void EscapeTimeReached()
        {
        }

        public override void BuildupTimeReached()
        {
        }

        /// <summary>
        /// The PauseContinue transition runs inside the critical section, and the trace line is
        /// written after Leave.
        /// </summary>
        public override void MeasurementDone()
        {
            Enter();
            stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseContinue);
            Leave();
            Trace.WriteLine("MeasurementDone");
        }

        /// <summary>
        /// The done argument is ignored, so the AutorangeDone transition is sent on every call.
        /// </summary>
        public override void AutorangeDone(bool done)
        {
            bool restoreThreadMode = TryEnter();
            stateMachine.DoTransition(SIStateMachine.StateTransitions.AutorangeDone);
            TryLeave(restoreThreadMode);
        }

        //---------------------------------------------------
        // Time remaining
        //---------------------------------------------------
        protected override TimeSpan TimeRemaining()
        {
            // Returns TimeSpan.MinValue for every call instead of a computed remaining time.
            return TimeSpan.MinValue;
        }


    }
}
