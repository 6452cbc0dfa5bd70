/*
 * Gates requests to start or stop sound recording, sets default values for the output and setup
 * parameters, trims the sound-recording choice lists, groups shared setup entries into
 * per-measurement collections, and subscribes change handlers to the setup, system and output
 * parameters. The methods share the setupParameters, outputParameters and systemParameters tables,
 * plus the measurementsSupported flag and the frontend settings. Defaults are written before any
 * handler is attached, so these assignments run without triggering the change handlers wired
 * later. InitializeBaseSetupParameters sets SoundField first and InitializeBASetupParameters
 * replaces it, so their call order decides which default wins.
 */
using System;
using System.Windows.Forms;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The BasicEnvModel measurementmachine logic class
    /// </summary>
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Method for validating SoundRecording invocation by other classes.
        /// </summary>
        /// <param name="callersMode">SoundRecording mode, as requested by the caller.</param>
        /// <param name="setSoundRecordingOn">If true, we activate the SoundRecording subsystem, otherwise we deactivate it.</param>
        /// <returns>The result of the sound recording block, or a time of DateTime.MinValue if nothing was done.</returns>
        public override PRIROLOR.Platform.Utility.DateTimeZone SoundRecording(SoundRecordingMode callersMode, bool setSoundRecordingOn)
        {
            // Sentinel result for every path that does nothing; callers can tell that no recording
            // action happened because its time is DateTime.MinValue.
            var nullDateTimeZone = new DateTimeZone(DateTime.MinValue);
            try
            {
                // Enter is paired with the Leave in the finally block, so the early return, the
                // exception and the normal return each pass through Leave exactly once after
                // Enter.
                this.Enter();
                // Returns the sentinel when recording is switched off, or when the state machine
                // is in none of Running, BuildUp, Escape or WaitForTrigger. The four state tests
                // use the non-short-circuit & on booleans, so all four comparisons run, but the
                // result equals that of &&. For example, CurrentState Stopped makes all four
                // inequalities true and returns the sentinel; CurrentState Running makes the first
                // one false, so the request continues if actualRecordingMode is not Off.
                if ((this.actualRecordingMode == SoundRecordingMode.Off) ||
                    ((stateMachine.CurrentState != Application.States.Running) &
                               (stateMachine.CurrentState != Application.States.BuildUp) & (stateMachine.CurrentState != Application.States.Escape) &
                     (stateMachine.CurrentState != Application.States.WaitForTrigger)))
                {
                    // This return comes before callersMode is checked, so an invalid caller mode
                    // yields the sentinel rather than an exception whenever recording is off or
                    // the machine is idle.
                    return nullDateTimeZone;
                }

                // Off, Count and Exclude are rejected as caller modes, but only once the state
                // gate above has passed; every other SoundRecordingMode value is passed through to
                // the recording block.
                if (callersMode == SoundRecordingMode.Off || callersMode == SoundRecordingMode.Count || callersMode == SoundRecordingMode.Exclude)
                {
                    // The exception propagates to the caller after the finally block has run
                    // Leave.
                    throw new InvalidOperationException("MeasurementMachineBA.SoundRecording: callersMode not valid.");
                }


                // The caller gets whatever time the recording block returns for this event; this
                // method adds no handling of its own to that value.
                return this.soundRecordingBlock.SetActiveEvent(callersMode, setSoundRecordingOn);
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>Initializes the parameters of the base setup parameter collection
        /// to tool specific default values; this must happen before reading the tool specific setup</summary>
        protected override void InitializeBaseSetupParameters()
        {
            // MeasState starts as Stopped and FeedBack as NoFunction, and both output parameters
            // are given AlwaysUpdate = true.
            this.outputParameters["MeasState"].Value = Application.States.Stopped;
            this.outputParameters["MeasState"].AlwaysUpdate = true;
            this.outputParameters["FeedBack"].Value = Application.FeedBack.NoFunction;
            this.outputParameters["FeedBack"].AlwaysUpdate = true;

            // Only the InputEnum out value is kept; the TInputSignal returned alongside it is
            // discarded.
            TInputSignal tmpSignal;
            // Both inputs start as Unknown and keep that value when measurements are not
            // supported, because the frontend is then never queried.
            InputEnum Input1 = InputEnum.Unknown;
            InputEnum Input2 = InputEnum.Unknown;
            // Every frontend read in this method sits behind measurementsSupported, so on an
            // unsupported setup the frontend settings are not touched and fixed fallbacks are
            // stored instead.
            if (this.measurementsSupported)
            {
                this.frontend.Settings.GetInput(TChannels.Ch1, out tmpSignal, out Input1);
            }
            this.setupParameters["Input"].Value = Input1;

            if (this.measurementsSupported)
            {
                this.frontend.Settings.GetInput(TChannels.Ch2, out tmpSignal, out Input2);
            }
            // Channel 2 keys are built by appending Model.ChannelName(TChannels.Ch2) to the bare
            // channel 1 key. Any parameter added for both channels must follow this naming or the
            // lookup will not find it.
            this.setupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value = Input2;
            // Both channels get the same sensitivity default of 0.05, written through ValueSingle
            // as a float.
            this.setupParameters["Sensitivity"].ValueSingle = 0.05f;
            this.setupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].ValueSingle = 0.05f;
            // Uses the frontend's current sound field when it can be read, otherwise FreeField;
            // the same value goes to both channels.
            this.setupParameters["SoundField"].Value = this.measurementsSupported ? this.frontend.Settings.SoundField : PRIROLOR.BasicEnv.Application.SoundField.FreeField;
            this.setupParameters["SoundField" + Model.ChannelName(TChannels.Ch2)].Value = this.measurementsSupported ? this.frontend.Settings.SoundField : PRIROLOR.BasicEnv.Application.SoundField.FreeField;
            this.setupParameters["WindScreenCorrection"].Value = this.measurementsSupported ? this.frontend.Settings.WindScreenCorrection : PRIROLOR.BasicEnv.Application.WindScreenCorrection.NoCorrection;
            // WindScreenCorrection gets a value but is disabled on both channels. AutoDetect is
            // forced to Off below regardless of hardware support.
            this.setupParameters["WindScreenCorrection"].Enabled = false;
            this.setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Value = this.measurementsSupported ? this.frontend.Settings.WindScreenCorrection : PRIROLOR.BasicEnv.Application.WindScreenCorrection.NoCorrection;
            this.setupParameters["WindScreenCorrection" + Model.ChannelName(TChannels.Ch2)].Enabled = false;
            this.setupParameters["WindScreenAutoDetect"].Value = PRIROLOR.BasicEnv.Application.WindScreenAutoDetect.Off;
            this.setupParameters["WindScreenAutoDetect" + Model.ChannelName(TChannels.Ch2)].Value = PRIROLOR.BasicEnv.Application.WindScreenAutoDetect.Off;
            // Measurements stop by preset, with PresetTimespan made enabled and active at 10
            // seconds so that the preset stop mode has a duration to use.
            this.setupParameters["StopMode"].Value = StopMode.Preset;
            this.setupParameters["PresetTimespan"].Enabled = true;
            this.setupParameters["PresetTimespan"].Active = true;
            this.setupParameters["PresetTimespan"].ValueTimeSpan = TimeSpan.FromSeconds(10);
            // Auxiliary output starts Off with AlwaysUpdate set; its gain and DC level are zeroed
            // and disabled so they cannot be edited while the output is off.
            this.setupParameters["AuxOutput"].Value = AUXOutputType.Off;
            this.setupParameters["AuxOutput"].AlwaysUpdate = true;
            this.setupParameters["AuxOutputGainInput"].Value = 0f;
            this.setupParameters["AuxOutputGainInput"].Enabled = false;
            this.setupParameters["AuxDCOutputLevel"].Value = 0f;
            this.setupParameters["AuxDCOutputLevel"].Enabled = false;

            // Hook for subclass tailoring of the aux parameters. In this class the override is
            // empty, so the aux defaults above remain exactly as set.
            AdjustAuxoutputSetupParameters();
        }

        /// <summary> 
        /// AdjustAuxoutputSetupParameters called at the moment is empty. 
        /// </summary>
        protected override void AdjustAuxoutputSetupParameters()
        {
            // BA has no Type specific setup for the parameters
        }

        /// <summary>Type specific adjustments to the setup that calls the baseclass
        /// first, then tailors the setup range to this type</summary>
        protected override void AdjustSoundRecordingSetupParameters()
        {
            // The SoundRecordingMode choice list is edited in place, so every later reader of this
            // parameter sees only the entries left here.
            IParameter soundRecordingModeSetup = this.setupParameters["SoundRecordingMode"];
            ValueDomainListRecord setupItem = null;
            // PostRecordingOffset on the recording block is set to 1 before the choice lists are
            // trimmed.
            soundRecordingBlock.PostRecordingOffset = 1;

            // remove items that are not relevant
            setupItem = soundRecordingModeSetup.List[9]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[8]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[7]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[6]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[5]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[4]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[3]; soundRecordingModeSetup.List.Remove(setupItem);
            setupItem = soundRecordingModeSetup.List[2]; soundRecordingModeSetup.List.Remove(setupItem);

            // The frequency-weighting choice list for sound recording is also edited in place.
            IParameter soundRecordingFrequencyWeightingSetup = this.setupParameters["SoundRecordingFrequencyWeighting"];
            // Scans for the first entry whose value is FreqWeight.Z and removes it. The break
            // right after the removal means the loop never keeps indexing a list that has just
            // shrunk. Only one Z entry is removed, and if none exists the list is left unchanged.
            for (int i = 0; i < soundRecordingFrequencyWeightingSetup.List.Count; i++)
            {
                if ((FreqWeight)soundRecordingFrequencyWeightingSetup.List[i].Value == FreqWeight.Z)
                {
                    setupItem = soundRecordingFrequencyWeightingSetup.List[i];
                    soundRecordingFrequencyWeightingSetup.List.Remove(setupItem);
                    break;
                }
            }
        }

        /// <summary>Initializes the parameters of the BA tool setup parameter collection to BA specific default values.</summary>
        protected void InitializeBASetupParameters()
        {
            // BA defaults: diffuse field replaces whatever SoundField value the base
            // initialization stored for channel 1. Broadband weighting is AC and peak weighting is
            // C.
            this.setupParameters["SoundField"].Value = SoundField.DifuseField;
            this.setupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.AC;
            this.setupParameters["PeakFreqWeight"].Value = FreqWeight.C;
            this.setupParameters["ExtendedLowFrequency"].ValueBoolean = false;
            // The frequency limits are stored as display strings rather than numbers, so "100 Hz"
            // and "3.15 kHz" must match the text of entries in the parameters' own value lists.
            this.setupParameters["LowerFrequency"].Value = "100 Hz";
            this.setupParameters["HigherFrequency"].Value = "3.15 kHz";
            // Interrupted noise excitation with pink noise for both the reverberation generator
            // (NoiseType) and the level generator (NoiseTypeBAL), and sound-recording gain control
            // off.
            this.setupParameters["Excitation"].Value = Excitation.InterruptedNoise;
            this.setupParameters["NoiseType"].Value = NoiseType.Pink;
            this.setupParameters["NoiseTypeBAL"].Value = NoiseType.Pink;
            this.setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.Off;

            #region Fill ParameterCollections

            // Each collection is created anew, which replaces any earlier one on each call. The
            // same setupParameters entries are added to several collections, so T2, L1, L2 and B2
            // refer to shared parameter objects rather than separate settings.
            this.T2Parameters = new ParameterCollection();
            // T2 gathers the reverberation-side entries: planned measurement, excitation, and the
            // generator, level, noise type and equalization parameters without the BAL suffix.
            this.T2Parameters.Add(this.setupParameters["ReverbPlannedMeas"]);
            this.T2Parameters.Add(this.setupParameters["Excitation"]);
            this.T2Parameters.Add(this.setupParameters["GeneratorType"]);
            this.T2Parameters.Add(this.setupParameters["NoiseLevel"]);
            this.T2Parameters.Add(this.setupParameters["NoiseType"]);
            this.T2Parameters.Add(this.setupParameters["SoundSourceEqualizationType"]);

            // L1 and L2 gather the BAL-suffixed generator entries plus LevelPlannedMeas. Only L1
            // also receives Apply6dBRule.
            this.L1Parameters = new ParameterCollection();
            this.L1Parameters.Add(this.setupParameters["LevelPlannedMeas"]);
            this.L1Parameters.Add(this.setupParameters["GeneratorTypeBAL"]);
            this.L1Parameters.Add(this.setupParameters["NoiseLevelBAL"]);
            this.L1Parameters.Add(this.setupParameters["NoiseTypeBAL"]);
            this.L1Parameters.Add(this.setupParameters["SoundSourceEqualizationTypeBAL"]);
            this.L1Parameters.Add(this.setupParameters["Apply6dBRule"]);

            this.L2Parameters = new ParameterCollection();
            this.L2Parameters.Add(this.setupParameters["LevelPlannedMeas"]);
            this.L2Parameters.Add(this.setupParameters["GeneratorTypeBAL"]);
            this.L2Parameters.Add(this.setupParameters["NoiseLevelBAL"]);
            this.L2Parameters.Add(this.setupParameters["NoiseTypeBAL"]);
            this.L2Parameters.Add(this.setupParameters["SoundSourceEqualizationTypeBAL"]);

            // B2 starts empty and receives only the four common band entries added below.
            this.B2Parameters = new ParameterCollection();

            // The common entries (standard, bandwidth and both frequency limits) are appended
            // after the specific ones, so they sit at the end of each collection. L1 alone also
            // gets BATask, placed between BAStandard and CPBBandwidth.
            this.T2Parameters.Add(this.setupParameters["BAStandard"]);
            this.T2Parameters.Add(this.setupParameters["CPBBandwidth"]);
            this.T2Parameters.Add(this.setupParameters["LowerFrequency"]);
            this.T2Parameters.Add(this.setupParameters["HigherFrequency"]);

            this.L1Parameters.Add(this.setupParameters["BAStandard"]);
            this.L1Parameters.Add(this.setupParameters["BATask"]);
            this.L1Parameters.Add(this.setupParameters["CPBBandwidth"]);
            this.L1Parameters.Add(this.setupParameters["LowerFrequency"]);
            this.L1Parameters.Add(this.setupParameters["HigherFrequency"]);

            this.L2Parameters.Add(this.setupParameters["BAStandard"]);
            this.L2Parameters.Add(this.setupParameters["CPBBandwidth"]);
            this.L2Parameters.Add(this.setupParameters["LowerFrequency"]);
            this.L2Parameters.Add(this.setupParameters["HigherFrequency"]);

            this.B2Parameters.Add(this.setupParameters["BAStandard"]);
            this.B2Parameters.Add(this.setupParameters["CPBBandwidth"]);
            this.B2Parameters.Add(this.setupParameters["LowerFrequency"]);
            this.B2Parameters.Add(this.setupParameters["HigherFrequency"]);
            #endregion
        }

        /// <summary> 
        /// Intialize the attached events to parameters. 
        /// </summary>
        protected virtual void InitializeBASetupParameterEvents()
        {
            // L1Input
            IParameter L1InputSetupParameter = this.setupParameters["L1Input"];
            // Each parameter gets a BeforeChange handler and an AfterChange handler. Subscribing
            // with += adds a delegate, so calling this method a second time would attach every
            // handler again and each would then run twice per change.
            L1InputSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(L1InputBeforeChangeHandler);
            L1InputSetupParameter.AfterChange += new ParameterEventHandler(this.L1InputAfterChange);

            // L2Input
            IParameter L2InputSetupParameter = this.setupParameters["L2Input"];
            L2InputSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(L2InputBeforeChangeHandler);
            L2InputSetupParameter.AfterChange += new ParameterEventHandler(this.L2InputAfterChange);

            // T2Input
            IParameter T2InputSetupParameter = this.setupParameters["T2Input"];
            T2InputSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(T2InputBeforeChangeHandler);
            T2InputSetupParameter.AfterChange += new ParameterEventHandler(this.T2InputAfterChange);

            // B2Input
            IParameter B2InputSetupParameter = this.setupParameters["B2Input"];
            B2InputSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(B2InputBeforeChangeHandler);
            B2InputSetupParameter.AfterChange += new ParameterEventHandler(this.B2InputAfterChange);

            // BAStandard
            IParameter BAStandardSetupParameter = this.setupParameters["BAStandard"];
            // BAStandard and BATask share both handlers, so a change to either one runs the same
            // before and after logic.
            BAStandardSetupParameter.AfterChange += new ParameterEventHandler(this.BAStandardTask_AfterChange);
            BAStandardSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(BAStandardTask_BeforeChangeHandler);

            // BATask
            IParameter BATaskSetupParameter = this.setupParameters["BATask"];
            BATaskSetupParameter.AfterChange += new ParameterEventHandler(this.BAStandardTask_AfterChange);
            BATaskSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(BAStandardTask_BeforeChangeHandler);

            // CPBBandwidth
            IParameter CPBBandwidthSetupParameter = this.setupParameters["CPBBandwidth"];
            // CPBBandwidth and both frequency limits each have their own handler pair, while the
            // T2, L1, L2 and B2 collections share these parameter objects.
            CPBBandwidthSetupParameter.AfterChange += new ParameterEventHandler(this.CpbBandwidthAfterChangeHandler);
            CPBBandwidthSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.CpbBandwidthBeforeChangeHandler);

            // LowerFrequency
            IParameter LowerFrequencySetupParameter = this.setupParameters["LowerFrequency"];
            LowerFrequencySetupParameter.AfterChange += new ParameterEventHandler(this.LowerFrequencyAfterChangeHandler);
            LowerFrequencySetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.LowerFrequencyBeforeChangeHandler);

            // HigherFrequency
            IParameter HigherFrequencySetupParameter = this.setupParameters["HigherFrequency"];
            HigherFrequencySetupParameter.AfterChange += new ParameterEventHandler(this.HigherFrequencyAfterChangeHandler);
            HigherFrequencySetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.HigherFrequencyBeforeChangeHandler);

            // LevelPlannedMeas 
            IParameter levelPlannedMeasParameter = this.setupParameters["LevelPlannedMeas"];
            // Level planning has its own handler pair; reverberation planning is wired to a
            // separate pair further down.
            levelPlannedMeasParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.LevelPlannedBeforeChangeHandler);
            levelPlannedMeasParameter.AfterChange += new ParameterEventHandler(this.LevelPlannedAfterChange);

            // NoOfLevelSources 
            IParameter noOfLevelPositionsParameter = this.setupParameters["NoOfLevelSources"];
            // The level source count and the L1 and L2 per-source counts, and further down the
            // reverberation source and T2 per-source counts, all use one shared pair of
            // NoOfPositions handlers.
            noOfLevelPositionsParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoOfPositionsBeforeChangeHandler);
            noOfLevelPositionsParameter.AfterChange += new ParameterEventHandler(this.NoOfPositions_AfterChange);


            // NoOfLevelPositions 
            IParameter NoOfL1PerSourceParameter = this.setupParameters["NoOfL1PerSource"];
            NoOfL1PerSourceParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoOfPositionsBeforeChangeHandler);
            NoOfL1PerSourceParameter.AfterChange += new ParameterEventHandler(this.NoOfPositions_AfterChange);

            // NoOfLevelPositions
            IParameter NoOfL2PerSourceParameter = this.setupParameters["NoOfL2PerSource"];
            NoOfL2PerSourceParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoOfPositionsBeforeChangeHandler);
            NoOfL2PerSourceParameter.AfterChange += new ParameterEventHandler(this.NoOfPositions_AfterChange);

            // MeasurementFlow
            IParameter MeasurementFlow = this.setupParameters["LevelMeasFlow"];
            // LevelMeasFlow and ReverbMeasFlow both use MeasurementFlow_AfterChange, and neither
            // has a BeforeChange handler.
            MeasurementFlow.AfterChange += new ParameterEventHandler(this.MeasurementFlow_AfterChange);

            // PresetTimespan:
            IParameter PresetTimespanSetupParameter = this.setupParameters["PresetTimespan"];
            PresetTimespanSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.PresetTimespanBeforeChangeHandler);
            PresetTimespanSetupParameter.AfterChange += new ParameterEventHandler(this.PresetTimespanAfterChangeHandler);

            // level autosave parameter
            IParameter levelAutoSaveSetupParameter = this.setupParameters["LevelAutoSave"];
            // LevelAutoSave and ReverbAutoSave both use AutoSave_AfterChange.
            levelAutoSaveSetupParameter.AfterChange += new ParameterEventHandler(this.AutoSave_AfterChange);

            // LevelMeasurementMode
            IParameter levelMeasModeSetupParameter = this.setupParameters["LevelMeasurementMode"];
            // Level mode and level serial indexes only have AfterChange handlers, matching the
            // reverberation mode and index parameters wired later.
            levelMeasModeSetupParameter.AfterChange += new ParameterEventHandler(this.LevelMeasMode_AfterChangeHandler);

            // LevelSerialMeasurementIndexes
            IParameter levelSerialMeasIndexesSetupParameter = this.setupParameters["LevelSerialMeasurementIndexes"];
            levelSerialMeasIndexesSetupParameter.AfterChange += new ParameterEventHandler(this.LevelSerialMeasIndexes_AfterChangeHandler);

            // GeneratorTypeBAL
            IParameter GenType1SetupParameter = this.setupParameters["GeneratorTypeBAL"];
            // GeneratorTypeBAL has its own handler pair, separate from GeneratorType.
            GenType1SetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.GeneratorTypeBAL_BeforeChangeHandler);
            GenType1SetupParameter.AfterChange += new ParameterEventHandler(this.GeneratorTypeBAL_AfterChangeHandler);

            // NoiseTypeBA
            IParameter NoiseTypeSetupParameter = this.setupParameters["NoiseTypeBAL"];
            // NoiseTypeBAL, NoiseLevelBAL, EscapeTimeBAL, BuildUpTimeBAL and
            // SoundSourceEqualizationTypeBAL use the same handler methods as their counterparts
            // without the suffix, which are wired further down.
            NoiseTypeSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoiseTypeBeforeChangeHandler);
            NoiseTypeSetupParameter.AfterChange += new ParameterEventHandler(this.NoiseTypeAfterChangeHandler);

            // NoiseLevelBA
            IParameter NoiseLevelSetupParameter = this.setupParameters["NoiseLevelBAL"];
            NoiseLevelSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoiseLevelBeforeChangeHandler);
            NoiseLevelSetupParameter.AfterChange += new ParameterEventHandler(this.NoiseLevelAfterChangeHandler);

            // EscapeTimeBA
            IParameter EscapeTimeSetupParameter = this.setupParameters["EscapeTimeBAL"];
            EscapeTimeSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.EscapeTimeBeforeChangeHandler);
            EscapeTimeSetupParameter.AfterChange += new ParameterEventHandler(this.EscapeTimeAfterChangeHandler);

            // BuildUpTimeBA
            IParameter BuildUpTimeSetupParameter = this.setupParameters["BuildUpTimeBAL"];
            BuildUpTimeSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.BuildUpTimeBeforeChangeHandler);
            BuildUpTimeSetupParameter.AfterChange += new ParameterEventHandler(this.BuildUpTimeAfterChangeHandler);

            // SoundSourceEqualizationTypeBA
            IParameter SoundSourceEqualizationTypeSetupParameter = this.setupParameters["SoundSourceEqualizationTypeBAL"];
            SoundSourceEqualizationTypeSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.SoundSourceEqualizationTypeBeforeChangeHandler);
            SoundSourceEqualizationTypeSetupParameter.AfterChange += new ParameterEventHandler(this.SoundSourceEqualizationTypeAfterChangeHandler);

            // ReverbPlannedMeas 
            IParameter ReverbPlannedMeasParameter = this.setupParameters["ReverbPlannedMeas"];
            // Reverberation planning gets its own handler pair, in the same pattern as
            // LevelPlannedMeas.
            ReverbPlannedMeasParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.ReverbPlannedBeforeChangeHandler);
            ReverbPlannedMeasParameter.AfterChange += new ParameterEventHandler(this.ReverbPlannedAfterChange);

            // NoOfReverbSources 
            IParameter noOfReverbSourcesParameter = this.setupParameters["NoOfReverbSources"];
            noOfReverbSourcesParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoOfPositionsBeforeChangeHandler);
            noOfReverbSourcesParameter.AfterChange += new ParameterEventHandler(this.NoOfPositions_AfterChange);

            // NoOfReverbPositions 
            IParameter NoOfT2PerSourceParameter = this.setupParameters["NoOfT2PerSource"];
            NoOfT2PerSourceParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoOfPositionsBeforeChangeHandler);
            NoOfT2PerSourceParameter.AfterChange += new ParameterEventHandler(this.NoOfPositions_AfterChange);

            // MeasurementFlow
            IParameter MeasurementFlowSetupParameter = this.setupParameters["ReverbMeasFlow"];
            MeasurementFlowSetupParameter.AfterChange += new ParameterEventHandler(this.MeasurementFlow_AfterChange);

            // reverb autosave parameter
            IParameter reverbAutoSaveSetupParameter = this.setupParameters["ReverbAutoSave"];
            reverbAutoSaveSetupParameter.AfterChange += new ParameterEventHandler(this.AutoSave_AfterChange);

            // MaxDecayTime
            IParameter MaxDecayTimeParameter = this.setupParameters["MaxDecayTime"];
            // MaxDecayTime, TriggerLevel and TriggerRepeat only get AfterChange handlers.
            MaxDecayTimeParameter.AfterChange += new ParameterEventHandler(this.MaxDecayTime_AfterChange);

            // Excitation
            IParameter ExcitationParameter = this.setupParameters["Excitation"];
            // Excitation and NoOfDecays each have a dedicated handler pair.
            ExcitationParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.ExcitationBeforeChangeHandler);
            ExcitationParameter.AfterChange += new ParameterEventHandler(this.Excitation_AfterChange);

            // NumberOfDecays
            IParameter NoOfDecaysParameter = this.setupParameters["NoOfDecays"];
            NoOfDecaysParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoOfDecays_BeforeChangeHandler);
            NoOfDecaysParameter.AfterChange += new ParameterEventHandler(this.NoOfDecays_AfterChange);

            // TriggerLevel
            IParameter TriggerLevelParameter = this.setupParameters["TriggerLevel"];
            TriggerLevelParameter.AfterChange += new ParameterEventHandler(this.TriggerLevel_AfterChange);

            // TriggerRepeat
            IParameter TriggerRepeatParameter = this.setupParameters["TriggerRepeat"];
            TriggerRepeatParameter.AfterChange += new ParameterEventHandler(this.TriggerRepeat_AfterChange);

            // ReverbMeasurementMode
            IParameter reverbMeasModeSetupParameter = this.setupParameters["ReverbMeasurementMode"];
            reverbMeasModeSetupParameter.AfterChange += new ParameterEventHandler(this.ReverbMeasModeAfterChangeHandler);

            // ReverbSerialMeasurementIndexes
            IParameter reverbSerialMeasIndexesSetupParameter = this.setupParameters["ReverbSerialMeasurementIndexes"];
            reverbSerialMeasIndexesSetupParameter.AfterChange += new ParameterEventHandler(this.ReverbSerialMeasIndexes_AfterChangeHandler);

            // GeneratorType
            IParameter GenTypeSetupParameter = this.setupParameters["GeneratorType"];
            // GeneratorType has its own pair. The noise, timing and equalization parameters that
            // follow reuse the handler methods already attached to their BAL counterparts.
            GenTypeSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.GeneratorTypeBeforeChangeHandler);
            GenTypeSetupParameter.AfterChange += new ParameterEventHandler(this.GeneratorTypeAfterChangeHandler);

            // NoiseType
            IParameter NoiseTypesetupParameter = this.setupParameters["NoiseType"];
            NoiseTypesetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoiseTypeBeforeChangeHandler);
            NoiseTypesetupParameter.AfterChange += new ParameterEventHandler(this.NoiseTypeAfterChangeHandler);

            // NoiseLevel
            IParameter NoiseLevelsetupParameter = this.setupParameters["NoiseLevel"];
            NoiseLevelsetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.NoiseLevelBeforeChangeHandler);
            NoiseLevelsetupParameter.AfterChange += new ParameterEventHandler(this.NoiseLevelAfterChangeHandler);

            // EscapeTime
            IParameter EscapeTimesetupParameter = this.setupParameters["EscapeTime"];
            EscapeTimesetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.EscapeTimeBeforeChangeHandler);
            EscapeTimesetupParameter.AfterChange += new ParameterEventHandler(this.EscapeTimeAfterChangeHandler);

            // BuildUpTime
            IParameter BuildUpTimesetupParameter = this.setupParameters["BuildUpTime"];
            BuildUpTimesetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.BuildUpTimeBeforeChangeHandler);
            BuildUpTimesetupParameter.AfterChange += new ParameterEventHandler(this.BuildUpTimeAfterChangeHandler);

            // SoundSourceEqualizationType1
            IParameter SoundSourceEqualizationType1setupParameter = this.setupParameters["SoundSourceEqualizationType"];
            SoundSourceEqualizationType1setupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.SoundSourceEqualizationTypeBeforeChangeHandler);
            SoundSourceEqualizationType1setupParameter.AfterChange += new ParameterEventHandler(this.SoundSourceEqualizationTypeAfterChangeHandler);

            // ReferenceCurveIncrementParameter 
            IParameter ReferenceCurveIncrementParameter = this.setupParameters["ReferenceCurveIncrement"];
            // ReferenceCurveIncrement and EnsembleAveraging each get their own handler pair.
            ReferenceCurveIncrementParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.ReferenceCurveIncrementBeforeChangeHandler);
            ReferenceCurveIncrementParameter.AfterChange += new ParameterEventHandler(this.ReferenceCurveIncrementAfterChangeHandler);

            // EnsembleAveraging
            IParameter EnsembleAveragingParameter = this.setupParameters["EnsembleAveraging"];
            EnsembleAveragingParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.EnsembleAveragingBeforeChangeHandler);
            EnsembleAveragingParameter.AfterChange += new ParameterEventHandler(this.EnsembleAveragingAfterChangeHandler);

            // Calculation Parameters
            IParameter partitionAreaParameter = this.setupParameters["PartitionArea"];
            // Partition area, receiving and source room volumes, T0 and CalculateUsing all use
            // RecalculationNeeded_AfterChange. The two floor areas instead use
            // SaveNonCritical_AfterChange.
            partitionAreaParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter receivingRoomVolumeParameter = this.setupParameters["ReceivingRoomVolume"];
            receivingRoomVolumeParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter ReceivingRoomFloorAreaParameter = this.setupParameters["ReceivingRoomFloorArea"];
            ReceivingRoomFloorAreaParameter.AfterChange += new ParameterEventHandler(this.SaveNonCritical_AfterChange);

            IParameter SourceRoomVolumeParameter = this.setupParameters["SourceRoomVolume"];
            SourceRoomVolumeParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter SourceRoomFloorAreaParameter = this.setupParameters["SourceRoomFloorArea"];
            SourceRoomFloorAreaParameter.AfterChange += new ParameterEventHandler(this.SaveNonCritical_AfterChange);

            IParameter T0Parameter = this.setupParameters["T0"];
            T0Parameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter CalculateUsingParameter = this.setupParameters["CalculateUsing"];
            CalculateUsingParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            //correct for background noise
            IParameter correctForBGNoiseParameter = this.setupParameters["CorrectForBackgroundNoise"];
            // Background-noise correction has a dedicated AfterChange handler, separate from the
            // recalculation group.
            correctForBGNoiseParameter.AfterChange += new ParameterEventHandler(this.CorrectForBackgroundNoise_AfterChange);

            // Apply6dBRule
            IParameter Apply6dBRuleSetupParameter = this.setupParameters["Apply6dBRule"];
            // Apply6dBRule has a BeforeChange and an AfterChange handler, while the
            // standard-deviation check and RubberHammer only get AfterChange handlers.
            Apply6dBRuleSetupParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.Apply6dBRuleBeforeChange);
            Apply6dBRuleSetupParameter.AfterChange += new ParameterEventHandler(this.Apply6dBRule_AfterChange);

            //ApplyStandardDeviationCheck
            IParameter ApplyStandardDeviationCheckParameter = this.setupParameters["ApplyStandardDeviationCheck"];

            ApplyStandardDeviationCheckParameter.AfterChange += new ParameterEventHandler(this.ApplyStandardDeviationCheck_AfterChange);

            //RubberHammer
            IParameter RubberHammeParameter = this.setupParameters["RubberHammer"];
            RubberHammeParameter.AfterChange += new ParameterEventHandler(this.RubberHammer_AfterChange);

            //FLOOR Coverings
            IParameter FloorParameter = this.setupParameters["Floor"];
            // The floor covering entries Floor, Cr, CL, TrafficType, CorrOILR and CorrOITL all
            // join the recalculation group.
            FloorParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter CrParameter = this.setupParameters["Cr"];
            CrParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter ClParameter = this.setupParameters["CL"];
            ClParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter TrafficTypeParameter = this.setupParameters["TrafficType"];
            TrafficTypeParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter CorrOILRParameter = this.setupParameters["CorrOILR"];
            CorrOILRParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            IParameter CorrOITLParameter = this.setupParameters["CorrOITL"];
            CorrOITLParameter.AfterChange += new ParameterEventHandler(this.RecalculationNeeded_AfterChange);

            // BAFunction, BroadBandFreqWeight and PeakFreqWeight each have their own handler pair.
            IParameter BAFunctionParameter = this.setupParameters["BAFunction"];
            BAFunctionParameter.AfterChange += new ParameterEventHandler(this.BAFunctionAfterChange);
            BAFunctionParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.BAFunction_BeforeChangeHandler);

            IParameter BroadBandFreqWeightParameter = this.setupParameters["BroadBandFreqWeight"];
            BroadBandFreqWeightParameter.AfterChange += new ParameterEventHandler(this.BroadBandFreqWeightAfterChangeHandler);
            BroadBandFreqWeightParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.BroadBandFreqWeightBeforeChangeHandler);

            IParameter PeakFreqWeightParameter = this.setupParameters["PeakFreqWeight"];
            PeakFreqWeightParameter.AfterChange += new ParameterEventHandler(this.PeakFreqWeightAfterChangeHandler);
            PeakFreqWeightParameter.BeforeChange += new ParameterBeforeChangeEventHandler(this.PeakFreqWeightBeforeChangeHandler);


            // Device
            IParameter DeviceNameParameter = this.systemParameters["Device"];
            DeviceNameParameter.AfterChange += new ParameterEventHandler(this.DeviceNameAfterChangeHandler);

            // SelectedReductionRatingParameter 
            this.setupParameters["SelectedReductionRatingParameterVP1"].AfterChange += new ParameterEventHandler(this.SelectedReductionRatingParameter_AfterChange);
            this.setupParameters["SelectedReductionRatingParameterVP2"].AfterChange += new ParameterEventHandler(this.SelectedReductionRatingParameter_AfterChange);
            this.setupParameters["SelectedReductionRatingParameterVP3"].AfterChange += new ParameterEventHandler(this.SelectedReductionRatingParameter_AfterChange);

            // The selected reduction parameter and the selected reference-curve spectrum each have
            // their own AfterChange handler.
            IParameter m_SelectedReductionParameter = this.setupParameters["SelectedReductionParameter"];
            m_SelectedReductionParameter.AfterChange += new ParameterEventHandler(this.SelectedReductionParameter_AfterChange);

            IParameter m_SelectedRefCurveReductionSpectrum = this.setupParameters["SelectedRefCurveReductionSpectrum"];
            m_SelectedRefCurveReductionSpectrum.AfterChange += new ParameterEventHandler(this.SelectedRefCurveReductionSpectrum_AfterChange);

            // ManualData
            IParameter manualData = this.setupParameters["ManualData"];
            // ManualData only gets an AfterChange handler, UpdateManualData_AfterChange.
            manualData.AfterChange += new ParameterEventHandler(this.UpdateManualData_AfterChange);

            // calc overview param save
            IParameter overviewSelParam = this.setupParameters["SelectedOverviewParameter"];
            // The overview and dual-channel RT selections use SaveNonCritical_AfterChange, the
            // same handler as the floor areas.
            overviewSelParam.AfterChange += new ParameterEventHandler(this.SaveNonCritical_AfterChange);

            // calc overview param save
            IParameter RTSelParam = this.setupParameters["SelectedRTDualChParameter"];
            RTSelParam.AfterChange += new ParameterEventHandler(this.SaveNonCritical_AfterChange);

            // Output Parameter events
            IParameter LeqStatusParameter = this.outputParameters["LeqStatus"];
            LeqStatusParameter.AfterChange += new ParameterEventHandler(this.UpdatePersistentOverload_AfterChange);

            IParameter T20StatusParameter = this.outputParameters["T20Status"];
            T20StatusParameter.AfterChange += new ParameterEventHandler(this.UpdatePersistentOverload_AfterChange);
        }

        /// <summary> 
        /// Intialize the events attached to the parameters. 
        /// </summary>
        protected override void InitializeTriggerInputSetupParameterEvents()
        {

        }

        /// <summary> 
        /// Initialize the parameters that are present in the tab. 
        /// </summary>
        protected override void InitializeTriggerInputSetupParameters()
        {

        }
    }
}
