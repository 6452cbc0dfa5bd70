/*
 * Reacts to changes of the channel-selection, per-channel input and extended-low-frequency
 * parameters by updating other model parameters and, when measurementsSupported is set, the
 * frontend settings. The channel-selection handler detaches the per-channel before/after-change
 * handlers, narrows the allowed values of TransducerChannelUsed, enables or disables per-channel
 * parameters, and reattaches handlers only for the channels in use. It then forces a refresh of
 * dependent parameters by raising AlwaysUpdate, reassigning current values, calling a derived hook
 * and clearing AlwaysUpdate again. All three handlers share the Init flag and the
 * ActionsAfterChange and SetupParameterChanged calls, and each offers an empty or overridable
 * virtual hook for subclasses.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region MeasurementMachineBase
	public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
	{
		#region "Event handlers"..
		/// <summary>
		/// Handles changes of the channel-selection parameter: Value and LocalName changes rebuild
		/// the whole channel setup, while Text changes only mark the setup as changed.
		/// </summary>
		protected virtual void ChannelUsedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter p = sender as IParameter;
			// Any other change part, or a sender that is not an IParameter, is ignored before
			// anything is detached.
			if (p == null || ((eventArgs.Part != ParameterChange.Value) && (eventArgs.Part != ParameterChange.Text) && (eventArgs.Part != ParameterChange.LocalName)))
				return;

			// Detach every per-channel handler on both channels first, so the loop further down
			// can attach them again for only the channels in use. Without this, each change would
			// add one more subscription and handlers would fire several times. A text change
			// leaves the handlers attached, since it does not reach that loop.
			for (int i = 0; i < 2 && eventArgs.Part != ParameterChange.Text; i++)
			{
				string channel = Model.ChannelName((TChannels)i);
				systemParameters["MicrophonePart" + channel].AfterChange -= new ParameterEventHandler(MicrophonePartAfterChangeHandler);
				systemParameters["MicrophonePart" + channel].BeforeChange -= new ParameterBeforeChangeEventHandler(MicrophonePartBeforeChangeHandler);
				systemParameters["TransducerId" + channel].AfterChange -= new ParameterEventHandler(TransducerIdAfterChangeHandler);
				systemParameters["TransducerId" + channel].BeforeChange -= new ParameterBeforeChangeEventHandler(TransducerIdBeforeChangeHandler);
				setupParameters["Sensitivity" + channel].AfterChange -= new ParameterEventHandler(SensitivityAfterChangeHandler);
				setupParameters["Sensitivity" + channel].BeforeChange -= new ParameterBeforeChangeEventHandler(SensitivityBeforeChangeHandler);
				setupParameters["SoundField" + channel].AfterChange -= new ParameterEventHandler(SoundFieldAfterChangeHandler);
				setupParameters["SoundField" + channel].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundFieldBeforeChangeHandler);
				setupParameters["WindScreenCorrection" + channel].AfterChange -= new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
				setupParameters["WindScreenCorrection" + channel].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
				setupParameters["WindScreenAutoDetect" + channel].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectAfterChangeHandler);
				setupParameters["WindScreenAutoDetect" + channel].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenAutoDetectBeforeChangeHandler);
			}

			// The new selection is read before the switch. It is only used on the Value and
			// LocalName path.
			ChannelUsed channelUsed = (ChannelUsed)p.Value;
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.LocalName:
					// The previous Init value is saved and put back near the end instead of being
					// set to false. That way a call made during an outer initialisation leaves
					// Init true afterwards.
					bool oldInit = Init;
					Init = true;
					IParameter channelUsedParameter = model.SystemParameters["TransducerChannelUsed"];
					// The allowed values of TransducerChannelUsed are the explicit list in the
					// first element of its value domain. The cast throws if that element is not
					// such a list.
					IValueDomainExplicitList channelUsedValueDomainExplicitList = (IValueDomainExplicitList)channelUsedParameter.ValueDomain.Elements[0];
					object[] channelUsedValueDomainExplicitListValues = null;
					// Marks which channels, by loop index 0 and 1, get their handlers reattached
					// and their parameters refreshed in the loops below.
					bool[] isCombined = new bool[] { false, false };
					// Holds the high-pass filter across the stacking changes. In each case it is
					// read first and written back last, so the earlier filter value survives the
					// StackChannel and Stacked assignments.
					THpfFrequency highPassFilter;
					switch (channelUsed)
					{
						case ChannelUsed.Channel1:
							// On a Type2270 both channels stay selectable. Other instruments offer
							// only the chosen channel, so choosing Channel2 there leaves the list
							// as {Channel2}.
							if (model.InstrumentType == InstrumentTypes.Type2270)
							{
								channelUsedValueDomainExplicitListValues = new object[2] { ChannelUsed.Channel1, ChannelUsed.Channel2 };
							}
							else
							{
								channelUsedValueDomainExplicitListValues = new object[1] { ChannelUsed.Channel1 };
							}
							// Channel 1 alone: the unsuffixed input, transducer, sound field and
							// wind screen parameters are enabled and their Ch2-suffixed
							// counterparts are disabled.
							isCombined[0] = true;
							model.SetupParameters["SoundRecordingChannel"].Value = ChannelUsed.Channel1;
							model.SetupParameters["Input"].Enabled = true;
							model.SystemParameters["TransducerId"].Enabled = true;
							model.SetupParameters["SoundField"].Enabled = true;
							model.SetupParameters["WindScreenAutoDetect"].Enabled = true;
							model.SetupParameters["WindScreenCorrection"].Enabled = true;
							model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
							model.SystemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
							model.SetupParameters["SoundField" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
							model.SetupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
							model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Enabled = false;

							// Frontend settings are touched only when measurements are supported;
							// the parameter changes above apply either way.
							if (measurementsSupported)
							{
								highPassFilter = frontend.Settings.HighPassFilter;
								frontend.Settings.StackChannel = TChannels.Ch1;
								frontend.Settings.Stacked = true;
								frontend.Settings.HighPassFilter = highPassFilter;
							}
							// The calibration channel follows a single-channel selection. The
							// BothChannels case does not set it, so it keeps its previous value.
							model.OutputParameters["CalibrationChannel"].Value = ChannelUsed.Channel1;
							break;
						case ChannelUsed.Channel2:
							if (model.InstrumentType == InstrumentTypes.Type2270)
							{
								channelUsedValueDomainExplicitListValues = new object[2] { ChannelUsed.Channel1, ChannelUsed.Channel2 };
							}
							else
							{
								channelUsedValueDomainExplicitListValues = new object[1] { ChannelUsed.Channel2 };
							}
							// Channel 2 alone mirrors the Channel1 case: the unsuffixed parameters
							// are disabled and the Ch2-suffixed ones enabled.
							isCombined[1] = true;
							model.SetupParameters["SoundRecordingChannel"].Value = ChannelUsed.Channel2;
							model.SetupParameters["Input"].Enabled = false;
							model.SystemParameters["TransducerId"].Enabled = false;
							model.SetupParameters["SoundField"].Enabled = false;
							model.SetupParameters["WindScreenAutoDetect"].Enabled = false;
							model.SetupParameters["WindScreenCorrection"].Enabled = false;
							model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SystemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SetupParameters["SoundField" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SetupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Enabled = true;

							if (measurementsSupported)
							{
								highPassFilter = frontend.Settings.HighPassFilter;
								frontend.Settings.StackChannel = TChannels.Ch2;
								frontend.Settings.Stacked = true;
								frontend.Settings.HighPassFilter = highPassFilter;
							}
							model.OutputParameters["CalibrationChannel"].Value = ChannelUsed.Channel2;
							break;
						// Both channels are always offered here, whatever the instrument type, and
						// both are marked for rewiring; the recording channel is set to Channel2.
						case ChannelUsed.BothChannels:
							channelUsedValueDomainExplicitListValues = new object[2] { ChannelUsed.Channel1, ChannelUsed.Channel2 };
							isCombined[0] = true;
							isCombined[1] = true;
							model.SetupParameters["SoundRecordingChannel"].Value = ChannelUsed.Channel2;
							model.SetupParameters["Input"].Enabled = true;
							model.SystemParameters["TransducerId"].Enabled = true;
							model.SetupParameters["SoundField"].Enabled = true;
							model.SetupParameters["WindScreenAutoDetect"].Enabled = true;
							model.SetupParameters["WindScreenCorrection"].Enabled = true;
							model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SystemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SetupParameters["SoundField" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SetupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Enabled = true;
							model.SetupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Enabled = true;

							if (measurementsSupported)
							{
								highPassFilter = frontend.Settings.HighPassFilter;
								// Stacking is turned off, then StackChannel is assigned Ch1 and
								// afterwards Ch2, so Ch2 is its final value before the filter is
								// restored.
								frontend.Settings.Stacked = false;
								frontend.Settings.StackChannel = TChannels.Ch1;
								frontend.Settings.StackChannel = TChannels.Ch2;
								frontend.Settings.HighPassFilter = highPassFilter;
							}
							break;
					}
					// For a selection outside the three cases, ListValues receives null and no
					// channel is marked, so no handlers are reattached.
					channelUsedValueDomainExplicitList.ListValues = channelUsedValueDomainExplicitListValues;
					// Localizes the parameter again after its allowed-values list has been
					// replaced.
					model.Localization.Localize(channelUsedParameter, channelUsedParameter.Name);
					for (int i = 0; i < 2; i++)
					{
						string chNo = Model.ChannelName((TChannels)i);
						// Only channels marked above get their handlers back. After the detach
						// loop, an unmarked channel has none of these handlers attached.
						if (isCombined[i])
						{
							string channel = Model.ChannelName((TChannels)i);
							systemParameters["MicrophonePart" + channel].AfterChange += new ParameterEventHandler(MicrophonePartAfterChangeHandler);
							systemParameters["MicrophonePart" + channel].BeforeChange += new ParameterBeforeChangeEventHandler(MicrophonePartBeforeChangeHandler);
							systemParameters["TransducerId" + channel].AfterChange += new ParameterEventHandler(TransducerIdAfterChangeHandler);
							systemParameters["TransducerId" + channel].BeforeChange += new ParameterBeforeChangeEventHandler(TransducerIdBeforeChangeHandler);
							setupParameters["Sensitivity" + channel].AfterChange += new ParameterEventHandler(SensitivityAfterChangeHandler);
							setupParameters["Sensitivity" + channel].BeforeChange += new ParameterBeforeChangeEventHandler(SensitivityBeforeChangeHandler);
							setupParameters["SoundField" + channel].AfterChange += new ParameterEventHandler(SoundFieldAfterChangeHandler);
							setupParameters["SoundField" + channel].BeforeChange += new ParameterBeforeChangeEventHandler(SoundFieldBeforeChangeHandler);
							setupParameters["WindScreenCorrection" + channel].AfterChange += new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
							setupParameters["WindScreenCorrection" + channel].BeforeChange += new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
							setupParameters["WindScreenAutoDetect" + channel].AfterChange += new ParameterEventHandler(WindScreenAutoDetectAfterChangeHandler);
							setupParameters["WindScreenAutoDetect" + channel].BeforeChange += new ParameterBeforeChangeEventHandler(WindScreenAutoDetectBeforeChangeHandler);

							// AlwaysUpdate is raised on the transducer and calibration parameters
							// of each used channel. It stays set through the value reassignments,
							// the transducer reset and the derived hook, and the second loop below
							// clears it.
							model.SystemParameters["TransducerFriendlyName" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerSerialNo" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerNominalSensitivity" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerSensitivityUnit" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerCapacitance" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerWeight" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerPreampSerialNo" + chNo].AlwaysUpdate = true;
							model.SystemParameters["TransducerDescription" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationTime" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationSensitivity" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationPreampSerialNo" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationUser" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationInput" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationType" + chNo].AlwaysUpdate = true;
							model.SystemParameters["IsCalibrated" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationCalibratorSerialNo" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationComment" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationDeviationFromInitial" + chNo].AlwaysUpdate = true;
							model.SystemParameters["CalibrationDeviationFromLast" + chNo].AlwaysUpdate = true;
							model.SetupParameters["Input" + chNo].AlwaysUpdate = true;
							// Assigning a parameter its own current value, with AlwaysUpdate set,
							// pushes the existing Input and MaxPeakRecordingLevel settings through
							// again under the new channel layout.
							model.SetupParameters["Input" + chNo].Value = model.SetupParameters["Input" + chNo].Value;
							model.SetupParameters["MaxPeakRecordingLevel" + chNo].AlwaysUpdate = true;
							model.SetupParameters["MaxPeakRecordingLevel" + chNo].Value = model.SetupParameters["MaxPeakRecordingLevel" + chNo].Value;

							if (measurementsSupported)
							{
								// Sets each used channel's transducer to the one it already has,
								// which reapplies it after the channel change.
								model.SetCurrentTransducer((TChannels)i, model.GetCurrentTransducer((TChannels)i));
							}
						}
					}

					// The same forced refresh is applied to three channel-independent settings.
					model.SetupParameters["BroadBandFreqWeight"].AlwaysUpdate = true;
					model.SetupParameters["BroadBandFreqWeight"].Value = model.SetupParameters["BroadBandFreqWeight"].Value;
					model.SetupParameters["PeakFreqWeight"].AlwaysUpdate = true;
					model.SetupParameters["PeakFreqWeight"].Value = model.SetupParameters["PeakFreqWeight"].Value;
					model.SetupParameters["ExtendedLowFrequency"].AlwaysUpdate = true;
					model.SetupParameters["ExtendedLowFrequency"].Value = model.SetupParameters["ExtendedLowFrequency"].Value;

					// The hook runs while Init is still true and AlwaysUpdate is still raised,
					// before anything is reset.
					ChannelUsedAfterChangeHandlerDerived(channelUsed);
					for (int i = 0; i < 2; i++)
					{
						string chNo = Model.ChannelName((TChannels)i);
						if (isCombined[i])
						{
							model.SystemParameters["TransducerId" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerFriendlyName" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerSerialNo" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerNominalSensitivity" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerSensitivityUnit" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerCapacitance" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerWeight" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerPreampSerialNo" + chNo].AlwaysUpdate = false;
							model.SystemParameters["TransducerDescription" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationTime" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationSensitivity" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationPreampSerialNo" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationUser" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationInput" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationType" + chNo].AlwaysUpdate = false;
							model.SystemParameters["IsCalibrated" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationCalibratorSerialNo" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationComment" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationDeviationFromInitial" + chNo].AlwaysUpdate = false;
							model.SystemParameters["CalibrationDeviationFromLast" + chNo].AlwaysUpdate = false;
							model.SetupParameters["Input" + chNo].AlwaysUpdate = false;
							model.SetupParameters["MaxPeakRecordingLevel" + chNo].AlwaysUpdate = false;
						}
					}
					// Clears the flags raised on the shared settings above so that later
					// assignments behave normally again.
					model.SetupParameters["BroadBandFreqWeight"].AlwaysUpdate = false;
					model.SetupParameters["PeakFreqWeight"].AlwaysUpdate = false;
					model.SetupParameters["ExtendedLowFrequency"].AlwaysUpdate = false;

					SetGuiTransducerIcons();
					// Init is restored before ActionsAfterChange, so those actions run under the
					// caller's Init state.
					Init = oldInit;
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				// A text change does not touch the channel setup; it only marks the setup as
				// changed.
				case ParameterChange.Text:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Empty by default. It is called with the new selection after the refresh and before
		/// AlwaysUpdate is cleared.
		/// </summary>
		protected virtual void ChannelUsedAfterChangeHandlerDerived(ChannelUsed channelUsed)
		{

		}

		/// <summary>
		/// Handles changes of a per-channel Input parameter, taking the channel from the
		/// parameter's name.
		/// </summary>
		protected virtual void InputAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter p = sender as IParameter;
			if (p == null)
				return;

			TChannels channel = Model.GetChannel(p.Name);
			string channelNo = Model.ChannelName(channel);

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.LocalName:
					// For a channel that is not in use, only ActionsAfterChange runs. Init is not
					// touched and the setup is not marked as changed.
					if (!model.ValidChannelUsed(channel))
					{
						ActionsAfterChange();
						return;
					}

					model.UpdateCurrentTransducer(channel);

					bool oldInit = Init;
					Init = true;
					IParameter ccld = systemParameters["TransducerIsCCLDPowered" + channelNo];
					// If the CCLD-powered flag is undefined, the handler restores Init and returns
					// without calling ActionsAfterChange or SetupParameterChanged.
					if (ccld.Undefined)
					{
						Init = oldInit;
						return;
					}
					bool isCCLD = ccld.ValueBoolean;
					InputEnum inputValue = (InputEnum)p.Value;
					// GND is only an initial value; the InputSignal call below always overwrites
					// it.
					TInputSignal inputSignal = TInputSignal.GND;
					FamilyEnum tmpFamilyEnum = (FamilyEnum)systemParameters["TransducerFamily" + channelNo].Value;
					// The signal is derived from the selected input, the transducer family, the
					// CCLD flag and the channel, and is then handed to the overridable hook.
					inputSignal = InputSignal(inputValue, tmpFamilyEnum, isCCLD, channel);
					InputAfterChangeHandlerDerived(inputSignal, channel);

					if (measurementsSupported)
					{
						soundRecordingParamEnableDisable.Update();
					}
					Init = oldInit;
					// ActionsBeforeChange runs only when refCount is 0, and always before
					// ActionsAfterChange.
					if (refCount == 0)
					{
						ActionsBeforeChange();
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.Text:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Default behaviour: when measurements are supported, passes the derived signal and the
		/// current Input value for the channel to the frontend, then updates that channel's full
		/// scale.
		/// </summary>
		protected virtual void InputAfterChangeHandlerDerived(TInputSignal inputSignal, TChannels channel)
		{
			if (measurementsSupported)
			{
				string channelNo = Model.ChannelName(channel);
				frontend.Settings.SetInput(channel, inputSignal, (InputEnum)setupParameters["Input" + channelNo].Value);
				UpdateFullScale(channel);
			}
		}

		/// <summary>
		/// Maps the boolean parameter to a CPB bandwidth: true selects ExtendedLowThirdOctaves and
		/// false selects ThirdOctaves.
		/// </summary>
		protected virtual void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter p = sender as IParameter;
			if (p == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.LocalName:
					DSPCpbBandwidth dspCpbBandwidth;
					if (p.ValueBoolean)
						dspCpbBandwidth = DSPCpbBandwidth.ExtendedLowThirdOctaves;
					else
						dspCpbBandwidth = DSPCpbBandwidth.ThirdOctaves;
					if (measurementsSupported)
					{
						frontend.Settings.DSPProgram = dspCpbBandwidth;
					}
					// The hook receives the chosen bandwidth even when measurements are not
					// supported and the frontend was left unchanged.
					SetDspCpbBandwidth(dspCpbBandwidth);
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.Text:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Empty by default. It is called on every Value or LocalName change of the
		/// extended-low-frequency parameter.
		/// </summary>
		protected virtual void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
		{
		}
		#endregion
	}
	#endregion
}
