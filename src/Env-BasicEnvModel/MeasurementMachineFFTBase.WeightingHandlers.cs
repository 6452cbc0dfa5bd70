/*
 * Handles parameter changes for an FFT measurement machine: it converts latched RPM readings, sets
 * the transducer-dependent spectrum axis and reference total, and keeps the coupled Weighting,
 * PreWeighting and PostWeighting setup parameters consistent. The spectrum display, scaling and
 * weighting parameters each use a before-change and after-change handler pair. The before-change
 * handler decides whether the user must confirm, sets Fail on a refusal, and stores flags and the
 * old weighting values in shared fields. The matching after-change handler reads those fields,
 * updates postProcessing and the output descriptors, and reports a critical or non-critical setup
 * change. A running exponential-average measurement with a checked Sum tolerance window is
 * restarted through the PauseContinue transition once the change is applied.
 */
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using System;
using System.Linq;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        #region E V E N T   H A N D L E R S

        /// <summary>
        /// Converts a raw RPM reading as value = 10^((-5280.77734314 - raw) / 1000) / GearRatio.
        /// Example: a raw value of -5280.77734314 gives exponent 0 and so 1, and a gear ratio of 2
        /// turns that into 0.5. A raw value of -3280.77734314 gives exponent -2, so 0.01 before the
        /// gear ratio. ProcessLRPM applies the same formula, but this method writes no output
        /// parameter and only returns the result.
        /// </summary>
        public double ProcessIRPM(double rawRPM)
        {
            // A raw value of -32768 is returned as it is, with neither the formula nor the gear
            // ratio applied.
            if (rawRPM == -32768d)
            {
                return -32768d;
            }
            else
            {
                // RPM AFTER CONVERSION
                double value = rawRPM;

                // APPLY FORMULA 
                float gearRatio = (float)model.SetupParameters["GearRatio"].Value;

                // LRPM
                value = Math.Pow(10d, (-5280.77734314 - value) / 1000d);

                // Apply Gear Ratio
                value = value / gearRatio;
                // GearRatio is read from setup on every call, so a new ratio applies to the next
                // conversion. The float is widened for the double division, so a ratio of 0 gives
                // infinity rather than an exception.
                return value;
            }
        }

        /// <summary>
        /// Reacts only to value changes of the latched RPM parameter, and only while the Tacho
        /// setup is Off. With the tacho on, this handler leaves Proc_LRPM untouched. Value-domain
        /// and other changes are ignored.
        /// </summary>
        private void LatchedRPM_AfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    if (((TachoEnable)model.SetupParameters["Tacho"].Value) == TachoEnable.Off)
                    {
                        ProcessLRPM();
                    }
                    break;
                case ParameterChange.ValueDomain:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies formula to Latched RPM if tacho = off
        /// </summary>
        protected void ProcessLRPM()
        {
            double value;

            // EARLY OUT
            if (model.OutputParameters["Raw_LRPM"].ValueDouble == -32768d)
            {
                // When Raw_LRPM holds -32768, nothing is written, so Proc_LRPM and the frontend
                // RPM keep their previous values.
                return;
            }

            // SAVE RAW RPM
            value = (double)model.OutputParameters["Raw_LRPM"].Value;

            // APPLY FORMULA 
            float gearRatio = (float)model.SetupParameters["GearRatio"].Value;

            // The frontend gets the raw latched value before the formula is applied, and only when
            // measurements are supported. Proc_LRPM below receives the converted value.
            if (measurementsSupported)
            {
                ((SettingsFFT)frontend.Settings).RPM = (double)value;
            }

            // LRPM
            value = Math.Pow(10d, (-5280.77734314 - value) / 1000d);

            // Apply Gear Ratio
            value = value / gearRatio;

            // Example: a Raw_LRPM of -4280.77734314 with GearRatio 1 gives 10^(-1000/1000) = 0.1,
            // and that value is stored in Proc_LRPM.
            model.OutputParameters["Proc_LRPM"].SetValue(value);
        }

        /// <summary>
        /// Sets the spectrum Y-axis for the transducer on the given channel and sets TOTAL_REF from
        /// the reference spectrum. The axis update runs only for the template named FFT. The
        /// TOTAL_REF step runs whenever measurements are supported, whatever the template.
        /// </summary>
        protected override void Accelerometer(TChannels channel)
        {
            var transducerType = ((FFTModel)templateModel).GetTypeOfTransducer(channel);

            // CW Chart Y-axis changed
            if (templateModel.TemplateTypeName == "FFT")
            {
                // NONE and DIRECT both get the DIRECT axis settings, so a channel with no
                // transducer is shown like a direct input. Any other transducer type is passed
                // through as it is.
                if ((transducerType == MeasurementMachineFFTBase.NONE) ||
                    (transducerType == MeasurementMachineFFTBase.DIRECT))
                {
                    this.UpdateSpectrumDisplayAndYaxisParameters(MeasurementMachineFFTBase.DIRECT);
                }
                else
                {
                    this.UpdateSpectrumDisplayAndYaxisParameters(transducerType);
                }
            }
            
            // SET TOTAL REF
            if (measurementsSupported)
            {
                // Descriptor key 13 of the reference spectrum carries the transducer the reference
                // was taken with and its total.
                var parameter = (IParameter)this.model.RetriveValue("REFSPECTRUM_KEY");
                ConstantBandwidthAxisDescriptor axisDescriptor = (ConstantBandwidthAxisDescriptor)parameter.Descriptors[13L];

                // TOTAL_REF takes the reference total only when the reference used the same
                // transducer type as this channel. Otherwise it is set to double.MinValue, so no
                // total from a different transducer is reported as the reference.
                if (axisDescriptor.Transducer == ((FFTModel)templateModel).GetTypeOfTransducer(channel))
                {
                    model.OutputParameters["TOTAL_REF"].SetValue(axisDescriptor.Total);
                }
                else
                {
                    model.OutputParameters["TOTAL_REF"].SetValue(double.MinValue);
                }
            }
        }

        /// <summary>
        /// Before a spectrum display value change, stores in tw_exponential_setupChanged whether
        /// the user confirmed restarting an exponential measurement.
        /// SpectrumDisplayAfterChangeHandler reads that flag. If the sender is not an IParameter,
        /// or the change is not a value change, the flag from the previous call stays in place.
        /// </summary>
        private void SpectrumDisplayBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = null;
            param = sender as IParameter;
            // exit on unsupported parameter
            if (null == param)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // The flag is overwritten on every value change, so a true left from an
                    // earlier confirmed change does not carry over to this one. A refusal leaves
                    // it false.
                    tw_exponential_setupChanged = ResetDuringExponentialMeas(eventArgs);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restarts a running exponential-average measurement after a confirmed setup change, but
        /// only if a checked tolerance window has its value set to Sum. The reset is done
        /// through the PauseContinue transition, wrapped in Enter and Leave.
        /// </summary>
        private void ResetStartMeasurementForTWSetupChange()
        {
            // Nothing happens unless averaging is exponential.
            if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
            {
                ToleranceCheck value = ToleranceCheck.Off;
                ToleranceValue indicator = ToleranceValue.Peak;
                bool windowSettingToCheck = false;

                // Windows are numbered 1 to MAX_TOL_WINDOWS inclusive, and the setup keys are
                // built from that number, for example ToleranceCheck3 and ToleranceValue3. The
                // first window that is both On and Sum ends the search. A window set to Sum but
                // with its check Off does not count.
                for (short i = 1; i <= MAX_TOL_WINDOWS; i++)
                {
                    value = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value;
                    indicator = (ToleranceValue)model.SetupParameters["ToleranceValue" + i].Value;

                    if ((value == ToleranceCheck.On) && (indicator == ToleranceValue.Sum))
                    {
                        windowSettingToCheck = true;
                        break;
                    }
                }

                // do reset and start
                if ((windowSettingToCheck) && (wasRunning))
                {
                    // Reached only when a window matched and wasRunning is set. In every other
                    // case the measurement state is left unchanged.
                    Enter();
                    stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                    Leave();
                }
            }
        }

        /// <summary>
        /// Restarts a running measurement through PauseContinue, judged by one tolerance window
        /// only: its ToleranceValue must be Sum and wasRunning must be set. Unlike
        /// ResetStartMeasurementForTWSetupChange, it checks neither the averaging type nor whether
        /// the window's check is On. levelNumber selects the key, so level 2 reads ToleranceValue2.
        /// </summary>
        private void ResetStartMeasurementOnRelocation(short levelNumber)
        {
            ToleranceValue indicator = (ToleranceValue)model.SetupParameters["ToleranceValue" + levelNumber].Value;

            // do reset and start
            // Measurement started, but not during Overload/RT window.
            if ((indicator == ToleranceValue.Sum) && (wasRunning))
            {
                // This is the same Enter, PauseContinue, Leave sequence used by
                // ResetStartMeasurementForTWSetupChange.
                Enter();
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                Leave();
            }
        }

        /// <summary>
        /// Returns true only when the user confirmed stopping an exponential measurement that has
        /// an active Sum tolerance window. In that case the after-change handler performs the
        /// restart. A refusal vetoes the change through Fail and returns false.
        /// </summary>
        private bool ResetDuringExponentialMeas(ParameterBeforeChangeEventArgs eventArgs)
        {
            // Non-exponential averaging returns false without asking the user and without setting
            // Fail, so the change goes through and no restart follows.
            if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
            {
                ToleranceCheck value = ToleranceCheck.Off;
                ToleranceValue indicator = ToleranceValue.Peak;
                bool windowSettingToCheck = false;

                // This is the same window search as in ResetStartMeasurementForTWSetupChange: the
                // first window with ToleranceCheck On and ToleranceValue Sum decides.
                for (short i = 1; i <= MAX_TOL_WINDOWS; i++)
                {
                    value = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value;
                    indicator = (ToleranceValue)model.SetupParameters["ToleranceValue" + i].Value;

                    if ((value == ToleranceCheck.On) && (indicator == ToleranceValue.Sum))
                    {
                        windowSettingToCheck = true;
                        break;
                    }
                }

                // ask for change
                if (windowSettingToCheck)
                {
                    // ActionsBeforeChange runs only after the user agrees, just before true is
                    // returned. That true result makes the display and scaling after-change
                    // handlers call ActionsAfterChange, so the before and after actions come as a
                    // pair.
                    if (ConfirmChange(ConfirmedChange.Setup))
                    {
                        ActionsBeforeChange();
                        return true;
                    }
                    else
                    {
                        eventArgs.Fail = true;
                        return false;
                    }
                }
            }
            // This line is also reached when averaging is exponential but no window is both On and
            // Sum. In that case too, the change needs no confirmation.
            return false;
        }

        /// <summary>
        /// Applies a new spectrum display type. A value-domain change only updates postProcessing
        /// and reports a setup change. A value change also resolves the channel's transducer,
        /// refreshes the spectrum when the measurement is paused, recalled or stored, and finishes
        /// any restart prepared by the before-change handler.
        /// </summary>
        private void SpectrumDisplayAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param;
            IParameter state;
            IParameter machineParam;

            param = sender as IParameter;
            // exit on unsupported parameter
            if (null == param)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.ValueDomain:
                    postProcessing.SpectrumDisplayType = (SpectrumDisplay)param.Value;
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Value:
                    // save previous state
                    bool prevInit = Init;

                    // supress initiator
                    Init = true;

                    // check whether we could process spectrum data
                    state = model.OutputParameters["MeasState"];
                    // Init was set to true just above and stays true through the transducer lookup
                    // and the paused refresh. It is then restored to its saved value, not forced
                    // to false, so an Init that was already true stays true.
                    machineParam = model.OutputParameters["MeasurementMachine"];

                    postProcessing.SpectrumDisplayType = (SpectrumDisplay)param.Value;

                    // get used channel
                    ChannelUsed channel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                    // Ch1 is the default, so any ChannelUsed value other than Channel1 or Channel2
                    // is treated as channel 1.
                    TChannels tchannel = TChannels.Ch1;

                    switch (channel)
                    {
                        case ChannelUsed.Channel1:
                            tchannel = TChannels.Ch1;
                            break;
                        case ChannelUsed.Channel2:
                            tchannel = TChannels.Ch2;
                            break;
                    }

                    // Y-axis Unit, type of transducer A or B
                    GetTypeOfTransducer(tchannel);

                    // are we paused
                    if (!state.Undefined)
                    {
                        // MeasState is checked for Undefined before its value is cast to States.
                        // While it is undefined, no refresh happens, even during a recall or in
                        // the Stored state.
                        if (((States)state.Value == States.Paused) ||
                            ((FFTModel)templateModel).isRecall ||
                            ((MeasurementStateMachine.States)machineParam.Value == MeasurementStateMachine.States.Stored))
                        {
                            postProcessing.UpdateSpectrumWhenPaused();
                        }
                    }
                    // restore initiator
                    Init = prevInit;
                    // tw_exponential_setupChanged was set by SpectrumDisplayBeforeChangeHandler
                    // for this change. ActionsAfterChange closes the ActionsBeforeChange done
                    // there. The restart then runs only if a Sum window is active and the
                    // measurement was running.
                    if (tw_exponential_setupChanged)
                    {
                        ActionsAfterChange();
                        ResetStartMeasurementForTWSetupChange();
                    }
                    // handle parameter changed
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Decides, before a PreWeighting, PostWeighting or Weighting value change, whether the
        /// user must confirm it. It vetoes the change on a refusal and records the flags that
        /// WeightingAfterChangeHandler needs. While suspendWeightingUpdate is set it returns at
        /// once, so coupled values written by the after-change handler are not confirmed a second
        /// time.
        /// </summary>
        private void WeightingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (suspendWeightingUpdate)
            {
                return;
            }

            IParameter param = null;
            param = sender as IParameter;
            if (null == param)
            {
                return;
            }

            IParameter preWeightingParam = model.SetupParameters["PreWeighting"];
            IParameter postWeightingParam = model.SetupParameters["PostWeighting"];
            IParameter weightingParam = setupParameters["Weighting"];

            // The current pre-weighting and post-weighting are saved before the switch, for any
            // part of a change to any of the three parameters. WeightingAfterChangeHandler
            // compares these old values with the new ones.
            this.m_preOldWeighting = (PreWeighting)preWeightingParam.Value;
            this.m_postOldWeighting = (PostWeighting)postWeightingParam.Value;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    switch (param.Name)
                    {
                        case "PostWeighting":
                            PostWeighting value;

                            // This is still the old PostWeighting. eventArgs.NewValue holds the
                            // value being set.
                            value = (PostWeighting)model.SetupParameters["PostWeighting"].Value;

                            // Both flags are reset on every PostWeighting change, so a value left
                            // over from an earlier change cannot trigger a restart. They become
                            // true only when the change stays within A/Z, averaging is
                            // exponential, and a checked tolerance window is Sum.
                            callWeightingAfterChange = false;
                            callResetStartForWeighting = false;
                            // Example: PostWeighting Z to A, with exponential averaging and
                            // ToleranceCheck2 On with ToleranceValue2 Sum, sets both flags and
                            // asks for confirmation. The same switch under another averaging type
                            // asks nothing, and so does a switch where either side is neither A
                            // nor Z.
                            if ((PostWeighting)eventArgs.NewValue == PostWeighting.A || (PostWeighting)eventArgs.NewValue == PostWeighting.Z)
                            {
                                if ((value == PostWeighting.A || value == PostWeighting.Z))
                                {
                                    if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
                                    {
                                        ToleranceCheck tcvalue = ToleranceCheck.Off;
                                        ToleranceValue indicator = ToleranceValue.Peak;

                                        for (short i = 1; i <= MAX_TOL_WINDOWS; i++)
                                        {
                                            tcvalue = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value;
                                            indicator = (ToleranceValue)model.SetupParameters["ToleranceValue" + i].Value;

                                            if ((tcvalue == ToleranceCheck.On) && (indicator == ToleranceValue.Sum))
                                            {
                                                callWeightingAfterChange = true;
                                                callResetStartForWeighting = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // ask for change
                            if (callResetStartForWeighting)
                            {
                                // When no restart is needed, a PostWeighting change goes through
                                // without confirmation, and isCancel keeps its earlier value.
                                if (ConfirmChange(ConfirmedChange.Setup))
                                {
                                    ActionsBeforeChange();
                                    isCancel = false;
                                }
                                else
                                {
                                    eventArgs.Fail = true;
                                    isCancel = true;
                                }
                            }
                            break;
                        case "PreWeighting":
                            // ask for change
                            if (ConfirmChange(ConfirmedChange.Setup))
                            {
                                ActionsBeforeChange();
                                isCancel = false;
                            }
                            else
                            {
                                eventArgs.Fail = true;
                                isCancel = true;
                            }
                            break;

                        case "Weighting":
                            Weighting weighting;

                            // This is the old Weighting value, and NewValue is compared against it
                            // below.
                            weighting = (Weighting)model.SetupParameters["Weighting"].Value;

                            callWeightingAfterChange = false;
                            callResetStartForWeighting = false;
                            // A switch that stays within Z/PostA needs a restart only
                            // under exponential averaging with an active Sum tolerance window.
                            // Moving into or out of pre-weighting always needs confirmation.
                            if (((Weighting)eventArgs.NewValue == Weighting.Z || (Weighting)eventArgs.NewValue == Weighting.PostA) &&
                                (weighting == Weighting.Z || weighting == Weighting.PostA))
                            {
                                // Example: Z to PostA, with exponential averaging and a window
                                // that is On and Sum, sets both flags. Z to PostA with no such
                                // window sets neither flag, so no confirmation is asked.
                                if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
                                {
                                    ToleranceCheck toleranceCheck = ToleranceCheck.Off;
                                    ToleranceValue indicator = ToleranceValue.Peak;

                                    for (short i = 1; i <= MAX_TOL_WINDOWS; i++)
                                    {
                                        toleranceCheck = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value;
                                        indicator = (ToleranceValue)model.SetupParameters["ToleranceValue" + i].Value;

                                        if ((toleranceCheck == ToleranceCheck.On) && (indicator == ToleranceValue.Sum))
                                        {
                                            callWeightingAfterChange = true;
                                            callResetStartForWeighting = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // change state and window definition for pre-weighting
                                if ((Weighting)eventArgs.NewValue == Weighting.PreA ||
                                    (Weighting)eventArgs.NewValue == Weighting.PreB ||
                                    (Weighting)eventArgs.NewValue == Weighting.PreC)
                                {
                                    // Any move into PreA, PreB or PreC asks for confirmation, but
                                    // callResetStartForWeighting stays false, so no restart
                                    // follows.
                                    callWeightingAfterChange = true;
                                }
                                // change state and window definition for other weighting
                                else
                                {
                                    if ((Weighting)eventArgs.NewValue == Weighting.Z)
                                    {
                                        // change from pre-weighting (to Z)
                                        if (weighting == Weighting.PreA || weighting == Weighting.PreB || weighting == Weighting.PreC)
                                        {
                                            // Example: PreB to Z lands here and asks for
                                            // confirmation. The after-change handler will then
                                            // call ActionsAfterChange but not the restart.
                                            callWeightingAfterChange = true;
                                        }
                                    }
                                    else
                                    {
                                        if ((Weighting)eventArgs.NewValue == Weighting.PostA)
                                        {
                                            // change from pre-weighting (to PostA)
                                            if (weighting == Weighting.PreA || weighting == Weighting.PreB || weighting == Weighting.PreC)
                                            {
                                                callWeightingAfterChange = true;
                                            }
                                        }
                                    }
                                }
                            }
                            // ask for change
                            if (callWeightingAfterChange)
                            {
                                // Here callWeightingAfterChange decides whether the user is asked,
                                // while the PostWeighting case uses callResetStartForWeighting.
                                // The two flags differ only for moves into or out of
                                // pre-weighting.
                                if (ConfirmChange(ConfirmedChange.Setup))
                                {
                                    ActionsBeforeChange();
                                    isCancel = false;
                                }
                                else
                                {
                                    eventArgs.Fail = true;
                                    isCancel = true;
                                }
                            }

                            break;

                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Copies a new weighting value into the two coupled parameters and passes the result to
        /// postProcessing, the output descriptors and the frontend, then reports the setup change.
        /// suspendWeightingUpdate is raised around the coupled writes, so any change events they
        /// raise that reach these handlers return at once instead of cascading.
        /// </summary>
        private void WeightingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            if (suspendWeightingUpdate)
            {
                return;
            }
            IParameter param = sender as IParameter;
            IParameter preWeightingParam = model.SetupParameters["PreWeighting"];
            IParameter postWeightingParam = model.SetupParameters["PostWeighting"];
            IParameter weightingParam = setupParameters["Weighting"];

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // The flag is cleared only at the end of the Value case, so every branch below
                    // runs with it set.
                    suspendWeightingUpdate = true;

                    // The three weighting parameters are coupled. Pre-weighting A, B or C
                    // pins post-weighting to Z and locks it, while Z unlocks it. Post-weighting
                    // A forces pre-weighting Z with Weighting PostA.
                    switch (param.Name)
                    {
                        case "PreWeighting":
                            // Each pre-weighting branch writes Z into PostWeighting before marking
                            // it Undefined and disabling it. It also sets Weighting to the
                            // matching Pre value, and PreWeighting keeps the value just chosen.
                            if (((PreWeighting)param.Value) == PreWeighting.A)
                            {
                                // make s-t not modefiable
                                postWeightingParam.SetValue(PostWeighting.Z);
                                weightingParam.SetValue(Weighting.PreA);
                                postWeightingParam.Undefined = true;
                                postWeightingParam.Enabled = false;
                            }
                            else if (((PreWeighting)param.Value) == PreWeighting.B)
                            {
                                // make s-t not modifiable
                                postWeightingParam.SetValue(PostWeighting.Z);
                                weightingParam.SetValue(Weighting.PreB);
                                postWeightingParam.Undefined = true;
                                postWeightingParam.Enabled = false;
                            }
                            else if (((PreWeighting)param.Value) == PreWeighting.C)
                            {
                                // make s-t not modifiable
                                postWeightingParam.SetValue(PostWeighting.Z);
                                weightingParam.SetValue(Weighting.PreC);
                                postWeightingParam.Undefined = true;
                                postWeightingParam.Enabled = false;
                            }
                            else if (((PreWeighting)param.Value) == PreWeighting.Z)
                            {
                                // make s-t modifiable
                                postWeightingParam.SetValue(PostWeighting.Z);
                                // Z sets Weighting to Z and enables PostWeighting at Z again, so
                                // post-weighting A can be chosen afterwards.
                                weightingParam.SetValue(Weighting.Z);
                                postWeightingParam.Undefined = false;
                                postWeightingParam.Enabled = true;
                            }
                            // The descriptors are updated from the parameter value after the
                            // coupled writes. ActionAfterPreWeightingChanged also forces the
                            // post-processing weighting to Z.
                            this.ActionAfterPreWeightingChanged((PreWeighting)preWeightingParam.Value);

                            // The frontend receives the enum's hash code converted to Int16, read
                            // from preWeightingParam after the coupled writes.
                            if (this.measurementsSupported)
                            {
                                ((SettingsFFT)frontend.Settings).PreWeighting = (Int16)preWeightingParam.Value.GetHashCode();
                            }
                            // A PreWeighting change is always reported as a critical setup change
                            // and is always followed by ActionsAfterChange. This matches the
                            // before-change handler, which always asks for confirmation in this
                            // case.
                            this.SetupParameterChanged(true);
                            this.ActionsAfterChange();
                            break;
                        case "PostWeighting":
                            // For A, PreWeighting is set to Z before being marked Undefined and
                            // disabled, and Weighting becomes PostA. For a value other than A or
                            // Z, no coupled parameter is touched.
                            if (((PostWeighting)param.Value) == PostWeighting.A)
                            {
                                // make A/B/C/Z not modifiable
                                preWeightingParam.SetValue(PreWeighting.Z);
                                weightingParam.SetValue(Weighting.PostA);
                                preWeightingParam.Undefined = true;
                                preWeightingParam.Enabled = false;
                            }
                            if (((PostWeighting)param.Value) == PostWeighting.Z)
                            {
                                // make A/B/C/D modifiable
                                preWeightingParam.SetValue(PreWeighting.Z);
                                weightingParam.SetValue(Weighting.Z);
                                preWeightingParam.Undefined = false;
                                preWeightingParam.Enabled = true;
                            }
                            // Unlike the pre-weighting path, ActionAfterPostWeightingChanged also
                            // refreshes the spectrum when paused and reruns the tone assessment.
                            this.ActionAfterPostWeightingChanged((PostWeighting)param.Value);

                            if (this.measurementsSupported)
                            {
                                ((SettingsFFT)frontend.Settings).PreWeighting = (Int16)preWeightingParam.Value.GetHashCode();
                            }
                            // A PostWeighting change is reported as non-critical.
                            // ActionsAfterChange and the restart run only if the before-change
                            // handler set callWeightingAfterChange, which for PostWeighting means
                            // a confirmed A/Z switch under exponential averaging with a window
                            // that is On and Sum.
                            this.SetupParameterNotCriticalChanged(true);
                            if (callWeightingAfterChange)
                            {
                                this.ActionsAfterChange();
                                this.ResetStartMeasurementForTWSetupChange();
                            }
                            break;
                        case "Weighting":
                            // only issue if top-level changed and psot-process. changed
                            // weighting order is [Weighting, PostWeighting, PreWeighting]
                            if (((Weighting)param.Value) == Weighting.Z)
                            {
                                // Z resets both halves to Z and enables both. It then runs the
                                // post-weighting actions with Z, which also set the descriptors'
                                // pre-weighting back to Z.
                                postWeightingParam.SetValue(PostWeighting.Z);
                                preWeightingParam.SetValue(PreWeighting.Z);
                                preWeightingParam.Undefined = false;
                                preWeightingParam.Enabled = true;
                                postWeightingParam.Undefined = false;
                                postWeightingParam.Enabled = true;
                                this.ActionAfterPostWeightingChanged(PostWeighting.Z);
                            }
                            else if (((Weighting)param.Value) == Weighting.PreA)
                            {
                                // keep broadband weighting consistent
                                if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.BZ)
                                {
                                    // BZ becomes AZ and BC becomes AC. Any other
                                    // BroadBandFreqWeight value is kept.
                                    model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.AZ);
                                }
                                else if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.BC)
                                {
                                    model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.AC);
                                }
                                // use A,B,C order [A B C | A]
                                postWeightingParam.SetValue(PostWeighting.Z);
                                // The Weighting branches write both halves explicitly:
                                // PostWeighting is Z and locked, while PreWeighting takes the
                                // chosen value and stays editable.
                                preWeightingParam.SetValue(PreWeighting.A);
                                preWeightingParam.Undefined = false;
                                preWeightingParam.Enabled = true;
                                postWeightingParam.Undefined = true;
                                postWeightingParam.Enabled = false;
                                this.ActionAfterPreWeightingChanged((PreWeighting)preWeightingParam.Value);
                            }
                            else if (((Weighting)param.Value) == Weighting.PreB)
                            {
                                // keep broadband weighting consistent
                                if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.AZ)
                                {
                                    // The two checks are separate ifs. Once AZ has become BZ, the
                                    // second test reads BZ and changes nothing, so at most one
                                    // rewrite happens. PreC leaves BroadBandFreqWeight unchanged.
                                    model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.BZ);
                                }
                                if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.AC)
                                {
                                    model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.BC);
                                }
                                // use A,B,C order [A B C | A]
                                postWeightingParam.SetValue(PostWeighting.Z);
                                preWeightingParam.SetValue(PreWeighting.B);
                                preWeightingParam.Undefined = false;
                                preWeightingParam.Enabled = true;
                                postWeightingParam.Undefined = true;
                                postWeightingParam.Enabled = false;
                                this.ActionAfterPreWeightingChanged((PreWeighting)preWeightingParam.Value);
                            }
                            else if (((Weighting)param.Value) == Weighting.PreC)
                            {
                                // use A,B,C order [A B C | A]
                                postWeightingParam.SetValue(PostWeighting.Z);
                                preWeightingParam.SetValue(PreWeighting.C);
                                preWeightingParam.Undefined = false;
                                preWeightingParam.Enabled = true;
                                postWeightingParam.Undefined = true;
                                postWeightingParam.Enabled = false;
                                this.ActionAfterPreWeightingChanged((PreWeighting)preWeightingParam.Value);
                            }
                            else if (((Weighting)param.Value) == Weighting.PostA)
                            {
                                // use A,B,C order [A B C | A]
                                postWeightingParam.SetValue(PostWeighting.A);
                                // Within the Weighting case, PostA is the only value that locks
                                // PreWeighting: it is set to Z, marked Undefined and disabled,
                                // while PostWeighting A stays editable.
                                preWeightingParam.SetValue(PreWeighting.Z);
                                preWeightingParam.Undefined = true;
                                preWeightingParam.Enabled = false;
                                postWeightingParam.Undefined = false;
                                postWeightingParam.Enabled = true;
                                this.ActionAfterPostWeightingChanged((PostWeighting)PostWeighting.A);
                            }

                            if (this.measurementsSupported)
                            {
                                ((SettingsFFT)frontend.Settings).PreWeighting = (Int16)preWeightingParam.Value.GetHashCode();
                            }

                            // handle parameter changed
                            if (callWeightingAfterChange)
                            {
                                // This follows the before-change decision for the same change. A
                                // move into or out of pre-weighting gets only ActionsAfterChange.
                                // A Z/PostA switch under exponential averaging with a Sum window
                                // also gets the restart.
                                this.ActionsAfterChange();
                                if (callResetStartForWeighting)
                                {
                                    this.ResetStartMeasurementForTWSetupChange();
                                }
                            }

                            // The new values are read after the coupled writes, so they hold the
                            // final pre-weighting and post-weighting pair, not just the Weighting
                            // value.
                            this.m_preNewWeighting = (PreWeighting)preWeightingParam.Value;
                            this.m_postNewWeighting = (PostWeighting)postWeightingParam.Value;

                            // Switching between the Z pre-weighting path and post-weighting A
                            // counts as a non-critical change. Every other weighting combination
                            // is reported as a full setup change. This relies on the old values
                            // captured in WeightingBeforeChangeHandler for the same change.
                            if ((m_preOldWeighting == PreWeighting.Z && m_postNewWeighting == PostWeighting.A) || (m_preNewWeighting == PreWeighting.Z && m_postOldWeighting == PostWeighting.A))
                            {
                                // Example: Z to PostA has old pre Z and new post A, so it is
                                // non-critical, and PostA to Z has new pre Z and old post A, also
                                // non-critical. PreA to PostA has old pre A, new pre Z and old
                                // post Z, so it is a full setup change. Z to PreA is also a full
                                // setup change.
                                this.SetupParameterNotCriticalChanged(true);
                            }
                            else
                            {
                                SetupParameterChanged(true);
                            }
                            break;
                    }
                    suspendWeightingUpdate = false;
                    break;
                default:
                    break;
            }
        }

        private void ActionAfterPreWeightingChanged(PreWeighting changedPreWeighting)
        {
            IParameter fftParam;
            IParameter maxParam;

            // With a pre-weighting in use, post-weighting is always treated as Z for spectrum
            // processing. The chosen pre-weighting is written into descriptor 13 of both the FFT
            // and MAX outputs so the two stay in step.
            postProcessing.PostWeightingType = PostWeighting.Z;

            fftParam = model.OutputParameters["Proc_FFT"];
            maxParam = model.OutputParameters["Proc_MAX"];

            // modify descriptors
            ConstantBandwidthAxisDescriptor axisDescriptor = (ConstantBandwidthAxisDescriptor)fftParam.Descriptors[13L];
            // The enum is stored as its Int16 value, and the same value goes into both the FFT and
            // the MAX descriptor.
            axisDescriptor.PreWeightingType = (Int16)changedPreWeighting;
            axisDescriptor = (ConstantBandwidthAxisDescriptor)maxParam.Descriptors[13L];
            axisDescriptor.PreWeightingType = (Int16)changedPreWeighting;

        }

        /// <summary>
        /// Applies a post-weighting to spectrum processing and resets tone detection so that it
        /// runs again under the new weighting. Descriptor 13 of Proc_FFT and Proc_MAX gets
        /// pre-weighting Z, matching the PreWeighting Z that the callers set.
        /// </summary>
        private void ActionAfterPostWeightingChanged(PostWeighting changedPostWeighting)
        {
            IParameter fftParam;
            IParameter maxParam;
            IParameter state;
            IParameter machineParam;

            postProcessing.PostWeightingType = changedPostWeighting;

            fftParam = model.OutputParameters["Proc_FFT"];
            maxParam = model.OutputParameters["Proc_MAX"];

            // modify descriptors
            ConstantBandwidthAxisDescriptor axisDescriptor = (ConstantBandwidthAxisDescriptor)fftParam.Descriptors[13L];
            axisDescriptor.PreWeightingType = (Int16)PreWeighting.Z;
            axisDescriptor = (ConstantBandwidthAxisDescriptor)maxParam.Descriptors[13L];
            axisDescriptor.PreWeightingType = (Int16)PreWeighting.Z;

            // check whether we are paused
            state = model.OutputParameters["MeasState"];
            machineParam = model.OutputParameters["MeasurementMachine"];

            // are we paused
            if (((States)state.Value == States.Paused) ||
                ((FFTModel)templateModel).isRecall ||
                ((MeasurementStateMachine.States)machineParam.Value == MeasurementStateMachine.States.Stored))
            {
                postProcessing.UpdateSpectrumWhenPaused();
            }

            // Time And Freq Weighting
            IParameter tfwState = model.OutputParameters["ToneStatusIndicator"];
            Int16 toneDetectState = tfwState.ValueInt16;

            // IsToneDetected is cleared and toneAssessmentPerformedOnGraph is set to 0 before
            // DoToneAssessment, so no earlier detection result is still set when the assessment
            // runs.
            if ((bool)model.OutputParameters["IsToneDetected"].Value == true)
            {
                model.OutputParameters["IsToneDetected"].Value = false;
            }
            postProcessing.toneAssessmentPerformedOnGraph = 0;

            DoToneAssessment();
        }

        /// <summary>
        /// This is the same confirmation step as SpectrumDisplayBeforeChangeHandler, and it writes
        /// the same tw_exponential_setupChanged field, which ScalingAfterChangeHandler reads.
        /// Display and scaling changes share that one field, so each after-change handler sees the
        /// value from the most recent before-change call.
        /// </summary>
        private void ScalingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter param = null;
            param = sender as IParameter;
            if (null == param)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    tw_exponential_setupChanged = ResetDuringExponentialMeas(eventArgs);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies a new scaling type. A value-domain change only updates postProcessing and
        /// reports a setup change. A value change also refreshes the spectrum when the measurement
        /// is paused, recalled or stored, then finishes any confirmed restart.
        /// </summary>
        private void ScalingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = null;
            param = sender as IParameter;
            // exit on unsupported parameter
            if (null == param)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.ValueDomain:
                    postProcessing.ScalingType = (Scaling)param.Value;
                    this.SetupParameterChanged(true);
                    break;

                case ParameterChange.Value:
                    // save previous state
                    bool prevInit = Init;

                    // supress initiator
                    Init = true;

                    // check whether we could process spectrum data
                    IParameter state = model.OutputParameters["MeasState"];
                    // This path does no transducer lookup. Init is held true only around the
                    // scaling update and the paused refresh.
                    IParameter machineParam = model.OutputParameters["MeasurementMachine"];

                    postProcessing.ScalingType = (Scaling)param.Value;

                    // are we paused
                    if (((States)state.Value == States.Paused) ||
                        ((FFTModel)templateModel).isRecall ||
                        ((MeasurementStateMachine.States)machineParam.Value == MeasurementStateMachine.States.Stored))
                    {
                        postProcessing.UpdateSpectrumWhenPaused();
                    }
                    // restore initiator
                    Init = prevInit;
                    // handle parameter changed
                    if (tw_exponential_setupChanged)
                    {
                        // ActionsAfterChange pairs with the ActionsBeforeChange done when the user
                        // confirmed in ScalingBeforeChangeHandler. The restart follows only with a
                        // window that is On and Sum and with wasRunning set.
                        ActionsAfterChange();
                        ResetStartMeasurementForTWSetupChange();
                    }
                    // A scaling value change is always reported as a critical setup change, after
                    // any restart.
                    SetupParameterChanged(true);
                    break;
            }
        }
        #endregion

    }
}
