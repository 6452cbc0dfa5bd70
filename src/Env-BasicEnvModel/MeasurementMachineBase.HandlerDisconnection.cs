/*
 * Reacts to pulses on the ZH0666 input by toggling trigger-input sound recording, steps the
 * frequency selector through its list of values, removes the parameter change handlers, and
 * initializes the machine. EventZH0666 and ResetZH0666Event share the ZH0666On toggle and the LED
 * mirror of it, and both touch them under the class lock taken through Enter or TryEnter.
 * Initialize attaches handlers and sets values group by group, then starts the wind screen
 * detection thread and creates the alarm objects. The three Disconnect methods use -= to remove
 * handlers by parameter name, grouped by setup, sound recording and trigger input.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.StateMachine;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
	{
		#region Events
		/// <summary>
		/// Uses lock to ensure thread safetu.
		/// </summary>
		public virtual void EventZH0666()
		{
			// Enter takes the class lock and the finally block releases it, so the lock is freed
			// on both early returns and if SoundRecording throws.
			Enter();
			try
			{
				//check if a clock is sorted out: don't start if it is...
				if (calibration.CalibrationActive)
				{
					// While calibration is active the pulse is dropped without changing ZH0666On,
					// so the next pulse after calibration flips the state it had before
					// calibration.
					return;
				}

				//in the advanced profiler the clock at the back of the device is used as a pretrigger for recordings
				if ((model.InstrumentType == InstrumentTypes.TypeUnknown) && ((int)model.SlmGeneration < 4))
					return;	//recording of our generic profiler is started by this clock...! ZH0666 of the monitor clock is not in use for it...!

				// All three conditions must hold or the pulse is ignored. The earlier check has
				// already returned when the instrument type is unknown and SlmGeneration is below
				// 4, for example generation 3, while generation 4 gets to this test.
				if ((actualRecordingMode == SoundRecordingMode.TriggerInput)
					&& (triggerInputSource == TriggerInputType.ZH0666)
					&& (DoZH0666Event == true))
				{
					// Each accepted pulse flips the state: starting from false, the first pulse
					// gives true and the second gives false, and SoundRecording receives the new
					// value.
					ZH0666On = !ZH0666On;
					// SoundRecording is called with the lock still held, so all of its work runs
					// inside the lock.
					SoundRecording(SoundRecordingMode.TriggerInput, ZH0666On);

					// switch on matron with clock
					if (frontend.Settings.MatronEnable)
						frontend.Settings.MatronLed = ZH0666On;
				}
			}
			finally
			{
				// Releases the lock taken by Enter at the top of the method.
				Leave();
			}
		}

		/// <summary>
		/// Uses lock to ensure thread safetu.
		/// </summary>
		public virtual void ResetZH0666Event()
		{
			// The method runs its body whether or not the lock was obtained, and locked tells
			// TryLeave whether there is anything to release.
			bool locked = TryEnter();

			// Forcing the state to false means the next accepted EventZH0666 pulse sets it to
			// true. SoundRecording is not called here, so only the flag and the LED are reset.
			ZH0666On=false;

			// switch on matron with clock
			if (frontend.Settings.MatronEnable)
				frontend.Settings.MatronLed = ZH0666On;

			// Releases the lock only when TryEnter obtained it.
			TryLeave(locked);
		}

		/// <summary>
		/// Is used inside the event to see if the conditions are met to actually do an ZH0666 event (trigger reaction).
		/// This is for example not the case for the normal profiler without the Module type N105 or it's clock is not
		/// used as a hardware trigger.
		/// Derive in the higher application to control the use of this signal.		
		/// </summary>
		protected virtual bool DoZH0666Event
		{
			// The base class always allows the event. An override that returns false makes
			// EventZH0666 skip the toggle even when trigger-input recording is set to ZH0666.
			get { return true; }
		}

		/// <summary>
		/// Inserts a level marker in the log. No action needed.
		/// </summary>
		/// <param name="currentTime">The current time</param>
		public virtual void LevelMarker(DateTimeZone currentTime)
		{
		}

		/// <summary>
		/// Enables and disables level trigger events.
		/// </summary>
		public virtual bool LevelTrigger
		{
			// The property is write-only. Setting it writes the value into the
			// LevelTriggerEventsStatus system parameter, and there is no getter to read it back.
			set
			{
				systemParameters["LevelTriggerEventsStatus"].ValueBoolean = value;
			}
		}

		/// <summary>
		/// Moves FrequencySelector to the entry after the current one in its explicit value list.
		/// With the list {A,B,C} and B selected, the match at i=1 sets C. When C is selected
		/// nothing changes, and when the parameter is missing the method does nothing.
		/// </summary>
		public virtual void NextFrequency()
		{
			// A null result from the lookup means there is no selector, and the method returns
			// without doing anything.
			IParameter par = model.SetupParameters["FrequencySelector"];
			if (par != null)
			{
				// selected is read once before the loop, so writing par.Value inside the loop
				// cannot cause a second match and the value moves by only one step.
				string selected = par.ValueString;
				// Only the first element of the value domain is used. The cast throws
				// InvalidCastException if that element is not an explicit list.
				IValueDomainExplicitList domain = (IValueDomainExplicitList)par.ValueDomain.Elements[0];
				int nbrOfFrequencies = domain.ListValues.Length;
				// The last index is excluded from matching, so the last entry stays selected
				// instead of wrapping around to the first.
				for (int i = 0; i < nbrOfFrequencies; i++)
					if (selected == (string)domain.ListValues[i] && i != (nbrOfFrequencies - 1))
						par.Value = domain.ListValues[i + 1];
			}
		}

		/// <summary>
		/// Moves FrequencySelector to the entry before the current one. With the list {A,B,C} and B
		/// selected, it sets A. With A selected, the i != 0 test stops any change, so there is no
		/// wrap to C.
		/// </summary>
		public virtual void PreviousFrequency()
		{
			// A missing FrequencySelector parameter gives null, and the method does nothing.
			IParameter par = model.SetupParameters["FrequencySelector"];
			if (par != null)
			{
				// The selection is captured before the loop, so the value moves back by only one
				// step.
				string selected = par.ValueString;
				IValueDomainExplicitList domain = (IValueDomainExplicitList)par.ValueDomain.Elements[0];
				int nbrOfFrequencies = domain.ListValues.Length;
				// Index 0 is excluded, so the first entry stays selected.
				for (int i = 0; i < nbrOfFrequencies; i++)
					if (selected == (string)domain.ListValues[i] && i != 0)
						par.Value = domain.ListValues[i - 1];
			}
		}
		#endregion


		#region Public Methods
		/// <summary>
		/// Disconnects all setup parameters event handlers
		/// </summary>
		public virtual void DisconnectSetupParameterEventHandlers()
		{
			// Each -= builds a new delegate for the same method on this instance. Delegates
			// compare equal by target and method, so this removes the subscription made earlier.
			// Removing a handler that is not subscribed has no effect.
			outputParameters["MeasurementMachine"].AfterChange -= new ParameterEventHandler(MeasurementMachineAfterChangeHandler);
			outputParameters["ViewFinderMode"].AfterChange -= new ParameterEventHandler(ViewFinderModeAfterChangeHandler);
			outputParameters["NoiseGenerator"].AfterChange -= new ParameterEventHandler(NoiseGeneratorAfterChangeHandler);
			outputParameters["AutomaticCalibrationReminder"].AfterChange -= new ParameterEventHandler(AutomaticCalibrationReminderAfterChangeHandler);
			outputParameters["CalibrationInterval"].AfterChange -= new ParameterEventHandler(CalibrationIntervalAfterChangeHandler);
			outputParameters["NextCalibration"].AfterChange -= new ParameterEventHandler(NextCalibrationAfterChangeHandler);
			outputParameters["LastCalibration"].AfterChange -= new ParameterEventHandler(LastCalibrationAfterChangeHandler);
			// The base parameter and its channel-1 copy, whose name is the base name plus
			// Model.ChannelName(TChannels.Ch1), share the same before and after handlers, so both
			// copies must be detached.
			setupParameters["Input"].AfterChange -= new ParameterEventHandler(InputAfterChangeHandler);
			setupParameters["Input"].BeforeChange -= new ParameterBeforeChangeEventHandler(InputBeforeChangeHandler);
			setupParameters["Input" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(InputAfterChangeHandler);
			setupParameters["Input" + Model.ChannelName(TChannels.Ch1)].BeforeChange -= new ParameterBeforeChangeEventHandler(InputBeforeChangeHandler);
			setupParameters["ExtendedLowFrequency"].AfterChange -= new ParameterEventHandler(ExtendedLowFrequencyAfterChangeHandler);
			setupParameters["ExtendedLowFrequency"].BeforeChange -= new ParameterBeforeChangeEventHandler(ExtendedLowFrequencyBeforeChangeHandler);
			setupParameters["Sensitivity"].AfterChange -= new ParameterEventHandler(SensitivityAfterChangeHandler);
			setupParameters["Sensitivity"].BeforeChange -= new ParameterBeforeChangeEventHandler(SensitivityBeforeChangeHandler);
			setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(SensitivityAfterChangeHandler);
			setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch1)].BeforeChange -= new ParameterBeforeChangeEventHandler(SensitivityBeforeChangeHandler);
			setupParameters["SoundField"].AfterChange -= new ParameterEventHandler(SoundFieldAfterChangeHandler);
			setupParameters["SoundField"].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundFieldBeforeChangeHandler);
			setupParameters["SoundField" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(SoundFieldAfterChangeHandler);
			setupParameters["SoundField" + Model.ChannelName(TChannels.Ch1)].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundFieldBeforeChangeHandler);
			setupParameters["WindScreenCorrection"].AfterChange -= new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
			setupParameters["WindScreenCorrection"].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
			setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenCorrectionAfterChangeHandler);
			setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch1)].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenCorrectionBeforeChangeHandler);
			setupParameters["WindScreenAutoDetect"].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectAfterChangeHandler);
			setupParameters["WindScreenAutoDetect"].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenAutoDetectBeforeChangeHandler);
			setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch1)].AfterChange -= new ParameterEventHandler(WindScreenAutoDetectAfterChangeHandler);
			setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch1)].BeforeChange -= new ParameterBeforeChangeEventHandler(WindScreenAutoDetectBeforeChangeHandler);
			setupParameters["AuxOutput"].AfterChange -= new ParameterEventHandler(AuxOutputAfterChangeHandler);
			setupParameters["AuxOutput"].BeforeChange -= new ParameterBeforeChangeEventHandler(AuxOutputBeforeChangeHandler);
			setupParameters["AuxOutputGainInput"].AfterChange -= new ParameterEventHandler(AuxOutputGainInputAfterChangeHandler);
			setupParameters["AuxOutputGainInput"].BeforeChange -= new ParameterBeforeChangeEventHandler(AuxOutputGainInputBeforeChangeHandler);
			setupParameters["AuxDCOutputLevel"].AfterChange -= new ParameterEventHandler(AuxDCOutputLevelAfterChangeHandler);
			setupParameters["AuxDCOutputLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(AuxDCOutputLevelBeforeChangeHandler);
			setupParameters["ChannelUsed"].AfterChange -= new ParameterEventHandler(ChannelUsedAfterChangeHandler);
			setupParameters["ChannelUsed"].BeforeChange -= new ParameterBeforeChangeEventHandler(ChannelUsedBeforeChangeHandler);
			// All wind screen correction variants for channel 1 share the one
			// WindScreenCorrectionsAfterChangeHandler and only have an AfterChange handler.
			setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4189" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4190" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4191" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4193" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection49520" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection495290" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4950" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4939" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4197" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4181" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			// Each -= takes at most one matching entry off the invocation list. This second pass
			// over the same names removes one more subscription per parameter if one is still
			// attached, and otherwise does nothing.
			setupParameters["WindScreenCorrectionUnknown" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4189" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4190" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4191" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4193" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection49520" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection495290" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4950" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4939" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4197" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			setupParameters["WindScreenCorrection4181" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenCorrectionsAfterChangeHandler);
			// The auto detect variants use the same name suffixes as the correction variants and
			// share WindScreenAutoDetectsAfterChangeHandler.
			setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			// As with the corrections, this repeated pass removes one further matching
			// subscription per parameter if any is left.
			setupParameters["WindScreenAutoDetect4189" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4190" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4191" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4193" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect49520" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect495290" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4950" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4939" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4197" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			setupParameters["WindScreenAutoDetect4181" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(WindScreenAutoDetectsAfterChangeHandler);
			// SetupLockedMode has only an AfterChange handler to detach.
			setupParameters["SetupLockedMode"].AfterChange -= new ParameterEventHandler(SetupLockedModeAfterChangeHandler);
		}

		/// <summary>
		/// Disconnects all sound recording event handlers
		/// </summary>
		public virtual void DisconnectSoundRecordingParameterEventHandlers()
		{
			// Each sound recording parameter has a before handler and an after handler, and both
			// are detached.
			setupParameters["SoundRecordingMode"].AfterChange -= new ParameterEventHandler(SoundRecordingAfterChangeHandler);
			setupParameters["SoundRecordingMode"].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundRecordingBeforeChangeHandler);
			setupParameters["SoundSampleFrequency"].AfterChange -= new ParameterEventHandler(SoundRecordingSampleFrequencyAfterChangeHandler);
			setupParameters["SoundSampleFrequency"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingSampleFrequencyBeforeChangeHandler);
			setupParameters["MaxPeakRecordingLevel"].AfterChange -= new ParameterEventHandler(MaxPeakRecordingLevelAfterChangeHandler);
			setupParameters["MaxPeakRecordingLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(MaxPeakRecordingLevelBeforeChangeHandler);
			// The channel-1 MaxPeakRecordingLevel copy shares its handlers with the base
			// parameter.
			setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(MaxPeakRecordingLevelAfterChangeHandler);
			setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.Ch1)].BeforeChange -=
				new ParameterBeforeChangeEventHandler(MaxPeakRecordingLevelBeforeChangeHandler);
			setupParameters["SoundRecordingAutomaticGainControl"].AfterChange -=
				new ParameterEventHandler(AutomaticGainControlAfterChangeHandler);
			setupParameters["SoundRecordingAutomaticGainControl"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(AutomaticGainControlBeforeChangeHandler);
			setupParameters["SoundRecordingFrequencyWeighting"].AfterChange -=
				new ParameterEventHandler(SoundRecordingFrequencyWeightingAfterChangeHandler);
			setupParameters["SoundRecordingFrequencyWeighting"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingFrequencyWeightingBeforeChangeHandler);
			setupParameters["PreRecordingTime"].AfterChange -= new ParameterEventHandler(SoundRecordingPreRecordingTimeAfterChangeHandler);
			setupParameters["PreRecordingTime"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingPreRecordingTimeBeforeChangeHandler);
			setupParameters["PostRecordingTime"].AfterChange -=
				new ParameterEventHandler(SoundRecordingPostRecordingTimeAfterChangeHandler);
			setupParameters["PostRecordingTime"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingPostRecordingTimeBeforeChangeHandler);
			setupParameters["MinimumRecordingTime"].AfterChange -=
				new ParameterEventHandler(SoundRecordingMinimumRecordingTimeAfterChangeHandler);
			setupParameters["MinimumRecordingTime"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingMinimumRecordingTimeBeforeChangeHandler);
			setupParameters["MaximumRecordingTime"].AfterChange -=
				new ParameterEventHandler(SoundRecordingMaximumRecordingTimeAfterChangeHandler);
			setupParameters["MaximumRecordingTime"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingMaximumRecordingTimeBeforeChangeHandler);
			setupParameters["MaxInputLevel"].AfterChange -= new ParameterEventHandler(MaxInputLevelAfterChangeHandler);
			setupParameters["MaxInputLevel"].BeforeChange -= new ParameterBeforeChangeEventHandler(MaxInputLevelBeforeChangeHandler);
			// The channel-1 MaxInputLevel copy uses the same handlers as the base parameter, so
			// both names must be detached.
			setupParameters["MaxInputLevel" + Model.ChannelName(TChannels.Ch1)].AfterChange -=
				new ParameterEventHandler(MaxInputLevelAfterChangeHandler);
			setupParameters["MaxInputLevel" + Model.ChannelName(TChannels.Ch1)].BeforeChange -=
				new ParameterBeforeChangeEventHandler(MaxInputLevelBeforeChangeHandler);
			setupParameters["LimitedRecordingTime"].AfterChange -=
				new ParameterEventHandler(SoundRecordingLimitedRecordingTimeAfterChangeHandler);
			setupParameters["LimitedRecordingTime"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingLimitedRecordingTimeBeforeChangeHandler);
			setupParameters["SoundBitsPerSample"].AfterChange -= new ParameterEventHandler(SoundBitsPerSampleAfterChangeHandler);
			setupParameters["SoundBitsPerSample"].BeforeChange -= new ParameterBeforeChangeEventHandler(SoundBitsPerSampleBeforeChangeHandler);
			setupParameters["SoundRecordingChannel"].AfterChange -= new ParameterEventHandler(SoundRecordingChannelAfterChangeHandler);
			setupParameters["SoundRecordingChannel"].BeforeChange -=
				new ParameterBeforeChangeEventHandler(SoundRecordingChannelBeforeChangeHandler);
		}

		/// <summary>
		/// Disconnects all trigger input event handlers
		/// </summary>
		public virtual void DisconnectTriggerInputParameterEventHandlers()
		{
			// TriggerInputType is the only parameter in the trigger input group.
			setupParameters["TriggerInputType"].AfterChange -= new ParameterEventHandler(TriggerInputTypeAfterChangeHandler);
			setupParameters["TriggerInputType"].BeforeChange -= new ParameterBeforeChangeEventHandler(TriggerInputTypeBeforeChangeHandler);
		}

		/// <summary>
		/// The write to the FeedBack output parameter happens under the class lock, so it cannot
		/// interleave with the other locked methods in this class.
		/// </summary>
		public virtual void GUIFeedBack(FeedBack feedBack)
		{
			this.Enter();
			outputParameters["FeedBack"].Value = feedBack;
			this.Leave();
		}

		public virtual void Initialize()
		{
			// The parameterless overload passes true.
			Initialize(true);
		}

		public virtual void Initialize(bool createFuntionBlocks)
		{
			// ModelPerformance.Start and End with the same type bracket the whole initialization.
			ModelPerformance.Start(ModelPerformanceType.MeasurementMachineSLMCPBInitialize);
			// In each group the handlers are attached before the values are initialized, so the
			// handlers are already in place when the initial values are written.
			InitializeSystemParameterEvents();
			InitializeSystemParameters();

			InitializeBaseSetupParameterEvents();
			InitializeBaseSetupParameters();

			InitializeSoundRecordingSetupParameterEvents();
			InitializeSoundRecordingSetupParameters();

			InitializeExtraSetupParameterEvents();
			InitializeExtraSetupParameters();

			// Output parameters only get their events attached here. No separate value
			// initialization for them is called.
			InitializeOutputParameterEvents();

			InitializeTriggerInputSetupParameterEvents();
			InitializeTriggerInputSetupParameters();
			// The detection thread is created only when measurementsSupported is true, so
			// windScreenAutoDetectThread stays unset otherwise.
			if (measurementsSupported)
			{
				// The running flag is set before Start, so the thread sees it as true as soon as
				// it begins.
				windScreenAutoDetectRunning = true;
				// The thread runs WindScreenAutoDetectThread, and the name given on the next line
				// identifies it in the debugger.
				windScreenAutoDetectThread = new Thread(WindScreenAutoDetectThread);
				windScreenAutoDetectThread.Name = "Windscreen Detect(1)";
				windScreenAutoDetectThread.Start();
				// The quantum is set through the utility extension after the thread has been
				// started.
				windScreenAutoDetectThread.SetThreadQuantum(0);
			}

			// Both alarm objects are created after all the parameter setup and are built from the
			// same model.
			measStateAlarm = new MeasStateAlarm(model);
			dailyAlarm = new DailyAlarm(model);
			ModelPerformance.End(ModelPerformanceType.MeasurementMachineSLMCPBInitialize);
		}
		#endregion
	}
}
