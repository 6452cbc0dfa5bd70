/*
 * Adds band analysis to the sound level meter machine it extends. It creates statistics, max/min
 * and Leq averager blocks for the CPB bands and wires them from the frontend's channel 1 CPB
 * outputs into the slow and fast display buffers. It then keeps the frontend, those blocks and the
 * display outputs in step with setup parameters. Before-change handlers ask for confirmation and
 * veto declined edits. After-change handlers push the new value out and mark the setup as changed.
 * Lower and higher frequency pairs, for the TaiSIL band range and for the noise generator, have
 * their allowed lists cut against each other, and a displaced value is snapped to the nearest
 * remaining frequency in hertz.
 */
using System;
using System.Text;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Each factory and connection override below first runs the SLM step and then the CPB step.
    /// This keeps the inherited blocks in place while adding the CPB ones. Handlers are attached by
    /// InitializeExtraSetupParameterEvents and detached by DisconnectSetupParameterEventHandlers.
    /// The two methods must list the same parameter and handler pairs, because a -= only removes
    /// the delegate that a matching += added.
    /// </summary>
    public class MeasurementMachineCPB : MeasurementMachineSLM
    {
        /// <summary>
        /// Names which side of a frequency pair changed. SetLower cuts the higher parameter's list
        /// so it starts at the new lower value. SetHigher cuts the lower parameter's list so it
        /// ends at the new higher value. SetBandwidth rebuilds both lists from a fresh full list.
        /// </summary>
        private enum AdjustFreqType
        {
            SetLower,
            SetHigher,
            SetBandwidth,
        }

        /// <summary>
        /// Created in CreateCPBFunctionBlocks, fed from the frontend in
        /// ConnectCPBFunctionBlocksToFrontend, and disposed and set to null in Dispose. Its
        /// after-change handler null-checks it, so a parameter change after disposal skips it.
        /// </summary>
        protected StatisticsCpb statisticsCpb;
        /// <summary>
        /// Receives the CPB max and min inputs from channel 1 and feeds the slow display buffer's
        /// Lmax and Lmin CPB inputs.
        /// </summary>
        protected MaxMinCpb maxMinCpb;
        /// <summary>
        /// Owns the band Leq and the SIL-style outputs shown on the slow display. Its lower and
        /// higher band indexes follow the TaiSIL frequency parameters. Its DSP bandwidth and CPB
        /// weighting follow the bandwidth and weighting handlers.
        /// </summary>
        protected LeqAveragerCpb leqAveragerCpb;

        /// <summary>
        /// All construction is done by the base class. The measurementsSupported flag chosen here
        /// decides, throughout this class, whether settings go to the frontend or are only kept in
        /// parameters.
        /// </summary>
        public MeasurementMachineCPB(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported)
        {
        }

        /// <summary>
        /// The disposed flag makes a second call do nothing. The three CPB blocks are disposed only
        /// on an explicit dispose, while base.Dispose runs in both cases. Nulling each block lets
        /// later null-checked handlers skip it instead of touching a disposed object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (statisticsCpb != null)
                    {
                        statisticsCpb.Dispose();
                        statisticsCpb = null;
                    }
                    if (leqAveragerCpb != null)
                    {
                        leqAveragerCpb.Dispose();
                        leqAveragerCpb = null;
                    }
                    if (maxMinCpb != null)
                    {
                        maxMinCpb.Dispose();
                        maxMinCpb = null;
                    }
                    // Unsubscribes the same seven LANCPB outputs that Initialize subscribed.
                    for (int i = 0; i < 7; i++)
                    {
                        // The names are built as "LANCPB1" through "LANCPB7". A missing output is
                        // skipped, just as Initialize skipped it when subscribing.
                        IParameter outputParameter = this.outputParameters["LANCPB" + (i + 1).ToString()];
                        if (outputParameter != null)
                        {
                            outputParameter.EventChanged -= MeasurementMachine_EventChanged;
                        }
                    }
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// After a language change, every weighting is applied again to both output sets, and the
        /// percentile and TaiSIL labels are rebuilt. This is needed because those labels come from
        /// localized strings. The handler tests Part as a bit flag, so any change that includes the
        /// value bit triggers it.
        /// </summary>
        protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            if ((eventArgs.Part & ParameterChange.Value) != 0)
            {
                BroadBandFreqWeight freqWeight;
                FreqWeight peakFreqWeight;
                // With a frontend, its current settings are taken as the source. Without one, the
                // stored setup parameter values are used. The broadband weighting is read from
                // this machine's setupParameters and the peak weighting from the model's
                // SetupParameters.
                if (measurementsSupported)
                {
                    freqWeight = frontend.Settings.BroadBandFreqWeight;
                    peakFreqWeight = frontend.Settings.PeakFreqWeight;
                }
                else
                {
                    freqWeight = (BroadBandFreqWeight)setupParameters["BroadBandFreqWeight"].Value;
                    peakFreqWeight = (FreqWeight)model.SetupParameters["PeakFreqWeight"].Value;
                }
                DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, freqWeight);
                DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, freqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
                // The CPB weighting follows the same frontend-or-parameter rule as the broadband
                // and peak weightings just above.
                FreqWeight cpbFreqWeight;
                if (measurementsSupported)
                {
                    cpbFreqWeight = frontend.Settings.CpbFreqWeight;
                }
                else
                {
                    cpbFreqWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;
                }
                DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
                DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
                // Both the CPB and the general percentile outputs are refreshed, so their names
                // match the new language.
                PostProcessingCpb.GetSetPercentiles(model);
                PostProcessing.GetSetPercentiles(model);
                LAeqdTName();
                // Rebuilds the TaiSIL label with the newly localized weighting name and the
                // current band range.
                TaiSILSetFrequencyNames();
            }
        }

        /// <summary>
        /// This and the other before-change handlers reject the set when the user declines the
        /// setup-change prompt. Confirmed changes first run ActionsBeforeChange.
        /// </summary>
        protected virtual void StatisticsBaseCpbBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // A sender that is not an IParameter is ignored, and the change then goes through
            // without a prompt.
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            // Only a change of the value itself is confirmed. A defaulted or undefined part passes
            // without asking.
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards CPBBandwidth. A confirmed change leads to CpbBandwidthAfterChangeHandler, which
        /// rebuilds both band lists and chooses the DSP program.
        /// </summary>
        protected virtual void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the TaiSIL lower frequency. After confirmation,
        /// TaiSILLowerFrequencyAfterChangeHandler renames the output and cuts the higher list.
        /// </summary>
        protected virtual void TaiSILLowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the TaiSIL higher frequency. After confirmation,
        /// TaiSILHigherFrequencyAfterChangeHandler renames the output and cuts the lower list.
        /// </summary>
        protected virtual void TaiSILHigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the CPB weighting. The matching after-change handler pushes the accepted
        /// weighting to the frontend, the averager and both display output sets.
        /// </summary>
        protected virtual void CpbFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the generator type, whose after-change handler switches the other generator
        /// parameters on or off.
        /// </summary>
        protected virtual void GeneratorTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the noise type, which the after-change handler maps to pink or white on the
        /// frontend.
        /// </summary>
        protected virtual void NoiseTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the noise level, which the after-change handler passes unchanged to the frontend.
        /// </summary>
        protected virtual void NoiseLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the generator lower frequency. After confirmation, the higher list is cut to
        /// start at the new value.
        /// </summary>
        protected virtual void GeneratorLowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the generator higher frequency. After confirmation, the lower list is cut to end
        /// at the new value.
        /// </summary>
        protected virtual void GeneratorHigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the sound source equalization, which is sent to the frontend after the change.
        /// </summary>
        protected virtual void SoundSourceEqualizationTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the build-up time, which the after-change handler stores in a field.
        /// </summary>
        protected virtual void BuildUpTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Guards the escape time. Its after-change handler only flags the setup as changed.
        /// </summary>
        protected virtual void EscapeTimeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            ParameterChange what = eventArgs.Part;
            if (what != ParameterChange.Value)
                return;
            if (ConfirmChange(ConfirmedChange.Setup))
            {
                ActionsBeforeChange();
            }
            else
            {
                eventArgs.Fail = true;
            }
        }

        /// <summary>
        /// Sets which generator parameters can be edited. The result depends on the AuxOutput setup
        /// parameter and on this parameter's own value. Value and Defaulted do the full update.
        /// Undefined only marks the setup as changed, and any other part is ignored.
        /// </summary>
        protected virtual void GeneratorTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // Generator settings are enabled only when the aux output drives the noise
                        // generator. With an external generator, only type and timing can be
                        // edited.
                        if ((AUXOutputType)setupParameters["AuxOutput"].Value == AUXOutputType.Generator)
                        {
                            // With the aux output on the generator: an internal generator enables
                            // all eight parameters, and an external one leaves only type, build-up
                            // time and escape time enabled.
                            if ((GeneratorType)parameter.Value == GeneratorType.Internal)
                            {
                                setupParameters["GeneratorType"].Enabled = true;
                                setupParameters["NoiseType"].Enabled = true;
                                setupParameters["NoiseLevel"].Enabled = true;
                                setupParameters["BuildUpTime"].Enabled = true;
                                setupParameters["EscapeTime"].Enabled = true;
                                setupParameters["GeneratorHigherFrequency"].Enabled = true;
                                setupParameters["GeneratorLowerFrequency"].Enabled = true;
                                setupParameters["SoundSourceEqualizationType"].Enabled = true;
                            }
                            else
                            {
                                setupParameters["GeneratorType"].Enabled = true;
                                setupParameters["NoiseType"].Enabled = false;
                                setupParameters["NoiseLevel"].Enabled = false;
                                setupParameters["BuildUpTime"].Enabled = true;
                                setupParameters["EscapeTime"].Enabled = true;
                                setupParameters["GeneratorHigherFrequency"].Enabled = false;
                                setupParameters["GeneratorLowerFrequency"].Enabled = false;
                                setupParameters["SoundSourceEqualizationType"].Enabled = false;
                            }
                        }
                        else
                        {
                            setupParameters["GeneratorType"].Enabled = false;
                            setupParameters["NoiseType"].Enabled = false;
                            setupParameters["NoiseLevel"].Enabled = false;
                            setupParameters["BuildUpTime"].Enabled = false;
                            setupParameters["EscapeTime"].Enabled = false;
                            setupParameters["GeneratorHigherFrequency"].Enabled = false;
                            setupParameters["GeneratorLowerFrequency"].Enabled = false;
                            setupParameters["SoundSourceEqualizationType"].Enabled = false;
                        }
                        // The frontend's internal flag is updated even when the aux output is not
                        // the generator and every generator parameter is disabled.
                        if (measurementsSupported)
                        {
                            frontend.Settings.NoiseGeneratorInternal = ((GeneratorType)parameter.Value == GeneratorType.Internal);
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Maps the setup noise type onto the frontend's generator type. Pink stays pink, and every
        /// other value is sent as white.
        /// </summary>
        protected virtual void NoiseTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        if (measurementsSupported)
                        {
                            if ((NoiseType)parameter.Value == NoiseType.Pink)
                            {
                                frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.Pink;
                            }
                            else
                            {
                                frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.White;
                            }
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The level is passed as a single-precision value, in the units the frontend uses.
        /// InitializeExtraSetupParameters starts it at -3.0.
        /// </summary>
        protected virtual void NoiseLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        if (measurementsSupported)
                        {
                            frontend.Settings.NoiseGeneratorLevel = parameter.ValueSingle;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The setup value is cast straight to SoundSourceEqualizationType. This relies on the
        /// parameter holding that enum type.
        /// </summary>
        protected virtual void SoundSourceEqualizationTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        if (measurementsSupported)
                        {
                            frontend.Settings.NoiseGeneratorEqualization = (SoundSourceEqualizationType)parameter.Value;
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Unlike the other generator settings, build-up time is stored in a field even when
        /// measurements are unsupported. InitializeExtraSetupParameters starts it at 1.
        /// </summary>
        protected virtual void BuildUpTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // Build-up time is kept in a field for later use. Escape time has no value
                        // stored here.
                        buildUpTime = parameter.ValueInt32;
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// No value is forwarded anywhere, so a change only runs ActionsAfterChange and marks the
        /// setup changed. InitializeExtraSetupParameters starts it at 3.
        /// </summary>
        protected virtual void EscapeTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Refreshes only the percentile named by the changed parameter, in both the general and
        /// the CPB post-processing. Unlike the handlers above, it skips ActionsAfterChange and
        /// reports through SetupParameterNotCriticalChanged.
        /// </summary>
        protected override void StatisticsPercentileNParameterAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        PostProcessing.GetSetPercentile(model, parameter.Name);
                        PostProcessingCpb.GetSetPercentile(model, parameter.Name);
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    {
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// A new higher value cuts the lower parameter's list to end at it, then sends the index
        /// range to the frontend.
        /// </summary>
        protected virtual void GeneratorHigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        AdjustGeneratorFrequencyRange(AdjustFreqType.SetHigher);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A new lower value cuts the higher parameter's list to start at it, then sends the index
        /// range to the frontend.
        /// </summary>
        protected virtual void GeneratorLowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        AdjustGeneratorFrequencyRange(AdjustFreqType.SetLower);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A bandwidth change reaches the generator lists, the TaiSIL lists, the DSP program, the
        /// tone processor, the averager, the display and statistics blocks, and the number of
        /// tones. The frequency lists change first, and the DSP program is chosen from the new
        /// bandwidth afterwards.
        /// </summary>
        protected virtual void CpbBandwidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        DSPCpbBandwidth dSPCpbBandwidth;

                        // May be null. The branch below then falls back to the non-extended
                        // programs.
                        IParameter parameterExtendedLowFrequency = setupParameters["ExtendedLowFrequency"];

                        // Generator and band ranges are rebuilt before the DSP program is chosen,
                        // so the frequency lists match the new bandwidth before the frontend
                        // changes.
                        AdjustGeneratorFrequencyRange(AdjustFreqType.SetBandwidth);
                        TaiSILAdjustFrequencyRange(AdjustFreqType.SetBandwidth);

                        if (parameterExtendedLowFrequency != null)
                        {
                            if (parameterExtendedLowFrequency.ValueBoolean)
                            {
                                // The DSP program comes from both the bandwidth and the extended
                                // low-frequency flag. If that flag parameter is missing, the
                                // non-extended programs are used.
                                dSPCpbBandwidth = ((CpbBandwidth)parameter.Value == CpbBandwidth.Octaves) ?
                                    DSPCpbBandwidth.ExtendedLowOctaves : DSPCpbBandwidth.ExtendedLowThirdOctaves;
                            }
                            else
                            {
                                dSPCpbBandwidth = ((CpbBandwidth)parameter.Value == CpbBandwidth.Octaves) ?
                                    DSPCpbBandwidth.Octaves : DSPCpbBandwidth.ThirdOctaves;
                            }
                        }
                        else
                            dSPCpbBandwidth = ((CpbBandwidth)parameter.Value == CpbBandwidth.Octaves) ?
                                DSPCpbBandwidth.Octaves : DSPCpbBandwidth.ThirdOctaves;

                        // The tone processor exists only when the tone license was available at
                        // Initialize, so it is checked before use.
                        if (toneProc != null)
                        {
                            toneProc.DspCPBBandwidthForTA = dSPCpbBandwidth;
                        }
                        if (leqAveragerCpb != null)
                        {
                            leqAveragerCpb.DSPBandwidth = dSPCpbBandwidth;
                        }
                        // Without measurement support, the program is still stored in the local
                        // blocks but never reaches a frontend.
                        if (measurementsSupported)
                        {
                            frontend.Settings.DSPProgram = dSPCpbBandwidth;
                        }
                        SetDspCpbBandwidth(dSPCpbBandwidth);
                        // Number of tones is reset to 0 only in octave mode.
                        if ((CpbBandwidth)parameter.Value == CpbBandwidth.Octaves &&
                            model.OutputParameters["NumberOfTones"] != null)
                        {
                            model.OutputParameters["NumberOfTones"].SetValue(0);
                        }
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The label is rebuilt from the new lower value before the higher list is cut to start at
        /// it.
        /// </summary>
        protected virtual void TaiSILLowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // These handlers have no validity branch, so a validity change does not
                        // mark the setup as changed.
                        TaiSILSetFrequencyNames();
                        TaiSILAdjustFrequencyRange(AdjustFreqType.SetLower);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// The label is rebuilt from the new higher value before the lower list is cut to end at
        /// it.
        /// </summary>
        protected virtual void TaiSILHigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        TaiSILSetFrequencyNames();
                        TaiSILAdjustFrequencyRange(AdjustFreqType.SetHigher);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the CPB TaiSIL output label from the weighting name and the chosen range, using
        /// the system's decimal point. Example: "LAeq (100-3,15 k)" uses ',' as the point. Any
        /// weighting not listed keeps the previous label, and the range text is still added to it.
        /// </summary>
        internal void TaiSILSetFrequencyNames()
        {
            // Both values are used as the list text, with only '.' swapped for the chosen decimal
            // point. With DecimalPoint ",", a value "3.15" is shown as "3,15".
            string lowerFreq = setupParameters["LACZeqLowerFrequency"].ValueString;
            string higherFreq = setupParameters["LACZeqHigherFrequency"].ValueString;
            string decimalPoint = systemParameters["DecimalPoint"].ValueString;
            string freqText = string.Format(" ({0}-{1})",
                lowerFreq.Replace(".", decimalPoint), higherFreq.Replace(".", decimalPoint));

            // The CPBTaiSIL output and the CpbFreqWeight setup parameter are used without null
            // checks, so both must exist.
            IParameter parameter2 = model.OutputParameters["CPBTaiSIL"];
            FreqWeight freqWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;
            switch (freqWeight)
            {
                case FreqWeight.A:
                    parameter2.LocalName = model.Localization.GetString("LAeq.LocalName");
                    break;
                case FreqWeight.B:
                    parameter2.LocalName = model.Localization.GetString("LBeq.LocalName");
                    break;
                case FreqWeight.C:
                    parameter2.LocalName = model.Localization.GetString("LCeq.LocalName");
                    break;
                case FreqWeight.Z:
                    parameter2.LocalName = model.Localization.GetString("LZeq.LocalName");
                    break;
            }
            parameter2.LocalName = parameter2.LocalName + freqText;
        }

        /// <summary>
        /// Keeps the TaiSIL lower frequency from going above the higher one. The list on the
        /// opposite parameter is cut against the full band list from TaiSILSetFrequencyList.
        /// Nothing happens if either parameter is missing. The first element of each value domain
        /// must be an explicit list, or the cast throws.
        /// </summary>
        private void TaiSILAdjustFrequencyRange(AdjustFreqType adjust)
        {
            IParameter parameterLowerFreq = this.setupParameters["LACZeqLowerFrequency"];
            IParameter parameterHigherFreq = this.setupParameters["LACZeqHigherFrequency"];
            if ((parameterLowerFreq != null) && (parameterHigherFreq != null))
            {
                string[] newFreqList;
                switch (adjust)
                {
                    case AdjustFreqType.SetLower:
                        {
                            IParameter adjustParameter = parameterHigherFreq;
                            string oldFrequency = adjustParameter.ValueString;
                            // The cut list replaces the higher parameter's choices. The full list
                            // always comes fresh from TaiSILSetFrequencyList, so an earlier cut
                            // does not build up.
                            IValueDomainExplicitList adjustDomain = (IValueDomainExplicitList)adjustParameter.ValueDomain.Elements[0];
                            string[] freqList = TaiSILSetFrequencyList();

                            int index = 0;
                            for (int i = 0; i < freqList.Length; i++)
                            {
                                if (parameterLowerFreq.ValueString == freqList[i])
                                {
                                    index = i;
                                    if (measurementsSupported)
                                    {
                                        // The averager gets the position in the full band list,
                                        // not in the cut list, so the SIL band range follows the
                                        // selection. This is skipped when measurements are
                                        // unsupported, because no averager exists then.
                                        leqAveragerCpb.LowerFrequencyIndex = i;
                                    }
                                    break;
                                }
                            }
                            // Keeps the tail of the list from the selected lower frequency onward,
                            // so the higher frequency can never be set below the lower one. If the
                            // lower value is not in the list, index stays 0 and the whole list is
                            // kept.
                            int len = freqList.Length - index;
                            // Example: with 10 bands and the lower value at index 3, len is 7, so
                            // the higher list becomes entries 3 through 9.
                            newFreqList = new string[len];
                            for (int i = 0; i < len; i++)
                            {
                                newFreqList[i] = freqList[i + index];
                            }
                            adjustDomain.ListValues = newFreqList;
                            // Setting ListValues can change the parameter's current value when the
                            // old one falls outside the new list. In that case the old value is
                            // put back as the nearest frequency that is still allowed, rather than
                            // whatever the domain picked.
                            if (oldFrequency != adjustParameter.ValueString)
                            {
                                adjustParameter.Value = GetNewFrequencyFromOld(oldFrequency, newFreqList);
                            }
                            break;
                        }
                    case AdjustFreqType.SetHigher:
                        {
                            // The mirror of SetLower. Here the higher value fixes the end of the
                            // lower parameter's list.
                            IParameter adjustParameter = parameterLowerFreq;
                            string oldFrequency = adjustParameter.ValueString;
                            IValueDomainExplicitList adjustDomain = (IValueDomainExplicitList)adjustParameter.ValueDomain.Elements[0];
                            string[] freqList = TaiSILSetFrequencyList();

                            int index = 0;
                            for (int i = 0; i < freqList.Length; i++)
                            {
                                if (parameterHigherFreq.ValueString == freqList[i])
                                {
                                    index = i;
                                    if (measurementsSupported)
                                    {
                                        leqAveragerCpb.HigherFrequencyIndex = i;
                                    }
                                    break;
                                }
                            }
                            // Keeps the head of the list up to and including the selected higher
                            // frequency, so the lower frequency can never be set above it. If the
                            // higher value is not found, only the first entry is kept.
                            newFreqList = new string[index + 1];
                            for (int i = 0; i < index + 1; i++)
                            {
                                newFreqList[i] = freqList[i];
                            }
                            adjustDomain.ListValues = newFreqList;
                            if (oldFrequency != adjustParameter.ValueString)
                            {
                                adjustParameter.Value = GetNewFrequencyFromOld(oldFrequency, newFreqList);
                            }
                            break;
                        }
                    case AdjustFreqType.SetBandwidth:
                        {
                            // Lower goes first so the higher list is narrowed before the lower
                            // list is narrowed against the higher value.
                            TaiSILAdjustFrequencyRange(AdjustFreqType.SetLower);
                            TaiSILAdjustFrequencyRange(AdjustFreqType.SetHigher);
                            break;
                        }

                }
            }
        }

        /// <summary>
        /// Picks the band list from bandwidth and the extended low-frequency flag. The
        /// ExtendedLowFrequency parameter must exist here, since it is not null-checked.
        /// </summary>
        protected virtual string[] TaiSILSetFrequencyList()
        {
            // Only ThirdOctaves picks a third-octave list. Any other bandwidth value gets an
            // octave list, plain or extended depending on the flag.
            CpbBandwidth cpbBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;
            IParameter parameterExtendedLowFrequency = this.setupParameters["ExtendedLowFrequency"];

            string[] freqList;

            if (parameterExtendedLowFrequency.ValueBoolean)
            {
                freqList = cpbBandwidth == CpbBandwidth.ThirdOctaves ?
                    CPBParameterGroup.ExtendedThirdFrequencyList : CPBParameterGroup.ExtendedFrequencyList;
            }
            else
            {
                freqList = cpbBandwidth == CpbBandwidth.ThirdOctaves ?
                    CPBParameterGroup.ThirdFrequencyList : CPBParameterGroup.FrequencyList;
            }

            return freqList;
        }

        /// <summary>
        /// A decimal point change only alters how the TaiSIL values are written. The label and both
        /// lists are rebuilt, and the setup is not marked as changed.
        /// </summary>
        protected virtual void DecimalPointAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        TaiSILSetFrequencyNames();
                        TaiSILAdjustFrequencyRange(AdjustFreqType.SetBandwidth);
                        break;
                    }
            }
        }

        /// <summary>
        /// Does for the noise generator what TaiSILAdjustFrequencyRange does for the TaiSIL range,
        /// using the generator band lists. After any adjustment it converts both current list
        /// positions into frontend band indexes. Nothing happens if either generator parameter is
        /// missing.
        /// </summary>
        private void AdjustGeneratorFrequencyRange(AdjustFreqType adjust)
        {
            // Only ThirdOctaves selects FrequencyList. Every other bandwidth uses FrequencyListO.
            CpbBandwidth bandwidth = (CpbBandwidth)(setupParameters["CPBBandwidth"].Value);
            IParameter parameterLowerFreq = this.setupParameters["GeneratorLowerFrequency"];
            IParameter parameterHigherFreq = this.setupParameters["GeneratorHigherFrequency"];
            if ((parameterLowerFreq != null) && (parameterHigherFreq != null))
            {
                string[] newFreqList;
                switch (adjust)
                {

                    case AdjustFreqType.SetLower:
                        {
                            IParameter adjustParameter = parameterHigherFreq;
                            string oldFrequency = adjustParameter.ValueString;
                            IValueDomainExplicitList adjustDomain = (IValueDomainExplicitList)adjustParameter.ValueDomain.Elements[0];
                            string[] freqList = bandwidth == CpbBandwidth.ThirdOctaves ?
                                GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;

                            int index = 0;
                            for (int i = 0; i < freqList.Length; i++)
                            {
                                if (parameterLowerFreq.ValueString == freqList[i])
                                {
                                    index = i;
                                    break;
                                }
                            }
                            int len = freqList.Length - index;
                            newFreqList = new string[len];
                            // Example: with the lower value at index 2 of an 8-entry list, len is
                            // 6, so the higher list holds entries 2 through 7.
                            for (int i = 0; i < len; i++)
                            {
                                newFreqList[i] = freqList[i + index];
                            }
                            adjustDomain.ListValues = newFreqList;
                            if (oldFrequency != adjustParameter.ValueString)
                            {
                                adjustParameter.Value = GetNewFrequencyFromOld(oldFrequency, newFreqList);
                            }

                            break;
                        }
                    case AdjustFreqType.SetHigher:
                        {
                            IParameter adjustParameter = parameterLowerFreq;
                            string oldFrequency = adjustParameter.ValueString;
                            IValueDomainExplicitList adjustDomain = (IValueDomainExplicitList)adjustParameter.ValueDomain.Elements[0];
                            string[] freqList = bandwidth == CpbBandwidth.ThirdOctaves ?
                                GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;

                            int index = 0;
                            for (int i = 0; i < freqList.Length; i++)
                            {
                                if (parameterHigherFreq.ValueString == freqList[i])
                                {
                                    index = i;
                                    break;
                                }
                            }
                            // Example: with the higher value at index 4, the lower list holds
                            // entries 0 through 4.
                            newFreqList = new string[index + 1];
                            for (int i = 0; i < index + 1; i++)
                            {
                                newFreqList[i] = freqList[i];
                            }
                            adjustDomain.ListValues = newFreqList;
                            if (oldFrequency != adjustParameter.ValueString)
                            {
                                adjustParameter.Value = GetNewFrequencyFromOld(oldFrequency, newFreqList);
                            }
                            break;
                        }
                    case AdjustFreqType.SetBandwidth:
                        {
                            IParameter adjustParameter = parameterLowerFreq;
                            string oldFrequency = adjustParameter.ValueString;
                            IValueDomainExplicitList adjustDomain = (IValueDomainExplicitList)adjustParameter.ValueDomain.Elements[0];
                            string[] freqList = bandwidth == CpbBandwidth.ThirdOctaves ?
                                GeneratorSetupParameterGroup.FrequencyList : GeneratorSetupParameterGroup.FrequencyListO;
                            // The lower parameter first gets the whole list for the new bandwidth,
                            // so its value can be snapped to the nearest band of that bandwidth.
                            adjustDomain.ListValues = freqList;
                            if (oldFrequency != adjustParameter.ValueString)
                            {
                                adjustParameter.Value = GetNewFrequencyFromOld(oldFrequency, freqList);
                            }
                            // Bandwidth change order: first rebuild the full list for the lower
                            // frequency and snap it to the nearest entry, then cut the higher list
                            // to start at it, then cut the lower list to end at the higher value.
                            // Swapping these steps could leave lower above higher.
                            AdjustGeneratorFrequencyRange(AdjustFreqType.SetLower);
                            adjustParameter = parameterHigherFreq;
                            // The old value is read again after SetLower may have moved it. The
                            // comparison below only does something if the higher value differs
                            // from what it held at this point.
                            oldFrequency = adjustParameter.ValueString;
                            if (oldFrequency != adjustParameter.ValueString)
                            {
                                adjustParameter.Value = GetNewFrequencyFromOld(oldFrequency, freqList);
                            }
                            AdjustGeneratorFrequencyRange(AdjustFreqType.SetHigher);
                            break;
                        }
                }
                // The offset moves a displayed-list index onto the frontend's band numbering: 17
                // for third-octave, 6 for octave. The higher index is counted on top of the lower
                // index, not on top of the offset, because the higher list starts at the lower
                // frequency. Example: third-octave, lower at position 2 and higher at position 5
                // of their lists gives lower 19 and higher 24.
                short indexOffset = (short)(bandwidth == CpbBandwidth.ThirdOctaves ? 17 : 6);
                short indexLowerFreq = (short)(ModelParameterGroup.ValueDomainIndexString(parameterLowerFreq) + indexOffset);
                // The higher index only comes out right if the higher parameter's domain was
                // already cut to begin at the lower frequency. The SetLower adjustment does that
                // cut, so this line relies on it having run.
                short indexHigherFreq = (short)(ModelParameterGroup.ValueDomainIndexString(parameterHigherFreq) + indexLowerFreq);
                if (measurementsSupported)
                {
                    // The indexes go to the frontend only with measurement support. The parameter
                    // lists are cut in either case.
                    frontend.Settings.SetNoiseGeneratorFrequencyRange(bandwidth, indexLowerFreq, indexHigherFreq);
                }
            }
        }

        /// <summary>
        /// Integer power by repeated multiplication. A y of 0 or below gives 1.
        /// </summary>
        public float Power(int x, int y)
        {
            float result = 1.0f;
            for (int i = 0; i < y; i++)
            {
                // Example: Power(10, 2) multiplies 1 by 10 twice and gives 100.
                result *= x;
            }
            return result;
        }

        /// <summary>
        /// Parses labels such as "3.15 kHz" or "125 Hz" into hertz. The text must have a space
        /// after the number. A '.' or ',' is taken as the decimal separator, and any 'k' multiplies
        /// the result by 1000. Example: "3.15 kHz" gives 3 + 15/100 = 3.15, then 3150. A parse
        /// failure is swallowed and leaves whatever part was already parsed, 0 if none.
        /// </summary>
        public float GetFrequencyFromString(string text)
        {
            float retVal = 0.0f;

            try
            {
                // '.' is searched first, so a text holding both '.' and ',' is split at the '.'.
                int pointIndex = text.IndexOf(".");
                if (pointIndex == -1)
                    pointIndex = text.IndexOf(",");
                if (pointIndex > -1)
                {
                    // Digit count after the separator is the distance to the space. Example: "3.15
                    // kHz" has the point at 1 and the space at 4, so there are 2 fraction digits.
                    int precission = text.IndexOf(' ') - pointIndex - 1;
                    retVal = Int32.Parse(text.Substring(0, pointIndex));
                    // Power returns a float, so this division is done in floating point. For "3.05
                    // kHz", the fraction "05" parses to 5 and precission is 2, giving 0.05.
                    // Counting digits from the text keeps leading zeros.
                    retVal += Int32.Parse(text.Substring(pointIndex + 1, precission)) /
                        Power(10, precission);
                }
                else
                {
                    // A text without a space gives IndexOf -1, so Substring throws. The catch then
                    // leaves retVal at 0.
                    retVal = float.Parse(text.Substring(0, text.IndexOf(' ')));
                }
            }
            catch
            {
            }
            // The 'k' test runs after the try block, so a partly parsed value is still scaled.
            // Example: "3.15 kHz" becomes 3150.
            if (text.IndexOf('k') > -1)
            {
                retVal *= 1000;
            }

            return retVal;
        }

        /// <summary>
        /// Picks the list entry closest in hertz to the old label. On equal distance the earlier
        /// entry wins, because only a strictly smaller distance replaces the current choice. The
        /// list must not be empty.
        /// </summary>
        private string GetNewFrequencyFromOld(string oldFreq, string[] frequencies)
        {
            int index = 0;
            // Each label, the old one and each candidate, is turned into hertz, so the comparison
            // works across the "Hz" and "kHz" forms.
            float oldF = GetFrequencyFromString(oldFreq);
            float diffF = float.MaxValue;
            for (int i = 0; i < frequencies.Length; i++)
            {
                string txt = frequencies[i];
                float f = GetFrequencyFromString(txt);
                // Example: an old value "3.15 kHz" (3150) against ["100 Hz", "1 kHz", "2.5 kHz"]
                // gives distances 3050, 2150 and 650, so "2.5 kHz" is returned.
                float diff = f > oldF ? f - oldF : oldF - f;
                if (diff < diffF)
                {
                    diffF = diff;
                    index = i;
                }
            }
            return frequencies[index];
        }

        /// <summary>
        /// Changes the weighting used for the CPB bands. It updates the frontend and averager when
        /// present, then the display outputs, the CPB percentile names and the TaiSIL label, which
        /// includes the weighting name.
        /// </summary>
        protected virtual void CpbFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        FreqWeight cpbFreqWeight = (FreqWeight)parameter.Value;
                        if (measurementsSupported)
                        {
                            frontend.Settings.CpbFreqWeight = cpbFreqWeight;
                            // The value is read back from the frontend, so the displays and
                            // averager use what the frontend actually accepted, which may differ
                            // from what was requested.
                            cpbFreqWeight = frontend.Settings.CpbFreqWeight;
                            leqAveragerCpb.FreqWeightCPB = cpbFreqWeight;
                        }
                        DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
                        DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
                        PostProcessingCpb.GetSetPercentiles(model);
                        TaiSILSetFrequencyNames();
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Sends the chosen statistics base to the CPB statistics block if it exists. It then
        /// refreshes the CPB percentile names, which do not depend on that block being present.
        /// </summary>
        protected virtual void StatisticsBaseCpbAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        if (statisticsCpb != null)
                        {
                            // The parameter value is cast directly to StatisticsBaseCpb.
                            // InternalInitializeExtraSetupParameters starts it at Fast.
                            statisticsCpb.StatisticsBase = (StatisticsBaseCpb)parameter.Value;
                        }
                        PostProcessingCpb.GetSetPercentiles(model);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Without measurement support nothing happens, not even the base update. After the base
        /// update, an invalid channel stops here, so the CPB statistics keep their old full-scale
        /// level.
        /// </summary>
        public override void UpdateFullScale(TChannels channel)
        {
            if (measurementsSupported)
            {
                base.UpdateFullScale(channel);
                if (!model.ValidChannelUsed(channel))
                    return;
                if (statisticsCpb != null)
                {
                    statisticsCpb.FullScaleLevel = frontend.Settings.GetFullScaleLevel(channel);
                }
            }
        }

        /// <summary>
        /// Chooses the DSP program from the extended low-frequency flag together with the
        /// bandwidth, and passes it to the tone processor, the frontend and the local blocks. The
        /// TaiSIL lists are rebuilt because TaiSILSetFrequencyList depends on the flag. The
        /// generator lists are left alone because they depend only on the bandwidth.
        /// </summary>
        protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        DSPCpbBandwidth dSPCpbBandwidth;

                        IParameter parameterCpbBandwidth = setupParameters["CPBBandwidth"];

                        if (parameterCpbBandwidth != null)
                        {
                            switch ((CpbBandwidth)parameterCpbBandwidth.Value)
                            {
                                case CpbBandwidth.Octaves:
                                    dSPCpbBandwidth = parameter.ValueBoolean ?
                                        DSPCpbBandwidth.ExtendedLowOctaves : DSPCpbBandwidth.Octaves;
                                    break;
                                case CpbBandwidth.ThirdOctaves:
                                    dSPCpbBandwidth = parameter.ValueBoolean ?
                                        DSPCpbBandwidth.ExtendedLowThirdOctaves : DSPCpbBandwidth.ThirdOctaves;
                                    break;
                                // Unknown bandwidth values fall back to octave. A missing
                                // bandwidth parameter falls back to third-octave instead.
                                default:
                                    dSPCpbBandwidth = DSPCpbBandwidth.Octaves;
                                    break;
                            }
                        }
                        else
                            dSPCpbBandwidth = DSPCpbBandwidth.ThirdOctaves;

                        if (toneProc != null)
                        {
                            toneProc.DspCPBBandwidthForTA = dSPCpbBandwidth;
                            toneProc.ExtendedLowFrequency = (bool)parameter.Value;
                        }
                        if (measurementsSupported)
                        {
                            frontend.Settings.DSPProgram = dSPCpbBandwidth;
                        }
                        // Pushes the same program to the fast display buffer and the CPB
                        // statistics so they match the frontend.
                        SetDspCpbBandwidth(dSPCpbBandwidth);
                        TaiSILAdjustFrequencyRange(AdjustFreqType.SetBandwidth);
                        ActionsAfterChange();
                        SetupParameterChanged(true);
                        break;
                    }
                case ParameterChange.Undefined:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The argument, not the field, chooses between frontend weightings and the defaults. The
        /// new output arrays are handed to the display buffers only if those already exist.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported)
        {
            this.slowMeasurementOutputs = (MeasurementOutput[])CPBSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported)
                .ToArray(typeof(MeasurementOutput));
            this.fastMeasurementOutputs = (MeasurementOutput[])CPBFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported)
                .ToArray(typeof(MeasurementOutput));
            // The display buffers may not exist yet when this runs, so each one gets the new
            // outputs only if present.
            if (slowDisplayBuffer != null)
            {
                this.slowDisplayBuffer.MeasurementOutputs = this.slowMeasurementOutputs;
            }
            if (fastDisplayBuffer != null)
            {
                this.fastDisplayBuffer.MeasurementOutputs = this.fastMeasurementOutputs;
            }
            BroadBandFreqWeight broadBandFreqWeight;
            FreqWeight peakFreqWeight;
            FreqWeight cpbFreqWeight;
            if (measurementsSupported)
            {
                broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                peakFreqWeight = frontend.Settings.PeakFreqWeight;
                cpbFreqWeight = frontend.Settings.CpbFreqWeight;
            }
            else
            {
                // Without a frontend the displays start with A weighting everywhere. The
                // setup-parameter handlers adjust this later.
                broadBandFreqWeight = BroadBandFreqWeight.AC;
                peakFreqWeight = FreqWeight.A;
                cpbFreqWeight = FreqWeight.A;
            }
            // All three weightings go to both output sets, the same as in
            // UILanguageParam_AfterChange.
            DisplayBufferBase.SetBroadBandFreqWeight(model, this.slowMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, this.slowMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, this.slowMeasurementOutputs, cpbFreqWeight);
            DisplayBufferBase.SetBroadBandFreqWeight(model, this.fastMeasurementOutputs, broadBandFreqWeight);
            DisplayBufferBase.SetPeakFreqWeight(model, this.fastMeasurementOutputs, peakFreqWeight);
            DisplayBufferBase.SetCPBFreqWeight(model, this.fastMeasurementOutputs, cpbFreqWeight);
        }

        /// <summary>
        /// Detaches the CPB and band-range handlers without the generator handlers. It mirrors
        /// InternalInitializeExtraSetupParameterEvents.
        /// </summary>
        public void InternalDisconnectSetupParameterEventHandlers()
        {
            // The base handlers are removed first, then the CPB and TaiSIL handlers. The
            // DecimalPoint handler lives on systemParameters, not on setupParameters.
            base.DisconnectSetupParameterEventHandlers();
            setupParameters["CpbFreqWeight"].AfterChange -= CpbFreqWeightAfterChangeHandler;
            setupParameters["CpbFreqWeight"].BeforeChange -= CpbFreqWeightBeforeChangeHandler;
            setupParameters["CPBBandwidth"].AfterChange -= CpbBandwidthAfterChangeHandler;
            setupParameters["CPBBandwidth"].BeforeChange -= CpbBandwidthBeforeChangeHandler;
            setupParameters["StatisticsBaseCpb"].AfterChange -= StatisticsBaseCpbAfterChangeHandler;
            setupParameters["StatisticsBaseCpb"].BeforeChange -= StatisticsBaseCpbBeforeChangeHandler;
            setupParameters["LACZeqLowerFrequency"].BeforeChange -= TaiSILLowerFrequencyBeforeChangeHandler;
            setupParameters["LACZeqHigherFrequency"].BeforeChange -= TaiSILHigherFrequencyBeforeChangeHandler;
            setupParameters["LACZeqLowerFrequency"].AfterChange -= TaiSILLowerFrequencyAfterChangeHandler;
            setupParameters["LACZeqHigherFrequency"].AfterChange -= TaiSILHigherFrequencyAfterChangeHandler;
            systemParameters["DecimalPoint"].AfterChange -= DecimalPointAfterChangeHandler;
        }

        /// <summary>
        /// The full disconnect is the CPB set from InternalDisconnectSetupParameterEventHandlers
        /// plus the generator handlers. It matches InitializeExtraSetupParameterEvents one to one.
        /// </summary>
        public override void DisconnectSetupParameterEventHandlers()
        {
            InternalDisconnectSetupParameterEventHandlers();
            setupParameters["GeneratorType"].BeforeChange -= GeneratorTypeBeforeChangeHandler;
            setupParameters["GeneratorType"].AfterChange -= GeneratorTypeAfterChangeHandler;
            setupParameters["NoiseType"].BeforeChange -= NoiseTypeBeforeChangeHandler;
            setupParameters["NoiseType"].AfterChange -= NoiseTypeAfterChangeHandler;
            setupParameters["NoiseLevel"].BeforeChange -= NoiseLevelBeforeChangeHandler;
            setupParameters["NoiseLevel"].AfterChange -= NoiseLevelAfterChangeHandler;
            setupParameters["GeneratorLowerFrequency"].BeforeChange -= GeneratorLowerFrequencyBeforeChangeHandler;
            setupParameters["GeneratorLowerFrequency"].AfterChange -= GeneratorLowerFrequencyAfterChangeHandler;
            setupParameters["GeneratorHigherFrequency"].BeforeChange -= GeneratorHigherFrequencyBeforeChangeHandler;
            setupParameters["GeneratorHigherFrequency"].AfterChange -= GeneratorHigherFrequencyAfterChangeHandler;
            setupParameters["SoundSourceEqualizationType"].BeforeChange -= SoundSourceEqualizationTypeBeforeChangeHandler;
            setupParameters["SoundSourceEqualizationType"].AfterChange -= SoundSourceEqualizationTypeAfterChangeHandler;
            setupParameters["BuildUpTime"].BeforeChange -= BuildUpTimeBeforeChangeHandler;
            setupParameters["BuildUpTime"].AfterChange -= BuildUpTimeAfterChangeHandler;
            setupParameters["EscapeTime"].BeforeChange -= EscapeTimeBeforeChangeHandler;
            setupParameters["EscapeTime"].AfterChange -= EscapeTimeAfterChangeHandler;
        }

        protected override void ChannelUsedAfterChangeHandlerDerived(ChannelUsed channelUsed)
        {
            // Writes each value back onto itself with AlwaysUpdate on, so the after-change
            // handlers run again and reapply bandwidth and weighting for the new channel.
            // Bandwidth goes first because the weighting handler rebuilds names from the band
            // ranges.
            model.SetupParameters["CPBBandwidth"].AlwaysUpdate = true;
            model.SetupParameters["CPBBandwidth"].Value = model.SetupParameters["CPBBandwidth"].Value;
            model.SetupParameters["CpbFreqWeight"].AlwaysUpdate = true;
            model.SetupParameters["CpbFreqWeight"].Value = model.SetupParameters["CpbFreqWeight"].Value;
            // Both flags are cleared only after both writes, so the forced update covers exactly
            // these two writes.
            model.SetupParameters["CPBBandwidth"].AlwaysUpdate = false;
            model.SetupParameters["CpbFreqWeight"].AlwaysUpdate = false;
        }

        /// <summary>
        /// Forwards each frontend command to the SLM blocks, the three CPB blocks, the state,
        /// recording and calibration blocks, and both display buffers, in this fixed order.
        /// </summary>
        protected override void frontend_ExecuteCommand(CommandType command, object data)
        {
            // Every block receives every frontend command. All of them must already exist, since
            // none is null-checked here.
            this.taktMax.CommandHandler(command, data);
            this.maxMinPeak.CommandHandler(command, data);
            this.leqAverager.CommandHandler(command, data);
            this.movingLAeq.CommandHandler(command, data);
            this.weatherAverager.CommandHandler(command, data);
            this.gpsData.CommandHandler(command, data);
            this.statistics.CommandHandler(command, data);
            this.statisticsCpb.CommandHandler(command, data);
            this.maxMinCpb.CommandHandler(command, data);
            this.leqAveragerCpb.CommandHandler(command, data);
            this.leqDifferences.CommandHandler(command, data);
            this.stateFunctionBlock.CommandHandler(command, data);
            this.soundRecordingBlock.CommandHandler(command, data);
            this.calibration.CommandHandler(command, data);
            this.slowDisplayBuffer.CommandHandler(command, data);
            this.fastDisplayBuffer.CommandHandler(command, data);
        }

        public override void Initialize(bool createFuntionBlocks)
        {
            // The performance measurement covers the whole setup, including the base
            // initialization and the tone processor.
            ModelPerformance.Start(ModelPerformanceType.BasicEnvModelCreate);

            // Subscribes to the seven CPB percentile outputs LANCPB1 to LANCPB7. Dispose removes
            // exactly the same names. Outputs that are missing are skipped.
            for (int i = 0; i < 7; i++)
            {
                IParameter outputParameter = this.outputParameters["LANCPB" + (i + 1).ToString()];
                if (outputParameter != null)
                {
                    outputParameter.EventChanged += MeasurementMachine_EventChanged;
                }
            }

            // base.Initialize is called with false. The CPB blocks are created through the
            // CreateFunctionBlocks override.
            base.Initialize(false);

            // The tone processor is created only with a tone license, which itself requires
            // measurement support. Without it, toneProc stays unset and the handlers that
            // null-check it skip it.
            if (ToneLicense)
            {
                toneProc = new ToneProcessing(this.model, this.templateModel, this, this.stateMachine, false, measurementsSupported);
                isToneAssessmentTemplate = true;
                // The tone processor starts with the current extended low-frequency flag. Later
                // changes reach it through ExtendedLowFrequencyAfterChangeHandler.
                toneProc.ExtendedLowFrequency = setupParameters["ExtendedLowFrequency"].ValueBoolean;
            }

            InitializeOccupationalHealthSetupParameterEvents();
            InitializeOccupationalHealthSetupParameters();

            // The CPB percentile names are set once after the base initialization, and are
            // refreshed later by the weighting, statistics base and language handlers.
            PostProcessingCpb.GetSetPercentiles(model);

            ModelPerformance.End(ModelPerformanceType.BasicEnvModelCreate);
        }

        /// <summary>
        /// Replaces the SLM display buffers with the CPB versions. Later casts to
        /// CPBSlowDisplayBuffer and CPBFastDisplayBuffer depend on this.
        /// </summary>
        protected override void CreateDisplayBuffers()
        {
            CreateCPBDisplayBuffers();
        }

        protected void CreateCPBDisplayBuffers()
        {
            // Only the slow buffer gets the frontend and the template model. The fast buffer is
            // built from the machine, the model and the outputs alone.
            this.slowDisplayBuffer = new CPBSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
            this.fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
        }

        /// <summary>
        /// The SLM blocks, the state block and the CPB blocks are all created before any connection
        /// method reads them.
        /// </summary>
        protected override void CreateFunctionBlocks()
        {
            CreateSLMFunctionBlocks();
            CreateStateFunctionBlock();
            CreateCPBFunctionBlocks();
        }

        protected void CreateCPBFunctionBlocks()
        {
            // These blocks are owned by this machine and disposed in Dispose.
            this.statisticsCpb = new StatisticsCpb();
            this.leqAveragerCpb = new LeqAveragerCpb();
            this.maxMinCpb = new MaxMinCpb();
        }

        protected override void ConnectDisplayBuffersToFrontend()
        {
            ConnectSLMDisplayBuffersToFrontend();
            ConnectCPBDisplayBuffersToFrontend();
        }

        protected void ConnectCPBDisplayBuffersToFrontend()
        {
            // Only the left channel of the CPB frontend outputs feeds the displays.
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;
            ((CPBFastDisplayBuffer)fastDisplayBuffer).LCPBinstInput = outputsCPB.CpbLInstOutput[(int)TChannels.Ch1];
        }

        protected override void ConnectFunctionBlocksToFrontend()
        {
            ConnectSLMFunctionBlocksToFrontend();
            ConnectCPBFunctionBlocksToFrontend();
        }

        protected void ConnectCPBFunctionBlocksToFrontend()
        {
            // The frontend outputs must be the CPB kind, or this cast throws. Only left-channel
            // outputs are wired into the CPB blocks.
            OutputsCPB outputsCPB = (OutputsCPB)frontend.Outputs;
            this.maxMinCpb.CpbMaxInput = outputsCPB.CpbMaxOutput[(int)TChannels.Ch1];
            this.maxMinCpb.CpbMinInput = outputsCPB.CpbMinOutput[(int)TChannels.Ch1];
            this.leqAveragerCpb.LeqCpbInput = outputsCPB.CpbLeqOutput[(int)TChannels.Ch1];
            // The averager starts with the frontend's current CPB weighting.
            // CpbFreqWeightAfterChangeHandler updates it from then on.
            this.leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
            this.statisticsCpb.CpbInput = outputsCPB.CpbLInstOutput[(int)TChannels.Ch1];
        }

        protected override void ConnectDisplayBuffersToFunctionBlocks()
        {
            ConnectSLMDisplayBuffersToFunctionBlocks();
            ConnectCPBDisplayBuffersToFunctionBlocks();
        }

        /// <summary>
        /// Fills the slow CPB display's inputs from the outputs of the three CPB blocks. It needs
        /// those blocks and a CPBSlowDisplayBuffer to exist already.
        /// </summary>
        protected void ConnectCPBDisplayBuffersToFunctionBlocks()
        {
            CPBSlowDisplayBuffer db = (CPBSlowDisplayBuffer)slowDisplayBuffer;
            db.LmaxCpbInput = this.maxMinCpb.CpbMaxOutput;
            db.LminCpbInput = this.maxMinCpb.CpbMinOutput;
            db.LeqCpbInput = this.leqAveragerCpb.LeqCpbOutput;
            db.LeqSILInput = this.leqAveragerCpb.LeqSILOutput;
            db.LeqPSILInput = this.leqAveragerCpb.LeqPSILOutput;
            db.LeqSIL3Input = this.leqAveragerCpb.LeqSIL3Output;
            db.LeqTaiSILInput = this.leqAveragerCpb.LeqTaiSILOutput;
            db.StatisticsInputCpb = this.statisticsCpb.FullStatisticsOutput;
        }

        /// <summary>
        /// Attaches the base handlers, then the CPB weighting, bandwidth, statistics base and
        /// TaiSIL handlers, and the DecimalPoint handler on systemParameters.
        /// InternalDisconnectSetupParameterEventHandlers removes the same set.
        /// </summary>
        protected void InternalInitializeExtraSetupParameterEvents()
        {
            base.InitializeExtraSetupParameterEvents();

            setupParameters["CpbFreqWeight"].AfterChange += CpbFreqWeightAfterChangeHandler;
            setupParameters["CpbFreqWeight"].BeforeChange += CpbFreqWeightBeforeChangeHandler;
            setupParameters["CPBBandwidth"].AfterChange += CpbBandwidthAfterChangeHandler;
            setupParameters["CPBBandwidth"].BeforeChange += CpbBandwidthBeforeChangeHandler;
            setupParameters["StatisticsBaseCpb"].AfterChange += StatisticsBaseCpbAfterChangeHandler;
            setupParameters["StatisticsBaseCpb"].BeforeChange += StatisticsBaseCpbBeforeChangeHandler;
            setupParameters["LACZeqLowerFrequency"].BeforeChange += TaiSILLowerFrequencyBeforeChangeHandler;
            setupParameters["LACZeqHigherFrequency"].BeforeChange += TaiSILHigherFrequencyBeforeChangeHandler;
            setupParameters["LACZeqLowerFrequency"].AfterChange += TaiSILLowerFrequencyAfterChangeHandler;
            setupParameters["LACZeqHigherFrequency"].AfterChange += TaiSILHigherFrequencyAfterChangeHandler;
            systemParameters["DecimalPoint"].AfterChange += DecimalPointAfterChangeHandler;
        }

        /// <summary>
        /// Adds a before-change and an after-change handler for each of the eight generator
        /// parameters, on top of the CPB set.
        /// </summary>
        public override void InitializeExtraSetupParameterEvents()
        {
            InternalInitializeExtraSetupParameterEvents();
            setupParameters["GeneratorType"].BeforeChange += GeneratorTypeBeforeChangeHandler;
            setupParameters["GeneratorType"].AfterChange += GeneratorTypeAfterChangeHandler;
            setupParameters["NoiseType"].BeforeChange += NoiseTypeBeforeChangeHandler;
            setupParameters["NoiseType"].AfterChange += NoiseTypeAfterChangeHandler;
            setupParameters["NoiseLevel"].BeforeChange += NoiseLevelBeforeChangeHandler;
            setupParameters["NoiseLevel"].AfterChange += NoiseLevelAfterChangeHandler;
            setupParameters["GeneratorLowerFrequency"].BeforeChange += GeneratorLowerFrequencyBeforeChangeHandler;
            setupParameters["GeneratorLowerFrequency"].AfterChange += GeneratorLowerFrequencyAfterChangeHandler;
            setupParameters["GeneratorHigherFrequency"].BeforeChange += GeneratorHigherFrequencyBeforeChangeHandler;
            setupParameters["GeneratorHigherFrequency"].AfterChange += GeneratorHigherFrequencyAfterChangeHandler;
            setupParameters["SoundSourceEqualizationType"].BeforeChange += SoundSourceEqualizationTypeBeforeChangeHandler;
            setupParameters["SoundSourceEqualizationType"].AfterChange += SoundSourceEqualizationTypeAfterChangeHandler;
            setupParameters["BuildUpTime"].BeforeChange += BuildUpTimeBeforeChangeHandler;
            setupParameters["BuildUpTime"].AfterChange += BuildUpTimeAfterChangeHandler;
            setupParameters["EscapeTime"].BeforeChange += EscapeTimeBeforeChangeHandler;
            setupParameters["EscapeTime"].AfterChange += EscapeTimeAfterChangeHandler;
        }

        protected void InternalInitializeExtraSetupParameters()
        {
            base.InitializeExtraSetupParameters();

            // Without measurement support there is no frontend to ask, so Z weighting is used.
            setupParameters["CpbFreqWeight"].Value = measurementsSupported ?
                frontend.Settings.CpbFreqWeight : FreqWeight.Z;
            setupParameters["StatisticsBaseCpb"].Value = StatisticsBaseCpb.Fast;
        }

        public override void InitializeExtraSetupParameters()
        {
            InternalInitializeExtraSetupParameters();
            // When measurements are supported, the start bandwidth is taken from the frontend's
            // DSP program value. It is stored into the CPBBandwidth parameter as is.
            setupParameters["CPBBandwidth"].Value = measurementsSupported ?
                frontend.Settings.DSPProgram : DSPCpbBandwidth.ThirdOctaves;
            // The generator starts as an internal pink-noise source at level -3.0, with escape
            // time 3 and build-up time 1.
            setupParameters["GeneratorType"].Value = GeneratorType.Internal;
            setupParameters["NoiseType"].Value = NoiseType.Pink;
            setupParameters["NoiseLevel"].Value = -3.0f;
            setupParameters["EscapeTime"].Value = 3;
            setupParameters["BuildUpTime"].Value = 1;
            // The generator start band depends on the bandwidth already set above, so it must be
            // set after it. Octave uses 125 Hz to 4 kHz, third-octave uses 100 Hz to 3.15 kHz.
            if ((CpbBandwidth)setupParameters["CPBBandwidth"].Value == CpbBandwidth.Octaves)
            {
                setupParameters["GeneratorLowerFrequency"].Value = "125 Hz";
                setupParameters["GeneratorHigherFrequency"].Value = "4 kHz";
            }
            else
            {
                setupParameters["GeneratorLowerFrequency"].Value = "100 Hz";
                setupParameters["GeneratorHigherFrequency"].Value = "3.15 kHz";
            }
        }

        /// <summary>
        /// Reacts to additions on the output parameters that Initialize subscribed to. Example:
        /// "LANCPB3" has length 7 and starts with "LANCPB", so it triggers the CPB recalculation. A
        /// name of exactly "LANCPB" fails the length test and falls to the general one.
        /// </summary>
        protected override void MeasurementMachine_EventChanged(object sender, ParameterEventChangeArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            // Only values that are added trigger a recalculation. This handler also assumes the
            // sender is a parameter, since it has no null check.
            if (eventArgs.Event != ParameterEvent.AfterChange)
                return;
            if (eventArgs.EventChange != ParameterEventChange.Add)
                return;
            // CPB band outputs, named "LANCPB" plus a suffix, recalculate the CPB post-processing.
            // All other outputs recalculate the general post-processing. The name length check
            // keeps Substring from going out of range.
            if (parameter.Name.Length > 6 && parameter.Name.Substring(0, 6) == "LANCPB")
            {
                ((PostProcessingCpb)templateModel.PostProcessing).ReCalculate(null);
            }
            else
            {
                // The CPB branch casts the template's post-processing to PostProcessingCpb, so
                // that branch needs that type. The general branch needs no cast.
                templateModel.PostProcessing.ReCalculate(null);
            }
        }

        public virtual bool ToneLicense
        {
            // The tone license applies only when measurements are supported, so the license is not
            // checked otherwise.
            get { return measurementsSupported && lC.IsToneAssessmentLicenseAvailable(); }
        }

        /// <summary>
        /// ToneParametersChanged, ToneEnter and ToneLeave are public pass-throughs to
        /// SetupParameterChanged, Enter and Leave, and add no logic of their own.
        /// </summary>
        public void ToneParametersChanged(bool changed)
        {
            SetupParameterChanged(changed);
        }

        public long ElapsedTime
        {
            // Read from the slow display buffer, which must exist.
            get { return slowDisplayBuffer.ElapsedTime; }
        }

        public void ToneEnter()
        {
            Enter();
        }

        public void ToneLeave()
        {
            Leave();
        }

        /// <summary>
        /// Either receiver may not exist yet, so each one is set only if present.
        /// </summary>
        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            if (fastDisplayBuffer != null)
            {
                ((CPBFastDisplayBuffer)fastDisplayBuffer).DSPBandwidth = dSPCpbBandwidth;
            }
            if (statisticsCpb != null)
            {
                statisticsCpb.DSPBandwidth = dSPCpbBandwidth;
            }
            if (leqAveragerCpb != null)
            {
                leqAveragerCpb.DSPBandwidth = dSPCpbBandwidth;
            }
        }
    }
}
