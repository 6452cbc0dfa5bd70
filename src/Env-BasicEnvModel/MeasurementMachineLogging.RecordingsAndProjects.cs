/*
 * Drives the recording side of a logging measurement machine: opening, creating, loading and
 * closing the fast-logging and logging recordings and the marker file, placing annotations and
 * markers, starting calibration, and estimating remaining recording time from free disk space.
 * Shared state is guarded by the Enter/Leave lock (TryEnter/TryLeave where the lock may already be
 * held), and most actions end in a stateMachine transition. Most operations return early while
 * calibration.CalibrationActive is set. The four display buffers are suspended, resumed or drained
 * around state changes. The Init flag makes ActionsAfterChange skip its refCount bookkeeping.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	internal partial class MeasurementMachineLogging : MeasurementMachineSLMCPB, IMeasurementMachine
	{
		/// <summary>
		/// Moves the current result time to the next marker time after the current logging time,
		/// skipping entries whose time equals the current one.
		/// </summary>
		override public void NextMarker()
		{
			Enter();
			try
			{
				if(markerFile[currentMarkerFile] != null)
				{
					// The marker file object doubles as its own lock so the seek and reads below
					// are not interleaved with other users of the same file; a return inside still
					// runs Leave through the finally.
					lock(markerFile[currentMarkerFile])
					{
						DateTime dt = currentLoggingTime.DateTime;
						markerFile[currentMarkerFile].SeekTime(dt);
						short mrk;
						DateTime cdt;
						DateTime dummyDt;
						int j;
						// When ReadEntry reports true the method returns and the result time is
						// left unchanged.
						if(markerFile[currentMarkerFile].ReadEntry(out mrk, out cdt, out dummyDt, out j))
							return;
						IParameter resData = setupParameters["CurrentLoggingTime-Result"];
						int index = markerFile[currentMarkerFile].Index;
						// For RMS results the marker time drops its millisecond part so it matches
						// whole-second logging times, e.g. 12:00:05.750 becomes 12:00:05.000.
						if(resultSelector == OutputParameterGroupIndex.RMS || resultSelector == OutputParameterGroupIndex.RMS_Z)
						{
							resData.ValueDateTime = cdt.AddMilliseconds(-cdt.Millisecond);
						}
						else
						{
							resData.ValueDateTime = cdt;
						}
						markerFile[currentMarkerFile].Index = index;
                        // Loops while the result still equals the starting time, so several
                        // markers at the same second are stepped over until a later one is found
                        // or the reads run out.
                        while(((DateTime)resData.ValueDateTime == dt))
                        {
							if(markerFile[currentMarkerFile].ReadEntry(out mrk, out cdt, out dummyDt, out j))
								return;
							index = markerFile[currentMarkerFile].Index;
							if(resultSelector == OutputParameterGroupIndex.RMS || resultSelector == OutputParameterGroupIndex.RMS_Z)
							{
								resData.ValueDateTime = cdt.AddMilliseconds(-cdt.Millisecond);
							}
							else
							{
								resData.ValueDateTime = cdt;
							}
							markerFile[currentMarkerFile].Index = index;
						}
					}			
				}
			}
			finally
			{
				Leave();
			}
		}

		override public void SoundMarkerDragSelect(IPersistentDataAnnotation annotation, DateTimeZone startTime, DateTimeZone stopTime)
		{
			IParameterTimeHistory baSound = (IParameterTimeHistory)outputParameters[soundMarkerParameter];
			// The marker spans startTime to stopTime and is placed at startTime.
			baSound.Create(startTime, new ParameterMarkerData(startTime, stopTime), false, annotation); //annotation keep marker reference
		}

		override protected void StopActiveEvents()
		{
			// TryEnter reports whether the lock was taken, so TryLeave releases it only in that
			// case.
			bool entered = TryEnter();
			try
			{
				InternalStopActiveEvents();
			}
			finally
			{
				TryLeave(entered);
			}
		}

		/// <summary>
		/// Runs without taking the lock itself; Reset calls it directly. After the base stops its
		/// events, an open event marker is closed through Event and an active exclude marker
		/// through BackErase.
		/// </summary>
		protected void InternalStopActiveEvents()
		{
			base.StopActiveEvents();
			if (eventMarkerActive)
			{
				Event();
			}
			if(excludeMarkerActive)
			{
				BackErase();
			}
		}
		
		override public bool ConfirmChange(ConfirmedChange change)
		{
			string lstr;
			switch(change)
			{
				case ConfirmedChange.DeviceChanged:
				{
					// A device change is refused with an error message while measuring and allowed
					// otherwise.
					if(IsMeasuring()) //not possible to change device during recording
					{
						lstr = model.Localization.GetString("GUI.Warning.NoDeviceChangeWhenMeasuring");
						model.ShowMessage(lstr, PopUpSeverity.Error);
						return false;
					}
					else
					{
						return true;
					}
				}
		
				case ConfirmedChange.DiskRemoved:
				{
					// A removed disk is always accepted, but a running measurement is first driven
					// through the DiskRemoved transition under the lock.
					if(IsMeasuring())
					{
						Enter();
						try
						{
							stateMachine.DoTransition(StateTransitions.DiskRemoved);
						}
						finally
						{
							Leave();
						}
					}
					return true;
				}

				default:
				{
					return base.ConfirmChange(change);
				}
			}
		}

		override public void ReInitialize(bool suspend)
		{
			// Init stays true after this call, so ActionsAfterChange leaves refCount alone until
			// Init is cleared elsewhere. Only suspend == true touches the three buffers; false
			// leaves their state as it was, and the fast display buffer is not touched.
			Init = true;
			if(suspend)
			{
				slowDisplayBuffer.SuspendUpdate = suspend;
				loggingDisplayBuffer.SuspendUpdate = suspend;
				fastLoggingDisplayBuffer.SuspendUpdate = suspend;
			}
		}

		override public void Reset()
		{
			Enter();
			// The flag is copied under the lock and tested after releasing it, and sound playback
			// is stopped in both cases.
			bool isCalibrationActive = calibration.CalibrationActive; 
			Leave();
			if(model.SoundPlayer != null) 
				model.SoundPlayer.StopPlaying();
		
			if(isCalibrationActive)
				return;
		
			// ProjectChanged falls to the base ConfirmChange; only on confirmation are events
			// stopped, a saved project closed, updates resumed and the Reset transition made.
			if(ConfirmChange(ConfirmedChange.ProjectChanged))
			{
				InternalStopActiveEvents();
				if(templateModel.CurrentProjectIsSaved)
					templateModel.CloseProject();
				templateModel.PostProcessingResumeUpdate(false);
				DisplayBuffersSuspendUpdate(false);
				Enter();
				try
				{
					stateMachine.DoTransition(StateTransitions.Reset);
				}
				finally
				{
					Leave();
				}
			}
		}

		override public void StartCalibration()
		{
			Enter();
			// Calibration may only start from Paused or Stored; any other state releases the lock
			// and throws. The lock is released by hand before every return in this method.
			if(stateMachine.CurrentState == MeasurementMachineStates.Paused ||
				stateMachine.CurrentState == MeasurementMachineStates.Stored)
			{
				if(calibration.CalibrationActive || !ConfirmChange(ConfirmedChange.ProjectChanged))
				{
					Leave();
					return;
				}
				InputEnum currentInput = (InputEnum)model.SetupParameters["Input"].Value;
				IParameter cCLDPower = systemParameters["TransducerIsCCLDPowered"]; //Warning if CCLD - SL1.08C6.8
				bool ccldPowered = cCLDPower.ValueBoolean;
				// A CCLD-powered microphone input needs an explicit Yes from the user before
				// calibration continues.
				if(currentInput == InputEnum.Micro)
					if(ccldPowered)
					{
						PopUpAnswer pu = model.QueryUser(
							model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.YesAndNo,
							PopUpSeverity.Error);
						if(pu == PopUpAnswer.No)
						{
							Leave();
							return;
						}
					}
				stateMachine.DoTransition(StateTransitions.Stop);
				calibration.CalibrationActive = true;
				startCalibrationInProgress = true;
				frontend.DoInternalCalibration();
				frontend.CalibrationSignal = true;
				// Init is held true around CalibrationSettings so the changes it triggers do not
				// count down refCount in ActionsAfterChange.
				Init = true;
				CalibrationSettings(true);
				Init = false;
				// Start is followed by StartAfterInternalCalib. The lock is dropped while display
				// updates resume and retaken only to clear startCalibrationInProgress.
				stateMachine.DoTransition(StateTransitions.Start);
				stateMachine.DoTransition(StateTransitions.StartAfterInternalCalib);
				Leave();
				DisplayBuffersSuspendUpdate(false);
				Enter();
				startCalibrationInProgress = false;
				Leave();
			}	
			else
			{
				startCalibrationInProgress = false;
				Leave();
				//must be 'Paused' before starting Calibration
				throw new InvalidOperationException("MeasurementMachineSLMCPB.StartCalibration - must be 'Paused' before starting Calibration");
			}
		}

		override public void StartUp()
		{
			base.StartUp();
		}

		override public void Stop()
		{
			base.Stop();
		}

		override public void Store()
		{
			Enter();
			if(calibration.CalibrationActive)
			{
				Leave();
				return;
			}

			// The Store transition runs under the lock. The buffers are then prepared and drained
			// outside it so every pending display update completes before the call returns.
			stateMachine.DoTransition(StateTransitions.Store);
			Leave();

			loggingDisplayBuffer.PrepareForSave();
			fastLoggingDisplayBuffer.PrepareForSave();
			slowDisplayBuffer.WaitForUpdateDone();
			loggingDisplayBuffer.WaitForUpdateDone();
			fastLoggingDisplayBuffer.WaitForUpdateDone();
		}

		override public void SuspendUpdate(bool suspend)
		{
			slowDisplayBuffer.SuspendUpdate = suspend;
			loggingDisplayBuffer.SuspendUpdate = suspend;
			fastLoggingDisplayBuffer.SuspendUpdate = suspend;
			fastDisplayBuffer.SuspendUpdate = suspend;
		}

		override public IStorageOpenRecording OpenFastLoggingRecording 
		{
			get
			{
				// Returns the recording in the current slot, which Open/Create/Load fill through
				// their out arguments.
				return openFastLoggingRecording[currentFastLoggingRecording];
			}
		}

		override public IStorageOpenRecording OpenLoggingRecording
		{
			get
			{
				return openLoggingRecording[currentLoggingRecording];
			}
		}

		override public void CloseRecordings()
		{
			Enter();
			try
			{
				// Nothing is closed during calibration; the finally still releases the lock.
				if(calibration != null && calibration.CalibrationActive)
					return;
				CloseFastLoggingRecordings();
				CloseLoggingRecordings();
				CloseMarkerFiles();
				ClearMarkerDescriptionParameters();
		
				// Each output group is made undefined while holding its display buffer's parameter
				// critical section, so the buffer does not update those parameters mid-reset. A
				// null buffer means the outputs are reset without that section.
				if(fastLoggingDisplayBuffer != null)
					fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				for(int i=0 ; i<fastLoggingMeasurementOutputs.Length ; i++)
				{
					MeasurementOutput output = (MeasurementOutput)fastLoggingMeasurementOutputs[i];
					output.Undefined();
				}
				if(fastLoggingDisplayBuffer != null)
					fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();

				if(loggingDisplayBuffer != null)
					loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				for(int i=0 ; i<loggingMeasurementOutputs.Length ; i++)
				{
					MeasurementOutput output = (MeasurementOutput)loggingMeasurementOutputs[i];
					output.Undefined();
				}
				if(loggingDisplayBuffer != null)
					loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();

				if(slowDisplayBuffer != null)
					slowDisplayBuffer.CriticalSectionUpdateParameters.Enter();

				for(int i=0 ; i<slowMeasurementOutputs.Length ; i++)
				{
					MeasurementOutput output = (MeasurementOutput)slowMeasurementOutputs[i];
					output.Undefined();
				}
				if(slowDisplayBuffer != null)
					slowDisplayBuffer.CriticalSectionUpdateParameters.Leave();

				if(fastDisplayBuffer != null)
					fastDisplayBuffer.CriticalSectionUpdateParameters.Enter();
				for(int i=0 ; i<fastMeasurementOutputs.Length ; i++)
				{
					MeasurementOutput output = (MeasurementOutput)fastMeasurementOutputs[i];
					output.Undefined();
				}
				if(fastDisplayBuffer != null)
					fastDisplayBuffer.CriticalSectionUpdateParameters.Leave();
			}
			finally
			{
				Leave();
			}
		}

		override public bool LoadRecordings(IPersistentDataProject project) 
		{
			// Freeze mode is set first, then every output's SaveSignal is cleared, so no output
			// stays linked to a save signal while the recordings are loaded.
			setupParameters["FreezeMode"].ValueBoolean = true;	
			if(traceParameterUsage.TraceInfo)
			{
				TraceOutputParameterUsage("LoadRecordings Start");
			}
			IStorageFolder projectPath = project.StorageFolder;
			for(int i=0 ; i < outputParameters.Count ; i++)
			{
				MeasurementOutput output = (MeasurementOutput)((UserObject)outputParameters[i].UserObject).MeasurementOutput;
				if(output != null)
				{
					output.SaveSignal = null;
				}
			}
			OpenTheFastLoggingRecording(projectPath, out openFastLoggingRecording[currentFastLoggingRecording]);
			// Only the logging recording's open result is returned; the fast-logging open result
			// is not checked.
			bool exportSuccess = OpenTheLoggingRecording(projectPath, out openLoggingRecording[currentLoggingRecording]);
			OpenMarkerFile(project, "MarkerFile.dat");
			templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
				new PersistentDataProfileAnnotationContainer(project, "ProfileAnnotations", 0);
			

			// MinValue to MaxValue dumps the whole recording into the profile outputs and their
			// start, stop, elapsed and overload parameters.
			loggedDataAdmin.DumpLoggingData("Logged data", OutputParameterGroupIndex.RMS, openLoggingRecording[currentLoggingRecording], 
				loggingMeasurementOutputs,
				DateTime.MinValue, DateTime.MaxValue, paramStartDateTimeProfile, paramStopDateTimeProfile, 
				paramElapsedTimeProfile, paramPersistentOverloadProfile, false); 
		
			loggedDataAdmin.DumpLoggingData("Fast data", OutputParameterGroupIndex.Fast, openFastLoggingRecording[currentFastLoggingRecording],
				fastLoggingMeasurementOutputs,
				DateTime.MinValue, DateTime.MaxValue, paramStartDateTimeProfileFast, paramStopDateTimeProfileFast, 
				paramElapsedTimeProfileFast, paramPersistentOverloadProfileFast, true); //true suppresses Events in Profile display, necessary for Sound playback

			long fileStartTimeTicks, fileEndTimeTicks;
			openLoggingRecording[currentLoggingRecording].GetTimes(out fileStartTimeTicks, out fileEndTimeTicks);
			// GetTimes gives recording-relative ticks; ToSeconds turns them into seconds and
			// multiplying by 1e7 gives .NET 100-ns ticks, e.g. 2.5 s becomes 25,000,000 ticks
			// added to the recording's StartTime.
			DateTime start = openLoggingRecording[currentLoggingRecording].StartTime + new TimeSpan((long)(BKDateTime.ToSeconds(fileStartTimeTicks) * 1e7));
			DateTime end = openLoggingRecording[currentLoggingRecording].StartTime + new TimeSpan((long)(BKDateTime.ToSeconds(fileEndTimeTicks) * 1e7));
			// Begin is given the start time and End the end time, exactly as read from the
			// recording.
			setupParameters["LoadLoggingTimeBegin"].ValueDateTime = start;
			setupParameters["LoadLoggingTimeEnd"].ValueDateTime = end;
			IParameter totalStartTime = outputParameters["StartDateTime"];
			// The current result time takes the time zone and relative flag of the StartDateTime
			// output, and the total time is copied from that same output.
			BKTimeZone tz = ((DateTimeZone) totalStartTime.Value).TimeZone;
			bool relative = totalStartTime.ValueBoolean;
			setupParameters["CurrentLoggingTime-Result"].Value = new DateTimeZone(start, tz, relative);
			setupParameters["CurrentLoggingTime-Total"].Value = totalStartTime.Value;

			if(traceParameterUsage.TraceInfo)
			{
				TraceOutputParameterUsage("LoadRecordings End");
			}
			return exportSuccess;
		}
		
		override public void OpenRecordings() 
		{
			// Same open sequence as LoadRecordings for the current project, without freeze mode,
			// dumping or time setup.
			IStorageFolder projectPath = ((IModel) model).CurrentProject.StorageFolder;
			OpenTheFastLoggingRecording(projectPath, out openFastLoggingRecording[currentFastLoggingRecording]);
			OpenTheLoggingRecording(projectPath, out openLoggingRecording[currentLoggingRecording]);
			OpenMarkerFile(((IModel) model).CurrentProject, "MarkerFile.dat");
			templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
				new PersistentDataProfileAnnotationContainer(((IModel) model).CurrentProject, "ProfileAnnotations", 0);
		}

		override public float DisplayBufferCpuInstantaneousLoad
		{
			get
			{
				// The sum of all four buffers' loads, or 0 if any buffer is missing.
				if(slowDisplayBuffer != null && fastDisplayBuffer != null && loggingDisplayBuffer != null
					&& fastLoggingDisplayBuffer != null)
					return slowDisplayBuffer.CpuInstantaneousLoad +
						fastDisplayBuffer.CpuInstantaneousLoad +
						loggingDisplayBuffer.CpuInstantaneousLoad +
						fastLoggingDisplayBuffer.CpuInstantaneousLoad;
				return 0.0f;
			}
		}

		override public float FrontendCpuInstantaneousLoad
		{
			get
			{
				return frontend.CpuInstantaneousLoad;
			}
		}

		override public IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container,
			PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
		{
			IPersistentDataAnnotation annotation = null;
			Enter();
			try
			{
				MeasurementMachineStates state = stateMachine.CurrentState;
				// Measuring means Running with no calibration active; & evaluates both sides,
				// which is harmless here.
				bool measuring = state == MeasurementMachineStates.Running & !calibration.CalibrationActive;
				if(dateTimeZone != null || measuring)
				{
					// With a time given, or while measuring, an annotation is created only when a
					// profile container exists; otherwise the method returns null.
					if(profileContainerAnnotations != null) // Write to file and profile
					{
						string markerParameter = null;
						annotation = profileContainerAnnotations.CreateAnnotationBegin(null, type);
						if(dateTimeZone == null)
							dateTimeZone = fastLoggingDisplayBuffer.StartDateTimeZone;
						// Any type other than Voice is recorded on the TextAnnotation parameter.
						if(type == PersistentDataAnnotationType.Voice)
						{
							markerParameter = "VoiceAnnotation";
						}
						else
						{
							markerParameter = "TextAnnotation";
						}
						IParameterTimeHistory anno = (IParameterTimeHistory)model.OutputParameters[markerParameter];
						anno.Create(dateTimeZone, new ParameterMarkerData(dateTimeZone, dateTimeZone), false, annotation); //annotation keep marker reference
					}
				}
				else
				{
					// With no time and no measurement, Paused and Stored (and Running during
					// calibration) write a named annotation to the container only; other states
					// return null.
					if(state == MeasurementMachineStates.Running || 
						state == MeasurementMachineStates.Paused || 
						state == MeasurementMachineStates.Stored)
					{
						// Write only to file
						annotation = container.CreateAnnotationBegin(container.GenerateAnnotationName(type), type);
					}
				}
			}
			finally
			{
				Leave();
			}			
			return annotation;
		}

		public override IPersistentDataAnnotation CreateSoundAnnotation(
			PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
		{
			IPersistentDataAnnotation annotation = null;
			// TryEnter lets this run whether or not the caller already holds the lock.
			bool entered = TryEnter();
			try
			{
				// Returns null during calibration, and otherwise requires a profile container.
				if(!calibration.CalibrationActive)
				{
					if(profileContainerAnnotations != null)
						annotation = profileContainerAnnotations.CreateAnnotationBegin(null, PersistentDataAnnotationType.Sound);
					else
						throw new NullReferenceException("MeasurementMachineLogging.CreateSoundAnnotation: profileContainerAnnotations is null");
				}
			}
			finally
			{
				TryLeave(entered);
			}
			return annotation;
		}

		override protected void ActionsAfterChange()
		{
			// Each non-Init change decrements refCount. At zero the machine restarts and display
			// updates resume; below zero the unmatched call is reported by an exception.
			if(!Init)
			{
				refCount--;
				if(refCount == 0)
				{
					Start();
					DisplayBuffersSuspendUpdate(false);
				}
				else if(refCount < 0)
				{
					throw new Exception("Missing BeforeChangeHandler refCount < 0");
				}
			}
		}

		protected virtual void CloseOpenFilesAndDeleteTemporaryProject()
		{
			// Skipped during calibration; otherwise recordings and the marker file are closed and
			// marker descriptions cleared before temporary projects are deleted, so nothing is
			// still open when their files go.
			if(calibration != null && calibration.CalibrationActive)
				return;
			CloseFastLoggingRecordings();
			CloseLoggingRecordings();
			CloseMarkerFiles();
			ClearMarkerDescriptionParameters();
			model.DeleteTemporaryProjects();
		}

		protected virtual void ClearTemporaryProjects()
		{
			if(calibration != null && calibration.CalibrationActive)
				return;
			CloseFastLoggingRecordings();
			CloseLoggingRecordings();
			CloseMarkerFiles();
			ClearMarkerDescriptionParameters();
			model.DeleteTemporaryProjects();
		}

		protected virtual void CreateTemporaryProjectAndRecordings()
		{
			// The project is marked unsaved before setups and the UI template are copied in. The
			// recordings are created in the current slots, then the marker file and annotation
			// container in the temporary project.
			templateModel.CurrentProjectIsSaved = false;
			templateModel.AddSetupsToTemporaryProject();
			templateModel.AddUITemplateToTemporaryProject();
			CreateFastLoggingRecording(out openFastLoggingRecording[currentFastLoggingRecording]);
			CreateLoggingRecording(out openLoggingRecording[currentLoggingRecording]);
			CreateMarkerFile(model.TemporaryProject, "MarkerFile.dat");
			templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
				new PersistentDataProfileAnnotationContainer(model.TemporaryProject, 
				"ProfileAnnotations", 0);
		}

		protected override long AvailableDiskSpace(bool StartMeasurement)
		{
			long am = 0;
            long reservedSpace = 0;
			try
			{
				// The reserve is 2,000,000 bytes with sound recording on and 512,000 without,
				// doubled at measurement start; e.g. 10,000,000 free with sound on at start leaves
				// 6,000,000.
				if((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
				{
					reservedSpace = 2000000;
				}
				else
				{
                    reservedSpace = 512000;
				}
				if(StartMeasurement)
				{
                    reservedSpace *= 2;
				}
				am = ((IModel) model).CurrentDevice.AvailableSpace - reservedSpace;
                // A result below zero is clamped to 0, and an IOException from the device also
                // yields 0.
                if(am < 0)
					am = 0;
			}
			catch(System.IO.IOException)
			{
				am = 0;
			}
			return am;
		}

		protected override TimeSpan TimeRemaining()
		{
			measurementTimeRemaining = this.slowDisplayBuffer.TimeRemaining;
			long diskSpaceAvailable = AvailableDiskSpace(false);
			// recordSpeed follows the sound sample frequency; any value not listed keeps 48000.
			int recordSpeed = 48000;
			SoundSampleFrequency sampleFrequency = frontend.SoundSampleFreq;
			switch (sampleFrequency)
			{
				case (SoundSampleFrequency.OCT1):					
					recordSpeed = 8000;
					break;
				case (SoundSampleFrequency.OCT2):					
					recordSpeed = 16000;
					break;
				case (SoundSampleFrequency.OCT3):					
					recordSpeed = 24000;
					break;
				case (SoundSampleFrequency.FullScale):					
					recordSpeed = 48000;
					break;
			}
			int maxExtraSpaceUsed = 0;
			// Need to adjust for temporary project-not finished soundfile...
			if ( soundRecordingBlock.RecStateMachine.CurrentState != RecordingStates.NotRecording )
			{
				// While sound is being recorded, 2 × recordSpeed extra bytes per second are
				// budgeted, e.g. 96,000 at FullScale.
				maxExtraSpaceUsed = recordSpeed*2;
			}
			// Seconds of disk left; e.g. 9,600,000 bytes at 4,000 logged plus 96,000 sound bytes
			// per second gives 96 s.
			long timeDiskSpace = (long)(diskSpaceAvailable / (BytesRecordedPerSecond + maxExtraSpaceUsed));
			// If the estimate has not changed since the last call and the machine is running, the
			// previous value is counted down by one second. A changed estimate is stored for the
			// next comparison.
			if(timeDiskSpace == diskTimeRemainingSeconds)
			{
				if(stateMachine.CurrentState == MeasurementMachineStates.Running)
				{
					timeRemaining--;
					timeDiskSpace = timeRemaining;
				}
			}
			else
			{
				diskTimeRemainingSeconds = timeDiskSpace;
			}
			// Without a preset time, the smaller of buffer time and disk time wins; with a preset
			// time only disk time is used.
			if(frontend.PresetTimeMode == TOnOff.EOff)
				timeRemaining = Math.Min(measurementTimeRemaining, timeDiskSpace);
			else
				timeRemaining = timeDiskSpace;
			Enter();
			if(calibration.CalibrationActive)
			{
				Leave();
				return new TimeSpan(timeRemaining * TimeSpan.TicksPerSecond);
			}
			Leave();
			// Debug output is written only while sound is recording with under 10,000,000 bytes
			// free.
			if(maxExtraSpaceUsed > 0 && diskSpaceAvailable < 10000000 && diskSpaceAvailable > 0)
			{
                IntPtr threadID = (IntPtr)Thread.GetCurrentThreadId();
                Thread.GetThreadCpuTime(threadID);

				string s = DateTime.Now.ToString("HH:mm:ss.ff") + " DiskSpaceAvail " +  diskSpaceAvailable.ToString() + ", TimeRemaining " + timeRemaining.ToString() + "\r\n";
				SoundRecordingCommandRecord.NKDbgPrintfW(s);
			}

			// A full disk while running pauses through PauseContinue under the lock; the modal
			// message is shown only after the lock is released.
			if(diskSpaceAvailable == 0 && stateMachine.CurrentState == MeasurementMachineStates.Running)  
			//To Avoid Modal Dialogs on top of the "Disk Full" messages
			{
                Enter();
                try
				{
                    IntPtr threadID = (IntPtr)Thread.GetCurrentThreadId();
                    Thread.GetThreadCpuTime(threadID);
                    string s = DateTime.Now.ToString("HH:mm:ss.ff") + " Pausing due to Disk Full\r\n";
                    SoundRecordingCommandRecord.NKDbgPrintfW(s);

                    stateMachine.DoTransition(StateTransitions.PauseContinue);
				}
				finally
				{
					Leave();
				}

				model.QueryUser(model.Localization.GetString("GUI.MeasPausedDiskFull"), PopUpButtons.Ok, PopUpSeverity.FatalError);
			}
			return new TimeSpan(timeRemaining * TimeSpan.TicksPerSecond);
		}

		protected virtual void ResetDisplayBufferParameters()
		{
			slowDisplayBuffer.ResetParameters();
			loggingDisplayBuffer.ResetParameters();
			fastLoggingDisplayBuffer.ResetParameters();
			fastDisplayBuffer.ResetParameters();
		}
	}
}
