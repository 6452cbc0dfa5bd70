/*
 * Keeps the reverberation-time machine's setup lists in step with the broadband frequency
 * weighting, and also fills in default setup and input values, trims the sound recording choices,
 * attaches change handlers and gates sound recording requests. AdjustParametersToNewBBFreqWeight
 * rewrites the value domains of the peak, headphone, sound recording, AUX and CPB parameters. It
 * builds each new list from the parameter's current List and moves a selected value whose entry
 * was renamed onto the new entry. Parameters are looked up by string key in the shared
 * setupParameters, systemParameters and outputParameters collections. A second-channel key is the
 * base key with Model.ChannelName(TChannels.Ch2) appended.
 */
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
        /// For the CZ and AC broadband weightings, Z becomes C in the peak, sound
        /// recording and CPB lists, and the headphone and AUX lists switch to the A-weighted and
        /// intensity entries. For ZZ and AZ, those replacements are undone. Any other weighting
        /// leaves every list unchanged.
        /// </summary>
        private void AdjustParametersToNewBBFreqWeight(BroadBandFreqWeight freqWeight)
        {
            // Each branch walks the same five parameters in the same order, and each remap has
            // three steps. First it builds an array from the current List, then it stores that
            // array as ListValues of the domain's first element, and last it moves a saved value
            // that was renamed. Example: under CZ, a peak list A, Z with value Z gives newValues
            // A, C and the value becomes C.
            if (freqWeight == BroadBandFreqWeight.CZ || freqWeight == BroadBandFreqWeight.AC)
            {
                // The current value is read before the list is replaced, so a Z selection can then
                // be carried over to C.
                FreqWeight freqWeightSave = (FreqWeight)setupParameters["PeakFreqWeight"].Value;
                IValueDomainExplicitList vd = (IValueDomainExplicitList)setupParameters["PeakFreqWeight"].ValueDomain.Elements[0];
                // The new array has the same length and order as the current List, so every entry
                // keeps its slot and only a Z entry changes its value.
                object[] newValues = new object[setupParameters["PeakFreqWeight"].List.Count];
                for (int i = 0; i < newValues.Length; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["PeakFreqWeight"].List[i].Value;
                    if (available == FreqWeight.Z)
                    {
                        newValues[i] = FreqWeight.C;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;                

                // Localize gets the parameter and its Name once the new list is in place. In this
                // branch the saved value is moved after Localize, while the ZZ/AZ branch moves it
                // before.
                model.Localization.Localize(setupParameters["PeakFreqWeight"], setupParameters["PeakFreqWeight"].Name);
                // The decision uses the value saved before the rewrite, because the slot that held
                // Z now offers C.
                if (freqWeightSave == FreqWeight.Z)
                {
                    setupParameters["PeakFreqWeight"].Value = FreqWeight.C;
                }

                // Headphone output is read from systemParameters, unlike the other four, so this
                // remap changes a system-level parameter.
                vd = (IValueDomainExplicitList)systemParameters["HeadphoneOutput"].ValueDomain.Elements[0];
                HeadphoneOutputType headphoneOutputTypeSave = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                // The domain is first reset to a fixed five-entry list, so the List read below
                // reflects these five values. After that, Input is filtered out and
                // InputZWeighted is replaced by InputAWeighted, which leaves four entries.
                vd.ListValues = new object[] { HeadphoneOutputType.AnnotationsOnly, HeadphoneOutputType.InputZWeighted, HeadphoneOutputType.InputBWeighted, HeadphoneOutputType.InputCWeighted, HeadphoneOutputType.Input };
                // The new list is one shorter than the current list because Input is
                // dropped and every other entry is copied or mapped one-to-one. If the current
                // list had no Input, the last slot stays null.
                newValues = new object[systemParameters["HeadphoneOutput"].List.Count - 1];
                // index walks the five-entry list, and newIndex moves on only when an entry is
                // kept. Trace: AnnotationsOnly goes to slot 0, InputZWeighted becomes
                // InputAWeighted in slot 1, InputBWeighted and InputCWeighted fill slots 2 and 3,
                // and Input is skipped, so the result is AnnotationsOnly, InputAWeighted,
                // InputBWeighted, InputCWeighted.
                int index = 0;
                int newIndex = 0;
                for (; index < systemParameters["HeadphoneOutput"].List.Count; index++)
                {
                    if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value == HeadphoneOutputType.InputZWeighted)
                    {
                        newValues[newIndex++] = HeadphoneOutputType.InputAWeighted;
                    }
                    else
                        if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value != HeadphoneOutputType.Input)
                    {
                        newValues[newIndex++] = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value;
                    }
                }
                // A saved Input is moved to InputCWeighted before the narrowed list is set, so
                // the value never points outside the new domain.
                if (headphoneOutputTypeSave == HeadphoneOutputType.Input)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType.InputCWeighted;
                }
                vd.ListValues = newValues;
                // A saved InputZWeighted is remapped only after the new list holds InputAWeighted, because
                // InputAWeighted is not in the domain until then.
                if (headphoneOutputTypeSave == HeadphoneOutputType.InputZWeighted)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType.InputAWeighted;
                }
                model.Localization.Localize(systemParameters["HeadphoneOutput"], systemParameters["HeadphoneOutput"].Name);

                // The sound recording weighting gets the same positional Z-to-C remap as the peak
                // list. Here the saved value is moved before Localize is called.
                FreqWeight soundRecordingFreqWeightSave = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].Value;
                vd = (IValueDomainExplicitList)setupParameters["SoundRecordingFrequencyWeighting"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["SoundRecordingFrequencyWeighting"].List.Count];
                for (int i = 0; i < newValues.Length; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].List[i].Value;
                    if (available == FreqWeight.Z)
                    {
                        newValues[i] = FreqWeight.C;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                // The array replaces the domain's first element list in one assignment, so the new
                // entries are set in a single step.
                vd.ListValues = newValues;


                if (soundRecordingFreqWeightSave == FreqWeight.Z)
                {
                    setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.C;
                }
                model.Localization.Localize(setupParameters["SoundRecordingFrequencyWeighting"], setupParameters["SoundRecordingFrequencyWeighting"].Name);

                // The AUX list keeps its full length, unlike the headphone list, because both of
                // its replacements are one-to-one and nothing is dropped.
                AUXOutputType aUXOutputTypeSave = (AUXOutputType)setupParameters["AuxOutput"].Value;
                vd = (IValueDomainExplicitList)setupParameters["AuxOutput"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["AuxOutput"].List.Count];

                // InputZWeighted becomes InputAWeighted and IntensityZWeighted becomes IntensityAWeighted, and
                // all other outputs keep their place.
                for (int i = 0; i < setupParameters["AuxOutput"].List.Count; i++)
                {
                    if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType.InputZWeighted)
                    {
                        newValues[i] = AUXOutputType.InputAWeighted;
                    }
                    else if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType.IntensityZWeighted)
                    {
                        newValues[i] = AUXOutputType.IntensityAWeighted;
                    }
                    else
                    {
                        newValues[i] = setupParameters["AuxOutput"].List[i].Value;
                    }
                }

                vd.ListValues = newValues;

                // Only the two Z-weighted types are moved, and any other saved AUX value is left
                // as it is. The move runs after ListValues is set, so the new list already holds
                // the matching A-weighted entry.
                if (aUXOutputTypeSave == AUXOutputType.InputZWeighted)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType.InputAWeighted;
                }
                else if (aUXOutputTypeSave == AUXOutputType.IntensityZWeighted)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType.IntensityAWeighted;
                }
                model.Localization.Localize(setupParameters["AuxOutput"], setupParameters["AuxOutput"].Name);

                // Support cpb weighting in Reverberatio Time measurement

                if (setupParameters["CpbFreqWeight"] != null) 
                {
                    // The CPB step runs only when the CpbFreqWeight lookup is not null. When the
                    // lookup is null, the CPB list and value are left as they are and the branch
                    // ends after the AUX step.
                    FreqWeight cpbFreqWeightSave = (FreqWeight)setupParameters["CpbFreqWeight"].Value;
                    vd = (IValueDomainExplicitList)setupParameters["CpbFreqWeight"].ValueDomain.Elements[0];
                    newValues = new object[setupParameters["CpbFreqWeight"].List.Count];
                    for (int i = 0; i < newValues.Length; i++)
                    {
                        FreqWeight available = (FreqWeight)setupParameters["CpbFreqWeight"].List[i].Value;
                        if (available == FreqWeight.Z)
                        {
                            newValues[i] = FreqWeight.C;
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
                        setupParameters["CpbFreqWeight"].Value = FreqWeight.C;
                    }
                }
            }
            else if (freqWeight == BroadBandFreqWeight.ZZ || freqWeight == BroadBandFreqWeight.AZ)
            {
                // This mirrors the CZ/AC branch, mapping C back to Z.
                FreqWeight freqWeightSave = (FreqWeight)setupParameters["PeakFreqWeight"].Value;
                // The reverse works by position in the same way. Example: under ZZ, a peak list A,
                // C with value C gives A, Z with value Z. A and the other weightings pass through
                // unchanged in both directions.
                IValueDomainExplicitList vd = (IValueDomainExplicitList)setupParameters["PeakFreqWeight"].ValueDomain.Elements[0];
                object[] newValues = new object[setupParameters["PeakFreqWeight"].List.Count];
                for (int i = 0; i < newValues.Length; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["PeakFreqWeight"].List[i].Value;
                    if (available == FreqWeight.C)
                    {
                        newValues[i] = FreqWeight.Z;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;
                if (freqWeightSave == FreqWeight.C)
                {
                    setupParameters["PeakFreqWeight"].Value = FreqWeight.Z;
                }
                model.Localization.Localize(setupParameters["PeakFreqWeight"], setupParameters["PeakFreqWeight"].Name);

                vd = (IValueDomainExplicitList)systemParameters["HeadphoneOutput"].ValueDomain.Elements[0];
                HeadphoneOutputType headphoneOutputTypeSave = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                // This is the same fixed five-entry reset as the other branch, but here InputAWeighted
                // is mapped back to InputZWeighted. The fixed list already holds InputZWeighted, so the
                // loop mostly drops Input.
                vd.ListValues = new object[] { HeadphoneOutputType.AnnotationsOnly, HeadphoneOutputType.InputZWeighted, HeadphoneOutputType.InputBWeighted,
                                           HeadphoneOutputType.InputCWeighted, HeadphoneOutputType.Input};
                // The array is again one shorter than the current List. Traced over the fixed
                // list, AnnotationsOnly, InputZWeighted, InputBWeighted and InputCWeighted are
                // copied into slots 0 to 3 and Input is dropped. No entry of that list matches the
                // InputAWeighted test.
                newValues = new object[systemParameters["HeadphoneOutput"].List.Count - 1];
                int index = 0;
                int newIndex = 0;
                for (; index < systemParameters["HeadphoneOutput"].List.Count; index++)
                {
                    if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value == HeadphoneOutputType.InputAWeighted)
                    {
                        newValues[newIndex++] = HeadphoneOutputType.InputZWeighted;
                    }
                    else 
                        if ((HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value != HeadphoneOutputType.Input)
                    {
                        newValues[newIndex++] = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].List[index].Value;
                    }
                }
                if (headphoneOutputTypeSave == HeadphoneOutputType.Input)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType.InputCWeighted;
                }
                vd.ListValues = newValues;
                // The remap waits until the list holds InputZWeighted. Because the fixed list has no
                // InputAWeighted, a saved InputAWeighted is only seen if the parameter value kept it.
                if (headphoneOutputTypeSave == HeadphoneOutputType.InputAWeighted)
                {
                    systemParameters["HeadphoneOutput"].Value = HeadphoneOutputType.InputZWeighted;
                }
                model.Localization.Localize(systemParameters["HeadphoneOutput"], systemParameters["HeadphoneOutput"].Name);

                // AdjustSoundRecordingSetupParameters may already have removed the list's C entry.
                // In that case the only C here came from the CZ/AC remap, so the two branches
                // round-trip. For example, A, Z becomes A, C under CZ and becomes A, Z again under
                // ZZ.
                FreqWeight soundRecordingFreqWeightSave = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].Value;
                vd = (IValueDomainExplicitList)setupParameters["SoundRecordingFrequencyWeighting"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["SoundRecordingFrequencyWeighting"].List.Count];
                for (int i = 0; i < setupParameters["SoundRecordingFrequencyWeighting"].List.Count; i++)
                {
                    FreqWeight available = (FreqWeight)setupParameters["SoundRecordingFrequencyWeighting"].List[i].Value;
                    if (available == FreqWeight.C)
                    {
                        newValues[i] = FreqWeight.Z;
                    }
                    else
                    {
                        newValues[i] = available;
                    }
                }
                vd.ListValues = newValues;
                if (soundRecordingFreqWeightSave == FreqWeight.C)
                {
                    setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.Z;
                }
                model.Localization.Localize(setupParameters["SoundRecordingFrequencyWeighting"], setupParameters["SoundRecordingFrequencyWeighting"].Name);

                // The reverse AUX step also keeps the length and slot of every entry. Only the two
                // A-weighted types change.
                AUXOutputType aUXOutputTypeSave = (AUXOutputType)setupParameters["AuxOutput"].Value;
                vd = (IValueDomainExplicitList)setupParameters["AuxOutput"].ValueDomain.Elements[0];
                newValues = new object[setupParameters["AuxOutput"].List.Count];
                // This is the reverse AUX mapping, with InputAWeighted back to InputZWeighted and
                // IntensityAWeighted back to IntensityZWeighted.
                for (int i = 0; i < setupParameters["AuxOutput"].List.Count; i++)
                {
                    if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType.InputAWeighted)
                    {
                        newValues[i] = AUXOutputType.InputZWeighted;
                    }
                    else if ((AUXOutputType)setupParameters["AuxOutput"].List[i].Value == AUXOutputType.IntensityAWeighted)
                    {
                        newValues[i] = AUXOutputType.IntensityZWeighted;
                    }
                    else
                    {
                        newValues[i] = setupParameters["AuxOutput"].List[i].Value;
                    }
                }
                vd.ListValues = newValues;

                if (aUXOutputTypeSave == AUXOutputType.InputAWeighted)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType.InputZWeighted;
                }
                else if (aUXOutputTypeSave == AUXOutputType.IntensityAWeighted)
                {
                    setupParameters["AuxOutput"].Value = AUXOutputType.IntensityZWeighted;
                }
                model.Localization.Localize(setupParameters["AuxOutput"], setupParameters["AuxOutput"].Name);

                // Support cpb weighting in Reverberatio Time measurement

                if (setupParameters["CpbFreqWeight"] != null)
                {
                    // As in the CZ/AC branch, the CPB step needs a non-null lookup. Here the saved
                    // value is moved to Z before Localize rather than after it.
                    FreqWeight cpbFreqWeightSave = (FreqWeight)setupParameters["CpbFreqWeight"].Value;
                    vd = (IValueDomainExplicitList)setupParameters["CpbFreqWeight"].ValueDomain.Elements[0];
                    newValues = new object[setupParameters["CpbFreqWeight"].List.Count];
                    for (int i = 0; i < newValues.Length; i++)
                    {
                        FreqWeight available = (FreqWeight)setupParameters["CpbFreqWeight"].List[i].Value;
                        if (available == FreqWeight.C)
                        {
                            newValues[i] = FreqWeight.Z;
                        }
                        else
                        {
                            newValues[i] = available;
                        }
                    }
                    vd.ListValues = newValues;

                    if (cpbFreqWeightSave == FreqWeight.C)
                    {
                        setupParameters["CpbFreqWeight"].Value = FreqWeight.Z;
                    }
                    model.Localization.Localize(setupParameters["CpbFreqWeight"], setupParameters["CpbFreqWeight"].Name);
                }
            }
        }

        /// <summary>
        /// Both flags are cleared first, so the LED write below always sends false. That write
        /// happens only when measurements are supported and MatronEnable is set. In every other
        /// case only the two flags change.
        /// </summary>
        protected override void StopActiveEvents()
        {
            // always stop the Event button and the LED ZH-0666
            eventButtonOn = false;
            ZH0666On = false;

            if (measurementsSupported && frontend.Settings.MatronEnable)
                frontend.Settings.MatronLed = ZH0666On;
        }

        /// <summary>
        /// The body is empty, so a call to this method has no effect on this machine.
        /// </summary>
        public override void ExecuteTriggerInput()
        {
        }

        public override DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
        {
            // DateTime.MinValue is the result whenever nothing is forwarded to the sound recording
            // block, including the early return below.
            DateTimeZone result = new DateTimeZone(DateTime.MinValue);
            try
            {
                // Enter is paired with Leave in the finally block, so Leave runs after a normal
                // exit, after the early return and after the thrown exception.
                this.Enter();
                // SoundRecording only possible if SoundRecording is turned on in setup and a measurement is running
                if (this.actualRecordingMode == SoundRecordingMode.Off ||
                    (stateMachine.CurrentState != RTMeasurementStateMachine.States.RunningImpulse &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.RunningInterrupted &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.WaitForTrigger &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.Buildup &&
                    stateMachine.CurrentState != RTMeasurementStateMachine.States.Escape))
                {
                    // when SoundRecording is off do nothing
                    return result;
                }
                // The mode check comes after the recording and state check. An Off, Automatic or
                // AllEvents request therefore throws only when recording is on and the state
                // machine is in one of the five listed states. Otherwise the request gets the
                // MinValue result with no exception.
                if (callersMode == SoundRecordingMode.Off || callersMode == SoundRecordingMode.Automatic ||
                    callersMode == SoundRecordingMode.AllEvents)
                {
                    throw new InvalidOperationException("MeasurementMachineReverberationTime.SoundRecording: callersMode not valid.");
                }
                // Only at this point does the request reach the sound recording block, and the
                // timestamp it returns becomes the result.
                result = this.soundRecordingBlock.SetActiveEvent(callersMode, setSoundRecordingOn);
            }
            finally
            {
                this.Leave();
            }
            return result;
        }

        protected override void InitializeBaseSetupParameters()
        {
            // Measurement state starts at Stopped and feedback starts at NoFunction, and
            // AlwaysUpdate is set on both.
            outputParameters["MeasState"].Value = States.Stopped;
            outputParameters["MeasState"].AlwaysUpdate = true;
            outputParameters["FeedBack"].Value = FeedBack.NoFunction;
            outputParameters["FeedBack"].AlwaysUpdate = true;
            
            // These initial values remain when measurements are not supported, because GetInput is
            // not called, so both channels get TopSocket. The signal value that GetInput fills is
            // not stored in any parameter here.
            InputEnum inputEnumVal = InputEnum.TopSocket;
            TInputSignal inputSignalVal = TInputSignal.Microphone; // just to make the compiler happy          
            
            #region Channel 0 Parameters
            if (measurementsSupported)
                frontend.Settings.GetInput(TChannels.Ch1, out inputSignalVal, out inputEnumVal);
            setupParameters["Input"].Value = inputEnumVal;
            #endregion Channel 0 Parameters

            #region Channel 1 Parameters
            if (measurementsSupported)
                frontend.Settings.GetInput(TChannels.Ch2, out inputSignalVal, out inputEnumVal);
            // The second channel's key is the base key with the channel name appended, while the
            // first channel uses the bare key.
            setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value = inputEnumVal;
            #endregion Channel 1 Parameters
                        
            // Sensitivity is set on both channels whether or not measurements are supported.
            // Input, sound field and wind screen correction, by contrast, are read from the
            // frontend when it is available.
            setupParameters["Sensitivity"].ValueSingle = 0.05f;
            setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].ValueSingle = 0.05f;

            // Without frontend support, each channel's sound field falls back to FreeField.
            setupParameters["SoundField"].Value = measurementsSupported ? frontend.Settings.GetSoundField(TChannels.Ch1) : SoundField.FreeField;
            setupParameters["SoundField" + Model.ChannelName(TChannels.Ch2)].Value = measurementsSupported ? frontend.Settings.GetSoundField(TChannels.Ch2) : SoundField.FreeField;
            
            // Wind screen correction comes from the frontend or falls back to UA1650, and Enabled
            // is then cleared on both channels. Auto-detect is set On for both.
            setupParameters["WindScreenCorrection"].Value = measurementsSupported ? frontend.Settings.GetWindScreenCorrection(TChannels.Ch1) : WindScreenCorrection.UA1650;
            setupParameters["WindScreenCorrection"].Enabled = false;
            setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value = measurementsSupported ? frontend.Settings.GetWindScreenCorrection(TChannels.Ch2) : WindScreenCorrection.UA1650;
            setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
            
            setupParameters["WindScreenAutoDetect"].Value = WindScreenAutoDetect.On;
            setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value = WindScreenAutoDetect.On;
            
            // AUX output starts Off with input gain and DC level at zero, and Enabled is cleared
            // on both of those values.
            setupParameters["AuxOutput"].Value = AUXOutputType.Off;
            setupParameters["AuxOutputGainInput"].Value = 0f;
            setupParameters["AuxOutputGainInput"].Enabled = false;
            setupParameters["AuxDCOutputLevel"].Value = 0f;
            setupParameters["AuxDCOutputLevel"].Enabled = false;            

            // This virtual call runs last, after the AUX values are set. The override in this
            // class has an empty body, so the call changes nothing here.
            AdjustAuxoutputSetupParameters();
        }

        protected override void AdjustAuxoutputSetupParameters()
        {
        }

        protected override void AdjustSoundRecordingSetupParameters() {
            IParameter p = setupParameters["SoundRecordingMode"];
            ValueDomainListRecord vdlist = null;
            this.soundRecordingBlock.PostRecordingOffset = 1;
            // Entries are removed from index 9 down to index 2, highest first, so no removal
            // shifts an index that is still to be read, and entries 0 and 1 remain. List[9] needs
            // at least ten entries. If there are more than ten, the entries from index 10 on move
            // down to start at index 2.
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
            // Only the first entry whose value equals C, compared as int, is removed. The break
            // ends the loop right after the removal, so the shifted indices are never read. If no
            // entry is C, the list is unchanged.
            p = setupParameters["SoundRecordingFrequencyWeighting"];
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
        /// Each call appends the four handlers again, because += adds to an event, so a second call
        /// makes every handler run twice for one change.
        /// </summary>
        public void InitializeSLMSetupParameterEvents()
        {
            setupParameters["BroadBandFreqWeight"].AfterChange += this.BroadBandFreqWeightAfterChangeHandler;
            setupParameters["BroadBandFreqWeight"].BeforeChange += this.BroadBandFreqWeightBeforeChangeHandler;
            setupParameters["PeakFreqWeight"].AfterChange += this.PeakFreqWeightAfterChangeHandler;
            setupParameters["PeakFreqWeight"].BeforeChange += this.PeakFreqWeightBeforeChangeHandler;
        }
        /// <summary>
        /// Most of these parameters get a BeforeChange and an AfterChange handler. MeasurementFlow,
        /// AutoSave, NoOfMeasurements, TriggerLevel, MeasTime and the others that have only
        /// AfterChange can react only after their value has changed.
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

            // Device is a system parameter, so this handler follows a system-level change rather
            // than a setup change.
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

            // This handler is attached to an output parameter, unlike every other subscription
            // here, which is attached to a setup or system parameter.
            outputParameters["T20Status"].AfterChange += this.UpdatePersistentOverload_AfterChange;

            #endregion Setup Parameter Events            
        }
        protected void InitializeReverberationTimeSetupParameters()
        {
            // Defaults are written straight to Value in turn. Frequency limits are given as text,
            // while counts, times and levels are plain numbers.
            setupParameters["MeasurementFlow"].Value = MeasurementFlow.Manual;
            setupParameters["Excitation"].Value = Excitation.Impulsive;
            setupParameters["TriggerLevel"].Value = 80.0;
            setupParameters["CPBBandwidth"].Value = CpbBandwidth.ThirdOctaves;

            string localeDecimalPoint = systemParameters["DecimalPoint"].ValueString;

            // The CPB range and the wideband range below are set as display strings with units, so
            // they must match the text of the list entries.
            setupParameters["LowerFrequency"].Value = "100 Hz";
            setupParameters["HigherFrequency"].Value =  "3.15 kHz";
            
            setupParameters["MapBased"].Value = MapBased.off;
            setupParameters["MeasAllPos"].Value = MeasAllPos.off;
            // Positions per source starts at 1, and both the map-based and all-positions modes
            // start off.
            setupParameters["NoPosPerSource"].Value = 1;

            setupParameters["AutoSave"].Value = AutoSave.off;
            setupParameters["MeasTime"].Value = 3;
            setupParameters["NoOfMeasurements"].Value = 3;
            setupParameters["TriggerRepeat"].Value = TriggerRepeat.off;
            setupParameters["EnsembleAveraging"].Value = EnsembleAveraging.off;

            setupParameters["WBLowerFrequency"].Value = "400 Hz";   
            setupParameters["WBHigherFrequency"].Value = "1.25 kHz";

            setupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;
            setupParameters["SoundSampleFrequency"].Value = SoundSampleFrequency.SF48kHz;
            // A is the default weighting and is neither Z nor C, so neither remap in
            // AdjustParametersToNewBBFreqWeight nor the C removal in
            // AdjustSoundRecordingSetupParameters touches it.
            setupParameters["SoundRecordingFrequencyWeighting"].Value = FreqWeight.A;
            setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.Off;
            // Each channel's maximum peak recording level takes the value of the first entry in
            // that channel's own list, so the default follows whatever list is in place.
            setupParameters["MaxPeakRecordingLevel"].Value = setupParameters["MaxPeakRecordingLevel"].List[0].Value;
            setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.Ch2)].Value = 
                setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.Ch2)].List[0].Value;

            // The generator starts internal with pink noise, which is the setup the noise level
            // default below refers to.
            setupParameters["GeneratorType"].Value = GeneratorType.Internal;
            setupParameters["NoiseType"].Value = NoiseType.Pink;
            // Noise level defaults to -3, with the internal generator.
            setupParameters["NoiseLevel"].Value = -3f;

            setupParameters["EscapeTime"].Value = 3;

            setupParameters["BuildUpTime"].Value = 1;
        }
    }
}
