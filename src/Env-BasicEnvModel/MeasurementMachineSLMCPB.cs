#if WindowsCE || SERIALTRACE || WindowsXP
    #define TRACE
#endif
using System;
using System.Diagnostics;
using System.Collections;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.Win32;
using System.Configuration;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// The sub-classes are responsible for the behaviour of the different measurement templates.
	/// </summary>
	public class MeasurementMachineSLMCPB : PRIROLOR.BasicEnv.Application.BasicEnv.MeasurementMachineBase
	{
        private const int MinAvailableSpace = 512000;       // Note that below, the measurement starting may require more than
                                                            // this. In that case, it is increased by a factor of 2. See AvailableDiskSpace.
        private const int MinAvailableSpaceWithSound = 2000000;

        protected SlowDisplayBuffer slowDisplayBuffer;
		protected FastDisplayBuffer fastDisplayBuffer;
		protected MaxMinPeak maxMinPeak;
		protected TaktMax taktMax;
		protected LeqAverager leqAverager;
		protected MaxMinCpb maxMinCpb;
		protected LeqAveragerCpb leqAveragerCpb;
		protected LeqDifferences leqDifferences;

        protected BroadBandFreqWeight oldBroadBandFreqWeightParameter;
        protected StopMode oldStopModeParameter;
        protected float oldSensitivityParameter;
        protected THpfFrequency oldHighPassFilter;
        protected MicrophoneType oldMicrophoneType;
        protected SoundRecordingMode oldSoundRecordingMode;

        protected bool stopCalibrationInProgress = false;
        protected bool startCalibrationInProgress = false;
        protected Thread triggerInputThread = null;
        protected bool triggerInputRunning = false;
        protected bool eventButtonOn = false;
        protected bool ZH0666On = false;
        protected SoundRecordingMode actualRecordingMode = SoundRecordingMode.Off;
        protected TriggerInputType triggerInputSource = TriggerInputType.On;
        protected bool voltageLevelEvent = false;
        protected int levelCnt = 0;

	    public MeasurementMachineSLMCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
		: base(model, templateModel, outputParameters, true)
	    {
	    } // Constructor

	    protected MeasurementMachineSLMCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
        : base(model, templateModel, outputParameters, measurementsSupported)
        {
        } // Constructor

	    protected override void InputAfterChangeHandlerDerived( TInputSignal inputSignal)
        {
            if (frontend != null)
            {
                frontend.Input = inputSignal;
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            } // if
        } // InputAfterChangeHandlerDerived

        protected override void SensitivityAfterChangeHandlerDerived(float value)
        {
            if (frontend != null)
            {
                soundRecordingBlock.TransducerSensitivity = value;
                frontend.Sensitivity = (float)(93.98 - 20 * Math.Log10(value));
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            } // if
        } // SensitivityAfterChangeHandlerDerived

        protected override void TransducerFamilyAfterChangeHandlerDerived(TInputSignal inputSignal)
        {
            if (frontend != null)
            {
	            frontend.Input = inputSignal;
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            } // if
        } // TransducerFamilyAfterChangeHandlerDerived

        protected override void TransducerIsCCLDPoweredAfterChangeHandlerDerived( TInputSignal inputSignal)
        {
            if (frontend != null)
            {
                frontend.Input = inputSignal;
                statistics.FullScaleLevel = frontend.FullScaleLevel;
                statisticsCpb.FullScaleLevel = frontend.FullScaleLevel;
                outputParameters["FullScaleLevel"].SetValue(frontend.FullScaleLevel);
                outputParameters["MaxInputLevel"].SetValue(frontend.MaxInputLevel);
                setupParameters["MaxInputLevel"].Value = frontend.MaxInputLevel;
            } // if
        } // TransducerIsCCLDPoweredAfterChangeHandlerDerived

        protected override void TransducerNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    if (parameter.Undefined == false)
                    {
                        if (frontend != null)
                        {
                            soundRecordingBlock.TransducerName = (string) parameter.Value;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(false);
                    } // if
                    break;
                case ParameterChange.Undefined:
                    SetupParameterChanged(false);
                    break;
            } // switch
        } // TransducerNameAfterChangeHandler

        protected override void CpbFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            FreqWeight freqWeight;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    freqWeight = (FreqWeight)parameter.Value;

                    if (frontend != null)
                    {
                        frontend.CpbFreqWeight = freqWeight;
                        freqWeight = frontend.CpbFreqWeight;
                        leqAveragerCpb.FreqWeightCPB = freqWeight;
                    } // if

                    if ((templateModel.TemplateModelType == BasicEnvTemplateModel.CPB) ||
                        (templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingCPB) ||
                        (templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB))
                    {
                        DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, freqWeight);
                        DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, freqWeight);
                        PostProcessingCpb.GetSetPercentiles(model);
                    } // if

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            } // switch
        } // CpbFreqWeightAfterChangeHandler

        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            if (fastDisplayBuffer != null)
            {
                fastDisplayBuffer.DSPBandwidth = dSPCpbBandwidth;
            } // if

            if (statisticsCpb != null)
            {
                statisticsCpb.DSPBandwidth = dSPCpbBandwidth;
            } // if
        } // SetDspCpbBandwidth

        protected override void SoundRecordingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    if (frontend != null)
                    {
                        bool oldInit = Init;
                        Init = true;
                        actualRecordingMode = (SoundRecordingMode)parameter.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;

                        switch (actualRecordingMode)
                        {
                            case SoundRecordingMode.Off:
                                frontend.SoundEnable = FrontendBase.SoundRecording.Off;
                                break;

                            // Otherwise ON
                            default:
                                frontend.SoundEnable = FrontendBase.SoundRecording.On;
                                break;
                        } // switch

                        if (actualRecordingMode != SoundRecordingMode.Off)
                        {
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            setupParameters["PreRecordingTime"].Value = setupParameters["PreRecordingTime"].Value;
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;
                        } // if

                        soundRecordingParamEnableDisable.Update();
                        Init = oldInit;
                    } // if

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Initialized:
                    if (frontend != null)
                    {
                        SoundRecordingMode selectedRecordingMode = (SoundRecordingMode)parameter.Value;

                        switch (templateModel.TemplateModelType)
                        {
                            case BasicEnvTemplateModel.SLM:
                            case BasicEnvTemplateModel.CPB:
                                if ((selectedRecordingMode != SoundRecordingMode.ContinuousRecording) &&
                                    (selectedRecordingMode != SoundRecordingMode.EventRecording))
                                    parameter.Value = SoundRecordingMode.Off;
                                break;

                            case BasicEnvTemplateModel.LoggingSLM:
                            case BasicEnvTemplateModel.LoggingCPB:
                                if (selectedRecordingMode == SoundRecordingMode.ExceedanceRecording)
                                    parameter.Value = SoundRecordingMode.Off;
                                break;
                        } // switch

                        AdjustSoundRecordingSetupParameters();
                    } // if
                    break;

                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            } // switch
        } // SoundRecordingAfterChangeHandler

		protected override void SoundRecordingSampleFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:
					if (frontend != null)
					{
						frontend.SoundSampleFreq = (SoundSampleFrequency) parameter.Value;
					} // if

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
			} // switch
		} // SoundRecordingSampleFrequencyAfterChangeHandler
		
		protected override void MaxPeakRecordingLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:
					if (frontend != null)
					{
						IParameter par = setupParameters["MaxPeakRecordingLevel"];
						int i = 0;
						for (; i < par.List.Count; i++)
						{
							if ((double) par.List[i].Value == parameter.ValueDouble)
								break;
						} // for

						frontend.MaxRecordingLevel = (MaxRecordingLevel) i;
					} // if

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
			} // switch
		} // MaxPeakRecordingLevelAfterChangeHandler

		protected override void AutomaticGainControlAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{

			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:
					if (frontend != null)
					{
						if ((AutomaticGainControlType) parameter.Value == AutomaticGainControlType.On)
						{
							frontend.SoundRecordingAGC = true;
							soundRecordingBlock.EnableBKChunk = false;
							soundRecordingParamEnableDisable.Update();
						}
						else
						{
							frontend.SoundRecordingAGC = false;
							soundRecordingBlock.EnableBKChunk = true;
							soundRecordingParamEnableDisable.Update();
						} // else
					} // if

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
			} // switch
		} // AutomaticGainControlAfterChangeHandler

		protected override void SoundRecordingFrequencyWeightingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:

					if (frontend != null)
					{
						frontend.SoundRecordingFreqWeight = (FreqWeight) parameter.Value;
					} // if

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
			} // switch
		} // SoundRecordingFrequencyWeightingAfterChangeHandler

		protected override void MaxInputLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:
					parameter.DefaultValue = parameter.Value;
					if (SuspendMaxPeakRecordingLevel == false)
					{
						NewValueListMaxPeakRecordingLevel((double) parameter.Value, (MaxRecordingLevel) (-1));
                    } // if
					break;

				case ParameterChange.Undefined:
					break;
			} // switch
		} // MaxInputLevelAfterChangeHandler

		protected override void SoundRecordingPreRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:
					long soundRecordingPreseconds = ((TimeSpan)parameter.Value).Ticks / TimeSpan.TicksPerSecond;
                    if ((SoundRecordingMode)setupParameters["SoundRecordingMode"].Value == SoundRecordingMode.LevelTriggerRecording)
                    {
                        soundRecordingPreseconds += (int)setupParameters["StartDuration"].Value;
                    }

                    if (soundRecordingBlock != null)
					{
						soundRecordingBlock.PreRecordingSeconds = (int)soundRecordingPreseconds;
					} // if

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
			} // switch
		} // SoundRecordingPreRecordingTimeAfterChangeHandler

		protected override void SoundRecordingPostRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.NewValueList:
					if (soundRecordingBlock != null)
					{
						soundRecordingBlock.PostRecordingSeconds = (int)parameter.ValueTimeSpan.TotalSeconds;
					} // if

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;

				case ParameterChange.Undefined:
					SetupParameterChanged(true);
					break;
			} // switch
		} // SoundRecordingPostRecordingTimeAfterChangeHandler

        protected override void SoundRecordingMinimumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    if (soundRecordingBlock != null)
                    {
                        bool limitedRecordingTimeDefined = setupParameters["LimitedRecordingTime"].Undefined;
                        if ((limitedRecordingTimeDefined == false) &&
                            ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On))
                        {
                            soundRecordingBlock.MinimumRecordingSeconds = (int)parameter.ValueTimeSpan.TotalSeconds;
                        } // if
                    } // if

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            } // switch
        } // SoundRecordingMinimumRecordingTimeAfterChangeHandler

        protected override void SoundRecordingMaximumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    if (soundRecordingBlock != null)
                    {
                        bool limitedRecordingTimeDefined = setupParameters["LimitedRecordingTime"].Undefined;
                        if ((limitedRecordingTimeDefined == false) &&
                            ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On))
                        {
                            soundRecordingBlock.MaximumRecordingSeconds = (int)parameter.ValueTimeSpan.TotalSeconds;
                        } // if
                    } // if

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            } // switch
        } // SoundRecordingMaximumRecordingTimeAfterChangeHandler

        protected override void SoundRecordingLimitedRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    if ((LimitedRecordingTimeType)parameter.Value == LimitedRecordingTimeType.Off)
                    {
                        if (soundRecordingBlock != null)
                        {
                            soundRecordingBlock.MinimumRecordingSeconds = 0;
                            soundRecordingBlock.MaximumRecordingSeconds = 0;

                            soundRecordingParamEnableDisable.Update();
                        } // if
                    }
                    else
                    {
                        if (soundRecordingBlock != null)
                        {
                            soundRecordingBlock.MinimumRecordingSeconds = (int)(setupParameters["MinimumRecordingTime"].ValueTimeSpan.Ticks / TimeSpan.TicksPerSecond);
                            soundRecordingBlock.MaximumRecordingSeconds = (int)(setupParameters["MaximumRecordingTime"].ValueTimeSpan.Ticks / TimeSpan.TicksPerSecond);

                            soundRecordingParamEnableDisable.Update();
                        } // if
                    } // else

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            } // switch
        } // SoundRecordingLimitedRecordingTimeAfterChangeHandler

        protected override void TriggerInputTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.NewValueList:
                    triggerInputSource = (TriggerInputType)parameter.Value;
                    if (frontend != null)
                    {
                        switch (triggerInputSource)
                        {
                            case TriggerInputType.Matron:
                                StartStopTriggerInput(true);
                                break;

                            case TriggerInputType.ExternalSource:
                                StartStopTriggerInput(true);
                                break;
                        } // switch
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.Initialized:
                    // Check if The attached device (Matron) is SUPPORTED
                    if ((frontend != null) && 
                        (frontend.MatronSupported == false))
                    {
                        // Remove the 'Matron' line, as the device does not support Matron
                        ValueDomainListRecord itemToRemove = parameter.List[1];
                        parameter.List.Remove(itemToRemove);
                        parameter.Value = TriggerInputType.On;
                    }
                    break;

                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;

            } // switch
        } // TriggerInputTypeAfterChangeHandler

        protected override void SoundRecordingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (frontend != null)
					{
                        if (ConfirmChange(ConfirmedChange.SoundRecording))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
					}
					break;
			} // switch
		} // SoundRecordingBeforeChangeHandler

		protected override void SoundRecordingSampleFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.SoundRecording))
					{
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
					break;
			} // switch
		} // SoundRecordingSampleFrequencyBeforeChangeHandler

		protected override void MaxPeakRecordingLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.SoundRecording))
					{
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
					break;
			} // switch
		} // MaxPeakRecordingLevelBeforeChangeHandler

		protected override void AutomaticGainControlBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.SoundRecording))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
			} // switch
		} // AutomaticGainControlBeforeChangeHandler

		protected override void SoundRecordingFrequencyWeightingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.SoundRecording))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
			} // switch
		} // SoundRecordingFrequencyWeightingBeforeChangeHandler

		protected override void MaxInputLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					// no change here, it is adjusted as reaction to sensitivity
					break;
			} // switch
		} // MaxInputLevelBeforeChangeHandler

		protected override void SoundRecordingPreRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.SoundRecording))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
			} // switch
		} // SoundRecordingPreRecordingTimeBeforeChangeHandler

		protected override void SoundRecordingPostRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					if (ConfirmChange(ConfirmedChange.SoundRecording))
					{
						ActionsBeforeChange();
					}
					else
					{
						eventArgs.Fail = true;
					}
					break;
			} // switch
		} // SoundRecordingPostRecordingTimeBeforeChangeHandler

        protected override void SoundRecordingMinimumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(ConfirmedChange.SoundRecording))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
                    break;
            } // switch
        } // SoundRecordingMinimumRecordingTimeBeforeChangeHandler

        protected override void SoundRecordingMaximumRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(ConfirmedChange.SoundRecording))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
                    break;
            } // switch
        } // SoundRecordingMaximumRecordingTimeBeforeChangeHandler

        protected override void SoundRecordingLimitedRecordingTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (ConfirmChange(ConfirmedChange.SoundRecording))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
                    break;
            } // switch
        } // SoundRecordingLimitedRecordingTimeBeforeChangeHandler

        protected override void TriggerInputTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (frontend != null)
                    {
                        if ((frontend.MatronSupported == false) &&
                            ((TriggerInputType)eventArgs.NewValue == TriggerInputType.Matron))
                        {
                            eventArgs.Fail = true;
                        }
                        else if (ConfirmChange(ConfirmedChange.SoundRecording))
                        {
                            ActionsBeforeChange();
                            StartStopTriggerInput(false);
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        } // else
                    } // if
                    break;
            } // switch
        } // TriggerInputTypeBeforeChangeHandler

        protected override void MeasurementMachineAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			if ((eventArgs.Part & ParameterChange.Value) == 0)
				return;
			
			if (frontend != null)
			{
				switch ((MeasurementMachineStates) parameter.Value)
				{
					case MeasurementMachineStates.Error:
						outputParameters["MeasState"].Value = States.NotActive;
                        model.CurrentUser.LastMeasState = States.NotActive;
						break;
					
					case MeasurementMachineStates.Halted:
						outputParameters["MeasState"].Value = States.NotActive;
                        model.CurrentUser.LastMeasState = States.NotActive;
						break;

					case MeasurementMachineStates.Paused:
					case MeasurementMachineStates.wfstore:
						if (slowDisplayBuffer.ElapsedTime == 0)
						{
                            outputParameters["MeasState"].Value = States.NotActive;
                            model.CurrentUser.LastMeasState = States.NotActive;
						}
						else
						{
                            outputParameters["MeasState"].Value = States.Paused;
                            model.CurrentUser.LastMeasState = States.Paused;
						}
						break;

					case MeasurementMachineStates.Running:
						outputParameters["MeasState"].Value = States.Active;
                        model.CurrentUser.LastMeasState = States.Active;
                        break;

					case MeasurementMachineStates.Stored:
						outputParameters["MeasState"].Value = States.NotActive;
                        model.CurrentUser.LastMeasState = States.NotActive;
                        break;
				} // switch

                System.Diagnostics.Debug.Write("LastMeasState is now: " + model.CurrentUser.LastMeasState.ToString() + "\r\n");
            } // if
        } // MeasurementMachineAfterChangeHandler

        protected override void frontend_ExecuteCommand(CommandType command, object data)
		{
			taktMax.CommandHandler(command, data);
			maxMinPeak.CommandHandler(command, data);
			leqAverager.CommandHandler(command, data);
			statistics.CommandHandler(command, data);
            statisticsCpb.CommandHandler(command, data);
			maxMinCpb.CommandHandler(command, data);
			leqAveragerCpb.CommandHandler(command, data);
			leqDifferences.CommandHandler(command, data);
			soundRecordingBlock.CommandHandler(command, data);
			calibration.CommandHandler(command, data);
			slowDisplayBuffer.CommandHandler(command, data);
			fastDisplayBuffer.CommandHandler(command, data);
		} // frontend_ExecuteCommand

		protected override void bufferOverrunInFrontend()
		{
			stateMachine.DoTransition(StateTransitions.BufferOverrunInFrontend);

			// Save useful measurement data
			templateModel.SaveToProject(false);

			model.QueryUser(model.Localization.GetString("GUI.BufferOverrun"), PopUpButtons.Ok, PopUpSeverity.Error);
		} // bufferOverrunInFrontend

        ~MeasurementMachineSLMCPB()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
                windScreenAutoDetectRunning = false;
                if (windScreenAutoDetectThread != null)
                {
                    windScreenAutoDetectThread.Join();
                    windScreenAutoDetectThread = null;
                } // if

                if (triggerInputThread != null)
                {
                    StartStopTriggerInput(false);
                }

                if (slowDisplayBuffer != null)
				{
					slowDisplayBuffer.Dispose();
					slowDisplayBuffer = null;
				} // if

				if (fastDisplayBuffer != null)
				{
					fastDisplayBuffer.Dispose();
					fastDisplayBuffer = null;
				} // if

				if (maxMinPeak != null)
				{
					maxMinPeak.Dispose();
					maxMinPeak = null;
				} // if

				if (taktMax != null)
				{
					taktMax.Dispose();
					taktMax = null;
				} // if

				if (leqAverager != null)
				{
					leqAverager.Dispose();
					leqAverager = null;
				} // if

				if (leqAveragerCpb != null)
				{
					leqAveragerCpb.Dispose();
					leqAveragerCpb = null;
				} // if

				if (maxMinCpb != null)
				{
					maxMinCpb.Dispose();
					maxMinCpb = null;
				} // if

				if (leqDifferences != null)
				{
					leqDifferences.Dispose();
					leqDifferences = null;
				} // if

				if (soundRecordingBlock != null)
				{
					soundRecordingBlock.Dispose();
					soundRecordingBlock = null;
				} // if

				base.Dispose(disposing);
			} // if
		} // Dispose

		public override bool CantStore
		{
			get
			{
				Enter();
                try
                {
                    if (calibration.CalibrationActive)
                    {
                        return true;
                    }

                    if (((stateMachine.CurrentState == MeasurementMachineStates.Paused) && (slowDisplayBuffer.ElapsedTime != 0)) ||
                        (stateMachine.CurrentState == MeasurementMachineStates.Running))
                    {
                        return false;
                    } // if

                    return true;
                }
                finally
                {
                    Leave();
                } // finally
			} // get
		} // CantStore

        public override float SoundCpuInstantaneousLoad
		{
			get
			{
			    return (soundRecordingBlock != null) ? soundRecordingBlock.CpuInstantaneousLoad : 0;
            } // get
        } // SoundCpuInstantaneousLoad

        public override float DisplayBufferCpuInstantaneousLoad
		{
			get
			{
			    return ((slowDisplayBuffer != null) && (fastDisplayBuffer != null)) ? slowDisplayBuffer.CpuInstantaneousLoad + fastDisplayBuffer.CpuInstantaneousLoad : 0;
            } // get
        } // DisplayBufferCpuInstantaneousLoad

        public override float FrontendCpuInstantaneousLoad
		{
			get
			{
				return frontend.CpuInstantaneousLoad;
			} // get
		} // FrontendCpuInstantaneousLoad

		public override string FrontendName
		{
			get
			{
				return frontend.Name;
			} // get
		} // FrontendName

		public override bool HasStored
		{
			get
			{
				Enter();
				bool result = (stateMachine.CurrentState == MeasurementMachineStates.Stored);
				Leave();

				return result;
			} // get
		} // HasStored

		public override bool TestSignal
		{
			get
			{
				return frontend.TestSignal;
			} // get
			set
			{
				frontend.TestSignal = value;
			} // set
		} // TestSignal

		public override void BackErase()
		{
			Enter();

			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			} // if

			stateMachine.DoTransition(StateTransitions.BackErase);
			Leave();
		} // BackErase

		public override bool ConfirmChange(ConfirmedChange change)
		{
			switch (change)
			{
			    case ConfirmedChange.Unconditional:
			        return true;

                case ConfirmedChange.SoundRecording:
			    case ConfirmedChange.Sensitivity:
			    case ConfirmedChange.SetupFileLoad:
			    case ConfirmedChange.TransducerFamily:
			        // prompt a confirmation if needed
			        if (SetupChangeWarningNeeded())
			        {
			            string message = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
			            PopUpAnswer answer = model.QueryUser(message, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
			            if (answer == PopUpAnswer.Cancel)
			                return false;
			        } // if
			        return true;

			    case ConfirmedChange.PowerOff:
			        string data = null;
			        string messageBox;
			        if (HasBeenMeasuringForLongPeriod())
                    {
			            data = "GUI.Warning.NoPowerOffWhenMeasuring";
			        }
			        else if (CantStore == false)
			        {
			            data = "GUI.Warning.NoPowerOffWhenUnsavedData";
			        }
			        else
			        {
			            return true;
			        } // else

			        messageBox = model.Localization.GetString(data);
			        model.ShowMessage(messageBox, PopUpSeverity.Warning);
			        return false;

			    case ConfirmedChange.DateTime:
			    case ConfirmedChange.TimeZone:
			        if (HasBeenMeasuringForLongPeriod())
			        {
			            string messageId = "";
			            switch (change)
			            {
			                case ConfirmedChange.DateTime:
			                    messageId = "GUI.Warning.NoDateTimeChangeWhenMeasuring";
			                    break;

			                case ConfirmedChange.TimeZone:
			                    messageId = "GUI.Warning.NoTimeZoneChangeWhenMeasuring";
			                    break;
			            } // switch

			            string message = model.Localization.GetString(messageId);
			            model.ShowMessage(message, PopUpSeverity.Warning);
			            return false;
			        } // if
			        return true;

			    case ConfirmedChange.SoundPlay:
			        bool check = ((stateMachine.CurrentState == MeasurementMachineStates.Paused) || (stateMachine.CurrentState == MeasurementMachineStates.Stored));

			        return check;
			} // switch

            return false;
        } // ConfirmChange

		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			slowMeasurementOutputs = SlowDisplayBuffer.CreateMeasurementOutputs(templateModel.TemplateModelType, outputParameters, measurementsSupported);
			fastMeasurementOutputs = FastDisplayBuffer.CreateMeasurementOutputs(templateModel.TemplateModelType, outputParameters, measurementsSupported);

			if (slowDisplayBuffer != null)
				slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;

			if (fastDisplayBuffer != null)
				fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;

			BroadBandFreqWeight broadBandFreqWeight = frontend == null ? BroadBandFreqWeight.Linear : frontend.BroadBandFreqWeight;
			FreqWeight peakFreqWeight = frontend == null ? FreqWeight.Z : frontend.PeakFreqWeight;

			DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
			DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);

			if ((templateModel.TemplateModelType == BasicEnvTemplateModel.CPB) ||
				(templateModel.TemplateModelType == BasicEnvTemplateModel.LoggingCPB) ||
				(templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB))
			{
				FreqWeight freqWeight = frontend == null ? FreqWeight.Z : frontend.CpbFreqWeight;

				DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, freqWeight);
				DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, freqWeight);
			} // if
		} // CreateSetMeasurementOutputs

		public override void DataStored()
		{
			Enter();
			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			} // if

			stateMachine.DoTransition(StateTransitions.HasStoredData);
			Leave();
		} // DataStored

		public override void DataNotStored()
		{
			Enter();
			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			} // if

			stateMachine.DoTransition(StateTransitions.HasNotStoredData);
			Leave();
		} // DataNotStored

        public override void Initialize(bool createFuntionBlocks)
		{
            ModelPerformance.Start(ModelPerformanceType.InitializeMeasurementMachine);
            if (frontend != null)
			{
				if (createFuntionBlocks)
				{
					slowDisplayBuffer = new SlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
					fastDisplayBuffer = new FastDisplayBuffer(this, model, outputParameters);
					CreateSetMeasurementOutputs(true);
					maxMinPeak = new MaxMinPeak();
					taktMax = new TaktMax();
					leqAverager = new LeqAverager();
					statistics = new Statistics();
					statisticsCpb = new StatisticsCpb();
					leqAveragerCpb = new LeqAveragerCpb();
					maxMinCpb = new MaxMinCpb();
					leqDifferences = new LeqDifferences();
					soundRecordingBlock = new SoundRecordingBlock((Model)model, this, frontend);
					calibration = new Calibration();

					fastDisplayBuffer.LinstInput = frontend.LInstOutput;
					fastDisplayBuffer.LCPBinstInput = frontend.CpbLInstOutput;

					taktMax.LMaxInput = frontend.LMaxOutput;

                    maxMinPeak.LMaxInput = frontend.LMaxOutput;
					maxMinPeak.LMinInput = frontend.LMinOutput;
					maxMinPeak.LpkInput = frontend.LpkOutput;

					leqAverager.LimInput = frontend.LimOutput;
					leqAverager.LeqInput = frontend.LeqOutput;
					leqAverager.OLPctInput = frontend.OverloadPercentOutput;
					leqAverager.OverloadInput = frontend.OverloadOutput;
					leqAverager.TimeRemainingInput = frontend.TimeRemainingOutput;

					statistics.LInst10msInput = frontend.StatisticsLInst10msOutput;
					statistics.Leq1sInput = frontend.LeqOutput;

					statisticsCpb.CpbInput = frontend.CpbLInstOutput;

					maxMinCpb.CpbMaxInput = frontend.CpbMaxOutput;
					maxMinCpb.CpbMinInput = frontend.CpbMinOutput;

					leqAveragerCpb.LeqCpbInput = frontend.CpbLeqOutput;

					leqDifferences.LIeqInput = leqAverager.LimOutput;
					leqDifferences.LeqInput = leqAverager.LeqOutput;
					leqDifferences.LTeqInput = taktMax.LTm5Output;

					slowDisplayBuffer.LinstInput = frontend.LInstOutput;
					slowDisplayBuffer.LsplInput = frontend.LMaxOutput;
					slowDisplayBuffer.LTeqInput = taktMax.LTm5Output;
					slowDisplayBuffer.LmaxInput = maxMinPeak.LMaxOutput;
					slowDisplayBuffer.LminInput = maxMinPeak.LMinOutput;
					slowDisplayBuffer.LpeakInput = maxMinPeak.LpkMaxOutput;
					slowDisplayBuffer.LIeqInput = leqAverager.LimOutput;
					slowDisplayBuffer.LeqInput = leqAverager.LeqOutput;
					slowDisplayBuffer.LAEInput = leqAverager.LAEOutput;
					slowDisplayBuffer.OLPctInput = leqAverager.OLPctOutput;
					slowDisplayBuffer.StatisticsInput = statistics.FullStatisticsOutput;
					slowDisplayBuffer.StatisticsInputCpb = statisticsCpb.FullStatisticsOutput;
					slowDisplayBuffer.LmaxCpbInput = maxMinCpb.CpbMaxOutput;
					slowDisplayBuffer.LminCpbInput = maxMinCpb.CpbMinOutput;
					slowDisplayBuffer.LeqCpbInput = leqAveragerCpb.LeqCpbOutput;
					slowDisplayBuffer.LeqSILInput = leqAveragerCpb.LeqSILOutput;
					slowDisplayBuffer.LeqPSILInput = leqAveragerCpb.LeqPSILOutput;
					slowDisplayBuffer.LeqTaiSILInput = leqAveragerCpb.LeqTaiSILOutput;
					slowDisplayBuffer.LAIeq_LAeqInput = leqDifferences.LAIeq_LAeqOutput;
					slowDisplayBuffer.LCeq_LAeqInput = leqDifferences.LCeq_LAeqOutput;
					slowDisplayBuffer.LTeq_LAeqInput = leqDifferences.LTeq_LAeqOutput;
					slowDisplayBuffer.CalibrationStateInput = calibration.CurrentCalibStateOutput;
					slowDisplayBuffer.ElapsedTimeInput = leqAverager.ElapsedTimeOutput;
					slowDisplayBuffer.OverloadInput = leqAverager.OverloadOutput;
					slowDisplayBuffer.LatchedOverloadInput = leqAverager.LatchedOverloadOutput;
					slowDisplayBuffer.MeasurementTimeInput = leqAverager.MeasurementTimeOutput;
					slowDisplayBuffer.TimeRemainingInput = leqAverager.TimeRemainingOutput;
                    slowDisplayBuffer.SoundRecordingActiveInput = soundRecordingBlock.SoundRecordingActiveOutput;

					leqAveragerCpb.FreqWeightCPB = frontend.CpbFreqWeight;

                    slowDisplayBuffer.SoundBufferStartInput = soundRecordingBlock.SoundBufferStartOutput;

					calibration.Leq100msInput = frontend.CalibrationLeq100msOutput;

					frontend.Initialize();
				} // if
			} // if

			base.Initialize(false);

            ModelPerformance.End(ModelPerformanceType.InitializeMeasurementMachine);
        } // Initialize

		public override void PauseContinue()
		{
			if (traceParameterUsage.TraceInfo)
				TraceOutputParameterUsage(stateMachine.CurrentState == MeasurementMachineStates.Running ? "Pausing" : "Continuing");

			if ((stateMachine.CurrentState == MeasurementMachineStates.Paused) ||
				(stateMachine.CurrentState == MeasurementMachineStates.Stored))
			{
				if (criticalRange.Valid() == false)
					return;

				if (setupParamValidation.Validate() == false)
					return;

				if (model.CurrentDevice.IsMainDevice &&
						((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off))
				{
					model.QueryUser(model.Localization.GetString("GUI.SoundSDCardRequired"), PopUpButtons.Ok, PopUpSeverity.Error);
					return;
				} // if


                // If the slowDisplayBuffer.ElapsedTime == 0, the user is starting a 
                // new measurement. Display warning if CCLD selected
                if (slowDisplayBuffer.ElapsedTime == 0)
                {
                    templateModel.PostProcessingResumeUpdate(false);
                    InputEnum input = (InputEnum)model.SetupParameters["Input"].Value;
                    IParameter transducerIsCCLDPowered = systemParameters["TransducerIsCCLDPowered"];
                    bool isCCLDPowered = transducerIsCCLDPowered.ValueBoolean;
                    if (input == InputEnum.TopSocket)
                    {
                        if (isCCLDPowered == true)
                        {
                            PopUpAnswer answer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                            if (answer == PopUpAnswer.Cancel)
                            {
                                return;
                            } // if
                        } // if
                    } // if
                } // if

                if (AvailableDiskSpace(true) == 0)
				{
					// Error - no memory card
					model.QueryUser(model.Localization.GetString("GUI.NoDiskSpaceForMeas"), PopUpButtons.Ok, PopUpSeverity.Warning);
					return;
				} // if
			} // if

			Enter();

			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			} // if

			stateMachine.DoTransition(StateTransitions.PauseContinue);
			Leave();
			slowDisplayBuffer.SuspendUpdate = false;
		} // PauseContinue

		public override void Event()
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				} // if

				if (actualRecordingMode == SoundRecordingMode.EventRecording)
				{
					eventButtonOn = !eventButtonOn;
					SoundRecording(SoundRecordingMode.EventRecording, eventButtonOn);
				} // if
			}
			finally
			{
				Leave();
			} // finally
		} // Event

		public override void EventVoltageLevel(bool level)
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				} // if

				if ((actualRecordingMode == SoundRecordingMode.PeakTriggerRecording) &&
				    (triggerInputSource == TriggerInputType.ExternalSource))
				{
                    SoundRecording(SoundRecordingMode.PeakTriggerRecording, level);
				} // if
			}
			finally
			{
				Leave();
			} // finally
		} // EventVoltageLevel

        public override void ResetVoltageLevelEvent()
        {
            bool weLocked = TryEnter();
			
            voltageLevelEvent = true;

            TryLeave(weLocked);
		} // ResetVoltageLevelEvent

		public override void EventZH0666()
		{
			Enter();
			try
			{
				if (calibration.CalibrationActive)
				{
					return;
				} // if

				if ((actualRecordingMode == SoundRecordingMode.PeakTriggerRecording) &&
				    (triggerInputSource == TriggerInputType.Matron))
				{
					ZH0666On = !ZH0666On;
					SoundRecording(SoundRecordingMode.PeakTriggerRecording, ZH0666On);
                    if (frontend.MatronEnable)
						frontend.MatronLed = ZH0666On;
				} // if
			}
			finally
			{
				Leave();
			} // finally
	    } // EventZH0666

		public override void ResetZH0666Event()
		{
			bool weLocked = TryEnter();

			ZH0666On = false;
			if (frontend.MatronEnable)
				frontend.MatronLed = ZH0666On;

			TryLeave(weLocked);
		} // ResetZH0666Event

		public override void ReInitialize(bool suspend)
		{
			Init = true;
			if (suspend)
			{
				slowDisplayBuffer.SuspendUpdate = suspend;
			} // if
		} // ReInitialize

        public override void Reset()
		{
			Enter(); 
			bool inCalib = calibration.CalibrationActive; 
			Leave();

            if (model.SoundPlayer != null)
            {
                model.SoundPlayer.StopPlaying();
            } // if

            if (inCalib)
				return;

			if (ConfirmChange(ConfirmedChange.SoundRecording))
			{
                StopActiveEvents();

                Enter();
				stateMachine.DoTransition(StateTransitions.Reset);
				Leave();

                templateModel.PostProcessingResumeUpdate(false);
                slowDisplayBuffer.SuspendUpdate = false;
            } // if
        } // Reset

        public override void Start()
		{
			Enter();
			stateMachine.DoTransition(StateTransitions.Start);
			Leave();
		} // Start

		public override void StartCalibration()
		{
			Enter();

			if ((stateMachine.CurrentState == MeasurementMachineStates.Paused) ||
				(stateMachine.CurrentState == MeasurementMachineStates.Stored))
			{
				if ((calibration.CalibrationActive) || (ConfirmChange(ConfirmedChange.SoundRecording) == false))
				{
					Leave();
					return;
				} // if

				InputEnum input = (InputEnum)model.SetupParameters["Input"].Value;
				IParameter transducerIsCCLDPowered = systemParameters["TransducerIsCCLDPowered"];
				bool isCCLDPowered = transducerIsCCLDPowered.ValueBoolean;
				if (input == InputEnum.TopSocket)
				{
					if (isCCLDPowered == true)
					{
						PopUpAnswer answer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
						if (answer == PopUpAnswer.Cancel)
						{
							Leave();
							return;
						} // if
					} // if
				} // if

				calibration.CalibrationActive = true;
				startCalibrationInProgress = true;
				stateMachine.DoTransition(StateTransitions.Stop);
				frontend.DoInternalCalibration(); // Execute ISF on next reset
				frontend.CalibrationSignal = true;
				Init = true;
				CalibrationSettings(true);
				Init = false;
				stateMachine.DoTransition(StateTransitions.Start);
				stateMachine.DoTransition(StateTransitions.StartAfterInternalCalib);
				Leave();
				slowDisplayBuffer.SuspendUpdate = false;
				Enter();
				startCalibrationInProgress = false;
				Leave();
			}
			else
			{
				startCalibrationInProgress = false;
				Leave();
				throw new InvalidOperationException("MeasurementMachineSLMCPB.StartCalibration - must be 'Paused' before starting Calibration");
			} // else
		} // StartCalibration

		public override void StartUp()
		{
			Init = false;
			refCount = 0;
			Start();

			IPersistentDataProject recoveredProject = model.RecoveredProject;
			if (recoveredProject != null)
			{
				for (int j = 0; j < model.ModelUsers.Count; j++)
				{
					model.ModelUsers[j].WaitBusy(true);
				} // for


				// Recover to correct state
				model.SystemParameters["ProjectDirty"].SetValue(false);
				templateModel.RepairMarkers();

				for (int j = 0; j < model.ModelUsers.Count; j++)
				{
					model.ModelUsers[j].WaitBusy(false);
				} // for
			} // if

            bool reStartProject = (ConfigurationSettings.AppSettings["RestartProjectAutomatic"].ToUpper() == "YES");
            if (this.model.CurrentUser.initialLastMeasState == States.Active)
            {
                if ((this.model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB") ||
                    (this.model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingCPB") ||
                    (this.model.CurrentUser.LastTemplate.TemplateTypeName == "LoggingSLM"))
                {
                    if (reStartProject)
                    {
                        for (int j = 0; j < model.ModelUsers.Count; j++)
                        {
                            model.ModelUsers[j].WaitBusy(true);
                        } // for

                        bool continuousLogging = false;			
				        if(this.model.CurrentUser.LastTemplate.TemplateTypeName == "EnhancedLoggingCPB")
                        {
					        continuousLogging = setupParameters["ContinuousLogging"].ValueBoolean;
				        }

                        if (continuousLogging == true)
                        {
					        // Start logging - pause is the same
					        this.PauseContinue();
				        }
				        else
				        {
					        // We have o logging duration validate against actual elapsedTime
					        long totalLoggingDurationSeconds = (long)this.setupParameters["TotalLoggingTimespan"].ValueTimeSpan.TotalSeconds;

					        IParameterArray elapsedTimeParameterArray = (IParameterArray)outputParameters["ElapsedTime-Group"];
					        IParameter elapsedTimeParam = elapsedTimeParameterArray[0];
					        long elapsedTimeSeconds = (long)elapsedTimeParam.ValueTimeSpan.TotalSeconds;

					        if ((totalLoggingDurationSeconds - elapsedTimeSeconds) > 0) // Remaining time > 0
					        {
                                // Calculate the remaining time, and use that for PauseContinue
                                this.setupParameters["TotalLoggingTimespan"].ValueTimeSpan = this.setupParameters["TotalLoggingTimespan"].ValueTimeSpan - elapsedTimeParam.ValueTimeSpan;

                                this.PauseContinue();
					        }
				        }

                        // Set the initial state to something else (so the project is start...
                        this.model.CurrentUser.initialLastMeasState = States.Paused;

                        for (int j = 0; j < model.ModelUsers.Count; j++)
                        {
                            model.ModelUsers[j].WaitBusy(false);
                        } // for
                    }
                } // if
            }
        } // StartUp

        public override void Stop()
		{
			Enter();
			stateMachine.DoTransition(StateTransitions.Stop);
			Leave();
		} // Stop

        public override void StopCalibration()
		{
			Enter();

			if (!calibration.CalibrationActive || startCalibrationInProgress || stopCalibrationInProgress)
			{
				Leave();
				return;
			} // if

			stopCalibrationInProgress = true;
			stateMachine.DoTransition(StateTransitions.PauseContinue);
			Init = true;
			CalibrationSettings(false);
			Init = false;
			frontend.CalibrationSignal = false;
			stateMachine.DoTransition(StateTransitions.Start);
			Leave();
			calibration.CalibrationActive = false;
			stopCalibrationInProgress = false;
		} // StopCalibration

		public override void Store()
		{
			Enter();

			if (calibration.CalibrationActive)
			{
				Leave();
				return;
			} // if

			stateMachine.DoTransition(StateTransitions.Store);
			Leave();
    		slowDisplayBuffer.WaitForUpdateDone();
		} // Store

        public override void SuspendUpdate(bool suspend)
		{
			slowDisplayBuffer.SuspendUpdate = suspend;
			fastDisplayBuffer.SuspendUpdate = suspend;
		} // SuspendUpdate

		/// <summary>
		/// RS232 receiver shall be suspended
		/// </summary>
		public override void Suspend()
        {
            windScreenAutoDetectRunning = false;
            windScreenAutoDetectThread.Join();

            if (triggerInputSource != TriggerInputType.On)
            {
                StartStopTriggerInput(false);
            }

            Enter();
			frontend.Suspend();
			Leave();
		} // Suspend

		/// <summary>
		/// RS232 receiver does not need to be activated explicitly
		/// </summary>
		public override void UnSuspend()
		{
			Enter();
			frontend.UnSuspend();
           
            if (triggerInputSource != TriggerInputType.On)
            {
                StartStopTriggerInput(true);
            }

            windScreenAutoDetectRunning = true;
            windScreenAutoDetectThread = new Thread(new System.Threading.ThreadStart(WindScreenAutoDetectThread));
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0);

            Leave();
		} // UnSuspend

		/// <summary>
		/// create a persistent data annotation
		/// called from many different threads
		/// </summary>
		/// <param name="type">the annotation type</param>
		/// <param name="container">the persistent data annotation container to create the new annotation in</param>
		/// <param name="profileContainerAnnotations">container for profile annotations that must be disabled during creation</param>
		/// <param name="dateTimeZone">date and time to be used when deriving the annotation name</param>
		/// <returns>an IPersistentDataAnnotation interface if successful. Null otherwise [E.g. wrong state]</returns>
		public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
		{
			IPersistentDataAnnotation result = null;

			Enter();

			MeasurementMachineStates currentState = stateMachine.CurrentState;
			bool check = ((currentState == MeasurementMachineStates.Running) || (currentState == MeasurementMachineStates.Paused) || (currentState == MeasurementMachineStates.Stored));
		    if (check)
		    {
		        result = container.CreateAnnotationBegin(container.GenerateAnnotationName(type), type);
		    }
            
			Leave();

			return result;
		} // CreateAnnotation

        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            IPersistentDataAnnotation result = null;

            Enter();
            try
            {
                if ((stateMachine.CurrentState == MeasurementMachineStates.Running))
                {
                    string annotationName;
                    PersistentDataAnnotationType annotationType;

                    IPersistentDataAnnotationContainer currentAnnotationContainer = model.CurrentAnnotationContainer;
                    annotationType = PersistentDataAnnotationType.Sound;
                    annotationName = currentAnnotationContainer.GenerateAnnotationName(annotationType);

                    result = currentAnnotationContainer.CreateAnnotationBegin(annotationName, annotationType);
                } // if
            }
            finally
            {
                Leave();
            } // finally

            return result;
        } // CreateSoundAnnotation

        /// <summary>
        /// create a persistent data sound marker annotation
        /// called from many different threads
        /// </summary>
        public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
        {
        }

        private void StartStopTriggerInput(bool Start)
        {
            bool Leave = false;

            if (Start)
            {
                switch (triggerInputSource)
                {
                    case TriggerInputType.Matron:
                        if (frontend.MatronSupported && !frontend.MatronEnable)
                        {
                            frontend.MatronEnable = true;
                            Leave = true;
                        }

                        break;

                    case TriggerInputType.ExternalSource:
                        frontend.ExternalTriggerEnable = true;
                        Leave = true;
                        break;
                }

                if (Leave)
                {
                    triggerInputRunning = true;

                    // Start Thread
                    triggerInputThread = new Thread(new System.Threading.ThreadStart(ExecuteTriggerInput));
                    triggerInputThread.Name = "Trigger Input Thread";
                    triggerInputThread.Start();
                    triggerInputThread.SetThreadQuantum(0);
                }
            }
            else
            {
                switch (triggerInputSource)
                {
                    case TriggerInputType.Matron:
                        if (frontend.MatronSupported && frontend.MatronEnable)
                        {
                            ZH0666On = false;
                            frontend.MatronLed = ZH0666On;
                            triggerInputRunning = false;
                            frontend.StopWaitForMatronSwitch();
                            triggerInputThread.Join();
                            triggerInputThread = null;
                            frontend.MatronEnable = false;
                        }
                        break;

                    case TriggerInputType.ExternalSource:
                        triggerInputRunning = false;
                        triggerInputThread.Join();
                        triggerInputThread = null;
                        frontend.ExternalTriggerEnable = false;
                        break;
                }
            }
        }

        protected override void StopActiveEvents()
        {
            eventButtonOn = false;
            ZH0666On = false;

            if (frontend.MatronEnable)
			    frontend.MatronLed = ZH0666On;
        } // StopActiveEvents

        public override void ExecuteTriggerInput()
        {
            voltageLevelEvent = true;
            bool triggerLevelOn = false;

            while (triggerInputRunning)
            {
                switch (triggerInputSource)
                {
                    case TriggerInputType.Matron:
                        frontend.WaitForMatronSwitch();
                        EventZH0666();
                        break;

                    case TriggerInputType.ExternalSource:

						// Need greater resolution for triggering short duration signals, 0.5 Sec not good
						// For test and repair we left it 0,5 Sec
						Thread.Sleep(500);

                        bool triggerLevel = frontend.ExternalTrigger;

                        if (stateMachine.CurrentState == MeasurementMachineStates.Running)
                        {
                            if (voltageLevelEvent && soundRecordingBlock.MaxDurationExhausted == true)
                            {
                                // Reset the flag - so we do not restart PeakTriggerRecording
                                voltageLevelEvent = false;
                            } // if
                        }
                        else
                        {
                            voltageLevelEvent = false;
                        } // else

                        if (triggerLevel != triggerLevelOn)
                        {
                            levelCnt++;
                            if (levelCnt >= 2)       // Two times the same level
                            {
                                triggerLevelOn = triggerLevel;
                                levelCnt = 0;

                                if (triggerLevel == false)
                                {
                                    // Signal as low, trigger event
                                    voltageLevelEvent = true;
                                } // if
                            } // if                       
                        }
                        else
                        {
                            levelCnt = 0;
                        }

                        if (voltageLevelEvent)
                        {
                            EventVoltageLevel(triggerLevel);
                        }

                        break;

                } // switch
            } // while

        } // ExecuteTriggerInput

        /// <summary>
		/// called from measurement management thread, EventGenerator thread, EventVoltageLevelReceiver thread, ZH0666EventReceiver thread, MP3 co-codec thread
		/// </summary>
		public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
		{
            DateTimeZone startDateTime = new DateTimeZone(DateTime.MinValue);

            try
            {
                Enter();
                if ((actualRecordingMode == SoundRecordingMode.Off) || 
                    (stateMachine.CurrentState != MeasurementMachineStates.Running))
                {
                    return startDateTime;
                } // if

                if ((callersMode == SoundRecordingMode.Off) ||
                    (callersMode == SoundRecordingMode.ContinuousRecording) ||
                    (callersMode == SoundRecordingMode.PostContinuousRecording))
                {
                    throw new InvalidOperationException("MeasurementMachineSLMCPB.SoundRecording: callersMode not valid.");
                } // if
            
                return soundRecordingBlock.SetActiveEvent(callersMode, setSoundRecordingOn);
            }
            finally
            {
                Leave();
            }
        } // SoundRecording

		/// <summary>
		/// called when parameters are changed which may not be changed during measurement
		/// normally reset is not desirable, because a new measurement will be started which can last a long time
		/// so prompt the user to be sure, that staring a new measurement makes sense
		/// </summary>
		protected override void ActionsBeforeChange()
		{
			if (Init)
				return;

			if (refCount == 0)
			{
                Stop();
			} // if

			refCount++;
		} // ActionsBeforeChange

		/// <summary>
		/// called when parameters are changed which may not be changed during measurement
		/// this function assures, that measurement can be started again
		/// </summary>
		protected override void ActionsAfterChange()
		{
			if (Init)
				return;

			refCount--;
			if (refCount == 0)
			{
				Start();
				slowDisplayBuffer.SuspendUpdate = false;
			} // if
			else if (refCount < 0)
			{
				throw new Exception("Missing BeforeChangeHandler refCount < 0");
			} // else
		} // ActionsAfterChange

        protected virtual bool HasBeenMeasuringForLongPeriod()
        {
            Enter();
            try
            {
                if (stateMachine.CurrentState == MeasurementMachineStates.Running)
                {
                    return slowDisplayBuffer.ElapsedTime > 1000;
                } // if
                return false;
            }
            finally
            {
                Leave();
            } // finally
        } // HasBeenMeasuringForLongPeriod

        protected virtual bool IsMeasuring()
        {
            Enter();
            try
            {
                return ((stateMachine.CurrentState == MeasurementMachineStates.Running) ||
                  ((stateMachine.CurrentState == MeasurementMachineStates.Paused) && (slowDisplayBuffer.ElapsedTime != 0)));
            }
            finally
            {
                Leave();
            } // finally
        } // IsMeasuring

        protected override void PresetTimeAllowed(out bool allow)
		{
			allow = false;
            if (criticalSection.TryEnter())
            {
                if (stateMachine.CurrentState == MeasurementMachineStates.Running)
                {
                    allow = true;
                    // set new state of state machine
                    stateMachine.DoTransition(StateTransitions.PauseFromPresetTime);
                } // if
                criticalSection.Leave();
            } // if
        } // PresetTimeAllowed

        protected override void PresetTimeReached()
		{
			bool weLocked = TryEnter();
			
			// set new state of state machine
			stateMachine.DoTransition(StateTransitions.PresetTimeReached);

			TryLeave(weLocked);
		} // PresetTimeReached

		protected override bool SetupChangeWarningNeeded()
		{
			bool result = false;
			Enter();

		    if (stateMachine.CurrentState == MeasurementMachineStates.Paused || stateMachine.CurrentState == MeasurementMachineStates.Running)
		    {
                if (!calibration.CalibrationActive && (slowDisplayBuffer.ElapsedTime > 1000))
                {
                    result = true;
                } // if
            }

		    Leave();
			return result;
		} // SetupChangeWarningNeeded

		/// <summary>
		/// called from many different threads
		/// </summary>
		/// <returns>Space available for recording in bytes</returns>
		protected virtual long AvailableDiskSpace(bool StartMeasurement)
		{
			long result = 0;
		    long min_diskLeft = 0;
            try
			{
                if ((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    min_diskLeft = MinAvailableSpaceWithSound;
                }
                else
                {
                    min_diskLeft = MinAvailableSpace;
                } // if

                if (StartMeasurement)
                {
                    // To prevent start measurement directly followed by a HltaT message min_diskLeft is doubled when starting
                    min_diskLeft = 2 * min_diskLeft;
                }

                result = model.CurrentDevice.AvailableSpace - min_diskLeft;

				if (result < 0)
					result = 0;
			} // try
			catch (System.IO.IOException)
			{
				result = 0;
			} // catch

			return result;
		} // AvailableDiskSpace

		protected override TimeSpan TimeRemaining()
		{
			long diskSpace = AvailableDiskSpace(false);
			
			TimeSpan result = new TimeSpan(0, 0, slowDisplayBuffer.TimeRemaining);

			Enter();
			if (calibration.CalibrationActive)
			{
				Leave();
				return result;
			}
			Leave();

			if ((diskSpace == 0) && (stateMachine.CurrentState == MeasurementMachineStates.Running))
			{
				Enter();
				try
				{
					stateMachine.DoTransition(StateTransitions.PauseContinue);
				}
				finally
				{
					Leave();
				} // finally

				model.QueryUser(model.Localization.GetString("GUI.MeasPausedDiskFull"), PopUpButtons.Ok, PopUpSeverity.Error);
			}
			return result;
		} // TimeRemaining

		protected override void UpdateState(object o, TransitionArgs args)
		{
			switch(args.stateOutputs)
			{
				case StateOutputs.BufferOverrunInFrontend:
					outputParameters["FeedBack"].Value = FeedBack.BufOveRun;
                    soundRecordingBlock.WaitForSoundDone();
                    StopActiveEvents();
                    break;

				case StateOutputs.Start:
                    Unlock = true;
					frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    frontend.Reset();
					break;
				
				case StateOutputs.Continue:
					if (slowDisplayBuffer.ElapsedTime == 0)
					{
						outputParameters["FeedBack"].Value = FeedBack.StartedMeas;
                                                Unlock = true;
                                                frontend.Start();
                                                Unlock = false;

                                                SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                    }
                    else
                    {
                        outputParameters["FeedBack"].Value = FeedBack.ContinuedMeas;
                        Unlock = true;
                        frontend.Continue();
                        Unlock = false;
                    } // else

                    model.CurrentProject = null;
					break;

				case StateOutputs.Pause:
					outputParameters["FeedBack"].Value = FeedBack.Pause;
                    Unlock = true;
					frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    StopActiveEvents();

                    break;

                case StateOutputs.PauseStop:
                    Unlock = true;
					frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    RemoveSoundRecordingAnnotations();
					frontend.Stop();                    
                    Unlock = false;
                    SuspendUpdate(false);
                    slowDisplayBuffer.ResetParameters();
                    fastDisplayBuffer.ResetParameters();
				break;

				case StateOutputs.PauseStore:
					outputParameters["FeedBack"].Value = FeedBack.PausedByStore;
                    Unlock = true;
					frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    StopActiveEvents();
                    break;

				case StateOutputs.ResetStart:
					outputParameters["FeedBack"].Value = FeedBack.NewMeasAfterReset;
                    Unlock = true;
					frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    RemoveSoundRecordingAnnotations();
					frontend.Reset();

                    model.CurrentProject = null;

                    Unlock = true;
					frontend.Start();                    
                    Unlock = false;

                    SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                    break;

				case StateOutputs.PauseBackErase:
					outputParameters["FeedBack"].Value = FeedBack.PausedByBackErase;
                    Unlock = true;
					frontend.Pause();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    frontend.BackErase();
					break;

				case StateOutputs.PresetPause:
					outputParameters["FeedBack"].Value = FeedBack.PausedByPresetTime;
					StopActiveEvents();
					break;

				case StateOutputs.Stop:
                    Unlock = true;
					frontend.Stop();
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    RemoveSoundRecordingAnnotations();
                    SuspendUpdate(false);
                    slowDisplayBuffer.ResetParameters();
                    fastDisplayBuffer.ResetParameters();
                    break;

			    case StateOutputs.StoreMeasFromPaused:
                    Unlock = true;
                    soundRecordingBlock.WaitForSoundDone();
                    Unlock = false;
                    outputParameters["FeedBack"].Value = FeedBack.StoredMeas;
				    break;

				case StateOutputs.BackErase:
					if (leqAverager.BackEraseAllowed)
						outputParameters["FeedBack"].Value = FeedBack.BackErasedLastLeq;
					else
						outputParameters["FeedBack"].Value = FeedBack.NoActBackErase;
					frontend.BackErase();
					break;

				case StateOutputs.ResetStartFromStored:
					outputParameters["FeedBack"].Value = FeedBack.NewMeasAfterReset;
					frontend.Reset();
                    Unlock = true;
					frontend.Start();
                    Unlock = false;
                    model.CurrentProject = null;

                    SetProjectPrefixFromDate(new DateTimeZone(frontend.startDateTime));
                    break;

                case StateOutputs.Reset:
                    RemoveSoundRecordingAnnotations();
                    outputParameters["FeedBack"].Value = FeedBack.Stopped;
					frontend.Reset();

                    model.CurrentProject = null;
                    break;

				case StateOutputs.StartAfterInternalCalib:
					outputParameters["FeedBack"].Value = FeedBack.StartedMeas;
					frontend.Start();

					model.CurrentProject = null;
					break;

				case StateOutputs.NoFunction:
					outputParameters["FeedBack"].Value = FeedBack.NoFeedback;
					break;

				case StateOutputs.Nothing:
					break;

                default:
                    throw new Exception("Unknown output from measurement state machine:" + args.stateOutputs.ToString());
			} // switch

			outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
        }
        
        protected virtual void WaitForMajorState(bool wait)
		{
			if (wait)
			{
				stateEvent.WaitOne();
			} // if
		}  // WaitForMajorState

        private void RemoveSoundRecordingAnnotations()
        {
            try
            {
                IPersistentDataAnnotationCollection annotations = model.CurrentDevice.AnnotationJob.Annotations;
                ArrayList annotationToDelete = new ArrayList();
                int lastAnnotation = annotations.Count;
                for (int i = 0; i < lastAnnotation; i++)
                {
                    if (annotations[i].Type == PersistentDataAnnotationType.Sound)
                    {
                        // Put Annotation on list for deletion (because list is processed during enumeratuon, 
                        // ...can cause unpredictable results)
                        annotationToDelete.Add(annotations[i].Name);
                    }
                } // for

                // Delete prepared List with SoundAnnotations
                lastAnnotation = annotationToDelete.Count;
                for (int i = 0; i < lastAnnotation; i++)
                {
                    annotations[(string)annotationToDelete[i]].Delete();
                } // for
            }
            catch 
            {

            }
        } // RemoveSoundRecordingAnnotations

        protected virtual void CalibrationSettings(bool storeCurrentSettings)
		{
			IPersistentDataTransducerDatabase tdb = model.PersistentData.TransducerDatabase;
			IPersistentDataTransducer transducer = null;
			InputEnum input = (InputEnum)model.SetupParameters["Input"].Value;
			switch (input)
			{
				case InputEnum.TopSocket:
						transducer = tdb.TopSocketTransducer;
						break;
				case InputEnum.DirectInput:
						transducer = tdb.DirectTransducer;
						break;
				default:
						throw new InvalidOperationException(string.Format("MeasurementMachineSLMCPB.CalibrationSettings - unknown 'Input' value: {0}", input.ToString()));
			} // switch

			if (transducer == null)
				throw new InvalidOperationException(string.Format("MeasurementMachineSLMCPB.CalibrationSettings - no transducer defined for input: '{0}'", input.ToString()));

			IPersistentDataCalibrationHistory ch = transducer.CalibrationHistory;

			IPersistentDataCalibrator calibrator = tdb.CalibrationSetup.SelectedCalibrator(transducer.Family);

			if (storeCurrentSettings)
			{
				oldBroadBandFreqWeightParameter = (BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value;
				oldStopModeParameter = (StopMode)model.SetupParameters["StopMode"].Value;
				oldSensitivityParameter = model.SetupParameters["Sensitivity"].ValueSingle;
				oldMicrophoneType = frontend.MicrophoneType;
				oldHighPassFilter = frontend.HighPassFilter;

                oldSoundRecordingMode = (SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value;
                model.SetupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;

                switch (input)
				{
					case InputEnum.TopSocket:
						if (calibrator.CalibratorType == "4231")
						{
							calibration.AutomaticCalibration = true;
							if (transducer.IsFreeField)
							{
								calibration.CalibratorLevel = (calibrator.ReferenceLevel - 0.15);
							}
							else
							{
								calibration.CalibratorLevel = calibrator.ReferenceLevel;
							}
						}
						else
						{
							calibration.AutomaticCalibration = false;
							calibration.CalibratorLevel = calibrator.ReferenceLevel;
						}
						break;

					case InputEnum.DirectInput:
						calibration.AutomaticCalibration = false;
						calibration.CalibratorLevel = calibrator.ReferenceLevel;
						break;
				} //switch

				model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.NoWeighting;
				model.SetupParameters["StopMode"].Value = StopMode.Off;
				model.SetupParameters["Sensitivity"].ValueSingle = (float)transducer.NominalSensitivity;

				calibration.CurrentSensitivity = 93.98 - 20 * Math.Log10(transducer.NominalSensitivity);
				frontend.MicrophoneType = MicrophoneType.NormalBias;
				frontend.HighPassFilter = THpfFrequency.Unweighted;

				calibration.CurrentCalibrationState = CalibrationState.InProgress;
				return;
			} // if

			else
			{
				bool askToAccept = true;
				bool oldInit;

				// check if internal calibration went well
				if (calibration.CurrentCalibrationState == CalibrationState.Failed)
				{
					oldInit = Init;
					Init = false;
					stateMachine.DoTransition(StateTransitions.Stop);
					Init = oldInit;
					askToAccept = false;
					model.SetupParameters["Sensitivity"].ValueSingle = oldSensitivityParameter;
					calibration.CalibrationSuccess = false;
					calibration.CurrentCalibrationState = CalibrationState.Completed;
				}
				else if (calibration.CurrentCalibrationState == CalibrationState.Aborted)
				{
					model.SetupParameters["Sensitivity"].ValueSingle = oldSensitivityParameter;
					calibration.CalibrationSuccess = false;
					calibration.CurrentCalibrationState = CalibrationState.Failed;
					askToAccept = false;

					string result = model.Localization.GetString("CalibrationState.Enum.Failed");
					result += ".\r\n";
					result += model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");
					model.QueryUser(result, PopUpButtons.Ok, PopUpSeverity.Warning);

					oldInit = Init;
					Init = false;
					stateMachine.DoTransition(StateTransitions.Stop);
					Init = oldInit;
				}
					// external calibration -- do it on 2270
				else if ((ch.InitialCalibration != null) && (input == InputEnum.TopSocket) && (ch.InitialCalibration.Input == InputEnum.TopSocket))
				{
					double initialSensitivity = ch.InitialCalibration.Sensitivity;
					initialSensitivity = 93.98 - 20 * Math.Log10(initialSensitivity);

					if (((calibration.CalculatedSensitivity) > (initialSensitivity + 1.5)) ||
						((calibration.CalculatedSensitivity) < (initialSensitivity - 1.5)))
					{
						model.SetupParameters["Sensitivity"].ValueSingle = oldSensitivityParameter;
						calibration.CalibrationSuccess = false;
						calibration.CurrentCalibrationState = CalibrationState.Failed;
						askToAccept = false;

						string result = model.Localization.GetString("CalibrationState.Enum.Failed");
						result += ".\r\n";
						result += model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");
						model.QueryUser(result, PopUpButtons.Ok, PopUpSeverity.Warning);

						oldInit = Init;
						Init = false;
						stateMachine.DoTransition(StateTransitions.Stop);
						Init = oldInit;
					} 
				} // if

				if (askToAccept)
				{                   
                    IParameter deviationParameter = model.SystemParameters["CalibrationDeviationFromInitial"];
                    string deviationUnit = deviationParameter.UnitOutput != null && deviationParameter.UnitOutput.UnitText != null ? " " + deviationParameter.UnitOutput.UnitText : "";
                    IParameter senstivityParameter = model.SystemParameters["CalibrationSensitivity"];
                    string sensitivityUnit = senstivityParameter.UnitOutput != null && senstivityParameter.UnitOutput.UnitText != null ? " " + senstivityParameter.UnitOutput.UnitText : "";

					// not done yet -- ask for acceptance
					float newSensitivity = (float)Math.Pow(10, (93.98 - calibration.CalculatedSensitivity) / 20);
                    string result = string.Format(System.Globalization.CultureInfo.InvariantCulture, model.Localization.GetString("GUI.Calibration.NewSensitivity"), newSensitivity* 1000);
                    result = result + sensitivityUnit + "\r\n";
					double sensitivityDiff = 20*Math.Log10(newSensitivity/oldSensitivityParameter);
                    result = result + string.Format(System.Globalization.CultureInfo.InvariantCulture, model.Localization.GetString("GUI.Calibration.Deviation"), sensitivityDiff);
                    result = result + deviationUnit + "\r\n\r\n";


					result += model.Localization.GetString("GUI.Calibration.AcceptCalibration");
                    model.SystemParameters["LastCalibrationSensitivity"].ValueSingle = newSensitivity;
					PopUpAnswer answer = model.QueryUser(result, PopUpButtons.YesAndNo, PopUpSeverity.Information);

					oldInit = Init;
					Init = false;
					stateMachine.DoTransition(StateTransitions.Stop);
					Init = oldInit;

					if (answer == PopUpAnswer.Accept)
					{
						model.SetupParameters["Sensitivity"].ValueSingle = newSensitivity;
						calibration.CalibrationSuccess = true;
						calibration.CurrentCalibrationState = CalibrationState.Accepted;
					}
					else
					{
						model.SetupParameters["Sensitivity"].ValueSingle = oldSensitivityParameter;
						calibration.CalibrationSuccess = false;
						calibration.CurrentCalibrationState = CalibrationState.Failed;
					} // else
				} // if
			} // if
			model.SetupParameters["BroadBandFreqWeight"].Value = oldBroadBandFreqWeightParameter;
			model.SetupParameters["StopMode"].Value = oldStopModeParameter;
			frontend.MicrophoneType = oldMicrophoneType;
			frontend.HighPassFilter = oldHighPassFilter;
            model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;
        } // CalibrationSettings
    }
}
