using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Tools;
using Monitor = System.Threading.Monitor;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Logging SLM measurement machine: the logged data recordings, the markers and the logging
	/// and internal level trigger setup parameters.
	/// </summary>
	internal partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
	{
        /// <summary>
        /// Same as OpenTheFastLoggingRecording but for the "LoggingData" recording written by
        /// CreateLoggingRecording.
        /// </summary>
        public bool OpenTheLoggingRecording(IStorageFolder projectFolder, out IStorageOpenRecording openRecording)
		{
			openRecording = null;
			IStorageRecording storageRecording = projectFolder.GetRecording("LoggingData");
			if (storageRecording == null)
			{
				return false;
			}
			openRecording = (IStorageOpenRecording)storageRecording.Open(System.IO.FileAccess.Read);
			// Set current read position to the beginning of the recording
			openRecording.Rewind();

            GetRecordedParameters(openRecording);
			return true;
		}

        /// <summary>
        /// Returns false and leaves openRecording null when the folder has no "FastLoggingData"
        /// recording; otherwise the recording is opened read-only and its groups are bound to the
        /// output parameters.
        /// </summary>
        public bool OpenTheFastLoggingRecording(IStorageFolder projectFolder, out IStorageOpenRecording openRecording)
        {
            openRecording = null;
            IStorageRecording storageRecording = projectFolder.GetRecording("FastLoggingData");
            if (storageRecording == null)
            {
                return false;
            }
            openRecording = (IStorageOpenRecording) storageRecording.Open(System.IO.FileAccess.Read);
            // Set current read position to the beginning of the recording
            openRecording.Rewind();

            GetRecordedParameters(openRecording);
            return true;
        }

		/// <summary>
		/// Close failures with IOException are swallowed so every slot is still released and the
		/// logged outputs are unregistered, even when the device is full.
		/// </summary>
		public void CloseLoggingRecordings()
		{		
            
            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {					
                for (int i = 0; i < openLoggingRecording.Length; i++)
                {
                    if (openLoggingRecording[i] != null)
                    {
                        try
                        {
                            openLoggingRecording[i].Close();
                        }
                        catch (System.IO.IOException)
                        {
                            // Recording was not closed properly or could not be written to anymore
                            // (e.g. no space left on device) so just release the reference.
                        }
                        openLoggingRecording[i] = null;
                    }
                }
            }
            finally
            {
                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
		}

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
            }
            finally
            {
                if (fastLoggingDisplayBuffer != null)
                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
            }
        }

		/// <summary>
		/// Returns false without creating anything when no logging output has Save set, so an empty
		/// recording is never created; the parameter lock is held so outputs do not change while
		/// their groups are built.
		/// </summary>
		public bool CreateLoggingRecording(out IStorageOpenRecording openRecording)
		{
			IStorageRecording storageRecording = null;
			openRecording = null;

            if (loggingDisplayBuffer == null)
                return false;

            loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            try
            {
                try
                {
                    // Checked first so no recording is created in the temporary project when
                    // nothing would be written to it.
                    bool someoneSaves = false;
                    int noOfMo = loggingMeasurementOutputs.Length;
                    for (int i = 0; i < noOfMo; i++)
                    {
                        if (loggingMeasurementOutputs[i].Save)
                        {
                            someoneSaves = true;
                            break;
                        }
                    }
                    if (!someoneSaves)
                        return false;

                    IPersistentDataAnnotationContainer project = model.TemporaryProject;
                    IStorageNode node = project.StorageFolder;
                    IStorageFolder storageFolder = (IStorageFolder)node;
                    storageRecording = storageFolder.CreateRecording("LoggingData");
                    if (storageRecording == null)
                        return false;
                    openRecording = storageRecording.CreateBegin();
                    if (openRecording == null)
                        return false;

                    IParameterArray loggingPeriodParameterGroup = model.SetupParameters["LoggingPeriodTimespan-Group"] as IParameterArray;
                    // Index 1 of the group holds the logging period used for both block size and
                    // PeriodTime.
                    IParameter periodTimeParameter = loggingPeriodParameterGroup[1];
                    // The cast truncates before comparing, so a period of 59.9 s counts as under a
                    // minute; 0.5 s gives a block size of 60 / 0.5 = 120, 10 s gives 6, 7 s gives
                    // 8 (the division is truncated too), and 60 s or more gives one record per
                    // block.
                    if ((int)periodTimeParameter.ValueTimeSpan.TotalSeconds < 60)
                    {
                        openRecording.BlockSize = (int)(60 / periodTimeParameter.ValueTimeSpan.TotalSeconds);
                    }
                    else
                    {
                        openRecording.BlockSize = 1;
                    }
                    openRecording.PeriodTime = BKDateTime.FromSeconds(periodTimeParameter.ValueTimeSpan.TotalSeconds);
                    // MinValue marks an empty recording; LoadLiveData and LoadLoggedLiveData
                    // refuse to load while StartTime is still MinValue.
                    openRecording.StartTime = System.DateTime.MinValue;   // First record will set start time

                    for (int i = 0; i < noOfMo; i++)
                    {
                        MeasurementOutput mo = loggingMeasurementOutputs[i];
                        if (mo.Save)
                        {
                            // The group is named after the output parameter and its signal after
                            // BaseLocalName; GetRecordedParameters relies on both names to match
                            // groups back to parameters when reading.
                            IStorageSignalGroup signalGroup = openRecording.CreateSignalGroup(mo.Parameter.Name);
                            signalGroup.DataType = mo.SaveDataType;
                            if (mo.IsVector)
                            {
                                // A vector output is stored with one dimension of length Count; a
                                // scalar gets zero dimensions.
                                signalGroup.Dimensions = new int[1];
                                signalGroup.Dimensions[0] = mo.Count;
                            }
                            else
                            {
                                signalGroup.Dimensions = new int[0];
                            }
                            mo.SetOpenRecording(openRecording);
                            //	Create one Signal in the group with the name of the OutputParameter. Keep reference
                            //	to the Signal in MeasurementOutput so we can easily save in DoMeasureLinked.
                            //	When loading keep the read Signal with MeasurementOutput. Since this recording
                            //	only contain 1 Signal with data and axis channel I can get the Signal with
                            //	GetSignal(Name) or [0] if its only one Signal.
                            mo.SaveSignal = signalGroup.CreateSignal(((BasicEnvUserObject)((UserObject) mo.Parameter.UserObject).SpecificUserObject).BaseLocalName);
                        }
                    }
                }
                catch (Exception)
                {
                    // On any failure the half-built recording is closed and the out value cleared
                    // so the caller never sees a partly created recording, then the exception is
                    // rethrown.
                    if (openRecording != null)
                        openRecording.Close();
                    openRecording = null;
                    throw;
                }
            }
            finally
            {
                // The lock was only entered after loggingDisplayBuffer was found non-null, so this
                // check mirrors that entry and keeps Enter and Leave paired.
                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
			return true;
		}

        /// <summary>
        /// Creates a fast logging recording. Only saved parameters should be recorded.
        /// </summary>
        /// <param name="openRecording">Fast logging recording prepared for recording</param>
        /// <returns> true if the fast logging recording was created </returns>
        public bool CreateFastLoggingRecording(out IStorageOpenRecording openRecording)
        {
            IStorageRecording storageRecording = null;
            openRecording = null;

            if (fastLoggingDisplayBuffer == null)
                return false;

            // While the recording is being built, the display buffer cannot update parameters, so
            // outputs never see a half-created recording.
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
                    // The recording is created only if at least one fast-logging output is marked
                    // for saving. If none is, false is returned and openRecording stays null.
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
                storageRecording = (IStorageRecording)temporaryDataFolder.CreateRecording("FastLoggingData");

                // A null result from CreateRecording or CreateBegin returns false without
                // throwing. The finally block still releases the lock.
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
                // The fast-logging period is element 2 of the LoggingPeriodTimespan group.
                IParameter loggingPeriod = parameterArray[2];

                openRecording.BlockSize = 600;
                openRecording.PeriodTime = BKDateTime.FromSeconds(loggingPeriod.ValueTimeSpan.TotalSeconds);
                // The start time is left at MinValue here.
                openRecording.StartTime = DateTime.MinValue;

                // creates signals in the open storage recording for each parameter that should be saved.

                for (i = 0; i < count - 0; i++)
                {
                    MeasurementOutput measurementOutput = fastLoggingMeasurementOutputs[i];

                    if (measurementOutput.Save)
                    {
                        IStorageSignalGroup signalGroup = openRecording.CreateSignalGroup(measurementOutput.Parameter.Name);
                        signalGroup.DataType = measurementOutput.SaveDataType;
                        // An empty dimensions array makes each signal group hold one scalar
                        // signal.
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

        protected int ProfilePeriodTime(MeasurementOutput[] measurementOutputs, TimeSpan timeSpan)
        {
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                measurementOutput.PeriodTime(timeSpan);
            }
            return RecordSize(measurementOutputs);
        }

        protected int SetStatisticsDataType(MeasurementOutput[] measurementOutputs, StatisticsBase statisticsBase, TimeSpan periodTimeSpan)
        {
            // set the LAN parameter data type so it corresponds to the accuracy and appropriate time period
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];

                if (measurementOutput.Parameter.Name == "LAN-Profile" || measurementOutput.Parameter.Name == "LAN-Report")
                {
                    // For LAN outputs the storage type grows with the period. With LAeq or Lpeak24
                    // as the base, up to 2 s uses Float32, up to 300 s uses UInt16, and anything
                    // longer uses UInt32.
                    if (statisticsBase == StatisticsBase.Leq || statisticsBase == StatisticsBase.LBeq)
                    {
                        // for LAeq statistics are often done for each measured item with only low time resolution, specially for occupational noise
                        // Lpeak24 is also specified per the same rule as Laeq
                        if (periodTimeSpan.TotalSeconds <= 2)
                        {
                            measurementOutput.SaveDataType = DataType.Float;
                        }
                        else if (periodTimeSpan.TotalSeconds <= 5 * 60)
                        {
                            measurementOutput.SaveDataType = DataType.Short;
                        }
                        else
                        {
                            measurementOutput.SaveDataType = DataType.Int;
                        }
                    }
                    else // Lmax
                    {
                        // for Lmax statistics are usually specified per measured item, usually the two meters will have the same time period
                        if (periodTimeSpan.TotalSeconds <= 4 * 60)
                        {
                            measurementOutput.SaveDataType = DataType.Float;
                        }
                        else if (periodTimeSpan.TotalSeconds <= 9 * 60 * 60)
                        {
                            measurementOutput.SaveDataType = DataType.Short;
                        }
                        else
                        {
                            measurementOutput.SaveDataType = DataType.Int;
                        }
                    }
                }
                // This is a separate if, not an else, so every output is checked against both name
                // pairs.
                if (measurementOutput.Parameter.Name == "LANCPB-Profile" || measurementOutput.Parameter.Name == "LANCPB-Report")
                {
                    // CPB statistics use their own limits: up to 25 s uses Float32, up to 3000 s
                    // uses UInt16, and longer periods use UInt32.
                    if (periodTimeSpan.TotalSeconds <= 25)
                    {
                        measurementOutput.SaveDataType = DataType.Float;
                    }
                    else if (periodTimeSpan.TotalSeconds <= 50 * 60)
                    {
                        measurementOutput.SaveDataType = DataType.Short;
                    }
                    else
                    {
                        measurementOutput.SaveDataType = DataType.Int;
                    }
                }
            }
            return RecordSize(measurementOutputs);
        }

        protected int SaveParameter(MeasurementOutput[] measurementOutputs, string name, bool save)
        {
            IParameter p = model.OutputParameters[name];
            // An unknown name changes nothing, but the record size is still recalculated and
            // returned.
            if (p != null)
            {
                UserObject hAppObj = (UserObject)p.UserObject;
                MeasurementOutput measurementOutput = (MeasurementOutput)hAppObj.MeasurementOutput;
                measurementOutput.Save = save;
            }
            return RecordSize(measurementOutputs);
        }

        private int SaveAllBroadbandParameters(MeasurementOutput[] measurementOutputs, bool save)
        {
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                if (measurementOutput.AnalysisType != AnalysisType.BroadBand)
                    continue;

                IParameter parameter = measurementOutput.Parameter;
                // Outputs without a parameter, or whose parameter type is 11, keep their current
                // Save setting.
                if (parameter == null || ((UserObject)parameter.UserObject).ParameterType == 11)
                    continue;

                measurementOutput.Save = save;
            }

            return RecordSize(measurementOutputs);
        }

        /// <summary>
        /// Opens or closes a marker that carries no annotation.
        /// </summary>
        protected void ActiveMarkerControl(short markerNo, DateTimeZone currentTime, ref bool activeMarker)
        {
            ActiveMarkerControl(markerNo, currentTime, ref activeMarker, null);
        }

        /// <summary>
        /// Closes every marker still open, at the given time.
        /// </summary>
        protected void CloseAllMarkers(DateTimeZone endTime)
        {
            if (excludeMarkerActive)
                ActiveMarkerControl((short)MarkerRegister.Exclude, endTime, ref excludeMarkerActive);
            if (eventMarkerActive)
                ActiveMarkerControl((short)MarkerRegister.Event, endTime, ref eventMarkerActive);
            if (levelMarkerActive)
                ActiveMarkerControl((short)MarkerRegister.Light, endTime, ref levelMarkerActive);
            if (lightMarkerActive)
                ActiveMarkerControl((short)MarkerRegister.Light, endTime, ref lightMarkerActive);
            if (soundMarkerActive)
                ActiveMarkerControl((short)MarkerRegister.SoundMarker, endTime, ref soundMarkerActive);
        }

        protected void ActiveMarkerControl(short markerNo, DateTimeZone currentTime, ref bool activeMarker, IPersistentDataAnnotation annotation)
        {
            const short excludeMarkerIndex = 0;
            const short eventMarkerIndex = 1;
            const short levelMarkerIndex = 2;
            const short soundMarkerIndex = 5;

            DateTimeZone startTime = null;
            IParameterTimeHistory p = null;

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
            // Marker numbers outside indices 0, 1, 2 and 5 are ignored.
            if (p == null)
                return;

            // An active marker is closed; an inactive one is opened. In both cases the passed-in
            // flag is updated through the ref parameter.
            if (activeMarker) // active marker should be stopped
            {
                DateTimeZone stopTime = new DateTimeZone(currentTime);
                // The start of the open marker is taken from the parameter's EndTime.
                startTime = p.EndTime;
                IPersistentDataMarkerFile o;
                // When not frozen, the marker is edited through its time-history parameter. When
                // frozen, the marker file entry is rewritten and committed directly, under the
                // same marker-file lock.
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
                        // In freeze mode the open entry's real start time and value are read back
                        // from the file. This throws if no open entry with this id exists.
                        startTime = findActiveMarker(markerNo, out val, stopTime);	// find the actual startTime of the marker using file functions
                        markerFile[currentMarkerFile].UpdateEntry(markerNo, startTime, val, startTime, stopTime);
                        markerFile[currentMarkerFile].Commit();
                    }
                    finally
                    {
                        Monitor.Exit(o);
                    }
                }
                activeMarker = false;
            }
            else
            {
                // A new marker is started only while Running. In any other state a start request
                // is ignored and the flag stays false.
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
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
                            startDateTime = getStartDateTime();
                            // For markers other than level and sound, the earliest allowed start
                            // is the logging start time. After a Continue, it is the stored
                            // continue time instead.
                            if (continueTime != null)
                                startDateTime = continueTime.DateTime;
                        }

                        // The start is moved back by preMarkerTime seconds but never earlier than
                        // that lower bound. Example: press at 10:00:05 with a 10 s pre-time and a
                        // 10:00:00 start gives 10:00:00.
                        DateTime t = currentTime.DateTime.AddSeconds(-preMarkerTime);
                        if (t.CompareTo(startDateTime) >= 0)
                            startTime = new DateTimeZone(t);
                        else
                            startTime = new DateTimeZone(startDateTime);
                    }
                    activeMarker = true;

                    IPersistentDataMarkerFile o;

                    if (!freezeMode)
                    {
                        if (markerNo == soundMarkerIndex)
                        {
                            // The stop time is MaxValue while the marker is open. findActiveMarker
                            // relies on that value to find the entry again.
                            ParameterMarkerData markerDataNow = new ParameterMarkerData(startTime, new DateTimeZone(DateTime.MaxValue));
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
                            ParameterMarkerData markerDataNow = new ParameterMarkerData(startTime, new DateTimeZone(DateTime.MaxValue));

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
                            // In freeze mode the open marker is written straight to the file with
                            // MaxValue as stop and -1 as value, then committed.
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

        protected virtual void LoggingWorkerThread()
        {
            int delay = WarningPeriodMs;
            Model xmodel = (Model)model;
            // Next elapsed-time mark, in seconds, at which recorded data is saved. It starts at 60
            // and is reset to 60 whenever the elapsed time reads zero, so a new measurement saves
            // at 60, 120, 180 s and so on.
            long nextStore = 60;

            while (loggingWorkerThreadRunning)
            {
                Thread.Sleep(delay);
                if (xmodel.WatchDog != null)
                    xmodel.WatchDog.Signal(threadID, threadName);
                // The running flag is checked again after the sleep, so a stop requested during
                // the sleep ends the thread without touching the locks. The thread is also removed
                // from the watchdog on this path.
                if (!loggingWorkerThreadRunning)
                {
                    if (xmodel.WatchDog != null)
                        xmodel.WatchDog.Remove(threadID);
                    return;
                }
                try
                {
                    Enter();
                    // Both Enter() and the slow display buffer lock are taken before reading
                    // elapsed time and saving. The finally block releases them in reverse order.
                    slowDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                    IParameterArray elapsedTimeGroupParameter = (IParameterArray)outputParameters["ElapsedTime-Group"];
                    IParameter elapsedTimeParameter = elapsedTimeGroupParameter[0];
                    long currentElapsedTimeSec = (long)elapsedTimeParameter.ValueTimeSpan.TotalSeconds;

                    if (currentElapsedTimeSec == 0)
                        nextStore = 60;

                    if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                    {
                        // Saving only when elapsed time has reached the mark means a loop that
                        // wakes every WarningPeriodMs still saves about once per elapsed minute.
                        // If the mark was missed by several seconds, it still advances by only 60
                        // from the old mark.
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
                                // The mark advances only after both the flush and the save
                                // succeed. After an IOException the same mark is tried again on
                                // the next pass.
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
            if (xmodel.WatchDog != null)
                xmodel.WatchDog.Remove(threadID);
        }

		public bool LoadFastLiveData()
		{
            // No load is attempted before the first record has set StartTime.
            if (openFastLoggingRecording[currentFastLoggingRecording] == null || openFastLoggingRecording[currentFastLoggingRecording].StartTime == DateTime.MinValue)
				return false;
			if (fastLoggingDisplayBuffer != null)
			{
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{					
				IParameterCollection outputParameters = model.OutputParameters;
                bool markersLoaded;
                bool loadResult = loggedDataAdmin.LoadLive(openFastLoggingRecording[currentFastLoggingRecording],
					fastLoggingMeasurementOutputs, fastLoggedDataBuffer, 100, OutputParameterGroupIndex.Fast,
					paramStartDateTimeProfileFast, paramStopDateTimeProfileFast, paramElapsedTimeProfileFast,
					paramPersistentOverloadProfileFast, out markersLoaded);
                model.SetupParameters["MarkersLoaded"].ValueBoolean = markersLoaded;

                // The UpdateFinished parameter is used in parameter panel
                // to indicate when analysator is idle (Ready). It's used after a 
                // save that we need to know the new analysator state ie when a save is finished.
                // If the logging isn't the active panel we will not get an event when load
                // finishes so it's set here
                if (loadResult)
                {
                    // Set only on success, so a failed load leaves the panel showing the analyzer
                    // as busy.
                    outputParameters["UpdateFinished-Fast"].ValueBoolean = true;
                }
				return loadResult;
			}
			finally
			{
				if (fastLoggingDisplayBuffer != null)
				{
                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
			}
		}

		public bool LoadLoggedLiveData()
		{
            if (openLoggingRecording[currentLoggingRecording] == null || openLoggingRecording[currentLoggingRecording].StartTime == DateTime.MinValue)
				return false;
			if (loggingDisplayBuffer != null)
			{
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{				
				IParameterCollection outputParameters = model.OutputParameters;
				bool markersLoaded;
				bool loadResult = loggedDataAdmin.LoadLive(openLoggingRecording[currentLoggingRecording],
					loggingMeasurementOutputs, loggedDataBuffer, 100, OutputParameterGroupIndex.Logged,
					paramStartDateTimeProfile, paramStopDateTimeProfile, paramElapsedTimeProfile,
					paramPersistentOverloadProfile, out markersLoaded);
				model.SetupParameters["MarkersLoaded"].ValueBoolean = markersLoaded;

                // The UpdateFinished parameter is used in parameter panel
                // to indicate when analysator is idle (Ready). It's used after a 
                // save that we need to know the new analysator state ie when a save is finished.
                // If the logging isn't the active panel we will not get an event when load
                // finishes so it's set here
                if (loadResult)
                {
                    outputParameters["UpdateFinished-Logged"].ValueBoolean = true;
                }
				return loadResult;
			}
			finally
			{
				if (loggingDisplayBuffer != null)
				{
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
			}
		}

		/// <summary>
		/// This writes defaults straight into the setup parameters. If
		/// InitializeLoggingSetupParameterEvents has already run, each value change here goes
		/// through the BeforeChange handlers and can ask for confirmation, so call this first.
		/// </summary>
		protected void InitializeLoggingSetupParameters()
		{
			IParameter param;

			// SetupParameters ***************

			param = setupParameters["TotalLoggingTimespan"];
			param.Enabled = true;
			// With these defaults, one day at the 1 s logging period gives 86,400 logged periods.
			// At the 100 ms fast period it gives 864,000 fast periods.
			param.ValueTimeSpan = TimeSpan.FromDays(1d);

			param = setupParameters["LoggingPeriodTimespan-Total"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromSeconds(1d);

			param = setupParameters["LoggingPeriodTimespan-Fast"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromMilliseconds(100d);

			param = setupParameters["LoggingPeriodTimespan-Logged"];
			param.Enabled = true;
			param.ValueTimeSpan = TimeSpan.FromSeconds(1d);

			param = setupParameters["SyncLoggingPeriodsWithClock"];
			param.ValueBoolean = true;

			param = setupParameters["FullStatisticsLogged"];
			param.ValueBoolean = false;

			//Broad-band Parameters
			param = setupParameters["BroadbandLoggingSelector"];
			// The default parameter names below all end in "-Profile", matching this Profiles
			// selection.
			param.Value = ParametersToLog.Selected;


			param = setupParameters["BroadbandLoggingParameter1"];
			param.ValueString = "LACeq-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter2"];
			param.ValueString = "LACZpeak-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter3"];
			param.ValueString = "LACFmax-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter4"];
			param.ValueString = "LACFmin-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter5"];
			param.ValueString = "LCZeq-Profile";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter6"];
			param.ValueString = "LACIeq-Profile";
			param.Enabled = true;

			// Slots 7 to 10 hold "None" but stay enabled, so a parameter can still be chosen for
			// them.
			param = setupParameters["BroadbandLoggingParameter7"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter8"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter9"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["BroadbandLoggingParameter10"];
			param.ValueString = "None";
			param.Enabled = true;

			param = setupParameters["Leq100msLogged"];
			param.ValueBoolean = true;

			param = setupParameters["Inst100msLoggedFast"];
			param.ValueBoolean = true;

			param = setupParameters["Inst100msLoggedSlow"];
			param.ValueBoolean = true;
			


			//Markers
			param = setupParameters["Marker1Name"];
			param.ValueString = "Exclude";

			param = setupParameters["Marker2Name"];
			param.ValueString = "Event";

			param = setupParameters["Marker3Name"];
			param.ValueString = "Level";

			param = setupParameters["Marker4Name"];
			param.ValueString = "Marker4";

			param = setupParameters["Marker5Name"];
			param.ValueString = "Marker5";

			param = setupParameters["Marker6Name"];
			param.ValueString = "Sound";

			param = setupParameters["PreMarkerTime"];
			param.ValueInt32 = 3;

			param = setupParameters["FreezeMode"];
			param.ValueBoolean = true;

			param = setupParameters["ResultSelector"];
			param.Value = OutputParameterGroupIndex.Logged;

			param = setupParameters["StopMode"];
			param.Value = StopMode.Manual;
		}

		/// <summary>
		/// Connects the parameter event handlers for the logging setup parameters
		/// (DisconnectSetupParameterEventHandlers removes them again).
		/// </summary>
		public void InitializeLoggingSetupParameterEvents()
		{
			setupParameters["TotalLoggingTimespan"].AfterChange += new ParameterEventHandler(TotalLoggingTimespanAfterChangeHandler);
			setupParameters["TotalLoggingTimespan"].BeforeChange += new ParameterBeforeChangeEventHandler(TotalLoggingTimespanBeforeChangeHandler);
			setupParameters["LoggingPeriodTimespan-Logged"].AfterChange += new ParameterEventHandler(LoggingPeriodTimespanLoggedAfterChangeHandler);
			setupParameters["LoggingPeriodTimespan-Logged"].BeforeChange += new ParameterBeforeChangeEventHandler(LoggingPeriodTimespanLoggedBeforeChangeHandler);
			setupParameters["SyncLoggingPeriodsWithClock"].AfterChange += new ParameterEventHandler(SyncLoggingPeriodsWithClockAfterChangeHandler);
			setupParameters["SyncLoggingPeriodsWithClock"].BeforeChange += new ParameterBeforeChangeEventHandler(SyncLoggingPeriodsWithClockBeforeChangeHandler);
			setupParameters["FullStatisticsLogged"].AfterChange += new ParameterEventHandler(FullStatisticsLoggedAfterChangeHandler);
			setupParameters["FullStatisticsLogged"].BeforeChange += new ParameterBeforeChangeEventHandler(FullStatisticsLoggedBeforeChangeHandler);
			if (setupParameters["CICCheck"] != null)
			{
				setupParameters["CICCheck"].AfterChange += new ParameterEventHandler(CICCheckAfterChangeHandler);
				setupParameters["CICCheck"].BeforeChange += new ParameterBeforeChangeEventHandler(CICCheckBeforeChangeHandler);
			}

			setupParameters["BroadbandLoggingSelector"].AfterChange += new ParameterEventHandler(BroadbandLoggingSelectorAfterChangeHandler);
			setupParameters["BroadbandLoggingSelector"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingSelectorBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter1"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter1"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter2"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter2"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter3"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter3"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter4"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter4"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter5"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter5"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter6"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter6"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter7"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter7"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter8"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter8"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter9"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter9"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);
			setupParameters["BroadbandLoggingParameter10"].AfterChange += new ParameterEventHandler(BroadbandLoggingParametersAfterChangeHandler);
			setupParameters["BroadbandLoggingParameter10"].BeforeChange += new ParameterBeforeChangeEventHandler(BroadbandLoggingParametersBeforeChangeHandler);

			setupParameters["Leq100msLogged"].AfterChange += new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
			setupParameters["Leq100msLogged"].BeforeChange += new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);
			setupParameters["Inst100msLoggedFast"].AfterChange += new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
			setupParameters["Inst100msLoggedFast"].BeforeChange += new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);
			setupParameters["Inst100msLoggedSlow"].AfterChange += new ParameterEventHandler(FastLoggedParameterAfterChangeHandler);
			setupParameters["Inst100msLoggedSlow"].BeforeChange += new ParameterBeforeChangeEventHandler(FastLoggedParameterBeforeChangeHandler);

			int nrMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
			ParameterEventHandler afterChangeHandler = new ParameterEventHandler(MarkerNamesAfterChangeHandler);
			ParameterBeforeChangeEventHandler beforeChangeHandler = new ParameterBeforeChangeEventHandler(MarkerNamesBeforeChangeHandler);
			// for each marker description
			for (int i = 0; i < nrMarkerDescriptions; i++)
			{
				LoggingSLMModel.MarkerDescription markerDescription = LoggingSLMModel.MarkerDescriptions[i];
				if (markerDescription.IsAnnotation == false)
				{	// setup parameter on annotations cannot be changed at run time and are not in the setup parameters
					string markerName = markerDescription.SetupName;
					setupParameters[markerName].AfterChange += afterChangeHandler;
					setupParameters[markerName].BeforeChange += beforeChangeHandler;
				}
			}
			
			setupParameters["PreMarkerTime"].AfterChange += new ParameterEventHandler(PreMarkerTimeAfterChangeHandler);
			setupParameters["PreMarkerTime"].BeforeChange += new ParameterBeforeChangeEventHandler(PreMarkerTimeBeforeChangeHandler);
			setupParameters["CurrentLoggingTime-Set"].AfterChange += new ParameterEventHandler(CurrentLoggingTimeSet_AfterChange);
			setupParameters["CurrentLoggingTime-Result"].AfterChange += new ParameterEventHandler(CurrentLoggingTimeResult_AfterChange);
			setupParameters["FreezeMode"].AfterChange += new ParameterEventHandler(FreezeMode_AfterChange);
			setupParameters["ResultSelector"].AfterChange += new ParameterEventHandler(ResultSelector_AfterChange);
		}

		/// <summary>
		/// Connects the parameter event handlers for the internal level trigger setup parameters
		/// (DisconnectInternalLevelTriggerSetupParameterEventHandlers removes them again).
		/// </summary>
		protected virtual void InitializeInternalLevelTriggerSetupParameterEvents()
		{
			setupParameters["ILTrigger"].AfterChange += new ParameterEventHandler(ILTriggerAfterChangeHandler);
			setupParameters["ILTrigger"].BeforeChange += new ParameterBeforeChangeEventHandler(ILTriggerBeforeChangeHandler);
			setupParameters["BBParameter"].AfterChange += new ParameterEventHandler(BBParameterAfterChangeHandler);
			setupParameters["BBParameter"].BeforeChange += new ParameterBeforeChangeEventHandler(BBParameterBeforeChangeHandler);
			setupParameters["StartLevel"].AfterChange += new ParameterEventHandler(StartLevelAfterChangeHandler);
			setupParameters["StartLevel"].BeforeChange += new ParameterBeforeChangeEventHandler(StartLevelBeforeChangeHandler);
			setupParameters["StopLevel"].AfterChange += new ParameterEventHandler(StopLevelAfterChangeHandler);
			setupParameters["StopLevel"].BeforeChange += new ParameterBeforeChangeEventHandler(StopLevelBeforeChangeHandler);
			setupParameters["StartDuration"].AfterChange += new ParameterEventHandler(StartDurationAfterChangeHandler);
			setupParameters["StartDuration"].BeforeChange += new ParameterBeforeChangeEventHandler(StartDurationBeforeChangeHandler);
			setupParameters["StopDuration"].AfterChange += new ParameterEventHandler(StopDurationAfterChangeHandler);
			setupParameters["StopDuration"].BeforeChange += new ParameterBeforeChangeEventHandler(StopDurationBeforeChangeHandler);
			setupParameters["LevelSlope"].AfterChange += new ParameterEventHandler(LevelSlopeAfterChangeHandler);
			setupParameters["LevelSlope"].BeforeChange += new ParameterBeforeChangeEventHandler(LevelSlopeBeforeChangeHandler);
		}

		protected virtual void InitializeInternalLevelTriggerSetupParameter()
		{
			// This is written as an int and read back below with a cast to ILTrigger, so the enum
			// and the stored value must stay convertible.
			setupParameters["ILTrigger"].Value = (int)ILTrigger.Off;

			setupParameters["BBParameter"].Value = "LACF(SPL)";

			setupParameters["LevelSlope"].Value = 0;

			setupParameters["StartDuration"].Value = 2;
			setupParameters["StartLevel"].Value = 80d;
			setupParameters["StopDuration"].Value = 2;
			setupParameters["StopLevel"].Value = 70d;
						
			// Read the value back instead of assuming Off. If the trigger BeforeChange handlers
			// are already hooked, the assignment above can be refused and the earlier value stays.
			// The enabled state must follow the value actually stored.
			if((ILTrigger)setupParameters["ILTrigger"].Value == ILTrigger.Off)
			{
				// With the trigger off, the six dependent settings are disabled. These
				// enabled-state changes pass the BeforeChange handlers without confirmation, since
				// those handlers check only value changes.
				setupParameters["BBParameter"].Enabled = false;
				setupParameters["LevelSlope"].Enabled = false;
				setupParameters["StartDuration"].Enabled = false;
				setupParameters["StartLevel"].Enabled = false;
				setupParameters["StopDuration"].Enabled = false;
				setupParameters["StopLevel"].Enabled = false;
			}
			else
			{
				setupParameters["BBParameter"].Enabled = true;
				setupParameters["LevelSlope"].Enabled = true;
				setupParameters["StartDuration"].Enabled = true;
				setupParameters["StartLevel"].Enabled = true;
				setupParameters["StopDuration"].Enabled = true;
				setupParameters["StopLevel"].Enabled = true;
			}
		}

		/// <summary>
		/// Senders that are not parameters, and changes to any part other than the value, are
		/// ignored. For a value change, a refusal sets Fail so the change does not go through. On
		/// confirmation, ActionsBeforeChange runs while the change is still pending.
		/// </summary>
		protected void ILTriggerBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		/// <summary>
		/// This follows the same confirmation rule as ILTriggerBeforeChangeHandler, and the other
		/// trigger handlers below repeat it unchanged.
		/// </summary>
		protected void BBParameterBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		protected void StartLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		protected void StopLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		protected void StartDurationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		protected void StopDurationBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

		protected void LevelSlopeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{

            var myParameter = sender as IParameter;
            if(myParameter == null)
            {
                return;
            }
            
			ParameterChange partChange = eventArgs.Part;
			if(partChange != ParameterChange.Value)
			{
				return;
			}
			else
			{

				if (!ConfirmChange(ConfirmedChange.Setup))
					eventArgs.Fail = true;
				else
					ActionsBeforeChange();
			}
		}

        protected DateTimeZone findActiveMarker(short id, out int val, DateTimeZone endTime)
        {
            short _id = -1;
            int _val;
            DateTime stopTime = DateTime.MinValue;
            DateTime currentStartTime = DateTime.MinValue;
            DateTime startTime = DateTime.MinValue;
            int i;
            val = -1;

            IPersistentDataMarkerFile ppp;
            // Monitor locks are reentrant, so callers that already hold this marker-file lock can
            // call this method without deadlocking.
            Monitor.Enter(ppp = markerFile[currentMarkerFile]);
            try
            {
                // use the FMD interface to locate the start of the marker in the file
                markerFile[currentMarkerFile].SeekTime(endTime);
                i = markerFile[currentMarkerFile].Index;
                // The loop walks backward from the entry at endTime until it finds an entry with
                // this id whose stop time is still MaxValue, which marks an open marker. If it
                // reaches index 0 without a match, it throws.
                while ((stopTime != DateTime.MaxValue) || (_id != id))
                {
                    if (i <= 0)
                    {
                        throw new System.Exception("Active marker was not found in file");
                    }
                    markerFile[currentMarkerFile].Index = i - 1;
                    markerFile[currentMarkerFile].ReadEntry(out _id, out currentStartTime, out stopTime, out _val);
                    i--;
                    startTime = currentStartTime;
                    // val and startTime are overwritten on every entry read, so on return they
                    // belong to the matching entry.
                    val = _val;
                }
            }
            finally
            {
                Monitor.Exit(ppp);
            }
            return new DateTimeZone(startTime);
        }

        /// <summary>
        /// Get start date and time. The start date and time will be unavailable
        /// right after frontend.Start(). Wait until available.
        /// </summary>
        /// <returns></returns>
        private DateTime getStartDateTime()
        {
            DateTime dateTime = startDateTimeParameter.ValueDateTime;

            /* Wait until start date and time are available. */
            while (dateTime.CompareTo(DateTime.MinValue) == 0)
            {
                Thread.Sleep(100);
                dateTime = startDateTimeParameter.ValueDateTime;
            }
            return dateTime;
        }

        //LoggingMemoryAllocation
        public virtual float BytesRecordedPerSecond
        {
            get
            {
                IParameter p = model.SetupParameters["LoggingPeriodTimespan-Logged"];
                // Bytes per second is the logging record size divided by the logging period in
                // seconds, plus ten fast-logging records per second. Example: a 40 byte record
                // every 60 s plus a 12 byte fast record gives 40/60 + 120, about 120.7 B/s.
                return loggingRecordingSize / (float)p.ValueTimeSpan.TotalSeconds + fastLoggingRecordingSize * 10.0f;
            }
        }

        protected int RecordSize(MeasurementOutput[] measurementOutputs)
        {
            int recordSize = 0;
            for (int i = 0, n = measurementOutputs.Length; i < n; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                int measurementSize = 0;

                // Outputs that are not saved contribute nothing to the record size.
                if (measurementOutput.Save)
                {
                    // These are per-value size weights: Float32 counts as 4, UInt16 as 2 and
                    // UInt32 as 4. A value of any other data type adds 0 to the total.
                    if (measurementOutput.SaveDataType == DataType.Float)
                        measurementSize = 4;
                    if (measurementOutput.SaveDataType == DataType.Short)
                        measurementSize = 2;
                    if (measurementOutput.SaveDataType == DataType.Int)
                        measurementSize = 4;

                    // A vector output counts its weight once per element. Example: 30 UInt16 bands
                    // give 2 * 30 = 60.
                    if (measurementOutput.IsVector)
                        measurementSize = measurementSize * measurementOutput.Count;
                }
                recordSize += measurementSize;
            }
            return recordSize;
        }

        protected void GetRecordedParameters(IStorageOpenRecording openRecording)
		{
            // Positions at time zero before walking the groups, so the signal and descriptor
            // lookups below start from the beginning of the recording.
            openRecording.SeekTime(0, true);
			
			int noOfSignalGroups = openRecording.SignalGroups.Count;
			for (int so = 0; so < noOfSignalGroups; so++)
			{
                IStorageSignalGroup signalGroup = openRecording.SignalGroups[so];

				string outputParameterName = signalGroup.Name;
                // Each group is expected to hold at least one signal; the first one's name must
                // equal the parameter's BaseLocalName or the group is skipped.
                string signalName = signalGroup.Signals[0].Name;
				// A group with no matching output parameter is only traced and skipped, so
				// recordings with unknown parameters still open.
				IParameter outputParameter = this.outputParameters[outputParameterName];
				if (outputParameter == null)
				{
					if (traceLoggingData.TraceInfo)
					{
						Debug.Trace("GetRecordedParameters - Parameter: '{0}' read from recording does not exist", outputParameterName);
					}
				}
				else
				{
					string outputParameterBaseLocalName = ((BasicEnvUserObject)((UserObject)outputParameter.UserObject).SpecificUserObject).BaseLocalName;
					if (signalName != outputParameterBaseLocalName)
					{
						if (traceLoggingData.TraceInfo)
						{
							Debug.Trace("GetRecordedParameters - Parameter: '{0}' read from recording has signal name: '{1}' that doesn't match the BaseLocalName='{2}' of the parameter", 
								outputParameterName, signalName, outputParameterBaseLocalName);
						}
					}
					else
					{
						MeasurementOutput measurementOutput = (MeasurementOutput)((UserObject)outputParameter.UserObject).MeasurementOutput;
						if (measurementOutput == null)
						{
							if (traceLoggingData.TraceInfo)
							{
								Debug.Trace("GetRecordedParameters - Parameter: '{0}' read from recording has no associated MeasurementOutput", outputParameterName);
							}
						}
						else
						{
							// Takes the data type from the recording rather than the current
							// setup, so data saved with another type reads back as it was written.
							measurementOutput.SaveDataType = signalGroup.DataType;
							// Use same name as used on first Signal in output recording
							measurementOutput.SaveSignal = signalGroup.GetSignal(signalName);
                            // The axis decription descriptor is not put nicely in the recordig, but need to be if data were saved
                            // with CPB analysis. ChangedDataDescriptors is used to describe altered data descriptors for each OpenSignalGroup, for other
                            // OpenSignalGroups than the first this will be the altered descriptors and for the first the only difference from normal is only what we need 
                            // the axis description so here we can retreive the axis description
                            if (measurementOutput.IsCpb || measurementOutput.IsStatisticsCpb)
                            {
                                IDataDescriptorCollection changedDataDescriptors = openRecording.GetChangedDataDescriptors();
                                // Descriptor id 13 at index 0, 0 of the Standard category is read
                                // from the recording-wide changed descriptors, so the same axis
                                // descriptor is applied to every CPB group found.
                                AxisDescriptor descriptor = (AxisDescriptor)changedDataDescriptors[AxisDescriptor.DescriptorType, DataDescriptorCategory.Axis, 0, 0];
                                if (descriptor != null)
                                {
                                    // if the OutputParameter already have an axis description we remove it, because we are not sure which parameter is used
                                    IDescriptor existingDescriptor = outputParameter.Descriptors[13L];
                                    if (existingDescriptor != null)
                                    {
                                        outputParameter.Descriptors.Remove(existingDescriptor);
                                    }
                                    // Add the axis descriptor read from the recording
                                    outputParameter.Descriptors.Add(descriptor);
                                }
                            }
						}
					}
				}
			}
		}

		public override void InitializeOutputParameterEvents()
		{
			// These direct casts throw InvalidCastException if a parameter is not a time history.
			// They are cached before the base call, so they are already set while the base
			// initialization runs.
			paramStartDateTimeProfile = (IParameterTimeHistory)outputParameters["StartDateTime-Profile"];
			paramStopDateTimeProfile = (IParameterTimeHistory)outputParameters["StopDateTime-Profile"];
			paramElapsedTimeProfile = (IParameterTimeHistory)outputParameters["ElapsedTime-Profile"];
			paramPersistentOverloadProfile = (IParameterTimeHistory)outputParameters["PersistentOverload-Profile"];
			paramStartDateTimeProfileFast = (IParameterTimeHistory)outputParameters["StartDateTime-ProfileFast"];
			paramStopDateTimeProfileFast = (IParameterTimeHistory)outputParameters["StopDateTime-ProfileFast"];
			paramElapsedTimeProfileFast = (IParameterTimeHistory)outputParameters["ElapsedTime-ProfileFast"];
			paramPersistentOverloadProfileFast = (IParameterTimeHistory)outputParameters["PersistentOverload-ProfileFast"];			
			
			// Initialize the events of the base class.
			base.InitializeOutputParameterEvents();

			paramStartDateTimeProfile.AfterChange += dummyHandler;
			paramStartDateTimeProfileFast.AfterChange += dummyHandler;

			// This direct cast throws InvalidCastException if UpdateFinished-Group is not an array
			// parameter. The variable is reused in the loop below.
			IParameterArray outputParametersGroup = (IParameterArray)outputParameters["UpdateFinished-Group"];
			
			outputParametersGroup.AfterChange += UpdateFinishedGroup_AfterChangeHandler;
			
			// This walks every output parameter, including UpdateFinished-Group. So element 0 of
			// that group also gets TotalOutputParameter_AfterChangeHandler, on top of the
			// group-level handler hooked above.
			int maxOutputIndex = outputParameters.Count;
			ParameterEventHandler groupAfterChange = TotalOutputParameter_AfterChangeHandler;
			for(int i = 0; i < maxOutputIndex; i++)
			{
				outputParametersGroup = outputParameters[i] as IParameterArray;
				if(outputParametersGroup != null)
				{
					// Only the first element of each array is hooked. Parameters that are not
					// arrays, and arrays whose first element is null, get no handler.
					IParameter groupMember = outputParametersGroup[0];
					if(groupMember != null)
					{
						groupMember.AfterChange += groupAfterChange;
					}
				}
			}

			// This is looked up in the output parameters, not the setup parameters, under the same
			// "Marker6" key that carries the Sound marker name.
			outputParameters[soundMarkerParameter].AfterChange += SoundMarkerAfterChangeHandler;
		}

		/// <summary>
		/// The recording the logged data of the current measurement is written to (null when none).
		/// </summary>
		internal IStorageOpenRecording CurrentLoggingRecording
		{
			get { return openLoggingRecording == null ? null : openLoggingRecording[currentLoggingRecording]; }
		}

		/// <summary>
		/// The recording the fast logged (100 ms) data of the current measurement is written to (null when none).
		/// </summary>
		internal IStorageOpenRecording CurrentFastLoggingRecording
		{
			get { return openFastLoggingRecording == null ? null : openFastLoggingRecording[currentFastLoggingRecording]; }
		}
	}
}
