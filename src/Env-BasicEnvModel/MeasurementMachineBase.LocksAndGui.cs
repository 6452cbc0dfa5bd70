/*
 * Keeps the measurement machine's setup, its locks and its GUI indicator parameters in step with
 * the connected transducers, for the analyzer and the recorder alike. Windscreen auto-detection
 * compares the frontend's detection flags with the stored corrections and returns the new values;
 * the caller can then ask the user through ConfirmWindScreenCorrection. The GUI helpers read the
 * setup and system parameters and write derived values such as the full-scale level and the
 * per-channel transducer icons into output parameters. Two nested critical sections are shared by
 * Enter/Leave, TryEnter/TryLeave and Unlock, so each acquisition must be released through its
 * matching call.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Text;

    using PRIROLOR.BasicEnv;
    using PRIROLOR.BasicEnv.Application;
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.BasicEnv.Tools;
    using PRIROLOR.BasicEnv.DataDescriptors;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Utility;
    using FamilyEnum = PRIROLOR.BasicEnv.Hardware.FamilyEnum;
    using InputEnum = PRIROLOR.BasicEnv.Application.InputEnum;

    // This class contains code that is common for both analyzer and recorder
    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
    {
        // The out parameters "ch2Changed" and "newCorrectionCh2" hold the result for channel 2.

        protected void CheckWindScreen(out WindScreenCorrection newCorrection, out bool ch1Changed,
            out WindScreenCorrection newCorrectionCh2, out bool ch2Changed)
        {
            // Both flags start false and both corrections start at the stored values, so a channel
            // that is not used, or whose auto-detect is off, comes back unchanged with its flag
            // false.
            ch1Changed = false;
            ch2Changed = false;
            WindScreenCorrection currentCorrection = (WindScreenCorrection)setupParameters["WindScreenCorrection"].Value;
            WindScreenCorrection currentCorrectionCh2 = (WindScreenCorrection)setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value;
            // The Enabled flags of the two channels' auto-detect parameters are ORed, so either
            // channel being enabled lets the frontend be queried for both. Each channel is still
            // gated by its own auto-detect Value being On.
            bool enabled = setupParameters["WindScreenAutoDetect"].Enabled;
            enabled = enabled || setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Enabled;

            // Which branch runs depends on ChannelUsed. A value other than the three handled cases
            // leaves both outputs at their current values.
            ChannelUsed channel = (ChannelUsed)setupParameters["ChannelUsed"].Value;
            bool detected1 = false;
            bool detected2 = false;
            // Seeding the outputs here means every exit path assigns them, as an out parameter
            // requires.
            newCorrection = currentCorrection;
            newCorrectionCh2 = currentCorrectionCh2;
            // The branches share one rule: a detected windscreen maps to UA0237, no detection maps
            // to NoCorrection, and the changed flag is set only when that differs from the stored
            // value. For example, with channel 1 stored as NoCorrection and detected1 true,
            // newCorrection becomes UA0237 and ch1Changed becomes true.
            switch (channel)
            {
                case ChannelUsed.Channel1:
                    if ((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect"].Value == WindScreenAutoDetect.On)
                    {
                        if (enabled)
                        {
                            // The frontend reports both channels in one call, but the Channel1
                            // branch reads only detected1.
                            frontend.Settings.WindScreenDetecteds(out detected1, out detected2);
                            if (detected1)
                            {
                                if (currentCorrection != WindScreenCorrection.UA0237)
                                {
                                    newCorrection = WindScreenCorrection.UA0237;
                                    ch1Changed = true;
                                }
                            }
                            else
                            {
                                if (currentCorrection != WindScreenCorrection.NoCorrection)
                                {
                                    newCorrection = WindScreenCorrection.NoCorrection;
                                    ch1Changed = true;
                                }
                            }
                        }
                    }
                    break;
                case ChannelUsed.Channel2:
                    if ((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value == WindScreenAutoDetect.On)
                    {
                        if (enabled)
                        {
                            // The Channel2 branch reads only detected2 and writes only the channel
                            // 2 outputs.
                            frontend.Settings.WindScreenDetecteds(out detected1, out detected2);
                            if (detected2)
                            {
                                if (currentCorrectionCh2 != WindScreenCorrection.UA0237)
                                {
                                    newCorrectionCh2 = WindScreenCorrection.UA0237;
                                    ch2Changed = true;
                                }
                            }
                            else
                            {
                                if (currentCorrectionCh2 != WindScreenCorrection.NoCorrection)
                                {
                                    newCorrectionCh2 = WindScreenCorrection.NoCorrection;
                                    ch2Changed = true;
                                }
                            }
                        }
                    }
                    break;
                // With both channels in use, each channel is checked against its own auto-detect
                // setting. The frontend may therefore be queried twice, once per channel.
                case ChannelUsed.BothChannels:
                    if ((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect"].Value == WindScreenAutoDetect.On)
                    {
                        if (enabled)
                        {
                            frontend.Settings.WindScreenDetecteds(out detected1, out detected2);
                            if (detected1)
                            {
                                if (currentCorrection != WindScreenCorrection.UA0237)
                                {
                                    newCorrection = WindScreenCorrection.UA0237;
                                    ch1Changed = true;
                                }
                            }
                            else
                            {
                                if (currentCorrection != WindScreenCorrection.NoCorrection)
                                {
                                    newCorrection = WindScreenCorrection.NoCorrection;
                                    ch1Changed = true;
                                }
                            }
                        }
                    }
                    if ((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value == WindScreenAutoDetect.On)
                    {
                        if (enabled)
                        {
                            frontend.Settings.WindScreenDetecteds(out detected1, out detected2);
                            if (detected2)
                            {
                                if (currentCorrectionCh2 != WindScreenCorrection.UA0237)
                                {
                                    newCorrectionCh2 = WindScreenCorrection.UA0237;
                                    ch2Changed = true;
                                }
                            }
                            else
                            {
                                if (currentCorrectionCh2 != WindScreenCorrection.NoCorrection)
                                {
                                    newCorrectionCh2 = WindScreenCorrection.NoCorrection;
                                    ch2Changed = true;
                                }
                            }
                        }
                    }
                    break;
            }
            // An output whose flag is still false is reset to its stored value, so the caller can
            // apply the outputs whenever a flag is true and otherwise ignore them.
            if (!ch2Changed)
            {
                newCorrectionCh2 = currentCorrectionCh2;
            }
            if (!ch1Changed)
            {
                newCorrection = currentCorrection;
            }
        }

        /// <summary>
        /// Returns true when no warning is needed or the user accepts it. Only an explicit Cancel
        /// answer returns false, which the caller can use to keep the current correction.
        /// </summary>
        protected virtual bool ConfirmWindScreenCorrection()
        {
            // The user is asked only when SetupChangeWarningNeeded says a setup change must be
            // confirmed. Otherwise the correction is accepted silently.
            if (SetupChangeWarningNeeded())
            {
                string msg = model.Localization.GetString("GUI.Warning.WindscreenChanged");
                PopUpAnswer answer = model.QueryUser(msg, PopUpButtons.OkAndCancel, PopUpSeverity.Information);
                if (answer == PopUpAnswer.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        protected void TraceOutputParameterUsage(string text)
        {
            // Nothing is written unless the trace switch's info level is on, so the loop costs
            // nothing in normal runs.
            if (traceParameterUsage.TraceInfo)
            {
                PRIROLOR.Platform.Tools.Debug.Trace("ParameterUsage - {0}", text);

                int i = 0;
                int collectionCount = outputParameters.Count;
                IParameter outputParameter;

                while (i < collectionCount)
                {
                    outputParameter = outputParameters[i];
                    // Only parameters with at least one before-change or after-change handler are
                    // listed. Subscribed parameters show up in the trace together with their
                    // handler counts.
                    if (outputParameter.NumberAfterChangeEventHandlers > 0 || outputParameter.NumberBeforeChangeEventHandlers > 0)
                    {
                        PRIROLOR.Platform.Tools.Debug.Trace("   Parameter: {0}, After Change: {1}, Before Change: {2}",
                            outputParameter.Name, outputParameter.NumberAfterChangeEventHandlers, outputParameter.NumberBeforeChangeEventHandlers);
                    }
                    i++;
                }
            }
        }

        protected void Enter()
        {
            // The outer section is always taken before the inner one. Code that takes both must
            // keep this order, or two threads taking them in opposite orders could deadlock.
            criticalSection.Enter();
            innerCriticalSection.Enter();
        }

        protected void Leave()
        {
            // Releases in reverse order of Enter: inner first, then outer.
            innerCriticalSection.Leave();
            criticalSection.Leave();
        }

        protected void EnterAnnotationCriticalSection()
        {
            // Annotation work has its own section, independent of the measurement sections, so it
            // does not need the Enter/Leave pair.
            annotationCriticalSection.Enter();
        }

        protected void LeaveAnnotationCriticalSection()
        {
            annotationCriticalSection.Leave();
        }

        protected bool TryEnter()
        {
            // On success the caller holds only the outer section, not the inner one, and
            // TryLeave(true) releases it.
            if (criticalSection.TryEnter())
            {
                return true;
            }
            else
            {
                // When the outer section is busy, the call blocks on the inner section instead and
                // returns false. The caller must hand that false to TryLeave so the inner section
                // is the one released.
                innerCriticalSection.Enter();
                return false;
            }
        }

        protected void TryLeave(bool enter)
        {
            // The flag must be the value TryEnter returned: true releases the outer section, false
            // releases the inner one.
            if (enter)
            {
                criticalSection.Leave();
            }
            else
            {
                innerCriticalSection.Leave();
            }
        }

        protected bool Unlock
        {
            // A write-only switch over the inner section: true releases it and false re-acquires
            // it. Writes must alternate and must start from a state where the inner section is
            // held, for example after Enter, or the release fails.
            set
            {
                if (value)
                {
                    innerCriticalSection.Leave();
                }
                else
                {
                    innerCriticalSection.Enter();
                }
            }
        }

        #region Friend methods
        ////------------------------------------------------------------------------
        //// FRIEND METHODS
        ////------------------------------------------------------------------------

        internal void SetNoiseGenerator(bool on)
        {
            // Writing the parameter's value is the only action taken. If the model has no
            // NoiseGenerator output parameter the call does nothing.
            IParameter parameter = model.OutputParameters["NoiseGenerator"];
            if (parameter != null)
            {
                parameter.SetValue(on);
            }
        }
        #endregion

        #region Public Methods / Properties
        ////------------------------------------------------------------------------
        //// PUBLIC METHODS
        ////------------------------------------------------------------------------

        [CLSCompliant(false)]
        public virtual FrontendBase Frontend
        {
            // The base machine has no frontend and returns null. Derived machines override this
            // getter to expose theirs, so callers must handle null.
            get
            {
                return null;
            }
        }

        #region Protected Methods

        ////------------------------------------------------------------------------
        //// PROTECTED METHODS
        ////------------------------------------------------------------------------

        internal void SetGuiFullScale()
        {
            // When the transducer data is valid, the result goes to the GuiFullScale output
            // parameter as hundredths of the full-scale level. The number is level plus 0.5, times
            // 100, truncated by the short cast.
            bool excludeCh1 = false;
            ChannelUsed channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
            string channel = "";
            // Fallback written when no full-scale level is taken from a channel.
            short number = 14000;

            // With a single channel only that channel's parameters are read. Any other ChannelUsed
            // value falls to the two-channel path below.
            if (channelUsed == ChannelUsed.Channel1 || channelUsed == ChannelUsed.Channel2)
            {
                channel = Model.ChannelName(channelUsed == ChannelUsed.Channel1 ? TChannels.Ch1 : TChannels.Ch2);

                IParameter paramFamily = model.SystemParameters["TransducerFamily" + channel];
                IParameter paramMicType = model.SystemParameters["MicrophoneType" + channel];

                // If the family or microphone type is undefined the method returns without
                // writing, so GuiFullScale keeps its previous value.
                if (paramFamily.Undefined || paramMicType.Undefined)
                {
                    return;
                }

                if ((int)(FamilyEnum)paramFamily.Value == (int)FamilyEnum.Microphone)
                {
                    if (false) // none of the MicrophoneType members is a type excluded from the full scale
                    {
                        excludeCh1 = true;
                    }
                }
                if (!excludeCh1)
                {
                    // Example: a full-scale level of 120.3 gives 100 * 120.8 = 12080.
                    number = (short)(100 * ((double)model.OutputParameters["FullScaleLevel" + channel].Value + 0.5));
                }
            }
            else
            {
                // Both channels are checked in turn. An undefined family or microphone type on
                // either one returns early and writes nothing.
                channel = Model.ChannelName(TChannels.Ch1);
                IParameter paramType = model.SystemParameters["TransducerFamily" + channel];
                IParameter paramMicType = model.SystemParameters["MicrophoneType" + channel];
                if (paramType.Undefined || paramMicType.Undefined)
                {
                    return;
                }

                if ((int)(FamilyEnum)paramType.Value == (int)FamilyEnum.Microphone)
                {
                    if (false) // none of the MicrophoneType members is a type excluded from the full scale
                    {
                        if (measurementsSupported)
                        {
                            if (frontend.Settings.GetInputgain(TChannels.Ch1) == 0)
                            {
                                excludeCh1 = true;
                            }
                        }
                        else
                        {
                            excludeCh1 = true;
                        }
                    }
                }

                channel = Model.ChannelName(TChannels.Ch2);
                paramType = model.SystemParameters["TransducerFamily" + channel];
                paramMicType = model.SystemParameters["MicrophoneType" + channel];
                if (paramType.Undefined || paramMicType.Undefined)
                {
                    return;
                }

                if ((int)(FamilyEnum)paramType.Value == (int)FamilyEnum.Microphone)
                {
                    if (false) // none of the MicrophoneType members is a type excluded from the full scale
                    {
                        if (measurementsSupported)
                        {
                            if (frontend.Settings.GetInputgain(TChannels.Ch2) != 0)
                            {
                                excludeCh1 = false;
                            }
                        }
                    }
                    else
                    {
                        excludeCh1 = false;
                    }
                }
                else
                {
                    excludeCh1 = false;
                }

                // The larger of the two full-scale levels is shown. For example, levels 120.3 and
                // 130.0 give 100 * 130.5 = 13050 from channel 2. Equal levels take channel 1.
                if (!excludeCh1)
                {
                    if ((double)model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch1)].Value >=
                        (double)model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].Value)
                    {
                        number = (short)(100 * ((double)model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch1)].Value + 0.5));
                    }
                    else
                    {
                        number = (short)(100 * ((double)model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].Value + 0.5));
                    }
                }
            }

            // Every path that gets this far writes a value, either a channel's level or the 14000
            // fallback.
            model.OutputParameters["GuiFullScale"].SetValue(number);
        }

        private void SetGuiTransducerIcon(ChannelUsed channels, TChannels channel)
        {
            // The channel's name suffix selects its parameters, such as "TransducerFamily" plus
            // the name.
            string strChannel = Model.ChannelName(channel);

            bool addSpacer = false;
            // NotActive is the default. It is written for an unused channel, an unhandled family
            // or an unmatched combination of sound field and correction.
            TransducerIcon icon = TransducerIcon.NotActive;
            IParameter paramType = model.SystemParameters["TransducerFamily" + strChannel];
            IParameter paramMicType = model.SystemParameters["MicrophoneType" + strChannel];
            IParameter paramWind = model.SetupParameters["WindScreenCorrection" + strChannel];
            IParameter paramSoundField = model.SetupParameters["SoundField" + strChannel];
            IParameter paramMicPart = model.SystemParameters["MicrophonePart" + strChannel];


            // If any input is missing or undefined the method returns without writing, so the icon
            // keeps its previous value. MicrophonePart is only checked for null, not for
            // Undefined.
            if (paramType == null || paramType.Undefined || paramMicType == null || paramMicType.Undefined || paramWind == null || paramWind.Undefined
                || paramSoundField == null || paramSoundField.Undefined || paramMicPart == null)
            {
                return;
            }

            // Spacer is a shared setup parameter, not a per-channel one. A missing or undefined
            // Spacer counts as no long spacer.
            if (model.SetupParameters["Spacer"] != null && !model.SetupParameters["Spacer"].Undefined)
            {
                // Only a value strictly above 0.012 selects the long-spacer icons; exactly 0.012
                // does not.
                if ((double)model.SetupParameters["Spacer"].Value > 0.012)
                {
                    addSpacer = true;
                }
            }


            PRIROLOR.BasicEnv.Hardware.FamilyEnum transducerFamily = (PRIROLOR.BasicEnv.Hardware.FamilyEnum)paramType.Value;
            MicrophoneType microphoneType = (MicrophoneType)paramMicType.Value;
            WindScreenCorrection windCorrection = (WindScreenCorrection)paramWind.Value;
            SoundField soundField = (SoundField)paramSoundField.Value;
            MicrophonePartType microphonePart = (MicrophonePartType)paramMicPart.Value;

            // A channel gets a real icon only when it is part of the ChannelUsed selection.
            // Otherwise NotActive is still written for it.
            if (channels == ChannelUsed.BothChannels || (channels == ChannelUsed.Channel1 && channel == TChannels.Ch1)
                    || (channels == ChannelUsed.Channel2 && channel == TChannels.Ch2))
            {
                if ((int)transducerFamily == (int)PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                {
                    // A microphone part set takes priority and picks the icon from part, spacer
                    // and windscreen alone, ignoring sound field and microphone type.
                    if (microphonePart != MicrophonePartType.NonePart)
                    {
                        switch (microphonePart)
                        {
                            case MicrophonePartType.NonePart:
                                break;
                            case MicrophonePartType.Part1:
                                if (addSpacer)
                                {
                                    if (windCorrection == WindScreenCorrection.UA0237)
                                    {
                                        icon = TransducerIcon.MicrophoneWindscreenPart1LongSpacer;
                                    }
                                    else
                                    {
                                        icon = TransducerIcon.MicrophonePart1LongSpacer;
                                    }
                                }
                                else
                                {
                                    if (windCorrection == WindScreenCorrection.UA0237)
                                    {
                                        icon = TransducerIcon.MicrophoneWindscreenPart1;
                                    }
                                    else
                                    {
                                        icon = TransducerIcon.MicrophonePart1;
                                    }
                                }
                                break;
                            case MicrophonePartType.Part2:
                                if (addSpacer)
                                {
                                    if (windCorrection == WindScreenCorrection.UA0237)
                                    {
                                        icon = TransducerIcon.MicrophoneWindscreenPart2LongSpacer;
                                    }
                                    else
                                    {
                                        icon = TransducerIcon.MicrophonePart2LongSpacer;
                                    }
                                }
                                else
                                {
                                    if (windCorrection == WindScreenCorrection.UA0237)
                                    {
                                        icon = TransducerIcon.MicrophoneWindscreenPart2;
                                    }
                                    else
                                    {
                                        icon = TransducerIcon.MicrophonePart2;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // An unknown microphone type always shows UnknownMic, whatever the
                        // correction or sound field.
                        if (microphoneType == MicrophoneType.Unknown)
                        {
                            icon = TransducerIcon.UnknownMic;
                        }
                        else if (windCorrection == WindScreenCorrection.NoCorrection)
                        {
                            // With no correction, only the free-field and diffuse-field cases set
                            // an icon. Any other sound field leaves NotActive.
                            if (soundField == SoundField.FreeField)
                            {
                                icon = TransducerIcon.MicrophoneFreeField;
                            }
                            else if (SoundField.DifuseField == soundField)
                            {
                                icon = TransducerIcon.MicrophoneDiffuseField;
                            }
                        }
                        else if (soundField == SoundField.FreeField)
                        {
                            if (windCorrection == WindScreenCorrection.UA0237)
                            {
                                icon = TransducerIcon.MicrophoneWindscreenFreeField;
                            }
                            else
                            {
                                icon = TransducerIcon.MicrophoneOutdoorFreeField;
                            }
                        }
                        else if (SoundField.DifuseField == soundField)
                        {
                            if (windCorrection == WindScreenCorrection.UA0237)
                            {
                                icon = TransducerIcon.MicrophoneWindscreenDiffuseField;
                            }
                            else
                            {
                                icon = TransducerIcon.MicrophoneOutdoorDiffuseField;
                            }
                        }
                    }
                }
                else if (PRIROLOR.BasicEnv.Hardware.FamilyEnum.Auxiliary == transducerFamily)
                {
                    icon = TransducerIcon.Direct;
                }
                else if (PRIROLOR.BasicEnv.Hardware.FamilyEnum.Accelerometer == transducerFamily)
                {
                    icon = TransducerIcon.Accelerometer;
                }
            }

            String otherChannel;
            // The target parameter's suffix comes from the instrument type, not from the channel
            // being evaluated. Callers must not assume that "TransducerIcon" plus a channel name
            // describes that same channel.
            if (model.InstrumentType != InstrumentTypes.TypeUnknown)
            {
                // The icon channels are swapped, except on the 2270/T instrument
                otherChannel = (strChannel == Model.ChannelName(TChannels.Ch1)) ? Model.ChannelName(TChannels.Ch2) : Model.ChannelName(TChannels.Ch1);
            }
            else
            {
                otherChannel = strChannel;
            }
            // Example: on a known instrument type, evaluating Ch1 writes its icon to the
            // "TransducerIcon" parameter of Ch2.
            model.OutputParameters["TransducerIcon" + otherChannel].SetValue(icon);
        }

        internal void SetGuiTransducerIcons()
        {
            // ChannelUsed is read once and passed to both calls, so both icons are worked out from
            // the same channel selection, and each channel's icon is written.
            ChannelUsed channel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
            SetGuiTransducerIcon(channel, TChannels.Ch1);
            SetGuiTransducerIcon(channel, TChannels.Ch2);
        }

        protected virtual void AdjustAxisdescriptor(AxisDescriptor axisDescriptor)
        {
            // nothing to adjust if the axisdescriptor is missing or not a frequency axis
            if (axisDescriptor != null && (axisDescriptor.AxisType == AxisType.CPB2 || axisDescriptor.AxisType == AxisType.CPB10))
            {
                // Only Delta 1 (1/1 octave) and Delta 3 (1/3 octave) are adjusted. Other deltas
                // leave the descriptor untouched.
                if (axisDescriptor.Delta == 1)
                {
                    // 1/1 oct
                    if (axisDescriptor.FirstValue < 6 || axisDescriptor.FirstValue > 13)
                    {
                        // A FirstValue outside 6..13 is reset to 6, the bottom of the range.
                        axisDescriptor.FirstValue = 6;
                    }
                    if (axisDescriptor.Count < 1 || axisDescriptor.Count > 8)
                    {
                        // Count is rebuilt from the FirstValue already corrected above, reaching
                        // up to 13. For example, FirstValue 10 with Count 12 becomes Count 4, and
                        // FirstValue 6 with Count 0 becomes Count 8.
                        axisDescriptor.Count = 13 - axisDescriptor.FirstValue + 1;
                    }
                }
                else if (axisDescriptor.Delta == 3)
                {
                    // 1/3 oct
                    if (axisDescriptor.FirstValue < 17 || axisDescriptor.FirstValue > 40)
                    {
                        // A FirstValue outside 17..40 is reset to 17.
                        axisDescriptor.FirstValue = 17;
                    }
                    if (axisDescriptor.Count < 1 || axisDescriptor.Count > 24)
                    {
                        // As in the 1/1 octave case, the count runs from FirstValue to 40.
                        // FirstValue 17 gives 24 and FirstValue 30 gives 11.
                        axisDescriptor.Count = 40 - axisDescriptor.FirstValue + 1;
                    }
                }
            }
        }
        // Determines if a CCLD powered transducer is connected to the top socket of a used input.
        protected virtual bool CCLDTransducerOnTopSocket()
        {
            // A channel that is not used keeps Unknown and false, so it can never satisfy the
            // top-socket test below.
            InputEnum input1 = InputEnum.Unknown;
            IParameter systemParam1 = null;
            bool isCCLDpowered1 = false;

            InputEnum input2 = InputEnum.Unknown;
            IParameter systemParam2 = null;
            bool isCCLDpowered2 = false;
            // The input selection comes from the setup parameters, while the CCLD flag comes from
            // the system parameters for the same channel.
            switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    input1 = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value;
                    systemParam1 = systemParameters["TransducerIsCCLDPowered" + Model.ChannelName(TChannels.Ch1)];
                    isCCLDpowered1 = systemParam1.ValueBoolean;
                    break;
                case ChannelUsed.Channel2:
                    input2 = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value;
                    systemParam2 = systemParameters["TransducerIsCCLDPowered" + Model.ChannelName(TChannels.Ch2)];
                    isCCLDpowered2 = systemParam2.ValueBoolean;
                    break;
                case ChannelUsed.BothChannels:
                    input1 = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value;
                    systemParam1 = systemParameters["TransducerIsCCLDPowered" + Model.ChannelName(TChannels.Ch1)];
                    isCCLDpowered1 = systemParam1.ValueBoolean;

                    input2 = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value;
                    systemParam2 = systemParameters["TransducerIsCCLDPowered" + Model.ChannelName(TChannels.Ch2)];
                    isCCLDpowered2 = systemParam2.ValueBoolean;
                    break;
            }


            // the system parameter for CCLD is not enough => use also the InputEnum
            if ((input1 == InputEnum.TopSocket && isCCLDpowered1 != false) ||
                (input2 == InputEnum.TopSocket && isCCLDpowered2 != false))
            {
                // A single used channel on the top socket with its CCLD flag set is enough to
                // return true.
                return true;
            }

            return false;
        }

        // Determines if at least one of the 2 inputs are CCLD powered
        protected virtual bool TransducerCCLDPowered()
        {
            // Unlike CCLDTransducerOnTopSocket, this asks the model's current transducer objects
            // rather than the system parameters.
            bool retValue = false;
            IPersistentDataTransducer tran1 = model.GetCurrentTransducer(TChannels.Ch1);
            IPersistentDataTransducer tran2 = model.GetCurrentTransducer(TChannels.Ch2);

            // A null transducer counts as not CCLD powered. A ChannelUsed value outside the three
            // cases leaves the result false.
            switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    if (tran1 != null && tran1.IsCCLDPowered)
                    {
                        retValue = true;
                    }
                    break;
                case ChannelUsed.Channel2:
                    if (tran2 != null && tran2.IsCCLDPowered)
                    {
                        retValue = true;
                    }
                    break;
                case ChannelUsed.BothChannels:
                    if (tran1 != null && tran1.IsCCLDPowered)
                    {
                        retValue = true;
                    }
                    if (tran2 != null && tran2.IsCCLDPowered)
                    {
                        retValue = true;
                    }
                    break;
            }

            // True when any used channel's current transducer reports CCLD power, whatever socket
            // it is on.
            return retValue;
        }

        #endregion Protected Methods
        #endregion Public
    }
}
