using System;
using System.IO;
using System.Collections;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// MeasurementMachine with support for enhanced logging.
	/// </summary>
	internal partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
	{
		/// <summary>
		/// Method for swapping to a temporary project.
		/// Called from display buffers when a swap is to be done, from saveNow event, FromTimer or called when measure state machine state changes.
		/// </summary>
		/// <param name="source">Who is calling.</param>
		/// <param name="newStartTime">Start time of new project.</param>
		/// <param name="currentEndTime">End time of current project.</param>
		public override void SwapTemporaryProject(TemporaryProjectSource source, DateTimeZone newStartTime, DateTimeZone currentEndTime)
		{
            // TryLeave in the finally gets the flag from TryEnter, so every exit goes through it.
            // That includes the early return while a Stop save is running and the throw for an
            // unknown source.
            bool toLeave = TryEnter();

			try
			{
				//If post save in progress, return.
				if (swapTemporaryProjectSource == (int) TemporaryProjectSource.SaveNow)
					return;

				//Swap due to Save Now
				if (source == TemporaryProjectSource.SaveNow)
				{
					// SaveNow assigns the source outright instead of OR-ing it in, so any source
					// bits gathered before are dropped. It also skips choosing and preparing the
					// stand-by project, and the switch below never runs for it.
					swapTemporaryProjectSource = (int) source;
					finishedProjectName = model.SystemParameters["ProjectName"].ValueString;
				}
				//Swap due to Save At or Change of state in MeasurementStateMachine etc.
				else
				{
					if (newStartTime != null)
					{
						// The argument is copied, so later changes by the caller to its
						// DateTimeZone do not reach this field. A null argument keeps the value
						// stored by an earlier call.
						this.newStartTime = new DateTimeZone(newStartTime);//Note that newStartTime other than null
						finishedProjectName = model.SystemParameters["ProjectName"].ValueString;
						SetProjectPrefixFromDate(newStartTime);
					}

					// The field keeps its earlier value when null is passed. The SlowDisplayBuffer
					// case below uses the parameter, not this field.
					if (currentEndTime != null)
					{
						this.currentEndTime = new DateTimeZone(currentEndTime);//Note that currentEndTime other than null
					}

					// Only the first source after the Nothing state picks the stand-by index and
					// prepares that project. Later sources in the same swap reuse
					// swapToTemporaryProjectIndex. For this to work, Nothing must have no bits
					// set.
					if (swapTemporaryProjectSource == (int) TemporaryProjectSource.None)
					{
						//Swap to stand-by project
						swapToTemporaryProjectIndex = SwapIndex(currentTemporaryProjectIndex);
						model.TemporaryProjects(swapToTemporaryProjectIndex);
					}

					// Each source ORs in its own bit, which treats the enum values as flags. A
					// repeated call from the same source leaves the flags unchanged but runs its
					// switch case again and creates its recording again.
					swapTemporaryProjectSource = swapTemporaryProjectSource | (int) source;

					//loggedDataBuffer.SwapTemporaryProject() is called from MeasurementStateMachine.
					switch (source)
					{
						case TemporaryProjectSource.SoundFunctionBlock:
							//Do nothing at this point when soundFunctionBlock is done.
							break;
						case TemporaryProjectSource.FastLoggingDisplayBuffer:
							//Set index of new recording to be used to next temporary project index.
							workingFastLoggingRecording = SwapIndex(currentFastLoggingRecording);
							//Create hot swap recording in next temporary project
							//This storage activity could be done later as well, but is done when fastLoggingDisplayBuffer is swapping project as it need to notify UI.
							model.CurrentTemporaryProject = swapToTemporaryProjectIndex;
							// CurrentTemporaryProject points at the stand-by project only while
							// the recording is created in it. It is then set back so that running
							// writes go on into the current project. If the create call throws,
							// the restore below is skipped.
							CreateFastLoggingRecording(out openFastLoggingRecording[workingFastLoggingRecording]);
							model.CurrentTemporaryProject = currentTemporaryProjectIndex;
							break;
						case TemporaryProjectSource.LoggingDisplayBuffer:
							//Set index of new recording to be used to next temporary project index.
							workingLoggingRecording = SwapIndex(currentLoggingRecording);
							//Create hot swap recording in next temporary project
							//This storage activity could be done later as well, but is done when loggingDisplayBuffer is swapping project as it need to notify UI.
							model.CurrentTemporaryProject = swapToTemporaryProjectIndex;
							// The same stand-by pattern as the fast logging case, for the logging
							// recording slot.
							CreateLoggingRecording(out openLoggingRecording[workingLoggingRecording]);
							model.CurrentTemporaryProject = currentTemporaryProjectIndex;
							break;
						case TemporaryProjectSource.PeriodLoggingDisplayBuffer:
							//Set index of new recording to be used to next temporary project index.
							workingReportLoggingRecording = SwapIndex(currentReportLoggingRecording);
							//Create hot swap recording in next temporary project
							//This storage activity could be done later as well, but is done when reportLoggingDisplayBuffer is swapping project as it need to notify UI.
							model.CurrentTemporaryProject = swapToTemporaryProjectIndex;
							// The same stand-by pattern again, for the report period recording
							// slot.
							CreatePeriodRecording(out openReportLoggingRecording[workingReportLoggingRecording]);
							model.CurrentTemporaryProject = currentTemporaryProjectIndex;
							break;
						case TemporaryProjectSource.SlowDisplayBuffer:
							//Make recordings save their meta data.
							model.SaveMetaData(model.TemporaryProject);

							//Move existing save annotations from previous temporary project to new one. Turn off slow auto saves in new temp project, if active.

							IPersistentDataDevice dev = model.TemporaryProject.Device;
							// All annotations are moved out of this device's collection before the
							// counters below are reset.
							IPersistentDataAnnotationCollection ann = dev.AnnotationJob.Annotations;
							// Index 0 is taken on every pass. The loop ends only because each
							// MoveTo takes the annotation out of this collection; otherwise it
							// would never end.
							while (ann.Count > 0)
								ann[0].MoveTo(model.TemporaryProject);
							// The event and auto-save annotation counters restart at 1.
							dev.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Event, 1);
							dev.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Auto5Secs, 1);
							dev.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Auto10Secs, 1);
							dev.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Auto20Secs, 1);

							//Stop moving averages and close marker files in current temp project.
							IPersistentDataMarkerFile currMarkerFile;
							// The lock is on the outgoing marker file object. currentMarkerFile
							// changes inside the block, but the locked object stays the old file.
							lock (currMarkerFile = markerFile[currentMarkerFile])
							{
								// Markers are closed at the end time of the old project before the
								// index swaps, so they end there. The new file then continues from
								// the same time through continueTime.
								CloseAllMarkers(currentEndTime);

								//Create new marker file.
								currentMarkerFile = SwapIndex(currentMarkerFile);
								// The new marker file and the profile container below must be
								// created while the stand-by project is current. It is set back to
								// the current project after the container is built.
								model.CurrentTemporaryProject = swapToTemporaryProjectIndex;
								this.CreateMarkerFile(model.TemporaryProject, "MarkerFile.dat");
								ClearMarkerDescriptionParameters();
								this.continueTime = currentEndTime;
								ReInitializeMarkerFile(currentEndTime);
							}


							//Create new profile annotation manager
							templateModel.CurrentProfileAnnotationContainer = SwapIndex(templateModel.CurrentProfileAnnotationContainer);
							// The container index alternates like the other double-buffered slots.
							// The one not in use is replaced.
							templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] =
								new PersistentDataProfileAnnotationContainer(model.TemporaryProject, "ProfileAnnotations", 0); // 0 = First profile annotation container
							model.CurrentTemporaryProject = currentTemporaryProjectIndex;

							//Reset cic storage parameters
							ResetCICParameters("First");
							ResetCICParameters("Second");
							ResetCICParameters("Third");
							ResetCICParameters("Fourth");

							break;
						default:
							// The lock taken at the top is still released by the finally block.
							throw new Exception("Unknown TemporaryProjectSource : " + source.ToString());
					}
				}
			}
			finally
			{
				TryLeave(toLeave);
			}
		}


		public override void ReInitialize(bool suspend)
		{
			base.ReInitialize(suspend);
			// The report buffer is only ever suspended here. Passing false leaves its
			// SuspendUpdate as it was.
			if (suspend)
				reportLoggingDisplayBuffer.SuspendUpdate = suspend;
		}

		protected override void UpdateAutoCICValues(string channelName)
		{
			DailyCICNumber cicNumber = (DailyCICNumber) setupParameters["DailyCIC"].Value;
			switch (cicNumber)
			{
				case DailyCICNumber.None:
					break;
				default:
					// Only a CurrentCICTime from 0 to 3 updates anything. Any other value updates
					// no slot.
					if (onTimeCICCheck.CurrentCICTime == 0) UpdateCICParameters("First", channelName);
					if (onTimeCICCheck.CurrentCICTime == 1) UpdateCICParameters("Second", channelName);
					if (onTimeCICCheck.CurrentCICTime == 2) UpdateCICParameters("Third", channelName);
					if (onTimeCICCheck.CurrentCICTime == 3) UpdateCICParameters("Fourth", channelName);
					break;
			}
		}

		protected override void ResetDisplayBufferParameters()
		{
			base.ResetDisplayBufferParameters();
			reportLoggingDisplayBuffer.ResetParameters();
		}

		/// <summary>
		/// Close markerFile and its profile annotations in active part or alternate part, 0 or 1.
		/// </summary>
		/// <param name="index">Which part, 0 is active or 1 is alternate.</param>
		public void CloseMarkerFile(int index)
		{
			if (markerFile != null && markerFile[index] != null)
			{
				try
				{
					// An IOException on close is swallowed so that the slot is still cleared
					// below.
					markerFile[index].Close();
				}
				catch (IOException)
				{
				}

				markerFile[index] = null;
				// loggedDataAdmin is handed the slot after it was cleared, so it gets null.
				loggedDataAdmin.MarkerFile = markerFile[index];
			}
			// Containers are disposed and cleared by the same index as the marker file. Either
			// array may be null.
			if (templateModel.ProfileAnnotationContainers != null && templateModel.ProfileAnnotationContainers[index] != null)
			{
				templateModel.ProfileAnnotationContainers[index].Dispose();
				templateModel.ProfileAnnotationContainers[index] = null;
			}
		}

		/// <summary>
		/// Used on parameters UpdateCommandState = Ready
		/// </summary>
		protected override void CloseOpenFilesAndDeleteTemporaryProject()
		{
			//If a calibration is terminated, don't klose the temporary project before its cleanup function is executed.
			if (calibration != null && calibration.CalibrationActive)
				return;

			// The order is the same in both methods: recordings, then marker files and marker
			// descriptions, and only then the temporary projects are deleted.
			CloseFastLoggingRecordings();
			CloseLoggingRecordings();
			ClosePeriodRecordings();
			CloseMarkerFiles();
			ClearMarkerDescriptionParameters();
			model.DeleteTemporaryProjects();
		}

		/// <summary>
		/// Used by CreateTemporaryProjectAndRecordings() only.
		/// </summary>
		protected override void ClearTemporaryProjects()
		{
			//If a calibration is terminated, don't klose the temporary project before its cleanup function is executed.
			if (calibration != null && calibration.CalibrationActive)
				return;

			CloseFastLoggingRecordings();
			CloseLoggingRecordings();
			ClosePeriodRecordings();
			CloseMarkerFiles();
			ClearMarkerDescriptionParameters();
			model.DeleteTemporaryProjects();
		}

		/// <summary>
		/// Used on parameters UpdateCommandState = Reset and Start.
		/// </summary>
		protected override void CreateTemporaryProjectAndRecordings()
		{
			// The setup and UI template are written into the temporary project folder before the
			// recordings are created in it. The recordings use the current slot indices, not the
			// working ones.
			templateModel.CurrentProjectIsSaved = false;
			templateModel.SaveSetup(model.TemporaryProject.StorageFolder, false);
			templateModel.AddUITemplateToTemporaryProject();
			CreateFastLoggingRecording(out openFastLoggingRecording[currentFastLoggingRecording]);
			CreateLoggingRecording(out openLoggingRecording[currentLoggingRecording]);
			CreatePeriodRecording(out openReportLoggingRecording[currentReportLoggingRecording]);
			CreateMarkerFile(model.TemporaryProject, "MarkerFile.dat");
			//Create new profile annotation manager for enhanced logging markers 
			templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] = 
												new PersistentDataProfileAnnotationContainer(model.TemporaryProject, "ProfileAnnotations", 0); // 0 = First profile annotation container
		}


		/// <summary>
		/// <para>
		/// Loads logged data using loggedDataAdmin.LoadLive().
		/// </para>
		/// <para>
		/// LoggedDataBuffer is bipartite for profile recordings, one with 1 sample per measurement and one with 100 samples.
		/// Today only 100 samples is expected to be used.
		/// LiveDataAdmin.load() is for now therefore not called with with intervalParts == 1, in case enhancedLogging.LeqOption == 0.
		/// </para>
		/// </summary>
		/// <returns>
		/// This function return false if no profile recording is stored in current gross part of buffer.
		/// Otherwise return true.
		/// </returns>
		public bool LoadPeriodLiveData()
		{
			//Don't load if last measurement is not saved
			if (openReportLoggingRecording[currentReportLoggingRecording] == null || openReportLoggingRecording[currentReportLoggingRecording].StartTime == DateTime.MinValue)
				return false;

			//Protect beginning and end of period loading activity for possible updates from ReportLoggingDisplayBuffer.
			if (reportLoggingDisplayBuffer != null)
				reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();//Enter a critical section

			// The outputs are split by time history capacity, because each group is loaded with a
			// different number of samples per interval: 1 or 100.
			ArrayList oneSampleWithData = new ArrayList();
			ArrayList fourHundredSamples100ms = new ArrayList();

			bool measurementLoaded = false;
			bool allMarkersLoaded = true;

			try
			{
				for (int i = 0; i < enhancedLoggingMeasurementOutputs.Length; i++)
				{
					IParameterTimeHistory p = enhancedLoggingMeasurementOutputs[i].ParameterTimeHistory;
					if (p != null)
					{
						// A capacity of 100 counts only when the parameter is in use. Any other
						// capacity joins the one-sample group only if it is 1 or the result
						// parameter is in use.
						if(p.Capacity == 100 && enhancedLoggingMeasurementOutputs[i].ParameterInUse)
						{

							fourHundredSamples100ms.Add(enhancedLoggingMeasurementOutputs[i]);
						}
						else
							if((p.Capacity == 1 || enhancedLoggingMeasurementOutputs[i].ResultParameterInUse))
						{
							oneSampleWithData.Add(enhancedLoggingMeasurementOutputs[i]);
						}
					}
				}
				///////////////
				//Load using LiveData functionality
				MeasurementOutput[] wo;
				/////////////////////////////////////
				//Do it for one sample with data
				/////////////////////////////////////
				if (oneSampleWithData.Count > 0)
				{
					wo = (MeasurementOutput[]) oneSampleWithData.ToArray(typeof (MeasurementOutput));
					// When both groups exist, the second LoadLive call overwrites
					// measurementLoaded and allMarkersLoaded. The result then reflects the
					// 100-sample load only.
					measurementLoaded = loggedDataAdmin.LoadLive(openReportLoggingRecording[currentReportLoggingRecording], wo, enhancedLoggedDataBuffer, 1, OutputParameterGroupIndex.Report, paramStartDateTimeProfileReport, paramStopDateTimeProfileReport,
						paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport, out allMarkersLoaded);
				}

				/////////////////////////////////////
				//Do it for 400 samples 100ms
				/////////////////////////////////////
				if (fourHundredSamples100ms.Count > 0)
				{
					wo = (MeasurementOutput[]) fourHundredSamples100ms.ToArray(typeof (MeasurementOutput));
					measurementLoaded = loggedDataAdmin.LoadLive(openReportLoggingRecording[currentReportLoggingRecording], wo, enhancedLoggedDataBuffer, 100, OutputParameterGroupIndex.Report, paramStartDateTimeProfileReport, paramStopDateTimeProfileReport, 
						paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport, out allMarkersLoaded);
					// MarkersLoaded is written only when there is a 100-sample group. Otherwise it
					// keeps its earlier value.
					model.SetupParameters["MarkersLoaded"].ValueBoolean = allMarkersLoaded;
				}

				/////////////////////////////////////
				//Trigger to reporter
				/////////////////////////////////////
				if (measurementLoaded)
					model.OutputParameters["UpdateFinished-Report"].ValueBoolean = true;

				// Returning inside the try still runs the finally, which leaves the critical
				// section. Enter and Leave use the same null check, so they stay paired.
				return measurementLoaded;

			}
			finally
			{
				if (reportLoggingDisplayBuffer != null)
					reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();//Leave a critical section
			}
		}

		/// <summary>
		/// WaitForUpdateDone for all display buffers.
		/// </summary>
		protected override void WaitForDisplayBuffers()
		{
			if (loggingDisplayBuffer != null)
				loggingDisplayBuffer.WaitForUpdateDone();
			if (fastLoggingDisplayBuffer != null)
				fastLoggingDisplayBuffer.WaitForUpdateDone();
			if (slowDisplayBuffer != null)
				slowDisplayBuffer.WaitForUpdateDone();
			if (reportLoggingDisplayBuffer != null)
				reportLoggingDisplayBuffer.WaitForUpdateDone();

			//Needed since parameters UpdateState and SlowUpdateTimerElapsedCountdown are 
			//changed after Slow calls WaitForUpdateDone.
			setupParameters["FreezeMode"].ValueBoolean = true;
		}

		//Called from stateMachine
		protected override void UpdateState(object o, MeasurementStateMachine.TransitionArgs args)
		{
			// continueTime is cleared on every transition. Only the normal Continue branch sets it
			// again.
			continueTime = null;

			switch (args.stateOutputs)
			{
				case MeasurementStateMachine.StateOutputs.BufferOverrunInFrontend:
					outputParameters["FeedBack"].Value = FeedBack.Pause;
					soundRecordingBlock.WaitForSoundDone();
					InternalStopActiveEvents();
					break;
				case MeasurementStateMachine.StateOutputs.Start:
					//Start or ReStart frontend here.
					Unlock = true;
					// Unlock is set to true only around the frontend calls and the waits, and is
					// set back to false after them.
					frontend.Pause();
					//Wait for sound recordings
					soundRecordingBlock.WaitForSoundDone();
					frontend.Reset();
					Unlock = false;
					break;
				case MeasurementStateMachine.StateOutputs.Continue:
					// No elapsed time and no temporary projects means a first start, so the
					// projects and recordings are created here. Anything else is a plain resume.
					if (slowDisplayBuffer.ElapsedTime == 0 && !model.AnyTemporaryProjects)
					{
						try
						{
							frontend.Reset();
							//Force a write to temporary projects
							nextWriteTime = 47;
							//Create the temporary project and recordings
							CreateTemporaryProjectAndRecordings();
							outputParameters["FeedBack"].SetValue(FeedBack.Start);
							setupParameters["FreezeMode"].ValueBoolean = false;
							Unlock = true;
							frontend.Start();
							Unlock = false;
							//Set Project Prefix
							SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
							model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
						}
						catch (IOException)
						{
							//Force Stop to a stop state and free resources
							stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
							frontend.Reset();
							//Clear temporary projects if possible and create the model with nothing.
							try
							{
								ClearTemporaryProjects();
							}
							catch (IOException)
							{}
							model.CurrentProject = null;
							setupParameters["FreezeMode"].ValueBoolean = true;
						}
					}
					//This is the normal continue
					else
					{
						//Force a write to temporary projects
						if (slowDisplayBuffer.ElapsedTime == 0)
							nextWriteTime = 47;
						outputParameters["FeedBack"].Value = FeedBack.Continue;
						setupParameters["FreezeMode"].ValueBoolean = false;
						Unlock = true;
						frontend.Continue();
						Unlock = false;
						// The continue time is taken from the fast logging buffer's stop time.
						continueTime = fastLoggingDisplayBuffer.StopDateTimeZone;
					}
					// This runs after both the first-start branch and the resume branch.
					model.CurrentProject = null;
					break;
				case MeasurementStateMachine.StateOutputs.Pause:
					outputParameters["FeedBack"].Value = FeedBack.Pause;
					//Stop frontend
					Unlock = true;
					frontend.Pause();
					soundRecordingBlock.WaitForSoundDone();

					//Stop all meter threads here
					InternalStopActiveEvents();
					//Wait until displaybuffers have been updated, no updates from all metes occurs after this line.
					WaitForDisplayBuffers();
					Unlock = false;
					break;
				case MeasurementStateMachine.StateOutputs.PauseStop:
					try
					{
						//Frontend pause (to make sure that all data is avaible in the display buffers before writing them to storage and flush data to disk)
						//Stop frontend
						Unlock = true;
						frontend.Pause();
						soundRecordingBlock.WaitForSoundDone();
						//Stop all meter threads here
						StopActiveEvents();
						//Stop frontend
						frontend.Stop();
						Unlock = false;
						//Stop and close recordings, set setupParameters["FreezeMode"] to true before temporary project is deleted.
						setupParameters["FreezeMode"].ValueBoolean = true;
						//Last meter update for e.g. Leq is done in stop
						SuspendUpdate(false);
						ResetDisplayBufferParameters();
						CloseOpenFilesAndDeleteTemporaryProject();
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						frontend.Reset();
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}
					break;
				case MeasurementStateMachine.StateOutputs.PauseStore:
					try
					{
						outputParameters["FeedBack"].Value = FeedBack.PauseStore;
						//Stop frontend
						Unlock = true;
						frontend.Pause();
						//Stop all meter threads here
						soundRecordingBlock.WaitForSoundDone();
						InternalStopActiveEvents();
						//Wait until displaybuffers have been updated, no updates from all metes occurs after this line.
						WaitForDisplayBuffers();
						Unlock = false;
						// Only the marker files are closed here. The recordings stay open for the
						// later store step.
						CloseMarkerFiles();
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						frontend.Reset();
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}

					break;
				case MeasurementStateMachine.StateOutputs.ResetStart:
					try
					{
						diskTimeRemainingSeconds = 0;
						outputParameters["FeedBack"].Value = FeedBack.Reset;
						//Stop frontend
						Unlock = true;
						frontend.Pause();
						soundRecordingBlock.WaitForSoundDone();
						//Stop all meter threads here
						WaitForDisplayBuffers();
						Unlock = false;
						//Stop and close recordings, make sure FreezeMode is false here or no recordings will open
						CloseOpenFilesAndDeleteTemporaryProject();
						CreateTemporaryProjectAndRecordings();
						setupParameters["FreezeMode"].ValueBoolean = false;
						//Start measuring
						frontend.Reset();
						//Force a write to temporary projects
						nextWriteTime = 47;
						Unlock = true;
						frontend.Start();
						Unlock = false;
						//Set Project Prefix
						SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
						model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						frontend.Reset();
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}
					break;
				case MeasurementStateMachine.StateOutputs.PauseBackErase:
					outputParameters["FeedBack"].Value = FeedBack.BackErase;
					//Stop frontend
					Unlock = true;
					frontend.Pause();
					soundRecordingBlock.WaitForSoundDone();
					//Stop all meter threads here
					WaitForDisplayBuffers();
					Unlock = false;
					//Do back erase of Leq and RMS
					frontend.BackErase();
					break;
				case MeasurementStateMachine.StateOutputs.PresetPause:
					outputParameters["FeedBack"].Value = FeedBack.PresetPause;
					InternalStopActiveEvents();
					WaitForDisplayBuffers();
					break;
				case MeasurementStateMachine.StateOutputs.Stop:
					try
					{
						//Stop frontend
						Unlock = true;
						frontend.Stop();
						soundRecordingBlock.WaitForSoundDone();
						Unlock = false;
						//Last meter update for e.g. Leq is done in stop
						SuspendUpdate(false);
						ResetDisplayBufferParameters();
						//Stop and close recordings, set setupParameters["FreezeMode"] to true before temporary project is deleted.
						setupParameters["FreezeMode"].ValueBoolean = true;
						CloseOpenFilesAndDeleteTemporaryProject();
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						frontend.Reset();
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}
					break;
				case MeasurementStateMachine.StateOutputs.StoreMeasFromPaused:
					try
					{
						//Stop frontend, already done in state PauseStore nothing must be done here
						//Wait for scond recordings to finish
						Unlock = true;
						soundRecordingBlock.WaitForSoundDone();
						Unlock = false;
						// Unlike the other catches, this one does not reset the frontend, which
						// was already paused in PauseStore.
						outputParameters["FeedBack"].Value = FeedBack.Reset;
						CloseMarkerFiles();
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}

					break;
				case MeasurementStateMachine.StateOutputs.BackErase:
					if (leqAverager.BackEraseAllowed)
						outputParameters["FeedBack"].Value = FeedBack.BackErase;
					else
						outputParameters["FeedBack"].Value = FeedBack.NoFunction;
					// The frontend back erase runs even when FeedBack reports NoFunction.
					frontend.BackErase();
					break;
				case MeasurementStateMachine.StateOutputs.ResetStartFromStored:
					try
					{
						if (model.SoundPlayer != null)
							((IModel) model).SoundPlayer.StopPlaying();
						CloseOpenFilesAndDeleteTemporaryProject();
						CreateTemporaryProjectAndRecordings();
						outputParameters["FeedBack"].Value = FeedBack.Reset;
						frontend.Reset();
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = false;
						Unlock = true;
						frontend.Start();
						Unlock = false;
						SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
						model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						frontend.Reset();
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}
					break;
				case MeasurementStateMachine.StateOutputs.Reset:
					try
					{
						outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
						CloseOpenFilesAndDeleteTemporaryProject();
						frontend.Reset();
						model.CurrentProject = null;
						model.SetupParameters["MarkersLoaded"].ValueBoolean = true;
					}
					catch (IOException)
					{
						//Force Stop to a stop state and free resources
						stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.FileIOError);
						frontend.Reset();
						//Clear temporary projects if possible and create the model with nothing.
						try
						{
							ClearTemporaryProjects();
						}
						catch (IOException)
						{}
						model.CurrentProject = null;
						setupParameters["FreezeMode"].ValueBoolean = true;
					}

					break;
				case MeasurementStateMachine.StateOutputs.StartAfterInternalCalib:
					outputParameters["FeedBack"].Value = FeedBack.Start;
					setupParameters["FreezeMode"].ValueBoolean = false;
					Unlock = true;
					frontend.Start();
					Unlock = false;
					model.CurrentProject = null;
					break;
				case MeasurementStateMachine.StateOutputs.NoFunction:
					outputParameters["FeedBack"].Value = FeedBack.NoFunction;
					break;
				case MeasurementStateMachine.StateOutputs.DiskRemovedFromPaused:
					//diskTimeRemainingSeconds may be <= 0 and activate this state.
					
					//Force Stop to a stop state and free resources
					frontend.Reset();
					//Clear temporary projects if possible and create the model with nothing.
					try
					{
						ClearTemporaryProjects();
					}
					catch (IOException)
					{}
					model.CurrentProject = null;
					setupParameters["FreezeMode"].ValueBoolean = true;
					break;
				case MeasurementStateMachine.StateOutputs.DiskRemovedFromRunning:
					//Stop frontend
					Unlock = true;
					frontend.Pause();
					soundRecordingBlock.WaitForSoundDone();
					Unlock = false;
					//Force Stop to a stop state and free resources
					frontend.Reset();
					//Clear temporary projects if possible and create the model with nothing.
					try
					{
						ClearTemporaryProjects();
					}
					catch (IOException)
					{}
					model.CurrentProject = null;
					setupParameters["FreezeMode"].ValueBoolean = true;
					break;
				case MeasurementStateMachine.StateOutputs.DiskRemovedFromStored:
					//Force Stop to a stop state and free resources
					frontend.Reset();
					model.CurrentProject = null;
					setupParameters["FreezeMode"].ValueBoolean = true;
					break;

				// In C# a default label may come before other case labels. Nothing and
				// PresetTimeReached still reach their own break.
				default:
					throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs.ToString());

				//Allow triggering update from instruments here
				case MeasurementStateMachine.StateOutputs.Nothing:
				case MeasurementStateMachine.StateOutputs.PresetTimeReached:
					break;
			}

			bool windScreenCalibrationAlive = false;
			// When this runs on the windscreen auto-detect thread, the timer update below is
			// skipped.
			if (windScreenAutoDetectThread != null && windScreenAutoDetectThread.ThreadId == (IntPtr) PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId())
				windScreenCalibrationAlive = true;

			//If not PresetPause
			if (args.stateOutputs != MeasurementStateMachine.StateOutputs.PresetPause && !windScreenCalibrationAlive)
			{
				//Do updates
				TimerPresetTimeReached(args.stateOutputs == MeasurementStateMachine.StateOutputs.PresetTimeReached);
			}
			//Always send outputparameter MeasurementMachine.
			outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
		}

		protected override void SaveSettingsBeforeCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
		{
			base.SaveSettingsBeforeCalibration(channel);

			//Save the SaveLoggedDataAt setting
			oldSaveLoggedDataAt = (DateTime) setupParameters["SaveLoggedDataAt"].Value;
			// SaveLoggedDataAt is moved one hour past now, so a save at the set time cannot come
			// due within the next hour. For example, at 10:00 it becomes 11:00. The old value is
			// kept for the restore.
			setupParameters["SaveLoggedDataAt"].Value = DateTime.Now + new TimeSpan(1,0,0); // +1hour
		}

		protected override void RestoreSettingsAfterCalibration(PRIROLOR.BasicEnv.Hardware.TChannels channel)
		{
			// The restore writes through model.SetupParameters, while the save read from
			// setupParameters.
			base.RestoreSettingsAfterCalibration(channel);
			//Restore the SaveLoggedDataAt setting
			model.SetupParameters["SaveLoggedDataAt"].Value = oldSaveLoggedDataAt;
		}

		/// <summary>
		/// Re-initialize markerFile to starting point.
		/// Note that it must be checked that the event and level markers are restarted
		/// because they are not automatically restarted.
		/// </summary>
		/// <param name="startTime">Time at which the marker file recording starts </param>
		public void ReInitializeMarkerFile(DateTimeZone startTime)
		{
			//Reset if Exlusde marker is active
			if (excludeMarkerActive)
			{
				// The flag is cleared before the call because it is passed by ref. Indexes 0, 1
				// and 2 select the exclude, event and level markers.
				excludeMarkerActive = false;
				ActiveMarkerControl(0, startTime, ref excludeMarkerActive, null);//Restart exclude marker moving average calculation
			}

			//Reset if Event marker is active
			if (eventMarkerActive)
			{
				eventMarkerActive = false;
				ActiveMarkerControl(1, startTime, ref eventMarkerActive, null);//Restart event marker moving average calculation
			}

			//Reset if Level marker is active
			if (levelMarkerActive)
			{
				levelMarkerActive = false;
				ActiveMarkerControl(2, startTime, ref levelMarkerActive, null);//Restart level marker moving average calculation
			}
		}
	}
}
