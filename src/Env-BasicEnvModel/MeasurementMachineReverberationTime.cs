/*
 * Holds the setup-parameter change handlers of a reverberation-time measurement machine, plus its
 * constructors and the code that keeps the working project's "T2" sources and receivers consistent
 * with the map settings. Most handlers follow one pattern. On a Value or Defaulted change, the new
 * setting goes to the frontend and the decay object, but only when measurementsSupported is true.
 * Dependent parameters are then enabled or disabled, and the handler finishes with
 * ActionsAfterChange followed by SetupParameterChanged or SetupParameterNotCriticalChanged. A
 * LocalName change only raises the changed flag. RelationData loads a stored relation's saved
 * parameters, or marks them Undefined.
 */
using System;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Storage;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;



namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineReverberationTime : MeasurementMachineBase, IMeasurementMachine
    {
		#region Constants
		private const int MinAvailableSpace = 512000;
        private const int MinAvailableSpaceWithSound = 2000000;
        #endregion

		#region Fields
		protected ReverberationTimeDisplayBuffer reverberationTimeDisplayBuffer;
		/// <summary>
		/// Given the DSP bandwidth by SetDspCpbBandwidth. While it is null, a bandwidth change is
		/// not forwarded to it.
		/// </summary>
		protected RTFastDisplayBuffer fastDisplayBuffer;
		protected RTStateFunctionBlock rtStateFunctionBlock;
		/// <summary>
		/// Decay engine that the handlers fill with trigger level, maximum decay time, automatic
		/// mode, excitation method and ensemble count. Every write is guarded by
		/// measurementsSupported, so without measurement support it is never touched here.
		/// </summary>
		protected ReverberationDecay reverberationDecay;
		protected BroadBandFreqWeight oldBroadBandFreqWeightParameter;
		protected TOnOff oldStopModeParameter;
		protected float oldSensitivityParameter;
		protected THpfFrequency oldHighPassFilter;
        protected MicrophoneType oldMicrophoneType;
		protected AccelerometerType oldAccelerometerType;
		protected SoundRecordingMode oldSoundRecordingMode;
        protected bool stopCalibrationInProgress;
        protected bool startCalibrationInProgress;
        /// <summary>
        /// Created by the constructors, with its MeasurementControl transitions routed to
        /// UpdateState. The protected constructor leaves it null when measurementsSupported is
        /// false.
        /// </summary>
        protected RTMeasurementStateMachine stateMachine;
		private IPersistentDataFunctionProject changedFromProject;
        /// <summary>
        /// The outer array has two slots, and both inner arrays start as null.
        /// </summary>
        private int[][] serialSpectrumStatus = new int[2][];
        protected EnsembleAveraging ensembleAveraging;
        protected int buildUpTime;
		/// <summary>
		/// CpbBandwidthAfterChangeHandler clears this flag for the length of its
		/// AdjustFrequencyRange call and then restores the caller's value.
		/// </summary>
		internal bool ignoreFrequencyValueChanges;
        private short bkIndexToMeasureSerially;
        private int serialFrequencyBandIndex;
        private int[] edtStatusSerial;
        private int[] t20StatusSerial;
        private int[] t30StatusSerial;
        protected CpbBandwidth currentBandwidth;
        protected short currentLowerIndex;
        protected short currentUpperIndex;
        #endregion

        #region Constructor
		/// <summary>
		/// Public entry point. It always passes true for measurement support to the base class, so
		/// a state machine is always built and wired.
		/// </summary>
		public MeasurementMachineReverberationTime(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters)
            : base(model, templateModel,outputParameters, true)
        {
            this.stateMachine = new RTMeasurementStateMachine();
            this.stateMachine.MeasurementControl += new RTMeasurementStateMachine.TransitionEventHandler(this.UpdateState);
		}

        /// <summary>
        /// Lets a derived class build the machine without measurement support. In that case no
        /// state machine is created, and every handler skips its frontend and decay-engine writes.
        /// </summary>
        protected MeasurementMachineReverberationTime(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
            : base(model, templateModel, outputParameters, measurementsSupported)
        {
            if (measurementsSupported)
            {
                this.stateMachine = new RTMeasurementStateMachine();
                this.stateMachine.MeasurementControl += new RTMeasurementStateMachine.TransitionEventHandler(this.UpdateState);
            }
        }
        #endregion

		#region MeasurementMachine
		/// <summary>
		/// Re-applies the current broadband and peak weightings to both the slow and the fast
		/// output sets when the UI language changes. The weightings come from the frontend settings
		/// when measurements are supported, and from the setup parameters otherwise.
		/// </summary>
		protected override void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
            // A bit test rather than an exact match, so any change whose Part includes the Value
            // bit triggers the refresh. The switch-based handlers below match single Part values
            // only.
            if (( eventArgs.Part & ParameterChange.Value ) != 0)
			{
                BroadBandFreqWeight broadBandFreqWeight;
                FreqWeight peakFreqWeight;
                if (measurementsSupported)
                {
                    broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
                    peakFreqWeight = frontend.Settings.PeakFreqWeight;
                }
                else
                {
                    broadBandFreqWeight = (BroadBandFreqWeight)setupParameters[ "BroadBandFreqWeight" ].Value;
                    peakFreqWeight = (FreqWeight)model.SetupParameters[ "PeakFreqWeight" ].Value;
                }
                DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
				DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
                DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
				DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
			}
		}

		/// <summary>
		/// Reacts to a broadband weighting change. Dependent parameters are adjusted first, then
		/// the frontend, then both output sets. A sender that is not an IParameter is ignored.
		/// </summary>
		protected virtual void BroadBandFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
            if (param == null) 
                return;
			switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    BroadBandFreqWeight weight = (BroadBandFreqWeight)param.Value;
                    this.AdjustParametersToNewBBFreqWeight(weight);
                    if (measurementsSupported)
                    {
                        // The weight is written to the frontend and read straight back, so the
                        // displays get whatever value the frontend settings now hold rather than
                        // the raw parameter value.
                        frontend.Settings.BroadBandFreqWeight = weight;
                        weight = frontend.Settings.BroadBandFreqWeight;
                        // AUX and headphone outputs are pushed to the frontend again from their
                        // parameters on every weighting change.
                        frontend.Settings.AUXOutput = (AUXOutputType)setupParameters["AuxOutput"].Value;
                        frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                    }
                    DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.slowMeasurementOutputs, weight);
                    DisplayBufferBase.SetBroadBandFreqWeight(this.model, this.fastMeasurementOutputs, weight);
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
				break;
                // A renamed parameter only marks the setup as changed. No hardware or display
                // state is touched.
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
				break;
			}
		}


        /// <summary>
        /// Same pattern as the broadband handler, without the parameter adjustment and without the
        /// AUX and headphone writes.
        /// </summary>
        protected virtual void PeakFreqWeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    FreqWeight peakWeight = (FreqWeight)param.Value;
                    if (measurementsSupported)
                    {
                        frontend.Settings.PeakFreqWeight = peakWeight;
                        peakWeight = frontend.Settings.PeakFreqWeight;
                    }
                    DisplayBufferBase.SetPeakFreqWeight(this.model, this.slowMeasurementOutputs, peakWeight);
                    DisplayBufferBase.SetPeakFreqWeight(this.model, this.fastMeasurementOutputs, peakWeight);
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        // RelationSelector
        internal void RelationSelector_AfterChange(object sender, ParameterEventArgs e)
        {
            if (e.Part == ParameterChange.Value)
            {
                string relation = ((IParameter)sender).ValueString;
                this.RelationData(relation);
            }
        }

        /// <summary>
        /// Fills the template model's SaveParameters from the "Data" recording of the named
        /// relation in the working project's "T2" function. An empty name, a missing relation or a
        /// missing recording marks every save parameter Undefined instead. A non-empty name with no
        /// working project throws InvalidOperationException.
        /// </summary>
        internal virtual void RelationData(string relation)
        {
            if (relation != "") 
			{
                IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;
                if (project != null) 
                {
                    string function = "T2";
                    // The relation lookup can yield null, which the next check handles by leaving
                    // the recording null.
                    IPersistentDataRelation persistentDataRelation = project.Functions[function].Relations[relation];
                    PRIROLOR.BasicEnv.Storage.IStorageRecording recording = null;

                    if (persistentDataRelation != null)
                        recording = persistentDataRelation.StorageFolder.GetRecording("Data");

                    if (recording != null)
                    {
                        IDataDescriptorCollection rtPointsDescriptors = new DataDescriptorCollection();
                        // The using block disposes the ParameterRecording even if Read throws.
                        using (ParameterRecording parameterRecording = new ParameterRecording(this.model, true, recording, ((ReverberationTimeModel)templateModel).SaveParameters))
                        {
                            parameterRecording.Read(rtPointsDescriptors);
                        }
                    }
                    else
                    {
                        // A relation without a stored recording clears every save parameter, so
                        // values from a previously loaded relation do not stay defined.
                        foreach (IParameter parameter in ((ReverberationTimeModel)templateModel).SaveParameters)
                        {
                            parameter.Undefined = true;
                        }
                    }
                }
                else
                    throw (new InvalidOperationException("Meas.Mach.ReverberationTime.RelationData - no working project"));
			}
			else
			{
                foreach (IParameter parameter in ((ReverberationTimeModel)templateModel).SaveParameters)
                {
                    parameter.Undefined = true;
                }
			}
        }

		// Measurement flow, positions
        private void MapBased_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    bool mapBased = ((MapBased)((IParameter)sender).Value == MapBased.on) ? true : false;
                    bool measAllPos = ((MeasAllPos)setupParameters["MeasAllPos"].Value == MeasAllPos.on) ? true : false;
                    setupParameters["NoPosPerSource"].Enabled = mapBased && !measAllPos;
                    setupParameters["MeasAllPos"].Enabled = mapBased;
                    if (mapBased && measAllPos)
                        setupParameters["MeasurementFlow"].Enabled = true;
                    else
                        setupParameters["MeasurementFlow"].Enabled = false;

                    // Without a working project, the source and receiver checks are skipped but
                    // the rest of the handler still runs.
                    IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;
                    if (project != null)
                    {
                        string function = "T2";
                        // Map mode needs at least one source and one receiver. In per-source mode
                        // the created receiver is tied to the first source, which already exists
                        // at that point because it was created just above if needed.
                        if (mapBased)
                        {
                            //Make sure that at least one source and one receiver exist (if in map mode)
                            if (project.Functions[function].Sources.Count == 0)
                            {
                                project.Functions[function].CreateSource(project.Functions[function].GenerateSourceName());
                            }
                            if (project.Functions[function].Receivers.Count == 0)
                            {
                                if (measAllPos)
                                {
                                    project.Functions[function].CreateReceiver(project.Functions[function].GenerateReceiverName());
                                }
                                else
                                {
                                    project.Functions[function].CreateReceiver(project.Functions[function].GenerateReceiverName(), project.Functions[function].Sources[0].Name);
                                }
                            }
                        }
                    }
                            

					this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    // Here the relation selector domain is refreshed after the change actions. It
                    // is skipped during Init or when there is no template model.
                    if (templateModel != null && !Init)
                        ((ReverberationTimeModel)templateModel).UpdateRelationSelectorValueDomain();
					break;

                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
        }

        /// <summary>
        /// Uses the same enable rules as MapBased_AfterChange, except that it leaves MeasAllPos's
        /// own enabled state alone. It changes no sources or receivers; that conversion lives in
        /// CheckAndConvertBetweenMapModes.
        /// </summary>
        private void MeasAllPos_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    bool mapBased = ((MapBased)setupParameters["MapBased"].Value == MapBased.on) ? true : false;
                    bool measAllPos = ((MeasAllPos)((IParameter)sender).Value == MeasAllPos.on) ? true : false;
                    setupParameters["NoPosPerSource"].Enabled = mapBased && !measAllPos;

                    if (mapBased && measAllPos)
                        setupParameters["MeasurementFlow"].Enabled = true;
                    else
                        setupParameters["MeasurementFlow"].Enabled = false;

                    if (templateModel != null && !Init)
                        ((ReverberationTimeModel)templateModel).UpdateRelationSelectorValueDomain();
					this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
        }

        /// <summary>
        /// Works only when switching to per-source mode. It hands out receivers in order,
        /// NoPosPerSource per source, creates any that are missing and deletes the surplus. It
        /// returns true in every case, including on and no project. Example: 2 sources,
        /// NoPosPerSource 3 and 4 receivers give receivers 0–2 to source 0 and receiver 3 to source
        /// 1. Two new receivers are then created for source 1, and none are deleted. With 8
        /// receivers, the last two are deleted.
        /// </summary>
        public bool CheckAndConvertBetweenMapModes(MeasAllPos measAllPos)
        {
            if (measAllPos == MeasAllPos.off)
            {
                //Convert from measure all pos to per source (fix NoPosPerSource receivers for each source)
                int noPosPerSource = (int)setupParameters["NoPosPerSource"].ValueInt32;
                int receiverIndex = 0;
                IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;
                if (project != null)
                {
                    string function = "T2";

                    //First update ReceiverOfSource for receivers that will be present in per source mode
                    for (int i = 0; i < project.Functions[function].Sources.Count; i++)
                    {
                        for (int j = 0; j < noPosPerSource; j++)
                        {
                            // Receivers.Count is read on each pass, so receivers created earlier
                            // in this loop are included.
                            if (receiverIndex < project.Functions[function].Receivers.Count)
                            {
                                project.Functions[function].Receivers[receiverIndex].Source = project.Functions[function].Sources[i].Name;
                            }
                            else
                            {
                                project.Functions[function].CreateReceiver(project.Functions[function].GenerateReceiverName(), project.Functions[function].Sources[i].Name);
                            }
                            receiverIndex++;
                        }
                    }

                    //Delete extra receivers (more than noPosPerSource*nrSources)
                    while(project.Functions[function].Receivers.Count > receiverIndex)
                    {
                        project.Functions[function].Receivers[project.Functions[function].Receivers.Count - 1].Delete();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Refreshes the relation selector domain before the change actions. It does not reassign
        /// receivers itself.
        /// </summary>
        private void NoPosPerSource_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (templateModel != null && !Init)
                        ((ReverberationTimeModel)templateModel).UpdateRelationSelectorValueDomain();
					this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
        }

        /// <summary>
        /// Flow changes use the not-critical change flag and run no ActionsAfterChange.
        /// </summary>
        private void MeasurementFlow_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (templateModel != null && !Init)
                        ((ReverberationTimeModel)templateModel).UpdateRelationSelectorValueDomain();
                    this.SetupParameterNotCriticalChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterNotCriticalChanged(true);
					break;
			}
        }

        // Auto save
        private void AutoSave_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    bool autoSave = ((AutoSave)((IParameter)sender).Value == AutoSave.on) ? true : false;
                    setupParameters["TriggerRepeat"].Enabled = autoSave;
                    this.SetupParameterNotCriticalChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterNotCriticalChanged(true);
					break;
			}
        }

		// Stop mode
        private void TriggerLevel_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                        reverberationDecay.TriggerLevel = (short)(100.0 * ((IParameter)sender).ValueDouble);
                    this.SetupParameterNotCriticalChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterNotCriticalChanged(true);
					break;
			}
        }

        /// <summary>
        /// The integer value becomes the maximum decay time. Automatic mode is on for values up to
        /// 20, so 20 gives automatic and 21 does not.
        /// </summary>
        private void MeasurementTime_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        reverberationDecay.MaxDecayTime = ((IParameter)sender).ValueInt32;
                        reverberationDecay.Automatic = (((IParameter)sender).ValueInt32 <= 20);
                    }
                    this.SetupParameterNotCriticalChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterNotCriticalChanged(true);
					break;
			}
        }

        private void Excitation_AfterChange(object sender, ParameterEventArgs e)
        {
			switch (e.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    // Interrupted noise excitation drives the generator. Noise adds noise,
                    // equalization and ensemble-average settings, while the trigger level is
                    // unused. Impulsive excitation does the opposite: the generator settings are
                    // disabled and the trigger level is enabled. AuxOutput is set to the generator
                    // for interrupted noise and switched off for impulsive excitation.
                    if ((Excitation)((IParameter)sender).Value == Excitation.InterruptedNoise)
                    {
                        if (measurementsSupported)
                            ((SettingsRT)frontend.Settings).SimulationTypeRT = SimulationTypeRT.T2InterruptedNoise;
                        setupParameters["GeneratorType"].Enabled = true;
                        // With an external generator only BuildUpTime and EscapeTime stay enabled.
                        // Noise type, noise level, equalization and number of measurements are
                        // disabled.
                        if ((GeneratorType)setupParameters["GeneratorType"].Value == GeneratorType.Internal)
                        {
                            setupParameters["NoiseType"].Enabled = true;
                            setupParameters["NoiseLevel"].Enabled = true;
                            setupParameters["BuildUpTime"].Enabled = true;
                            setupParameters["EscapeTime"].Enabled = true;
                            setupParameters["SoundSourceEqualizationType"].Enabled = true;
                            setupParameters["NoOfMeasurements"].Enabled = true;
                            setupParameters["TriggerLevel"].Enabled = false;
                        }
                        else
                        {
                            setupParameters["NoiseType"].Enabled = false;
                            setupParameters["NoiseLevel"].Enabled = false;
                            setupParameters["BuildUpTime"].Enabled = true;
                            setupParameters["EscapeTime"].Enabled = true;
                            setupParameters["SoundSourceEqualizationType"].Enabled = false;
                            setupParameters["NoOfMeasurements"].Enabled = false;
                            setupParameters["TriggerLevel"].Enabled = false;
                        }
                        setupParameters[ "AuxOutput" ].Value = AUXOutputType.Generator;
                    }
                    else
                    {
                        if (measurementsSupported)
                            ((SettingsRT)frontend.Settings).SimulationTypeRT = SimulationTypeRT.T2Impulse;
                        setupParameters["GeneratorType"].Enabled = false;
                        setupParameters["NoiseType"].Enabled = false;
                        setupParameters["NoiseLevel"].Enabled = false;
                        setupParameters["BuildUpTime"].Enabled = false;
                        setupParameters["EscapeTime"].Enabled = false;
                        setupParameters["SoundSourceEqualizationType"].Enabled = false;
                        setupParameters["NoOfMeasurements"].Enabled = false;
                        setupParameters["TriggerLevel"].Enabled = true;
                        setupParameters["AuxOutput"].Value = AUXOutputType.Off;
                    }
                    // Pushed after the enable changes. NoEnsembleAverages takes NoOfMeasurements'
                    // value even when that parameter has just been disabled.
                    if (measurementsSupported)
                    {
                        reverberationDecay.ReverberationMethod = (Excitation)((IParameter)sender).Value;
                        reverberationDecay.NoEnsembleAverages = (int)setupParameters["NoOfMeasurements"].Value;
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
        }

		/// <summary>
		/// Copies the measurement count straight into the decay engine's ensemble-average count,
		/// cast to int.
		/// </summary>
		private void NoOfMeasurements_AfterChange(object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                        reverberationDecay.NoEnsembleAverages = (int)((IParameter)sender).Value;
                    this.SetupParameterNotCriticalChanged(true);
					break;
					
                case ParameterChange.LocalName:
                    this.SetupParameterNotCriticalChanged(true);
					break;
			}
		}

        /// <summary>
        /// Forwards the bandwidth only to the fast display buffer, and only when that buffer
        /// exists.
        /// </summary>
        protected override void SetDspCpbBandwidth(DSPCpbBandwidth dSPCpbBandwidth)
        {
            if (fastDisplayBuffer != null)
                fastDisplayBuffer.DSPBandwidth = dSPCpbBandwidth;
        }

		/// <summary>
		/// Switches sound recording for the chosen mode. Init is raised while the dependent
		/// parameters are rewritten and then restored to its previous value. Any mode other than
		/// Off turns the frontend sound on.
		/// </summary>
		protected override void SoundRecordingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
            IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        bool init = Init;
                        Init = true;
                        actualRecordingMode = (SoundRecordingMode)param.Value;
                        soundRecordingBlock.RecordingMode = actualRecordingMode;
                        switch (actualRecordingMode)
                        {
                            case SoundRecordingMode.Off:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.Off;
                                break;
                            default:
                                frontend.Settings.SoundEnable = FrontendSettings.SoundRecording.On;
                                break;
                        }

                        if (actualRecordingMode != SoundRecordingMode.Off)
                        {
                            // PreRecordingTime is written back to itself with AlwaysUpdate set
                            // only for that write. MaximumRecordingTime gets the same treatment
                            // below.
                            setupParameters["PreRecordingTime"].AlwaysUpdate = true;
                            setupParameters["PreRecordingTime"].Value = setupParameters["PreRecordingTime"].Value;
                            setupParameters["PreRecordingTime"].AlwaysUpdate = false;

                            // If LimitedRecordingTime is undefined, the maximum recording time is
                            // left as it is.
                            if (!setupParameters["LimitedRecordingTime"].Undefined)
                            {
                                if ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On)
                                {
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = true;
                                    setupParameters["MaximumRecordingTime"].Value = setupParameters["MaximumRecordingTime"].Value;
                                    setupParameters["MaximumRecordingTime"].AlwaysUpdate = false;
                                }
                                else
                                {
                                    // Limited recording is off, so the block's maximum seconds is
                                    // set to 0, but only when the block exists.
                                    if (soundRecordingBlock != null)
                                        soundRecordingBlock.MaximumRecordingSeconds = 0;
                                }
                            }
                        }

                        // Enable states are refreshed while Init is still raised, before the saved
                        // value is put back.
                        soundRecordingParamEnableDisable.Update();
                        Init = init;
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Pushes the sample frequency to the frontend, then records a critical setup change.
        /// </summary>
        protected override void SoundRecordingSampleFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
            IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                        frontend.Settings.SoundSampleFreq = (SoundSampleFrequency)param.Value;
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Both branches set the frontend AGC flag and refresh the recording parameters' enable
		/// states. Only the AGC-on branch changes the bit depth.
		/// </summary>
		protected override void AutomaticGainControlAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
            IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                    {
                        // AGC forces 16-bit samples and turns off the PRIROLOR chunk, with Init
                        // raised so that the bit-depth change is applied as initialisation.
                        // Without AGC the chunk is enabled again, but the bit depth is left as it
                        // is.
                        if ((AutomaticGainControlType)param.Value == AutomaticGainControlType.On)
                        {
                            bool init = Init;
                            Init = true;

                            frontend.Settings.SoundRecordingAGC = true;
                            model.SetupParameters["SoundBitsPerSample"].Value = SoundBitsPerSample.Bits16;
                            soundRecordingBlock.EnableBKChunk = false;
                            soundRecordingParamEnableDisable.Update();

                            Init = init;
                        }
                        else
                        {
                            frontend.Settings.SoundRecordingAGC = false;
                            soundRecordingBlock.EnableBKChunk = true;
                            soundRecordingParamEnableDisable.Update();
                        }
                    }
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
		}

        /// <summary>
        /// Pushes the recording frequency weighting to the frontend, then records a critical setup
        /// change.
        /// </summary>
        protected override void SoundRecordingFrequencyWeightingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
            IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    if (measurementsSupported)
                        frontend.Settings.SoundRecordingFreqWeight = (FreqWeight)param.Value;
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
		}

        /// <summary>
        /// Takes the channel from the parameter's name and copies the new value into its
        /// DefaultValue. It then rebuilds the peak recording level list for that channel. Unlike
        /// the other handlers, it never calls ActionsAfterChange or SetupParameterChanged.
        /// </summary>
        protected override void MaxInputLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
            IParameter param = sender as IParameter;
            if (param == null) return;
            TChannels channel = Model.ChannelNumber(param.Name);
			switch (eventArgs.Part) 
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    param.DefaultValue = param.Value;
                    this.NewValueListMaxPeakRecordingLevel((double)param.Value, unchecked((MaxRecordingLevel)(-1)), channel);
                    break;
                case ParameterChange.LocalName:
					return;
			}
		}

        /// <summary>
        /// These empty overrides replace the base handling, so extended low frequency changes have
        /// no effect in this machine.
        /// </summary>
        protected override void ExtendedLowFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
        }

        protected override void ExtendedLowFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
        }

		/// <summary>
		/// The empty recording-time overrides mean these parameter changes do nothing here.
		/// Recording limits are applied instead from SoundRecordingAfterChangeHandler.
		/// </summary>
		protected override void SoundRecordingPreRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		}

        protected override void SoundRecordingPostRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
		}

		protected override void SoundRecordingMinimumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		}

        protected override void SoundRecordingMaximumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		}

        protected override void SoundRecordingLimitedRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Trigger input type changes are ignored by this machine.
		/// </summary>
		protected override void TriggerInputTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		}

		/// <summary>
		/// Maps ThirdOctaves to the third-octave DSP program and every other bandwidth to octaves.
		/// It then re-fits the frequency range to the new bandwidth.
		/// </summary>
		protected virtual void CpbBandwidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    DSPCpbBandwidth dspBandwidth;
                    if ((CpbBandwidth)param.Value == CpbBandwidth.ThirdOctaves)
                        dspBandwidth = DSPCpbBandwidth.ThirdOctaves;
                    else
                        dspBandwidth = DSPCpbBandwidth.Octaves;
                    if (measurementsSupported)
                        frontend.Settings.DSPProgram = dspBandwidth;

					// The flag is cleared only for this call and then restored, so the caller's
					// setting survives the adjustment.
					bool innerIgnore = ignoreFrequencyValueChanges;
					ignoreFrequencyValueChanges = false;
					AdjustFrequencyRange(AdjustFreqType.SetBandwidth);
					ignoreFrequencyValueChanges = innerIgnore;
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Re-fits the frequency range around the new lower limit before the change actions run.
		/// </summary>
		protected virtual void LowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
					AdjustFrequencyRange(AdjustFreqType.SetLower);
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Re-fits the frequency range around the new upper limit before the change actions run.
		/// </summary>
		protected virtual void HigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = sender as IParameter;
            if (param == null) return;
            switch (eventArgs.Part)
			{
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
					AdjustFrequencyRange(AdjustFreqType.SetHigher);
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
					break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
					break;
			}
		}
		#endregion
    }
}
