/*
 * Reacts to changes of per-channel setup parameters and keeps the dependent settings, the front
 * end and the unit conversion context in step. Each handler ignores senders that are not
 * IParameter and acts on the Value or Unit part of the change. The sound field, loopback and
 * generator handlers push the new value to frontend.Settings only while measurementsSupported is
 * set, and most handlers then report the change through SetupParameterChanged or
 * SetupParameterNotCriticalChanged. Per-channel parameters are looked up by a base name plus the
 * suffix from Model.ChannelName, so each handler and helper serves both channels. InputSignal maps
 * the input, transducer family and CCLD state to the signal at the measurement input while
 * enabling or disabling that channel's sound field and wind screen settings. The two unit methods
 * pick each channel's output unit and attach UnitUserObjectForUnitConversion objects that carry
 * its transducer.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
    {
        #region Methods
        /// <summary>
        /// EventHandler for the change of the wind screen auto detect level.
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void WindScreenAutoDetectAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Only senders that are IParameter are handled; any other sender, null included, makes
            // the handler return without touching anything.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // The channel comes from the parameter's name, and channelString is the suffix
            // appended to every per-channel key below, so one handler serves both Ch1 and Ch2.
            TChannels channel = PRIROLOR.BasicEnv.Application.Model.GetChannel(parameter.Name);
            string channelString = PRIROLOR.BasicEnv.Application.Model.ChannelName(channel);
            // enabled is the enable state the wind screen correction falls back to when the
            // correction would otherwise be off. It is false on the two Light instrument types and
            // true on Type2250 and Type2270. It also stays true for any other instrument type, or
            // when model is null, because the switch then leaves the initial value.
            bool enabled = true;

            if (model != null)
            {
                switch (this.model.InstrumentType)
                {                    
                    case InstrumentTypes.Type2250Light:
                    case InstrumentTypes.Type2250MatronLight:
                        enabled = false;
                        break;

                    case InstrumentTypes.Type2250:
                    case InstrumentTypes.Type2270:                        
                        enabled = true;
                        break;
                }
            }

            // Only the Value and Unit parts of the change are handled; any other part leaves
            // everything as it was.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // For a channel that is not in use, only ActionsAfterChange runs. No
                    // per-microphone setting is written, no enable state changes and the setup is
                    // not marked as changed.
                    if (!model.ValidChannelUsed(channel))
                    {
                        this.ActionsAfterChange();
                        return;
                    }

                    // Starting guess, taken from the parameter's current value: the correction is
                    // allowed unless auto detect is On. Most microphone cases below recompute it
                    // from eventArgs.NewValue or override it.
                    bool windScreenCorrection = true;
                    if ((WindScreenAutoDetect)parameter.Value != WindScreenAutoDetect.On)
                    {
                        windScreenCorrection = true;
                    }
                    else
                    {
                        windScreenCorrection = false;
                    }

                    IParameter autoDetect;
                    // The microphone type stored for this channel in the system parameters selects
                    // which per-microphone copy of the auto detect setting is kept in step. With
                    // no type stored, the handler returns before ActionsAfterChange, before any
                    // enable state changes and before the setup is marked as changed.
                    IParameter systemParam = this.systemParameters["MicrophoneType" + channelString];
                    if (systemParam.Value == null)
                    {
                        return;
                    }

                    switch ((MicrophoneType)systemParam.Value)
                    {
                        // For an unknown microphone the generic setting is looked up but not
                        // written, and the starting guess from the parameter value stands.
                        case MicrophoneType.Unknown:
                            autoDetect = this.setupParameters["WindScreenAutoDetect" + channelString];
                            break;

                        // For M4189, M4190, M4191 and M4193 the per-microphone copy takes the new
                        // value, and the correction stays available only while that new value is
                        // not On.
                        case MicrophoneType.M4189:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4189" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            if ((WindScreenAutoDetect)eventArgs.NewValue != WindScreenAutoDetect.On)
                            {
                                windScreenCorrection = true;
                            }
                            else
                            {
                                windScreenCorrection = false;
                            }
                            break;

                        case MicrophoneType.M4190:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4190" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            if ((WindScreenAutoDetect)eventArgs.NewValue != WindScreenAutoDetect.On)
                            {
                                windScreenCorrection = true;
                            }
                            else
                            {
                                windScreenCorrection = false;
                            }
                            break;

                        case MicrophoneType.M4191:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4191" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            if ((WindScreenAutoDetect)eventArgs.NewValue != WindScreenAutoDetect.On)
                            {
                                windScreenCorrection = true;
                            }
                            else
                            {
                                windScreenCorrection = false;
                            }
                            break;

                        case MicrophoneType.M4193:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4193" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            if ((WindScreenAutoDetect)eventArgs.NewValue != WindScreenAutoDetect.On)
                            {
                                windScreenCorrection = true;
                            }
                            else
                            {
                                windScreenCorrection = false;
                            }
                            break;

                        // For M49520, M495290, M4184A0 and M4184A90 the new value is stored, but
                        // the correction is always treated as off. Its enable state then depends
                        // only on the instrument type through enabled.
                        case MicrophoneType.M49520:
                            autoDetect = this.setupParameters["WindScreenAutoDetect49520" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            windScreenCorrection = false;
                            break;

                        case MicrophoneType.M495290:
                            autoDetect = this.setupParameters["WindScreenAutoDetect495290" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            windScreenCorrection = false;
                            break;

                        case MicrophoneType.M4184A0:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4184A0" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            windScreenCorrection = false;
                            break;

                        case MicrophoneType.M4184A90:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4184A90" + channelString];
                            autoDetect.Value = (WindScreenAutoDetect)eventArgs.NewValue;
                            windScreenCorrection = false;
                            break;

                        // M4950, M4197, M4181 and M4939 cannot use auto detect. Both the
                        // per-microphone copy and the changed parameter itself are forced Off, and
                        // the correction stays enabled. Writing parameter.Value here changes the
                        // very parameter whose change is being handled.
                        case MicrophoneType.M4950:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4950" + channelString];
                            autoDetect.Value = WindScreenAutoDetect.Off;
                            parameter.Value = WindScreenAutoDetect.Off;
                            windScreenCorrection = true;
                            break;

                        case MicrophoneType.M4197:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4197" + channelString];
                            autoDetect.Value = WindScreenAutoDetect.Off;
                            parameter.Value = WindScreenAutoDetect.Off;
                            windScreenCorrection = true;
                            break;

                        case MicrophoneType.M4181:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4181" + channelString];
                            autoDetect.Value = WindScreenAutoDetect.Off;
                            parameter.Value = WindScreenAutoDetect.Off;
                            windScreenCorrection = true;
                            break;

                        case MicrophoneType.M4939:
                            autoDetect = this.setupParameters["WindScreenAutoDetect4939" + channelString];
                            autoDetect.Value = WindScreenAutoDetect.Off;
                            parameter.Value = WindScreenAutoDetect.Off;
                            windScreenCorrection = true;
                            break;

                        // Any other microphone type writes no auto detect setting and keeps the
                        // starting guess.
                        default:
                            break;
                    }

                    // Example: on a Type2250Light with an M4190 and the new value On,
                    // windScreenCorrection is false, so WindScreenCorrection is disabled. On a
                    // Type2270 the same change leaves it enabled, because enabled is true there.
                    // With auto detect not On, the correction is enabled on every instrument type.
                    this.setupParameters["WindScreenCorrection" + channelString].Enabled = windScreenCorrection ? true : enabled;                                      
                    this.ActionsAfterChange();

                    // The setup is marked as changed only after the enable state is set and
                    // ActionsAfterChange has run.
                    this.SetupParameterChanged(true);
                    break;
                // A unit change only marks the setup as changed; no enable state or per-microphone
                // setting is touched.
                case ParameterChange.Unit:
                    this.SetupParameterChanged(true);
                    break;                
            }
        }

        /// <summary>
        /// Implementation for the measurement dependend actions when the soundfield is changed
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void SoundFieldAfterChangeHandlerDerived(object sender, ParameterEventArgs eventArgs)
        {
        }

        /// <summary>
        /// EventHandler for the change of the sound field.
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void SoundFieldAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // As in the wind screen handler, the channel comes from the parameter name, so both
            // channels share this handler.
            TChannels channel = PRIROLOR.BasicEnv.Application.Model.GetChannel(parameter.Name);

            switch (eventArgs.Part)
            {

                case ParameterChange.Value:

                    // An unused channel skips the front end update, the icon refresh, the change
                    // report and the derived hook. Only ActionsAfterChange runs.
                    if (!model.ValidChannelUsed(channel))
                    {                        
                        this.ActionsAfterChange();

                        return;
                    }

                    // The front end receives the new sound field only while measurements are
                    // supported. The icon refresh, ActionsAfterChange and the change report below
                    // run either way.
                    if (this.measurementsSupported)
                    {
                        frontend.Settings.SetSoundField(channel, (SoundField) parameter.Value);
                    }

                    // The steps run in a fixed order: icons first, then ActionsAfterChange, then
                    // the change report. SoundFieldAfterChangeHandlerDerived comes last, so an
                    // override sees the base state already updated.
                    this.SetGuiTransducerIcons();                    
                    this.ActionsAfterChange();

                    this.SetupParameterChanged(true);
                    this.SoundFieldAfterChangeHandlerDerived(sender, eventArgs);
                    break;
                
                // A unit change also reaches the derived hook, but without the channel check, the
                // front end update or the icon refresh.
                case ParameterChange.Unit:
                    this.SetupParameterChanged(true);
                    this.SoundFieldAfterChangeHandlerDerived(sender, eventArgs);
                    break;
            }
        }

        /// <summary>
        /// EventHandler for the change of the loopback mode.
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void LoopbackAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // A loopback value is only forwarded to the front end. Unlike the other handlers here,
            // this one calls neither ActionsAfterChange nor a change report, and a unit change
            // does nothing.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    if (this.measurementsSupported)
                    {
                        // ValueBoolean is written straight to the front end, so the loopback state
                        // there follows the parameter on every value change.
                        frontend.Settings.Loopback = parameter.ValueBoolean;
                    }
                    break;                

                case ParameterChange.Unit:
                    break;
            }
        }

        /// <summary>
        /// EventHandler for the change of the generator amplitude.
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void GeneratorAmplitudeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    if (this.measurementsSupported)
                    {
                        // ValueSingle is passed on unchanged; this handler applies no range check
                        // or unit conversion of its own.
                        frontend.Settings.GeneratorAmplitude = parameter.ValueSingle;
                    }

                    // SetupParameterNotCriticalChanged(false) runs whether or not measurements are
                    // supported, so the change is recorded even when the front end is not updated.
                    this.SetupParameterNotCriticalChanged(false);
                    break;

                case ParameterChange.Unit:
                    this.SetupParameterNotCriticalChanged(false);
                    break;
            }
        }

        /// <summary>
        /// EventHandler for the change of the generator frequency.
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void GeneratorFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    if (this.measurementsSupported)
                    {
                        // Follows the amplitude handler step for step: front end only with
                        // measurement support, then a non-critical change report for both value
                        // and unit changes.
                        frontend.Settings.GeneratorFrequency = parameter.ValueSingle;
                    }

                    this.SetupParameterNotCriticalChanged(false);
                    break;

                case ParameterChange.Unit:
                    this.SetupParameterNotCriticalChanged(false);
                    break;
            }
        }
        #endregion

        #region event handlers for state transitions
        /// <summary>
        /// EventHandler for the change of the calibration state.
        /// </summary>
        /// <param name="sender">The button that signals the change.</param>
        /// <param name="eventArgs">Arguments of the change.</param>
        protected virtual void CalibrationStateAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Only value changes matter here; unit changes and any other part are ignored.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:

                    // The state is read from the parameter's current value, not from
                    // eventArgs.NewValue.
                    switch ((CalibrationState)parameter.Value)
                    {
                        case CalibrationState.Success:
                        case CalibrationState.MeasurementDone:
                            // StopCalibration runs on its own named thread so that this handler
                            // returns without waiting for calibration to stop. After the level
                            // was measured (MeasurementDone) it evaluates the new sensitivity.
                            Thread thread = new Thread(this.StopCalibration);
                            thread.Name = "CalibrationStop";
                            thread.Start();
                            break;

                        // Like the Success path, this returns at once. The handler neither joins
                        // nor keeps a reference to the thread it starts.
                        case CalibrationState.CICSuccess:
                            Thread thread1 = new Thread(this.StopCICCalibration);
                            thread1.Name = "CICCalibrationStop";
                            thread1.Start();
                            break;

                        // A user rejection, in the phase step as well, sets the calibration state
                        // to Stopped directly, without starting a stop thread.
                        case CalibrationState.UserReject:
                        case CalibrationState.UserRejectPhase:
                            calibration.CurrentCalibrationState = CalibrationState.Stopped;
                            break;

                        // Every failure returns the calibration to Idle, so the next calibration
                        // starts from a known state.
                        case CalibrationState.Failed:
                        case CalibrationState.FailedFieldCheckLevel:
                        case CalibrationState.LevelStableOutOfRange:
                            calibration.CurrentCalibrationState = CalibrationState.Stopped;
                            break;

                        // Any other state, Stopped included, takes no action, so writing Stopped
                        // above starts no further work in this switch.
                        default:
                            break;
                    }

                    break;

                default:
                    break;
            }
        }

        #endregion

        #region Transducer unit and fullscale    

        /// <summary>
        /// Helper function for SetGuiTransducerIcons.
        /// </summary>
        /// <param name="input">The input signal at the BNC connector (was previously SourceType).</param>
        /// <param name="family">The transducer family.</param>
        /// <param name="useCCLD">CCLD-state of the input connector.</param>
        /// <param name="channel">The channel to update.</param>
        /// <returns>The inputsignal at the measurement input.</returns>
        private TInputSignal InputSignal(InputEnum input, FamilyEnum family, bool useCCLD, TChannels channel)
        {
            // The result starts as Direct, which is also what any input other than TopSocket or
            // Direct returns.
            TInputSignal returnValue = TInputSignal.Direct;
            // ch is the channel suffix for the three per-channel setup keys written below:
            // SoundField, WindScreenAutoDetect and WindScreenCorrection.
            string ch = Model.ChannelName(channel);

            // At the top socket every path returns Microphone. At the direct input the three
            // families return CCLD with CCLD and Direct without it. Every other case
            // returns Direct.
            switch (input)
            {
                case InputEnum.TopSocket:
                    switch (family)
                    {
                        // For Accelerometer and Auxiliary, auto detect is set Off before it is
                        // disabled, so a disabled control never keeps an On value.
                        case FamilyEnum.Accelerometer:
                            returnValue = TInputSignal.Microphone;
                            this.setupParameters["SoundField" + ch].Enabled = false;
                            this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                            this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;
                            this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            break;

                        case FamilyEnum.Auxiliary:
                            returnValue = TInputSignal.Microphone;
                            this.setupParameters["SoundField" + ch].Enabled = false;
                            this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                            this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                            
                            this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            break;

                        case FamilyEnum.Microphone:
                            returnValue = TInputSignal.Microphone;

                            // With no microphone type stored, all three sound field settings are
                            // disabled, as for the accelerometer and auxiliary families.
                            if (this.systemParameters["MicrophoneType" + ch].Value == null)
                            {

                                this.setupParameters["SoundField" + ch].Enabled = false;
                                this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                    
                                this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            }
                            else
                            {
                                // Rules by stored type: Unknown disables all three settings.
                                // M49520, M495290, M4184A0 and M4184A90 enable only the sound
                                // field. M4939, M4197 and M4181 enable the sound field and the
                                // correction but not auto detect. Every other type enables the
                                // sound field and auto detect and keeps the current auto detect
                                // value.
                                if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.Unknown)
                                {
                                    this.setupParameters["SoundField" + ch].Enabled = false;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                  
                                    this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                                }
                                else if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M49520 ||
                                         (MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M495290)
                                {
                                    this.setupParameters["SoundField" + ch].Enabled = true;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;
                                    this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                                }
                                else if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4184A0 ||
                                         (MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4184A90)
                                {
                                    this.setupParameters["SoundField" + ch].Enabled = true;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;
                                    this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                                }
                                else if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4939 ||
                                         (MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4197 ||
                                         (MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4181)
                                {
                                    this.setupParameters["SoundField" + ch].Enabled = true;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;
                                    this.setupParameters["WindScreenCorrection" + ch].Enabled = true;
                                }
                                else
                                {
                                    // Example: an M4190 with auto detect On gets the correction
                                    // disabled, and with auto detect Off gets it enabled. In this
                                    // branch the auto detect value is read, never reset.
                                    this.setupParameters["SoundField" + ch].Enabled = true;
                                    this.setupParameters["WindScreenAutoDetect" + ch].Enabled = true;
                                    if ((WindScreenAutoDetect)this.setupParameters["WindScreenAutoDetect" + ch].Value == WindScreenAutoDetect.On)
                                    {
                                        this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                                    }
                                    else
                                    {
                                        this.setupParameters["WindScreenCorrection" + ch].Enabled = true;
                                    }
                                }
                            }
                            break;                            

                        // Other families change no parameter states here and fall back to Microphone.
                        default:
                            returnValue = TInputSignal.Microphone;
                            break;
                    }

                    break;

                // At the Direct input the three known families differ only in their settings; the
                // result depends on useCCLD alone. Example: Accelerometer with useCCLD true
                // returns CCLD, and with false returns Direct.
                case InputEnum.Direct:
                    switch (family)
                    {
                        case FamilyEnum.Accelerometer:
                            if (useCCLD)
                            {
                                returnValue = TInputSignal.CCLD;
                            }
                            else
                            {
                                returnValue = TInputSignal.Direct;
                            }

                            // These settings are written after the result is chosen and are the
                            // same whether or not CCLD is used.
                            this.setupParameters["SoundField" + ch].Enabled = false;
                            this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                            this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                        
                            this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            break;

                        case FamilyEnum.Auxiliary:
                            if (useCCLD)
                            {
                                returnValue = TInputSignal.CCLD;
                            }
                            else
                            {
                                returnValue = TInputSignal.Direct;
                            }

                            this.setupParameters["SoundField" + ch].Enabled = false;
                            this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                            this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                            
                            this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            break;

                        case FamilyEnum.Microphone:
                            // Unlike the top socket branch, this one reads the stored microphone
                            // type without a null check, so it expects a type to be stored for the
                            // channel.
                            if (useCCLD)
                            {
                                returnValue = TInputSignal.CCLD;
                            }
                            else
                            {
                                returnValue = TInputSignal.Direct;
                            }
                            // At the direct input the remaining microphone types get the correction
                            // enabled and auto detect forced off, unlike the top socket branch
                            // above, which keeps the auto detect value.
                            if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.Unknown)
                            {
                                this.setupParameters["SoundField" + ch].Enabled = false;
                                this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                        
                                this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            }
                            else if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M49520 ||
                                     (MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M495290)
                            {
                                this.setupParameters["SoundField" + ch].Enabled = true;
                                this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                        
                                this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            }
                            else if ((MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4184A0 ||
                                     (MicrophoneType)this.systemParameters["MicrophoneType" + ch].Value == MicrophoneType.M4184A90)
                            {
                                this.setupParameters["SoundField" + ch].Enabled = true;
                                this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                                                        
                                this.setupParameters["WindScreenCorrection" + ch].Enabled = false;
                            }
                            else
                            {
                                // Example: an M4189 here gets the sound field and the correction
                                // enabled, while auto detect is forced Off and disabled whatever
                                // its earlier value.
                                this.setupParameters["SoundField" + ch].Enabled = true;
                                this.setupParameters["WindScreenAutoDetect" + ch].Value = WindScreenAutoDetect.Off;
                                this.setupParameters["WindScreenAutoDetect" + ch].Enabled = false;                                        
                                this.setupParameters["WindScreenCorrection" + ch].Enabled = true;
                            }

                            break;
                            
                        // Other families return Direct regardless of useCCLD and leave all three
                        // settings as they were.
                        default:
                            returnValue = TInputSignal.Direct;
                            break;
                    }
                    break;

                default:
                    returnValue = TInputSignal.Direct;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Updates the output unit of the level parameters of the given channel
        /// according to the given transducer family.
        /// </summary>
        public void UpdateUnitOfCalibrationParameters(FamilyEnum transducer, TChannels channel)
        {
            // The Auxiliary family shows volts, Accelerometer shows m/s², and Microphone and all other
            // families show dB.
            IUnit unit = null;
            if (transducer == FamilyEnum.Auxiliary)
            {
                unit = ModelUnits.UnitV;
            }
            else if ( transducer == FamilyEnum.Accelerometer)
            {
                unit = ModelUnits.UnitmPers2;
            }
            else if (transducer == FamilyEnum.Microphone)
            {
                unit = ModelUnits.UnitdB;
            }
            else
            {
                unit = ModelUnits.UnitdB;
            }
            // All three lookups happen on every call, even when the template is not FFT and the
            // peak recording parameter is left alone.
            string ch = Model.ChannelName(channel);
            IParameter outputMaxInputLevel = this.outputParameters["MaxInputLevel" + ch];
            IParameter setupMaxInputLevel = this.setupParameters["MaxInputLevel" + ch];
            IParameter setupMaxPeakRecording = this.setupParameters["MaxPeakRecordingLevel" + ch];            
            // On the FFT template the Accelerometer unit follows the system physical unit.
            // SI keeps m/s² and any other value switches to g. If the system parameter
            // is missing, m/s² stays.
            if (this.templateModel.TemplateModelType == BasicEnvTemplateModel.FFT)
            {
                IParameter sysPhysUnit = this.model.SystemParameters["PhysicalUnit"];
                if( (transducer == FamilyEnum.Accelerometer) && (sysPhysUnit != null))
                {
                    // The stored value is cast to PhysicalUnit, so it must hold that enum whenever
                    // the parameter exists.
                    PhysicalUnit sysUnit = (PhysicalUnit)sysPhysUnit.Value;
                    if (sysUnit == PhysicalUnit.SI)
                    {
                        unit = ModelUnits.UnitmPers2;
                    }
                    else
                    {
                        unit = ModelUnits.Unitg;
                    }
                }
            }
            object userObject;
            // The old UserObject is read before UnitOutput is replaced and reattached afterwards.
            // This keeps the conversion context set by UpdateUnitOutputUserobject on the parameter
            // instead of whatever the newly assigned unit carries.
            userObject = outputMaxInputLevel.UnitOutput.UserObject;
            outputMaxInputLevel.UnitOutput = unit;
            outputMaxInputLevel.UnitOutput.UserObject = userObject;
            userObject = setupMaxInputLevel.UnitOutput.UserObject;
            setupMaxInputLevel.UnitOutput = unit;
            setupMaxInputLevel.UnitOutput.UserObject = userObject;
            // only fft handles acceleration
            if (this.templateModel.TemplateModelType == BasicEnvTemplateModel.FFT)
            {
                // Example: an Accelerometer on the FFT template with a PhysicalUnit other than SI
                // puts g on all three parameters. The same transducer on another template puts
                // m/s² on the two MaxInputLevel parameters and leaves MaxPeakRecordingLevel
                // unchanged.
                userObject = setupMaxPeakRecording.UnitOutput.UserObject;
                setupMaxPeakRecording.UnitOutput = unit;
                setupMaxPeakRecording.UnitOutput.UserObject = userObject;
            }            
            
        }

        /// <summary>
        /// Updates the unit output and the fullscale
        /// </summary>
        protected virtual void UpdateUnitOutputUserobject()
        {
            // Without measurement support the method changes nothing, including the cached list
            // below.
            if (this.measurementsSupported)
            {
                // The current transducer families of both channels are read once and cast to
                // TInput. Names without a suffix are treated as channel 1, and names with the Ch2
                // suffix as channel 2.
                TInput transducerCh1 = (TInput)this.model.GetCurrentTransducer(TChannels.Ch1).Family;
                TInput transducerCh2 = (TInput)this.model.GetCurrentTransducer(TChannels.Ch2).Family;

                // The output MaxInputLevel parameters are handled here, outside the cached list. A
                // missing UserObject on Unit or UnitOutput is created first and then filled. The
                // casts expect any UserObject that already exists to be a
                // UnitUserObjectForUnitConversion.
                IParameter maxInputLevel = this.model.OutputParameters["MaxInputLevel"];
                if (maxInputLevel.Unit != null && maxInputLevel.Unit.UserObject == null)
                {
                    maxInputLevel.Unit.UserObject = new UnitUserObjectForUnitConversion();
                }
                if (maxInputLevel.UnitOutput != null && maxInputLevel.UnitOutput.UserObject == null)
                {
                    maxInputLevel.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
                }
                // PhysicalUnitType is always set to USUK here, regardless of the PhysicalUnit
                // system parameter that UpdateUnitOfCalibrationParameters reads.
                if (maxInputLevel.Unit != null && maxInputLevel.Unit.UserObject != null)
                {
                    ((UnitUserObjectForUnitConversion)maxInputLevel.Unit.UserObject).TInput = transducerCh1;
                    ((UnitUserObjectForUnitConversion)maxInputLevel.Unit.UserObject).PhysicalUnitType = PhysicalUnit.USUK;
                }
                if (maxInputLevel.UnitOutput != null && maxInputLevel.UnitOutput.UserObject != null)
                {
                    ((UnitUserObjectForUnitConversion)maxInputLevel.UnitOutput.UserObject).TInput = transducerCh1;
                    ((UnitUserObjectForUnitConversion)maxInputLevel.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.USUK;
                }
                // The same create-then-fill steps repeat for the channel 2 output parameter, using
                // the channel 2 transducer.
                maxInputLevel = this.model.OutputParameters["MaxInputLevel" + Model.ChannelName(TChannels.Ch2)];
                if (maxInputLevel.Unit != null && maxInputLevel.Unit.UserObject == null)
                {
                    maxInputLevel.Unit.UserObject = new UnitUserObjectForUnitConversion();
                }
                if (maxInputLevel.UnitOutput != null && maxInputLevel.UnitOutput.UserObject == null)
                {
                    maxInputLevel.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
                }
                if (maxInputLevel.Unit != null && maxInputLevel.Unit.UserObject != null)
                {
                    ((UnitUserObjectForUnitConversion)maxInputLevel.Unit.UserObject).TInput = transducerCh2;
                    ((UnitUserObjectForUnitConversion)maxInputLevel.Unit.UserObject).PhysicalUnitType = PhysicalUnit.USUK;
                }
                if (maxInputLevel.UnitOutput != null && maxInputLevel.UnitOutput.UserObject != null)
                {
                    ((UnitUserObjectForUnitConversion)maxInputLevel.UnitOutput.UserObject).TInput = transducerCh2;
                    ((UnitUserObjectForUnitConversion)maxInputLevel.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.USUK;
                }
                // The five-parameter list is built on the first call with measurement support and
                // reused on every later call, so those parameters are looked up only once.
                if (this.unitParameters == null)
                {
                    this.unitParameters = new ParameterCollection();
                    this.unitParameters.Add(this.model.SetupParameters["MaxPeakRecordingLevel"]);
                    this.unitParameters.Add(this.model.SetupParameters["MaxInputLevel"]);
                    this.unitParameters.Add(this.model.SetupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.Ch2)]);
                    this.unitParameters.Add(this.model.SetupParameters["MaxInputLevel" + Model.ChannelName(TChannels.Ch2)]);
                    this.unitParameters.Add(this.model.OutputParameters["LCZF"]);
                }

                foreach (IParameter parameter in this.unitParameters)
                {
                    // Microphone is the fallback whenever no case below picks a transducer.
                    TInput transducer = TInput.Microphone;
                    switch (parameter.Name)
                    {
                        // LCZF follows the channel in use: Channel1 takes the channel 1
                        // transducer, Channel2 the channel 2 transducer, and any other ChannelUsed
                        // value leaves Microphone.
                        case "LCZF":
                            switch ((ChannelUsed) this.model.SetupParameters["ChannelUsed"].Value)
                            {
                                case ChannelUsed.Channel1:
                                    transducer = transducerCh1;
                                    break;

                                case ChannelUsed.Channel2:
                                    transducer = transducerCh2;
                                    break;

                                default:
                                    break;
                            }
                            break;

                        case "MaxPeakRecordingLevel":
                        case "MaxInputLevel":
                            transducer = transducerCh1;
                            break;

                        // These labels use the literal suffix -Ch2, so they match only when
                        // Model.ChannelName(TChannels.Ch2) returns that text. A name that matches
                        // no case keeps Microphone.
                        case "MaxPeakRecordingLevel" + "-Ch2":
                        case "MaxInputLevel" + "-Ch2":
                            transducer = transducerCh2;
                            break;
                    }

                    // Same create-then-fill steps as for the output parameters above: a missing
                    // UserObject is created, then TInput and PhysicalUnitType are set on Unit and
                    // UnitOutput.
                    if (parameter.Unit != null && parameter.Unit.UserObject == null)
                    {
                        parameter.Unit.UserObject = new UnitUserObjectForUnitConversion();
                    }
                    if (parameter.UnitOutput != null && parameter.UnitOutput.UserObject == null)
                    {
                        parameter.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
                    }
                    if (parameter.Unit != null && parameter.Unit.UserObject != null)
                    {
                        ((UnitUserObjectForUnitConversion)parameter.Unit.UserObject).TInput = transducer;
                        ((UnitUserObjectForUnitConversion)parameter.Unit.UserObject).PhysicalUnitType = PhysicalUnit.USUK;
                    }
                    if (parameter.UnitOutput != null && parameter.UnitOutput.UserObject != null)
                    {
                        ((UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject).TInput = transducer;
                        ((UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.USUK;
                    }
                }
            }
        }
        #endregion
    }
}
