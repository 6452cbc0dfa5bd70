/*
 * Drives the measurement machine's logging side: it turns each output of the measurement state
 * machine into frontend, sound-recording, display-buffer and project-file actions, and it keeps
 * time-history markers and the fast logging recording in step with those actions. UpdateState is
 * the entry point for state changes; its cases call the marker-file, temporary-project and buffer
 * helpers, and they reset continueTime, which ActiveMarkerControl later reads to limit a marker's
 * start time. Marker writes lock the current marker file object, and the fast logging recording is
 * built or closed inside the fast display buffer's critical section. A background loop holds the
 * slow buffer's critical section each pass and periodically flushes markers and saves parameter
 * recordings while running.
 */
using System;
using System.Xml.Serialization;
using System.Threading;

using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Basic Environment Measurement machine class
    /// </summary>
    internal partial class MeasurementMachineLogging : MeasurementMachineSLMCPB, IMeasurementMachine, IDisposable
    {
        /// <summary>
        /// Updates Basic Environment
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        protected override void UpdateState(object o, TransitionArgs args)
        {
            // continueTime is cleared on every transition, and only the fast-logging-continue
            // branch sets it again, so any later marker start is limited by the resume time only
            // after that branch runs.
            continueTime = null; // reset continue time

            // Every case falls through to Nothing with goto case, so each handled output ends by
            // publishing the state machine's current state below; only an unknown output skips
            // that by throwing.
            switch (args.stateOutputs)
            {
                case StateOutputs.Nothing: // NoAction	
                    break;
                case StateOutputs.BufferOverrunInFrontend: //  BufferOverrunInFrontend
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    // Waiting for the sound recording to finish before stopping markers lets any
                    // marker that is still active be closed after the last sound data has been
                    // handled.
                    soundRecordingBlock.WaitForSoundDone();
                    InternalStopActiveEvents();         // stop all active markers
                    goto case StateOutputs.Nothing;
                case StateOutputs.Start:// Start
                    // The frontend calls in this method are made with Unlock raised and lowered
                    // again right after, and the same pair surrounds Pause, Stop, Start and
                    // Continue in the other cases as well.
                    Unlock = true; // make sure the memory is unlocked!
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    frontend.Reset();
                    Unlock = false;

                    // Start and end times are cleared only when the current project has not been
                    // saved, so a stored project keeps its logged time range.
                    if (!templateModel.CurrentProjectIsSaved)   // if no data is stored we can reset the start and end times
                        loggedDataAdmin.ResetStartEndTimes();
                    goto case StateOutputs.Nothing;
                case StateOutputs.Continue:// Continue
                    // A zero elapsed time on the slow display buffer selects a fresh fast logging
                    // start with a new temporary project; any other value resumes the frontend and
                    // keeps the data already logged.
                    if (this.slowDisplayBuffer.ElapsedTime == 0)
                    {
                        try
                        {
                            // fast logging started
                            frontend.Reset();
                            loggedDataAdmin.ResetStartEndTimes();
                            // The temporary project and its recordings are created before
                            // frontend.Start, so the first data the frontend delivers has
                            // somewhere to go.
                            CreateTemporaryProjectAndRecordings();
                            outputParameters["FeedBack"].SetValue(FeedBack.Running);
                            setupParameters["FreezeMode"].ValueBoolean = false;
                            Unlock = true;
                            frontend.Start();
                            Unlock = false;
                            // The project prefix comes from the frontend's start time, which is
                            // only read after Start has returned.
                            SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                        }
                        catch (System.IO.IOException)
                        {
                            // This recovery block recurs in most cases: signal FileIOError to the
                            // state machine, reset the frontend, clear the temporary projects
                            // while ignoring further IO errors, drop the current project, freeze
                            // the display and clear start and end times.
                            stateMachine.DoTransition(StateTransitions.FileIOError);
                            frontend.Reset();
                            try
                            {
                                ClearTemporaryProjects();
                            }
                            catch (System.IO.IOException) { }

                            model.CurrentProject = null;
                            setupParameters["FreezeMode"].ValueBoolean = true;
                            loggedDataAdmin.ResetStartEndTimes();
                        }
                    }
                    else
                    {
                        // fast logging continue 
                        outputParameters["FeedBack"].Value = FeedBack.FastLoggingContinue;
                        setupParameters["FreezeMode"].ValueBoolean = false;
                        Unlock = true;
                        frontend.Continue();
                        Unlock = false;
                        // The stop time of the fast logging buffer becomes the lower bound for
                        // marker start times. For example, if the last logged data ended at
                        // 10:00:00, a marker started soon after resuming never begins earlier than
                        // that instant.
                        continueTime = fastLoggingDisplayBuffer.StopDateTimeZone;
                        // we do not reset the temporary project, but we set CurrentProject to null
                    }
                    // This runs after both the start and continue branches, and also after a
                    // failed start, so neither path leaves a current project set.
                    model.CurrentProject = null;
                    goto case StateOutputs.Nothing;
                // Pause
                case StateOutputs.Pause:
                    outputParameters["FeedBack"].Value = FeedBack.Pause;
                    Unlock = true;
                    frontend.Pause();
                    // WaitForDisplayBuffers also switches FreezeMode on, so a paused measurement
                    // ends up frozen.
                    WaitForDisplayBuffers();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    InternalStopActiveEvents();         // stop all active markers

                    goto case StateOutputs.Nothing;
                // PauseStop
                case StateOutputs.PauseStop:
                    try
                    {
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        // The frontend is paused and the sound data drained before Stop, so
                        // stopping happens on an idle frontend.
                        frontend.Stop();
                        Unlock = false;
                        setupParameters["FreezeMode"].ValueBoolean = true;

                        // The update thread is resumed before the display buffer parameters are
                        // reset and the temporary project is deleted, so the stopped state becomes
                        // visible while these slower steps run.
                        SuspendUpdate(false);               // resume update thread in order to show the state

                        ResetDisplayBufferParameters();
                        // Open files are closed and the temporary project is deleted only after
                        // the frontend has stopped, so no new data is written to them.
                        CloseOpenFilesAndDeleteTemporaryProject();
                    }
                    catch (System.IO.IOException)
                    {
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }
                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // PauseStore
                case StateOutputs.PauseStore:
                    try
                    {
                        outputParameters["FeedBack"].Value = FeedBack.PauseStore;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        WaitForDisplayBuffers();
                        Unlock = false;
                        InternalStopActiveEvents();     // stop all active markers
                        // Marker files are closed only after active markers are stopped, so each
                        // marker's stop time is written before the file closes.
                        CloseMarkerFiles();
                    }
                    catch (System.IO.IOException)
                    {
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }
                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // ResetStart
                case StateOutputs.ResetStart:
                    try
                    {
                        outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                        Unlock = true;
                        frontend.Pause();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        // The sequence for a reset and restart is: pause, drain sound, clear
                        // times, discard the old temporary project, build a new one, reset the
                        // frontend, and then start again.
                        loggedDataAdmin.ResetStartEndTimes();
                        CloseOpenFilesAndDeleteTemporaryProject();
                        CreateTemporaryProjectAndRecordings();

                        setupParameters["FreezeMode"].ValueBoolean = false;
                        // The frontend is reset after the new project exists and before Start, so
                        // the restart begins from empty frontend state.
                        frontend.Reset();
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                    }
                    catch (System.IO.IOException)
                    {
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }
                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // PauseBackErase
                case StateOutputs.PauseBackErase:
                    outputParameters["FeedBack"].Value = FeedBack.PauseBackErase;
                    Unlock = true;
                    frontend.Pause();
                    WaitForDisplayBuffers();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    // BackErase is called after the display buffers and sound recording have
                    // settled, so the erase acts on a paused, quiet frontend.
                    frontend.BackErase();
                    goto case StateOutputs.Nothing;
                // Preset pause
                case StateOutputs.PresetPause:
                    outputParameters["FeedBack"].Value = FeedBack.PresetPause;
                    // Only the display buffers are awaited here; the frontend is not paused by
                    // this case.
                    WaitForDisplayBuffers();
                    InternalStopActiveEvents();         // stop all active markers
                    goto case StateOutputs.Nothing;
                // Stop
                case StateOutputs.Stop:
                    try
                    {
                        Unlock = true;
                        frontend.Stop();
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;

                        // we resume update thread in order to show the state
                        // this forces a whole record in the display buffer to be processed
                        // but it is ok, since only a few parameters update it here
                        SuspendUpdate(false);

                        // Start and end times are cleared after SuspendUpdate(false), and the
                        // display buffer parameters are reset next, so the stopped view shows no
                        // time range.
                        loggedDataAdmin.ResetStartEndTimes();
                        ResetDisplayBufferParameters();
                        setupParameters["FreezeMode"].ValueBoolean = true;
                        CloseOpenFilesAndDeleteTemporaryProject();
                    }
                    catch (System.IO.IOException)
                    {
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }
                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // StoreMeasFromPaused
                case StateOutputs.StoreMeasFromPaused:
                    try
                    {
                        Unlock = true;
                        // The sound wait is made with Unlock raised, as in the frontend calls,
                        // even though the frontend itself is not touched here.
                        soundRecordingBlock.WaitForSoundDone();
                        Unlock = false;
                        outputParameters["FeedBack"].Value = FeedBack.Store;
                        CloseMarkerFiles();
                    }
                    catch (System.IO.IOException)
                    {
                        // This recovery block has no frontend.Reset, unlike the others, because
                        // this case does not use the frontend.
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }
                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // BackErase
                case StateOutputs.BackErase:
                    // The feedback only reports whether the averager allows a back erase, but
                    // frontend.BackErase is called in either case.
                    if (leqAverager.BackEraseAllowed)
                        outputParameters["FeedBack"].Value = FeedBack.BackErase;
                    else
                        outputParameters["FeedBack"].Value = FeedBack.NoAction;
                    frontend.BackErase();
                    goto case StateOutputs.Nothing;
                // ResetStartFromStored
                case StateOutputs.ResetStartFromStored:
                    try
                    {
                        // The stored project's files are closed and a new temporary project is
                        // built before the frontend is reset and started.
                        CloseOpenFilesAndDeleteTemporaryProject();
                        CreateTemporaryProjectAndRecordings();

                        outputParameters["FeedBack"].Value = FeedBack.ResetStart;
                        frontend.Reset();
                        loggedDataAdmin.ResetStartEndTimes();
                        model.CurrentProject = null;
                        setupParameters["FreezeMode"].ValueBoolean = false;
                        Unlock = true;
                        frontend.Start();
                        Unlock = false;
                        SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                    }
                    catch (System.IO.IOException)
                    {
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        frontend.Reset();
                        
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }

                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // Reset
                case StateOutputs.Reset:
                    try
                    {
                        outputParameters["FeedBack"].Value = FeedBack.Reset;
                        loggedDataAdmin.ResetStartEndTimes();
                        // The files are closed before frontend.Reset; if closing throws, the catch
                        // block resets the frontend anyway.
                        CloseOpenFilesAndDeleteTemporaryProject();
                        frontend.Reset();
                        model.CurrentProject = null;
                    }
                    catch (System.IO.IOException)
                    {
                        stateMachine.DoTransition(StateTransitions.FileIOError);
                        frontend.Reset();
                        try
                        {
                            ClearTemporaryProjects();
                        }
                        catch (System.IO.IOException) { }

                        model.CurrentProject = null;

                        setupParameters["FreezeMode"].ValueBoolean = true;
                        loggedDataAdmin.ResetStartEndTimes();
                    }
                    goto case StateOutputs.Nothing;
                // StartAfterInternalCalib
                case StateOutputs.StartAfterInternalCalib:
                    outputParameters["FeedBack"].Value = FeedBack.Running;
                    setupParameters["FreezeMode"].ValueBoolean = false;
                    // Start and end times are cleared before the frontend restarts, so the time
                    // range after an internal calibration begins fresh.
                    loggedDataAdmin.ResetStartEndTimes();
                    Unlock = true;
                    frontend.Start();
                    Unlock = false;
                    model.CurrentProject = null;
                    goto case StateOutputs.Nothing;
                case StateOutputs.NoFunction:
                    outputParameters["FeedBack"].Value = FeedBack.NoAction;
                    goto case StateOutputs.Nothing;
                // Disk removed
                case StateOutputs.DiskRemovedFromPaused:
                    // Removal from paused skips the frontend pause and goes straight to reset and
                    // cleanup.
                    frontend.Reset();
                    try
                    {
                        ClearTemporaryProjects();
                    }
                    catch (System.IO.IOException) { }
                    model.CurrentProject = null;

                    setupParameters["FreezeMode"].ValueBoolean = true;
                    loggedDataAdmin.ResetStartEndTimes();
                    goto case StateOutputs.Nothing;
                // This should not appear, it means that you can remove the disk when the fronted is puased
                case StateOutputs.DiskRemovedFromRunning:
                    // From running the frontend is paused and sound drained first, and then it is
                    // cleaned up the same way as a removal from paused.
                    Unlock = true;
                    frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    frontend.Reset();
                    try
                    {
                        ClearTemporaryProjects();
                    }
                    catch (System.IO.IOException) { }
                    model.CurrentProject = null;
                    setupParameters["FreezeMode"].ValueBoolean = true;
                    loggedDataAdmin.ResetStartEndTimes();
                    goto case StateOutputs.Nothing;
                // Removal from the stored state does not clear temporary projects; it only resets
                // the frontend, drops the project, freezes and clears the times.
                case StateOutputs.DiskRemovedFromStored:
                    frontend.Reset();
                    model.CurrentProject = null;
                    setupParameters["FreezeMode"].ValueBoolean = true;
                    loggedDataAdmin.ResetStartEndTimes();
                    goto case StateOutputs.Nothing;
                default:
                    // Any output that has no case above is treated as an error rather than
                    // ignored.
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs);
            }
            // The current state is published last, after the side effects of the chosen case have
            // run.
            outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
        }

        /// <summary>
        /// Blocks until each display buffer that exists has finished its pending update, skipping
        /// null buffers, and then sets FreezeMode to true. The freeze flag is set even when no
        /// buffer exists.
        /// </summary>
        protected virtual void WaitForDisplayBuffers()
        {
            if (loggingDisplayBuffer != null)
                loggingDisplayBuffer.WaitForUpdateDone();
            if (fastLoggingDisplayBuffer != null)
                fastLoggingDisplayBuffer.WaitForUpdateDone();
            if (slowDisplayBuffer != null)
                slowDisplayBuffer.WaitForUpdateDone();
            setupParameters["FreezeMode"].ValueBoolean = true;
        }

        /// <summary>
        /// Hooks Marker_AfterChangeHandler to each marker description's output parameter and fills
        /// the markers table with each description's id, type and the parameter's local name. It
        /// also stores the first element of the StartDateTime-Group, which getStartDateTime later
        /// polls.
        /// </summary>
        public virtual void InitializeMarkerParameterEvents()
        {
            IParameter p=null;

            // The markers table is allocated only once; repeated calls refill the same entries.
            if (markers == null)
                markers = new PersistentDataMarkerType[LoggingSLMModel.NbrMarkerDescriptions];

            ParameterEventHandler h = new ParameterEventHandler(Marker_AfterChangeHandler);
            for (int i = 0, n = LoggingSLMModel.NbrMarkerDescriptions; i < n; i++)
            {
                LoggingSLMModel.MarkerDescription markerDescription = LoggingSLMModel.MarkerDescriptions[i];
                p = outputParameters[markerDescription.Name];
                // Removing the handler before adding it keeps a single subscription when this
                // method runs more than once, because delegates created from the same target and
                // method compare equal.
                p.AfterChange -= h;
                p.AfterChange += h;

                markers[i].id = (short)markerDescription.Id;
                markers[i].type = (short)markerDescription.Type;
                markers[i].name = p.LocalName;
            }

            p = outputParameters["StartDateTime-Group"];
            IParameterArray aReader = p as IParameterArray;
            // getStartDateTime reads this parameter, so this method has to run before any marker
            // is started while running.
            startDateTimeParameter = aReader[0];   // LoggingStartDateTime
        }

        /// <summary>
        /// Unsubscribes the marker handler from every marker description parameter and the sound
        /// marker handler from the sound marker parameter. A new delegate instance works for
        /// removal because delegates built from the same method and target compare equal.
        /// </summary>
        public virtual void DisconnectMarkerParameterEvents()
        {
            ParameterEventHandler h = new ParameterEventHandler(Marker_AfterChangeHandler);
            for (int i = 0, n = LoggingSLMModel.NbrMarkerDescriptions; i < n; i++)
            {
                outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name].AfterChange -= h;
            }
            outputParameters[soundMarkerParameter].AfterChange -= new ParameterEventHandler(SoundMarkerAfterChangeHandler);
        }

        /// <summary>
        /// Replaces the marker file in the currentMarkerFile slot with a new one, registers it with
        /// the logged data admin and then creates it in the project, using the markers table as its
        /// marker descriptions. InitializeMarkerParameterEvents should therefore have filled that
        /// table first.
        /// </summary>
        public void CreateMarkerFile(IPersistentDataProject project, string fileName)
        {
            markerFile[currentMarkerFile] = new PersistentDataMarkerFile(model.PersistentData.Flags);
            loggedDataAdmin.MarkerFile = markerFile[currentMarkerFile];
            markerFile[currentMarkerFile].Create(project, fileName, markers);
        }

        /// <summary>
        /// Closes every marker file slot, ignoring IO errors so one failed close does not stop the
        /// rest, then disposes the profile annotation containers and clears the exclude and event
        /// active flags.
        /// </summary>
        public void CloseMarkerFiles()
        {
            for (int n = 0; n < markerFile.Length; n++)
            {
                if (markerFile[n] != null)
                {
                    try
                    {
                        markerFile[n].Close();
                    }
                    catch (System.IO.IOException) { }
                    markerFile[n] = null;
                    // The slot has just been set to null, so this clears the logged data admin's
                    // marker file registration.
                    loggedDataAdmin.MarkerFile = markerFile[n];
                }
            }

            // Each container is disposed and its slot set to null, so a second call finds nothing
            // to dispose.
            if (templateModel.ProfileAnnotationContainers != null)
            {
                for (int n = 0; n < templateModel.ProfileAnnotationContainers.Length; n++)
                {
                    if (templateModel.ProfileAnnotationContainers[n] != null)
                    {
                        templateModel.ProfileAnnotationContainers[n].Dispose();
                        templateModel.ProfileAnnotationContainers[n] = null;
                    }
                }
            }

            // The active flags are cleared because the files holding those markers are closed; a
            // later marker start begins a new entry.
            excludeMarkerActive = false;
            eventMarkerActive = false;
        }

        /// <summary>
        /// Clears the time history of each marker description parameter. The cast throws if a
        /// parameter does not implement IParameterTimeHistoryMarker.
        /// </summary>
        public void ClearMarkerDescriptionParameters()
        {
            for (int n = LoggingSLMModel.NbrMarkerDescriptions, i = 0; i < n; i++)
            {
                IParameter p = outputParameters[LoggingSLMModel.MarkerDescriptions[i].Name];
                ((IParameterTimeHistoryMarker)p).Clear();
            }
        }

        /// <summary>
        /// Same as CreateMarkerFile except that it opens an existing file, so the markers table is
        /// not passed. The logged data admin is registered before Open runs.
        /// </summary>
        public void OpenMarkerFile(IPersistentDataProject project, string fileName)
        {
            markerFile[currentMarkerFile] = new PersistentDataMarkerFile(model.PersistentData.Flags);
            loggedDataAdmin.MarkerFile = markerFile[currentMarkerFile];	// register logged data admin
            markerFile[currentMarkerFile].Open(project, fileName);
        }

        /// <summary>
        /// Starts or stops one marker. An active marker is closed at currentTime, and an inactive
        /// one is opened only while Running, with a start time reached back by preMarkerTime but
        /// limited by a lower bound. Outside freeze mode the marker parameter's time history is
        /// edited; in freeze mode entries are written straight to the marker file. activeMarker is
        /// updated through ref, and every write holds the current marker file's monitor.
        /// </summary>
        protected void ActiveMarkerControl(short markerNo, DateTimeZone currentTime, ref bool activeMarker, IPersistentDataAnnotation annotation)
        {
            const short excludeMarkerIndex = 0;
            const short eventMarkerIndex = 1;
            const short levelMarkerIndex = 2;
            const short soundMarkerIndex = 5;

            DateTimeZone startTime = null;
            IParameterTimeHistory p = null;

            // Marker numbers other than 0, 1, 2 and 5 leave p null, and the method returns without
            // changing anything.
            switch (markerNo)
            {
                case excludeMarkerIndex:
                    p = (IParameterTimeHistory)outputParameters[excludeMarkerParameter];
                    break;
                case eventMarkerIndex:
                    p = (IParameterTimeHistory)outputParameters[eventMarkerParameter];
                    break;
                case levelMarkerIndex:
                    p = (IParameterTimeHistory)outputParameters[levelMarkerParameter];
                    break;
                case soundMarkerIndex:
                    p = (IParameterTimeHistory)outputParameters[soundMarkerParameter];
                    break;
            }
            if (p == null)
                return;

            if (activeMarker) // active marker should be stopped
            {
                DateTimeZone stopTime = new DateTimeZone(currentTime);
                // Outside freeze mode the open marker's start is taken as the parameter's end
                // time, and the edit sets its stop time to now.
                startTime = p.EndTime;
                IPersistentDataMarkerFile o;
                if (!freezeMode)
                {
                    Monitor.Enter(o = markerFile[currentMarkerFile]);
                    try
                    {
                        p.Edit(startTime, new ParameterMarkerData(startTime, stopTime));
                    }
                    finally
                    {
                        Monitor.Exit(o);
                    }
                }
                else
                {
                    int val;
                    Monitor.Enter(o = markerFile[currentMarkerFile]);
                    try
                    {
                        // In freeze mode the start time is looked up in the file by walking back
                        // to the open entry. findActiveMarker enters the same monitor again, which
                        // is allowed because Monitor is reentrant on the same thread.
                        startTime = findActiveMarker(markerNo, out val, stopTime);	// find the actual startTime of the marker using file functions
                        markerFile[currentMarkerFile].UpdateEntry(markerNo, startTime, val, startTime, stopTime);
                        markerFile[currentMarkerFile].Commit();
                    }
                    finally
                    {
                        Monitor.Exit(o);
                    }
                }
                // activeMarker is cleared only after the write succeeds; if the edit or the file
                // lookup throws, the caller's flag stays true.
                activeMarker = false;
            }
            else
            {
                // An inactive marker outside the Running state is left inactive and nothing is
                // written.
                if (stateMachine.CurrentState == MeasurementMachineStates.Running)
                {
                    // compute start time
                    if (markerNo == soundMarkerIndex)
                        startTime = currentTime;
                    else
                    {
                        DateTime startDateTime = DateTime.MinValue;
                        if (markerNo == levelMarkerIndex)
                            startDateTime = currentTime;
                        else
                        {
                            // getStartDateTime blocks until the measurement start time is known,
                            // and continueTime then replaces it as the lower bound after a fast
                            // logging continue.
                            startDateTime = getStartDateTime();
                            if (continueTime != null)
                                startDateTime = continueTime.DateTime;
                        }

                        // Example with preMarkerTime 10: currentTime 10:00:30 and lower bound
                        // 10:00:25 give t = 10:00:20, which is earlier than the bound, so the
                        // start is 10:00:25. For a level marker the bound is currentTime itself,
                        // so a non-negative preMarkerTime always gives currentTime.
                        DateTime t = currentTime.DateTime.AddSeconds(-preMarkerTime);
                        if (t.CompareTo(startDateTime) >= 0)
                            startTime = t;
                        else
                            startTime = startDateTime;
                    }
                    // The marker is flagged active before it is written, so if the write throws
                    // the caller's flag is still true.
                    activeMarker = true;

                    IPersistentDataMarkerFile o;

                    if (!freezeMode)
                    {
                        if (markerNo == soundMarkerIndex)
                        {
                            // DateTime.MaxValue as the stop time marks the marker as open until
                            // ActiveMarkerControl stops it later.
                            ParameterMarkerData markerDataNow = new ParameterMarkerData(startTime, DateTime.MaxValue);
                            Monitor.Enter(o = markerFile[currentMarkerFile]);
                            try
                            {
                                p.Create(startTime, markerDataNow, false, annotation);
                            }
                            finally
                            {
                                Monitor.Exit(o);
                            }
                        }
                        else
                        {
                            ParameterMarkerData markerDataNow = new ParameterMarkerData(startTime, DateTime.MaxValue);

                            // Use edit create instead of create so that the start time is corrected.
                            // This will happen in two situations
                            // 1) first time after stop for the level meter
                            // 2) after a pause store
                            Monitor.Enter(o = markerFile[currentMarkerFile]);
                            try
                            {
                                p.EditCreate(startTime, markerDataNow, false, annotation);
                            }
                            finally
                            {
                                Monitor.Exit(o);
                            }
                        }
                    }
                    else
                    {
                        Monitor.Enter(o = markerFile[currentMarkerFile]);
                        try
                        {
                            // The entry is written with stop time MaxValue and value -1, the open
                            // form that findActiveMarker searches for when this marker is stopped.
                            markerFile[currentMarkerFile].InsertEntry(markerNo, startTime.DateTime, DateTime.MaxValue, -1);
                            markerFile[currentMarkerFile].Commit();
                        }
                        finally
                        {
                            Monitor.Exit(o);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Finds where the open marker with the given id started by seeking the marker file to
        /// endTime and reading entries backward. It stops at the first entry with that id whose
        /// stop time is DateTime.MaxValue, returns that entry's start time and gives its value
        /// through val.
        /// </summary>
        protected DateTimeZone findActiveMarker(short id, out int val, DateTimeZone endTime)
        {
            short _id = -1;
            int _val;
            // stopTime starts at MinValue so that the loop condition is true at first and at least
            // one entry is read.
            DateTime stopTime = DateTime.MinValue;
            DateTime currentStartTime = DateTime.MinValue;
            DateTime startTime = DateTime.MinValue;
            int i;
            val = -1;

            IPersistentDataMarkerFile ppp;
            Monitor.Enter(ppp = markerFile[currentMarkerFile]);
            try
            {
                // use the FMD interface to locate the start of the marker in the file
                markerFile[currentMarkerFile].SeekTime(endTime);
                i = markerFile[currentMarkerFile].Index;
                while ((stopTime != DateTime.MaxValue) || (_id != id))
                {
                    // Reaching index 0 without a match throws, so a marker that was never written
                    // open cannot be closed through this path.
                    if (i <= 0)
                    {
                        throw new System.Exception("Active marker was not found in file");
                    }
                    // The index is moved back one entry before each read. For example, if SeekTime
                    // leaves the index at 5, the entries read are 4, then 3, and so on until a
                    // match.
                    markerFile[currentMarkerFile].Index = i - 1;
                    markerFile[currentMarkerFile].ReadEntry(out _id, out currentStartTime, out stopTime, out _val);
                    i--;
                    startTime = currentStartTime;
                    val = _val;
                }
            }
            finally
            {
                Monitor.Exit(ppp);
            }
            return startTime;
        }


        /// <summary>
        /// Get start date and time. The start date and time will be unavailable
        /// right after frontend.Start(). Wait until available.
        /// </summary>
        /// <returns></returns>
        private DateTime getStartDateTime()
        {
            // The parameter holds DateTime.MinValue until the frontend has published its start
            // time; the loop polls every 100 ms with no timeout, so the caller blocks until a
            // value appears.
            DateTime dateTime = startDateTimeParameter.ValueDateTime;

            /* Wait until start date and time are available. */
            while (dateTime.CompareTo(DateTime.MinValue) == 0)
            {
                Thread.Sleep(100);
                dateTime = startDateTimeParameter.ValueDateTime;
            }
            return dateTime;
        }

        /// <summary>
        /// Detaches each output from any open recording and signal and turns saving off; a null
        /// array does nothing.
        /// </summary>
        private void ClearRecordedParameters(MeasurementOutput[] measurementOutputs)
        {
            if (measurementOutputs == null)
                return;

            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                measurementOutput.SetOpenRecording(null);
                measurementOutput.SaveSignal = null;
                measurementOutput.Save = false;
            }
        }

        /// <summary>
        /// Creates a fast logging recording. Only saved parameters should be recorded.
        /// </summary>
        /// <param name="openRecording">Fast logging recording prepared for recording</param>
        /// <returns> true if the fast logging recording was created </returns>
        public bool CreateFastLoggingRecording(out IStorageOpenRecording openRecording)
        {
            // Every false return leaves openRecording null, because it is set to null here and
            // assigned only after the earlier checks pass.
            IStorageRecording storageRecording = null;
            openRecording = null;

            if (fastLoggingDisplayBuffer == null)
                return false;

            // The critical section is left in the finally block, so the early false returns inside
            // the try also release it.
            fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            try
            {
                // Synchronized.
                // Need to synchronise here, because we need to create recording
                // before we can update model.TemporaryProject (in order for 
                // marker output parameters to 
                // have correct first bin if a measurement is already running, when
                // the user presses continue from storedonly or pause).
                bool save = false;
                int count = fastLoggingMeasurementOutputs.Length;
                int i;

                // is there a need to create the fast logging recording?, exit if not
                for (i = 0; i < count; i++)
                {
                    if (fastLoggingMeasurementOutputs[i].Save)
                    {
                        save = true;
                        break;
                    }
                }
                if (!save)
                    return false;

                IPersistentDataProject temporaryProject = model.TemporaryProject;

                // Creates a Recording in the Data folder in the temporaryProject
                // with the name FastLoggingData
                IStorageFolder temporaryDataFolder = ((IPersistentDataAnnotationContainer)temporaryProject).StorageFolder;
                // The recording is created in the storage folder of model.TemporaryProject, so the
                // temporary project must exist before this call.
                storageRecording = (IStorageRecording)temporaryDataFolder.CreateRecording("FastLoggingData");

                if (storageRecording == null)
                    return false;

                // opens a storage recording with the name FastLoggingData
                // this function also creates the signals within the opened storage recording
                // and it returns a open storage recording that you can use to fill in data
                // to specific signals names.
                openRecording = storageRecording.CreateBegin();

                if (openRecording == null)
                    return false;

                // initialize the values of the recording that you have just opened
                IParameterArray parameterArray =
                    model.SetupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                // The period is the third element of LoggingPeriodTimespan-Group, converted to
                // seconds for the recording.
                IParameter loggingPeriod = parameterArray[2];

                openRecording.BlockSize = 600;
                openRecording.PeriodTime = BKDateTime.FromSeconds(loggingPeriod.ValueTimeSpan.TotalSeconds);
                // The start time is set to DateTime.MinValue here and is not given a value in this
                // method.
                openRecording.StartTime = DateTime.MinValue;

                // creates signals in the open storage recording for each parameter that should be saved.

                for (i = 0; i < count - 0; i++)
                {
                    MeasurementOutput measurementOutput = fastLoggingMeasurementOutputs[i];

                    if (measurementOutput.Save)
                    {
                        // Each saved output gets its own signal group named after its parameter,
                        // with an empty dimensions array, and one signal named after the user
                        // object's BaseLocalName.
                        IStorageSignalGroup signalGroup = openRecording.CreateSignalGroup(measurementOutput.Parameter.Name);
                        signalGroup.DataType = measurementOutput.SaveDataType;
                        signalGroup.Dimensions = new Int32[0];

                        // the measurement output inherites the open recording
                        measurementOutput.SetOpenRecording(openRecording);

                        // the measurement output inherites the directly writable signal
                        measurementOutput.SaveSignal = signalGroup.CreateSignal(
                            ((BasicEnvUserObject)
                            ((UserObject)measurementOutput.Parameter.UserObject).SpecificUserObject).BaseLocalName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error should close the opened storage recording
                if (openRecording != null)
                    openRecording.Close();
                
                openRecording = null;
                throw;

            }
            finally
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            }

            return true;
        }

        /// <summary>
        /// Applies the profile period to every output and returns the resulting bytes per record
        /// from RecordSize.
        /// </summary>
        protected int ProfilePeriodTime(MeasurementOutput[] measurementOutputs, TimeSpan timeSpan)
        {
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                measurementOutput.PeriodTime(timeSpan);
            }
            return RecordSize(measurementOutputs);
        }

        /// <summary>
        /// Chooses the storage type for the LAN and LANCPB profile and report outputs from the
        /// statistics base and the period, then returns the new record size. Shorter periods get
        /// Float32 and longer ones UInt16 or UInt32; outputs with other names keep their type.
        /// </summary>
        protected int SetStatisticsDataType(MeasurementOutput[] measurementOutputs, StatisticsBase statisticsBase, TimeSpan periodTimeSpan)
        {
            // set the LAN parameter data type so it corresponds to the accuracy and appropriate time period
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];

                if (measurementOutput.Parameter.Name == "LAN-Profile" || measurementOutput.Parameter.Name == "LAN-Report")
                {
                    // Example with a 60 s period: for Laeq or Lpeak24 60 is above 2 but within
                    // 300, so UInt16 is used; for Lmax 60 is within 240, so Float32 is used.
                    if (statisticsBase == StatisticsBase.Laeq || statisticsBase == StatisticsBase.Lpeak24)
                    {
                        // for LAeq statistics are often done for each measured item with only low time resolution, specially for occupational noise
                        // Lpeak24 is also specified per the same rule as Laeq
                        if (periodTimeSpan.TotalSeconds <= 2)
                        {
                            measurementOutput.SaveDataType = DataType.Float32;
                        }
                        else if (periodTimeSpan.TotalSeconds <= 5 * 60)
                        {
                            measurementOutput.SaveDataType = DataType.UInt16;
                        }
                        else
                        {
                            measurementOutput.SaveDataType = DataType.UInt32;
                        }
                    }
                    else // Lmax
                    {
                        // for Lmax statistics are usually specified per measured item, usually the two meters will have the same time period
                        if (periodTimeSpan.TotalSeconds <= 4 * 60)
                        {
                            measurementOutput.SaveDataType = DataType.Float32;
                        }
                        else if (periodTimeSpan.TotalSeconds <= 9 * 60 * 60)
                        {
                            measurementOutput.SaveDataType = DataType.UInt16;
                        }
                        else
                        {
                            measurementOutput.SaveDataType = DataType.UInt32;
                        }
                    }
                }
                if (measurementOutput.Parameter.Name == "LANCPB-Profile" || measurementOutput.Parameter.Name == "LANCPB-Report")
                {
                    // For CPB the limits are 25 s and 3000 s; for example a 60 s period gives
                    // UInt16 and a 2 h period gives UInt32.
                    if (periodTimeSpan.TotalSeconds <= 25)
                    {
                        measurementOutput.SaveDataType = DataType.Float32;
                    }
                    else if (periodTimeSpan.TotalSeconds <= 50 * 60)
                    {
                        measurementOutput.SaveDataType = DataType.UInt16;
                    }
                    else
                    {
                        measurementOutput.SaveDataType = DataType.UInt32;
                    }
                }
            }
            return RecordSize(measurementOutputs);
        }

        /// <summary>
        /// Sets the save flag of the measurement output attached to the named output parameter; an
        /// unknown name changes nothing. The returned size counts only the array passed in, so it
        /// does not reflect an output that is not in that array.
        /// </summary>
        protected int SaveParameter(MeasurementOutput[] measurementOutputs, string name, bool save)
        {
            IParameter p = model.OutputParameters[name];
            if (p != null)
            {
                UserObject hAppObj = (UserObject)p.UserObject;
                MeasurementOutput measurementOutput = (MeasurementOutput)hAppObj.MeasurementOutput;
                measurementOutput.Save = save;
            }
            return RecordSize(measurementOutputs);
        }

        /// <summary>
        /// Sets the save flag on broadband outputs, skipping those with no parameter and those
        /// whose user object's ParameterType is 11, and returns the new record size.
        /// </summary>
        private int SaveAllBroadbandParameters(MeasurementOutput[] measurementOutputs, bool save)
        {
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                if (measurementOutput.AnalysisType != AnalysisType.Broadband)
                    continue;

                IParameter parameter = measurementOutput.Parameter;
                if (parameter == null || ((UserObject)parameter.UserObject).ParameterType == 11)
                    continue;

                measurementOutput.Save = save;
            }

            return RecordSize(measurementOutputs);
        }

        /// <summary>
        /// Sets the save flag on every CPB output and returns the new record size.
        /// </summary>
        private int SaveAllCpbParameters(MeasurementOutput[] measurementOutputs, bool save)
        {
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                if (measurementOutputs[i].AnalysisType == AnalysisType.CPB)
                    measurementOutputs[i].Save = save;
            }

            return RecordSize(measurementOutputs);
        }

        //LoggingMemoryAllocation
        public virtual float BytesRecordedPerSecond
        {
            // Sums the slow logging bytes per second, which is the record size divided by the
            // logged period, and ten times the fast logging record size. For example, 200 bytes
            // over a 2 s period gives 100, and a 40-byte fast record adds 400, for 500 in total.
            get
            {
                IParameter p = model.SetupParameters["LoggingPeriodTimespan-Logged"];
                return loggingRecordingSize / (float)p.ValueTimeSpan.TotalSeconds + fastLoggingRecordingSize * 10.0f;
            }
        }

        /// <summary>
        /// Adds up the bytes per record over the saved outputs; unsaved outputs add nothing.
        /// </summary>
        private int RecordSize(MeasurementOutput[] measurementOutputs)
        {
            int recordSize = 0;
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                int measurementSize = 0;

                if (measurementOutput.Save)
                {
                    // These are per-value size weights: Float32 counts as 4, UInt16 as 2 and
                    // UInt32 as 4. A value of any other data type adds 0 to the total.
                    if (measurementOutput.SaveDataType == DataType.Float32)
                        measurementSize = 4;
                    if (measurementOutput.SaveDataType == DataType.UInt16)
                        measurementSize = 2;
                    if (measurementOutput.SaveDataType == DataType.UInt32)
                        measurementSize = 4;

                    // Vector outputs multiply the per-value size by their Count. For example, a
                    // saved scalar Float32 (4) and a saved UInt16 vector of 10 values (20) give a
                    // record size of 24.
                    if (measurementOutput.IsVector)
                        measurementSize = measurementSize * measurementOutput.Count;
                }
                recordSize += measurementSize;
            }
            return recordSize;
        }

        /// <summary>
        /// Closes every open fast logging recording, ignoring IO errors, and then unregisters the
        /// fast logging outputs from the logged data admin. This runs inside the fast display
        /// buffer's critical section when that buffer exists, so the recording is not closed while
        /// that buffer is updating parameters.
        /// </summary>
        public void CloseFastLoggingRecordings()
        {
            if (fastLoggingDisplayBuffer != null)
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();

            try
            {
                for (int i = 0; i < openFastLoggingRecording.Length; i++)
                    if (openFastLoggingRecording[i] != null)
                    {
                        try
                        {
                            openFastLoggingRecording[i].Close();
                        }
                        catch (System.IO.IOException) { }
                        openFastLoggingRecording[i] = null;
                    }
                // Unregister measurement outputs now that we have closed the recording data
                loggedDataAdmin.RegisterMeasurementOutputs(OutputParameterGroupIndex.LoggingFast, null);
            }
            finally
            {
                // The same null check as on entry decides whether to leave, so the critical
                // section is left only when it was entered.
                if (fastLoggingDisplayBuffer != null)
                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            }
        }

        /// <summary>
        /// Background loop that wakes every WarningPeriodMs, signals the watchdog and, while
        /// Running, flushes the marker file and saves the parameter recordings at each new minute
        /// of elapsed time. It runs until loggingWorkerThreadRunning turns false and removes its
        /// watchdog entry on either exit path.
        /// </summary>
        protected virtual void LoggingWorkerThread()
        {
            int delay = this.WarningPeriodMs;
            Model xmodel = (Model)model;
            // nextStore is the elapsed second at which the next save is due; the first save comes
            // after 60 seconds.
            long nextStore = 60;

            while (loggingWorkerThreadRunning)
            {
                Thread.Sleep(delay);
                if (xmodel.WatchDog != null)
                    xmodel.WatchDog.Signal(threadID, threadName);
                // The flag is checked again after the sleep, so a stop request made during the
                // sleep ends the loop before any lock is taken.
                if (!loggingWorkerThreadRunning)
                {
                    if (xmodel.WatchDog != null)
                        xmodel.WatchDog.Remove(threadID);
                    return;
                }
                try
                {
                    Enter();
                    // Both this object's lock and the slow buffer's critical section are held for
                    // the check and the save, and both are released in the finally block in
                    // reverse order.
                    slowDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                    IParameterArray elapsedTimeGroupParameter = (IParameterArray)outputParameters["ElapsedTime-Group"];
                    IParameter elapsedTimeParameter = elapsedTimeGroupParameter[0];
                    long currentElapsedTimeSec = (long)elapsedTimeParameter.ValueTimeSpan.TotalSeconds;

                    // An elapsed time of zero means the measurement has restarted, so the save
                    // schedule returns to the first minute.
                    if (currentElapsedTimeSec == 0)
                        nextStore = 60;

                    if (stateMachine.CurrentState == MeasurementMachineStates.Running)
                    {
                        if (currentElapsedTimeSec > 0 && currentElapsedTimeSec >= nextStore)
                        {
                            try
                            {
                                // flush marker file
                                markerFile[currentMarkerFile].Flush();
                                // store the recorded parameter files every minute just in case power gets lost
                                // this will be called every second but we check if the timespan for the storing
                                // has been reached or not
                                templateModel.SaveTotalParameterRecording();
                                // The schedule moves forward only after a successful save, so an
                                // IO error leads to another attempt on the next pass. Example: a
                                // save at elapsed 61 s moves nextStore to 120, and if elapsed has
                                // jumped past several minutes, one save is made per pass until
                                // nextStore catches up.
                                nextStore += 60;
                            }
                            catch (System.IO.IOException) { }
                        }
                    }
                }
                finally
                {
                    slowDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                    Leave();
                }
            }
            // Reached when the loop condition turns false without the inner check returning, so
            // the watchdog entry is removed on this path too.
            if (xmodel.WatchDog != null)
                xmodel.WatchDog.Remove(threadID);
        }
    }
}
