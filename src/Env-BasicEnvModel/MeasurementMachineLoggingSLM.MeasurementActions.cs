/*
 * Handles user and hardware actions on a logging sound level meter: start, pause and continue,
 * reset, calibration, event and exclude markers, trigger inputs and marker navigation. Most
 * actions take the machine lock with Enter/Leave or TryEnter/TryLeave, return early while a
 * calibration is active, and then move the measurement state machine or toggle a marker through
 * ActiveMarkerControl. Before a start or continue, PauseContinue runs checks and user prompts
 * without the lock. It takes the lock only for the post-processing reset, the CIC decision and the
 * state transition. Reset and PresetTimeAllowed share the startWithCIC, currentCICType and
 * presetTimeCIC fields with PauseContinue to decide when a CIC calibration runs before or during a
 * measurement.
 */
using System;
using System.Threading;
using System.IO;
using PRIROLOR.BasicEnv.Application;

using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Class for the measurement machine instance for template Sound Level Meter !CPB'.
    /// </summary>
    internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
    {
        #region public methods        
        /// <summary>
        /// Checks the disk format and the disk speed.
        /// </summary>
        /// <returns>False if the disk is not in the default format or does not have the required speed, otherwise true.</returns>
        protected override bool TemplateSpeedTestResult()
        {
            // Starts as true, so a DiskSpeed value that the switch below does not list leaves the
            // result true.
            bool result = true;
            int fileSystemStatus;
            // Diskformat check
            DiskToolsWrapper.CheckDiskFormat(model.CurrentDevice.StorageDevice.DevicePath, out fileSystemStatus);
            // A status of 0 shows the format message and returns false at once, so the speed test
            // is skipped.
            if (fileSystemStatus == 0)
            {       // Disk is formatted non FAT32 or no filesystem exists
                model.QueryUser(this.model.Localization.GetString("GUI.Explorer.NonDefaultDiscFormat"), PopUpButtons.Ok, PopUpSeverity.Information);
                result = false;
                return result;
            }
            else
            {
                //  Diskformat is correct or Disk is unformatted 		
                model.MakeSpeedTest(model.CurrentDevice);

                // MakeSpeedTest has just updated DiskSpeed on the current device, and the result
                // is taken from that value.
                switch (model.CurrentDevice.DiskSpeed)
                {
                    // Disk does not have the speed required
                    case DiskSpeedStatus.Ok:
                    case DiskSpeedStatus.Unknown:
                        result = false;
                        break;

                    // passed the speed test
                    case DiskSpeedStatus.Fail:
                        result = true;
                        break;
                }
                return result;
            }
        }
        
        /// <summary>
        /// Pause/continue measurements.
        /// </summary>
        public override void PauseContinue()
        {
            // Only the calibration flag is read under the lock. The lock is released before the
            // checks and prompts below, and retaken further down for the transition.
            Enter();
            if (calibration.CalibrationActive)
            {
                Leave();
                return;
            }
            Leave();

            if (traceParameterUsage.TraceInfo)
            {
                // With trace output on, the state name is written and an open saved project is
                // left open. With trace output off, a saved project is closed.
                this.TraceOutputParameterUsage(this.stateMachine.CurrentState == MeasurementStateMachine.States.Running ? "Pausing" : "Continuing");
            }
            else
            {
                if (this.templateModel.CurrentProjectIsSaved)
                {
                    this.templateModel.CloseProject();
                }
            }


            // Paused or Stored means this call starts or continues a measurement. Each check in
            // this block that fails returns before the lock is retaken, so no transition happens
            // and the state stays as it was.
            if ((stateMachine.CurrentState == MeasurementStateMachine.States.Paused) ||
                (stateMachine.CurrentState == MeasurementStateMachine.States.Stored))
            {
                Boolean restartAutomatic=false;
                PopUpAnswer ret;
                // usedBufferSize is not used again in this method.
                double usedBufferSize = this.BytesRecordedPerSecond;
                if (!lC.Valid())
                {
                    return;
                }

                if (!this.setupParamValidation.Validate())
                {
                    return;
                }
                // The app setting is compared after upper-casing, so "yes", "Yes" and "YES" all
                // enable the automatic restart prompts.
                restartAutomatic = System.Configuration.ConfigurationManager.AppSettings["RestartProjectAutomatic"].ToUpper() == "YES";
                // The speed test runs only when automatic restart is on and the user's last state
                // was not a running calibration.
                if (this.model.CurrentUser.initialLastMeasState != States.RunningCalib)
                {
                    if (restartAutomatic)
                        if (!this.SpeedTestResult())
                            return;
                }

                // A start on the main device is refused with an error popup. Measuring needs a
                // removable card.
                if (this.model.CurrentDevice.IsMainDevice)
                {
                    this.model.QueryUser(this.model.Localization.GetString("GUI.SDCardRequired"), PopUpButtons.Ok, PopUpSeverity.Error);
                    return;
                }
                if (this.model.CurrentUser.initialLastMeasState != States.RunningCalib)
                {
                    // The gain query appears only when all of these hold: automatic restart is on,
                    // TimerStart is false, sound recording is not Off, automatic gain control is
                    // On, and the query flag is set.
                    if ((restartAutomatic) && (this.model.Timers.TimerStart == false) &&
                       ((SoundRecordingMode)this.model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off) &&
                                            ((AutomaticGainControlType)this.model.SetupParameters["SoundRecordingAutomaticGainControl"].Value == AutomaticGainControlType.On) &&
                                            (this.model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean))
                    {
                        // Automatic gain is on, query if sound recording should be used to store AGC settings, (settings loaded)
                        ret = this.model.QueryUser(this.model.Localization.GetString("GUI.SoundAutomaticGainQuery"), PopUpButtons.YesAndNo, PopUpSeverity.Information, this.model.Localization.GetString("GUI.General.MessageBoxPrompt"));
                        if (ret == PopUpAnswer.No)
                        {
                            return;
                        }
                        else if (ret == PopUpAnswer.Cancel)
                        {
                            return;
                        }
                        else if (ret == PopUpAnswer.Yes)
                        {
                            // Answering Yes clears the query flag so the question is not asked
                            // again, and SetupParameterChanged(true) applies the change.
                            this.model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean = false;
                            this.SetupParameterChanged(true);
                        }
                    }
                }

                // An ElapsedTime of 0 means nothing has been recorded yet. Only then are the
                // transducer warnings shown and the logging time reset to now.
                if (this.slowDisplayBuffer.ElapsedTime == 0)
                {
                    templateModel.PostProcessingResumeUpdate(false);
                    if ((this.HardwareCCLDIncompatible) && (this.model.CurrentUser.initialLastMeasState != States.RunningCalib))
                    {
                        if ((restartAutomatic) && (this.model.Timers.TimerStart == false))
                        {
                            this.model.QueryUser(this.model.Localization.GetString("GUI.CCLDRequireUpdate"), PopUpButtons.Ok, PopUpSeverity.Warning);
                        }
                    }

                    // A Cancel answer is not compared here, so only a No answer stops the start.
                    if ((this.CCLDTransducerOnTopSocket()) && (this.model.CurrentUser.initialLastMeasState != States.RunningCalib))
                    {
                        if ((restartAutomatic) && (this.model.Timers.TimerStart == false))
                        {
                            ret = this.model.QueryUser(this.model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                            if (ret == PopUpAnswer.No)
                            {
                                return;
                            }
                        }
                    }

                    // The DateTimeZone object is created once and reused afterwards. Later starts
                    // only overwrite its DateTime, so holders of the reference see the new time.
                    if (currentLoggingTime == null)
                    {
                        currentLoggingTime = new DateTimeZone(System.DateTime.Now);
                    }
                    else
                    {
                        currentLoggingTime.DateTime = System.DateTime.Now;
                    }
                }

                // Zero available space refuses the start. Otherwise the user is asked when the
                // disk holds fewer seconds than the buffer's remaining time, for example 600 s of
                // disk against 3600 s remaining.
                if (this.AvailableDiskSpace(true) == 0)
                {
                    this.model.QueryUser(this.model.Localization.GetString("GUI.NoDiskSpaceForMeas"), PopUpButtons.Ok, PopUpSeverity.Warning);
                    return;
                }
                else
                {
                    if ((diskTimeRemainingSeconds < slowDisplayBuffer.TimeRemaining) && (this.model.CurrentUser.initialLastMeasState != States.RunningCalib))
                    {
                        if (restartAutomatic)
                        {
                            ret = this.model.QueryUser(this.model.Localization.GetString("GUI.InsufficientDiskSpace"), PopUpButtons.YesAndNo, PopUpSeverity.Information);
                            if (ret == PopUpAnswer.No)
                            {
                                return;
                            }
                        }
                    }
                }

                // When no template is current, the SaveTemplate command runs before the
                // measurement starts.
                if (this.model.CurrentTemplate == null)
                {
                    this.model.Commands["SaveTemplate"].Execute();
                }
            }

            // Display buffers are resumed outside the lock, before the lock is taken for the
            // transition.
            DisplayBuffersSuspendUpdate(false);

            Enter();
            if (this.isToneAssessmentTemplate && this.toneProc != null)
            {
                this.toneProc.PauseContinue();
            }
            // Post-processing parameters are reset when leaving Stored, or when leaving Paused
            // with nothing recorded. A paused measurement that has data keeps them.
            PostProcessingNoise post = templateModel.PostProcessingNoise;
            if (post != null)
            {
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
                {
                    post.ResetParameters();
                }
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused)
                {
                    if (slowDisplayBuffer.ElapsedTime == 0)
                    {
                        post.ResetParameters();
                    }
                }
            }
            try
            {
                // When CICCheck is on, a CIC calibration can replace the plain PauseContinue
                // transition. In each CIC branch the method returns from inside the try, so the
                // finally still releases the lock.
                if (this.setupParameters["CICCheck"] != null && ((OffOn)this.setupParameters["CICCheck"].Value == OffOn.on))   //CIC switch on is a condition without which CIC must not be started
                {
                    switch (this.stateMachine.CurrentState)
                    {
                        case MeasurementStateMachine.States.Paused:
                        case MeasurementStateMachine.States.Stored:
                            // startWithCIC is set by Reset when the reset does not leave the
                            // machine Running. The next start then begins with a
                            // before-measurement CIC instead of running directly.
                            if (this.startWithCIC)
                            {
                                // For an actuator transducer on the sound recording channel, the
                                // actuator setting is switched off; for any other transducer it is
                                // cleared.
                                if (ActuatorTransducer())
                                {
                                    frontend.Settings.Actuator = false;
                                }
                                else
                                {
                                    frontend.Settings.ClearActuator();
                                }
                                this.StartCICCalibrationInternal(CICType.BeforeMeasCIC);
                                return;
                            }
                            // A start without CIC marks the type as Reserved. PresetTimeAllowed
                            // later checks for Reserved to run a CIC when the preset time elapses.
                            this.currentCICType = CICType.Reserved;
                            break;
                        case MeasurementStateMachine.States.Running:
                            // Pausing a running measurement with CICCheck on starts an
                            // in-measurement CIC and returns, so the PauseContinue transition is
                            // not made here.
                            this.StartCICCalibrationInternal(CICType.CICInTemplateWork);
                            return;
                    }
                }
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Handles measurements behaviour, when manual time elapsed.
        /// </summary>
        /// <param name="allow">Indicates, whether preset time allowed.</param>
        protected override void PresetTimeAllowed(out bool allow)
        {
            // The result stays false when the lock cannot be taken at once, so the preset-time
            // pause is not applied on that call.
            allow = false;
            if (this.criticalSection.TryEnter())
            {
                // A Running measurement that was started without CIC (Reserved) and has CICCheck
                // on gets a CIC when the preset time elapses. It is started on a separate thread
                // that calls DoStartCICCalibration.
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Running && CICType.Reserved == this.currentCICType
                    && this.setupParameters["CICCheck"] != null && ((OffOn)this.setupParameters["CICCheck"].Value == OffOn.on))
                {
                    // presetTimeCIC marks that this CIC came from the preset time, so the cleanup
                    // below runs once the CIC type has become NoCIC.
                    this.presetTimeCIC = true;
                    Thread cicStart = new Thread(new ThreadStart(DoStartCICCalibration));
                    cicStart.Name = "CICCalibrationStart";
                    cicStart.Start();
                }
                // Only the NoCIC type allows the preset-time pause. With the Reserved type just
                // handled above, allow stays false on this call.
                if (this.currentCICType == CICType.NoCIC)
                {
                    allow = true;

                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseFromPresetTime);
                    if (this.presetTimeCIC)
                    {
                        this.presetTimeCIC = false;
                        // The exclude marker added automatically during the CIC is closed through
                        // CICBackErase using the buffer's stop time.
                        if (this.excludeMarkerActive)
                        {   // Automatically added exclude marker has to be deleted 
                            CICBackErase(false);
                        }

                        this.calibration.CICCalibrationActive = false;
                        // The preset time mode stored in oldPresetTimeMode is written back to the
                        // frontend.
                        frontend.Settings.PresetTimeMode = this.oldPresetTimeMode;
                        // reset calibration.CurrentCalibrationState
                        calibration.CurrentCalibrationState = CalibrationState.Stopped;

                        this.CICAutomaticRunningReset();
                    }
                }
                // Released only inside the if, because the lock is held only when TryEnter
                // succeeded.
                criticalSection.Leave();
            }
        }

        /// <summary>
        /// Thread entry for the preset-time CIC. It passes PresetTimeAfterCIC so the CIC is known
        /// to follow an elapsed preset time.
        /// </summary>
        protected void DoStartCICCalibration()
        {
            this.StartCICCalibration(CICType.PresetTimeAfterCIC);
        }
        
        /// <summary>
        /// Removes the events from the event queue of logging.
        /// </summary>
        public override void BackErase()
        {
            // The lock is held for the whole method. The early return on an active calibration
            // still releases it in the finally.
            Enter();
            try
            {
                DateTimeZone exclude = null;

                if (calibration.CalibrationActive)
                {
                    return;
                }
                // On the 2250 family and the 2270, the exclude marker also drives sound recording.
                // The second argument is the negated marker flag, so an inactive marker starts
                // exclude recording and an active one stops it.
                if (model.InstrumentType == InstrumentTypes.Type2250Light || model.InstrumentType == InstrumentTypes.Type2250
                        || model.InstrumentType == InstrumentTypes.Type2250MatronLight|| model.InstrumentType == InstrumentTypes.Type2270)
                {
                    exclude = SoundRecording(SoundRecordingMode.Exclude, !excludeMarkerActive);

                    // A MinValue timestamp is returned when sound recording is off, and the
                    // display buffer's stop time is used instead.
                    if (exclude.DateTime == DateTime.MinValue)
                    {
                        // SoundRecording switched Off
                        exclude = fastLoggingDisplayBuffer.StopDateTimeZone;
                    }
                }
                else if (model.InstrumentType == InstrumentTypes.TypeUnknown)
                {
                    // Any instrument type not listed here leaves exclude as null when it reaches
                    // ActiveMarkerControl.
                    exclude = fastLoggingDisplayBuffer.StopDateTimeZone;
                }

                // The flag is passed by ref, so ActiveMarkerControl can change
                // excludeMarkerActive. StopActiveEvents relies on a second call to end the marker
                // that is open.
                this.ActiveMarkerControl((short)MarkerRegister.Exclude, exclude, ref excludeMarkerActive);
            }
            finally
            {
                Leave();
            }

        }

        protected void CICBackErase(bool reduceMarker)
        {
            DateTimeZone exclude;
            // With reduceMarker the timestamp is moved back one second from the buffer stop time,
            // for example a stop at 10:00:05 gives 10:00:04.
            if (reduceMarker)
            {       // exclude period of a full second, that has to be reduced
                exclude = new DateTimeZone(fastLoggingDisplayBuffer.StopDateTimeZone.DateTime.AddSeconds(-1));
            }
            else
            {
                exclude = fastLoggingDisplayBuffer.StopDateTimeZone;
            }
            // Unlike BackErase, this takes no lock and does not start or stop sound recording. It
            // only toggles the exclude marker.
            ActiveMarkerControl((short)MarkerRegister.Exclude, exclude, ref excludeMarkerActive);
        }
        /// <summary>
        /// Sets event to logging.
        /// </summary>
        public override void Event()
        {
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    //Event pressed during calibration
                    return;
                }
                // When measurements are supported, sound recording for image capture is handled
                // even in view finder mode. The event marker is set only outside that mode.
                if (measurementsSupported)
                {
                    SoundRecordingOnImageCapture();
                }
                if (!this.isViewFinderModeON)
                {
                    DateTimeZone time = null;
                    if (model.InstrumentType == InstrumentTypes.Type2250Light || model.InstrumentType == InstrumentTypes.Type2250
                        || model.InstrumentType == InstrumentTypes.Type2250MatronLight|| model.InstrumentType == InstrumentTypes.Type2270)
                    {
                        // The negated eventMarkerActive flag starts all-events recording when no
                        // event marker is open and stops it when one is.
                        time = SoundRecording(SoundRecordingMode.AllEvents, !eventMarkerActive);

                        if (time.DateTime == DateTime.MinValue)
                        {
                            // SoundRecording switched Off
                            time = fastLoggingDisplayBuffer.StopDateTimeZone;
                        }
                    }
                    else if (model.InstrumentType == InstrumentTypes.TypeUnknown)
                    {
                        time = fastLoggingDisplayBuffer.StopDateTimeZone;
                    }

                    // Instrument types other than those listed above pass a null time here.
                    this.ActiveMarkerControl((short)MarkerRegister.Event, time, ref eventMarkerActive);
                }

            }
            finally
            {
                Leave();
            }

        }

        /// <summary>
        /// Sets light event to logging.
        /// </summary>
        public override void LightEvent()
        {
            Enter();
            try
            {
                // Follows the same steps as Event, but for the light marker and its
                // lightMarkerActive flag. There is no image capture or view finder check.
                if (calibration.CalibrationActive)
                {
                    return;
                }

                DateTimeZone time=null;
                if (model.InstrumentType == InstrumentTypes.Type2250Light || model.InstrumentType == InstrumentTypes.Type2250 
                        || model.InstrumentType == InstrumentTypes.Type2250MatronLight|| model.InstrumentType == InstrumentTypes.Type2270)
                {
                    time = SoundRecording(SoundRecordingMode.AllEvents, !lightMarkerActive);

                    if (time.DateTime == DateTime.MinValue)
                    {
                        // SoundRecording switched Off
                        time = fastLoggingDisplayBuffer.StopDateTimeZone;
                    }
                }
                else if (model.InstrumentType == InstrumentTypes.TypeUnknown)
                {
                    time = fastLoggingDisplayBuffer.StopDateTimeZone;
                }

                this.ActiveMarkerControl((short)MarkerRegister.Light, time, ref lightMarkerActive);
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Sets new sound marker with annotation for selected time interval
        /// </summary>
        /// <param name="startTime">Start time of the new marker</param>
        /// <param name="stop">Stop time of the new marker</param>
        public virtual void SoundDragSelect(DateTimeZone startTime, DateTimeZone stop)
        {
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }
                // The marker output parameter is passed to the sound recording block, which does
                // the selection and reports a status.
                IParameterTimeHistory markerParam = (IParameterTimeHistory)this.outputParameters[soundMarkerParameter];
                DragSelectStatus result = this.soundRecordingBlock.SoundDragSelect(startTime, stop, markerParam);
                string dragResult = null;
                // Only the two denial statuses produce a warning popup. Any other status shows
                // nothing.
                if (result == DragSelectStatus.Denied_RecordingIsActive)
                {
                    string denyMessage = model.Localization.GetString("GUI.SoundRecordingIsActive");
                    dragResult = denyMessage;
                }
                else if (result == DragSelectStatus.Denied_NoRelevantDataInBuffer)
                {
                    dragResult = this.model.Localization.GetString("GUI.NoRelevantDataInBuffer");
                }
                if (dragResult != null)
                {
                    this.model.QueryUser(dragResult, PopUpButtons.Ok, PopUpSeverity.Warning);
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Gets called when status of the trigger input voltage has been changed.
        /// </summary>
        /// <param name="level">True when voltage level is higher than TTL level, false otherwise.</param>
        public override void EventVoltageLevel(bool level)    
        {
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }
                // A 2250 reacts to the voltage trigger only from generation G4 on. TypeUnknown
                // ignores it, and every other type reacts when the trigger source is VoltageAt.
                switch (model.InstrumentType)
                {
                    case InstrumentTypes.Type2250:
                        if (model.SlmGeneration >= SlmGeneration.G4 && triggerInputSource == TriggerInputType.VoltageAt)
                        {
                            // level is passed straight through, so sound recording follows the
                            // trigger voltage: high starts it and low stops it.
                            SoundRecording(SoundRecordingMode.TriggerInput, level);
                        }
                        break;
                    case InstrumentTypes.TypeUnknown:
                        break;
                    default:
                        if (triggerInputSource == TriggerInputType.VoltageAt)
                        {
                            SoundRecording(SoundRecordingMode.TriggerInput, level);
                        }
                        break;
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Each accepted ZH0666 event flips ZH0666On, so a first press starts trigger-input
        /// recording and a second press stops it.
        /// </summary>
        public override void EventZH0666()
        {
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }
                // A 2250 older than G4 ignores the event, the same gate as in EventVoltageLevel.
                if (model.InstrumentType == InstrumentTypes.Type2250 && model.SlmGeneration < SlmGeneration.G4)
                {
                    return;
                }
                if (triggerInputSource == TriggerInputType.ZH0666 && DoZH0666Event)
                {
                    this.ZH0666On = !this.ZH0666On;
                    SoundRecording(SoundRecordingMode.TriggerInput, ZH0666On);
                    // With the matron unit enabled, its LED mirrors the recording state just set.
                    if (frontend.Settings.MatronEnable)
                    {   // Supply switches the matron unit led on and off 
                        frontend.Settings.MatronLed = ZH0666On;
                    }
                }
            }
            finally
            {
                Leave();
            }
        }


        /// <summary>
        /// Sets level marker with actual time.
        /// </summary>
        /// <param name="currentTime">The actual time in local time.</param>
        public override void LevelMarker(DateTimeZone currentTime)
        {
            // The body runs whether or not the lock was obtained. The outcome is handed to
            // TryLeave in the finally.
            bool lockSuccess = TryEnter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }
                // The level marker is written to the Light marker register and toggles
                // levelMarkerActive, not lightMarkerActive.
                ActiveMarkerControl((short)MarkerRegister.Light, currentTime, ref levelMarkerActive);
            }
            finally
            {
                TryLeave(lockSuccess);
            }
        }

        /// <summary>
        /// Write new marker.
        /// </summary>
        /// <param name="annotation">The marker to add.</param>
        /// <param name="dateTimeZone">Timestamp of the marker.</param>
        public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
        {

            // Same locking pattern as LevelMarker. The annotation goes with the sound marker to
            // ActiveMarkerControl.
            bool lockSuccess = TryEnter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }

                ActiveMarkerControl((short)MarkerRegister.SoundMarker, dateTimeZone, ref soundMarkerActive, annotation);
            }
            finally
            {
                TryLeave(lockSuccess);
            }
        }

        /// <summary>
        /// Reads previous marker
        /// </summary>
        public virtual void PreviousMarker()
        {
            Enter();
            try
            {
                // The marker file for the current index is locked while it is read, so the lookup
                // and the time update happen together against that file object.
                if (markerFile[currentMarkerFile] != null)
                {
                    IPersistentDataMarkerFile mfile = markerFile[currentMarkerFile];
                    lock (mfile)
                    {
                        DateTime currentTime = this.currentLoggingTime.DateTime;
                        Marker marker = markerFile[currentMarkerFile].GetPrevious(currentTime);
                        if (marker != null)
                        {
                            // The cursor moves only when the previous marker starts strictly
                            // before the current logging time. The same time written to the
                            // CurrentLoggingTime-Set parameter and to the field keeps the two in
                            // step.
                            if (marker.StartTime < currentTime)
                            {
                                this.setupParameters["CurrentLoggingTime-Set"].ValueDateTime = marker.StartTime;
                                this.currentLoggingTime.DateTime = marker.StartTime;
                            }
                        }
                    }
                }
            }
            finally
            {
                Leave();
            }
        }


        /// <summary>
        /// Returns time in which one period time is counted.
        /// </summary>
        /// <returns>The period time.</returns>
        protected System.TimeSpan PeriodTime()
        {
            IParameter p = null;
            // Picks the logging period parameter for the selected result group. Any other
            // selector, or a missing parameter, gives TimeSpan.Zero.
            switch (this.resultSelector)
            {
                case OutputParameterGroupIndex.Logged:
                    p = this.setupParameters["LoggingPeriodTimespan-Logged"];
                    break;
                case OutputParameterGroupIndex.Fast:
                    p = this.setupParameters["LoggingPeriodTimespan-Fast"];
                    break;
                case OutputParameterGroupIndex.Report:
                    p = this.setupParameters["LoggingPeriodTimespan-Report"];
                    break;
                default:
                    break;
            }
            if (p != null)
            {
                return p.ValueTimeSpan;
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Reads next marker.
        /// </summary>
        public virtual void NextMarker()
        {
            Enter();
            try
            {
                if (markerFile[currentMarkerFile] != null)
                {
                    IPersistentDataMarkerFile mfile = markerFile[currentMarkerFile];
                    lock (mfile)
                    {
                        DateTime currentTime = this.currentLoggingTime.DateTime;
                        // Unlike PreviousMarker, any marker returned by GetNext moves the cursor,
                        // with no comparison against the current time.
                        Marker marker = markerFile[currentMarkerFile].GetNext(currentTime);
                        if (marker != null)
                        {
                            this.setupParameters["CurrentLoggingTime-Set"].ValueDateTime = marker.StartTime;
                            this.currentLoggingTime.DateTime = marker.StartTime;
                        }
                    }
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Creates new sound marker with annotation for selected time interval with IParameterTimeHistory reference
        /// </summary>
        /// <param name="annotation">Marker annotation</param>
        /// <param name="startTime">Marker start time</param>
        /// <param name="stopTime">Marker stop time</param>
        public override void SoundMarkerDragSelect(IPersistentDataAnnotation annotation, DateTimeZone startTime, DateTimeZone stopTime)
        {
            // Takes no lock and skips the calibration check. The marker is created directly on the
            // time history, keyed by its start time, with start and stop as its data.
            IParameterTimeHistory markerParam = (IParameterTimeHistory)this.outputParameters[soundMarkerParameter];
            markerParam.Create(startTime, new ParameterMarkerData(startTime, stopTime), false, annotation);
        }

        /// <summary>
        /// Stops all active events.
        /// </summary>
        protected override void StopActiveEvents()
        {
            // Uses TryEnter so the stop proceeds even when the lock is not available.
            bool lockSuccess = TryEnter();
            try
            {
                InternalStopActiveEvents();
            }
            finally
            {
                TryLeave(lockSuccess);
            }
        }

        /// <summary>
        /// Stops all active events.
        /// </summary>
        protected void InternalStopActiveEvents()
        {
            // After the base class stops its events, each open marker is ended by calling its
            // toggling action again. Those actions call Enter themselves.
            base.StopActiveEvents();
            if (this.eventMarkerActive)
            {
                this.Event();
            }
            if (this.excludeMarkerActive)
            {
                this.BackErase();
            }
            if (this.lightMarkerActive)
            {
                this.LightEvent();
            }
        }
        //=======================Interface IMachine=================================

        /// <summary>
        /// Used to confirm a change of hardware, e.g. disk,
        /// works differently in different instruments
        /// </summary>
        /// <param name="change">Contains information about the ConfirmedChange in question</param>
        /// <returns>True if change ok, False is not ok</returns>
        public override bool ConfirmChange(ConfirmedChange change)
        {
            string message;
            switch (change)
            {
                case ConfirmedChange.CurrentDevice:                       //Change of device
                    // A device change during a measurement is accepted and moves the state machine
                    // with DiskRemoved under the lock.
                    if (this.IsMeasuring())
                    {
                        this.Enter();
                        try
                        {
                            this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.DiskRemoved);
                        }
                        finally
                        {
                            this.Leave();
                        }
                    }
                    return true;
                case ConfirmedChange.CurrentDeviceRemoved:
                    // Removing the device during a measurement is refused with a warning. When not
                    // measuring, it is accepted.
                    if (this.IsMeasuring())
                    {
                        message = this.model.Localization.GetString("GUI.Warning.NoDeviceChangeWhenMeasuring");
                        this.model.ShowMessage(message, PopUpSeverity.Warning);
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                default:
                    // Every other change kind, including Setup used by Reset and StartCalibration,
                    // is decided by the base class.
                    return base.ConfirmChange(change);

            }
        }

        /// <summary>
        /// Supports a graceful shutdown of the MeasurementMachine.
        /// Stop all connections to Wrapper and theDisplayBuffers .
        /// </summary>
        public override void ReInitialize(bool suspend)
        {
            // Init is set on every call. The buffers are suspended only when suspend is true, and
            // a false value does not resume them.
            this.Init = true;
            if (suspend)
            {
                this.slowDisplayBuffer.SuspendUpdate = suspend;
                this.loggingDisplayBuffer.SuspendUpdate = suspend;
                this.fastLoggingDisplayBuffer.SuspendUpdate = suspend;
                this.fastDisplayBuffer.SuspendUpdate = suspend;
            }
        }
        /// <summary>
        /// Actions take when reset is called.
        /// </summary>
        public override void Reset()
        {
            // The calibration flag is read under the lock and released before the user query, so
            // the confirmation dialog is not shown while the lock is held.
            Enter();
            bool calibrationActive = this.calibration.CalibrationActive;
            Leave();
            if (this.model.SoundPlayer != null)
            {
                // Sound playback stops even when a calibration is active, before the early return.
                this.model.SoundPlayer.StopPlaying();
            }
            if (calibrationActive)
            {
                return;
            }

            // Query User
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                // Stop all active events.
                InternalStopActiveEvents();

                // Open markers are stopped and a saved project is closed before the reset
                // transition, so the reset does not leave markers open.
                if (this.templateModel.CurrentProjectIsSaved)
                {
                    this.templateModel.CloseProject();
                }
                templateModel.PostProcessingResumeUpdate(false);
                DisplayBuffersSuspendUpdate(false);
                PostProcessingNoise post = templateModel.PostProcessingNoise;
                if (post != null)
                {
                    // Post-processing updates are suspended during the reset and resumed in the
                    // finally, even if the transition throws.
                    post.SuspendUpdate(true);
                    post.ResetParameters();
                }
                Enter();
                try
                {
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Reset);
                    // When the reset leaves the machine Running with CICCheck on, a
                    // before-measurement CIC starts now. Otherwise startWithCIC makes the next
                    // PauseContinue start with that CIC.
                    if (MeasurementStateMachine.States.Running == stateMachine.CurrentState 
                        && this.setupParameters["CICCheck"] != null && ((OffOn)this.setupParameters["CICCheck"].Value == OffOn.on)) //CIC switch on is a condition without which CIC must not be started
                    {
                        StartCICCalibration(CICType.BeforeMeasCIC);
                    }
                    else
                    {
                        this.startWithCIC = true;
                    }
                }
                finally
                {
                    Leave();
                    if (post != null)
                    {
                        post.SuspendUpdate(false);
                    }
                    // The tone assessment processor is reset after the lock is released, whether
                    // or not the state transition succeeded.
                    if (isToneAssessmentTemplate && this.toneProc != null)
                    {
                        toneProc.Reset();
                    }
                }
            }
        }
        //===============end of Interface IMachine================================

        /// <summary>
        /// Starts the calibration sequence.
        /// </summary>
        public override void StartCalibration()
        {
            this.Enter();
            if ((stateMachine.CurrentState == MeasurementStateMachine.States.Paused) ||
                (stateMachine.CurrentState == MeasurementStateMachine.States.Stored))
            {
                // Calibration is started only from Paused or Stored, with no calibration already
                // active and the setup change confirmed. Each refusal releases the lock before
                // returning.
                if (calibration.CalibrationActive || !ConfirmChange(ConfirmedChange.Setup))
                {
                    this.Leave();
                    return;
                }
                templateModel.PostProcessingResumeUpdate(false);
                if (CCLDTransducerOnTopSocket())
                {
                    PopUpAnswer ret = this.model.QueryUser(this.model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                    // With OkAndCancel buttons, only a No answer is compared here.
                    if (ret == PopUpAnswer.No)
                    {
                        this.Leave();
                        return;
                    }
                }

                // The measurement is stopped first. The calibration flags are then set so that
                // other actions return early while the frontend switches into calibration mode.
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Stop);
                this.calibration.CalibrationActive = true;
                this.startCalibrationInProgress = true;

                // start calibration mode in frontend
                this.frontend.Settings.DoInternalCalibration();

                // set calibration signal, done after start, because start of calibrationmode in frontend  
                // resets signal parameter values set in CalibrationSettings
                this.frontend.Settings.CalibrationSignal = true;

                // Init is true only around CalibrationSettings, so that method takes its
                // initialization path. It is cleared right after.
                this.Init = true;
                // to make CalibrationSettings act as they do after initialisation
                CalibrationSettings(true);
                this.Init = false;

                // Start and then StartAfterInternalCalib move the state machine into running the
                // internal calibration.
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Start);
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.StartAfterInternalCalib);

                // The lock is released while display buffers resume, then taken again just to
                // clear startCalibrationInProgress.
                this.Leave();
                this.DisplayBuffersSuspendUpdate(false);
                this.Enter();
                this.startCalibrationInProgress = false;
                this.Leave();

            }
            // when measurement isn't stopped     
            else
            {
                this.startCalibrationInProgress = false;
                this.Leave();
                // Any state other than Paused or Stored releases the lock and throws, so callers
                // must pause first.
                throw new InvalidOperationException("MeasurementMachineSLMCPB.StartCalibration - must be 'Paused' before starting Calibration");
            }
        }

        public override void ContinueCalibration()
        {
            // do nothing in here, not used
        }
        #endregion //public methods
#region Transducer type

        private bool ActuatorTransducer()
        {
            TChannels trans;
            // Only Channel1 and Channel2 map to a transducer channel. Any other channel setting
            // returns false without looking up a transducer.
            switch ((ChannelUsed)this.setupParameters["SoundRecordingChannel"].Value)
            {
                case ChannelUsed.Channel1:
                    trans = TChannels.Ch1;
                    break;
                case ChannelUsed.Channel2:
                    trans = TChannels.Ch2;
                    break;
                default:
                    return false;
            }
            // get current transducer to check its microphone type
            IPersistentDataTransducer transducer = this.model.GetCurrentTransducer(trans);
            // True only for a microphone transducer whose type is Mic_ACTUATOR or Actuator. Any
            // other transducer, or none, gives false.
            if ((transducer is IPersistentDataMicrophoneTransducer)
                && ((((IPersistentDataMicrophoneTransducer)transducer).MicrophoneType == MicrophoneType.Mic_ACTUATOR) ||
                    (((IPersistentDataMicrophoneTransducer)transducer).MicrophoneType == MicrophoneType.Actuator)))
            {
                return true;
            }
            return false;
        }
#endregion
    }
}
