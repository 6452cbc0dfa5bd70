using System;
using System.Threading;
using System.Globalization;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;
using NMTStreamer;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// This is a measurement machine which provides meassurements in the Fast Envelope manner.
	/// All NMT logging functionality resides in this machine.
	/// </summary>
	internal partial class MeasurementMachineNMT : MeasurementMachineBase, NMTStreamer.IDatasourceNotification, NMTStreamer.IStreamerNotification, NMTStreamer.IConnectionInfo
	{
		#region Methods

		#region Calibration

		/// <summary>
		/// Used by DoCalibration.
		/// </summary>
		/// <param name="storeCurrentSettings">Default (false) only save start settings.</param>
		protected virtual void CalibrationSettings(bool storeCurrentSettings)
		{
			double defaultSensitivityDeviationThreshold = 1.5;	//[dB]
			double fallbackCalibrationLevel = 93.98;			//[dB] @ 1m / 20µPa
			double plCalTolerance = 0.15; //[dB]

			IPersistentDataTransducerDatabase transducerDatabase = null;
			TChannels channel = TChannels.Ch1;

			// Top maps to the left channel and Bottom to the right. The Sensitivity and Input
			// parameter names take that channel's suffix.
			switch((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
			{
				case ChannelUsed.Channel1:
					channel = TChannels.Ch1;
					break;
				case ChannelUsed.Channel2:
					channel = TChannels.Ch2;
					break;
				case ChannelUsed.BothChannels:
					throw new NotImplementedException();
			}
			
			InputEnum inputOfGUI = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(channel)].Value;

			transducerDatabase = model.PersistentData.TransducerDatabase;

			IPersistentDataTransducer transducerUsedForCalibration = null;
			switch (inputOfGUI)
			{
				case InputEnum.TopSocket:
					transducerUsedForCalibration = transducerDatabase.GetTopSocketTransducer(channel, false);
					break;
				case InputEnum.Direct:
					transducerUsedForCalibration = transducerDatabase.GetRearSocketTransducer(channel, false);
					break;
				default:
					throw new InvalidOperationException(String.Format("MeasurementMachineSLM.CalibrationSettings - unknown 'Input' value: {0}",
						inputOfGUI.ToString()));
			}

			// Thrown before any setting is saved or changed, so a missing transducer leaves the
			// setup untouched.
			if (null == transducerUsedForCalibration)
			{
				throw new InvalidOperationException(String.Format("MeasurementMachineSLM.CalibrationSettings - no transducer on input: '{0}'",
					inputOfGUI.ToString()));
			}

			// Check input (top or rear) - store settings or restore settings and return
			//
			IPersistentDataCalibrationHistory calibrationHistory = transducerUsedForCalibration.CalibrationHistory;
			IPersistentDataCalibrator selectedCalibrator = transducerDatabase.CalibrationSetup.SelectedCalibrator(transducerUsedForCalibration);
			// True means calibration is starting: save the current settings, then apply
			// calibration settings. False means calibration has ended: evaluate the result, then
			// restore the settings.
			if(storeCurrentSettings == true)
			{
				// Storing settings and return
				SaveSettingsBeforeCalibration(channel);
				// Automatic calibration is used only when the top socket is paired with an
				// automatic calibrator.
				if((InputEnum.TopSocket == inputOfGUI) && 
					(PersistentDataCalibratorType.Type4231 == selectedCalibrator.CalibratorType))
				{
					// if the input device (top/rear) is the top socket and the chosen calibrator 
					// is the automatic calibrator, then changes must be done 
					// to the frequency weighting and the autocalibration setting:
					//
					calibration.FrequencyWeight = FreqWeight.Z;
					model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
					calibration.AutomaticCalibration = true;
					//
					// For a free field microphone, 0.15dB is subtracted:
					//
					if((transducerUsedForCalibration is IPersistentDataMicrophoneTransducer) &&
					   ((transducerUsedForCalibration as IPersistentDataMicrophoneTransducer).IsFreeField))
					{                                       
						// Free-field microphones are calibrated 0.15 dB below the calibrator
						// reference. Example: a reference of 94.00 dB gives 93.85 dB.
						calibration.CalibratorLevel = selectedCalibrator.ReferenceLevel - plCalTolerance;
					}
					else
					{
						calibration.CalibratorLevel = selectedCalibrator.ReferenceLevel;
					}
				}
				// if the transducer is a microphone and the chosen calibrator is a manual type,
				// then changes must be done to the frequency weighing and the manual calibrator has to be 
				// set to the calibrator level
				//
				else if(FamilyEnum.Microphone == model.GetCurrentTransducer(channel).Family)
				{
					calibration.FrequencyWeight = FreqWeight.Z;
					model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
					calibration.AutomaticCalibration = false;
					calibration.CalibratorLevel = selectedCalibrator.ReferenceLevel;
				}
				else
				{
					// accelerometer family
					//
					calibration.FrequencyWeight = FreqWeight.C;
					model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.CZ;
					calibration.AutomaticCalibration = false;
					// The accelerometer calibrator reference is an acceleration, so it is
					// converted to dB before use as a level.
					calibration.CalibratorLevel = Convert.ToDouble(
						vibrationUnitConversionScaled.GetdBValueFromAcc(selectedCalibrator.ReferenceLevel));
				}

				// Various common settings:
				//
				frontend.Settings.PresetTimeMode = TOnOff.EOn;
				model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = 
					(float)(model.GetCurrentTransducer(channel).NominalSensitivity);
				
				if(FamilyEnum.Microphone == model.GetCurrentTransducer(channel).Family)
				{
					// Set microphone type
					//
					frontend.Settings.SetMicrophoneType(channel, MicrophoneType.M4190);
					// Starting level from the nominal sensitivity: 93.98 - 20·log10(S). Example: S
					// = 0.05 gives 93.98 + 26.02 = 120.0 dB.
					calibration.CurrentSensitivity = 
						fallbackCalibrationLevel - Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity) *20;
				}
				else
				{
					// Set accelerometer type
					//
					if(FamilyEnum.Accelerometer == model.GetCurrentTransducer(channel).Family) 
					{
						frontend.Settings.SetAccelerometerType(channel, AccelerometerType.Unknown);
					}
					// Same conversion with a 120 dB reference. Example: S = 1 gives 120 dB, and S
					// = 10 gives 100 dB.
					calibration.CurrentSensitivity = 
						120 - Math.Log10(model.GetCurrentTransducer(channel).NominalSensitivity) *20;
				}
				// Calibration runs with the 0.1 Hz high-pass filter. The previous filter is
				// restored afterwards.
				frontend.Settings.SetHighPassFilter(channel, THpfFrequency.Hz01);	
				calibration.CurrentCalibrationState = CalibrationState.InternalCalibration;
			}
			else                                        
			{
				// Restore settings return after calibration
				//
				bool restoreSettings = true;
				// Every Stop transition in this method saves Init, clears it for the transition
				// and puts it back. The caller's Init state must survive the Stop unchanged.
				bool bWasInit = false; // stateMachine must not be disturbed by the event Init: used by ActionsBeforeChange
				double deviationFromInitialCalibration = 0.0;
				// Any state other than MeasurementDone or LevelStableOutOfRange counts as an incomplete run.
				// The old sensitivity is put back and no acceptance dialog is shown.
				if((CalibrationState.MeasurementDone != calibration.CurrentCalibrationState) && 
				   (CalibrationState.LevelStableOutOfRange != calibration.CurrentCalibrationState))
				{
					// the calibration did not complete (e.g. it was cancelled by the user),
					// so the final part of the restore settings process is skipped
					//
					bWasInit = Init;
					Init = false;
					stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Stop);
					Init = bWasInit;
					// skipping the final part of the restore settings process, as it was cancelled by the user:
					//
					restoreSettings = false;
					// store the oldSensitivityParameter to the LastCalibrationSensitivity parameter:
					//
					model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = oldSensitivityParameter;
					model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = oldSensitivityParameter;
					calibration.CalibrationSuccess = false;
					calibration.CurrentCalibrationState = CalibrationState.Failed;
				}
				else if(CalibrationState.LevelStableOutOfRange == calibration.CurrentCalibrationState)
				{
					// A failed measurement also keeps the old sensitivity. The user is only told,
					// and the measurement is stopped after the popup.
					model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = oldSensitivityParameter;
					calibration.CalibrationSuccess = false;
					calibration.CurrentCalibrationState = CalibrationState.Failed;
					restoreSettings = false;
                    String message = model.Localization.GetString("CalibrationState.Enum.Failed");
                    message += ".\r\n";
                    message += model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");
					model.QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);
					
					bWasInit = Init;
					Init = false;
					stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Stop);
					Init = bWasInit;
				}
				else if(null != calibrationHistory.InitialCalibration)
				{
					// The deviation check runs only when the current and the initial calibration
					// both used the top input and the transducer is a microphone. Every other case
					// goes straight on to the acceptance dialog.
					if((InputEnum.TopSocket == inputOfGUI) &&
						(InputEnum.TopSocket == calibrationHistory.InitialCalibration.Input) && 
						(FamilyEnum.Microphone == model.GetCurrentTransducer(channel).Family))
					{
						double initialCalibrationLevel = calibrationHistory.InitialCalibration.Sensitivity;
						// The initial sensitivity is converted with the same 93.98 dB formula so
						// it can be compared with CalculatedSensitivity. Example: 0.05 gives 120.0
						// dB, so only results from 118.5 to 121.5 dB pass.
						initialCalibrationLevel = fallbackCalibrationLevel - Math.Log10(initialCalibrationLevel) *20;
						if((calibration.CalculatedSensitivity > initialCalibrationLevel + defaultSensitivityDeviationThreshold) ||
						   (calibration.CalculatedSensitivity < initialCalibrationLevel - defaultSensitivityDeviationThreshold))
						{
							model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = oldSensitivityParameter;
							calibration.CalibrationSuccess = false;
							calibration.CurrentCalibrationState = CalibrationState.Failed;
							restoreSettings = false;
							String message = model.Localization.GetString("CalibrationState.Enum.Failed");
							message += ".\r\n";
							message += model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");
							model.QueryUser(message, PopUpButtons.Ok, PopUpSeverity.Error);

					
							bWasInit = Init;
							Init = false;
							stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Stop);
							Init = bWasInit;
						}
					}
				}
				if(restoreSettings == true)
				{
					// get the description for the system parameter and the setup parameter:
					IParameter _deviation = model.SystemParameters["CalibrationDeviationFromInitial" + Model.ChannelName(channel)];
					// Unit texts are appended with a leading space. A missing output unit gives no
					// suffix at all.
					string deviationDesc = (_deviation.UnitOutput == null || _deviation.UnitOutput.UnitText == null) ? "" : " " + _deviation.UnitOutput.UnitText;
					IParameter _calSensitivity = model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(channel)];
					string calSensitivityDesc = (_calSensitivity.UnitOutput == null || _calSensitivity.UnitOutput.UnitText == null) ? "" : " " + _calSensitivity.UnitOutput.UnitText;
					//
					// since the newSensitivity and the deviation are calculated in the measurement machine:
					//
					// Since there isn't any support for this sort of Parameters in the Measurement Machine we create our own:
					//
					string calParamDescription = string.Empty;
					float newSensitivity = 0.0f;
					IParameter transducerNominalSensParam = ParameterFactory.CreateScalarParameter("Sensitivity", ParameterDataType.Single);
					transducerNominalSensParam.Unit = _calSensitivity.Unit; transducerNominalSensParam.UnitOutput = _calSensitivity.UnitOutput;
					if(FamilyEnum.Microphone == model.GetCurrentTransducer(channel).Family)
					{
						// Inverse of the conversion used when calibration starts, with the same
						// 93.98 dB reference as fallbackCalibrationLevel, so the two must stay in
						// step. Example: a calculated 120.0 dB gives 10^((93.98 - 120.0)/20) =
						// 10^(-1.301) ≈ 0.05.
						newSensitivity = (float)(Math.Pow(10,(93.98 - calibration.CalculatedSensitivity)/20));
					}
					else
					{
						// Inverse of the 120 dB conversion used for non-microphone transducers.
						// Example: a calculated 100 dB gives 10^(20/20) = 10.
						newSensitivity = (float)(Math.Pow(10, (120 - calibration.CalculatedSensitivity) / 20));
					}
					transducerNominalSensParam.SetValue(newSensitivity);
					calParamDescription = model.Localization.GetString("GUI.Calibration.NewSensitivity");
					calParamDescription = String.Format(CultureInfo.InvariantCulture, 
						calParamDescription, 
						transducerNominalSensParam.Text("f2"));
					calParamDescription += calSensitivityDesc + "\r\n";
					deviationFromInitialCalibration = 0.0;
					// Deviation from the sensitivity held before calibration, in dB. Example: new
					// 0.0525 against old 0.05 gives 20·log10(1.05) ≈ 0.42 dB.
					deviationFromInitialCalibration = 20.0 * Math.Log10(newSensitivity/oldSensitivityParameter);
					calParamDescription += String.Format(Thread.CurrentThread.CurrentCulture, 
						model.Localization.GetString("GUI.Calibration.Deviation"), 
						deviationFromInitialCalibration);
					calParamDescription += deviationDesc + "\r\n\r\n";
					calParamDescription += model.Localization.GetString("GUI.Calibration.AcceptCalibration");
					// The new sensitivity is written before the user answers, so it is in effect
					// during the dialog and the Stop. Only a No answer puts the old setup value
					// back.
					model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = newSensitivity;
					model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = newSensitivity;
                    PopUpAnswer userAnswer = model.QueryUser(calParamDescription, PopUpButtons.YesAndNo, PopUpSeverity.Information);
					// restore settings:
					bWasInit = Init;
					Init = false;
					stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.Stop);
					Init = bWasInit;
					//
					if(PopUpAnswer.Yes == userAnswer)
					{
						// update setup parameter Sensitivity and then stop measurement
						//
						model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = newSensitivity;
						// A success is reported only after the user accepts.
						calibration.CalibrationSuccess = true;
						calibration.CurrentCalibrationState = CalibrationState.Success;
                        
						PushEnmResourceInfoReport();
					}
					else
					{
						// restore oldSensitivityParameter for setup parameter Sensitivity 
						//
						model.SetupParameters["Sensitivity" + Model.ChannelName(channel)].ValueSingle = oldSensitivityParameter;
						calibration.CalibrationSuccess = false;
						calibration.CurrentCalibrationState = CalibrationState.UserReject;
					}
				}
				// This runs on every restore path, including cancel, error and rejection. It
				// relies on SaveSettingsBeforeCalibration having filled the saved fields when
				// calibration started.
				RestoreSettingsAfterCalibration(channel);
			}
		}

		/// <summary>
		/// Store settings to be adjusted when doing calibration.
		/// </summary>
		/// <param name="channel">Channel for settings.</param>
		protected virtual void SaveSettingsBeforeCalibration(TChannels channel)
		{
			string suffix = Model.ChannelName(channel);
			// Each value saved here must have a matching restore in
			// RestoreSettingsAfterCalibration. Only the type setting of the current transducer
			// family is saved.
			oldBroadBandFreqWeightParameter = (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;
			oldStopModeParameter = frontend.Settings.PresetTimeMode;
			switch(model.GetCurrentTransducer(channel).Family)
			{
				case FamilyEnum.Accelerometer:
					oldAcceleromterType = frontend.Settings.GetAccelerometerType(channel);
					break;
				case FamilyEnum.Microphone:
					oldMicrophoneType = frontend.Settings.GetMicrophoneType(channel);
					break;
				case FamilyEnum.Auxiliary:
					break;
			}
			oldHighPassFilter= frontend.Settings.GetHighPassFilter(channel);
			oldSensitivityParameter = (float)model.SetupParameters["Sensitivity" + suffix].ValueSingle;
			oldSoundRecordingMode = (SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value;
			// Sound recording is forced to Off while calibrating and restored from
			// oldSoundRecordingMode afterwards.
			model.SetupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;
		}

		/// <summary>
		/// Restore settings after calibration
		/// </summary>
		/// <param name="channel">Channel containing the settings</param>
		protected virtual void RestoreSettingsAfterCalibration(TChannels channel)
		{
			model.SetupParameters["BroadBandFreqWeight"].Value = oldBroadBandFreqWeightParameter;
			frontend.Settings.PresetTimeMode = oldStopModeParameter;
			switch(model.GetCurrentTransducer(channel).Family)
			{
				case FamilyEnum.Accelerometer:
					frontend.Settings.SetAccelerometerType(channel, oldAcceleromterType);
					break;
				case FamilyEnum.Microphone:
					frontend.Settings.SetMicrophoneType(channel, oldMicrophoneType);
					break;
				case FamilyEnum.Auxiliary:
					break;
			}
			frontend.Settings.SetHighPassFilter(channel, oldHighPassFilter);
			model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;
		}
		#endregion

		/// <summary>
		/// Supend/restart the display update logic.
		/// </summary>
		/// <param name="suspend"></param>
		public override void SuspendUpdate(bool suspend)
		{
			slowDisplayBuffer.SuspendUpdate = suspend; // update of results
		}

		/// <summary>
		/// Returns true if the instrument has been measuring for a long period and false otherwise
		/// </summary>
		/// <returns></returns>
		protected virtual bool HasBeenMeasuringForLongPeriod()
		{
			// Enter and Leave are paired through finally, so the lock is released on every return.
			Enter();
			try
			{
				if(stateMachine.CurrentState == States.Running)
                {
                    const long minLength = 1000;
                    
                    // The threshold is in the units of slowDisplayBuffer.ElapsedTime.
                    return (slowDisplayBuffer.ElapsedTime >= minLength);
                }
				else
				{
					return false;
				}
			}
			finally
			{
				Leave();
			}
		}

		/// <summary>
		/// Confirm a change in the measurement machine
		/// </summary>
		/// <param name="change">The change</param>
		/// <returns>True if acceptable, false otherwise</returns>
		public override bool ConfirmChange(ConfirmedChange change)
		{
			switch(change)
			{
				case ConfirmedChange.None:
					return true;

				case ConfirmedChange.Setup:
				case ConfirmedChange.Template:
					// Setup-type changes ask the user first when a warning is needed. Cancel
					// refuses the change.
					if(SetupChangeWarningNeeded())
					{
						string message = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
						PopUpAnswer answer = model.QueryUser(message, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
						if(answer == PopUpAnswer.Cancel)
						{
							return false;
						}
					}
					else if(model.CurrentProject != null)
					{
						if(change == ConfirmedChange.Setup)
						{
							// Saved automatically only for setup-file changes, when the project is
							// dirty, was saved before, and no measurement is running.
							if(systemParameters["ProjectDirty"].ValueBoolean == true && templateModel.CurrentProjectIsSaved == true)
							{
                                if (stateMachine.CurrentState == States.Stopped || stateMachine.CurrentState == States.Halted)
                                {
                                    model.SaveProject(false);
                                }
							}
						}
					}
					return true;

				case ConfirmedChange.PowerOff:
				{
					string message = null;
					// A long measurement blocks power-off.
					if(HasBeenMeasuringForLongPeriod() == true)
					{
						message = "GUI.Warning.NoPowerOffWhenMeasuring";
					}
					else if (CantStore == false)
					{
						// With CantStore returning true as shown here, power-off is refused only
						// for a long measurement.
						message = "GUI.Warning.NoPowerOffWhenUnsavedData";
					}
					else
					{
						return true;
					}
					string localizedMessage = model.Localization.GetString(message);
					model.ShowMessage(localizedMessage, PopUpSeverity.Warning);
					return false;
				}

				case ConfirmedChange.DateTime:
				case ConfirmedChange.TimeZone:
				{
                    DateTime now = DateTime.UtcNow;

                    long nowTicks = now.Ticks;
                    long deltaTicks = nowTicks - CurrentTime.Ticks;
                    DebugPrint.Trace(String.Format("DateTime/TimeZone change by user. Deviation {0} ticks", deltaTicks), false);

					// The resynchronisation flag is raised even when the change is then refused.
					newTimeSynchronizationLatency = 0;
					newTimeSynchronization = true;
					if(HasBeenMeasuringForLongPeriod() == true)
					{
						string res = "";
						switch(change)
						{
							case ConfirmedChange.DateTime:
								res = "GUI.Warning.NoDateTimeChangeWhenMeasuring";
								break;

							case ConfirmedChange.TimeZone:
								res = "GUI.Warning.NoTimeZoneChangeWhenMeasuring";
								break;
						}
						string message =  model.Localization.GetString(res);
						model.ShowMessage(message, PopUpSeverity.Warning);
						return false;
					}
					else
					{
						return true;
					}
				}

				// Unknown change kinds are refused.
				default:
					return false;
			}
		}

		#region Sound

		/// <summary>
		/// Creates an sound annotation.
		/// </summary>
		/// <param name="profileContainerAnnotations">Container for profile/connection annotations used</param>
		/// <param name="dateTimeZone">Date and time for measurement</param>
		/// <returns>Interface to the created annotation, or null if not supported</returns>
		public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
		{
			return null;
		}

		/// <summary>
		/// Mark sound with annotation from the given source.
		/// </summary>
		/// <param name="annotation">The annotation</param>
		/// <param name="dateTimeZone">Date and time for measurement</param>
		public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
		{
		}

		/// <summary>
		/// Request the sound logger to execute its trigger function from software.
		/// </summary>
		/// <remarks>
		/// Suffers from asynchronous behaviour as there is no guarantee that
		/// the soundlogger is in a valid state when the request is executed.
		/// </remarks>
		public override void ExecuteTriggerInput()
		{
		}

		/// <summary>
		/// Request the sound logger to enable/disable soundrecording in <paramref name="callersMode"/>.
		/// </summary>
		/// <param name="callersMode">The mode <paramref name="setSoundRecordingOn"/> refers to.</param>
		/// <param name="setSoundRecordingOn">Request to enable or to disable soundrecording.</param>
		/// <returns>Soundfile date and time in ticks, should be dateTimeZone.TimeZone field.</returns>
		/// <remarks>
		/// Suffers from asynchronous behaviour as there is no guarantee that
		/// the soundlogger is in a valid state when the request is executed.
		/// </remarks>
		public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
		{ 
			return null;
		}

		#endregion

		/// <summary>
		/// Measurement machine changes may trigger these events:
		/// <p>
		/// <l>
		/// <li>SerialPortOpened SerialPortClosed</li>
		/// <li>ListPeriodicJobsOpened ListPeriodicJobsClosed</li>
		/// <li>DatarecordingStarted DatarecordingStopped</li>
		/// <li>MeasurementDataUpdated</li>
		/// <li>MeasurementDataCleared</li>
		/// </l>
		/// </p>
		/// </summary>
		protected override void ActionsBeforeChange()
		{
			// While Init is set, changes are not counted here or in ActionsAfterChange, so the two
			// must see the same Init value to stay paired.
			if(Init == true)
			{
				return;
			}
			// Only the first change of a nested group stops the measurement. refCount counts open
			// changes.
			if(refCount == 0)
			{
				Stop();
			}
			refCount++;
		}

		/// <summary>
		/// Measurement machine changes may trigger these events:
		/// <p>
		/// <l>
		/// <li>SerialPortOpened SerialPortClosed</li>
		/// <li>ListPeriodicJobsOpened ListPeriodicJobsClosed</li>
		/// <li>DatarecordingStarted DatarecordingStopped</li>
		/// <li>MeasurementDataU</li>
		/// <li>MeasurementDataCleared</li>
		/// </l>
		/// </p>
		/// </summary>
		protected override void ActionsAfterChange()
		{
			if(Init == true)
			{
				return;
			}
			refCount--;
			if(refCount == 0)
			{
				// The last closing change replaces temporary transducers, clears Init, restarts
				// and resumes display updates.
				templateModel.ReplaceTemporaryTransducers();
				Init = false;
				Start();
				slowDisplayBuffer.SuspendUpdate = false;
			}
			else if(refCount < 0)
			{
				// An After without a matching Before.
				throw new Exception("Missing BeforeChangeHandler refCount < 0");
			}
		}

		/// <summary>
		/// Called when preset time is allowed to change
		/// </summary>
		/// <param name="allow">Output flag to indicate the machines willingness</param>
		protected override void PresetTimeAllowed(out bool allow)
		{
			allow = false;
		}

		/// <summary>
		/// Called when measurememt has reached the preset time
		/// </summary>
		protected override void PresetTimeReached()
		{
		}

		/// <summary>
		/// Called when escape time reached
		/// </summary>
		public override void EscapeTimeReached()
		{
		}

		/// <summary>
		/// Build up time reached.
		/// </summary>
		public override void BuildupTimeReached()
		{
		}
	
		/// <summary>
		/// Measurement done
		/// </summary>
		public override void MeasurementDone()
		{
			Enter();
			stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.PauseContinue);
			Leave();
		}

		/// <summary>
		/// Called when the autorange ended. Stops the running timer.
		/// </summary>
		/// <param name="done"></param>
		public override void AutorangeDone(bool done)
		{
		}

		/// <summary>
		/// Returns the time remaining of the measurement, weather screen correction settling time remaining or the warming up time.
		/// </summary>
		/// <returns>Remaining time.</returns>
		protected override TimeSpan TimeRemaining()
		{
			// A negative span here makes the time-remaining output Undefined in the windscreen
			// thread.
			return TimeSpan.MinValue;
		}

		/// <summary>
		/// Thread used for detection of wind screen being attached/detached to/from 4189.
		/// </summary>
		protected override void WindScreenAutoDetectThread()
		{
			// Polls every 3 warning periods normally. After a declined or suspended correction it
			// waits 30 periods before asking again.
			int lowWaitFactor = 3;
			int highWaitFactor = 30;
			int waitFactor = lowWaitFactor;
			int waitPeriodMs = WarningPeriodMs;
			
			WindScreenCorrection 
				newCorrectionTop = WindScreenCorrection.NoCorrection, 
				newCorrectionRear = WindScreenCorrection.NoCorrection;
			
			IParameter timeRemaining = outputParameters["TimeRemaining"];
			timeRemaining.Undefined = true;

			bool environMentSupportingWindscreenDetectionFunctionality = true;

			States lastState = States.Halted;

			switch(model.InstrumentType)
			{
				case InstrumentTypes.Type2250:
				case InstrumentTypes.Type2270:
					environMentSupportingWindscreenDetectionFunctionality = true;
					break;
				case InstrumentTypes.TypeUnknown:
					environMentSupportingWindscreenDetectionFunctionality = false;
					break;
				// Instrument types not listed keep detection enabled.
				default:
					break;
			}

			if(environMentSupportingWindscreenDetectionFunctionality == false)
			{
				setupParameters["WindScreenAutoDetect"].Value = WindScreenAutoDetect.Off;
				setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value = WindScreenAutoDetect.Off;
			}

			while(windScreenAutoDetectRunning == true)
			{
				for(int i = 0; i < waitFactor; i++)
				{
					Thread.Sleep(waitPeriodMs);

					// Stepwise update of time remaining...
					//
					TimeSpan remaining = TimeRemaining();
					if(remaining.TotalSeconds < 0d)
					{
						timeRemaining.Undefined = true;
					}
					else
					{
						timeRemaining.ValueTimeSpan = remaining;
					}
				
					// The running flag is checked after each period, so stopping takes at most one
					// period.
					if(windScreenAutoDetectRunning == false)
					{
						return;
					}
				}
				waitFactor = lowWaitFactor;
				
				Enter();

                bool envelopeCalibrationActive = calibration.CalibrationActive;
                
				bool correctionNeededTop = false;
				bool correctionNeededRear = false;
				try
				{
					if(environMentSupportingWindscreenDetectionFunctionality == true)
					{
						// The windscreen is checked only when stopped or in Init. Otherwise the
						// correction flags stay false.
						if(stateMachine.CurrentState == States.Halted || stateMachine.CurrentState == States.Stopped)
						{
							CheckWindScreen(out newCorrectionTop, out correctionNeededTop,
								out newCorrectionRear, out correctionNeededRear);
						}
						if(envelopeCalibrationActive == false)
						{
							if(correctionNeededTop || correctionNeededRear)
							{
								if(WindscreenSuspendUpdate == true)
								{
									waitFactor = highWaitFactor;
								}
								else
								{
									// The lock is released around the user dialog and retaken
									// before continuing. This keeps Enter/Leave balanced for the
									// final Leave.
									Leave();
									if(ConfirmWindScreenCorrection() == true)
									{
										model.SetupParameters["WindScreenCorrection"].Value = newCorrectionTop;
										model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value = newCorrectionRear;
									}
									else
									{
										waitFactor = highWaitFactor;
									}
									Enter();
								}
							}
						}
					}

                    if (envelopeCalibrationActive == false)
                    {
						// TransducerCCLDPowered is called without the lock held, and the lock is
						// retaken before the state is read.
						Leave();
						bool cclErrorVerifyReset = TransducerCCLDPowered();
						Enter();
						if (cclErrorVerifyReset == true)
						{
							if(stateMachine.CurrentState == States.Running) 
							{
								// lastState makes the CCLD warning appear once per move into
								// Measuring or into a stopped state, and not while the start timer
								// runs.
								if(lastState != States.Running)
								{
									if(frontend.GetCCLError == true && model.Timers.TimerStart == false)
									{
                                        model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
									}
									lastState = States.Running;
								}
							}
							else if(stateMachine.CurrentState == States.Halted || stateMachine.CurrentState == States.Stopped)
							{
								if(lastState != States.Halted)
								{
									if(frontend.GetCCLError == true && model.Timers.TimerStart == false)
									{
                                        model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
									}
									lastState = States.Halted;
								}
							}
						}
					}
				}
				finally
				{
					// Matches the Enter taken after the sleep loop. The inner Leave/Enter pairs
					// leave one level held at this point.
					Leave();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance can't store.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance can't store; otherwise, <c>false</c>.
		/// </value>
		public override bool CantStore
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets the name of the display buffers cpu instantaneous load.
		/// </summary>
		/// <value>The cpu instantaneous load.</value>
		public override float DisplayBufferCpuInstantaneousLoad
		{
			get 
			{
				// Reports 0 until both display buffers exist.
				if(slowDisplayBuffer == null || fastDisplayBuffer == null)
				{
					return 0;
				}
				else
				{
					return slowDisplayBuffer.CpuInstantaneousLoad + fastDisplayBuffer.CpuInstantaneousLoad;
				}
			}
		}

		/// <summary>
		/// Gets the name of the sound cpu instantaneous load.
		/// </summary>
		/// <value>The cpu instantaneous load.</value>
		public override float SoundCpuInstantaneousLoad
		{
			get 
			{ 
				return 0;
			}
		}

		/// <summary>
		/// Gets the name of the frontend cpu instantaneous load
		/// </summary>
		/// <value>The cpu instantaneous load.</value>
		public override float FrontendCpuInstantaneousLoad
		{
			get 
			{
				return frontend.CpuInstantaneousLoad;
			}
		}

		/// <summary>
		/// Get the name of the frontend
		/// </summary>
		/// <value>The name of the frontend</value>
		public override string FrontendName
		{
			get 
			{
				return frontend.Name;
			}
		}

		/// <summary>
		/// Gets weather measurement has stored data.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if has stored data otherwise, <c>false</c>.
		/// </value>
		public override bool HasStored
		{
			get 
			{
				return false;
			}
		}
        
        /// <summary>
        /// Signal to drive the test signal XLR connectors.
        /// </summary>
        /// <remarks>
        /// Not supported by this measurement machine; always false.
        /// </remarks>
        public override bool TestSignal
        {
            get 
            {
				return false;
            }
            set 
            {
            }
        }
		#region FrontendCallbacks

        /// <summary>
        /// Callback method to execute requests by low-level
        /// </summary>
        /// <param name="commandType">Command to execute</param>
        /// <param name="data">Data relevant for command.</param>
        protected override void frontend_ExecuteCommand(CommandType commandType, object data)
        {
            // This callback is used to pass a change of state from the frontend, e.g. triggering of
            // auto start, measurement done etc.
            Monitor.Enter(this);
            try
            {
				 // The watchdog is optional. Calibration gets every command except None.
				 if(watchdog != null)
				{
					 watchdog.CommandHandler(commandType, data);
				 }
                if (commandType != CommandType.None)
                {
                    calibration.CommandHandler(commandType, data);
                }
				// Zero ticks means the clock has not been set yet, so all time-of-day handling and
				// the clock advance are skipped.
				if (currentTime.Ticks != 0)
				{
					TimeSpan summerTimeCorrection = SummerTimeCorrection();
					TimeSpan ts = currentTime.TimeOfDay + summerTimeCorrection;
					// The summer-time hour can push the time of day past midnight, so it wraps.
					// Example: 23:30 plus 1 h gives 00:30.
					if (ts >= new TimeSpan(24, 0, 0)) ts -= new TimeSpan(24, 0, 0);
					if (setupInfo.cicTimes != null)
					{
						for (int i = 0; i < setupInfo.cicTimes.Length; i++)
						{
							// Only an exact match starts the CIC block, so a tick must land
							// exactly on a configured time.
							if (ts == setupInfo.cicTimes[i])
							{
								if (eventData.Running == false) cicData.Start();
								break;
							}
						}
					}
					if (eventData.SetupAllowed == true && setupInfo.noEventLevels > 0)
					{
						// Event levels are searched from the last entry down for the latest
						// hourFrom not after now. Before the first hourFrom, the last level still
						// applies from the previous day. Example: with levels at 07:00, 19:00 and
						// 23:00, 03:00 selects the 23:00 level.
						if (ts < setupInfo.eventLevels[0].hourFrom)
						{
							ApplyEventSetup(setupInfo.noEventLevels - 1);
						}
						else
						{
							for (int i = setupInfo.noEventLevels - 1; i >= 0; i--)
							{
								if (ts >= setupInfo.eventLevels[i].hourFrom)
								{
									ApplyEventSetup(i);
									break;
								}
							}
						}
					}
					// A pending setup waits until both the one-minute and the one-hour blocks
					// allow it. Only then are the blocks reset and the setup applied.
					if (this.newSetup == true && oneMinuteData.SetupAllowed && oneHourData.SetupAllowed)
					{
						oneMinuteData.Reset(1);
						eventData.Running = false;
						variableMinuteData.Reset();
						nmtSoundRecordingBlock.Disable();
						newSetup = false;
						DebugPrint.Trace(String.Format("New setup allowed. Measurement Machine time: {0:yyyy-MM-dd HH:mm:ss}", CurrentTime), false);
						ThreadApplySetup();
					}
				}

				// BZ-4612 at power-on, these functions should not be in use before the
				// Streamer has been initialized and setup - hence we prevent calls to these
				// maintenance functions, until the Streamer is ready - and then let the commandtype of StreamingOn
				// king the calls off.
				// M1062 - 8.5 - Parameter race condition 
				//  - same issue could take place during shutdown.... 
				if (this.m_StreamerManager != null || commandType != CommandType.Compute)
				{
					// Compute ticks reach these blocks only once the streamer manager
					// exists. All other commands always reach them.
					cicData.CommandHandler(commandType, data);
					timeSynchronization.CommandHandler(commandType, data);
					oneMinuteData.CommandHandler(commandType, data);
					variableMinuteData.CommandHandler(commandType, data);
					oneHourData.CommandHandler(commandType, data);
					eventData.CommandHandler(commandType, data);
					continuousSoundRecordingControl.CommandHandler(commandType, data);
					nmtSoundRecordingBlock.CommandHandler(commandType, data);
					weatherData.CommandHandler(commandType, data);
					alarmData.CommandHandler(commandType, data);
				}
				nmtLeqAverager.CommandHandler(commandType, data);
				nmtMax.CommandHandler(commandType, data);
                fastDisplayBuffer.CommandHandler(commandType, data);
                slowDisplayBuffer.CommandHandler(commandType, data);
				weatherUpdate.CommandHandler(commandType, data);
				// The cast to Timers is reached only for Compute commands.
				if (currentTime.Ticks != 0 && commandType == CommandType.Compute && (FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
				{
					// The measurement data time is published only on whole seconds and only while
					// no measurement is busy.
					if (MeasurementBusy == false && currentTime.Millisecond == 0)
					{
						IParameter measurementDataTimeParam = outputParameters["MeasurementDataTime"];
						if (measurementDataTimeParam != null)
						{
							measurementDataTimeParam.Value = new DateTimeZone(currentTime);
						}
					}
					// The clock is advanced after the data time is written, so MeasurementDataTime
					// carries the time before this tick.
					currentTime = currentTime.AddMilliseconds(WarningPeriodMs / samplesPerSecond);
					setupData.SetupAvailable = false;
				}
            }
            finally
            {
                Monitor.Exit(this);
            }
            
        }
		#endregion

		private TimeSpan SummerTimeCorrection()
		{
			// No correction unless both summer-time limits are set.
			if (setupInfo.summerTimeFrom.Ticks != 0 && setupInfo.summerTimeTo.Ticks != 0)
			{
				if (setupInfo.summerTimeFrom < setupInfo.summerTimeTo)
				{
					// The window opens one hour before summerTimeFrom.
					if (currentTime >= setupInfo.summerTimeFrom - new TimeSpan(1, 0, 0) && currentTime <= setupInfo.summerTimeTo)
					{
						return new TimeSpan(1, 0, 0);
					}
				}
				else
				{
					// A "from" after the "to" means the window wraps around the year end, so
					// either side of it qualifies.
					if (currentTime >= setupInfo.summerTimeFrom - new TimeSpan(1, 0, 0) || currentTime <= setupInfo.summerTimeTo)
					{
						return new TimeSpan(1, 0, 0);
					}
				}
			}
			return new TimeSpan(0, 0, 0);
		}

		public void CICDone()
		{
			oneHourData.Reset(3);
			variableMinuteData.Reset();
			continuousSoundRecordingControl.Reset();
		}
        #endregion
	}
}
