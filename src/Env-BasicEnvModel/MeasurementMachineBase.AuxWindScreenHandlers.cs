/*
 * Handlers here react to parameter-change events for the auxiliary output, its input gain and DC
 * level, per-channel transducer sensitivity, and per-channel wind screen correction and
 * auto-detect settings. Each event handler casts the sender to an IParameter and ignores anything
 * else, then branches on eventArgs.Part. On Value or Text it pushes the new value into
 * frontend.Settings (guarded by a null frontend or by measurementsSupported) and updates Enabled
 * flags or linked parameters in setupParameters; on Active it only reports a setup change. The
 * handlers share frontend, model, setupParameters, systemParameters, measurementsSupported,
 * physicalUnitChanged and soundRecordingBlock, and report through SetupParameterNotCriticalChanged
 * (AUX settings) or SetupParameterChanged (sensitivity and wind screen). Per-microphone-type wind
 * screen parameters and each channel's active wind screen parameter are kept in step in both
 * directions, and virtual hooks let derived machines extend several handlers.
 */
using System;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
    {
        /// <summary>
        /// Handles a change of the AUX output type. On Value or Text it maps the chosen type onto
        /// the frontend, enables or disables the generator parameter group, sets which of
        /// AuxOutputGainInput and AuxDCOutputLevel may be edited, and reports a non-critical
        /// change; Active only reports. parameter.Value is cast to AUXOutputType several times, so
        /// the parameter must hold that enum type.
        /// </summary>
        protected virtual void AuxOutputAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            // A sender that is not an IParameter makes the as-cast yield null, and the event is
            // dropped without any notification.
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            // Value and Text share one path; Active only notifies; any other part is ignored.
            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Value:
                case Platform.Utility.ParameterChange.Text:
                    // With no frontend the hardware settings are skipped, but the Enabled flags
                    // and the change notification below are still updated.
                    if (null != frontend)
                    {
                        {
                            if ((Application.AUXOutputType)parameter.Value == Application.AUXOutputType.ToleranceCheck ||
                                (Application.AUXOutputType)parameter.Value == Application.AUXOutputType.LatchedToleranceCheck)
                            {
                                // The two tolerance-check outputs are driven through the DC voltage
                                // output with the DC level forced to 0. Derived classes may then
                                // set further state through AuxOutputAfterChangeHandlerDerived.
                                frontend.Settings.AUXOutput = Application.AUXOutputType.DCVoltage;
                                frontend.Settings.AUXDCOutputLevel = 0;
                            }
                            else
                            {
                                // Every type other than the two tolerance checks is passed to the
                                // frontend unchanged, including DCVoltage, whose level is loaded
                                // further down.
                                frontend.Settings.AUXOutput = (Application.AUXOutputType)parameter.Value;
                            }
                        }
                    }

                    // Generator output turns the generator parameter group on according to
                    // GeneratorType; any other output turns the whole group off. The group is
                    // taken to exist only when a "GeneratorType" parameter is found.
                    if ((Application.AUXOutputType)parameter.Value == Application.AUXOutputType.Generator)
                    {
                        if (measurementsSupported)
                        {
                            // When measurements are supported, selecting the generator as AUX
                            // output switches the noise generator off first.
                            SetNoiseGenerator(false);
                        }

                        // Only GeneratorType is checked for null; the other seven names in the
                        // group are indexed directly, so they must exist whenever GeneratorType
                        // does.
                        if (null != setupParameters["GeneratorType"])
                        {
                            // An internal generator makes all eight group parameters editable.
                            if ((Application.GeneratorType)setupParameters["GeneratorType"].Value == Application.GeneratorType.Internal)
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
                                // Any other generator type keeps GeneratorType, BuildUpTime and
                                // EscapeTime editable but disables noise type, noise level, the
                                // frequency range and equalization.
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
                    }
                    else if (null != setupParameters["GeneratorType"])
                    {
                        // Every non-generator output disables all eight group parameters; for
                        // example switching from Generator to Off greys out GeneratorType through
                        // SoundSourceEqualizationType.
                        setupParameters["GeneratorType"].Enabled = false;
                        setupParameters["NoiseType"].Enabled = false;
                        setupParameters["NoiseLevel"].Enabled = false;
                        setupParameters["BuildUpTime"].Enabled = false;
                        setupParameters["EscapeTime"].Enabled = false;
                        setupParameters["GeneratorHigherFrequency"].Enabled = false;
                        setupParameters["GeneratorLowerFrequency"].Enabled = false;
                        setupParameters["SoundSourceEqualizationType"].Enabled = false;
                    }

                    // AuxOutputGainInput is never editable here.
                    // AuxDCOutputLevel is editable only for DCVoltage.
                    switch ((Application.AUXOutputType)parameter.Value)
                    {
                        // Generator and Off leave neither the gain nor the DC level editable.
                        case Application.AUXOutputType.Generator:
                            {
                                setupParameters["AuxOutputGainInput"].Enabled = false;
                                setupParameters["AuxDCOutputLevel"].Enabled = false;
                            }
                            break;
                        case Application.AUXOutputType.Off:
                            {
                                setupParameters["AuxOutputGainInput"].Enabled = false;
                                setupParameters["AuxDCOutputLevel"].Enabled = false;
                            }
                            break;
                            {
                                setupParameters["AuxOutputGainInput"].Enabled = true;
                                setupParameters["AuxDCOutputLevel"].Enabled = false;
                            }
                            break;
                        // DCVoltage makes only the DC level editable and, when a frontend exists,
                        // reloads the stored level into it, read from model.SetupParameters rather
                        // than the handler's setupParameters.
                        case Application.AUXOutputType.DCVoltage:
                            {
                                setupParameters["AuxOutputGainInput"].Enabled = false;
                                setupParameters["AuxDCOutputLevel"].Enabled = true;
                                if (null != frontend)
                                {
                                    frontend.Settings.AUXDCOutputLevel = model.SetupParameters["AuxDCOutputLevel"].ValueSingle;
                                }
                            }
                            break;
                        // For both tolerance checks the frontend already received DCVoltage with
                        // level 0 above; here only the gain is disabled, AuxDCOutputLevel keeps
                        // its current Enabled flag, and the hook runs last.
                        case Application.AUXOutputType.ToleranceCheck:
                        case Application.AUXOutputType.LatchedToleranceCheck:
                            {
                                setupParameters["AuxOutputGainInput"].Enabled = false;
                                // Runs after AuxOutputGainInput is disabled and before the change
                                // is reported below.
                                AuxOutputAfterChangeHandlerDerived();
                            }
                            break;
                        // Output types without a case keep both Enabled flags as they were.
                        default:
                            break;
                    }

                    // Reported for every Value or Text change, whichever output type was chosen.
                    SetupParameterNotCriticalChanged(true);
                    break;
                // Activation only reports the change; no frontend setting or Enabled flag is
                // touched.
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterNotCriticalChanged(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An override hook for the ToleranceCheck and LatchedToleranceCheck outputs. It runs after
        /// AuxOutputGainInput has been disabled.
        /// </summary>
        protected virtual void AuxOutputAfterChangeHandlerDerived()
        {
        }

        /// <summary>
        /// Copies the AUX input gain, read as a float through ValueSingle, to the frontend on Value
        /// or Text, then reports a non-critical change. Without a frontend only the report happens;
        /// Active only reports.
        /// </summary>
        protected virtual void AuxOutputGainInputAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Value:
                case Platform.Utility.ParameterChange.Text:
                    if (null != frontend)
                    {
                        // The float value is written as is, with no range check here.
                        frontend.Settings.AUXOutputInputGain = parameter.ValueSingle;
                    }

                    SetupParameterNotCriticalChanged(true);
                    break;
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Copies the AUX DC level to the frontend and reports a non-critical change. Unlike the
        /// gain handler it reacts to Value only, so a Text change is neither applied nor reported.
        /// This is the same frontend setting that AuxOutputAfterChangeHandler forces to 0 for
        /// tolerance-check outputs and reloads for DCVoltage.
        /// </summary>
        protected virtual void AuxDCOutputLevelAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Value:
                    if (null != frontend)
                    {
                        frontend.Settings.AUXDCOutputLevel = parameter.ValueSingle;
                    }

                    // Reported even when no frontend exists.
                    SetupParameterNotCriticalChanged(true);
                    break;
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterNotCriticalChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handles a sensitivity change for the channel taken from the parameter name. On Value or
        /// Text for a used channel the derived step applies it to the frontend, then
        /// ActionsAfterChange runs unless physicalUnitChanged is set, then
        /// SetupParameterChanged(false). Active only calls SetupParameterChanged(false).
        /// </summary>
        protected virtual void SensitivityAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            // Calculate the Channel we are currently dealing with
            Hardware.TChannels channel = Model.GetChannel(parameter.Name);

            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Value:
                case Platform.Utility.ParameterChange.Text:
                    // We need to check whether the channel is even used. If not skip the frontend update
                    if (!((IModel)(model)).ValidChannelUsed(channel))
                    {
                        // An unused channel skips the frontend, but ActionsAfterChange still runs
                        // unless physicalUnitChanged is set.
                        if (!physicalUnitChanged)
                        {
                            ActionsAfterChange();
                        }

                        // Returning here means an unused channel's change is never reported
                        // through SetupParameterChanged.
                        return;
                    }

                    // The frontend update comes before ActionsAfterChange and the change report.
                    SensitivityAfterChangeHandlerDerived(parameter.ValueSingle, channel);

                    // physicalUnitChanged suppresses ActionsAfterChange on both paths.
                    if (!physicalUnitChanged)
                    {
                        ActionsAfterChange();
                    }

                    // Reported with false, while the wind screen handlers pass true.
                    SetupParameterChanged(false);
                    break;
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterChanged(false);
                    break;
            }
        }

        /// <summary>
        /// Converts the sensitivity to a logarithmic figure for the frontend, mirrors the raw value
        /// to the sound recording block when this channel is being recorded, and refreshes the
        /// channel's full scale. Does nothing when measurements are not supported.
        /// </summary>
        protected virtual void SensitivityAfterChangeHandlerDerived(float value, Hardware.TChannels channel)
        {
            if (measurementsSupported)
            {
                string channelName = Model.ChannelName(channel);
                float sens = 0;
                // The offset depends on whether the channel's current transducer is a microphone.
                if (model.GetCurrentTransducer(channel).Family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                {
                    // Worked example: value 50 gives 20 * log10(50) = 33.98, so sens = 93.98 -
                    // 33.98 = 60.0; value 1 gives 93.98. A larger sensitivity gives a smaller
                    // figure. Math.Log10 returns negative infinity for 0, so sens becomes positive
                    // infinity, and NaN for a negative value.
                    sens = (float)((93.98 - 20 * Math.Log10(value))); // UpLS = DD = 0 dB and the sensitivity of microphones are in dB(mPa)
                }
                else
                {
                    // Worked example: value 10 gives 120 - 20 = 100; value 0.1 gives 120 + 20 =
                    // 140.
                    sens = (float)((120 - 20 * Math.Log10(value)));
                }

                // The frontend gets the logarithmic figure, while the sound recording block below
                // gets the raw value.
                frontend.Settings.SetSensitivity(channel, sens);

                // Update Sound recording if needed
                if (null != soundRecordingBlock)
                {
                    // Only Channel1 and Channel2 selections can match; any other ChannelUsed value
                    // leaves TransducerSensitivity unchanged. "SoundRecordingChannel" must exist
                    // whenever a sound recording block exists.
                    switch ((Application.ChannelUsed)setupParameters["SoundRecordingChannel"].Value)
                    {
                        case Application.ChannelUsed.Channel1:
                            if (channel == Hardware.TChannels.Ch1)
                            {
                                soundRecordingBlock.TransducerSensitivity = value;
                            }

                            break;
                        case Application.ChannelUsed.Channel2:
                            if (channel == Hardware.TChannels.Ch2)
                            {
                                soundRecordingBlock.TransducerSensitivity = value;
                            }

                            break;
                    }
                }

                // Runs for every supported change, whether or not the sound recording block was
                // updated.
                UpdateFullScale(channel);
            }
        }

        /// <summary>
        /// Empty hook called at the end of WindScreenCorrectionAfterChangeHandler.
        /// </summary>
        protected virtual void WindScreenCorrectionAfterChangeHandlerDerived(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Handles the per-microphone-type correction parameters, named "WindScreenCorrection" plus
        /// a type plus the channel name. On Value or Text for a used channel it strips the channel
        /// name and, when the stripped name's type matches the channel's MicrophoneType system
        /// parameter, copies the value into the channel's active "WindScreenCorrection" parameter.
        /// A non-matching edit only changes the per-type parameter itself. Value and Text are not
        /// reported here; Active calls SetupParameterChanged(true).
        /// </summary>
        protected virtual void WindScreenCorrectionsAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            // Calculate the Channel we are currently dealing with
            Hardware.TChannels channel = Model.GetChannel(parameter.Name);
            // channelName may be empty, in which case names are used as they are and the lookups
            // below use the bare names.
            string channelName = Model.ChannelName(channel);

            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Value:
                case Platform.Utility.ParameterChange.Text:
                    // We need to check whether the channel is even used. If not skip the frontend update
                    if (!((IModel)(model)).ValidChannelUsed(channel))
                    {
                        // Unlike the sensitivity handler, an unused channel returns without
                        // ActionsAfterChange.
                        return;
                    }

                    string parameterName = parameter.Name;
                    if (channelName != "")
                    {
                        // Replace removes every occurrence of channelName, so
                        // "WindScreenCorrection4189" followed by the channel name becomes
                        // "WindScreenCorrection4189", which the switch matches.
                        parameterName = parameterName.Replace(channelName, "");
                    }

                    // The microphone type is read from systemParameters, while the target
                    // correction lives in setupParameters for the same channel.
                    Platform.Utility.IParameter microphoneTypeParameter = systemParameters["MicrophoneType" + channelName];
                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection" + channelName];
                    // The copy goes ahead only when the microphone type is defined and at least
                    // one of the two values is non-null.
                    if (!microphoneTypeParameter.Undefined && (microphoneTypeParameter.Value != null || parameter.Value != null))
                    {
                        Application.MicrophoneType microphoneType = (Application.MicrophoneType)microphoneTypeParameter.Value;
                        // Each case copies only when its suffix names the current microphone type;
                        // for example, editing the 4190 parameter while the type is M4189 changes
                        // nothing else. Names without a case are ignored.
                        switch (parameterName)
                        {
                            case "WindScreenCorrectionUnknown":
                                if (microphoneType == Application.MicrophoneType.Unknown)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4189":
                                if (microphoneType == Application.MicrophoneType.M4189)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4190":
                                if (microphoneType == Application.MicrophoneType.M4190)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4191":
                                if (microphoneType == Application.MicrophoneType.M4191)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4193":
                                if (microphoneType == Application.MicrophoneType.M4193)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection49520":
                                if (microphoneType == Application.MicrophoneType.M49520)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection495290":
                                if (microphoneType == Application.MicrophoneType.M495290)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4184A0":
                                if (microphoneType == Application.MicrophoneType.M4184A0)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4184A90":
                                if (microphoneType == Application.MicrophoneType.M4184A90)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4950":
                                if (microphoneType == Application.MicrophoneType.M4950)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4939":
                                if (microphoneType == Application.MicrophoneType.M4939)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4197":
                                if (microphoneType == Application.MicrophoneType.M4197)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenCorrection4181":
                                if (microphoneType == Application.MicrophoneType.M4181)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                        }
                    }
                    break;
                // Activation of any per-type parameter is reported as a setup change.
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Applies the same mirroring to per-type auto-detect parameters, copying into the
        /// channel's "WindScreenAutoDetect" parameter when the stripped name's type matches the
        /// channel's MicrophoneType. There are ten types here: no Unknown, 4184A0 or 4184A90 case,
        /// so edits to such names are ignored.
        /// </summary>
        protected virtual void WindScreenAutoDetectsAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            // Calculate the Channel we are currently dealing with
            Hardware.TChannels channel = Model.GetChannel(parameter.Name);
            string channelName = Model.ChannelName(channel);

            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Value:
                case Platform.Utility.ParameterChange.Text:
                    // We need to check whether the channel is even used. If not skip the frontend update
                    if (!((IModel)(model)).ValidChannelUsed(channel))
                    {
                        // An unused channel returns without reporting the change.
                        return;
                    }

                    string parameterName = parameter.Name;
                    if (channelName != "")
                    {
                        // Same stripping as in the correction handler, so the switch below
                        // compares channel-independent names.
                        parameterName = parameterName.Replace(channelName, "");
                    }

                    Platform.Utility.IParameter microphoneTypeParameter = systemParameters["MicrophoneType" + channelName];
                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenAutoDetect" + channelName];
                    // Same guard as in the correction handler: a defined type and at least one
                    // non-null value.
                    if (!microphoneTypeParameter.Undefined && (microphoneTypeParameter.Value != null || parameter.Value != null))
                    {
                        Application.MicrophoneType microphoneType = (Application.MicrophoneType)microphoneTypeParameter.Value;
                        // A matching type copies the value into the channel's auto-detect
                        // parameter; a non-matching edit stays on the per-type parameter only.
                        switch (parameterName)
                        {
                            case "WindScreenAutoDetect4189":
                                if (microphoneType == Application.MicrophoneType.M4189)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4190":
                                if (microphoneType == Application.MicrophoneType.M4190)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4191":
                                if (microphoneType == Application.MicrophoneType.M4191)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4193":
                                if (microphoneType == Application.MicrophoneType.M4193)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect49520":
                                if (microphoneType == Application.MicrophoneType.M49520)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect495290":
                                if (microphoneType == Application.MicrophoneType.M495290)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4950":
                                if (microphoneType == Application.MicrophoneType.M4950)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4939":
                                if (microphoneType == Application.MicrophoneType.M4939)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4197":
                                if (microphoneType == Application.MicrophoneType.M4197)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                            case "WindScreenAutoDetect4181":
                                if (microphoneType == Application.MicrophoneType.M4181)
                                {
                                    changeParameter.Value = parameter.Value;
                                }

                                break;
                        }
                    }
                    break;
                // Activation is reported the same way as for the correction parameters.
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Handles the channel's active wind screen correction. Active only reports. On Value or
        /// Text for a used channel it sends the value to the frontend when measurements are
        /// supported, then checks it against the channel's microphone type: an allowed value is
        /// copied into that type's parameter, and a disallowed value is overwritten with the value
        /// stored there. Then icons, follow-up actions and the change report run. The derived hook
        /// runs at the end unless the unused-channel return was taken.
        /// </summary>
        protected virtual void WindScreenCorrectionAfterChangeHandler(object sender, Platform.Utility.ParameterEventArgs eventArgs)
        {
            Platform.Utility.IParameter parameter = sender as Platform.Utility.IParameter;
            if (null == parameter)
            {
                return;
            }

            // Calculate the Channel we are currently dealing with
            Hardware.TChannels channel = Model.GetChannel(parameter.Name);
            string channelName = Model.ChannelName(channel);

            switch (eventArgs.Part)
            {
                case Platform.Utility.ParameterChange.Active:
                    SetupParameterChanged(true);
                    break;
                case Platform.Utility.ParameterChange.Value:
                case Platform.Utility.ParameterChange.Text:
                    // We need to check whether the channel is even used. If not skip the frontend update
                    if (!((IModel)(model)).ValidChannelUsed(channel))
                    {
                        // An unused channel still gets ActionsAfterChange, but the return also
                        // skips the derived hook at the end.
                        ActionsAfterChange();
                        return;
                    }

                    if (measurementsSupported)
                    {
                        // The frontend receives the requested value before the microphone-type
                        // check below.
                        frontend.Settings.SetWindScreenCorrection(channel, (Application.WindScreenCorrection)parameter.Value);
                    }

                    Platform.Utility.IParameter microphoneTypeParameter = systemParameters["MicrophoneType" + channelName];
                    // When the type is undefined or both values are null, the icons, actions and
                    // change report inside this block are skipped, but the derived hook still
                    // runs.
                    if (!microphoneTypeParameter.Undefined && (microphoneTypeParameter.Value != null || parameter.Value != null))
                    {
                        // Allowed corrections per type: Unknown takes NoCorrection; M4189 and
                        // M4190 take NoCorrection, UA1650 or UA1404; M4191 and M4193 take
                        // NoCorrection or UA1650; M49520 and M495290 take UA1679; M4184A0 and
                        // M4184A90 take UA1070; M4950 takes NoCorrection or UA0237; M4197, M4181
                        // and M4939 take NoCorrection or UA0781.
                        switch ((Application.MicrophoneType)microphoneTypeParameter.Value)
                        {
                            case Application.MicrophoneType.Unknown:
                                {
                                    // Unknown microphones accept only NoCorrection; any other
                                    // request is replaced by the stored Unknown value.
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrectionUnknown" + channelName];
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4189:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4189" + channelName];
                                    // Example: with type M4189, a UA1404 request is saved into the
                                    // 4189 parameter for this channel, while a UA1679 request sets
                                    // this parameter back to the stored 4189 value.
                                    if (((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection) ||
                                        ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1650) ||
                                        ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1404))
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        // The revert writes this parameter's own Value from inside
                                        // its change handler.
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4190:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4190" + channelName];
                                    if (((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection) ||
                                        ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1650) ||
                                        ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1404))
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4191:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4191" + channelName];
                                    // These two types drop UA1404 from the set that M4189 and
                                    // M4190 accept.
                                    if (((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection) ||
                                        ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1650))
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4193:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4193" + channelName];
                                    if (((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection) ||
                                        ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1650))
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M49520:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection49520" + channelName];
                                    // For both M49520 types, NoCorrection is not accepted; only
                                    // UA1679 is stored, and anything else is reverted.
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1679)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M495290:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection495290" + channelName];
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1679)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4184A0:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4184A0" + channelName];
                                    // Both M4184A types accept only UA1070, so a NoCorrection
                                    // request is reverted as well.
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1070)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4184A90:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4184A90" + channelName];
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA1070)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4950:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4950" + channelName];
                                    // M4950 accepts NoCorrection or UA0237.
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection ||
                                        (Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA0237)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4197:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4197" + channelName];
                                    // M4197, M4181 and M4939 share the same allowed pair,
                                    // NoCorrection or UA0781.
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection ||
                                        (Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA0781)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4181:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4181" + channelName];
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection ||
                                        (Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA0781)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                            case Application.MicrophoneType.M4939:
                                {
                                    Platform.Utility.IParameter changeParameter = setupParameters["WindScreenCorrection4939" + channelName];
                                    if ((Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.NoCorrection ||
                                        (Application.WindScreenCorrection)parameter.Value == Application.WindScreenCorrection.UA0781)
                                    {
                                        changeParameter.Value = (Application.WindScreenCorrection)parameter.Value; // Update must come only if changing the correction
                                    }
                                    else
                                    {
                                        parameter.Value = changeParameter.Value; // "Revert" the change
                                    }
                                }
                                break;
                        }

                        // Runs after any microphone type, including types without a case, which
                        // skip validation entirely.
                        SetGuiTransducerIcons();
                        ActionsAfterChange();
                        // Reported with true, whether the request was accepted or reverted.
                        SetupParameterChanged(true);
                    }

                    break;
            }

            // Reached for Active, for other parts, and for Value or Text on used channels, but not
            // after the unused-channel return or for a non-parameter sender.
            WindScreenCorrectionAfterChangeHandlerDerived(sender, eventArgs);
        }
    }
}
