/*
 * Builds and runs the CPBLight1_3 template model. The constructor creates the setup parameter
 * groups and connects each to the model's shared SetupParameters collection. It also fills a save
 * collection and a no-save collection from the output parameters, chooses a measurement machine,
 * adds post-processing helpers, and registers the measurement commands against that single
 * machine. SaveSetup and the instance LoadSetup move the same group fields to and from a storage
 * setup, while the static LoadSetup overloads read a setup into any pair of collections through
 * freshly built groups. LoadFromProject loads a project's setup and its "Data" recording, then
 * recalculates post-processing; RequiredLicense and the static string builders describe licensing
 * and the setup view.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// CPBLightThirdOctavesModel - template model for BZ7132 Version 
    /// </summary>
    public class CPBLightThirdOctavesModel : CPBModel, IBasicEnvTemplateModel, ITemplateModel
    {
        #region Constructors and Initialization

        /// <summary>
        /// Constructor of model
        /// </summary>
        public CPBLightThirdOctavesModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.CPBLight1_3, measurementsSupported)
        {
            // The localization manager is handed to every parameter group built below, so labels
            // come from the model's current localization.
            ILocalizationManager localization = model.Localization;

            // Setup parameters
            setupParameterGroup         = new SetupParameterGroup(localization);
            // Each group is connected to the same model.SetupParameters collection right after it
            // is created, so all groups read and write one shared set of setup values; SaveSetup
            // and the instance LoadSetup later add these very field instances to storage.
            setupParameterGroup.ConnectTo(model.SetupParameters);

            // The groups here pass true as their flag, whereas the static LoadSetup builds its own
            // groups with false; what the flag changes is decided inside the group classes.
            slmParameterGroup           = new SLMParameterGroup(localization,true);
            slmParameterGroup.ConnectTo(model.SetupParameters);
            cpbParameterGroup           = new CPBParameterGroup(localization, true);
            cpbParameterGroup.ConnectTo(model.SetupParameters);
            // Input and transducer groups come in Ch1/Ch2 pairs, and SaveSetup and both LoadSetup
            // paths handle each pair together.
            inputParameterGroup         = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(model.SetupParameters);
            inputParameterGroupCh2 = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(model.SetupParameters);
            outputParameterGroup        = new OutputParameterGroup(localization, true);
            outputParameterGroup.ConnectTo(model.SetupParameters);
            statisticsParameterGroup    = new StatisticsParameterGroup(localization, true);
            statisticsParameterGroup.ConnectTo(model.SetupParameters);
            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, model.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(model.SetupParameters);
            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localization);
            triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);
            occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localization);
            occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);
            // Tone-assessment group; its CPBToneAssessmentStatus value is what RequiredLicense
            // checks before adding the tone-assessment license.
            cpbTAParameterGroup         = new CPBTAParameterGroup(localization, model.InstrumentType);
            cpbTAParameterGroup.ConnectTo(model.SetupParameters);
            // The noise group is connected to the setup parameters here, but SaveSetup and the
            // instance LoadSetup do not add it to storage; only the static LoadSetup reads a noise
            // group.
            noiseParameterGroup = new NoiseParameterGroup(localization);
            noiseParameterGroup.ConnectTo(model.SetupParameters);

            // The same output collection feeds the save and no-save collections, the measurement
            // machine and the post-processing helpers, so they all work on one set of output
            // values.
            IParameterCollection outputParameters = model.OutputParameters;

            // Save parameters (are also record parameters)
            saveParameters              = new ParameterCollection();
            // saveParameters is the collection LoadFromProject passes to ParameterRecording when
            // it reads the project's "Data" recording, so its contents decide which recorded
            // values are read back.
            CreateSaveParameters(model, saveParameters, outputParameters);


            // No save parameters (Zero Overload, times and global parameters
            noSaveParameters            = new ParameterCollection();
            // noSaveParameters is filled in stages: the base set here, then the G4 trigger voltage
            // parameter, then the parameters of postProcessing and of postProcessingOccHealth.
            CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            // The trigger input voltage no-save parameter exists only from generation G4 on. The same
            // generation check governs TriggerInputType in the setup groups and the
            // MatronSwitchCommand below.
            if (model.SlmGeneration >= SlmGeneration.G4)
            {
                SLMModelBase.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);
            }
            // Create measurement machine
            if (measurementsSupported)
            {
                // The machine is built with this model and the shared output collection; whichever
                // type is chosen, the field is later initialized, handed to PostProcessingNoise,
                // and shared by every command.
                measurementMachine      = new MeasurementMachineCPBLight1_3(model, this, outputParameters, measurementsSupported);
            }
            else
            {
                // NoMeasurementMachineCPBLight1_3 is used when measurements are not supported; it
                // takes no measurementsSupported argument.
                measurementMachine = new NoMeasurementMachineCPBLight1_3(model, this, outputParameters);
            }
            
            // Post Processing after pausing
            postProcessing              = new PostProcessing(model, false, OutputParameterGroupIndex.Total);
            // postProcessing adds its own parameters to noSaveParameters; LoadFromProject later
            // calls its ReCalculate once the recording has been read.
            postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            // Update full scale level
            outputParameters["FullScaleLevel"].AfterChange += FullScaleLevelAfterChangeHandler;
            // One handler serves both channels; the Ch2 key is the base name with
            // Model.ChannelName(TChannels.Ch2) appended, the same pattern LoadSetup uses for the
            // Ch2 sensitivity parameters.
            outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += FullScaleLevelAfterChangeHandler;

            // The occupational-health post-processing is built like postProcessing, with false and
            // the Total group index, and also adds its parameters to noSaveParameters.
            postProcessingOccHealth = new PostProcessingOccHealth(model, false, OutputParameterGroupIndex.Total);
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            // Changes to ExposureTime and ReferenceTime in the setup collection are routed to
            // their own handlers after the new value is set.
            model.SetupParameters["ExposureTime"].AfterChange += ExposureTimeAfterChangeHandler;
            model.SetupParameters["ReferenceTime"].AfterChange += ReferenceTimeAfterChangeHandler;

            // lockParamNames lists the setup parameters guarded by
            // LockSetupParametersBeforeChangeHandler before they change; Dispose walks the same
            // array to unsubscribe, so adding a name here keeps both in step.
            lockParamNames = new string[]{"StopMode", "PresetTimespan"};
            for (short i = 0; i < lockParamNames.Length; i++)
                model.SetupParameters[lockParamNames[i]].BeforeChange += LockSetupParametersBeforeChangeHandler;

            // The machine is initialized only after all groups, collections and handlers exist,
            // and before PostProcessingNoise and the commands receive it.
            measurementMachine.Initialize();
            postProcessingNoise = new PostProcessingNoise(model, false, measurementMachine);

            // Every command gets the same measurementMachine, so start, stop, pause, reset and the
            // rest all act on one machine state.
            model.Commands.Add(new BackEraseCommand(model, measurementMachine));
            model.Commands.Add(new StartCommand(model, measurementMachine));
            model.Commands.Add(new StopCommand(model, measurementMachine));
            model.Commands.Add(new ContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseCommand(model, measurementMachine));
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new EventCommand(model, measurementMachine));

            if (model.SlmGeneration >= SlmGeneration.G4)
            {
                // Registered only from generation G4 on, the same check that adds the trigger
                // input voltage parameter above.
                model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
            }

        }
        #endregion
        #region Methods - File management
        /// <summary>
        /// Save the model's content to the passed storage folder
        /// </summary>
		public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
			// Both locals start null so the catch message and the finally block can tell how far
			// the method got before a failure.
			IStorageSetup setup = null;
			IStorageOpenSetup openSetup = null;
            try
            {
                // Any existing setup with this name is deleted and a new one created, so a save
                // replaces the stored setup instead of merging into it.
                setup = storageFolder.GetSetup(SetupName);
                if (setup != null)
                {
                    setup.Delete(false);
                }
				setup = storageFolder.CreateSetup(SetupName);
				// Groups are added between CreateBegin and CreateEnd, and nothing is written until
				// WriteToStorageSetup runs after CreateEnd.
				openSetup = setup.CreateBegin();
                // The system save group is written first; the instance LoadSetup does not read it
                // back, while the static LoadSetup reads it through its own
                // SystemSaveParameterGroup.
                openSetup.AddGroup(model.SystemSaveParameterGroup);
                openSetup.AddGroup(setupParameterGroup);
                openSetup.AddGroup(slmParameterGroup);
                openSetup.AddGroup(cpbParameterGroup);
                openSetup.AddGroup(inputParameterGroup);
                openSetup.AddGroup(inputParameterGroupCh2);
                openSetup.AddGroup(outputParameterGroup);
                openSetup.AddGroup(statisticsParameterGroup);
                // When saving as a template, the transducer groups of both channels are left out,
                // so a template holds no transducer values.
                if (!saveTemplate)
                {
                    openSetup.AddGroup(model.TransducerParameterGroup);
                    openSetup.AddGroup(model.TransducerParameterGroupCh2);
                }
                openSetup.AddGroup(soundRecordingParameterGroup);
                openSetup.AddGroup(triggerInputSetupParameterGroup);
                openSetup.AddGroup(occHealthSetupParameterGroup);
                // The tone-assessment group is written only when it exists; LoadSetup applies the
                // same null check when reading.
                if (cpbTAParameterGroup != null)
                {
                    openSetup.AddGroup(cpbTAParameterGroup);
                }

                openSetup.CreateEnd();
                openSetup.WriteToStorageSetup();
            }
			catch ( Exception e )
			{
                // The message names the setup's FullPath once a setup object exists and only
                // SetupName otherwise; the caught exception is kept as the inner exception.
                string message = string.Format("Could not write set-up to file: {0}", (setup != null? setup.FullPath: SetupName) );
                DebugPrint.Trace(message);
                throw new InvalidOperationException(message, e);
			}
			finally
			{
                // Close runs whether or not writing succeeded, but only when CreateBegin returned
                // an open setup to close.
                if (openSetup != null)
                {
					openSetup.Close();
                }
				openSetup = null;
				setup = null;
			}
        }
        /// <summary>
        /// Load a model from a project
        /// </summary>
        /// <returns></returns>
        public override bool LoadFromProject(
            IPersistentDataProject project, 
            bool loadTransducer)
        {
            // A null project is rejected before timing starts or any post-processing state is
            // touched.
            if (project == null)
            {
                throw new System.ArgumentNullException("project", "BasicEnvModel.LoadFromProject - a project must be specified");
            }

            // Timing for this load starts here and ends after the recording has been read and
            // updates are suspended again.
            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);

            bool loadedSetup = false;
            // The tone processor is taken from the machine viewed as MeasurementMachineCPB and may
            // be null, which the check below allows for.
            ToneProcessing toneProc = ((MeasurementMachineCPB) measurementMachine).toneProc;
            // Post-processing updates are resumed for the loading steps and suspended again by
            // PostProcessingSuspendUpdate once the recording has been read.
            PostProcessingResumeUpdate(true);
            //setting focus freq. names
            ((MeasurementMachineCPB)measurementMachine).TaiSILSetFrequencyNames();
            if (toneProc != null)
            {
                // The tone license is checked first so the ToneLicense test below sees the current
                // state.
                toneProc.CheckForToneAssessmentLicense();
            }
            // Without a tone license, ToneOptionSelected is forced to false, but only when that
            // parameter exists in SetupParameters.
            if (!((MeasurementMachineCPBLight1_3) measurementMachine).ToneLicense
                && model.SetupParameters["ToneOptionSelected"] != null) 
            {
                model.SetupParameters["ToneOptionSelected"].Value = false;
            }

            IStorageFolder folder       = project.StorageFolder;
            IStorageSetup setup         = folder.GetSetup(SetupName);
            // The setup is loaded with suspend true, so LoadSetup also loads the transducer setup
            // when measurements are supported; loadTransducer only decides whether the transducer
            // groups are read from the setup itself.
            if (setup != null)
            {
                LoadSetup(setup, true, loadTransducer);    
                setup = null;
                loadedSetup             = true;
            }
            // The recording named "Data" is read through the saveParameters collection; the using
            // block disposes ParameterRecording once Read returns.
            IStorageRecording record    = folder.GetRecording("Data");
            if (record != null)
            {
                IDataDescriptorCollection dataDescriptors = new DataDescriptorCollection();
                using (ParameterRecording parameterRecording = new ParameterRecording(model, true, record, saveParameters))
                {
                    parameterRecording.Read(dataDescriptors);
                }                
            }
            else
            {
                // Without a "Data" recording the method returns false at once, even if the setup
                // was loaded, and the steps below are skipped.
                return false;
            }
            
            // Marks the loaded project as already saved.
            currentProjectIsSaved       = true;
            PostProcessingSuspendUpdate();
            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // Post-processing is recalculated from the freshly read values after updates are
            // suspended.
            postProcessing.ReCalculate(null);

            // The momentary overload flag is cleared so it does not carry over into the loaded
            // state.
            model.OutputParameters["MomentaryOverload"].ValueBoolean = false;
            
            // The result is true only when both the setup and the "Data" recording were found; for
            // example, a project with a recording but no setup has its data read and recalculated
            // and still returns false.
            return loadedSetup;
        }
        #endregion

        #region Methods - Setup
        public override string SetupParameterGroups()
        {
            // Delegates to the static builder with the model's own generation, so the G4 choice
            // follows the connected instrument.
            return SetupParameterGroups(model.SlmGeneration);
        }

        public override string SetupParameterNodes()
        {
            // Delegates to the static node builder with the model's generation.
            return SetupParameterNodes(model.SlmGeneration);
        }

		/// <summary>
		/// From generation G4 on, TriggerInputType is added to the Input group. The two strings are
		/// otherwise identical. Every group Name here must match a ParameterGroup reference in
		/// SetupParameterNodes.
		/// </summary>
		public static string SetupParameterGroups(SlmGeneration slmGeneration)
		{
            // Example: G4 or later yields an Input group of five parameters ending in
            // TriggerInputType; an earlier generation yields the same group with four.
            if (slmGeneration >= SlmGeneration.G4)
            {
                // The XML lists eight ParameterGroup entries, each a Name followed by setup
                // parameter keys such as StopMode and PresetTimespan, which are also the keys in
                // lockParamNames.
                return @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>CPBLoudness</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
                    <Parameter>TriggerInputType</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Frequency Weightings Full</Name>
                    <Parameter>BroadBandFreqWeight</Parameter>
                    <Parameter>PeakFreqWeight</Parameter>
                    <Parameter>CpbFreqWeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ BandWidth Full</Name>
                    <Parameter>CPBBandwidth</Parameter>
                    <Parameter>LACZeqLowerFrequency</Parameter>
                    <Parameter>LACZeqHigherFrequency</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Statistics Full</Name>
                    <Parameter>StatisticsBase</Parameter>
                    <Parameter>StatisticsPercentile1</Parameter>
                    <Parameter>StatisticsPercentile2</Parameter>
                    <Parameter>StatisticsPercentile3</Parameter>
                    <Parameter>StatisticsPercentile4</Parameter>
                    <Parameter>StatisticsPercentile5</Parameter>
                    <Parameter>StatisticsPercentile6</Parameter>
                    <Parameter>StatisticsPercentile7</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Measurement Control Full</Name>
                    <Parameter>StopMode</Parameter>
                    <Parameter>PresetTimespan</Parameter>
                    <Parameter>LAeqdTPeriodTime</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>
                    <Parameter>SoundRecordingFrequencyWeighting</Parameter>
                    <Parameter>SoundRecordingAutomaticGainControl</Parameter>
                    <Parameter>SoundBitsPerSample</Parameter>
                    <Parameter>MaxPeakRecordingLevel</Parameter>
                    <Parameter>PreRecordingTime</Parameter>
                    <Parameter>PostRecordingTime</Parameter>
				    <Parameter>LimitedRecordingTime</Parameter>
				    <Parameter>MinimumRecordingTime</Parameter>
                    <Parameter>MaximumRecordingTime</Parameter>
                </ParameterGroup>            
                <ParameterGroup>
                    <Name>_INTERNAL_ OccupationalHealth Full</Name>
                        <Parameter>ExposureTime</Parameter>
                        <Parameter>ReferenceTime</Parameter>
                        <Parameter>ThresholdLevel</Parameter>
                        <Parameter>CriterionLevel</Parameter>
                        <Parameter>PeaksOverLevel</Parameter>
                        <Parameter>ExchangeRate</Parameter>
                        <Parameter>TimeWeightingUS</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ CPB Tone Assessment Full</Name>
                    <Parameter>CPBToneAssessmentStatus</Parameter>
                    <Parameter>CPBToneStandard</Parameter>
                    <Parameter>ToneAdjustment</Parameter>
                    <Parameter>ISOLowMidFrequency</Parameter>
                    <Parameter>ISOMidHighFrequency</Parameter>
                    <Parameter>ISOLowBandCriteria</Parameter>
                    <Parameter>ISOMidBandCriteria</Parameter>
                    <Parameter>ISOHighBandCriteria</Parameter>
                </ParameterGroup>
                </groups>";
            }
            else
            {
                return @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>CPBLoudness</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Frequency Weightings Full</Name>
                    <Parameter>BroadBandFreqWeight</Parameter>
                    <Parameter>PeakFreqWeight</Parameter>
                    <Parameter>CpbFreqWeight</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ BandWidth Full</Name>
                    <Parameter>CPBBandwidth</Parameter>
                    <Parameter>LACZeqLowerFrequency</Parameter>
                    <Parameter>LACZeqHigherFrequency</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Statistics Full</Name>
                    <Parameter>StatisticsBase</Parameter>
                    <Parameter>StatisticsPercentile1</Parameter>
                    <Parameter>StatisticsPercentile2</Parameter>
                    <Parameter>StatisticsPercentile3</Parameter>
                    <Parameter>StatisticsPercentile4</Parameter>
                    <Parameter>StatisticsPercentile5</Parameter>
                    <Parameter>StatisticsPercentile6</Parameter>
                    <Parameter>StatisticsPercentile7</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Measurement Control Full</Name>
                    <Parameter>StopMode</Parameter>
                    <Parameter>PresetTimespan</Parameter>
                    <Parameter>LAeqdTPeriodTime</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>
                    <Parameter>SoundRecordingFrequencyWeighting</Parameter>
                    <Parameter>SoundRecordingAutomaticGainControl</Parameter>
                    <Parameter>SoundBitsPerSample</Parameter>
                    <Parameter>MaxPeakRecordingLevel</Parameter>
                    <Parameter>PreRecordingTime</Parameter>
                    <Parameter>PostRecordingTime</Parameter>
				    <Parameter>LimitedRecordingTime</Parameter>
				    <Parameter>MinimumRecordingTime</Parameter>
                    <Parameter>MaximumRecordingTime</Parameter>
                </ParameterGroup>            
                <ParameterGroup>
                    <Name>_INTERNAL_ OccupationalHealth Full</Name>
                        <Parameter>ExposureTime</Parameter>
                        <Parameter>ReferenceTime</Parameter>
                        <Parameter>ThresholdLevel</Parameter>
                        <Parameter>CriterionLevel</Parameter>
                        <Parameter>PeaksOverLevel</Parameter>
                        <Parameter>ExchangeRate</Parameter>
                        <Parameter>TimeWeightingUS</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ CPB Tone Assessment Full</Name>
                    <Parameter>CPBToneAssessmentStatus</Parameter>
                    <Parameter>CPBToneStandard</Parameter>
                    <Parameter>ToneAdjustment</Parameter>
                    <Parameter>ISOLowMidFrequency</Parameter>
                    <Parameter>ISOMidHighFrequency</Parameter>
                    <Parameter>ISOLowBandCriteria</Parameter>
                    <Parameter>ISOMidBandCriteria</Parameter>
                    <Parameter>ISOHighBandCriteria</Parameter>
                </ParameterGroup>
                </groups>";
            }
		}

		/// <summary>
		/// Returns the same view for every generation; its eight Nodes each pair a localized
		/// LocalName key with one group Name from SetupParameterGroups, in the same order, and the
		/// view ends with a help key.
		/// </summary>
		public static string SetupParameterNodes(SlmGeneration slmGeneration)
		{
			return @"<View>
                <LocalName>GUI.FrequencyAnalyzer1_3Light.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>
                    <ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>
                </Node>
                <LocalHelp>HelpLight.CpbSetupView</LocalHelp>
            </View>";
		}
        #endregion

        #region Properties / Methods - License

        /// <summary>
        /// Frontend name reported by UsingFrontend.
        /// </summary>
        private const string cpbFrontend = "FrontendCPBLight";

        public override string UsingFrontend
        {
            get
            {
                // The value is a constant, so it is the same for every instance and instrument
                // type.
                return cpbFrontend;
            }
        }

        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // A new two-entry array is built on every call, so RequiredLicense can extend its
            // result without changing a shared array.
            string[] requiredLicense = null;
            requiredLicense = new string[2];
            requiredLicense[0] = "BZ7130";            
            requiredLicense[1] = "BZ7132";
            return requiredLicense;
        }

        public override string[] RequiredLicense
        {
            get
            {
                string[] requiredLicense = null;

                // The default entries are the starting point; sound recording and tone assessment
                // may each add to them below.
                requiredLicense = DefaultRequiredLicense(model.InstrumentType);

                // The null check guards the cast to SoundRecordingMode; any mode other than Off
                // adds the sound recording license.
                if (soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null &&
                    (SoundRecordingMode) soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    requiredLicense = AddSoundRecording(requiredLicense);
                }

                // Tone assessment counts only when the group exists, its status is not Off, a
                // measurement machine exists, and that machine reports a tone license; for
                // example, status on but no ToneLicense leaves the array unchanged.
                if (cpbTAParameterGroup != null &&
                    cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"] != null &&
                    (CPBToneAssessmentState) cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"].Value != CPBToneAssessmentState.Off &&
                    measurementMachine != null &&
                    ((MeasurementMachineCPBLight1_3) measurementMachine).ToneLicense) 

                {
                    requiredLicense = AddToneAssessment(requiredLicense);
                }
                
                // With both options active, the result is the default array first passed through
                // AddSoundRecording, then through AddToneAssessment.
                return requiredLicense;
             }
        }

        ///<summary>
        ///LoadSetup - load the State Machine context from a storage setup
        ///</summary>
        ///<param name="setupFile"> the ContextStorageSetup to load the State Machine context from </param>
        ///<exception cref="System.InvalidOperationException"> Thrown when the setup could not be loaded </exception> 
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            // A null setup is rejected before the measurement machine is stopped or any state
            // changes.
            if (setupFile == null)
            {
                throw new System.ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }
            
            // The wind-screen parameters are disconnected and the machine stopped and
            // reinitialized before any setup value changes; they are reconnected on both exit
            // paths, the open failure below and the finally block.
            measurementMachine.DisconnectWindScreenParameters();
            measurementMachine.Stop();
            measurementMachine.ReInitialize(suspend);
            
            // LoadingSetup stays true while the groups are read and is cleared both when opening
            // fails and in the finally block.
            LoadingSetup = true;
            
            // The transducer setup is loaded only when suspend is true and measurements are
            // supported.
            if (suspend && measurementsSupported)
            {
                LoadTransducerSetup(setupFile);
            }

            // opened records whether Open succeeded, so the finally block closes only a setup that
            // was actually opened.
            bool opened = false;
            IStorageOpenSetup openSetupFile = null;
            try
            {
                openSetupFile = (IStorageOpenSetup) setupFile.Open(FileAccess.Read);
                opened = true;
            }
            catch (Exception e)
            {
                string message = String.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(message);
                // The finally block below does not cover this failure, so the wind-screen
                // parameters are reconnected and LoadingSetup is cleared here before rethrowing.
                measurementMachine.ConnectWindScreenParameters();
                LoadingSetup = false;
                throw new InvalidOperationException(message, e);
            }

            // The groups mirror those SaveSetup writes, minus the system save group; the
            // transducer pair is read only when loadTransducer is true.
            openSetupFile.AddGroup(setupParameterGroup);
            openSetupFile.AddGroup(slmParameterGroup);
            openSetupFile.AddGroup(cpbParameterGroup);
            openSetupFile.AddGroup(inputParameterGroup);
            openSetupFile.AddGroup(inputParameterGroupCh2);
            openSetupFile.AddGroup(outputParameterGroup);
            openSetupFile.AddGroup(statisticsParameterGroup);
            openSetupFile.AddGroup(soundRecordingParameterGroup);
            openSetupFile.AddGroup(triggerInputSetupParameterGroup);
            openSetupFile.AddGroup(occHealthSetupParameterGroup);
            if (loadTransducer)
            {
                openSetupFile.AddGroup(model.TransducerParameterGroup);
                openSetupFile.AddGroup(model.TransducerParameterGroupCh2);
            }
            if (cpbTAParameterGroup != null)
            {
                openSetupFile.AddGroup(cpbTAParameterGroup);
            }
            try
            {
                // Frequency-limit checks are switched off around the read and switched back on
                // after a successful read.
                DisableFrequencyLimitsParameters(model.SetupParameters);    // do not check constraints
                openSetupFile.ReadFromStorageSetup();
                EnableFrequencyLimitsParameters(model.SetupParameters);  // do check constraints again             
            }
            catch (Exception e)
            {
                // Read failures are rethrown as InvalidOperationException naming the file, with
                // the caught exception as the inner exception.
                String message = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(message);
                throw new InvalidOperationException(message, e);
            }
            finally
            {
                // LoadingSetup is cleared before the follow-up adjustments, so they run as
                // ordinary parameter changes.
                LoadingSetup = false;
                if (opened)
                {
                    openSetupFile.Close();
                }
                // The sensitivity unit outputs are adjusted for Ch1 and then Ch2 with the same
                // PhysicalUnit and each channel's nominal and calibration sensitivity; this step
                // runs even when reading failed.
                AdjustSesitivityUnitOutput(model.SystemParameters["PhysicalUnit"], model.SystemParameters["TransducerNominalSensitivity"], model.SystemParameters["CalibrationSensitivity"]);
                AdjustSesitivityUnitOutput(model.SystemParameters["PhysicalUnit"], model.SystemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)], model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
                // Wind-screen parameters are reconnected before the full-scale update, which then
                // uses the loaded values of both channels.
                measurementMachine.ConnectWindScreenParameters();
                //update full scale
                measurementMachine.UpdateFullScale(TChannels.Ch1);
                // Full scale is updated for Ch1 and Ch2 alike, matching the FullScaleLevel
                // handlers attached to both channels in the constructor.
                measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
        }
        
        /// <summary>
        /// Reads a setup into the given collections, not the model's group fields, using the
        /// model's localization and instrument type through the static overload.
        /// </summary>
        protected override void LoadSetup(IStorageSetup setupFile,  IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ILocalizationManager localization = model.Localization;
            // The static overload builds its own groups, so the model's connected group fields
            // stay untouched by this call.
            LoadSetup(localization, model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        /// <summary>
        /// Convenience overload that discards the group list returned by the full version.
        /// </summary>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ArrayList parameterGroups;
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
        }
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups)
        {
            // Declared before the null check so the try blocks below can assign and close it.
            IStorageOpenSetup openSetupFile = null;
            if (setupFile == null)
            {
                throw new System.ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }
            // opened lets the finally block close only a setup that Open returned.
            bool opened = false;
            try
            {
                openSetupFile = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                opened = true;
            }
            catch (Exception e)
            {
                string message = String.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(message);
                throw new InvalidOperationException(message, e);
            }

            // New groups are built on each call and connected to the passed collections: the
            // system save group and both transducer groups to systemParameters, all others to
            // setupParameters.
            SystemSaveParameterGroup systemParametersGroup = new SystemSaveParameterGroup(lm, false);
            systemParametersGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(systemParametersGroup);                
            SetupParameterGroup setupParametersGroup = new SetupParameterGroup(lm);
            setupParametersGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(setupParametersGroup);
            SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm,false);
            slmParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(slmParameterGroup);

            CPBParameterGroup cpbParameterGroup = new CPBParameterGroup(lm, false);
            cpbParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(cpbParameterGroup);

            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(inputParameterGroup);
            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(setupParameters);
            openSetupFile.AddGroup(inputParameterGroupCh2);
            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(outputParameterGroup);
            StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(statisticsParameterGroup);
            // Both transducer groups are always read here, unlike the instance LoadSetup, where
            // loadTransducer decides.
            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(transducerParameterGroup);
            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);
            openSetupFile.AddGroup(transducerParameterGroupCh2);
            SoundRecordingSetupParameterGroup soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(soundRecordingParameterGroup);
            TriggerInputSetupParameterGroup triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(triggerInputSetupParameterGroup);
            OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            occHealthSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(occHealthSetupParameterGroup);
            CPBTAParameterGroup cpbTAParameterGroup = new CPBTAParameterGroup(lm, instrumentType);
            cpbTAParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(cpbTAParameterGroup);
            // The noise group is read only in this static path; neither SaveSetup nor the instance
            // LoadSetup adds one.
            NoiseParameterGroup noiseParameterGroup = new NoiseParameterGroup(lm);
            noiseParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(noiseParameterGroup);
            // The setup's group list, holding every group added above, is handed back through
            // parameterGroups before reading starts.
            parameterGroups = openSetupFile.Groups;
            try
            {
                // Frequency-limit checks on setupParameters are off while reading and are switched
                // back on after a successful read.
                DisableFrequencyLimitsParameters(setupParameters);    // do not check constraints
                openSetupFile.ReadFromStorageSetup();
                EnableFrequencyLimitsParameters(setupParameters);  // do check constraints again
            }
            catch (Exception e)
            {
                String message = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(message);
                throw new InvalidOperationException(message, e);
            }
            finally
            {
                // The setup is closed only if Open succeeded.
                if (opened)
                {
                    openSetupFile.Close();
                }
                // PhysicalUnit is taken from setupParameters and the sensitivities from
                // systemParameters, first for Ch1 and then for the Ch2-suffixed keys.
                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"], systemParameters["TransducerNominalSensitivity"], systemParameters["CalibrationSensitivity"]);
                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"], systemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)], systemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
            }
            // RemoveAutoLocalization runs on all fifteen groups only after a successful read; when
            // reading throws, the method leaves before reaching these calls.
            systemParametersGroup.RemoveAutoLocalization();
            setupParametersGroup.RemoveAutoLocalization();
            slmParameterGroup.RemoveAutoLocalization();
            cpbParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            statisticsParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            soundRecordingParameterGroup.RemoveAutoLocalization();
            triggerInputSetupParameterGroup.RemoveAutoLocalization();
            occHealthSetupParameterGroup.RemoveAutoLocalization();
            cpbTAParameterGroup.RemoveAutoLocalization();
            noiseParameterGroup.RemoveAutoLocalization();
        }
        #endregion
        #region IBasicEnvTemplateModel Members - Class members

        /// <summary>
        /// IBasicEnvTemplateModel.RegisterTemplateType
        /// </summary>
        /// <returns></returns>
        protected override void RegisterTemplateType()
        {
            // The three template fields come from the static properties below, so registration and
            // any other reader of those properties agree.
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;
            // The description appends the model's version entry stored under the key "BZ7132".
            applicationDescription = "BZ7132 Version " + model.VersionInformation["BZ7132"];
        }
        internal static string TemplateModelTemplateType
        {
            get
            {
                // FullName plus ", " plus the assembly's full name gives the assembly-qualified
                // type name, which Type.GetType can resolve.
                System.Type rm = typeof(CPBLightThirdOctavesModel);
                return rm.FullName + ", " + rm.Assembly.FullName;
            }
        }
        internal static string TemplateModelTemplateTypeName
        {
            get
            {
                // Fixed type name registered for this template.
                return "CPBLight1_3";
            }
        }
        internal static string TemplateModelTemplateTypeVersion
        {
            get
            {
                // Fixed version string registered for this template.
                return "1.0";
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Once disposed is set, neither the unsubscribe nor base.Dispose runs again.
            if (!disposed)
            {
                if (disposing)
                {
                    // Only the BeforeChange handlers listed in lockParamNames are removed here,
                    // using the same names the constructor subscribed with.
                    if (lockParamNames != null)
                    {
                        for (short i = 0; i < lockParamNames.Length; i++)
                            model.SetupParameters[lockParamNames[i]].BeforeChange -= LockSetupParametersBeforeChangeHandler;
                    }
                }

                // The base class is disposed after this class's own handlers are removed.
                base.Dispose(disposing);
            }
        }

    } // end of class CPBLightThirdOctavesModel
}// end of namespace PRIROLOR.BasicEnv.Application.BasicEnv
