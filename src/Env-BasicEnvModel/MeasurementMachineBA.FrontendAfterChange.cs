/*
 * Reacts to changes of setup parameters for a measurement machine and loads relation parameters
 * before recalculating results. Each handler casts the sender to an IParameter and switches on
 * eventArgs.Part. For Value and Undefined it updates the frontend settings (only when
 * measurementsSupported) or a field, then usually calls ActionsAfterChange and flags the setup as
 * changed. For ValueDomain it only flags the change. Handlers share the Init flag,
 * currentFunction, the frontend and the setupParameters collection, and several of them save Init,
 * force it to true and restore it around nested parameter changes. The loader methods call the RT
 * and Leq relation loaders in a set order before ResultCalculations runs.
 */
using System;
 using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
 using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine {

        #region eventhandlers
        /// <summary>
        /// Value and Undefined take the same path, and any other Part falls through the switch with
        /// no effect. The frontend is only written when measurementsSupported is true, but
        /// ActionsAfterChange and the critical change flag run either way, so the setup stays
        /// marked as changed on machines without measurement support.
        /// </summary>
        protected override void SoundRecordingSampleFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            // Events whose sender is not an IParameter are ignored with an early return. Every
            // handler in this class starts with the same guard.
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported) {
                        // The boxed parameter value is unboxed straight to SoundSampleFrequency,
                        // so the parameter must carry that enum type for the assignment to
                        // succeed.
                        frontend.Settings.SoundSampleFreq = (SoundSampleFrequency)sourceParameter.Value;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// When AGC is switched on, this handler also forces the bit depth, turns off the chunk and
        /// refreshes the enable/disable state. When AGC is switched off, it clears the AGC flag,
        /// turns the chunk back on and refreshes the state again.
        /// </summary>
        protected override void AutomaticGainControlAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported) {
                        if ((AutomaticGainControlType)sourceParameter.Value == AutomaticGainControlType.On) {
                            // Init is saved and set to true so that the after-change handling
                            // started by writing SoundBitsPerSample below runs with Init set. The
                            // saved value is put back afterwards, so a caller that already had
                            // Init true keeps it.
                            var tmpInit = Init;
                            Init = true;
                            frontend.Settings.SoundRecordingAGC = true;
                            // AGC and this bit depth go together. The PRIROLOR chunk is switched
                            // off for AGC recordings and on again when AGC is disabled.
                            model.SetupParameters["SoundBitsPerSample"].Value = SoundBitsPerSample.Bits24;
                            soundRecordingBlock.EnableBKChunk = false;
                            // Update runs after EnableBKChunk has been set, so the refresh of
                            // enabled parameters sees the new chunk state.
                            soundRecordingParamEnableDisable.Update();
                            Init = tmpInit;
                        }
                        else {
                            // The off branch leaves SoundBitsPerSample as it is, so a 24-bit depth
                            // forced by an earlier AGC-on stays in place.
                            frontend.Settings.SoundRecordingAGC = false;
                            soundRecordingBlock.EnableBKChunk = true;
                            soundRecordingParamEnableDisable.Update();
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Frequency weighting follows the same pattern as the sample frequency handler. The
        /// frontend gets the new FreqWeight only with measurement support, while the actions and
        /// the critical change flag always run.
        /// </summary>
        protected override void SoundRecordingFrequencyWeightingAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported) {
                        frontend.Settings.SoundRecordingFreqWeight = (FreqWeight)sourceParameter.Value;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The channel is taken from the parameter's name through Model.ChannelNumber. Unlike the
        /// other handlers, this one neither calls ActionsAfterChange nor flags the setup as
        /// changed, and it ignores ValueDomain changes entirely.
        /// </summary>
        protected override void MaxInputLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            var channel = Model.ChannelNumber(sourceParameter.Name);
           switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The current value becomes the parameter's default, so the default tracks the
                    // last value that was set.
                    sourceParameter.DefaultValue = sourceParameter.Value;
                    // The level is passed as a double along with the channel. In place of a
                    // declared MaxRecordingLevel member, the constant -1 is converted without
                    // overflow checking and passed as the recording level.
                    NewValueListMaxPeakRecordingLevel((double)sourceParameter.Value, unchecked((MaxRecordingLevel)(-1)), channel);
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        /// <summary>
        /// These overrides have empty bodies, so changes to extended low frequency,
        /// pre/post/minimum/maximum/limited recording time and trigger input type cause no action
        /// in this machine.
        /// </summary>
        protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }
        protected override void ExtendedLowFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs) { }
        protected override void SoundRecordingPreRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }
        protected override void SoundRecordingPostRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }
        protected override void SoundRecordingMinimumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }
        protected override void SoundRecordingMaximumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }
        protected override void SoundRecordingLimitedRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }
        protected override void TriggerInputTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) { }

        /// <summary>
        /// The CPB bandwidth parameter is mapped onto the DSP program: ThirdOctaves gives
        /// DSPCpbBandwidth.ThirdOctaves, and every other value gives Octaves.
        /// </summary>
        protected virtual void CpbBandwidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    DSPCpbBandwidth cpbBand;
                    if ((CpbBandwidth)sourceParameter.Value == CpbBandwidth.ThirdOctaves) {
                        cpbBand = DSPCpbBandwidth.ThirdOctaves;
                    }
                    else {
                        cpbBand = DSPCpbBandwidth.Octaves;
                    }
                    if (measurementsSupported) {
                        frontend.Settings.DSPProgram = cpbBand;
                    }
                    // Outside initialisation, frequency and bandwidth are rebuilt from
                    // currentStandard and currentTask, with Init held true for the duration of the
                    // call. tmpInit is always false in this branch, so Init ends false again.
                    // During initialisation only the frequency range is adjusted for the new
                    // bandwidth.
                    if (!Init) {
                        var tmpInit = Init;
                        Init = true;
                        setFreqAndBandwidth(currentStandard, currentTask);
                        Init = tmpInit;
                    }
                    else {
                        this.AdjustFrequencyRange(AdjustFreqType.SetBandwidth);
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A new lower frequency goes through AdjustFrequencyRange with SetLower before the actions
        /// and the critical change flag run.
        /// </summary>
        protected virtual void LowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    this.AdjustFrequencyRange(AdjustFreqType.SetLower);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// This mirrors the lower frequency handler but passes SetHigher, so only the upper end of
        /// the range is the one adjusted.
        /// </summary>
        protected virtual void HigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    this.AdjustFrequencyRange(AdjustFreqType.SetHigher);
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The increment is stored in its field before the RT relation parameters are reloaded, so
        /// the reload and the following ResultCalculations see the new value. Only the not-critical
        /// flag is raised, and ActionsAfterChange is not called.
        /// </summary>
        protected virtual void ReferenceCurveIncrementAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    referenceCurveIncrement = (ReferenceCurveIncrement)sourceParameter.Value;
                    this.LoadRelationParametersRT();
                    this.ResultCalculations();
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Ensemble averaging uses the same order as the reference curve increment: store the
        /// field, reload the RT relation parameters, recalculate results, then raise the
        /// not-critical flag.
        /// </summary>
        protected virtual void EnsembleAveragingAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    ensembleAveraging = (EnsembleAveraging)sourceParameter.Value;
                    this.LoadRelationParametersRT();
                    this.ResultCalculations();
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The 6 dB rule setting only triggers ActionsAfterChange and the not-critical flag. The
        /// new value is not copied anywhere here.
        /// </summary>
        protected virtual void Apply6dBRule_AfterChange(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    ActionsAfterChange();
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Toggling the standard deviation check recomputes the room average Leq for L2 and then L1
        /// before the results are recalculated, so ResultCalculations works on both refreshed
        /// averages.
        /// </summary>
        protected virtual void ApplyStandardDeviationCheck_AfterChange(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    CalculateRoomAverageLeq(BACalculation.SuppFunc.L2);
                    CalculateRoomAverageLeq(BACalculation.SuppFunc.L1);
                    ResultCalculations();
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The enabled state of the generator-related parameters is only changed while Excitation
        /// is InterruptedNoise. Internal enables all five. External disables noise type, noise
        /// level and equalization but keeps build-up and escape time enabled. Any other generator
        /// value leaves the enabled states as they were.
        /// </summary>
        protected virtual void GeneratorTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if ((Excitation)setupParameters["Excitation"].Value == Excitation.InterruptedNoise) {
                        switch ((GeneratorType)sourceParameter.Value) {
                            case GeneratorType.Internal:
                                setupParameters["NoiseType"].Enabled = true;
                                setupParameters["NoiseLevel"].Enabled = true;
                                setupParameters["BuildUpTime"].Enabled = true;
                                setupParameters["EscapeTime"].Enabled = true;
                                setupParameters["SoundSourceEqualizationType"].Enabled = true;
                                break;
                            case GeneratorType.External:
                                setupParameters["NoiseType"].Enabled = false;
                                setupParameters["NoiseLevel"].Enabled = false;
                                setupParameters["BuildUpTime"].Enabled = true;
                                setupParameters["EscapeTime"].Enabled = true;
                                setupParameters["SoundSourceEqualizationType"].Enabled = false;
                                break;
                        }
                    }

                    // The frontend's internal-generator flag is written only when the current
                    // function is T2. It is true for Internal and false for every other generator
                    // type.
                    if (measurementsSupported && currentFunction == BACalculation.SuppFunc.T2) {
                        frontend.Settings.NoiseGeneratorInternal = (GeneratorType)sourceParameter.Value == GeneratorType.Internal;
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// This is the counterpart of the generator type handler for the parameters with the BAL
        /// suffix. setSource is true only for L1, L2 and L1andL2, and it gates both the AuxOutput
        /// value and the frontend write. Unlike the T2 handler, this one does not look at
        /// Excitation.
        /// </summary>
        protected virtual void GeneratorTypeBAL_AfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            var setSource = currentFunction == BACalculation.SuppFunc.L1 || currentFunction == BACalculation.SuppFunc.L2 || currentFunction == BACalculation.SuppFunc.L1andL2;

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    switch ((GeneratorType)sourceParameter.Value) {
                        case GeneratorType.Internal:
                            setupParameters["NoiseTypeBAL"].Enabled = true;
                            setupParameters["NoiseLevelBAL"].Enabled = true;
                            setupParameters["BuildUpTimeBAL"].Enabled = true;
                            setupParameters["EscapeTimeBAL"].Enabled = true;
                            setupParameters["SoundSourceEqualizationTypeBAL"].Enabled = true;
                            if (setSource) {
                                setupParameters["AuxOutput"].Value = AUXOutputType.Generator;
                            }
                            break;
                        case GeneratorType.External:
                            setupParameters["NoiseTypeBAL"].Enabled = false;
                            setupParameters["NoiseLevelBAL"].Enabled = false;
                            setupParameters["BuildUpTimeBAL"].Enabled = true;
                            setupParameters["EscapeTimeBAL"].Enabled = true;
                            setupParameters["SoundSourceEqualizationTypeBAL"].Enabled = false;
                            if (setSource) {
                                setupParameters["AuxOutput"].Value = AUXOutputType.Generator;
                            }
                            break;
                        // Off disables build-up time but keeps EscapeTimeBAL enabled. It also sets
                        // AuxOutput to Off, whereas Internal and External both set it to
                        // Generator.
                        case GeneratorType.Off:
                            setupParameters["NoiseTypeBAL"].Enabled = false;
                            setupParameters["NoiseLevelBAL"].Enabled = false;
                            setupParameters["BuildUpTimeBAL"].Enabled = false;
                            setupParameters["EscapeTimeBAL"].Enabled = true;
                            setupParameters["SoundSourceEqualizationTypeBAL"].Enabled = false;
                            if (setSource) {
                                setupParameters["AuxOutput"].Value = AUXOutputType.Off;
                            }
                            break;
                    }

                    // With setSource true, the frontend flag is true only for Internal. External
                    // and Off both write false.
                    if (measurementsSupported) {
                        if (setSource) {
                            frontend.Settings.NoiseGeneratorInternal = (GeneratorType)sourceParameter.Value == GeneratorType.Internal;
                        }
                    }

                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// doSetFrontEnd makes sure that only the noise-type parameter belonging to the active
        /// function reaches the frontend. Pink maps to the pink generator, and every other noise
        /// type maps to White.
        /// </summary>
        protected virtual void NoiseTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported && doSetFrontEnd(sourceParameter, "NoiseType")) {
                        if ((NoiseType)sourceParameter.Value == NoiseType.Pink) {
                            frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.Pink;
                        }
                        else {
                            frontend.Settings.NoiseGeneratorType = NoiseGeneratorType.White;
                        }
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The level is read as a single-precision value through ValueSingle and is only sent when
        /// doSetFrontEnd matches the active function.
        /// </summary>
        protected virtual void NoiseLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported && doSetFrontEnd(sourceParameter, "NoiseLevel")) {
                        frontend.Settings.NoiseGeneratorLevel = sourceParameter.ValueSingle;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The equalization value is unboxed directly to SoundSourceEqualizationType and written
        /// only for the parameter that matches the active function.
        /// </summary>
        protected virtual void SoundSourceEqualizationTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported && doSetFrontEnd(sourceParameter, "SoundSourceEqualizationType")) {
                        frontend.Settings.NoiseGeneratorEqualization = (SoundSourceEqualizationType)sourceParameter.Value;
                    }
                    ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// The build-up time is kept in a field rather than sent to the frontend, and the update
        /// does not depend on measurementsSupported. Under T2 one is added. For example, a value of
        /// 3 gives buildUpTime 4 under T2, while the BAL parameter with value 3 under L1 gives 3.
        /// </summary>
        protected virtual void BuildUpTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (doSetFrontEnd(sourceParameter, "BuildUpTime")) {
                        buildUpTime = sourceParameter.ValueInt32;
                        if (currentFunction == BACalculation.SuppFunc.T2) {
                            buildUpTime++;
                        }
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// escapeTime takes the parameter's integer value unchanged, and only from the parameter
        /// that matches the active function.
        /// </summary>
        protected virtual void EscapeTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }

            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (doSetFrontEnd(sourceParameter, "EscapeTime")) {
                        escapeTime = sourceParameter.ValueInt32;
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this returns true in two cases. A parameter named
        /// exactly name counts only while the function is T2. A parameter named name followed by
        /// bal counts only while the function is anything other than T2.
        /// </summary>
        private bool doSetFrontEnd(PRIROLOR.Platform.Utility.IParameter param, string name) {
            return param.Name == name && currentFunction == BACalculation.SuppFunc.T2 || param.Name == name + bal && currentFunction != BACalculation.SuppFunc.T2;
        }
        /// <summary>
        /// This handler acts only when changedFromProject has been set. If either temporary project
        /// uses one of the four logging templates, the temporary projects are left alone. Otherwise
        /// they are replaced by a new temporary working project and the relation selector is reset
        /// to its first value.
        /// </summary>
        protected virtual void DeviceNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // When changedFromProject is null, the handler leaves through the outer break
                    // without touching the model or the state machine.
                    if (null != changedFromProject) {
                        var workingProject = true;
                        try {
                            // Reading the device path means that a project without a device raises
                            // an exception here, which is handled by the catch block below.
                            var fullPath = changedFromProject.Device.FullPath;

                            var house = model.CurrentDevice.AnnotationJob;
                            // tmpP becomes true if either Temporary0 or Temporary1 exists with a
                            // LoggingSLM, LoggingCPB, EnhancedLoggingSLM or EnhancedLoggingCPB
                            // template. A missing AnnotationJob leaves it false.
                            var tmpP = false;

                            if (null != house) {
                                var temp0 = house.GetProject("Temporary0");
                                var temp1 = house.GetProject("Temporary1");

                                if (null != temp0) {
                                    if ((temp0.TemplateTypeName == "LoggingSLM") ||
                                        (temp0.TemplateTypeName == "LoggingCPB") ||
                                        (temp0.TemplateTypeName == "EnhancedLoggingSLM") ||
                                        (temp0.TemplateTypeName == "EnhancedLoggingCPB")) {
                                        tmpP = true;
                                    }
                                }
                                if (null != temp1) {
                                    if ((temp1.TemplateTypeName == "LoggingSLM") ||
                                        (temp1.TemplateTypeName == "LoggingCPB") ||
                                        (temp1.TemplateTypeName == "EnhancedLoggingSLM") ||
                                        (temp1.TemplateTypeName == "EnhancedLoggingCPB")) {
                                        tmpP = true;
                                    }
                                }
                            }

                            if (!tmpP) {
                                model.DeleteTemporaryProjects();

                                var newProject = model.TemporaryProject as PRIROLOR.BasicEnv.Application.IPersistentDataFunctionProject;
                                // CurrentProject is cleared before the new temporary project is
                                // assigned as the WorkingProject setup value.
                                model.CurrentProject = null;
                                model.SetupParameters["WorkingProject"].Value = newProject;

                                var relationSelector = (templateModel as BAModel).UpdateRelationSelectorValueDomain();
                                if (null != relationSelector) {
                                    // The relation selector is set to the first list value of the
                                    // first element of its refreshed value domain before all
                                    // relation parameters are reloaded, so the loaders see that
                                    // selection.
                                    IValueDomainExplicitList valueDomain = (IValueDomainExplicitList)relationSelector.ValueDomain.Elements[0];
                                    relationSelector.Value = valueDomain.ListValues[0];

                                    LoadRelationParametersAll();
                                }
                            }
                        }
                        catch {
                            // On any exception the current project is dropped. If a template is
                            // available, the model is reloaded from it, the relations are reloaded
                            // with Init cleared, and the machine is started again. Without a
                            // template, workingProject becomes false.
                            model.CurrentProject = null;

                            if (null != model.CurrentTemplate) {
                                templateModel.LoadFromTemplate(model.CurrentTemplate);

                                (templateModel as BAModel).UpdateRelationSelectorValueDomain();
                                LoadRelationParametersAll();

                                Init = false;
                                this.Start();
                            }
                            else {
                                workingProject = false;
                            }
                        }
                        finally {
                            // changedFromProject is cleared whether or not an exception occurred,
                            // so later device name changes do nothing until it is set again.
                            changedFromProject = null;
                            // When a working project remains, a machine with measurement support
                            // returns to its start state through the Reset transition. When there
                            // is no template to fall back to, the model is put into safe mode
                            // instead.
                            if (workingProject) {
                                if (measurementsSupported) {
                                    stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Reset);
                                }
                            }
                            else {
                                model.SetSafeMode();
                            }
                        }
                        break;
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        /// <summary>
        /// Parallel and Mixed copy the selected band to the full band before re-initialising the
        /// serial measurement, while Serial only re-initialises. Any other mode, and machines
        /// without measurement support, only raise the not-critical flag.
        /// </summary>
        protected virtual void ReverbMeasModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported) {
                        var sM = (MeasurementMode)sourceParameter.Value;
                        if (sM == MeasurementMode.Parallel || sM == MeasurementMode.Mixed) {
                            // Copy the selected RLevel SerialLeq measurement to the full band
                            this.AdjustSingleFrequencyBandToCopy(-1);
                            this.SerialMeasurementInit();
                        }
                        else if (sM == MeasurementMode.Serial) {
                            this.SerialMeasurementInit();
                        }
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A change of the reverberation serial indexes only marks the setup as changed in a
        /// not-critical way, with no recalculation or frontend write.
        /// </summary>
        protected virtual void ReverbSerialMeasIndexes_AfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// This mirrors the reverberation mode handler for the level measurement. Parallel and
        /// Mixed first call SetLeqAveragerCpb with -1 and then re-initialise the serial
        /// measurement, while Serial only re-initialises.
        /// </summary>
        protected virtual void LevelMeasMode_AfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if (measurementsSupported) {
                        var sM = (MeasurementMode)sourceParameter.Value;
                        if (sM == MeasurementMode.Parallel || sM == MeasurementMode.Mixed) {
                            this.SetLeqAveragerCpb(-1);
                            this.SerialMeasurementInit();
                        }
                        else if (sM == MeasurementMode.Serial) {
                            this.SerialMeasurementInit();
                        }
                    }
                    SetupParameterNotCriticalChanged(true);
                    break;
                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// A change of the level serial indexes only raises the not-critical flag, just like its
        /// reverberation counterpart.
        /// </summary>
        protected virtual void LevelSerialMeasIndexes_AfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            var sourceParameter = sender as PRIROLOR.Platform.Utility.IParameter;
            if (null == sourceParameter) {
                return;
            }
            switch (eventArgs.Part) {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    SetupParameterNotCriticalChanged(true);
                    break;

                case ParameterChange.ValueDomain:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }
        #endregion eventhandlers

        #region IMeasurementMachine implementation
        /// <summary>
        /// Exposes the frontend field through the base type FrontendBase.
        /// </summary>
        public override FrontendBase Frontend {
            get {
                return frontend;
            }
        }

        /// <summary>
        /// T2 loads the RT relation parameters, and every other function loads the Leq set for that
        /// function. Results are recalculated in both cases. The Leq call resolves to the
        /// one-argument overload, which allows critical setup changes.
        /// </summary>
        public void LoadRelationParameters(BACalculation.SuppFunc function) {
            if (function == BACalculation.SuppFunc.T2) {
                this.LoadRelationParametersRT();
            }
            else {
                this.LoadRelationParametersLeq(function);
            }
            this.ResultCalculations();
        }

        public void LoadRelationParameters() {
            // The function comes from the BAFunction setup parameter, whose value is unboxed as a
            // SuppFunc before it is passed on.
            var sel = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
            this.LoadRelationParameters(sel);
        }

        /*
          Load all relation parameters and do the result calculation in the order that works.
          RT changes some of the setup parameters on load, so do this first and pass false to the others.
          Furthermore the RT load must be done before rt calculations are made
          This will load the relationparameters but will not do any mdifications to the setup parameters
        */
        public void LoadRelationParametersAll() {
            // Loads RT first, then Leq for B2, L1 and L2, all with doCriticalChanges false.
            var doCriticalChanges = false;
            this.LoadRelationParametersRT(doCriticalChanges);
            this.LoadRelationParametersLeq(BACalculation.SuppFunc.B2, doCriticalChanges);
            this.LoadRelationParametersLeq(BACalculation.SuppFunc.L1, doCriticalChanges);
            this.LoadRelationParametersLeq(BACalculation.SuppFunc.L2, doCriticalChanges);
            // RelationsLoaded and doResultCalculations are both set before the final call, so
            // ResultCalculations runs with doResultCalculations already true.
            outputParameters["RelationsLoaded"].Value = true;
            this.doResultCalculations = true;
            this.ResultCalculations();
        }

        /// <summary>
        /// Same sequence as LoadRelationParametersAll but without the RT load, so only the B2, L1
        /// and L2 Leq sets are refreshed before the flags are set and the results recalculated.
        /// </summary>
        public void LoadRelationParametersAllLeq() {
            var doCriticalChanges = false;
            this.LoadRelationParametersLeq(BACalculation.SuppFunc.B2, doCriticalChanges);
            this.LoadRelationParametersLeq(BACalculation.SuppFunc.L1, doCriticalChanges);
            this.LoadRelationParametersLeq(BACalculation.SuppFunc.L2, doCriticalChanges);
            outputParameters["RelationsLoaded"].Value = true;
            this.doResultCalculations = true;
            this.ResultCalculations();
        }

        public virtual void LoadRelationParametersLeq(BACalculation.SuppFunc function) {
            // Unlike the loaders above, this overload passes true, so loading a single Leq set may
            // change critical setup parameters.
            bool doCriticalChanges = true;
            this.LoadRelationParametersLeq(function, doCriticalChanges);
        }

        #endregion
    }
}
