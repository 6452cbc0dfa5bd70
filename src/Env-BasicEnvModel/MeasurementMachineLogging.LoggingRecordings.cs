using System;
using System.Collections.Generic;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	partial class MeasurementMachineLogging
	{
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
                // Runs inside the lock after all recordings are closed, so no display update can
                // use outputs tied to a closed recording.
                loggedDataAdmin.RegisterMeasurementOutputs(OutputParameterGroupIndex.Logged, null);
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
                                AxisDescriptor descriptor = (AxisDescriptor)changedDataDescriptors[13L, DataDescriptorCategory.Standard, 0, 0];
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

		/// <summary>
		/// Command values 0 to 5 overlap NoOfDisplayBuffers (3 equals CommandBackErase); the counts
		/// are sizes, not commands.
		/// </summary>
		protected enum DisplayBufferCommands
		{
			NoOfDisplayBuffers 		= 3,
				
			CommandStart 			= 0,
			CommandContinue 		= 1,
			CommandStop 			= 2,
			CommandBackErase		= 3,
			CommandReset           = 4,
			CommandResetLogging		= 5,

			NoOfDisplayBufferCommands 	= 6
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
                // The fifth argument is false for fast logging and true for periodic logging in
                // every load call here; keep them aligned when adding calls.
                bool loadResult = loggedDataAdmin.LoadLive(openFastLoggingRecording[currentFastLoggingRecording],
					fastLoggingMeasurementOutputs, fastLoggedDataBuffer, OutputParameterGroupIndex.FastLogged, false, 
					paramStartDateTimeProfileFast, paramStopDateTimeProfileFast, paramElapsedTimeProfileFast,
					paramPersistentOverloadProfileFast);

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
				bool loadResult = loggedDataAdmin.LoadLive(openLoggingRecording[currentLoggingRecording],
					loggingMeasurementOutputs, loggedDataBuffer, OutputParameterGroupIndex.Logged, true, 
					paramStartDateTimeProfile, paramStopDateTimeProfile, paramElapsedTimeProfile,
					paramPersistentOverloadProfile);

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
        /// The arguments arrive as end then begin but are passed to Load as begin then end; keep
        /// this order when calling.
        /// </summary>
        public bool LoadFastData(DateTime utcLoadTimeEnd, DateTime utcLoadTimeBegin)
        {
            if (openFastLoggingRecording[currentFastLoggingRecording] == null)
                return false;

            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {
                IParameterCollection outputParameters = model.OutputParameters;
				bool loadResult = loggedDataAdmin.Load(openFastLoggingRecording[currentFastLoggingRecording], 
					fastLoggingMeasurementOutputs, fastLoggedDataBuffer, OutputParameterGroupIndex.FastLogged,
					utcLoadTimeBegin, utcLoadTimeEnd, false, paramStartDateTimeProfileFast, 
					paramStopDateTimeProfileFast, paramElapsedTimeProfileFast, paramPersistentOverloadProfileFast);

                // The UpdateFinished parameter is used in parameter panel
                // to indicate when analysator is idle (Ready). It's used after a 
                // save that we need to know the new analysator state ie when a save is finished.
                // If the logging isn't the active panel we will not get an event when load
                // finishes so it's set here
                if (loadResult)
                {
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

        /// <summary>
        /// Same as the range load above, with the data restricted to the given time history
        /// parameter.
        /// </summary>
        public bool LoadFastData(IParameterTimeHistory paramTimeHistory, DateTime utcLoadTimeEnd, DateTime utcLoadTimeBegin)
        {
            if (openFastLoggingRecording[currentFastLoggingRecording] == null)
                return false;

            if (fastLoggingDisplayBuffer != null)
            {
                fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {
                IParameterCollection outputParameters = model.OutputParameters;
                bool loadResult = loggedDataAdmin.Load(openFastLoggingRecording[currentFastLoggingRecording], paramTimeHistory,
					fastLoggingMeasurementOutputs, fastLoggedDataBuffer, OutputParameterGroupIndex.FastLogged,
                    utcLoadTimeBegin, utcLoadTimeEnd, false, paramStartDateTimeProfileFast,
					paramStopDateTimeProfileFast, paramElapsedTimeProfileFast, paramPersistentOverloadProfileFast);

                // The UpdateFinished parameter is used in parameter panel
                // to indicate when analysator is idle (Ready). It's used after a 
                // save that we need to know the new analysator state ie when a save is finished.
                // If the logging isn't the active panel we will not get an event when load
                // finishes so it's set here
                if (loadResult)
                {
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

        /// <summary>
        /// Periodic-logging counterpart of LoadFastData; virtual so derived machines can replace
        /// the range load.
        /// </summary>
        public virtual bool LoadLoggedData(DateTime utcLoadTimeEnd, DateTime utcLoadTimeBegin)
        {
            if (openLoggingRecording[currentLoggingRecording] == null)
                return false;

            if (loggingDisplayBuffer != null)
            {
                loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
            }
            try
            {				
                IParameterCollection outputParameters = model.OutputParameters;
                bool loadResult = loggedDataAdmin.Load(openLoggingRecording[currentLoggingRecording],
                    loggingMeasurementOutputs, loggedDataBuffer, OutputParameterGroupIndex.Logged,
                    utcLoadTimeBegin, utcLoadTimeEnd, true, paramStartDateTimeProfile, paramStopDateTimeProfile, 
					paramElapsedTimeProfile, paramPersistentOverloadProfile);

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
		/// Periodic-logging counterpart of the time-history LoadFastData overload.
		/// </summary>
		public virtual bool LoadLoggedData(IParameterTimeHistory paramTimeHistory, DateTime utcLoadTimeEnd, DateTime utcLoadTimeBegin)
		{
			if (openLoggingRecording[currentLoggingRecording] == null)
				return false;
			
			if (loggingDisplayBuffer != null)
			{
				loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{				
				IParameterCollection outputParameters = model.OutputParameters;
				bool loadResult = loggedDataAdmin.Load(openLoggingRecording[currentLoggingRecording], paramTimeHistory,
					loggingMeasurementOutputs, loggedDataBuffer, OutputParameterGroupIndex.Logged,
					utcLoadTimeBegin, utcLoadTimeEnd, true, paramStartDateTimeProfile, paramStopDateTimeProfile, 
					paramElapsedTimeProfile, paramPersistentOverloadProfile);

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
	}
}
