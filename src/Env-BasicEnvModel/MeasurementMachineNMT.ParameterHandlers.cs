using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using NMTStreamer;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Measure machine for NMT measurements.
	/// </summary>
	internal partial class MeasurementMachineNMT : MeasurementMachineBase, IDatasourceNotification, IStreamerNotification, IConnectionInfo
	{
		#region Event handlers

		/// <summary>
		/// AutomaticGainControl
		/// </summary>
		/// <remarks>Requirement: REQ2073</remarks>
		protected override void AutomaticGainControlAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{

			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					if (measurementsSupported)
					{
						if ((AutomaticGainControlType)parameter.Value == AutomaticGainControlType.On)
						{
							// Init is raised while the bit depth is reset so that the resulting
							// SoundBitsPerSample change runs under the Init flag; the previous
							// value is restored afterwards rather than cleared, so nested calls
							// keep their state.
							bool oldInit = Init;
							Init = true;
							frontend.Settings.SoundRecordingAGC = true;
							model.SetupParameters["SoundBitsPerSample"].Value =
								SoundBitsPerSample.Bits24;
							nmtSoundRecordingBlock.EnableBKChunk = false;
							//Remove 16Bit from the enabled bits
							soundRecordingParamEnableDisable.Update();
							Init = oldInit;
						}
						else // Off
						{
							frontend.Settings.SoundRecordingAGC = false;
							//Restore 16 bit if chosen before
							nmtSoundRecordingBlock.EnableBKChunk = true;
							soundRecordingParamEnableDisable.Update();
						}
					}

					// Perform actions after measurement setup change
					ActionsAfterChange();

					// Inform other parts of application instead of MeasurementMachine
					// of changed parameter
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Handles changes what concern the NMT sound recording.
		/// </summary>
		/// <remarks>Requirement: REQ9777</remarks>
		protected virtual void NMTSoundBitsPerSampleAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					if (measurementsSupported && nmtSoundRecordingBlock != null)
					{
						frontend.Settings.SoundBitsPerSample = (SoundBitsPerSample)parameter.Value;
						// If SoundBitsPerSample is set to 16 bit, Level recording range
						// will automatically be set to -60 ... +10dB
						if (frontend.Settings.SoundBitsPerSample == SoundBitsPerSample.Bits16)
						{
							PRIROLOR.BasicEnv.Hardware.TChannels channel =
								(PRIROLOR.BasicEnv.Hardware.TChannels)model.SetupParameters["SoundRecordingChannel"].Value;
							IParameter maxPeakRecording = model.SetupParameters["MaxPeakRecordingLevel" +
								Model.ChannelName(channel)];
							// -60 ... +10dB = index 0
							maxPeakRecording.Value = maxPeakRecording.List[0].Value;
						}
						soundRecordingParamEnableDisable.Update();
					}

					// Perform actions after measurement setup change
					ActionsAfterChange();

					// Inform other parts of application instead of MeasurementMachine
					// of changed parameter
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called before trying to change SoundBitsPerSample within NMT.
		/// </summary>
		/// <remarks>Requirement: REQ9777</remarks>
		protected virtual void NMTSoundBitsPerSampleBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					// When the user declines the confirmation, Fail cancels the assignment and
					// ActionsBeforeChange is not run.
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after changing the NMT Server name.
		/// </summary>
		protected virtual void ServerNameAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					IStreamerManager mngr = m_StreamerManager;
					if (mngr != null)
					{
						// Restart Streamer for changes to become effective
						if (mngr.StreamerIsRunning)
						{
							// The streamer is stopped before the new value is assigned and started
							// again afterwards; if it was not running, only the value is stored
							// and it stays stopped.
							mngr.StopStreamer();
							mngr.ServerName = parameter.ValueString;
							mngr.StartStreamer();
						}
						else
						{
							mngr.ServerName = parameter.ValueString;
						}
					}
					break;
				case ParameterChange.Undefined: // Not used
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after changing the NMT Server port number.
		/// </summary>
		protected virtual void PortNumberAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					IStreamerManager mngr = m_StreamerManager;
					if (mngr != null)
					{
						// Restart Streamer for changes to become effective
						if (mngr.StreamerIsRunning)
						{
							mngr.StopStreamer();
							mngr.Port = parameter.ValueInt32;
							mngr.StartStreamer();
						}
						else
						{
							mngr.Port = parameter.ValueInt32;
						}
					}
					break;
				case ParameterChange.Undefined: // Not used
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after changing the NMT Server instance name.
		/// </summary>
		protected virtual void InstanceNameAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					IStreamerManager mngr = m_StreamerManager;
					if (mngr != null)
					{
						// Restart Streamer for changes to become effective
						if (mngr.StreamerIsRunning)
						{
							mngr.StopStreamer();
							mngr.InstanceName = parameter.ValueString;
							mngr.StartStreamer();
						}
						else
						{
							mngr.InstanceName = parameter.ValueString;
						}
					}
					break;
				case ParameterChange.Undefined: // Not used
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after changing the Module's serial number.
		/// </summary>
		protected virtual void BKSerialNumberAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}
			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					// Unlike the other streamer handlers, programmatic assignments also reach the
					// streamer here, and the field is read each time rather than copied to a
					// local.
					if (this.m_StreamerManager != null)
					{
						// Restart Streamer for changes to become effective
						if (this.m_StreamerManager.StreamerIsRunning)
						{
							this.m_StreamerManager.StopStreamer();
							// The signed 64-bit value is reinterpreted as unsigned, so a negative
							// value becomes a very large serial number.
							this.m_StreamerManager.BKSerialNumber = (ulong)parameter.ValueInt64;
							this.m_StreamerManager.StartStreamer();
						}
						else
						{
							this.m_StreamerManager.BKSerialNumber = (ulong)parameter.ValueInt64;
						}
					}
					break;
				case ParameterChange.Undefined: // Not used
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after OnOff parameter change.
		/// </summary>
		protected virtual void AutoConnectAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
					// Defaulting the value only updates the status bit; the streamer itself
					// is only started or stopped on a value change.
					if ((NMTAutoConnect)parameter.Value == NMTAutoConnect.No)
					{
						outputParameters["NMTStatus"].ValueInt32 |= (int)NMTStatusBitMask.NMTConnDisabled;
					}
					else
					{
						outputParameters["NMTStatus"].ValueInt32 &= ~((int)NMTStatusBitMask.NMTConnDisabled);
					}
					break;
				case ParameterChange.Value:

					IStreamerManager mngr = m_StreamerManager;

					if ((NMTAutoConnect)parameter.Value == NMTAutoConnect.No)
					{
						if (mngr != null)
						{
							// Disable autoconnect mode for changes to become effective
							mngr.AutoConnect = false;
							if (mngr.StreamerIsRunning)
							{
								mngr.StopStreamer();
							}
						}
						// A "connecting" message would otherwise remain after disconnection, so it
						// is replaced with the ready text.
						if ((NMTServiceStates)outputParameters["ServiceState"].Value == NMTServiceStates.Init)
						{
							outputParameters["ServiceMessage"].ValueString =
								model.Localization.GetString("GUI.NMT.Service.Ready");
						}
						outputParameters["NMTStatus"].ValueInt32 |= (int)NMTStatusBitMask.NMTConnDisabled;
					}
					else
					{
						if (mngr != null)
						{
							// Enable autoconnect mode for changes to become effective
							mngr.AutoConnect = true;
							if (!mngr.StreamerIsRunning)
							{
								mngr.StartStreamer();
							}
						}
						outputParameters["NMTStatus"].ValueInt32 &= ~((int)NMTStatusBitMask.NMTConnDisabled);
					}
					break;
				case ParameterChange.Undefined: // Not used
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after NMT Datastore retention change.
		/// </summary>
		protected virtual void DatastoreRetentionAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					IStreamerManager mngr = m_StreamerManager;
					if (mngr != null)
					{
						// Retention is passed on in days
						mngr.DatastoreRetention = (uint)(parameter.ValueInt32 / (24 * 3600));
					}
					break;
				case ParameterChange.Undefined: // Not used
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Occurs when StopMode changes.
		/// </summary>
		protected virtual void StopModeAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					IParameter presetTimespan = setupParameters["PresetTimespan"];
					// Manual
					if ((StopMode)parameter.Value == StopMode.Manual)
					{
						presetTimespan.Enabled = false;
						presetTimespan.Active = false;
						// Propagate value to data consumers
						nmtLeqAverager.ManualStopMode = true;
						nmtMax.ManualStopMode = true;
					}
					else if ((StopMode)parameter.Value == StopMode.Preset)
					{
						// Auto
						presetTimespan.Enabled = true;
						presetTimespan.Active = true;

						// Propagate value to data consumers
						nmtLeqAverager.ManualStopMode = false;
						nmtMax.ManualStopMode = false;
					}
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterNotCriticalChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Occurs when PresetTimespan changes.
		/// </summary>
		protected virtual void PresetTimespanAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					// Propagate value to data consumers
					nmtLeqAverager.PresetTime = (int)parameter.ValueTimeSpan.TotalSeconds;
					nmtMax.PresetTime = (int)parameter.ValueTimeSpan.TotalSeconds;

					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					// A batched assignment escalates to SetupParameterChanged, while a single
					// assignment above only reports a non-critical change.
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Handles changes of the physical unit HW parameter.
		/// </summary>
		/// <remarks>Requirement: REQ 6151, 6152</remarks>
		protected virtual void PhysicalUnitAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					switch ((PhysicalUnit)parameter.Value)
					{
						case PhysicalUnit.SI:
							setupParameters["TemperatureHighLimit"].UnitOutput =
								ModelUnits.UnitCelsius;
							setupParameters["ModemTemperatureHighLimit"].UnitOutput =
								ModelUnits.UnitCelsius;
							break;
						case PhysicalUnit.USUK:
							setupParameters["TemperatureHighLimit"].UnitOutput =
								ModelUnits.UnitFahrenheit;
							setupParameters["ModemTemperatureHighLimit"].UnitOutput =
								ModelUnits.UnitFahrenheit;
							break;
					}
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after battery voltage limit is changed
		/// </summary>
		/// <remarks>Requirement: REQ 3140</remarks>
		protected virtual void BatteryLowLimitAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					//Update the alarm data internally
					alarmData.VoltageLimit = (float)parameter.ValueDouble;
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after temperature main unit temperature limit is changed
		/// </summary>
		/// <remarks>Requirement: REQ 3141</remarks>
		protected virtual void TemperatureHighLimitAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					//Update the alarm data internally
					alarmData.TemperatureLimit = (float)(parameter.ValueDouble - 273.15);
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after modem temperature limit is changed
		/// </summary>
		/// <remarks>Requirement: REQ 3123</remarks>
		protected virtual void ModemTemperatureHighLimitAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					//Update the alarm data internally
					alarmData.ModemTemperatureLimit = (float)(parameter.ValueDouble - 273.15);
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after temperature controlled modem power interval is changed
		/// </summary>
		/// <remarks>Requirement: REQ 3124</remarks>
		protected virtual void ModemPowerIntervalAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}
			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					//Update the alarm data internally
					alarmData.ModemPowerIntervalSec = parameter.ValueInt32;
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after limiting modem power due to high temperature is changed
		/// </summary>
		/// <remarks>Requirement: REQ 3125</remarks>
		protected virtual void TemperatureControlledModemPowerAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					//Update the alarm data internally
					alarmData.TemperatureControlledModemPower = (YesNo)parameter.Value;
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Called after forcing time controlled switching of modem power
		/// </summary>
		/// <remarks>Requirement: REQ 3126</remarks>
		protected virtual void TimeControlledModemPowerAfterChangeHandler(object sender,
			ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Defaulted:
				case ParameterChange.Value:
					//Update the alarm data internally
					alarmData.TimeControlledModemPower = (YesNo)parameter.Value;
					SetupParameterNotCriticalChanged(true);
					break;
				case ParameterChange.Undefined: // Not used
					SetupParameterChanged(true);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Invoked before changing setup CpbBandwidth when user assigned the value.
		/// </summary>
		protected virtual void CpbBandwidthBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Invoked before changing setup BroadBandFreqWeight when user assigned
		/// the value.
		/// </summary>
		protected virtual void BroadBandFreqWeightBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Invoked before changing setup PeakFreqWeight when user assigned the value.
		/// </summary>
		protected virtual void PeakFreqWeightBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Invoked before changing setup CpbFreqWeight when user assigned the value.
		/// </summary>
		protected virtual void CpbFreqWeightBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;

			if (parameter == null)
			{
				return;
			}

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.Setup))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Invoked before changing StopMode.
		/// </summary>
		protected virtual void StopModeBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
		}

		/// <summary>
		/// Invoked before changing PresetTimespan.
		/// </summary>
		protected virtual void PresetTimespanBeforeChangeHandler(object sender,
			ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
		}

		#endregion Event handlers

		#region Member functions

		/// <summary>
		/// Is it allowed to do zh0666 event?
		/// </summary>
		protected override bool DoZH0666Event
		{
			get
			{
				// Reset unsuported during config stop
				if (stateMachine.CurrentState == States.Paused || stateMachine.CurrentState == States.Stopped)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		/// <summary>
		/// Pause or continue measurement
		/// </summary>
		public override void PauseContinue()
		{
			if (traceParameterUsage.TraceInfo)
			{
				// The label is taken from the state before the transition: Running means this call
				// pauses.
				TraceOutputParameterUsage(stateMachine.CurrentState == States.Running ?
					"Pausing" : "Continuing");
			}
			if (stateMachine.CurrentState == States.Paused || stateMachine.CurrentState == States.Stopped)
			{
				// Only from config start do actions
				if (!this.lC.Valid())
				{
					return;
				}
				if (!SpeedTestResult())
				{
					return;
				}
				if (setupParamValidation.Validate() == false)
				{
					return;
				}
				// The hardware warnings are shown only for a fresh measurement with no elapsed
				// time, not when continuing one that already has data.
				if (slowDisplayBuffer.ElapsedTime == 0)
				{
					// Reset post processing control and classfication
					templateModel.PostProcessingResumeUpdate(false);
					if (HardwareCCLDIncompatible)
					{
						// Warn about incompatible CCLD hardware is selected
						model.QueryUser(model.Localization.GetString("GUI.CCLDRequireUpdate"),
							PopUpButtons.Ok, PopUpSeverity.Warning);
					}
					if (CCLDTransducerOnTopSocket())
					{
						PopUpAnswer answer = model.QueryUser(
						model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"),
						PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
						// Cancel aborts the start before Enter, leaving the state machine
						// untouched.
						if (answer == PopUpAnswer.Cancel)
						{
							return;
						}
					}
				}
				if (model.CurrentTemplate == null)
				{
					// If no current template selected, save automatically to
					// Default template ...
					// ... without reprocessing documentation!
					model.Commands["SaveTemplate"].Execute();
				}
			}

			// Enter and Leave enclose the transition, and every path after Enter must call Leave,
			// including the early return for active calibration.
			Enter();

			// Do not start measurement if calibration is on
			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			}

			// Set the internal state machine state
			// Pause and Continue transitions are valid from states
			// NMTState.Running or NMTState.Paused for NMT module
			stateMachine.DoTransition(NMTMeasurementStateMachine.StateTransitions.PauseContinue);
			Leave();

			// Start measurement data calculation machinery
			slowDisplayBuffer.SuspendUpdate = false;
		}

		/// <summary>
		/// Create measurement outputs.
		/// </summary>
		/// <param name="measurementsSupported">Measurements supported or not in module.</param>
		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			// Create measurement outputs
			slowMeasurementOutputs = NMTDisplayBuffer.CreateMeasurementOutputs(outputParameters,
				measurementsSupported).ToArray(typeof(MeasurementOutput)) as MeasurementOutput[];
			fastMeasurementOutputs = CPBFastDisplayBuffer.CreateMeasurementOutputs(outputParameters,
				measurementsSupported).ToArray(typeof(MeasurementOutput)) as MeasurementOutput[];
			// The buffers may not exist yet; the outputs are still kept in the fields.
			if (slowDisplayBuffer != null)
			{
				slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
			}
			if (fastDisplayBuffer != null)
			{
				fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
			}

			BroadBandFreqWeight broadband;
			FreqWeight peak;
			FreqWeight cpb;
			if (measurementsSupported)
			{
				broadband = frontend.Settings.BroadBandFreqWeight;
				peak = frontend.Settings.PeakFreqWeight;
				cpb = frontend.Settings.CpbFreqWeight;
			}
			else
			{
				// When measurements are not supported the frontend settings are not read and A
				// weighting is used throughout.
				broadband = BroadBandFreqWeight.AC;
				peak = FreqWeight.A;
				cpb = FreqWeight.A;
			}

			// Slow and fast outputs receive the same weightings so both displays agree.
			DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadband);
			DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peak);
			DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpb);

			DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadband);
			DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peak);
			DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpb);
		}

		#endregion Member functions
	}
}
