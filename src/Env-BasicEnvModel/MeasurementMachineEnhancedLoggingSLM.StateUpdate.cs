/*
 * Turns the measurement state machine's transition outputs into actions on the frontend, the sound
 * recorder, the display buffers and the temporary project files, then publishes the new state. It
 * also saves and restores the logged-data save time around calibration, reopens active marker
 * files at a new start time, and loads report-logging data from the open recording under the
 * report display buffer's critical section. UpdateState is the centre: every handled output falls
 * through to the Nothing case, which publishes stateMachine.CurrentState. In the file-handling
 * cases an IOException drives the machine into its FileIOError transition and clears the temporary
 * projects.
 */
using System;
using System.Collections;
using System.IO;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;


using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
    {
        /// <summary>
        /// Called with the transition's output; each case does its own hardware and file work and
        /// then jumps to the Nothing case, so the MeasurementMachine output parameter is written
        /// once at the end of every handled path. An unlisted output throws.
        /// </summary>
        protected override void UpdateState(object o, MeasurementStateMachine.TransitionArgs args)
        {
            // Cleared on every call; only the resume branch of the Continue case sets it again, so
            // it holds a value only right after a resume from pause.
            continueTime = null;

            switch (args.stateOutputs)
            {
                case MeasurementStateMachine.StateOutputs.Nothing:
                case MeasurementStateMachine.StateOutputs.PresetTimeReached:
                    bool inWindScreenAutoDetectThread = false;
                    // Marks calls made on the wind screen auto-detect thread by comparing the
                    // current thread id with that thread's id; those calls must not drive the
                    // preset-time timer.
                    if (windScreenAutoDetectThread != null && (IntPtr)Thread.GetCurrentThreadId() == windScreenAutoDetectThread.ThreadId)
                    {
                        inWindScreenAutoDetectThread = true;
                    }
                    // A goto keeps args.stateOutputs unchanged, so this test matters when the
                    // PresetPause case jumps here: it skips the timer call for that output, as it
                    // does for calls on the auto-detect thread. For Nothing the timer gets false,
                    // for PresetTimeReached it gets true, and the jumped-in outputs such as Pause
                    // or Stop also pass false.
                    if (args.stateOutputs != MeasurementStateMachine.StateOutputs.PresetPause && !inWindScreenAutoDetectThread)
                    {
                        TimerPresetTimeReached(args.stateOutputs == MeasurementStateMachine.StateOutputs.PresetTimeReached);
                    }
                    outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
                    break;

                case MeasurementStateMachine.StateOutputs.BufferOverrunInFrontend:
                    // The frontend overran its buffer, so this is handled as a pause: the feedback
                    // is set, recorded sound is awaited and running events are stopped.
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    soundRecordingBlock.WaitForSoundDone();
                    InternalStopActiveEvents();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                case MeasurementStateMachine.StateOutputs.Start:
                    // Unlock is raised around the frontend pause and reset and lowered afterwards,
                    // the same pattern used around frontend calls in the later cases.
                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();

                    frontend.Reset();
                    Unlock = false;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                case MeasurementStateMachine.StateOutputs.Continue:
                    {
                        // With nothing elapsed and no temporary project on disk, Continue is
                        // handled as a fresh start. Example: ElapsedTime 0 and
                        // AnyTemporaryProjects false leads to a reset, a new temporary project and
                        // frontend.Start(). ElapsedTime 0 with an existing temporary project only
                        // resets nextWriteTime and resumes, and any nonzero ElapsedTime also takes
                        // the resume branch.
                        if (slowDisplayBuffer.ElapsedTime == 0 && model.AnyTemporaryProjects == false)
                        {
                            try
                            {
                                frontend.Reset();
                                // The same value is assigned in every path that starts a
                                // measurement from zero elapsed time.
                                nextWriteTime = 47;
                                // The temporary project and its recordings are created before the
                                // frontend starts, so a disk failure here raises IOException
                                // before any measurement runs.
                                CreateTemporaryProjectAndRecordings();
                                outputParameters["FeedBack"].SetValue(FeedBack.Start);
                                setupParameters["FreezeMode"].ValueBoolean = false;

                                Unlock = true;
                                frontend.Start();
                                Unlock = false;

                                // The project prefix comes from the frontend's start time, so it
                                // can be set only after frontend.Start() has run.
                                SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));

                                model.SetupParameters["MarkersLoaded"].ValueBoolean = true; // no marker when starting
                            }
                            catch (IOException)
                            {
                                // Failure recovery: force the FileIOError transition, reset the
                                // frontend, try to remove temporary projects, drop the current
                                // project and freeze. The same steps repeat in the later
                                // file-handling cases.
                                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                                frontend.Reset();
                                try
                                {
                                    // Cleanup sits in its own try because the disk that caused the
                                    // first IOException may already be gone, and a second
                                    // IOException must not escape UpdateState.
                                    ClearTemporaryProjects();
                                }
                                catch (IOException)
                                {
                                    /* if the disk has disappeared */
                                }
                                model.CurrentProject = null; // remove current

                                setupParameters["FreezeMode"].ValueBoolean = true;
                            }
                        }
                        else
                        {
                            // On the resume path nextWriteTime is reset only if no time has
                            // elapsed yet.
                            if (slowDisplayBuffer.ElapsedTime == 0)
                            {
                                nextWriteTime = 47;
                            }

                            outputParameters["FeedBack"].Value = FeedBack.Continue;
                            setupParameters["FreezeMode"].ValueBoolean = false;
                            Unlock = true;
                            frontend.Continue();
                            Unlock = false;

                            // Records the time where the fast logging buffer stopped, so code that
                            // runs after a resume can tell where data continues.
                            continueTime = fastLoggingDisplayBuffer.StopDateTimeZone;
                        }


                        // Runs after both branches, so the current project is dropped whether the
                        // measurement was started fresh or resumed.
                        model.CurrentProject = null; // remove current
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                case MeasurementStateMachine.StateOutputs.Pause:

                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    InternalStopActiveEvents();
                    // The display buffers are awaited before Unlock is lowered, so the pause is
                    // complete when the state is published.
                    WaitForDisplayBuffers();

                    Unlock = false;

                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Pauses and then stops: sound and active events are finished before
                // frontend.Stop(), and files are closed and the temporary project deleted only
                // after the frontend has stopped and the freeze has been set.
                case MeasurementStateMachine.StateOutputs.PauseStop:
                    try
                    {
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        InternalStopActiveEvents();

                        frontend.Stop();

                        Unlock = false;
                        setupParameters["FreezeMode"].ValueBoolean = true;

                        // Updates are switched back on here, as Stop switched them off.
                        SuspendUpdate(false); // deactivated in Stop
                        ResetDisplayBufferParameters();
                        CloseOpenFilesAndDeleteTemporaryProject();
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Pausing for a store closes only the marker files; the temporary project and
                // recordings are kept so that they can be stored.
                case MeasurementStateMachine.StateOutputs.PauseStore:
                    try
                    {
                        outputParameters["FeedBack"].Value = FeedBack.PauseStore;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        InternalStopActiveEvents();
                        WaitForDisplayBuffers();
                        Unlock = false;

                        CloseMarkerFiles();
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Restarts in one step: the current temporary project is closed and deleted before
                // a new one is created, and the frontend is reset and started only after the new
                // files exist.
                case MeasurementStateMachine.StateOutputs.ResetStart:
                    try
                    {
                        // The remaining disk time is zeroed before the new recording is created.
                        diskTimeRemainingSeconds = 0;
                        outputParameters["FeedBack"].Value = FeedBack.Reset;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        WaitForDisplayBuffers();
                        Unlock = false;
                        CloseOpenFilesAndDeleteTemporaryProject();
                        CreateTemporaryProjectAndRecordings();

                        setupParameters["FreezeMode"].ValueBoolean = false;
                        frontend.Reset();
                        nextWriteTime = 47;
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;

                        SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));

                        model.SetupParameters["MarkersLoaded"].ValueBoolean = true; // no marker when starting
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Pauses fully and waits for sound and the display buffers before the frontend
                // erases back, so the erase works on data that is no longer changing.
                case MeasurementStateMachine.StateOutputs.PauseBackErase:
                    outputParameters["FeedBack"].Value = FeedBack.PauseBackErase;

                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    WaitForDisplayBuffers();
                    Unlock = false;

                    frontend.BackErase();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // A preset pause leaves the frontend alone; it only stops events and waits for the
                // buffers. On reaching the Nothing case the PresetPause test stops
                // TimerPresetTimeReached from being called.
                case MeasurementStateMachine.StateOutputs.PresetPause:
                    outputParameters["FeedBack"].Value = FeedBack.PresetPause;
                    InternalStopActiveEvents();
                    WaitForDisplayBuffers();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Unlike PauseStop there is no frontend.Pause() first; the frontend is stopped
                // directly and the sound recorder awaited afterwards.
                case MeasurementStateMachine.StateOutputs.Stop:
                    try
                    {
                        Unlock = true;
                        frontend.Stop();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        SuspendUpdate(false); // deactivated in Stop
                        ResetDisplayBufferParameters();
                        setupParameters["FreezeMode"].ValueBoolean = true;
                        CloseOpenFilesAndDeleteTemporaryProject();
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Storing from a paused measurement does not reset the frontend on failure; the
                // recovery only clears the temporary projects and freezes.
                case MeasurementStateMachine.StateOutputs.StoreMeasFromPaused:
                    try
                    {
                        Unlock = true;
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        outputParameters["FeedBack"].Value = FeedBack.Store;

                        CloseMarkerFiles();
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // The feedback shows whether the leq averager allows a back erase, but
                // frontend.BackErase() is called in both cases.
                case MeasurementStateMachine.StateOutputs.BackErase:
                    if (leqAverager.BackEraseAllowed)
                    {
                        outputParameters["FeedBack"].Value = FeedBack.BackErase;
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                    }
                    frontend.BackErase();
                    goto case MeasurementStateMachine.StateOutputs.Nothing;


                // Starting again from a stored measurement first stops any sound playback, so the
                // recording files can be closed and the temporary project replaced.
                case MeasurementStateMachine.StateOutputs.ResetStartFromStored:
                    try
                    {
                        if (model.SoundPlayer != null)
                        {
                            model.SoundPlayer.StopPlaying();
                        }
                        CloseOpenFilesAndDeleteTemporaryProject();

                        CreateTemporaryProjectAndRecordings();
                        outputParameters["FeedBack"].Value = FeedBack.Reset;
                        frontend.Reset();
                        model.CurrentProject = null; // remove current

                        setupParameters["FreezeMode"].ValueBoolean = false;
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;

                        SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));

                        model.SetupParameters["MarkersLoaded"].ValueBoolean = true; // no marker when starting
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Reset deletes the temporary project and resets the frontend without starting it;
                // the MarkersLoaded flag is set the same way as in the start paths.
                case MeasurementStateMachine.StateOutputs.Reset:
                    try
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Reset;
                        CloseOpenFilesAndDeleteTemporaryProject();

                        frontend.Reset();
                        model.CurrentProject = null; // remove current
                        model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
                    }
                    catch (IOException)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (IOException)
                        {
                            /* if the disk has disappeared */
                        }
                        model.CurrentProject = null; // remove current
                        setupParameters["FreezeMode"].ValueBoolean = true;
                    }
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // After internal calibration the frontend is started again without a reset and
                // without creating new files, so the existing temporary project is used.
                case MeasurementStateMachine.StateOutputs.StartAfterInternalCalib:
                    outputParameters["FeedBack"].Value = FeedBack.Start;
                    setupParameters["FreezeMode"].ValueBoolean = false;
                    Unlock = true;
                    frontend.Start();
                    Unlock = false;
                    model.CurrentProject = null; // remove current
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                case MeasurementStateMachine.StateOutputs.NoFunction:
                    outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // The disk went away while paused; the frontend is reset first and the temporary
                // projects are then removed on a best-effort basis.
                case MeasurementStateMachine.StateOutputs.DiskRemovedFromPaused:
                    frontend.Reset();
                    try
                    {
                        ClearTemporaryProjects();
                    }
                    catch (IOException)
                    { /* if the disk has disappeared */
                    }
                    model.CurrentProject = null; // remove current?
                    setupParameters["FreezeMode"].ValueBoolean = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // The disk went away while running, so the frontend is paused and the recorder
                // awaited before the reset; otherwise writing could go on while files are removed.
                case MeasurementStateMachine.StateOutputs.DiskRemovedFromRunning:
                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    frontend.Reset();
                    /* has the disk already gone? */
                    try
                    {
                        ClearTemporaryProjects();
                    }
                    catch (IOException)
                    { /* if the disk has disappeared */
                    }
                    model.CurrentProject = null; // remove current?
                    setupParameters["FreezeMode"].ValueBoolean = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // From the stored state only the frontend is reset and the view frozen; temporary
                // projects are not touched here.
                case MeasurementStateMachine.StateOutputs.DiskRemovedFromStored:
                    frontend.Reset();
                    model.CurrentProject = null; // remove current?
                    setupParameters["FreezeMode"].ValueBoolean = true;
                    goto case MeasurementStateMachine.StateOutputs.Nothing;

                // Guards against outputs that have no case above; without it the state would not
                // be published and nothing would report the gap.
                default:
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs);
            }
        }

        protected override void SaveSettingsBeforeCalibration(TChannels channel)
        {
            // The base class runs its own saving first; afterwards the logged-data save time is
            // kept in oldSaveLoggedDataAt and moved one hour ahead. Example: a calibration started
            // at 14:20 sets it to 15:20, so no save falls due during the calibration.
            base.SaveSettingsBeforeCalibration(channel);
            oldSaveLoggedDataAt = (DateTime)setupParameters["SaveLoggedDataAt"].Value;
            setupParameters["SaveLoggedDataAt"].Value = DateTime.Now + new TimeSpan(1, 0, 0);
        }

        protected override void RestoreSettingsAfterCalibration(TChannels channel)
        {
            // Writes back the value kept by SaveSettingsBeforeCalibration, so the two must be
            // called as a pair and in that order; a restore without a save writes whatever the
            // field last held.
            base.RestoreSettingsAfterCalibration(channel);
            model.SetupParameters["SaveLoggedDataAt"].Value = oldSaveLoggedDataAt;
        }

        //#50.3 re-initialize marker file with new time
        public void ReInitializeMarkerFile(DateTimeZone startTime)
        {
            // Each active marker (exclude 0, event 1, level 2) has its flag cleared and is then
            // passed by ref to ActiveMarkerControl with the new start time, which can set the flag
            // again. Inactive markers are not touched.
            if (excludeMarkerActive == true)
            {
                excludeMarkerActive = false;
                ActiveMarkerControl(0, startTime, ref excludeMarkerActive, null);
            }
            if (eventMarkerActive == true)
            {
                eventMarkerActive = false;
                ActiveMarkerControl(1, startTime, ref eventMarkerActive, null);
            }
            if (levelMarkerActive == true)
            {
                levelMarkerActive = false;
                ActiveMarkerControl(2, startTime, ref levelMarkerActive, null);
            }
        }

        internal override void LAeqdTName()
        {
            base.LAeqdTName();
            IParameter setupParameter = model.SetupParameters["LAeqdTPeriodTime"];
            // The period length in minutes replaces "xx" in the localized name. Example: a period
            // of 15 minutes gives "15", and a name containing "xx" then shows the 15-minute
            // period.
            string T = setupParameter.ValueTimeSpan.TotalMinutes.ToString();
            IParameter outputParameter = model.OutputParameters["MaxLAeqdT-Report"];
            outputParameter.LocalName = model.Localization.GetString("MaxLAeqdT.LocalName");
            outputParameter.LocalName = outputParameter.LocalName.Replace("xx", T); // add changedpart
        }

        /// <summary>
        /// Loads report data for the open report logging recording. Outputs are split into profile
        /// outputs (capacity 100), loaded over [utcLoadTimeBegin, utcLoadTimeEnd], and result
        /// outputs, loaded at the single instant utcLoadTimeCurrent. It returns false when no
        /// recording is open, and otherwise the result of the last load it ran.
        /// </summary>
        public bool LoadPeriodLoggedData(DateTime utcLoadTimeBegin, DateTime utcLoadTimeEnd, DateTime utcLoadTimeCurrent)
        {
            ArrayList tempResultParameters = new ArrayList();
            ArrayList profileParameters = new ArrayList();
            MeasurementOutput[] loadList;
            bool loaded = false;
            bool markerOk = true;

            // Without an open recording there is nothing to read, so it returns before taking the
            // critical section.
            if (openReportLoggingRecording[currentReportLoggingRecording] == null)
            {
                return false;
            }

            if (reportLoggingDisplayBuffer != null)
            {
                // The lock is taken only when the report display buffer exists and is released in
                // the finally block, so another thread updating the same parameters cannot
                // interleave with the load.
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {
                for (int i = 0; i < enhancedLoggingMeasurementOutputs.Length; i++)
                {
                    IParameterTimeHistory paramTimeHist = enhancedLoggingMeasurementOutputs[i].ParameterTimeHistory;
                    if (paramTimeHist != null)
                    {
                        // A profile output in use is queued only when its loaded span does not
                        // already fit the request. Example: history 10:00 to 10:10, request 10:00
                        // to 10:10 with current 10:05 is skipped; a begin of 10:02 is later than
                        // the start, so it is reloaded.
                        if (paramTimeHist.Capacity == 100 && enhancedLoggingMeasurementOutputs[i].ParameterInUse)
                        {
                            if (paramTimeHist.StartTime == null ||
                                paramTimeHist.EndTime == null ||
                                utcLoadTimeBegin > (DateTime)paramTimeHist.StartTime ||
                                utcLoadTimeEnd < (DateTime)paramTimeHist.EndTime ||
                                utcLoadTimeCurrent < (DateTime)paramTimeHist.StartTime ||
                                utcLoadTimeCurrent > (DateTime)paramTimeHist.EndTime)
                            {
                                profileParameters.Add(enhancedLoggingMeasurementOutputs[i]);
                            }
                        }
                        else if (paramTimeHist.Capacity == 1 || enhancedLoggingMeasurementOutputs[i].ResultParameterInUse)
                        {
                            // Reached both for single-value histories and for any history whose
                            // output is used as a result; a 100-entry history that is not in use
                            // as a profile also lands here when ResultParameterInUse is true.
                            tempResultParameters.Add(enhancedLoggingMeasurementOutputs[i]);
                        }
                    }
                }


                // The result load uses 1 as its count and the same time for both ends, reading one
                // value at utcLoadTimeCurrent.
                if (tempResultParameters.Count > 0)
                {
                    // Load results at current time
                    loadList = (MeasurementOutput[])tempResultParameters.ToArray(typeof(MeasurementOutput));
                    loaded = loggedDataAdmin.Load(openReportLoggingRecording[currentReportLoggingRecording], loadList, enhancedLoggedDataBuffer,
                        1, OutputParameterGroupIndex.Report,
                        utcLoadTimeCurrent, utcLoadTimeCurrent,
                        paramStartDateTimeProfileReport, paramStopDateTimeProfileReport, paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport,
                        out markerOk);
                }

                if (profileParameters.Count > 0)
                {
                    // Load profiles between previous and current
                    loadList = (MeasurementOutput[])profileParameters.ToArray(typeof(MeasurementOutput));
                    // If both loads run, this one's result replaces loaded, so the return value
                    // and the UpdateFinished flag follow the profile load.
                    loaded = loggedDataAdmin.Load(openReportLoggingRecording[currentReportLoggingRecording], loadList, enhancedLoggedDataBuffer,
                        100, OutputParameterGroupIndex.Report,
                        utcLoadTimeBegin, utcLoadTimeEnd,
                        paramStartDateTimeProfileReport, paramStopDateTimeProfileReport, paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport,
                        out markerOk);
                    // The marker status is stored only after a profile load; a result-only call
                    // leaves MarkersLoaded as it was.
                    model.SetupParameters["MarkersLoaded"].ValueBoolean = markerOk;
                }

                // UpdateFinished-Report is set only on success; if nothing was queued loaded stays
                // false and the method returns false.
                if (loaded)
                {
                    model.OutputParameters["UpdateFinished-Report"].ValueBoolean = true;
                }
                return loaded;
            }
            finally
            {
                if (reportLoggingDisplayBuffer != null)
                {
                    reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
        }

        /// <summary>
        /// Loads a single time history: when begin equals end it reads one value (count 1),
        /// otherwise a profile (count 100). Example: 12:00 to 12:00 gives 1, and 12:00 to 12:30
        /// gives 100 and also updates MarkersLoaded.
        /// </summary>
        public bool LoadPeriodLoggedData(IParameterTimeHistory paramTimeHistory, DateTime utcLoadTimeBegin, DateTime utcLoadTimeEnd)
        {
            if (openReportLoggingRecording[currentReportLoggingRecording] == null)
            {
                return false;
            }

            if (reportLoggingDisplayBuffer != null)
            {
                reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {
                int dataSet;
                if (utcLoadTimeBegin == utcLoadTimeEnd)
                {
                    dataSet = 1;
                }
                else
                {
                    dataSet = 100;
                }
                bool markerOk;
                IParameterCollection outputParameters = model.OutputParameters;
                bool loaded = loggedDataAdmin.Load(openReportLoggingRecording[currentReportLoggingRecording], paramTimeHistory, enhancedLoggingMeasurementOutputs, enhancedLoggedDataBuffer, dataSet,
                    OutputParameterGroupIndex.Report, utcLoadTimeBegin, utcLoadTimeEnd, true, paramStartDateTimeProfileReport, paramStopDateTimeProfileReport, paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport, out markerOk);
                // A single-instant load leaves the marker flag unchanged, matching the result-only
                // path of the other overload.
                if (utcLoadTimeBegin != utcLoadTimeEnd)
                {
                    model.SetupParameters["MarkersLoaded"].ValueBoolean = markerOk;
                }

                if (loaded)
                {
                    outputParameters["UpdateFinished-Report"].ValueBoolean = true;
                }
                return loaded;
            }
            finally
            {
                if (reportLoggingDisplayBuffer != null)
                {
                    reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
        }

        /// <summary>
        /// Maps 0 to 1 and every other value, such as 1 or 5, to 0.
        /// </summary>
        private int SwapIndex(int index)
        {
            if (index == 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
