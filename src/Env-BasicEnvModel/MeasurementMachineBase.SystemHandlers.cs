/*
 * Reacts to changes of the machine's system and output parameters by copying new values into the
 * frontend settings, the sound recording block, persistent calibration data and output units, and
 * tears the machine down on disposal. Most change handlers cast the sender to IParameter, return
 * when that fails, and then act on eventArgs.Part, where Value and often Synchronized are handled
 * alike. Some before-change handlers ask ConfirmChange and then either run ActionsBeforeChange or
 * set Fail; for TimeZone this pairs with ActionsAfterChange once the change is done. Dispose stops
 * worker threads, takes the critical section, unhooks parameter and frontend handlers, disposes
 * owned blocks and commands, then releases the lock. The public machine operations Enter the same
 * lock and Leave it in finally blocks.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	using System;
	using System.Collections.Generic;
	using Application;
	using Platform.Utility;
	using Platform.Utility.Win32;
	using Hardware = Hardware;
	using Win32Synchronisation = Platform.Utility.Win32.Synchronisation;

	public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
	{
		#region Event handlers

		/// <summary>
		/// Stores the new last-calibration date and derives the next one: 12 months later when
		/// CalibrationInterval is Months12, and 24 months later for any other interval. The
		/// accredited reminder date is set two months before that next date, and the reminder is
		/// switched on. For example, with a non-12-month interval the next date is two years after
		/// the calibration, and the reminder falls 22 months after it.
		/// </summary>
		protected virtual void LastCalibrationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					DateTime lastCalibration = param.ValueDateTime;
					model.PersistentData.TransducerDatabase.CalibrationSetup.LastCalibration = lastCalibration;
					if ((CalibrationInterval)outputParameters["CalibrationInterval"].Value == CalibrationInterval.Months12)
					{
						lastCalibration = lastCalibration.AddMonths(12);
					}
					else
					{
						lastCalibration = lastCalibration.AddMonths(2 * 12);
					}
					outputParameters["NextCalibration"].Value = lastCalibration;
					model.PersistentData.TransducerDatabase.CalibrationSetup.NextAccreditedCalibrationDateTime = lastCalibration.AddMonths(-2);
					model.PersistentData.TransducerDatabase.CalibrationSetup.AccreditedReminder = AutomaticCalibrationReminder.On;
					break;
			}
		}

		/// <summary>
		/// Copies only a changed value into the persistent CalibrationSetup.NextCalibration; every
		/// other part of the change is ignored.
		/// </summary>
		protected virtual void NextCalibrationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					model.PersistentData.TransducerDatabase.CalibrationSetup.NextCalibration = param.ValueDateTime;
					break;
			}
		}

		/// <summary>
		/// On a value change it keeps the flag in isViewFinderModeON and forwards it to the
		/// recording block. Only when the mode is turned off and LimitedRecordingTime is defined is
		/// the recording limit refreshed.
		/// </summary>
		protected virtual void ViewFinderModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					isViewFinderModeON = param.ValueBoolean;
					if (soundRecordingBlock != null)
						soundRecordingBlock.ViewFinderMode = param.ValueBoolean;
					// With LimitedRecordingTime On, the limit is MaximumRecordingTime truncated to
					// whole seconds, so 2 min 30.9 s gives 150. Off sets 0. Turning the mode on,
					// or leaving LimitedRecordingTime undefined, keeps the current limit.
					if (!isViewFinderModeON && !setupParameters["LimitedRecordingTime"].Undefined)
						if (LimitedRecordingTimeType.On == (LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value)
						{
							param = setupParameters["MaximumRecordingTime"];
							if (soundRecordingBlock != null)
								soundRecordingBlock.MaximumRecordingSeconds = (int)param.ValueTimeSpan.TotalSeconds;
						}
						else
						{
							if (soundRecordingBlock != null)
								soundRecordingBlock.MaximumRecordingSeconds = 0;
						}
					break;
				// Any part other than Value turns view finder mode off in the recording block but
				// leaves isViewFinderModeON unchanged.
				default:
					if (soundRecordingBlock != null)
						soundRecordingBlock.ViewFinderMode = false;
					break;
			}
		}

		/// <summary>
		/// Only a value change is passed on, straight to the frontend NoiseGeneratorOn setting.
		/// </summary>
		protected virtual void NoiseGeneratorAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					frontend.Settings.NoiseGeneratorOn = param.ValueBoolean;
					break;
			}
		}

		/// <summary>
		/// Empty, so a HeadphoneOutput change is never vetoed here; a derived class can override
		/// it.
		/// </summary>
		protected virtual void HeadphoneOutputBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
		}

		/// <summary>
		/// A bits-per-sample value change needs a Setup confirmation. If it is granted,
		/// ActionsBeforeChange runs before the value is applied; otherwise Fail is set on the event
		/// args. Other parts pass through untouched.
		/// </summary>
		protected virtual void SoundBitsPerSampleBeforeChangeHandler(object sender,
				ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
						ActionsBeforeChange();
					else
						eventArgs.Fail = true;
					break;
			}
		}

		/// <summary>
		/// Follows the same confirmation rule as SoundBitsPerSampleBeforeChangeHandler.
		/// </summary>
		protected virtual void SoundRecordingChannelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
						ActionsBeforeChange();
					else
						eventArgs.Fail = true;
					break;
			}
		}

		/// <summary>
		/// Empty; no check is made before an AGC change.
		/// </summary>
		protected virtual void HeadphoneAutomaticGainControlBeforeChangeHandler(object sender,
				ParameterBeforeChangeEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Empty; no check is made before an uncompressed gain change.
		/// </summary>
		protected virtual void HeadphoneOutputUncompressedGainBeforeChangeHandler(object sender,
				ParameterBeforeChangeEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Empty; no check is made before a compressed gain change.
		/// </summary>
		protected virtual void HeadphoneOutputCompressedGainBeforeChangeHandler(object sender,
				ParameterBeforeChangeEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Empty; no check is made before an annotation gain change.
		/// </summary>
		protected virtual void HeadphoneOutputGainAnnotationBeforeChangeHandler(object sender,
				ParameterBeforeChangeEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Follows the same confirmation rule. The ActionsBeforeChange run here is followed by
		/// ActionsAfterChange in TimeZone_AfterChange once the value or a synchronisation arrives.
		/// </summary>
		private void TimeZone_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
						ActionsBeforeChange();
					else
						eventArgs.Fail = true;
					break;
			}
		}

		/// <summary>
		/// Value and Synchronized both push the choice to the frontend, but only when
		/// measurementsSupported is set. Input is sent as InputAWeighted and every other type is
		/// sent as is; Undefined changes nothing.
		/// </summary>
		protected virtual void HeadphoneOutputAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (measurementsSupported)
					{
						if ((HeadphoneOutputType)param.Value == HeadphoneOutputType.Input)
						{
							frontend.Settings.HeadphoneOutput = HeadphoneOutputType.InputAWeighted;
						}
						else
						{
							frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)param.Value;
						}
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// With AGC On, the HeadphoneCompressedGain system value goes to the AGC gain setting; with
		/// AGC Off, HeadphoneGainInput goes to the plain input gain. Each branch writes only its
		/// own gain field.
		/// </summary>
		protected virtual void HeadphoneAutomaticGainControlAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (measurementsSupported)
					{
						if ((AutomaticGainControlType)param.Value == AutomaticGainControlType.On)
						{
							frontend.Settings.HeadphoneAGC = true;
							frontend.Settings.HeadphoneOutputInputGainAGC = systemParameters["HeadphoneCompressedGain"].ValueSingle;
						}
						else
						{
							frontend.Settings.HeadphoneAGC = false;
							frontend.Settings.HeadphoneOutputInputGain = systemParameters["HeadphoneGainInput"].ValueSingle;
						}
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Sends the uncompressed gain to the frontend's plain input gain, only when measurements
		/// are supported.
		/// </summary>
		protected virtual void HeadphoneOutputUncompressedGainAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (measurementsSupported)
					{
						frontend.Settings.HeadphoneOutputInputGain = param.ValueSingle;
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Sends the compressed gain to the frontend's AGC input gain, only when measurements are
		/// supported.
		/// </summary>
		protected virtual void HeadphoneOutputCompressedGainAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (measurementsSupported)
					{
						frontend.Settings.HeadphoneOutputInputGainAGC = param.ValueSingle;
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Sends the annotation gain to the frontend, only when measurements are supported.
		/// </summary>
		protected virtual void HeadphoneOutputGainAnnotationAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (measurementsSupported)
					{
						frontend.Settings.HeadphoneOutputAnnotationGain = param.ValueSingle;
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Sets the output unit of every output parameter whose name starts with WindSpeed: SI
		/// gives metres per second, and any other PhysicalUnit gives miles per hour. Outputs with
		/// other names keep their units.
		/// </summary>
		protected virtual void VelocityUnitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (!measurementsSupported)
						break;
					if ((PhysicalUnit)param.Value == PhysicalUnit.SI)
					{
						foreach (IParameter value in outputParameters)
						{
							if (value.Name.StartsWith("WindSpeed"))
								value.UnitOutput = ModelUnits.UnitmPers;
						}
					}
					else
					{
						foreach (IParameter value in outputParameters)
						{
							if (value.Name.StartsWith("WindSpeed"))
								value.UnitOutput = ModelUnits.UnitmilesPerh;
						}
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Uses the VelocityUnit pattern for outputs named TemperatureAverage…: Celsius for SI and
		/// Fahrenheit otherwise.
		/// </summary>
		protected virtual void TemperatureUnitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (!measurementsSupported)
						break;
					if ((PhysicalUnit)param.Value == PhysicalUnit.SI)
					{
						foreach (IParameter value in outputParameters)
						{
							if (value.Name.StartsWith("TemperatureAverage"))
								value.UnitOutput = ModelUnits.UnitCelsius;
						}
					}
					else
					{
						foreach (IParameter value in outputParameters)
						{
							if (value.Name.StartsWith("TemperatureAverage"))
								value.UnitOutput = ModelUnits.UnitFahrenheit;
						}
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Uses the same pattern for outputs named RainGaugeAverage…: millimetres for SI and inches
		/// otherwise.
		/// </summary>
		protected virtual void LengthUnitAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					if (!measurementsSupported)
						break;
					if ((PhysicalUnit)param.Value == PhysicalUnit.SI)
					{
						foreach (IParameter value in outputParameters)
						{
							if (value.Name.StartsWith("RainGaugeAverage"))
								value.UnitOutput = ModelUnits.UnitMilliMeter;
						}
					}
					else
					{
						foreach (IParameter value in outputParameters)
						{
							if (value.Name.StartsWith("RainGaugeAverage"))
								value.UnitOutput = ModelUnits.Unitin;
						}
					}
					break;
				case ParameterChange.Undefined:
					break;
			}
		}

		/// <summary>
		/// Value and Synchronized run ActionsAfterChange and then SetupParameterChanged(false). An
		/// Undefined change skips ActionsAfterChange and only calls SetupParameterChanged(false).
		/// </summary>
		protected virtual void TimeZone_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
			if (param == null)
				return;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Synchronized:
					ActionsAfterChange();
					SetupParameterChanged(false);
					break;
				case ParameterChange.Undefined:
					SetupParameterChanged(false);
					break;
			}
		}

		/// <summary>
		/// Part is tested as a bit mask, so any Part with the Value bit set triggers the refresh.
		/// The weightings come from the frontend when measurements are supported and from the setup
		/// parameters otherwise. They are reapplied to both slow and fast measurement outputs
		/// before PostProcessing.GetSetPercentiles runs on the model.
		/// </summary>
		protected virtual void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			if (((int)eventArgs.Part & (int)ParameterChange.Value) != 0)
			{
				BroadBandFreqWeight broadBandWeight;
				FreqWeight peakWeight;
				if (measurementsSupported)
				{
					broadBandWeight = frontend.Settings.BroadBandFreqWeight;
					peakWeight = frontend.Settings.PeakFreqWeight;
				}
				else
				{
					broadBandWeight = (BroadBandFreqWeight)setupParameters["BroadBandFreqWeight"].Value;
					peakWeight = (FreqWeight)model.SetupParameters["PeakFreqWeight"].Value;
				}
				DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandWeight);
				DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandWeight);
				DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakWeight);
				DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakWeight);
				PostProcessing.GetSetPercentiles(model);
			}
		}

		/// <summary>
		/// Ignores commandType and data. It compares frontend.Busy with the last value seen and
		/// writes it to the home page only when it differs, so repeated commands with an unchanged
		/// state leave the page alone.
		/// </summary>
		protected void frontendBusy_ExecuteCommand(CommandType commandType, object data)
		{
			//Prehandled command must be check of HomeWrapper currecnt state because FrontEnd can be busy before sslm_read_measurement_data is proccessed. Then HomeWrapper could be stucked in busy state.
			if (lastFrontendBusy != frontend.Busy)
			{
				HomepageWrapper.Homepage.Busy = frontend.Busy;
				lastFrontendBusy = frontend.Busy;
			}
		}

		#endregion

        #region Disconnection of SystemParameter event handlers

        /// <summary>
        /// Each handler is removed by building a new delegate for the same method on this instance,
        /// which .NET delegate equality matches to the one added. The base and Ch2 variants of
        /// MicrophonePart and TransducerId share one handler pair, so each parameter is unhooked
        /// separately.
        /// </summary>
        protected virtual void DisconnectSystemParameterEventHandlers()
        {
            systemParameters["UILanguage"].AfterChange -=
                new ParameterEventHandler(UILanguageParam_AfterChange);
            systemParameters["UILanguage"].BeforeChange -= new ParameterBeforeChangeEventHandler(UILanguageBeforeChangeHandler);
            systemParameters["HeadphoneOutput"].AfterChange -= new ParameterEventHandler(HeadphoneOutputAfterChangeHandler);
            systemParameters["HeadphoneOutput"].BeforeChange -= new ParameterBeforeChangeEventHandler(HeadphoneOutputBeforeChangeHandler);
            systemParameters["HeadphoneAutomaticGainControl"].AfterChange -= new ParameterEventHandler(HeadphoneAutomaticGainControlAfterChangeHandler);
            systemParameters["HeadphoneAutomaticGainControl"].BeforeChange -= new ParameterBeforeChangeEventHandler(HeadphoneAutomaticGainControlBeforeChangeHandler);
            systemParameters["HeadphoneUncompressedGain"].AfterChange -= new ParameterEventHandler(HeadphoneOutputUncompressedGainAfterChangeHandler);
            systemParameters["HeadphoneUncompressedGain"].BeforeChange -= new ParameterBeforeChangeEventHandler(HeadphoneOutputUncompressedGainBeforeChangeHandler);
            systemParameters["HeadphoneCompressedGain"].AfterChange -= new ParameterEventHandler(HeadphoneOutputCompressedGainAfterChangeHandler);
            systemParameters["HeadphoneCompressedGain"].BeforeChange -= new ParameterBeforeChangeEventHandler(HeadphoneOutputCompressedGainBeforeChangeHandler);
            systemParameters["HeadphoneGainAnnotation"].AfterChange -= new ParameterEventHandler(HeadphoneOutputGainAnnotationAfterChangeHandler);
            systemParameters["HeadphoneGainAnnotation"].BeforeChange -= new ParameterBeforeChangeEventHandler(HeadphoneOutputGainAnnotationBeforeChangeHandler);
            systemParameters["VelocityUnit"].AfterChange -= new ParameterEventHandler(VelocityUnitAfterChangeHandler);
            systemParameters["TemperatureUnit"].AfterChange -= new ParameterEventHandler(TemperatureUnitAfterChangeHandler);
            systemParameters["LengthUnit"].AfterChange -= new ParameterEventHandler(LengthUnitAfterChangeHandler);
            systemParameters["CalibrationState"].AfterChange -= new ParameterEventHandler(CalibrationStateAfterChangeHandler);
            systemParameters["MicrophonePart"].AfterChange -= new ParameterEventHandler(MicrophonePartAfterChangeHandler);
            systemParameters["MicrophonePart"].BeforeChange -= new ParameterBeforeChangeEventHandler(MicrophonePartBeforeChangeHandler);
            systemParameters["MicrophonePart" +
                    Model.ChannelName(Hardware.TChannels.Ch2)].AfterChange -=
                    new ParameterEventHandler(MicrophonePartAfterChangeHandler);
            systemParameters["MicrophonePart" +
                    Model.ChannelName(Hardware.TChannels.Ch2)].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(MicrophonePartBeforeChangeHandler);
            systemParameters["Loopback"].AfterChange -= new ParameterEventHandler(LoopbackAfterChangeHandler);
            systemParameters["Loopback"].BeforeChange -= new ParameterBeforeChangeEventHandler(LoopbackBeforeChangeHandler);
            systemParameters["GeneratorAmplitude"].AfterChange -= new ParameterEventHandler(GeneratorAmplitudeAfterChangeHandler);
            systemParameters["GeneratorAmplitude"].BeforeChange -= new ParameterBeforeChangeEventHandler(GeneratorAmplitudeBeforeChangeHandler);
            systemParameters["GeneratorFrequency"].AfterChange -= new ParameterEventHandler(GeneratorFrequencyAfterChangeHandler);
            systemParameters["GeneratorFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(GeneratorFrequencyBeforeChangeHandler);
            systemParameters["TimeZone"].AfterChange -= new ParameterEventHandler(TimeZone_AfterChange);
            systemParameters["TimeZone"].BeforeChange -= new ParameterBeforeChangeEventHandler(TimeZone_BeforeChange);
            systemParameters["TransducerChanged"].AfterChange -= new ParameterEventHandler(TransducerChangedAfterChangeHandler);
            systemParameters["TransducerChanged"].BeforeChange -= new ParameterBeforeChangeEventHandler(TransducerChangedBeforeChangeHandler);
            systemParameters["TransducerId"].AfterChange -= new ParameterEventHandler(TransducerIdAfterChangeHandler);
            systemParameters["TransducerId"].BeforeChange -= new ParameterBeforeChangeEventHandler(TransducerIdBeforeChangeHandler);
            systemParameters["TransducerId" +
                    Model.ChannelName(Hardware.TChannels.Ch2)].AfterChange -=
                    new ParameterEventHandler(TransducerIdAfterChangeHandler);
            systemParameters["TransducerId" +
                    Model.ChannelName(Hardware.TChannels.Ch2)].BeforeChange -=
                    new ParameterBeforeChangeEventHandler(TransducerIdBeforeChangeHandler);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// On the finalizer path, Dispose(false) skips all managed cleanup and only marks the
        /// object disposed.
        /// </summary>
        ~MeasurementMachineBase()
		{
			Dispose(false);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Clears physicalUnitChanged and suppresses finalization before the managed cleanup in
		/// Dispose(true).
		/// </summary>
		public virtual void Dispose()
		{
			physicalUnitChanged = false;
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// The disposed flag turns second and later calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (dailyAlarm != null)
					{
						dailyAlarm.Dispose();
						dailyAlarm = null;
					}
					if (measStateAlarm != null)
					{
						measStateAlarm.Dispose();
						measStateAlarm = null;
					}

					// Stop the WindScreen auto detect thread
					windScreenAutoDetectRunning = false;
					// Join blocks Dispose until the thread has ended, so every worker thread here
					// is gone before the lock is taken and handlers are unhooked.
					if (windScreenAutoDetectThread != null)
					{
						windScreenAutoDetectThread.Join();
						windScreenAutoDetectThread = null;
					}

					// Stop the serial port GPS thread
					serialPortGpsThreadRunning = false;
					if (serialPortGpsThread != null)
					{
						serialPortGpsThread.Join();
						serialPortGpsThread = null;
					}

					// Stop the serial port weather thread
					serialPortWeatherThreadRunning = false;
					if (serialPortWeatherThread != null)
					{
						serialPortWeatherThread.Join();
						serialPortWeatherThread = null;
					}

					// Stop the utility board thread
					utilityBoardThreadRunning = false;
					if (utilityBoardThread != null)
					{
						utilityBoardThread.Join();
						utilityBoardThread = null;
					}
					// The utility board detect thread is stopped by signalling the stop entry of
					// utilityBoardHandles rather than through a flag, and is then joined.
					Win32Synchronisation.SetEvent(utilityBoardHandles[(int)UtilityBoardEventIndexes.UtilityBoardEventIndexStop]);
					if (utilityBoardDetectThread != null)
					{
						utilityBoardDetectThread.Join();
						utilityBoardDetectThread = null;
					}

					// Stop the trigger input thread
					if (triggerInputThread != null)
					{
						// The trigger input thread is stopped through StartStopTriggerInput(false)
						// rather than joined here.
						StartStopTriggerInput(false);
					}

					// Lets have locked critical section to make sure that dispose is OK
					if (criticalSection != null)
						Enter();

					// Disconnect SystemParameter event handlers
					DisconnectSystemParameterEventHandlers();

					// Disconnect SetupParameter event handlers
					DisconnectSetupParameterEventHandlers();

					// Disconnect SoundRecordingParameter event handlers
					DisconnectSoundRecordingParameterEventHandlers();

					// Disconnect TriggerInputParameter event handlers
					DisconnectTriggerInputParameterEventHandlers();

					// The frontend delegates are removed only when measurementsSupported is set,
					// and frontend is nulled afterwards.
					if (measurementsSupported)
					{
						// Unregister the frontend delegate
						frontend.ExecuteCommand -= frontendBusy_ExecuteCommand;
						frontend.ExecuteCommand -= frontend_ExecuteCommand;
						frontend.PresetTimeAllowed -= PresetTimeAllowed;
						frontend.PresetTimeReached -= PresetTimeReached;
						frontend.BufferOverrun -= bufferOverrunInFrontend;
						frontend = null;
					}

					// Dispose AutoStarter
					if (autoStarter != null)
					{
						autoStarter.Dispose();
						autoStarter = null;
					}

					// Dispose NcalibrationBlock
					if (calibration != null)
					{
						calibration.Dispose();
						calibration = null;
					}

                    if (statistics != null)
                    {
                        statistics.Dispose();
                        statistics = null;
                    }

					// Dispose commands
					if (model.Commands != null && model.Commands.Count > 0)
					{
						// Commands is enumerated as DictionaryEntry items, and entries whose Value
						// is not a BasicEnvModelCommand are skipped. This still runs while the
						// lock is held.
						System.Collections.IEnumerator myEnumerator = model.Commands.GetEnumerator();
						while (myEnumerator.MoveNext())
						{
							BasicEnvModelCommand command = ((System.Collections.DictionaryEntry)myEnumerator.Current).Value as BasicEnvModelCommand;
							if (command != null)
								command.Dispose();
						}
					}

					// Release the lock
					if (criticalSection != null)
					{
						// The lock is released only after handlers are unhooked and the owned
						// blocks and commands are disposed; criticalSection is then nulled.
						Leave();
						criticalSection = null;
					}

					if (stateEvent != null)
					{
						stateEvent.Close();
						stateEvent = null;
					}
				}
				// Set on both paths, including the finalizer path that does no cleanup.
				disposed = true;
			}
		}

		#endregion

		#region IMeasurementMachine

		/// <summary>
		/// Preload is true only when the template type name is exactly SI. The transducer is looked
		/// up by id and handed to the database delete together with that flag.
		/// </summary>
		public void DeleteTransducer(string transducerId)
		{
			// The finally block releases the lock even if the delete throws.
			Enter();
			try
			{
				bool preload = false;
				if (model.TemplateModel.TemplateTypeName == "SI")
				{
					preload = true;
				}

				model.PersistentData.TransducerDatabase.DeleteTransducer(
					model.PersistentData.TransducerDatabase.GetTransducerById(transducerId),
					preload);
			}
			finally
			{
				Leave();
			}

		}

		/// <summary>
		/// Matron switch method
		/// </summary>
		public void MatronSwitch()
		{
			// Each call flips the current frontend MatronSwitch setting.
			frontend.Settings.MatronSwitch = !frontend.Settings.MatronSwitch;
		}

		/// <summary>
		/// Does nothing while calibration is active; the return inside try still leaves the lock
		/// through finally. In AllEvents mode each call flips eventButtonOn, so SoundRecording gets
		/// true on one call and false on the next.
		/// </summary>
		public virtual void Event()
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
					return;
				if (measurementsSupported)
					SoundRecordingOnImageCapture();
				if (actualRecordingMode == SoundRecordingMode.AllEvents)
				{
					eventButtonOn = !eventButtonOn;
					SoundRecording(SoundRecordingMode.AllEvents, eventButtonOn);
				}
			}
			finally
			{
				Leave();
			}
		}

		/// <summary>
		/// Empty; a derived class can override it.
		/// </summary>
		public virtual void LightEvent()
		{
		}

		/// <summary>
		/// Passes the voltage level to ImageEvent sound recording only when that mode is active and
		/// the trigger source is VoltageLevel. During calibration nothing happens.
		/// </summary>
		public virtual void EventVoltageLevel(bool level)
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
					return;
				InstrumentTypes instrumentType = model.InstrumentType;
				if (actualRecordingMode == SoundRecordingMode.ImageEvent &&
					triggerInputSource == TriggerInputType.VoltageLevel)
					SoundRecording(SoundRecordingMode.ImageEvent, level);
			}
			finally
			{
				Leave();
			}
		}

		/// <summary>
		/// voltageLevelEvent is set whatever TryEnter returns; its result is only handed back to
		/// TryLeave.
		/// </summary>
		public virtual void ResetVoltageLevelEvent()
		{
			bool lockFlag = TryEnter();
			voltageLevelEvent = true;
			TryLeave(lockFlag);
		}

		#endregion
	}
}
