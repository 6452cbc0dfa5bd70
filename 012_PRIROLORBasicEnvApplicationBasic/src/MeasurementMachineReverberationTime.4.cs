using System.Collections.Generic;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// For the 1000 Hz and 500 Hz broadband weightings, Z becomes Ln in the peak, sound
        /// recording and CPB lists, and the headphone and AUX lists switch to the vibrator B and
        /// 5265 entries. For Linear and A, those replacements are undone. Any other weighting
        /// leaves every list unchanged.
        /// </summary>
        private void AdjustParametersToNewBBFreqWeight(BroadBandFreqWeight freqWeight)
        {
            if (freqWeight == BroadBandFreqWeight._1000Hz || freqWeight == BroadBandFreqWeight._500Hz)
            {
                // The current value is read before the list is replaced, so a Z selection can then
                // be carried over to Ln.
                FreqWeight freqWeightSave = (FreqWeight)setupParameters["PeakFreqWeight"].Value;
                IValueDomainExplicitList vd = (IValueDomainExplicitList)setupParameters["PeakFreqWeight"].ValueDomain.Elements[0];
                // The replacement keeps the list length and order, so each entry maps one-to-one
                // by index.
                object[] newValues = new object[setupParameters["PeakFreqWeight"].List.Count];
                for (int i = 0; i < newValues.Length; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["PeakFreqWeight"].List[i].Value;
                    if (available == FreqWeight.Z)
                    {
                        newValues[i] = FreqWeight.Ln;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;                

                model.Localization.Localize(setupParameters["PeakFreqWeight"], setupParameters["PeakFreqWeight"].Name);
                if (freqWeightSave == FreqWeight.Z)
                {
                    setupParameters["PeakFreqWeight"].Value = FreqWeight.Ln;
                }

                vd = (IValueDomainExplicitList)systemParameters["HeadphoneOutput"].ValueDomain.Elements[0];
                HeadphoneOutputType headphoneOutputTypeSave = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                // The domain is first reset to a fixed five-entry list, so the List read below
                // reflects these five values. After that, _UniversalInput is filtered out and
                // _VibratorA is replaced by _VibratorB, which leaves four entries.
                vd.ListValues = new object[] { HeadphoneOutputType._None, HeadphoneOutputType._VibratorA, HeadphoneOutputType._Soundcard, HeadphoneOutputType._Local, HeadphoneOutputType._UniversalInput };
                // The new list is one shorter than the current list because _UniversalInput is
                // dropped and every other entry is copied or mapped one-to-one. If the current
                // list had no _UniversalInput, the last slot stays null.
                newValues = new object[systemParameters["HeadphoneOutput"].List.Count - 1];
                int index = 0;
                int newIndex = 0;
                for (; index < systemParameters["HeadphoneOutput"].List.Count; index++)
                {
                    if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value == HeadphoneOutputType._VibratorA)
                    {
                        newValues[newIndex++] = HeadphoneOutputType._VibratorB;
                    }
                    else
                        if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value != HeadphoneOutputType._UniversalInput)
                    {
                        newValues[newIndex++] = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value;
                    }
                }
                // A saved _UniversalInput is moved to _Local before the narrowed list is set, so
                // the value never points outside the new domain.
                if (headphoneOutputTypeSave == HeadphoneOutputType._UniversalInput)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType._Local;
                }
                vd.ListValues = newValues;
                // A saved _VibratorA is remapped only after the new list holds _VibratorB, because
                // _VibratorB is not in the domain until then.
                if (headphoneOutputTypeSave == HeadphoneOutputType._VibratorA)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType._VibratorB;
                }
                model.Localization.Localize(systemParameters["HeadphoneOutput"], systemParameters["HeadphoneOutput"].Name);

                FreqWeight soundRecordingFreqWeightSave = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].Value;
                vd = (IValueDomainExplicitList)setupParameters["SoundRecordingFrequencyWeighting"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["SoundRecordingFrequencyWeighting"].List.Count];
                for (int i = 0; i < newValues.Length; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].List[i].Value;
                    if (available == FreqWeight.Z)
                    {
                        newValues[i] = FreqWeight.Ln;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;


                if (soundRecordingFreqWeightSave == FreqWeight.Z)
                {
                    setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.Ln;
                }
                model.Localization.Localize(setupParameters["SoundRecordingFrequencyWeighting"], setupParameters["SoundRecordingFrequencyWeighting"].Name);

                AUXOutputType aUXOutputTypeSave = (AUXOutputType)setupParameters["AuxOutput"].Value;
                vd = (IValueDomainExplicitList)setupParameters["AuxOutput"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["AuxOutput"].List.Count];

                // _UniversalOutput becomes _VibratorB and _VibratorA becomes _VibratorA_5265, and
                // all other outputs keep their place.
                for (int i = 0; i < setupParameters["AuxOutput"].List.Count; i++)
                {
                    if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType._UniversalOutput)
                    {
                        newValues[i] = AUXOutputType._VibratorB;
                    }
                    else if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType._VibratorA)
                    {
                        newValues[i] = AUXOutputType._VibratorA_5265;
                    }
                    else
                    {
                        newValues[i] = setupParameters["AuxOutput"].List[i].Value;
                    }
                }

                vd.ListValues = newValues;

                // A saved choice is remapped to its counterpart so it stays within the rewritten
                // list.
                if (aUXOutputTypeSave == AUXOutputType._UniversalOutput)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType._VibratorB;
                }
                else if (aUXOutputTypeSave == AUXOutputType._VibratorA)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType._VibratorA_5265;
                }
                model.Localization.Localize(setupParameters["AuxOutput"], setupParameters["AuxOutput"].Name);

                // Support cpb weighting in Reverberatio Time measurement

                if (setupParameters["CpbFreqWeight"] != null) 
                {
                    // CPB weighting is optional in this setup, and the null check guards against
                    // setups without it.
                    FreqWeight cpbFreqWeightSave = (FreqWeight)setupParameters["CpbFreqWeight"].Value;
                    vd = (IValueDomainExplicitList)setupParameters["CpbFreqWeight"].ValueDomain.Elements[0];
                    newValues = new object[setupParameters["CpbFreqWeight"].List.Count];
                    for (int i = 0; i < newValues.Length; i++)
                    {
                        FreqWeight available = (FreqWeight)setupParameters["CpbFreqWeight"].List[i].Value;
                        if (available == FreqWeight.Z)
                        {
                            newValues[i] = FreqWeight.Ln;
                        }
                        else
                        {
                            newValues[i] = available;
                        }
                    }
                    vd.ListValues = newValues;
                    model.Localization.Localize(setupParameters["CpbFreqWeight"], setupParameters["CpbFreqWeight"].Name);

                    if (cpbFreqWeightSave == FreqWeight.Z)
                    {
                        setupParameters["CpbFreqWeight"].Value = FreqWeight.Ln;
                    }
                }
            }
            else if (freqWeight == BroadBandFreqWeight._Linear || freqWeight == BroadBandFreqWeight._A)
            {
                // This mirrors the 1000/500 Hz branch, mapping Ln back to Z.
                FreqWeight freqWeightSave = (FreqWeight)setupParameters["PeakFreqWeight"].Value;
                IValueDomainExplicitList vd = (IValueDomainExplicitList)setupParameters["PeakFreqWeight"].ValueDomain.Elements[0];
                object[] newValues = new object[setupParameters["PeakFreqWeight"].List.Count];
                for (int i = 0; i < newValues.Length; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["PeakFreqWeight"].List[i].Value;
                    if (available == FreqWeight.Ln)
                    {
                        newValues[i] = FreqWeight.Z;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;
                if (freqWeightSave == FreqWeight.Ln)
                {
                    setupParameters["PeakFreqWeight"].Value = FreqWeight.Z;
                }
                model.Localization.Localize(setupParameters["PeakFreqWeight"], setupParameters["PeakFreqWeight"].Name);

                vd = (IValueDomainExplicitList)systemParameters["HeadphoneOutput"].ValueDomain.Elements[0];
                HeadphoneOutputType headphoneOutputTypeSave = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                // This is the same fixed five-entry reset as the other branch, but here _VibratorB
                // is mapped back to _VibratorA. The fixed list already holds _VibratorA, so the
                // loop mostly drops _UniversalInput.
                vd.ListValues = new object[] { HeadphoneOutputType._None, HeadphoneOutputType._VibratorA, HeadphoneOutputType._Soundcard,
                                           HeadphoneOutputType._Local, HeadphoneOutputType._UniversalInput};
                newValues = new object[systemParameters["HeadphoneOutput"].List.Count - 1];
                int index = 0;
                int newIndex = 0;
                for (; index < systemParameters["HeadphoneOutput"].List.Count; index++)
                {
                    if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value == HeadphoneOutputType._VibratorB)
                    {
                        newValues[newIndex++] = HeadphoneOutputType._VibratorA;
                    }
                    else 
                        if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value != HeadphoneOutputType._UniversalInput)
                    {
                        newValues[newIndex++] = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value;
                    }
                }
                if (headphoneOutputTypeSave == HeadphoneOutputType._UniversalInput)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType._Local;
                }
                vd.ListValues = newValues;
                // The remap waits until the list holds _VibratorA. Because the fixed list has no
                // _VibratorB, a saved _VibratorB is only seen if the parameter value kept it.
                if (headphoneOutputTypeSave == HeadphoneOutputType._VibratorB)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType._VibratorA;
                }
                model.Localization.Localize(systemParameters["HeadphoneOutput"], systemParameters["HeadphoneOutput"].Name);

                FreqWeight soundRecordingFreqWeightSave = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].Value;
                vd = (IValueDomainExplicitList)setupParameters["SoundRecordingFrequencyWeighting"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["SoundRecordingFrequencyWeighting"].List.Count];
                for (int i = 0; i < setupParameters["SoundRecordingFrequencyWeighting"].List.Count; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].List[i].Value;
                    if (available == FreqWeight.Ln)
                    {
                        newValues[i] = FreqWeight.Z;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;
                if (soundRecordingFreqWeightSave == FreqWeight.Ln)
                {
                    setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.Z;
                }
                model.Localization.Localize(setupParameters["SoundRecordingFrequencyWeighting"], setupParameters["SoundRecordingFrequencyWeighting"].Name);

                AUXOutputType aUXOutputTypeSave = (AUXOutputType)setupParameters["AuxOutput"].Value;
                vd = (IValueDomainExplicitList)setupParameters["AuxOutput"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["AuxOutput"].List.Count];
                // This is the reverse AUX mapping, with _VibratorB back to _UniversalOutput and
                // _VibratorA_5265 back to _VibratorA.
                for (int i = 0; i < setupParameters["AuxOutput"].List.Count; i++)
                {
                    if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType._VibratorB)
                    {
                        newValues[i] = AUXOutputType._UniversalOutput;
                    }
                    else if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType._VibratorA_5265)
                    {
                        newValues[i] = AUXOutputType._VibratorA;
                    }
                    else
                    {
                        newValues[i] = setupParameters["AuxOutput"].List[i].Value;
                    }
                }
                vd.ListValues = newValues;

                if (aUXOutputTypeSave == AUXOutputType._VibratorB)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType._UniversalOutput;
                }
                else if (aUXOutputTypeSave == AUXOutputType._VibratorA_5265)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType._VibratorA;
                }
                model.Localization.Localize(setupParameters["AuxOutput"], setupParameters["AuxOutput"].Name);

                // Support cpb weighting in Reverberatio Time measurement

                if (setupParameters["CpbFreqWeight"] != null)
                {
                    FreqWeight cpbFreqWeightSave = (FreqWeight)setupParameters["CpbFreqWeight"].Value;
                    vd = (IValueDomainExplicitList)setupParameters["CpbFreqWeight"].ValueDomain.Elements[0];
                    newValues = new object[setupParameters["CpbFreqWeight"].List.Count];
                    for (int i = 0; i < newValues.Length; i++)
                    {
                        FreqWeight available = (FreqWeight)setupParameters["CpbFreqWeight"].List[i].Value;
                        if (available == FreqWeight.Ln)
                        {
                            newValues[i] = FreqWeight.Z;
                        }
                        else
                        {
                            newValues[i] = available;
                        }
                    }
                    vd.ListValues = newValues;

                    if (cpbFreqWeightSave == FreqWeight.Ln)
                    {
                        setupParameters["CpbFreqWeight"].Value = FreqWeight.Z;
                    }
                    model.Localization.Localize(setupParameters["CpbFreqWeight"], setupParameters["CpbFreqWeight"].Name);
                }
            }
        }

        /// <summary>
        /// The event button and the ZH-0666 flag are always cleared. The LED output is written only
        /// when measurement hardware is present and Matron is enabled.
        /// </summary>
        protected override void StopActiveEvents()
        {
            // always stop the Event button and the LED ZH-0666
            eventButtonOn = false;
            ZH0666On = false;

            if (measurementsSupported && frontend.Settings.MatronEnable)
                frontend.Settings.MatronLed = ZH0666On;
        }

        public override void ExecuteTriggerInput()
        {
        }

        /// <summary>
        /// Starts or stops sound recording for a caller-driven event while a measurement is active.
        /// Returns a DateTimeZone of DateTime.MinValue when recording is off in setup or the state
        /// machine is in none of the running, trigger-wait, build-up or escape states.
        /// </summary>
        public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
        {
            DateTimeZone result = new DateTimeZone(DateTime.MinValue);
            try
            {
                // Enter and Leave bracket the whole body, and Leave sits in finally so it runs on
                // the early return and on the exception too.
                this.Enter();
                // SoundRecording only possible if SoundRecording is turned on in setup and a measurement is running
                if (this.actualRecordingMode == SoundRecordingMode._None ||
                    (stateMachine.CurrentState != RTMeasurementStateMachine.States.RunningImpulse &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.RunningInterrupted &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.WaitForTrigger &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.Buildup &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.Escape))
                {
                    // when SoundRecording is off do nothing
                    return result;
                }
                // _None, _Automatic and _BuildUpEvent are rejected with an exception. This check
                // comes after the early return, so an invalid mode only throws while recording is
                // on and a measurement runs.
                if (callersMode == SoundRecordingMode._None || callersMode == SoundRecordingMode._Automatic ||
                    callersMode == SoundRecordingMode._BuildUpEvent)
                {
                    throw new InvalidOperationException("MeasurementMachineReverberationTime.SoundRecording: callersMode not valid.");
                }
                result = this.soundRecordingBlock.SetActiveEvent(callersMode, setSoundRecordingOn);
            }
            finally
            {
                this.Leave();
            }
            return result;
        }

        /// <summary>
        /// Sets the measurement state to Stopped_Overview and the feedback to OK, and always
        /// updates both. Input, sound field and windscreen values are read from the front end when
        /// measurements are supported, with Internal, Free and On used otherwise.
        /// </summary>
        protected override void InitializeBaseSetupParameters()
        {
            outputParameters["MeasState"].Value = States.Stopped_Overview;
            outputParameters["MeasState"].AlwaysUpdate = true;
            outputParameters["FeedBack"].Value = FeedBack.OK;
            outputParameters["FeedBack"].AlwaysUpdate = true;
            
            // These defaults are used when measurementsSupported is false and GetInput is not
            // called. Channel B then inherits whatever channel A left in them.
            InputEnum inputEnumVal = InputEnum.Internal;
            TInputSignal inputSignalVal = TInputSignal.Dynamic; // just to make the compiler happy          
            
            #region Channel 0 Parameters
            if (measurementsSupported)
                frontend.Settings.GetInput(TChannels.A, out inputSignalVal, out inputEnumVal);
            setupParameters["Input"].Value = inputEnumVal;
            #endregion Channel 0 Parameters

            #region Channel 1 Parameters
            if (measurementsSupported)
                frontend.Settings.GetInput(TChannels.B, out inputSignalVal, out inputEnumVal);
            setupParameters["Input" + Model.ChannelName(TChannels.B)].Value = inputEnumVal;
            #endregion Channel 1 Parameters
                        
            setupParameters["Sensitivity"].ValueSingle = 0.05f;
            setupParameters["Sensitivity" + Model.ChannelName(TChannels.B)].ValueSingle = 0.05f;

            setupParameters["SoundField"].Value = measurementsSupported ? frontend.Settings.GetSoundField(TChannels.A) : SoundField.Free;
            setupParameters["SoundField" + Model.ChannelName(TChannels.B)].Value = measurementsSupported ? frontend.Settings.GetSoundField(TChannels.B) : SoundField.Free;
            
            setupParameters["WindScreenCorrection"].Value = measurementsSupported ? frontend.Settings.GetWindScreenCorrection(TChannels.A) : WindScreenCorrection.On;
            // Windscreen correction is shown but locked in this mode for both channels.
            setupParameters["WindScreenCorrection"].Enabled = false;
            setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.B)].Value = measurementsSupported ? frontend.Settings.GetWindScreenCorrection(TChannels.B) : WindScreenCorrection.On;
            setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.B)].Enabled = false;
            
            setupParameters["WindScreenAutoDetect"].Value = WindScreenAutoDetect.On;
            setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.B)].Value = WindScreenAutoDetect.On;
            
            // AUX output starts off, with gain and DC level at zero and disabled. The adjust hook
            // is empty in this mode.
            setupParameters["AuxOutput"].Value = AUXOutputType._Off;
            setupParameters["AuxOutputGainInput"].Value = 0f;
            setupParameters["AuxOutputGainInput"].Enabled = false;
            setupParameters["AuxDCOutputLevel"].Value = 0f;
            setupParameters["AuxDCOutputLevel"].Enabled = false;            

            AdjustAuxoutputSetupParameters();
        }

        protected override void AdjustAuxoutputSetupParameters()
        {
        }

        /// <summary>
        /// Removes entries at indexes 9 down to 2, from high to low so each index is read before
        /// the earlier removals shift it. This needs at least ten entries and leaves only indexes 0
        /// and 1.
        /// </summary>
        protected override void AdjustSoundRecordingSetupParameters() {
            IParameter p = setupParameters["SoundRecordingMode"];
            ValueDomainListRecord vdlist = null;
            // A post-recording offset of 1 is used for this mode.
            this.soundRecordingBlock.PostRecordingOffset = 1;
            vdlist = p.List[9];
            p.List.Remove(vdlist);
            vdlist = p.List[8];
            p.List.Remove(vdlist);
            vdlist = p.List[7];
            p.List.Remove(vdlist);
            vdlist = p.List[6];
            p.List.Remove(vdlist);
            vdlist = p.List[5];
            p.List.Remove(vdlist);
            vdlist = p.List[4];
            p.List.Remove(vdlist);
            vdlist = p.List[3];
            p.List.Remove(vdlist);
            vdlist = p.List[2];
            p.List.Remove(vdlist);
            p = setupParameters["SoundRecordingFrequencyWeighting"];
            // Only the first C weighting entry is removed. The break keeps the loop from reading
            // indexes that shifted after the removal.
            for (int i = 0; i < p.List.Count; i += 1)
            {
                if ((int)p.List[i].Value == (int)FreqWeight.C)
                {
                    vdlist = p.List[i];
                    p.List.Remove(vdlist);
                    break;
                }
            }
        }
        /// <summary>
        /// Hooks before and after handlers for the broadband and peak weightings. Calling this
        /// twice registers each handler twice.
        /// </summary>
        public void InitializeSLMSetupParameterEvents()
        {
            setupParameters["BroadBandFreqWeight"].AfterChange += this.BroadBandFreqWeightAfterChangeHandler;
            setupParameters["BroadBandFreqWeight"].BeforeChange += this.BroadBandFreqWeightBeforeChangeHandler;
            setupParameters["PeakFreqWeight"].AfterChange += this.PeakFreqWeightAfterChangeHandler;
            setupParameters["PeakFreqWeight"].BeforeChange += this.PeakFreqWeightBeforeChangeHandler;
        }
        /// <summary>
        /// Subscribes the reverberation handlers. Repeated calls add duplicate subscriptions,
        /// because += does not check for existing ones.
        /// </summary>
        public void InitializeReverberationTimeSetupParameterEvents()
        {

            #region Setup Parameter Events

            setupParameters["RelationSelector"].AfterChange += RelationSelector_AfterChange;
            setupParameters["RelationSelector"].BeforeChange += RelationSelector_BeforeChange;

            setupParameters["MeasurementFlow"].AfterChange += MeasurementFlow_AfterChange;
            setupParameters["AutoSave"].AfterChange += AutoSave_AfterChange;
            setupParameters["Excitation"].BeforeChange += ExcitationBeforeChangeHandler;
            setupParameters["Excitation"].AfterChange += Excitation_AfterChange;
            setupParameters["NoOfMeasurements"].AfterChange += NoOfMeasurements_AfterChange;

            setupParameters["CPBBandwidth"].AfterChange += this.CpbBandwidthAfterChangeHandler;
            setupParameters["CPBBandwidth"].BeforeChange += this.CpbBandwidthBeforeChangeHandler;
            setupParameters["LowerFrequency"].BeforeChange += LowerFrequencyBeforeChangeHandler;
            setupParameters["LowerFrequency"].AfterChange += LowerFrequencyAfterChangeHandler;
            setupParameters["HigherFrequency"].BeforeChange += HigherFrequencyBeforeChangeHandler;
            setupParameters["HigherFrequency"].AfterChange += HigherFrequencyAfterChangeHandler;

            setupParameters["WBLowerFrequency"].BeforeChange += WBLowerFrequencyBeforeChangeHandler;
            setupParameters["WBLowerFrequency"].AfterChange += WBLowerFrequencyAfterChangeHandler;
            setupParameters["WBHigherFrequency"].BeforeChange += WBHigherFrequencyBeforeChangeHandler;
            setupParameters["WBHigherFrequency"].AfterChange += WBHigherFrequencyAfterChangeHandler;

            setupParameters["EnsembleAveraging"].BeforeChange += EnsembleAveragingBeforeChangeHandler;
            setupParameters["EnsembleAveraging"].AfterChange += EnsembleAveragingAfterChangeHandler;

            setupParameters["GeneratorType"].BeforeChange += this.GeneratorTypeBeforeChangeHandler;
            setupParameters["GeneratorType"].AfterChange += this.GeneratorTypeAfterChangeHandler;
            setupParameters["NoiseType"].BeforeChange += this.NoiseTypeBeforeChangeHandler;
            setupParameters["NoiseType"].AfterChange += this.NoiseTypeAfterChangeHandler;
            setupParameters["NoiseLevel"].BeforeChange += this.NoiseLevelBeforeChangeHandler;
            setupParameters["NoiseLevel"].AfterChange += this.NoiseLevelAfterChangeHandler;
            setupParameters["SoundSourceEqualizationType"].BeforeChange += this.SoundSourceEqualizationTypeBeforeChangeHandler;
            setupParameters["SoundSourceEqualizationType"].AfterChange += this.SoundSourceEqualizationTypeAfterChangeHandler;

            setupParameters["BuildUpTime"].BeforeChange += BuildUpTimeBeforeChangeHandler;
            setupParameters["BuildUpTime"].AfterChange += BuildUpTimeAfterChangeHandler;

            setupParameters["TriggerLevel"].AfterChange += TriggerLevel_AfterChange;
            setupParameters["MeasTime"].AfterChange += MeasurementTime_AfterChange;

            systemParameters["Device"].AfterChange += DeviceNameAfterChangeHandler;

            setupParameters["MapBased"].AfterChange += this.MapBased_AfterChange;
            setupParameters["MapBased"].BeforeChange += this.MapBasedBeforeChangeHandler;
            setupParameters["MeasAllPos"].AfterChange += this.MeasAllPos_AfterChange;
            setupParameters["MeasAllPos"].BeforeChange += this.MeasAllPosBeforeChangeHandler;
            setupParameters["NoPosPerSource"].AfterChange += this.NoPosPerSource_AfterChange;
            setupParameters["NoPosPerSource"].BeforeChange += this.NoPosPerSourceBeforeChangeHandler;

            setupParameters["SelectedOverviewParameter"].AfterChange += SaveNonCritical_AfterChange;

            setupParameters["ReverbMeasurementMode"].AfterChange += ReverbMeasModeAfterChangeHandler;
            setupParameters["ReverbSerialMeasurementIndexes"].AfterChange += ReverbSerialMeasIndexes_AfterChangeHandler;

            // The handler is attached to an output parameter, so T20 status changes reach the
            // overload tracking.
            outputParameters["T20Status"].AfterChange += this.UpdatePersistentOverload_AfterChange;

            #endregion Setup Parameter Events            
        }
        /// <summary>
        /// Default reverberation setup values are a manual flow, trigger excitation at 80,
        /// third-octave bands from 100 Hz to 3.15 kHz, and a single source and position.
        /// </summary>
        protected void InitializeReverberationTimeSetupParameters()
        {
            setupParameters["MeasurementFlow"].Value = MeasurementFlow.Manual;
            setupParameters["Excitation"].Value = Excitation.Trigger;
            setupParameters["TriggerLevel"].Value = 80.0;
            setupParameters["CPBBandwidth"].Value = CpbBandwidth._Third;

            // This reads the locale decimal point, but the strings below do not use it.
            string localeDecimalPoint = (string)systemParameters["DecimalPoint"].ValueString;

            // Frequencies are set as display strings, so they must match the list texts exactly.
            setupParameters["LowerFrequency"].Value = "100 Hz";
            setupParameters["HigherFrequency"].Value =  "3.15 kHz";
            
            setupParameters["MapBased"].Value = MapBased._OneSource;
            setupParameters["MeasAllPos"].Value = MeasAllPos._MeasOnePosition;
            setupParameters["NoPosPerSource"].Value = 1;

            setupParameters["AutoSave"].Value = AutoSave._Off;
            setupParameters["MeasTime"].Value = 3;
            setupParameters["NoOfMeasurements"].Value = 3;
            setupParameters["TriggerRepeat"].Value = TriggerRepeat._No;
            setupParameters["EnsembleAveraging"].Value = EnsembleAveraging._Normal;

            setupParameters["WBLowerFrequency"].Value = "400 Hz";   
            setupParameters["WBHigherFrequency"].Value = "1.25 kHz";

            setupParameters["SoundRecordingMode"].Value = SoundRecordingMode._None;
            setupParameters["SoundSampleFrequency"].Value = SoundSampleFrequency._48;
            setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.A;
            setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.Off;
            // Max peak recording level defaults to the first list entry on both channels, so each
            // list must not be empty.
            setupParameters["MaxPeakRecordingLevel"].Value = setupParameters["MaxPeakRecordingLevel"].List[0].Value;
            setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.B)].Value = 
                setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.B)].List[0].Value;

            setupParameters["GeneratorType"].Value = GeneratorType.None_;
            setupParameters["NoiseType"].Value = NoiseType._100Hz_1kHz_5kHz;
            // Noise level defaults to -3, with the generator type set to None_.
            setupParameters["NoiseLevel"].Value = -3f;

            setupParameters["EscapeTime"].Value = 3;

            setupParameters["BuildUpTime"].Value = 1;
        }
    }
}
