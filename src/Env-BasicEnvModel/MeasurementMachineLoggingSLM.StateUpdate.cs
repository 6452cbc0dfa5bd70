/*
 * Drives a logging sound level meter through its measurement lifecycle. UpdateState receives each
 * output of the measurement state machine and pauses, starts, stops or resets the front end, waits
 * for sound recording and display buffers, and builds or tears down the temporary project with its
 * recordings, marker file and profile annotation container. A fresh start creates that project
 * before the front end is started, and a reset that restarts first tears the old one down. In the
 * branches that touch files, an IOException becomes a FileIOError transition and a cleanup that
 * ignores further IOExceptions. TimeRemaining turns AvailableDiskSpace and the recording byte rate
 * into seconds left, and pauses a running measurement when no usable space is left.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using PRIROLOR.Platform.Utility;
    using System;
    using System.IO;

    internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
    {
        /// <summary>
        /// Begins a text annotation in the given container, or returns null while calibration is
        /// active. The container is only checked when calibration is inactive, so a null container
        /// during calibration gives null instead of an exception.
        /// </summary>
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            IPersistentDataAnnotation iDataPropertyValue = null;
            // The result of TryEnter is passed to TryLeave in the finally block, which also runs
            // when the null check throws.
            bool tookLock = this.TryEnter();
            try
            {
                if (!this.calibration.CalibrationActive)
                {
                    if (profileContainerAnnotations == null)
                    {
                        throw new NullReferenceException("MeasurementMachineLogging.CreateSoundAnnotation: profileContainerAnnotations is null");
                    }
                    // Passes null as the first argument and the Text annotation type. The returned
                    // annotation is begun but not finished here; the caller receives it as it is.
                    iDataPropertyValue = profileContainerAnnotations.CreateAnnotationBegin(null, PersistentDataAnnotationType.Text);
                }
            }
            finally
            {
                this.TryLeave(tookLock);
            }
            return iDataPropertyValue;
        }

        /// <summary>
        /// Counts down refCount, which is shared with the before-change handling. Only the call
        /// that brings it to zero does the work: it swaps in the real transducers, resumes
        /// post-processing, restarts the machine and lets the display buffers update again.
        /// </summary>
        protected override void ActionsAfterChange()
        {
            if (!base.Init)
            {
                this.refCount--;
                if (this.refCount == 0)
                {
                    // Transducers are replaced before post-processing resumes and Start runs, so
                    // the restarted machine works with the replaced set.
                    this.templateModel.ReplaceTemporaryTransducers();
                    this.templateModel.PostProcessingResumeUpdate(false);
                    base.Init = false;
                    this.Start();
                    this.DisplayBuffersSuspendUpdate(false);
                }
                else
                {
                    // A negative count means more after-change calls than before-change calls;
                    // this throws instead of letting the count drift further.
                    if (this.refCount < 0)
                    {
                        throw new Exception("Missing BeforeChangeHandler refCount < 0");
                    }
                }
            }
        }

        /// <summary>
        /// While calibration runs, the files stay open and the temporary project is kept. A null
        /// calibration object counts as not calibrating. The order is recordings first, then marker
        /// files and their parameters, then the temporary projects that held them.
        /// </summary>
        protected virtual void CloseOpenFilesAndDeleteTemporaryProject()
        {
            if ((this.calibration == null) || !this.calibration.CalibrationActive)
            {
                // Fast logging recordings are closed before the normal logging recordings, in the
                // same order as in CreateTemporaryProjectAndRecordings.
                this.CloseFastLoggingRecordings();
                this.CloseLoggingRecordings();
                this.CloseMarkerFiles();
                this.ClearMarkerDescriptionParameters();
                base.model.DeleteTemporaryProjects();
            }
        }

        /// <summary>
        /// Runs the same steps under the same calibration check as
        /// CloseOpenFilesAndDeleteTemporaryProject. The IOException handlers in UpdateState call
        /// this one and ignore any IOException it throws.
        /// </summary>
        protected virtual void ClearTemporaryProjects()
        {
            if ((this.calibration == null) || !this.calibration.CalibrationActive)
            {
                this.CloseFastLoggingRecordings();
                this.CloseLoggingRecordings();
                this.CloseMarkerFiles();
                this.ClearMarkerDescriptionParameters();
                base.model.DeleteTemporaryProjects();
            }
        }

        /// <summary>
        /// Fills the temporary project with everything a new measurement writes into: the setup,
        /// the UI template, one fast logging recording, one logging recording, the marker file and
        /// a fresh profile annotation container. The caller must have a temporary project available
        /// on the model. An IOException from any step propagates to UpdateState.
        /// </summary>
        protected virtual void CreateTemporaryProjectAndRecordings()
        {
            // The project is marked unsaved before anything is written, so a new measurement
            // always counts as unsaved.
            this.templateModel.CurrentProjectIsSaved = false;
            this.templateModel.SaveSetup(base.model.TemporaryProject.StorageFolder, false);
            this.templateModel.AddUITemplateToTemporaryProject();
            // Each recording is written into the slot chosen by its current index, replacing
            // whatever reference that slot held.
            this.CreateFastLoggingRecording(out this.openFastLoggingRecording[this.currentFastLoggingRecording]);
            this.CreateLoggingRecording(out this.openLoggingRecording[this.currentLoggingRecording]);
            // CreateMarkerFile uses the descriptors array built by
            // InitializeMarkerParameterEvents.
            this.CreateMarkerFile(base.model.TemporaryProject, "MarkerFile.dat");
            // The new container replaces the one at the current index. CloseMarkerFiles disposes
            // these containers and sets their slots to null.
            this.templateModel.ProfileAnnotationContainers[this.templateModel.CurrentProfileAnnotationContainer] = new PersistentDataProfileAnnotationContainer(base.model.TemporaryProject, "ProfileAnnotations", 0);
        }

        /// <summary>
        /// Returns the free space minus a safety reserve, never below zero, in the units of
        /// CurrentDevice.AvailableSpace. It also copies the raw free space into the AvailableSpace
        /// system parameter. An IOException while reading the device gives 0, which TimeRemaining
        /// treats as a full disk.
        /// </summary>
        protected override long AvailableDiskSpace(bool StartMeasurement)
        {
            long usableSpace = 0L;
            try
            {
                base.model.SystemParameters["AvailableSpace"].ValueInt64 = base.model.CurrentDevice.AvailableSpace;
                long reservedSpace = 0L;
                if ((SoundRecordingMode)base.model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    // With sound recording on, the reserve is 0x3d0900 (4,000,000), twice the
                    // 0x1e8480 (2,000,000) used when it is off.
                    reservedSpace = 0x3d0900L;
                }
                else
                {
                    reservedSpace = 0x1e8480L;
                }
                if (StartMeasurement)
                {
                    // When a measurement is being started the reserve is doubled, so with sound
                    // recording on it becomes 8,000,000.
                    reservedSpace *= 2L;
                }
                long availableSpace = base.model.CurrentDevice.AvailableSpace;
                // The total is divided by 100 before multiplying, so integer division truncates
                // first. For a total of 50,000,000 this gives 500,000 × 5 = 2,500,000.
                long fivePercentOfTotal = (base.model.CurrentDevice.TotalSpace / 100L) * 5L;
                // The larger of the fixed reserve and five percent of the total wins. With sound
                // off and no start, 2,500,000 beats 2,000,000, so 10,000,000 free leaves 7,500,000
                // usable.
                if (fivePercentOfTotal > reservedSpace)
                {
                    reservedSpace = fivePercentOfTotal;
                }
                usableSpace = availableSpace - reservedSpace;
                // Clamped so callers never see a negative amount; a reserve bigger than the free
                // space gives 0.
                if (usableSpace < 0L)
                {
                    usableSpace = 0L;
                }
            }
            catch (IOException)
            {
                usableSpace = 0L;
            }
            return usableSpace;
        }

        /// <summary>
        /// Returns the seconds left as a TimeSpan and caches the result in timeRemaining. The value
        /// comes from the slow display buffer's countdown, from the disk space divided by the bytes
        /// written per second, or from the smaller of the two. As a side effect it pauses a running
        /// measurement when no usable disk space is left.
        /// </summary>
        protected override TimeSpan TimeRemaining()
        {
            // Read before the lock is taken. This is the display buffer's own countdown, used
            // as-is during CIC calibration and when preset time mode is off.
            this.measurementTimeRemaining = base.slowDisplayBuffer.TimeRemaining;
            base.Enter();
            // During CIC calibration the disk estimate is skipped entirely. The lock is released
            // on both paths before continuing.
            if (base.calibration.CICCalibrationActive)
            {
                base.Leave();
                // The count is in seconds.
                return new TimeSpan(((long)this.measurementTimeRemaining) * TimeSpan.TicksPerSecond);
            }
            base.Leave();
            // false: the reserve is not doubled here, because the estimate is for a measurement
            // that is already under way.
            long diskSpaceAvailable = this.AvailableDiskSpace(false);
            int maxExtraSpaceUsed = 0;
            // Sound recording adds its own byte rate on top of BytesRecordedPerSecond, but only
            // while a recording is active; otherwise the extra stays 0.
            if (base.soundRecordingBlock.RecStateMachine.CurrentState != RecordingStates.NotRecording)
            {
                // Starts at 0xbb80 (48000 per second); the checks below set 8000, 16000, 24000 or
                // 48000 for the matching sample frequency, and any other frequency keeps 48000.
                int recordSpeed = 0xbb80;
                SoundSampleFrequency soundSampleFreq = base.frontend.Settings.SoundSampleFreq;
                if (soundSampleFreq == SoundSampleFrequency.SF8kHz)
                {
                    recordSpeed = 0x1f40;
                }
                else if (soundSampleFreq == SoundSampleFrequency.SF16kHz)
                {
                    recordSpeed = 0x3e80;
                }
                else if (soundSampleFreq == SoundSampleFrequency.SF24kHz)
                {
                    recordSpeed = 0x5dc0;
                }
                else if (soundSampleFreq == SoundSampleFrequency.SF48kHz)
                {
                    recordSpeed = 0xbb80;
                }
                // 16-bit samples take 2 bytes each, and every other setting is counted as 3 bytes.
                // For 24 kHz at 16 bits the extra is 24000 × 2 = 48000 per second.
                if ((SoundBitsPerSample)this.setupParameters["SoundBitsPerSample"].Value == SoundBitsPerSample.Bits16)
                {
                    maxExtraSpaceUsed = recordSpeed * 2;
                }
                else
                {
                    maxExtraSpaceUsed = recordSpeed * 3;
                }
            }
            // Integer division gives whole seconds. For example, 96,000,000 usable with 2,000
            // logged plus 48,000 sound per second gives 96,000,000 / 50,000 = 1920 seconds.
            long timeDiskSpace = (long)(diskSpaceAvailable / (this.BytesRecordedPerSecond + maxExtraSpaceUsed));
            // While the disk estimate stays the same as the cached one and the machine is running,
            // each call lowers timeRemaining by one, so the shown value keeps counting down
            // between changes in the estimate.
            if (timeDiskSpace == this.diskTimeRemainingSeconds)
            {
                if (base.stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                {
                    this.timeRemaining -= 1L;
                    timeDiskSpace = this.timeRemaining;
                }
            }
            else
            {
                // A new estimate replaces the cached one; the next call compares against it.
                if (timeDiskSpace != this.diskTimeRemainingSeconds)
                {
                    this.diskTimeRemainingSeconds = timeDiskSpace;
                }
            }
            // With preset time mode off, the smaller of the display buffer countdown and the
            // cached disk estimate is used. For 600 and 1920 this gives 600. With preset time on,
            // only the disk figure is used.
            if (base.frontend.Settings.PresetTimeMode == PRIROLOR.BasicEnv.Hardware.TOnOff.EOff)
            {
                this.timeRemaining = Math.Min((long)this.measurementTimeRemaining, this.diskTimeRemainingSeconds);
            }
            else
            {
                this.timeRemaining = timeDiskSpace;
            }
            base.Enter();
            // Under calibration the value is returned before the trace and the disk-full pause, so
            // calibration is never paused from here.
            if (base.calibration.CalibrationActive)
            {
                base.Leave();
                return new TimeSpan(this.timeRemaining * TimeSpan.TicksPerSecond);
            }
            base.Leave();
            // Traces only while sound recording adds bytes and usable space is positive but below
            // 0xf4240 (1,000,000).
            if ((maxExtraSpaceUsed > 0) && ((diskSpaceAvailable < 0xf4240L) && (diskSpaceAvailable > 0L)))
            {
                DebugTraces.DebugPrint.Trace("DiskSpaceAvail: " + diskSpaceAvailable.ToString() + ", TimeRemaining " + this.timeRemaining.ToString());
            }
            // Only a running measurement is paused; a paused or stopped one with 0 usable space is
            // left alone.
            if ((diskSpaceAvailable == 0L) && (base.stateMachine.CurrentState == MeasurementStateMachine.States.Running))
            {
                base.Enter();
                try
                {
                    DebugTraces.DebugPrint.Trace("Pausing due to Disk Full");
                    // PauseContinue is applied under the lock, and the finally block releases it
                    // even if the transition throws.
                    base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                }
                finally
                {
                    base.Leave();
                }
                // The user is told only after the lock has been released, so the lock is not held
                // while the pop-up is shown.
                base.model.QueryUser(base.model.Localization.GetString("GUI.MeasPausedDiskFull"), PopUpButtons.Ok, PopUpSeverity.Warning);
            }
            return new TimeSpan(this.timeRemaining * TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Resets all four display buffers; used by the Stop and PauseStop outputs once the front
        /// end has stopped.
        /// </summary>
        protected virtual void ResetDisplayBufferParameters()
        {
            base.slowDisplayBuffer.ResetParameters();
            this.loggingDisplayBuffer.ResetParameters();
            this.fastLoggingDisplayBuffer.ResetParameters();
            base.fastDisplayBuffer.ResetParameters();
        }

        /// <summary>
        /// Carries out the side effects of one state machine output. Each case drives the front
        /// end, sound recording and files. Afterwards the preset time timer may be updated, and the
        /// current state is always published to the MeasurementMachine output parameter. Unknown
        /// outputs throw.
        /// </summary>
        protected override void UpdateState(object o, MeasurementStateMachine.TransitionArgs args)
        {
            // continueTime is cleared on every call and only set again when a paused measurement
            // resumes in the Continue case.
            this.continueTime = null;
            switch (args.stateOutputs)
            {
                case MeasurementStateMachine.StateOutputs.BufferOverrunInFrontend:
                {
                    // On a front end buffer overrun the feedback shows Pause. Sound recording is
                    // waited for and active events are stopped, but the front end is not told to
                    // pause.
                    base.outputParameters["FeedBack"].Value = FeedBack.Pause;
                    base.soundRecordingBlock.WaitForSoundDone();
                    this.InternalStopActiveEvents();
                    break;
                }
                case MeasurementStateMachine.StateOutputs.Start:
                {
                    // Front end calls that change its running state are bracketed by Unlock = true
                    // and Unlock = false throughout this switch.
                    base.Unlock = true;
                    base.frontend.Pause();
                    base.soundRecordingBlock.WaitForSoundDone();
                    base.frontend.Reset();
                    base.Unlock = false;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.Continue:
                {
                    // An elapsed time of 0 means nothing has been measured yet, so Continue acts
                    // as a fresh start; otherwise it resumes the paused measurement.
                    if (base.slowDisplayBuffer.ElapsedTime == 0L)
                    {
                        try
                        {
                            base.frontend.Reset();
                            // nextWriteTime is set to 0x2f here and in ResetStart, each time just
                            // before the front end is started.
                            this.nextWriteTime = 0x2fL;
                            // The temporary project and its recordings exist before the front end
                            // is started, so output from the start has somewhere to go.
                            this.CreateTemporaryProjectAndRecordings();
                            base.outputParameters["FeedBack"].SetValue(FeedBack.Start);
                            base.setupParameters["FreezeMode"].ValueBoolean = false;
                            base.Unlock = true;
                            base.frontend.Start();
                            base.Unlock = false;
                            // The project prefix is taken from the front end's start time, which
                            // is read after Start has run.
                            this.SetProjectPrefixFromDate(new DateTimeZone(base.frontend.startDateTime));
                            base.model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
                        }
                        catch (IOException)
                        {
                            // Shared error path: signal FileIOError, reset the front end, clear
                            // temporary projects while ignoring a second IOException, drop the
                            // current project and freeze the display. Other cases below repeat it.
                            base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                            base.frontend.Reset();
                            try
                            {
                                this.ClearTemporaryProjects();
                            }
                            catch (IOException)
                            {
                            }
                            base.model.CurrentProject = null;
                            base.setupParameters["FreezeMode"].ValueBoolean = true;
                        }
                    }
                    else
                    {
                        base.outputParameters["FeedBack"].Value = FeedBack.Continue;
                        base.setupParameters["FreezeMode"].ValueBoolean = false;
                        base.Unlock = true;
                        base.frontend.Continue();
                        base.Unlock = false;
                        // On resume, continueTime takes the time the fast logging buffer stopped
                        // at.
                        this.continueTime = this.fastLoggingDisplayBuffer.StopDateTimeZone;
                    }
                    // Both the fresh start and the resume leave no current project selected.
                    base.model.CurrentProject = null;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.Pause:
                {
                    // An ordinary pause keeps files and recordings open so that Continue can
                    // resume into them.
                    base.outputParameters["FeedBack"].Value = FeedBack.Pause;
                    base.Unlock = true;
                    base.frontend.Pause();
                    base.soundRecordingBlock.WaitForSoundDone();
                    this.InternalStopActiveEvents();
                    // WaitForDisplayBuffers also sets FreezeMode to true, so a paused display is
                    // frozen.
                    this.WaitForDisplayBuffers();
                    base.Unlock = false;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.PauseStop:
                {
                    try
                    {
                        base.Unlock = true;
                        base.frontend.Pause();
                        base.soundRecordingBlock.WaitForSoundDone();
                        this.InternalStopActiveEvents();
                        base.frontend.Stop();
                        base.Unlock = false;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                        // Stop from pause: after the front end stops, updates are resumed, the
                        // display buffers are reset and the temporary project is deleted, in that
                        // order.
                        base.SuspendUpdate(false);
                        this.ResetDisplayBufferParameters();
                        this.CloseOpenFilesAndDeleteTemporaryProject();
                    }
                    catch (IOException)
                    {
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        base.frontend.Reset();
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                case MeasurementStateMachine.StateOutputs.PauseStore:
                {
                    try
                    {
                        // Storing from running only closes the marker files and annotation
                        // containers; the recordings stay open.
                        base.outputParameters["FeedBack"].Value = FeedBack.PauseStore;
                        base.Unlock = true;
                        base.frontend.Pause();
                        base.soundRecordingBlock.WaitForSoundDone();
                        this.InternalStopActiveEvents();
                        this.WaitForDisplayBuffers();
                        base.Unlock = false;
                        this.CloseMarkerFiles();
                    }
                    catch (IOException)
                    {
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        base.frontend.Reset();
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                case MeasurementStateMachine.StateOutputs.ResetStart:
                {
                    try
                    {
                        // Zeroing the cached disk estimate makes the next TimeRemaining call see a
                        // changed value and recalculate instead of counting down.
                        this.diskTimeRemainingSeconds = 0L;
                        base.outputParameters["FeedBack"].Value = FeedBack.Reset;
                        base.Unlock = true;
                        base.frontend.Pause();
                        base.soundRecordingBlock.WaitForSoundDone();
                        // WaitForDisplayBuffers sets FreezeMode to true here; it is set back to
                        // false once the new project exists.
                        this.WaitForDisplayBuffers();
                        base.Unlock = false;
                        // The old temporary project is closed and deleted before the new one is
                        // made, then the front end is reset and restarted.
                        this.CloseOpenFilesAndDeleteTemporaryProject();
                        this.CreateTemporaryProjectAndRecordings();
                        base.setupParameters["FreezeMode"].ValueBoolean = false;
                        base.frontend.Reset();
                        this.nextWriteTime = 0x2fL;
                        base.Unlock = true;
                        base.frontend.Start();
                        base.Unlock = false;
                        this.SetProjectPrefixFromDate(new DateTimeZone(base.frontend.startDateTime));
                        base.model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
                    }
                    catch (IOException)
                    {
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        base.frontend.Reset();
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                case MeasurementStateMachine.StateOutputs.PauseBackErase:
                {
                    // The feedback is set before the erase, and the front end is paused and
                    // drained before BackErase runs.
                    base.outputParameters["FeedBack"].Value = FeedBack.BackErase;
                    base.Unlock = true;
                    base.frontend.Pause();
                    base.soundRecordingBlock.WaitForSoundDone();
                    this.WaitForDisplayBuffers();
                    base.Unlock = false;
                    base.frontend.BackErase();
                    break;
                }
                case MeasurementStateMachine.StateOutputs.PresetPause:
                {
                    // A preset pause leaves the front end and sound recording untouched and only
                    // stops active events and waits for the display buffers. The timer update
                    // after the switch is also skipped for this output.
                    base.outputParameters["FeedBack"].Value = FeedBack.PresetPause;
                    this.InternalStopActiveEvents();
                    this.WaitForDisplayBuffers();
                    break;
                }
                case MeasurementStateMachine.StateOutputs.Stop:
                {
                    try
                    {
                        base.Unlock = true;
                        // Stop from running stops the front end first and then waits for sound
                        // recording, the reverse of the PauseStop order.
                        base.frontend.Stop();
                        base.soundRecordingBlock.WaitForSoundDone();
                        base.Unlock = false;
                        base.SuspendUpdate(false);
                        this.ResetDisplayBufferParameters();
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                        this.CloseOpenFilesAndDeleteTemporaryProject();
                    }
                    catch (IOException)
                    {
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        base.frontend.Reset();
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                case MeasurementStateMachine.StateOutputs.StoreMeasFromPaused:
                {
                    try
                    {
                        base.Unlock = true;
                        // No front end call is made here; the machine is already paused, so only
                        // sound recording is waited for.
                        base.soundRecordingBlock.WaitForSoundDone();
                        base.Unlock = false;
                        base.outputParameters["FeedBack"].Value = FeedBack.Store;
                        this.CloseMarkerFiles();
                    }
                    catch (IOException)
                    {
                        // Unlike the other error paths, this one does not reset the front end.
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                case MeasurementStateMachine.StateOutputs.BackErase:
                {
                    // The feedback shows whether the averager allows back erase, but the front
                    // end's BackErase is called in both cases.
                    if (base.leqAverager.BackEraseAllowed)
                    {
                        base.outputParameters["FeedBack"].Value = FeedBack.PauseBackErase;
                    }
                    else
                    {
                        base.outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                    }
                    base.frontend.BackErase();
                    break;
                }
                case MeasurementStateMachine.StateOutputs.ResetStartFromStored:
                {
                    try
                    {
                        // A stored measurement may be playing back; playback is stopped before its
                        // files are closed.
                        if (base.model.SoundPlayer != null)
                        {
                            base.model.SoundPlayer.StopPlaying();
                        }
                        this.CloseOpenFilesAndDeleteTemporaryProject();
                        this.CreateTemporaryProjectAndRecordings();
                        base.outputParameters["FeedBack"].Value = FeedBack.Reset;
                        base.frontend.Reset();
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = false;
                        base.Unlock = true;
                        base.frontend.Start();
                        base.Unlock = false;
                        this.SetProjectPrefixFromDate(new DateTimeZone(base.frontend.startDateTime));
                        base.model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
                    }
                    catch (IOException)
                    {
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        base.frontend.Reset();
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                // A plain Reset deletes the temporary project and resets the front end but does
                // not create a new project or start measuring.
                case MeasurementStateMachine.StateOutputs.Reset:
                {
                    try
                    {
                        base.outputParameters["FeedBack"].Value = FeedBack.Reset;
                        this.CloseOpenFilesAndDeleteTemporaryProject();
                        base.frontend.Reset();
                        base.model.CurrentProject = null;
                        base.model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
                    }
                    catch (IOException)
                    {
                        base.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        base.frontend.Reset();
                        try
                        {
                            this.ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                        }
                        base.model.CurrentProject = null;
                        base.setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    break;
                }
                // Restarts after an internal calibration without touching the temporary project or
                // recordings.
                case MeasurementStateMachine.StateOutputs.StartAfterInternalCalib:
                {
                    base.outputParameters["FeedBack"].Value = FeedBack.Start;
                    base.setupParameters["FreezeMode"].ValueBoolean = false;
                    base.Unlock = true;
                    base.frontend.Start();
                    base.Unlock = false;
                    base.model.CurrentProject = null;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.NoFunction:
                {
                    base.outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.DiskRemovedFromPaused:
                {
                    // After the disk was removed, cleanup is tried and any IOException ignored,
                    // since the files may no longer be reachable.
                    base.frontend.Reset();
                    try
                    {
                        this.ClearTemporaryProjects();
                    }
                    catch (IOException)
                    {
                    }
                    base.model.CurrentProject = null;
                    base.setupParameters["FreezeMode"].ValueBoolean = true;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.DiskRemovedFromRunning:
                {
                    // From running, the front end is paused and sound recording drained before the
                    // reset and cleanup.
                    base.Unlock = true;
                    base.frontend.Pause();
                    base.soundRecordingBlock.WaitForSoundDone();
                    base.Unlock = false;
                    base.frontend.Reset();
                    try
                    {
                        this.ClearTemporaryProjects();
                    }
                    catch (IOException)
                    {
                    }
                    base.model.CurrentProject = null;
                    base.setupParameters["FreezeMode"].ValueBoolean = true;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.DiskRemovedFromStored:
                {
                    // A stored measurement has no temporary files left, so only the front end and
                    // project state are reset.
                    base.frontend.Reset();
                    base.model.CurrentProject = null;
                    base.setupParameters["FreezeMode"].ValueBoolean = true;
                    break;
                }
                case MeasurementStateMachine.StateOutputs.Nothing:
                // Neither output needs work in the switch; PresetTimeReached is handled by the
                // timer call below.
                case MeasurementStateMachine.StateOutputs.PresetTimeReached:
                {
                    break;
                }
                default:
                {
                    // Any output not listed above throws, so a new output added to the state
                    // machine fails here until it gets a case.
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs.ToString());
                }
            }
            // True when this runs on the wind screen auto detect thread. The preset-time
            // timer is not touched from that thread, and it is not touched for PresetPause either.
            bool onWindScreenAutoDetectThread = false;
            // The current thread id from Win32 is compared with the detector thread's id, which is
            // known only once that thread exists.
            if ((this.windScreenAutoDetectThread != null) && ((IntPtr)PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId() == this.windScreenAutoDetectThread.ThreadId))
            {
                onWindScreenAutoDetectThread = true;
            }
            if ((args.stateOutputs != MeasurementStateMachine.StateOutputs.PresetPause) && !onWindScreenAutoDetectThread)
            {
                // The argument is true only for PresetTimeReached; every other output passes
                // false.
                this.TimerPresetTimeReached(args.stateOutputs == MeasurementStateMachine.StateOutputs.PresetTimeReached);
            }
            // Published after the switch, so it reflects any FileIOError transition made inside a
            // case.
            base.outputParameters["MeasurementMachine"].SetValue(base.stateMachine.CurrentState);
        }

        /// <summary>
        /// Blocks until each existing display buffer has finished its current update; buffers that
        /// are null are skipped. It then always freezes the display, which callers that keep
        /// measuring undo afterwards.
        /// </summary>
        protected virtual void WaitForDisplayBuffers()
        {
            if (this.loggingDisplayBuffer != null)
            {
                this.loggingDisplayBuffer.WaitForUpdateDone();
            }
            if (this.fastLoggingDisplayBuffer != null)
            {
                this.fastLoggingDisplayBuffer.WaitForUpdateDone();
            }
            if (base.slowDisplayBuffer != null)
            {
                base.slowDisplayBuffer.WaitForUpdateDone();
            }
            // FreezeMode is set even when every buffer is null.
            base.setupParameters["FreezeMode"].ValueBoolean = true;
        }

        /// <summary>
        /// Stores TotalLoggingTimespan and SyncLoggingPeriodsWithClock in fields, then forces them
        /// to one hour and false for the calibration. RestoreSettingsAfterCalibration puts the
        /// stored values back, so it must follow this call or it writes the fields' previous
        /// contents.
        /// </summary>
        protected override void SaveSettingsBeforeCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            base.SaveSettingsBeforeCalibration(channel);
            this.oldTotalLoggingTimespanName = base.model.SetupParameters["TotalLoggingTimespan"].ValueTimeSpan;
            // The logging span during calibration is a fixed 1 hour, 0 minutes, 0 seconds.
            base.model.SetupParameters["TotalLoggingTimespan"].Value = new TimeSpan(1, 0, 0);
            this.oldSyncLoggingPeriodsWithClock = (bool)base.model.SetupParameters["SyncLoggingPeriodsWithClock"].Value;
            base.model.SetupParameters["SyncLoggingPeriodsWithClock"].Value = false;
        }

        protected override void RestoreSettingsAfterCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
        {
            // The base settings are restored first, then the two logging settings swapped out in
            // SaveSettingsBeforeCalibration.
            base.RestoreSettingsAfterCalibration(channel);
            base.model.SetupParameters["TotalLoggingTimespan"].ValueTimeSpan = this.oldTotalLoggingTimespanName;
            base.model.SetupParameters["SyncLoggingPeriodsWithClock"].Value = this.oldSyncLoggingPeriodsWithClock;
        }

        /// <summary>
        /// Builds one MarkerDescriptor per marker description and subscribes
        /// Marker_AfterChangeHandler to each marker output parameter. It also caches the first
        /// element of the StartDateTime-Group array. CreateMarkerFile uses the descriptors built
        /// here.
        /// </summary>
        public virtual void InitializeMarkerParameterEvents()
        {
            IParameter parameter = null;
            // The array is allocated only on the first call; later calls overwrite its entries in
            // place.
            if (this.descriptors == null)
            {
                this.descriptors = new PRIROLOR.BasicEnv.Application.MarkerDescriptor[LoggingSLMModel.NbrMarkerDescriptions];
            }
            ParameterEventHandler pHandler = new ParameterEventHandler(this.Marker_AfterChangeHandler);
            int nbrMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
            for (int i = 0; i < nbrMarkerDescriptions; i++)
            {
                LoggingSLMModel.MarkerDescription markerDescription = LoggingSLMModel.MarkerDescriptions[i];
                parameter = base.outputParameters[markerDescription.Name];
                // Removing before adding keeps exactly one subscription per parameter when this
                // method runs more than once. Delegates built from the same instance method
                // compare equal.
                parameter.AfterChange -= pHandler;
                parameter.AfterChange += pHandler;
                this.descriptors[i] = new PRIROLOR.BasicEnv.Application.MarkerDescriptor();
                // Undefined ids are stored as 0xff; every other id is cast to its byte value.
                this.descriptors[i].TypeID = ((markerDescription.Id != EMarkerIds.Undefined) ? ((byte)markerDescription.Id) : ((byte)0xff));
                this.descriptors[i].Name = parameter.LocalName;
            }
            parameter = base.outputParameters["StartDateTime-Group"];
            IParameterArray array = parameter as IParameterArray;
            // Only the first element of the start date and time group is kept.
            this.startDateTimeParameter = array[0];
        }

        /// <summary>
        /// Undoes the subscriptions from InitializeMarkerParameterEvents. A new delegate for the
        /// same method removes the stored one because delegates compare by target and method. It
        /// also unhooks SoundMarkerAfterChangeHandler from Marker6.
        /// </summary>
        public virtual void DisconnectMarkerParameterEvents()
        {
            ParameterEventHandler handler = new ParameterEventHandler(this.Marker_AfterChangeHandler);
            int nbrMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
            for (int i = 0; i < nbrMarkerDescriptions; i++)
            {
                base.outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name].AfterChange -= handler;
            }
            base.outputParameters["Marker6"].AfterChange -= new ParameterEventHandler(this.SoundMarkerAfterChangeHandler);
        }

        /// <summary>
        /// Creates a new marker file in the current slot and hands the same object to
        /// loggedDataAdmin before Create runs. If Create throws, loggedDataAdmin already refers to
        /// the new, uncreated file.
        /// </summary>
        public void CreateMarkerFile(IPersistentDataProject project, string fileName)
        {
            this.markerFile[this.currentMarkerFile] = new PRIROLOR.BasicEnv.Application.PersistentDataMarkerFile(base.model.PersistentData.Flags);
            this.loggedDataAdmin.MarkerFile = this.markerFile[this.currentMarkerFile];
            this.markerFile[this.currentMarkerFile].Create(project, fileName, this.descriptors);
        }

        /// <summary>
        /// Closes every open marker file, ignoring IOException from Close, and empties its slot. It
        /// also disposes all profile annotation containers and clears both marker-active flags, so
        /// the next measurement starts with no marker in progress.
        /// </summary>
        public void CloseMarkerFiles()
        {
            for (int i = 0; i < this.markerFile.Length; i++)
            {
                if (this.markerFile[i] != null)
                {
                    try
                    {
                        this.markerFile[i].Close();
                    }
                    catch (IOException)
                    {
                    }
                    // The slot is set to null and loggedDataAdmin is pointed at that null slot, so
                    // it no longer refers to a closed file.
                    this.markerFile[i] = null;
                    this.loggedDataAdmin.MarkerFile = this.markerFile[i];
                }
            }
            // The container array may be null; each container is disposed and its slot set to
            // null.
            if (this.templateModel.ProfileAnnotationContainers != null)
            {
                for (int j = 0; j < this.templateModel.ProfileAnnotationContainers.Length; j++)
                {
                    if (this.templateModel.ProfileAnnotationContainers[j] != null)
                    {
                        this.templateModel.ProfileAnnotationContainers[j].Dispose();
                        this.templateModel.ProfileAnnotationContainers[j] = null;
                    }
                }
            }
            this.excludeMarkerActive = false;
            this.eventMarkerActive = false;
        }

        /// <summary>
        /// Clears the contents of every marker output parameter. Each parameter is cast to
        /// IParameterTimeHistoryMarker, so a marker parameter of another type throws
        /// InvalidCastException.
        /// </summary>
        public void ClearMarkerDescriptionParameters()
        {
            int nbrMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
            for (int i = 0; i < nbrMarkerDescriptions; i++)
            {
                IParameter iParameterData = base.outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name];
                ((IParameterTimeHistoryMarker)iParameterData).Clear();
            }
        }

        /// <summary>
        /// Counterpart to CreateMarkerFile for a file that already exists. It fills the same slot
        /// and registers it with loggedDataAdmin before opening, and passes the supported
        /// measurements instead of the descriptors.
        /// </summary>
        public void OpenMarkerFile(IPersistentDataProject project, string fileName)
        {
            this.markerFile[this.currentMarkerFile] = new PRIROLOR.BasicEnv.Application.PersistentDataMarkerFile(base.model.PersistentData.Flags);
            this.loggedDataAdmin.MarkerFile = this.markerFile[this.currentMarkerFile];
            this.markerFile[this.currentMarkerFile].Open(project, fileName, base.measurementsSupported);
        }
    }
}
