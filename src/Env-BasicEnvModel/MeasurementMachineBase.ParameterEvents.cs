/*
 * Registers change handlers on named entries of three parameter collections (outputParameters,
 * setupParameters, systemParameters) and seeds the system parameters from the frontend's settings.
 * InitializeBaseSetupParameterEvents, InitializeSystemParameterEvents and
 * InitializeSoundRecordingSetupParameterEvents only subscribe handlers. InitializeSystemParameters
 * instead writes values: some flow from frontend.Settings into parameters, and the headphone
 * values flow from parameters back into frontend.Settings. When measurementsSupported is false,
 * the model and frontend are not read and fixed fallbacks are used. None of these methods calls
 * another, so whoever calls them decides their order.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	using PU = PRIROLOR.Platform.Utility;
	using Channels = PRIROLOR.BasicEnv.Hardware.TChannels;
	using FamilyEnum = PRIROLOR.BasicEnv.Hardware.FamilyEnum;

	public abstract partial class MeasurementMachineBase : IMeasurementMachine, System.IDisposable
	{
		#region ... Setup parameter event handlers ...
		/// <summary>
		/// Attaches AfterChange handlers, and for most setup entries BeforeChange handlers, so that
		/// edits to each named parameter reach this class. Every line uses +=, so a second call
		/// adds each delegate again and every handler then runs twice per change. Any key added to
		/// the parameter collections gets no handling unless it is subscribed here or in a derived
		/// override.
		/// </summary>
		public virtual void InitializeBaseSetupParameterEvents()
		{
			//
			// output values event handlers
			//
			outputParameters["MeasurementMachine"].AfterChange += new PU.ParameterEventHandler(MeasurementMachineAfterChangeHandler);
			// The output parameters get AfterChange handlers only, so nothing in this class can
			// act on them before a change is applied.
			outputParameters["ViewFinderMode"].AfterChange += new PU.ParameterEventHandler(ViewFinderModeAfterChangeHandler);
			outputParameters["NoiseGenerator"].AfterChange += new PU.ParameterEventHandler(NoiseGeneratorAfterChangeHandler);

			// The four calibration-scheduling parameters each have their own handler. A change to
			// one is not routed to the others' handlers here, so any link between interval, next
			// and last calibration has to live inside the handlers.
			outputParameters["AutomaticCalibrationReminder"].AfterChange += new PU.ParameterEventHandler(AutomaticCalibrationReminderAfterChangeHandler);
			outputParameters["CalibrationInterval"].AfterChange += new PU.ParameterEventHandler(CalibrationIntervalAfterChangeHandler);
			outputParameters["NextCalibration"].AfterChange += new PU.ParameterEventHandler(NextCalibrationAfterChangeHandler);
			outputParameters["LastCalibration"].AfterChange += new PU.ParameterEventHandler(LastCalibrationAfterChangeHandler);

			//
			// setup values event handlers
			//
			setupParameters["Input"].AfterChange += new PU.ParameterEventHandler(InputAfterChangeHandler);
			// Input is subscribed twice: once under the bare key and once under the key with the
			// Ch2 channel name appended. Both keys use the same two handlers, so a change to
			// either handler affects both channels.
			setupParameters["Input"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(InputBeforeChangeHandler);
			setupParameters["Input" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(InputAfterChangeHandler);
			setupParameters["Input" + Model.ChannelName(Channels.Ch2)].BeforeChange += new PU.ParameterBeforeChangeEventHandler(InputBeforeChangeHandler);

			// Each setup entry from here on is subscribed in pairs: BeforeChange runs before the
			// new value is applied and AfterChange runs after it. Each parameter has its own
			// handler pair unless noted otherwise.
			setupParameters["ExtendedLowFrequency"].AfterChange += new PU.ParameterEventHandler(ExtendedLowFrequencyAfterChangeHandler);
			setupParameters["ExtendedLowFrequency"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(ExtendedLowFrequencyBeforeChangeHandler);

			setupParameters["Sensitivity"].AfterChange += new PU.ParameterEventHandler(SensitivityAfterChangeHandler);
			setupParameters["Sensitivity"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SensitivityBeforeChangeHandler);

			setupParameters["SoundField"].AfterChange += new PU.ParameterEventHandler(SoundFieldAfterChangeHandler);
			setupParameters["SoundField"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundFieldBeforeChangeHandler);

			// Like Input, wind screen correction has a bare key and a Ch2-suffixed key that share
			// one handler pair.
			setupParameters["WindScreenCorrection"].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
			setupParameters["WindScreenCorrection"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
			setupParameters["WindScreenCorrection" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
			setupParameters["WindScreenCorrection" + Model.ChannelName(Channels.Ch2)].BeforeChange += new PU.ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);

			// WindScreenAutoDetect is subscribed only under its bare key. No Ch2-suffixed variant
			// is registered here.
			setupParameters["WindScreenAutoDetect"].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectAfterChangeHandler);
			setupParameters["WindScreenAutoDetect"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(WindScreenAutoDetectBeforeChangeHandler);
			
			// The three auxiliary-output parameters each have a separate handler pair.
			setupParameters["AuxOutput"].AfterChange += new PU.ParameterEventHandler(AuxOutputAfterChangeHandler);
			setupParameters["AuxOutput"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(AuxOutputBeforeChangeHandler);

			setupParameters["AuxOutputGainInput"].AfterChange += new PU.ParameterEventHandler(AuxOutputGainInputAfterChangeHandler);
			setupParameters["AuxOutputGainInput"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(AuxOutputGainInputBeforeChangeHandler);

			setupParameters["AuxDCOutputLevel"].AfterChange += new PU.ParameterEventHandler(AuxDCOutputLevelAfterChangeHandler);
			setupParameters["AuxDCOutputLevel"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(AuxDCOutputLevelBeforeChangeHandler);

			// ChannelUsed has its own BeforeChange handler, which runs before the channel
			// selection takes effect.
			setupParameters["ChannelUsed"].AfterChange += new PU.ParameterEventHandler(ChannelUsedAfterChangeHandler);
			setupParameters["ChannelUsed"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(ChannelUsedBeforeChangeHandler);

			// All Wind Screens
			setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4189" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4190" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4191" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4193" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection49520" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection495290" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4950" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4939" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4197" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4181" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			// Second-channel copy of the same eleven suffixes, in the same order as the Ch1 block
			// above.
			setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4189" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4190" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4191" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4193" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection49520" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection495290" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4950" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4939" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4197" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4181" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);

			// AutoDectect Combobox
			setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(Channels.Ch1)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);

			// Ch2 copy of the ten auto-detect suffixes, matching the Ch1 block above entry for
			// entry.
			setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);

			// Setup Lock Mode
			setupParameters["SetupLockedMode"].AfterChange += new PU.ParameterEventHandler(SetupLockedModeAfterChangeHandler);
		}
		#endregion

		#region ... System parameters and Event handlers  ...
		/// <summary>
		/// Writes starting values into system parameters. Where hardware is available it reads them
		/// from the model and frontend; otherwise it uses literal fallbacks. It then pushes the
		/// stored headphone settings out to frontend.Settings. Every call resets PhysicalUnit to SI
		/// and CalibrationMode to false, whatever they held before.
		/// </summary>
		public virtual void InitializeSystemParameters()
		{
			// Set unconditionally, before the measurementsSupported check, so the unit is SI even
			// when no hardware is available.
			systemParameters["PhysicalUnit"].SetValue(PhysicalUnit.SI);
			if (measurementsSupported)
			{
				// Reads each channel's current transducer and casts its Family to FamilyEnum
				// before updating that channel's calibration units. Both channels are handled the
				// same way. The whole step is skipped when measurements are unsupported, so the
				// model is never queried in that case.
				UpdateUnitOfCalibrationParameters((FamilyEnum)model.GetCurrentTransducer(Channels.Ch1).Family, Channels.Ch1);
				UpdateUnitOfCalibrationParameters((FamilyEnum)model.GetCurrentTransducer(Channels.Ch2).Family, Channels.Ch2);
			}

			// Without hardware support, Loopback falls back to false instead of reading
			// frontend.Settings.
			systemParameters["Loopback"].ValueBoolean = measurementsSupported ? frontend.Settings.Loopback : false;

			// CalibrationMode has no frontend source and is cleared on every call.
			systemParameters["CalibrationMode"].ValueBoolean = false;

			// Fallbacks apply when measurementsSupported is false. For example, the generator
			// amplitude becomes 1.0f and the frequency (next line) becomes 1000.0f. When
			// measurements are supported, both values are copied from frontend.Settings.
			systemParameters["GeneratorAmplitude"].ValueSingle = measurementsSupported ? frontend.Settings.GeneratorAmplitude : 1.0f;
			systemParameters["GeneratorFrequency"].ValueSingle = measurementsSupported ? frontend.Settings.GeneratorFrequency : 1000.0f;

			// From here the direction reverses: parameter values are written into
			// frontend.Settings. That only happens when a frontend is in use.
			if (measurementsSupported)
			{
				// The stored parameter value is cast directly to HeadphoneOutputType, so it must
				// hold a value of that type.
				frontend.Settings.HeadphoneOutput = (Application.HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
				// Only the On value selects the AGC branch. Any other AutomaticGainControlType
				// value goes to the else branch.
				if ((Application.AutomaticGainControlType)(systemParameters["HeadphoneAutomaticGainControl"].Value) == Application.AutomaticGainControlType.On)
				{
					frontend.Settings.HeadphoneAGC = true;
					// In AGC mode the compressed gain is copied into HeadphoneOutputInputGainAGC.
					// The else branch instead copies HeadphoneGainInput into
					// HeadphoneOutputInputGain. Each call updates only the frontend field for the
					// active mode. HeadphoneUncompressedGain is not read in this method.
					frontend.Settings.HeadphoneOutputInputGainAGC = systemParameters["HeadphoneCompressedGain"].ValueSingle;
				}
				else
				{
					frontend.Settings.HeadphoneAGC = false;
					frontend.Settings.HeadphoneOutputInputGain = systemParameters["HeadphoneGainInput"].ValueSingle;
				}
				// The annotation gain is copied no matter which AGC branch ran.
				frontend.Settings.HeadphoneOutputAnnotationGain = systemParameters["HeadphoneGainAnnotation"].ValueSingle;
			}
		}

		/// <summary>
		/// Subscribes handlers to system parameters: language, loopback, generator, calibration
		/// state, transducer, headphone, units and time zone. As with the setup method, each call
		/// adds the delegates again.
		/// </summary>
		public virtual void InitializeSystemParameterEvents()
		{
			// UILanguage is fetched once into a local variable and then gets both handlers. Its
			// handler names follow a different pattern from the rest.
			PU.IParameter uiParameter = systemParameters["UILanguage"];
			uiParameter.AfterChange += new PU.ParameterEventHandler(UILanguageParam_AfterChange);
			uiParameter.BeforeChange += new PU.ParameterBeforeChangeEventHandler(UILanguageBeforeChangeHandler);

			// Loopback and the two generator parameters below are the same entries
			// InitializeSystemParameters fills from frontend.Settings. Here they gain handler
			// pairs.
			systemParameters["Loopback"].AfterChange += new PU.ParameterEventHandler(LoopbackAfterChangeHandler);
			systemParameters["Loopback"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(LoopbackBeforeChangeHandler);

			systemParameters["GeneratorAmplitude"].AfterChange += new PU.ParameterEventHandler(GeneratorAmplitudeAfterChangeHandler);
			systemParameters["GeneratorAmplitude"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(GeneratorAmplitudeBeforeChangeHandler);

			systemParameters["GeneratorFrequency"].AfterChange += new PU.ParameterEventHandler(GeneratorFrequencyAfterChangeHandler);
			systemParameters["GeneratorFrequency"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(GeneratorFrequencyBeforeChangeHandler);

			// CalibrationState has an AfterChange handler only and no BeforeChange check.
			// CalibrationMode, which InitializeSystemParameters resets, is not subscribed here at
			// all.
			systemParameters["CalibrationState"].AfterChange += new PU.ParameterEventHandler(CalibrationStateAfterChangeHandler);

			// TransducerChanged, TransducerId and MicrophonePart each get their own BeforeChange
			// and AfterChange pair.
			systemParameters["TransducerChanged"].AfterChange += new PU.ParameterEventHandler(TransducerChangedAfterChangeHandler);
			systemParameters["TransducerChanged"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(TransducerChangedBeforeChangeHandler);

			systemParameters["TransducerId"].AfterChange += new PU.ParameterEventHandler(TransducerIdAfterChangeHandler);
			systemParameters["TransducerId"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(TransducerIdBeforeChangeHandler);

			systemParameters["MicrophonePart"].AfterChange += new PU.ParameterEventHandler(MicrophonePartAfterChangeHandler);
			systemParameters["MicrophonePart"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(MicrophonePartBeforeChangeHandler);

			// These five headphone entries are the ones InitializeSystemParameters reads to
			// configure the frontend. Their handlers follow later edits.
			systemParameters["HeadphoneOutput"].AfterChange += new PU.ParameterEventHandler(HeadphoneOutputAfterChangeHandler);
			systemParameters["HeadphoneOutput"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(HeadphoneOutputBeforeChangeHandler);

			systemParameters["HeadphoneAutomaticGainControl"].AfterChange += new PU.ParameterEventHandler(HeadphoneAutomaticGainControlAfterChangeHandler);
			systemParameters["HeadphoneAutomaticGainControl"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(HeadphoneAutomaticGainControlBeforeChangeHandler);

			// HeadphoneCompressedGain maps to handlers named HeadphoneOutputCompressedGain..., so
			// the parameter keys and handler names do not match one to one.
			systemParameters["HeadphoneCompressedGain"].AfterChange += new PU.ParameterEventHandler(HeadphoneOutputCompressedGainAfterChangeHandler);
			systemParameters["HeadphoneCompressedGain"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(HeadphoneOutputCompressedGainBeforeChangeHandler);

			// HeadphoneUncompressedGain gets handlers here even though InitializeSystemParameters
			// does not read it.
			systemParameters["HeadphoneUncompressedGain"].AfterChange += new PU.ParameterEventHandler(HeadphoneOutputUncompressedGainAfterChangeHandler);
			systemParameters["HeadphoneUncompressedGain"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(HeadphoneOutputUncompressedGainBeforeChangeHandler);

			systemParameters["HeadphoneGainAnnotation"].AfterChange += new PU.ParameterEventHandler(HeadphoneOutputGainAnnotationAfterChangeHandler);
			systemParameters["HeadphoneGainAnnotation"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(HeadphoneOutputGainAnnotationBeforeChangeHandler);

			// The unit parameters for velocity, temperature and length have AfterChange handlers
			// only, so they cannot be intercepted before they change.
			systemParameters["VelocityUnit"].AfterChange += new PU.ParameterEventHandler(VelocityUnitAfterChangeHandler);

			systemParameters["TemperatureUnit"].AfterChange += new PU.ParameterEventHandler(TemperatureUnitAfterChangeHandler);

			systemParameters["LengthUnit"].AfterChange += new PU.ParameterEventHandler(LengthUnitAfterChangeHandler);
			// TimeZone uses underscore-style handler names but is wired the same way, with both
			// AfterChange and BeforeChange.
			systemParameters["TimeZone"].AfterChange += new PU.ParameterEventHandler(TimeZone_AfterChange);
			systemParameters["TimeZone"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(TimeZone_BeforeChange);
		}
		#endregion

		#region ... Sound Recording Setup parameter and Event handlers ...
		/// <summary>
		/// Protected and virtual, unlike the public initializers above, so derived classes can call
		/// or replace it. Subscribes the sound-recording setup parameters, each with a BeforeChange
		/// and AfterChange pair. A second call attaches every delegate again.
		/// </summary>
		protected virtual void InitializeSoundRecordingSetupParameterEvents()
		{
			setupParameters["SoundRecordingMode"].AfterChange += new PU.ParameterEventHandler(SoundRecordingAfterChangeHandler);
			setupParameters["SoundRecordingMode"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingBeforeChangeHandler);
			// Sample frequency handlers are separate from the recording-mode handlers above. A
			// change to one does not route through the other's handlers here.
			setupParameters["SoundSampleFrequency"].AfterChange += new PU.ParameterEventHandler(SoundRecordingSampleFrequencyAfterChangeHandler);
			setupParameters["SoundSampleFrequency"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingSampleFrequencyBeforeChangeHandler);

			setupParameters["MaxPeakRecordingLevel"].AfterChange += new PU.ParameterEventHandler(MaxPeakRecordingLevelAfterChangeHandler);
			setupParameters["MaxPeakRecordingLevel"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(MaxPeakRecordingLevelBeforeChangeHandler);
			// The Ch2-suffixed MaxPeakRecordingLevel key shares its handler pair with the bare
			// key, as with Input, so both channels arrive in the same handlers.
			setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(MaxPeakRecordingLevelAfterChangeHandler);
			setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(Channels.Ch2)].BeforeChange += new PU.ParameterBeforeChangeEventHandler(MaxPeakRecordingLevelBeforeChangeHandler);

			// The SoundRecordingAutomaticGainControl key maps to handlers named without the
			// SoundRecording prefix.
			setupParameters["SoundRecordingAutomaticGainControl"].AfterChange += new PU.ParameterEventHandler(AutomaticGainControlAfterChangeHandler);
			setupParameters["SoundRecordingAutomaticGainControl"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(AutomaticGainControlBeforeChangeHandler);

			setupParameters["SoundRecordingFrequencyWeighting"].AfterChange += new PU.ParameterEventHandler(SoundRecordingFrequencyWeightingAfterChangeHandler);
			setupParameters["SoundRecordingFrequencyWeighting"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingFrequencyWeightingBeforeChangeHandler);
			// The four recording-time limits (pre, post, minimum and maximum) each have a separate
			// handler pair.
			setupParameters["PreRecordingTime"].AfterChange += new PU.ParameterEventHandler(SoundRecordingPreRecordingTimeAfterChangeHandler);
			setupParameters["PreRecordingTime"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingPreRecordingTimeBeforeChangeHandler);
			setupParameters["PostRecordingTime"].AfterChange += new PU.ParameterEventHandler(SoundRecordingPostRecordingTimeAfterChangeHandler);
			setupParameters["PostRecordingTime"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingPostRecordingTimeBeforeChangeHandler);
			setupParameters["MinimumRecordingTime"].AfterChange += new PU.ParameterEventHandler(SoundRecordingMinimumRecordingTimeAfterChangeHandler);
			setupParameters["MinimumRecordingTime"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingMinimumRecordingTimeBeforeChangeHandler);
			setupParameters["MaximumRecordingTime"].AfterChange += new PU.ParameterEventHandler(SoundRecordingMaximumRecordingTimeAfterChangeHandler);
			setupParameters["MaximumRecordingTime"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingMaximumRecordingTimeBeforeChangeHandler);

			setupParameters["MaxInputLevel"].AfterChange += new PU.ParameterEventHandler(MaxInputLevelAfterChangeHandler);
			setupParameters["MaxInputLevel"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(MaxInputLevelBeforeChangeHandler);
			// MaxInputLevel is registered under both the bare and the Ch2-suffixed key with one
			// shared handler pair.
			setupParameters["MaxInputLevel" + Model.ChannelName(Channels.Ch2)].AfterChange += new PU.ParameterEventHandler(MaxInputLevelAfterChangeHandler);
			setupParameters["MaxInputLevel" + Model.ChannelName(Channels.Ch2)].BeforeChange += new PU.ParameterBeforeChangeEventHandler(MaxInputLevelBeforeChangeHandler);

			// LimitedRecordingTime has its own handler pair, separate from the four recording-time
			// limits above.
			setupParameters["LimitedRecordingTime"].AfterChange += new PU.ParameterEventHandler(SoundRecordingLimitedRecordingTimeAfterChangeHandler);
			setupParameters["LimitedRecordingTime"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingLimitedRecordingTimeBeforeChangeHandler);

			// Bits per sample, like sample frequency, gets its own BeforeChange and AfterChange
			// pair.
			setupParameters["SoundBitsPerSample"].AfterChange += new PU.ParameterEventHandler(SoundBitsPerSampleAfterChangeHandler);
			setupParameters["SoundBitsPerSample"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundBitsPerSampleBeforeChangeHandler);
			
			// SoundRecordingChannel is the last entry subscribed. It also has both a BeforeChange
			// and an AfterChange handler.
			setupParameters["SoundRecordingChannel"].AfterChange += new PU.ParameterEventHandler(SoundRecordingChannelAfterChangeHandler);
			setupParameters["SoundRecordingChannel"].BeforeChange += new PU.ParameterBeforeChangeEventHandler(SoundRecordingChannelBeforeChangeHandler);
		}
		#endregion
	}
}
