/*
 * Supplies measurement-machine behaviour for a spectrum model whose outputs carry lines, span and
 * centre frequency; many overrides here are empty or return fixed values. Parameter change
 * handlers for UI language, input signal and span reapply weightings, axis descriptors and input
 * type to the model's outputs. ActionsBeforeChange and ActionsAfterChange wrap setup changes in a
 * nesting counter: the first change stops the machine and the last one restarts it. A background
 * loop refreshes the remaining-time output every second and, every few seconds, checks windscreen
 * detection and transducer power. Reference spectra are copied from raw FFT, MAX or TW outputs
 * into paramRawReference, and AlignWithReference later writes their axis settings back into the
 * setup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        /// <summary>
        /// Key into each spectrum parameter's Descriptors collection, where its
        /// ConstantBandwidthAxisDescriptor is found. It is used for Proc_FFT, Proc_MAX, the Proc_TW
        /// outputs, Proc_RefSpectrum and paramRawReference alike.
        /// </summary>
        private const long ConstantBandwidthAxisDescriptorIndex = 13L;

        #region IMeasurementMachine
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            // Stays null and is returned as null when the machine is not running, so callers must
            // handle a missing annotation.
            IPersistentDataAnnotation soundAnnotation = null;

            // Enter and Leave bracket the running check and the annotation creation. The finally
            // block releases them even if name generation or annotation creation throws.
            Enter();
            try
            {
                if (IsRunning())
                {
                    IPersistentDataAnnotationContainer CurrentAnnotationContainer = model.CurrentAnnotationContainer;

                    string annotationName = null;
                    // The container generates the name first, and that name then opens the
                    // annotation, so the annotation is named uniquely within the current
                    // container.
                    annotationName = CurrentAnnotationContainer.GenerateAnnotationName(PersistentDataAnnotationType.Sound);
                    soundAnnotation = CurrentAnnotationContainer.CreateAnnotationBegin(annotationName, PersistentDataAnnotationType.Sound);
                }
            }
            finally
            {
                Leave();
            }

            return soundAnnotation;
        }

        protected override void AdjustSoundRecordingSetupParameters()
        {
            base.AdjustSoundRecordingSetupParameters();

            // Indexer lookup by name; the parameter must exist in setupParameters before this
            // override runs.
            IParameter frequencyweighting = setupParameters["SoundRecordingFrequencyWeighting"];

            ValueDomainListRecord itemToRemove = null;
            // On models other than 2270 entry 9 is removed first, although the whole list is
            // cleared right after, which leaves no weighting in the list and the value set to
            // None.
            if (model.InstrumentType != InstrumentTypes.Type2270)
            {
                // Index 9 must exist in the list at this point, otherwise the indexer fails before
                // the Clear below is reached.
                itemToRemove = frequencyweighting.List[9];
                frequencyweighting.List.Remove(itemToRemove);
            }

            frequencyweighting.List.Clear();
            frequencyweighting.SetValue(FreqWeight.NoFreqWeight);
        }
        //
        // remove all the value from auxoutput list except input and tolerance check
        //
        protected override void AdjustAuxoutputSetupParameters()
        {
            IParameter auxOutput = setupParameters["AuxOutput"];
            ValueDomainListRecord itemToRemove = null;

            // The list is filtered in place. Only Input, Off, ToleranceCheck and
            // LatchedToleranceCheck survive, compared by the value's ToString text.
            for (int i = 0; i < auxOutput.List.Count; i++)
            {
                if ("Input" != auxOutput.List[i].Value.ToString()
                    && "Off" != auxOutput.List[i].Value.ToString()
                    && "ToleranceCheck" != auxOutput.List[i].Value.ToString()
                    && "LatchedToleranceCheck" != auxOutput.List[i].Value.ToString())
                {
                    itemToRemove = auxOutput.List[i];
                    auxOutput.List.Remove(itemToRemove);
                    // Removal shifts the following entries down by one, so the index is stepped
                    // back to recheck the same slot. For example, with [Input, X, Y, Off], X is
                    // removed at i=1, Y moves to index 1, and i-- makes the next pass test Y
                    // instead of skipping it.
                    i--;
                }
            }

            auxOutput.Enabled = true;
        }

        protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            ParameterChange partofChange = eventArgs.Part;
            // ParameterChange is tested as a bit flag, so the handler also runs when a value
            // change arrives combined with other parts.
            if ((partofChange & ParameterChange.Value) == ParameterChange.Value)
            {
                BroadBandFreqWeight broadBandFreqWeight;
                FreqWeight peakFreqWeight;
                // With measurements supported, the weightings come from the live frontend
                // settings; otherwise they come from the stored setup parameters.
                if (measurementsSupported)
                {
                    broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                    peakFreqWeight = frontend.Settings.PeakFreqWeight;
                }
                else
                {
                    broadBandFreqWeight = (BroadBandFreqWeight)setupParameters["BroadBandFreqWeight"].Value;
                    peakFreqWeight = (FreqWeight)model.SetupParameters["PeakFreqWeight"].Value;
                }

                // The same broadband and peak weightings are applied to both the slow and the fast
                // output sets, so the two stay consistent.
                DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
                DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
                PostProcessing.GetSetPercentiles(model);
                AdjustAuxoutputSetupParameters();
                UpdateWindowTypeValueDomainList((MeasMode)model.SetupParameters["MeasurementMode"].Value);

                ChannelUsed channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                Hardware.TChannels channel = Hardware.TChannels.Ch1;
                // Any ChannelUsed value other than Channel1 or Channel2 leaves the default Ch1, so
                // the transducer type below is then read for channel 1.
                switch (channelUsed)
                {
                    case ChannelUsed.Channel1:
                        channel = Hardware.TChannels.Ch1;
                        break;
                    case ChannelUsed.Channel2:
                        channel = Hardware.TChannels.Ch2;
                        break;
                    default:
                        break;
                }

                // templateModel must be an FFTModel here; the cast throws otherwise.
                UpdateSpectrumDisplayAndYaxisParameters(((FFTModel)templateModel).GetTypeOfTransducer(channel));
                UpdateFCValueDomainList((WindowType)model.SetupParameters["WindowType"].Value);
            }
        }
        protected override void WindScreenAutoDetectThread()
        {
            // Each outer pass sleeps once per remaining second. The windscreen and power checks
            // therefore run about every 3 s normally, and about every 30 s after the user declines
            // a correction or while WindscreenSuspendUpdate is set.
            int iSecondsBeforeUpdate = 3;
            int iSecondsSuspendUpdate = 30;
            int iSecondsBeforeUpdateRemaining = iSecondsBeforeUpdate;
            int iSleepTime = 1000;
            PRIROLOR.BasicEnv.Application.WindScreenCorrection WindScreenCorrectionA = WindScreenCorrection.NoCorrection;
            PRIROLOR.BasicEnv.Application.WindScreenCorrection WindScreenCorrectionB = WindScreenCorrection.NoCorrection;
            IParameter timeRemaining = outputParameters["TimeRemaining"];
            timeRemaining.Undefined = true;
            bool windScreenAutoDetectAvailableForCurrentModel = true;

            // Remembers the last state for which the CCLD warning check ran, so the warning is
            // raised at most once per entry into Running or into Paused/Stored. Starting at Paused
            // means the first check happens only when the machine first reaches Running.
            MeasurementStateMachine.States oldState = MeasurementStateMachine.States.Paused;

            // Instrument types not listed keep the default of true.
            switch (model.InstrumentType)
            {
                case InstrumentTypes.Type2270:
                case InstrumentTypes.Type2250:
                case InstrumentTypes.Type2250Light:
                    windScreenAutoDetectAvailableForCurrentModel = true;
                    break;
                case InstrumentTypes.Type2250MatronLight:
                case InstrumentTypes.TypeUnknown:
                    windScreenAutoDetectAvailableForCurrentModel = false;
                    break;
            }

            if (windScreenAutoDetectAvailableForCurrentModel == false)
            {
                setupParameters["WindScreenAutoDetect"].Value = PRIROLOR.BasicEnv.Application.WindScreenAutoDetect.Off;
                // Both the channel 1 parameter and the Ch2-suffixed parameter are switched off, so
                // neither channel reports auto-detect on a model without it.
                setupParameters["WindScreenAutoDetect" + Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2)].Value = PRIROLOR.BasicEnv.Application.WindScreenAutoDetect.Off;
            }

            while (windScreenAutoDetectRunning)
            {
                // The remaining time is refreshed every second, and windScreenAutoDetectRunning is
                // rechecked after each sleep. Clearing that flag therefore ends the thread within
                // about one second, without waiting for the longer check interval.
                for (int i = 0; i < iSecondsBeforeUpdateRemaining; ++i)
                {
                    Thread.Sleep(iSleepTime);
                    
                    TimeSpan ts = TimeRemaining();
                    // A negative span is shown as undefined rather than as a negative time.
                    if (ts.TotalSeconds < 0)
                    {
                        timeRemaining.Undefined = true;
                    }
                    else
                    {
                        timeRemaining.ValueTimeSpan = ts;
                    }
                    if (!windScreenAutoDetectRunning)
                    {
                        return;
                    }
                }
                // The interval goes back to the short default; the branches below may lengthen it
                // again to the suspend interval for the next pass.
                iSecondsBeforeUpdateRemaining = iSecondsBeforeUpdate;
                Enter();
                // The calibration flag is read once under the lock and used for the whole pass.
                bool calibration = this.calibration.CalibrationActive;
                bool autoShowA = false;
                bool autoShowB = false;

                try
                {
                    if (windScreenAutoDetectAvailableForCurrentModel)
                    {
                        // Detection is only queried while Paused or Stored. In other states the
                        // out values stay as they were, and the autoShow flags stay false.
                        if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused || stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
                        {
                            CheckWindScreen(out WindScreenCorrectionA, out autoShowA, out WindScreenCorrectionB, out autoShowB);
                        }

                        if ((autoShowA || autoShowB) && !calibration)
                        {
                            if (WindscreenSuspendUpdate)
                            {
                                iSecondsBeforeUpdateRemaining = iSecondsSuspendUpdate;
                            }
                            else
                            {
                                // The lock is released before the confirmation prompt so that it
                                // is not held while waiting for the user's answer. It is taken
                                // again before the finally block's Leave.
                                Leave();

                                // Ask the user for permission
                                if (ConfirmWindScreenCorrection())
                                {
                                    // Channel A's correction goes to the unsuffixed parameter and
                                    // channel B's correction goes to the Ch2-suffixed parameter.
                                    model.SetupParameters["WindScreenCorrection"].Value = WindScreenCorrectionA;
                                    model.SetupParameters["WindScreenCorrection" + Model.ChannelName(Hardware.TChannels.Ch2)].Value = WindScreenCorrectionB;
                                }
                                else
                                {
                                    iSecondsBeforeUpdateRemaining = iSecondsSuspendUpdate;
                                }

                                Enter();
                            }
                        }
                    }

                    if (!calibration)
                    {
                        // Are the transducers have lost power ?
                        Leave();
                        bool ccldPowered = TransducerCCLDPowered();
                        Enter();

                        if (ccldPowered)
                        {
                            if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                            {
                                if (oldState != MeasurementStateMachine.States.Running)
                                {
                                    // The corrupt-data warning is shown only if the frontend
                                    // reports a CCLD error and no timer start is pending.
                                    if (frontend.GetCCLError && !model.Timers.TimerStart)
                                    {
                                        model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                    }

                                    oldState = MeasurementStateMachine.States.Running;
                                }
                            }
                            else if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused || stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
                            {
                                if (oldState != MeasurementStateMachine.States.Paused)
                                {
                                    if (frontend.GetCCLError && !model.Timers.TimerStart)
                                    {
                                        model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDCorruptData"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                    }

                                    oldState = MeasurementStateMachine.States.Paused;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Leave();
                }
            }
        }

        protected override void MeasurementMachineAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
        }

        protected override void frontend_ExecuteCommand(CommandType commandType, Object data)
        {
        }
        #endregion

        protected override void ActionsBeforeChange()
        {
            // During initialisation, setup changes do not touch refCount and do not stop the
            // machine.
            if (Init)
            {
                return;
            }

            // Only the outermost of several nested before/after pairs stops the machine; inner
            // calls just increase the nesting depth.
            if (refCount == 0)
            {
                Stop();
            }
            refCount++;
        }

        protected override void ActionsAfterChange()
        {
            if (Init)
            {
                return;
            }

            // Each call must match an earlier ActionsBeforeChange. The last matching call
            // (refCount back to 0) restores the transducers, resumes post-processing and restarts
            // the machine.
            refCount--;
            if (refCount == 0)
            {
                //Restore the IParameter objects in SystemParameters for transducers 
                templateModel.ReplaceTemporaryTransducers();
                // Post-processing resumes and transducer parameter suspension is lifted before
                // Start, so the restart sees the restored transducer state.
                templateModel.PostProcessingResumeUpdate(false);
                postProcessing.SuspendTransducerParameters = false;
                Init = false;
                Start();

                if (measurementsSupported)
                {
                    // The FFT display buffer exists only when measurements are supported, so its
                    // updates are re-enabled only in that case.
                    fftDisplayBuffer.SuspendUpdate = false;
                }
            }
            else
            {   
                if (refCount < 0)
                {
                    // A count below zero means an after-change call arrived without a matching
                    // before-change call.
                    throw new System.Exception("Missing BeforeChangeHandler refCount < 0");
                }
            }
        }

        protected virtual bool HasBeenMeasuringForLongPeriod()
        {
            return false;
        }

        protected virtual bool IsMeasuring()
        {
            return false;
        }

        protected override void PresetTimeAllowed(out bool allow)
        {
            allow = false; //No need for taking action
        }

        protected override void PresetTimeReached()
        {
        }

        public override void EscapeTimeReached()
        {
        }

        public override void BuildupTimeReached()
        {
        }

        public override void MeasurementDone()
        {
        }

        public override void AutorangeDone(bool done)
        {
        }

        protected override bool SetupChangeWarningNeeded()
        {
            return false;
        }

        protected virtual long AvailableDiskSpace(bool startMeasurement)
        {
            return 0;
        }

        /// <summary>
        /// In this class the returned span is always zero. The call is used mainly for its side
        /// effect of pausing a running measurement when AvailableDiskSpace reports no space.
        /// </summary>
        protected override TimeSpan TimeRemaining()
        {
            // Pause the measurement if no disk space is left
            long diskSpaceBytes;
            TimeSpan timeSpan = new TimeSpan(0, 0, 0);

            // AvailableDiskSpace returns 0 unless a subclass overrides it. With that value, every
            // call made while Running pauses the measurement.
            diskSpaceBytes = AvailableDiskSpace(false);

            Enter();
            // During calibration the method returns right away, so it never pauses a calibration
            // run.
            if (calibration.CalibrationActive)
            {
                Leave();
                return timeSpan;
            }
            Leave();

            if ((diskSpaceBytes == 0) && (this.stateMachine.CurrentState == Application.BasicEnv.MeasurementStateMachine.States.Running))
            {
                Enter();
                try
                {
                    // The transition runs under the lock, but the user message is shown only after
                    // Leave, so the lock is not held while the popup is open.
                    this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                }
                finally
                {
                    Leave();
                }
                model.QueryUser(model.Localization.GetString("GUI.MeasPausedDiskFull"), PopUpButtons.Ok, PopUpSeverity.Error);
            }

            return timeSpan;
        }

        /*
         *   Common handlers
         */

        protected virtual void UpdateState(Object o, MeasurementStateMachine.TransitionArgs args)
        {
        }

        protected override void TransducerFamily(Hardware.TInputSignal inputSignal, Hardware.TChannels channel, Hardware.FamilyEnum family)
        {
        }

        protected override void TransducerIsCCLDPowered(Hardware.TInputSignal inputSignal, Hardware.TChannels channel)
        {
        }

        protected override void SensitivityAfterChangeHandlerDerived(float value, Hardware.TChannels channel)
        {
        }

        protected override void InputAfterChangeHandlerDerived(Hardware.TInputSignal inputSignal, Hardware.TChannels channel)
        {
            string ch = Model.ChannelName(channel);
            IParameter transducerFamilyparam = model.SystemParameters["TransducerFamily" + ch];
            // An undefined transducer family falls back to microphone input. Families not listed
            // in the switch leave InputType unchanged.
            if (transducerFamilyparam.Undefined)
            {
                postProcessing.InputType = Application.TInput.Microphone;
                return;
            }
            PRIROLOR.BasicEnv.Hardware.FamilyEnum familyEnum = (PRIROLOR.BasicEnv.Hardware.FamilyEnum)transducerFamilyparam.Value;
            switch (familyEnum)
            {            
                case Hardware.FamilyEnum.Microphone:
                    postProcessing.InputType = Application.TInput.Microphone;
                    break;
                case Hardware.FamilyEnum.Accelerometer:
                    postProcessing.InputType = Application.TInput.Accelerometer;
                    break;
                case Hardware.FamilyEnum.Auxiliary:
                    postProcessing.InputType = Application.TInput.Direct;
                    break;
            }
        }

        protected virtual void InputSignalAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            Application.TInput InputType = Application.TInput.Microphone;

            IParameter sndr = sender as IParameter;
            if (sndr == null)
            {
                return;
            }

            // The channel is derived from the sender parameter's name, so one handler serves both
            // channels.
            Hardware.TChannels chn = Model.GetChannel(sndr.Name);

            if (!model.ValidChannelUsed(chn))
            {
                return;
            }

            string ch = Model.ChannelName(chn);
            float cf = 0;
            int Lns = 0, Spx = 0;
            string TRANSDUCER = "";
            // double.MinValue is the value passed on when no axis descriptor exists to supply a
            // total span.
            double span = double.MinValue;
            short PREWEIGHT = (int)PreWeighting.Z;
            IParameter sp = model.OutputParameters["Proc_FFT"];
            IParameter mx = model.OutputParameters["Proc_MAX"];
            IParameter pSpan = model.SetupParameters["Span"];
            IParameter pFc = model.SetupParameters["CentreFrequency"];
            IParameter pLines = model.SetupParameters["Lines"];

            PREWEIGHT = (short)(PreWeighting)(model.SetupParameters["PreWeighting"].Value);
            TRANSDUCER= ((FFTModel)templateModel).GetTypeOfTransducer(chn);
        
            // Missing Lines, CentreFrequency or Span parameters leave their values at 0.
            if (pLines != null)
                Lns =pLines.ValueInt32;
            if (pFc != null)
                cf = (float)pFc.Value;
            if (pSpan != null)
                Spx = pSpan.ValueInt32;

            ConstantBandwidthAxisDescriptor descConstBandAxis;
            // The cast accepts null, so a missing descriptor leaves span unchanged. If Proc_MAX
            // has no descriptor further down, it reuses the span read here from Proc_FFT.
            descConstBandAxis = (ConstantBandwidthAxisDescriptor)sp.Descriptors[ConstantBandwidthAxisDescriptorIndex];
            if (descConstBandAxis != null)
                span = ((ConstantBandwidthAxisDescriptor)sp.Descriptors[ConstantBandwidthAxisDescriptorIndex]).Total;
            // The Proc_FFT and Proc_MAX axis descriptors are rebuilt from the current setup before
            // the input type is updated. This happens for every part of the change, not only value
            // changes.
            ForceAxisDescriptor(sp, Lns, Spx, cf, TRANSDUCER, span, PREWEIGHT);

            descConstBandAxis = (ConstantBandwidthAxisDescriptor)mx.Descriptors[ConstantBandwidthAxisDescriptorIndex];
            if (descConstBandAxis != null)
                span = ((ConstantBandwidthAxisDescriptor)mx.Descriptors[ConstantBandwidthAxisDescriptorIndex]).Total;
            ForceAxisDescriptor(mx, Lns, Spx, cf, TRANSDUCER, span, PREWEIGHT);

            ParameterChange parameterChange = eventArgs.Part;
            // This is an exact comparison, unlike the flag test in UILanguageParam_AfterChange. A
            // Part that combines Value with other bits falls to the default case and skips the
            // input-type update.
            switch (parameterChange)
            {
                case ParameterChange.Value:
                    {
                        IParameter transducerFamilyparam = model.SystemParameters["TransducerFamily" + ch];
                        // These rules match InputAfterChangeHandlerDerived: undefined means
                        // microphone, and auxiliary maps to direct input.
                        if (transducerFamilyparam.Undefined)
                        {
                            InputType = Application.TInput.Microphone;
                            postProcessing.InputType = InputType;
                        }
                        else
                        {
                            Hardware.FamilyEnum familyEnum = (Hardware.FamilyEnum)transducerFamilyparam.Value;
                            switch (familyEnum)
                            {
                                case Hardware.FamilyEnum.Auxiliary:
                                    InputType = Application.TInput.Direct;
                                    postProcessing.InputType = InputType;
                                    break;
                                case Hardware.FamilyEnum.Microphone:
                                    InputType = Application.TInput.Microphone;
                                    postProcessing.InputType = InputType;
                                    break;
                                case Hardware.FamilyEnum.Accelerometer:
                                    InputType = Application.TInput.Accelerometer;
                                    postProcessing.InputType = InputType;
                                    break;
                            }
                        }

                        // After the input type changes, the paused spectrum and the tolerance
                        // spectrum are both recomputed so they reflect the new type.
                        postProcessing.UpdateSpectrumWhenPaused();
                        postProcessing.UpdateToleranceSpectrum();
                    }
                    break;
                default:
                    break;
            }
        }

        protected virtual void CpbFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {

        }
        protected override void SetDspCpbBandwidth(Application.DSPCpbBandwidth dSPCpbBandwidth)
        {
        }

        protected override void StopActiveEvents()
        {
            eventButtonOn = false;
        }

        public override void BackErase()
        {
        }

        public override void DataStored()
        {
        }

        public override void DataNotStored()
        {
        }

        public override void PauseContinue()
        {
        }

        public override void ReInitialize(bool suspend)
        {
        }

        public override void Reset()
        {
        }

        public virtual void ResetNoConfirm()
        {
            if(measurementsSupported)
            {
                Enter();
                // The calibration flag is read under the lock, but sound playback is stopped
                // before it is tested, so playback stops even during calibration.
                bool calibrationactive = this.calibration.CalibrationActive;
                Leave();

                if (model.SoundPlayer != null)
                {
                    model.SoundPlayer.StopPlaying();
                }
                if (calibrationactive)
                {
                    return;
                }
                StopActiveEvents();

                Enter();
                // Only the state-machine transition is done under the lock. Display updates are
                // re-enabled after Leave.
                this.stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Reset);
                Leave();
                this.fftDisplayBuffer.SuspendUpdate = false;
            }
        }
        public override void StartUp()
        {
        }

        public override void Start()
        {
        }

        public override void StartCICCalibration(CICType typeOfCIC)
        {
            throw new NotImplementedException("StartCICCalibration");
        }

        public override void StopCICCalibration()
        {
        }

        public override void StartCalibration()
        {
        }

        public override void ContinueCalibration()
        {
        }

        public override void Stop()
        {
        }

        public override bool CantStore
        {
            get
            {
                return false;
            }
        }

        public override void Store()
        {
        }

        public override void StopCalibration()
        {
        }

        public override void SuspendUpdate(bool suspend)
        {
        }

        public override void Suspend()
        {
        }

        public override void UnSuspend()
        {
        }

        public override bool ConfirmChange(ConfirmedChange change)
        {
            return true;
        }
        public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
        {
        }

        #region IMeasurementMachine
        public override float DisplayBufferCpuInstantaneousLoad { get { return 0.0f; } }
        public override float SoundCpuInstantaneousLoad { get { return 0.0f; } }
        public override float FrontendCpuInstantaneousLoad { get { return frontend.CpuInstantaneousLoad; } }
        public override String FrontendName { get { return frontend.Name; } }
        #endregion

        public override bool HasStored
        {
            get
            {
                // The state is read under the lock so the value does not change halfway through
                // the read.
                Enter();
                bool result = this.stateMachine.CurrentState == MeasurementStateMachine.States.Stored;
                Leave();
                return result;
            }
        }

        protected override void bufferOverrunInFrontend()
        {
        }

        public override bool TestSignal
        {
            get
            {
                return frontend.Settings.TestSignal;
            }
            set
            {
                frontend.Settings.TestSignal = value;
            }
        }

        protected virtual void SaveAsReferenceAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter sndr = sender as IParameter;
            if (sndr == null)
            {
                return;
            }

            ParameterChange partOfChange = eventArgs.Part;
            switch (partOfChange)
            {
                case ParameterChange.Value:
                    // Spectrum option chosen in the toolbar button
                    if((string)sndr.Value == "Proc_FFT")
                    {
                        SaveAsReference("FFT");
                        sndr.SetValue("");
                    }
                    // Spectrum option chosen in the toolbar button
                    else if ((string)sndr.Value == "Proc_MAX")
                    {
                        SaveAsReference("MAX");
                        sndr.SetValue("");
                    }
                    else if(sndr.Value.ToString().Contains("TW"))
                    {
                        SaveAsReference((string)sndr.Value);
                        sndr.SetValue("");
                    }

                    break;
                default:
                    break;
            }
        }
        private void SaveAsReference(string spectrumType)
        {
            IParameter measState = model.OutputParameters["MeasState"];
            IParameter measurementState = model.OutputParameters["MeasurementMachine"];
            bool b;
            // When the data is recalled, a Stopped measurement state is also accepted. Otherwise a
            // reference may only be taken while Paused or Stored, or when measurements are not
            // supported.
            if (true == (((FFTModel)templateModel).isRecall))
            {
                b = ("Paused" == measState.Value.ToString()) || ("Stored" == measurementState.Value.ToString()) || (false == this.measurementsSupported) || ("Stopped" == measState.Value.ToString());   
            }
            else
            {
                b = ("Paused" == measState.Value.ToString()) || ("Stored" == measurementState.Value.ToString()) || (false == this.measurementsSupported);   
            }
            if (b)
            {
                float cf = 0;
                int Lns = 0, Spx = 0;
                string TRANSDUCER = "";
                short PREWEIGHT = (int)PreWeighting.Z;
                IParameter oV= null;
                IParameter spec = null;
                if ("MAX" == spectrumType)
                {
                    oV = model.OutputParameters["Raw_MAX"];
                    ConstantBandwidthAxisDescriptor z = (ConstantBandwidthAxisDescriptor)model.OutputParameters["Proc_MAX"].Descriptors[ConstantBandwidthAxisDescriptorIndex] ;
                    spec = model.OutputParameters["Proc_MAX"];
                    Lns = z.FFTLines;
                    Spx = z.Span;
                    cf = z.CenterFrequency;
                    TRANSDUCER = z.Transducer;
                    PREWEIGHT = z.PreWeightingType;
                }     
                else if ("FFT" == spectrumType)
                {
                    oV = model.OutputParameters["Raw_FFT"];
                    ConstantBandwidthAxisDescriptor z = (ConstantBandwidthAxisDescriptor)model.OutputParameters["Proc_FFT"].Descriptors[ConstantBandwidthAxisDescriptorIndex];
                    spec = model.OutputParameters["Proc_FFT"];
                    Lns = z.FFTLines;
                    Spx = z.Span;
                    cf = z.CenterFrequency;
                    TRANSDUCER = z.Transducer;
                    PREWEIGHT = z.PreWeightingType;
                }
                else
                {
                    // The first seven characters are the Proc_TW prefix. For example, Proc_TW2
                    // gives x = 2, which selects Raw_TW2 and Proc_TW2.
                    string x = spectrumType.Substring(7);
                    oV = model.OutputParameters["Raw_TW" + x];
                    ConstantBandwidthAxisDescriptor z = (ConstantBandwidthAxisDescriptor)model.OutputParameters["Proc_TW" + x].Descriptors[ConstantBandwidthAxisDescriptorIndex];
                    spec = model.OutputParameters["Proc_TW" + x];
                    Lns = z.FFTLines;
                    Spx = z.Span;
                    cf = z.CenterFrequency;
                    TRANSDUCER = z.Transducer;
                    PREWEIGHT = z.PreWeightingType;
                }
 
                
                // The reference takes the axis settings of the source spectrum, so it can later be
                // compared with that spectrum and applied by AlignWithReference. double.MinValue
                // is passed as the span total.
                ForceAxisDescriptor(paramRawReference, Lns, Spx, cf, TRANSDUCER, double.MinValue, PREWEIGHT);
                
                short[] X = (Int16[])oV.Value;
                // The bound is inclusive, so Lines+1 values are copied. Both the raw source array
                // and rawRefSpectrum must hold at least that many entries.
                for (int j = 0; j <= (int)model.SetupParameters["Lines"].Value; j++)
                {
                    rawRefSpectrum[j] = X[j];
                }
                
                IParameter _ref = model.OutputParameters["Proc_RefSpectrum"];
                ForceAxisDescriptor(_ref, Lns, Spx, cf, TRANSDUCER, double.MinValue, PREWEIGHT);

                // The processed reference uses the same output unit as the spectrum it was taken
                // from.
                _ref.UnitOutput = spec.UnitOutput;                 
                paramRawReference.SetValue(rawRefSpectrum);
                // The assessment flag is set to 1 only if the model stores one under that key;
                // otherwise nothing is changed.
                IParameter _asses = (IParameter)model.RetriveValue("ASSESSMENT_ON_REF_KEY");
                if (null != _asses)
                {
                    _asses.SetValue((short)1);
                }

            }
            else
            {
                // The warning is shown only while running; in other rejected states the request is
                // ignored without a message.
                if (IsRunning())
                {
                    string s = model.Localization.GetString("GUI.Warning.MeasurementstateInvalid");
                    model.QueryUser(s, PopUpButtons.Ok, PopUpSeverity.Warning);
                }
            }
        }


        public override void AlignWithReference()
        {
            float cf = 0;
            int Lns = 0, Spx = 0;
            short PREWEIGHT = (int)PreWeighting.Z;
            ConstantBandwidthAxisDescriptor z;
            // Nothing happens until a reference with an axis descriptor has been saved.
            if(null!=paramRawReference.Descriptors[ConstantBandwidthAxisDescriptorIndex])
            {
                // The frontend and the measurement are reset before the setup is changed. A
                // running measurement is paused first.
                frontend.Reset();
                if(IsRunning())
                {
                    this.PauseContinue();
                }
                this.Reset();
                z = (ConstantBandwidthAxisDescriptor)paramRawReference.Descriptors[ConstantBandwidthAxisDescriptorIndex];
                Lns = z.FFTLines;
                Spx = z.Span;
                cf = z.CenterFrequency;
                PREWEIGHT = z.PreWeightingType;
                // Lines, span and centre frequency are restored from the reference descriptor
                // before the weightings, and PreWeighting is set last.
                model.SetupParameters["Lines"].SetValue(Lns);
                model.SetupParameters["Span"].SetValue(Spx);
                model.SetupParameters["CentreFrequency"].SetValue(cf);
                // Broadband weighting follows the reference's pre-weighting and keeps its
                // limited-filter variant. For example, a reference with Z pre-weighting turns
                // AZ into ZZ and AC into CZ. Other weightings are left as they
                // are.
                if (PREWEIGHT == (int)PreWeighting.Z)
                {
                    if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.AC)
                    {
                        model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.CZ);
                    }
                    else if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.AZ)
                    {
                        model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.ZZ);
                    }
                }
                else if (PREWEIGHT == (int)PreWeighting.A)
                {
                    if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.CZ)
                    {
                        model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.AC);
                    }
                    else if (((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value) == BroadBandFreqWeight.ZZ)
                    {
                        model.SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.AZ);
                    }
                }
                model.SetupParameters["PreWeighting"].SetValue((PreWeighting)PREWEIGHT);
            }
        }
        private void SpanBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter sndr = sender as IParameter;
            if (sndr == null)
            {
                return;
            }

            ParameterChange partofChange = eventArgs.Part;
            switch (partofChange)
            {
                case ParameterChange.Value:
                    if (measurementsSupported)
                    {
                        // If the user confirms, the change is wrapped by ActionsBeforeChange,
                        // which expects a matching ActionsAfterChange later. If the user declines,
                        // the change is cancelled through eventArgs.Fail and batch mode is
                        // switched off. When measurements are not supported, the change goes ahead
                        // with no confirmation and no bracketing.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                            isCancel = false;
                        }
                        else
                        {
                            setupParameters["BatchMode"].SetValue(false);
                            eventArgs.Fail = true;
                            isCancel = true;
                        }
                    }
                    break;
            }
        }
    }
}
