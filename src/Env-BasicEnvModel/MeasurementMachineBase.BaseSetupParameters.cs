/*
 * Sets up and tears down the machine's measurement setup and output parameters, all kept in the
 * shared setupParameters and outputParameters collections. DisconnectWindScreenParameters detaches
 * the wind screen handlers from both channels' correction and auto-detect parameters.
 * InitializeBaseSetupParameters writes starting values for the measurement state, feedback,
 * inputs, sensitivity, sound field, wind screen and aux output. Where measurementsSupported is
 * true, those values come from the frontend settings, and otherwise fixed defaults are used. The
 * instrument type of model decides whether the wind screen correction parameters are enabled and
 * whether the extended low frequency flag is set.
 */
using System;
using System.Diagnostics;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
	{
		#region Public methods
		/// <summary>
		/// Disconnect wind screen parameters
		/// </summary>
		public void DisconnectWindScreenParameters()
		{
			// Each key is a base name plus Model.ChannelName for the channel. Ch1 and Ch2 each
			// have 11 correction keys: Unknown and ten numbered ones. Removing with a new delegate
			// works because delegates for the same method on the same instance compare equal. If
			// that handler is not subscribed, the removal does nothing.
			setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4189" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4190" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4191" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4193" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection49520" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection495290" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4950" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4939" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4197" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4181" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			// These Ch2 keys repeat the Ch1 list above in the same order, so any key added to one
			// channel must be added to the other.
			setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4189" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4190" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4191" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4193" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection49520" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection495290" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4950" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4939" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4197" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4181" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);

			// The channel 1 parameter uses the bare name, and the Ch2 one adds the channel name,
			// as the Input, Sensitivity and SoundField keys do below. Both the BeforeChange and
			// AfterChange handlers are removed here.
			setupParameters["WindScreenCorrection"].AfterChange -= new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
			setupParameters["WindScreenCorrection"].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
			setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
			setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);

			// The auto-detect keys use the same ten numbers as the correction keys but have no
			// Unknown entry, so there are 10 per channel.
			setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);

			setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
		}

		/// <summary>
		/// Initializes the output parameter events.
		/// </summary>
		public virtual void InitializeOutputParameterEvents()
		{
		}
		#endregion

		#region Protected  Methods

		/// <summary>
		/// Base implementation for Initializing setup parameters.
		/// </summary>
		protected virtual void InitializeBaseSetupParameters()
		{
			// Starts as true and is set to false only for the 2250, 2250 Light and 2270 types. It
			// later controls whether the wind screen correction parameters are enabled, and which
			// auto-detect value is chosen.
			bool enabled = true;

			// A null model leaves enabled true here, and the second switch is skipped the same
			// way.
			if (this.model != null)
			{
				switch (this.model.InstrumentType)
				{
					case InstrumentTypes.Type2250:
					case InstrumentTypes.Type2250Light:
					case InstrumentTypes.Type2270:
						enabled = false;
						break;
						enabled = true;
						break;
				}
			}

			// The measurement state starts as Stopped and the feedback as NoFeedBack, and both
			// parameters have AlwaysUpdate set.
			outputParameters["MeasState"].Value = States.Stopped;
			outputParameters["MeasState"].AlwaysUpdate = true;

			outputParameters["FeedBack"].Value = FeedBack.NoFeedBack;
			outputParameters["FeedBack"].AlwaysUpdate = true;

			// These defaults remain in place when measurements are not supported, because GetInput
			// is never called. Only input is stored in a parameter, and signal receives the out
			// value but is not kept.
			InputEnum input = InputEnum.Unknown;
			TInputSignal signal = TInputSignal.GND;
			if (measurementsSupported)
			{
				frontend.Settings.GetInput(TChannels.Ch1, out signal, out input);
			}
			setupParameters["Input"].Value = input;
			if (measurementsSupported)
			{
				frontend.Settings.GetInput(TChannels.Ch2, out signal, out input);
			}
			// This reuses the same local variable. With support, GetInput for Ch2 overwrites the
			// Ch1 value first. Without support, Ch2 gets the same Unknown default as Ch1.
			setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value = input;

			// The flag ends up true only when the model is one of the three listed types and the
			// high-pass filter is Hz01. Without measurement support, the filter falls back to Hz5,
			// giving false. Every other instrument type, or a null model, also leaves it false.
			bool isThis3LEQ = false;
			if (model != null)
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2250:
				case InstrumentTypes.Type2250Light:
				case InstrumentTypes.Type2270:
					THpfFrequency hpfType = measurementsSupported ? frontend.Settings.HighPassFilter : THpfFrequency.Hz5;
					switch (hpfType)
					{
						case THpfFrequency.Hz01:
							isThis3LEQ = true;
							break;
						default:
							isThis3LEQ = false;
							break;
					}
					break;
			}
			setupParameters["ExtendedLowFrequency"].ValueBoolean = isThis3LEQ;

			// Both channels start at a fixed sensitivity of 0.05. This value is not read from the
			// frontend.
			setupParameters["Sensitivity"].ValueSingle = 0.05f;
			setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].ValueSingle = 0.05f;

			// When measurements are not supported, the sound field falls back to FreeField and the
			// wind screen correction falls back to NoCorrection, for each channel.
			setupParameters["SoundField"].Value = measurementsSupported ? frontend.Settings.GetSoundField(TChannels.Ch1) : SoundField.FreeField;
			setupParameters["SoundField" + Model.ChannelName(TChannels.Ch2)].Value = measurementsSupported ? frontend.Settings.GetSoundField(TChannels.Ch2) : SoundField.FreeField;
			setupParameters["WindScreenCorrection"].Value = measurementsSupported ? frontend.Settings.GetWindScreenCorrection(TChannels.Ch1) : WindScreenCorrection.NoCorrection;
			// For a 2250, 2250 Light or 2270, enabled is false, so both channels' correction
			// parameters are disabled while still holding the value read from the frontend.
			setupParameters["WindScreenCorrection"].Enabled = enabled;
			setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value = measurementsSupported ? frontend.Settings.GetWindScreenCorrection(TChannels.Ch2) : WindScreenCorrection.NoCorrection;
			setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Enabled = enabled;
			// Auto-detect is the inverse of enabled. For a 2270, enabled is false, so both
			// channels get On. For any other type, or a null model, they get Off.
			setupParameters["WindScreenAutoDetect"].Value = enabled ? WindScreenAutoDetect.Off : WindScreenAutoDetect.On;
			setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value = enabled ? WindScreenAutoDetect.Off : WindScreenAutoDetect.On;
			// The aux output starts as Input, with its gain and DC level set to 0 and both
			// disabled.
			setupParameters["AuxOutput"].Value = AUXOutputType.Input;
			setupParameters["AuxOutputGainInput"].Value = 0f;
			setupParameters["AuxOutputGainInput"].Enabled = false;
			setupParameters["AuxDCOutputLevel"].Value = 0f;
			setupParameters["AuxDCOutputLevel"].Enabled = false;

			// This is called last, after AuxOutput, AuxOutputGainInput and AuxDCOutputLevel have
			// been written, so it sees these starting values.
			AdjustAuxoutputSetupParameters();
		}

		#endregion
	}
}
