/*
 * Assembles the light third-octave logging CPB model and loads its saved projects. The constructor
 * runs in a fixed order: it creates each setup parameter group and connects it to the shared setup
 * collection, builds the save and no-save output parameter collections, and picks a real or
 * no-measurement machine from the measurementsSupported flag. It then adds post-processing objects
 * and change handlers, initializes the machine and registers the view commands that drive it.
 * LoadFromProject resumes post-processing, applies the setup record, reads the "Data" recording
 * into the save parameters and rebuilds the recordings through the machine, then suspends
 * post-processing and recalculates. Static XML strings describe the setup groups and setup view,
 * and RequiredLicense grows a fixed license list when sound recording or tone assessment is
 * switched on.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	using System;
	using PRIROLOR.BasicEnv.Application;
	using PRIROLOR.BasicEnv.Hardware;
	using PRIROLOR.BasicEnv.Storage;
	using PRIROLOR.Platform.Data;
	using PRIROLOR.Platform.Utility;

	/// <summary>
	/// This class ties all the parts together into a Logging CPB model. It instantiates
	/// the individual pieces and hands them to the measurement machine, which then manages
	/// the actual running of the measurements.
	/// </summary>
	public class LoggingCPBLightThirdOctavesModel : LoggingCPBModel
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="model">Model providing support to the template model.</param>
		/// <param name="measurementsSupported">Whether the model is connected to a frontend.</param>
		public LoggingCPBLightThirdOctavesModel(ITemplateModelSupport model, bool measurementsSupported) :
			base(model, BasicEnvTemplateModel.LoggingCPBLight1_3, measurementsSupported)
		{
			// The localization manager is read once and passed to every parameter group created
			// below.
			PRIROLOR.Platform.Utility.ILocalizationManager localization = this.model.Localization;

			//-- Prepare measurements -------------------
			#region Parameter groups

			// Create actual setup parameter groups and connect them to the common parameter collections.

			setupParameterGroup = new SetupParameterGroup(localization);
			// Each group is connected to the same this.model.SetupParameters collection right
			// after it is created, so all groups of this model share one setup collection.
			setupParameterGroup.ConnectTo(this.model.SetupParameters);

			slmParameterGroup = new SLMParameterGroup(localization, true);
			slmParameterGroup.ConnectTo(this.model.SetupParameters);

			cpbParameterGroup = new CPBParameterGroup(localization, true);
			cpbParameterGroup.ConnectTo(this.model.SetupParameters);

			loggingSetupParameterGroup = new LoggingSetupParameterGroup(localization);
			loggingSetupParameterGroup.ConnectTo(this.model.SetupParameters);

			// Unlike the other groups, this one also receives the setup collection in its
			// constructor as well as being connected to it afterwards.
			loggingSetupNoSaveParameterGroup = new LoggingSetupNoSaveParameterGroup(localization, this.model.SetupParameters);
			loggingSetupNoSaveParameterGroup.ConnectTo(this.model.SetupParameters);

			loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(localization);
			loggingMarkerParameterGroup.ConnectTo(this.model.SetupParameters);

			loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(localization);
			loggingSlmSetupParameterGroup.ConnectTo(this.model.SetupParameters);

			// The second argument is passed as 0 and used as is.
			internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(localization, 0);
			internalLevelTriggerSetupParameterGroup.ConnectTo(this.model.SetupParameters);

			loggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(localization);
			loggingCpbSetupParameterGroup.ConnectTo(this.model.SetupParameters);

			// Two input groups are built, one for Ch1 and one for Ch2, both with the same
			// localization, flag and instrument type.
			inputParameterGroup = new InputParameterGroup(
				localization, true, this.model.InstrumentType,
				TChannels.Ch1);
			inputParameterGroup.ConnectTo(this.model.SetupParameters);
			inputParameterGroupCh2 = new InputParameterGroup(
				localization, true, this.model.InstrumentType,
				TChannels.Ch2);
			inputParameterGroupCh2.ConnectTo(this.model.SetupParameters);
			outputParameterGroup = new OutputParameterGroup(localization, true);
			outputParameterGroup.ConnectTo(this.model.SetupParameters);

			statisticsParameterGroup = new StatisticsParameterGroup(localization, true);
			statisticsParameterGroup.ConnectTo(this.model.SetupParameters);

            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, this.model.InstrumentType);
			soundRecordingParameterGroup.ConnectTo(this.model.SetupParameters);

            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localization);
			triggerInputSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localization);
			occHealthSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            cpbTAParameterGroup = new CPBTAParameterGroup(localization, this.model.InstrumentType);
            cpbTAParameterGroup.ConnectTo(this.model.SetupParameters);            

			noiseParameterGroup = new NoiseParameterGroup(localization);
			noiseParameterGroup.ConnectTo(this.model.SetupParameters);

			#endregion

			// Starts timing the model creation; the matching End call is the last statement of the
			// constructor, so everything from here on is measured.
			ModelPerformance.Start(ModelPerformanceType.LoggingCPBModelCreate);

            IParameterCollection outputParameters = this.model.OutputParameters;

            // Create parameters to save
            saveParameters = new ParameterCollection();
			// saveParameters is the collection that LoadFromProject later hands to
			// ParameterRecording, so the parameters created here are the ones restored from a
			// project's "Data" recording.
			LoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParameters);

            // Create parameters not to save
            noSaveParameters = new ParameterCollection();
            LoggingCPBModel.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

			// The trigger input voltage no-save parameter is added only for SLM generation G3 or
			// later, the same test that adds MatronSwitchCommand and the TriggerInputType entry in
			// the setup groups XML.
			if (this.model.SlmGeneration >= SlmGeneration.G3)
			{
				LoggingSLMModel.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);
			}

            // Create measurement machine
            if (measurementsSupported)
            {
                // With measurementsSupported true a real logging machine is built; otherwise a
                // no-measurement machine receives the same model, owner and output parameters but
                // not the flag.
                measurementMachine = new MeasurementMachineLoggingCPBLight1_3(model, this, outputParameters, measurementsSupported);
            }
            else
            {
                measurementMachine = new NoMeasurementMachineLoggingCPBLight1_3(model, this, outputParameters);
            }

            // Create post processing objects
            postProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Total);
            // Two post-processing objects are kept, one for the Total output group and one for the
            // Logged group; both add their no-save parameters to the same collection.
            loggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Logged);
            postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            // The same handler watches the full scale level of both channels; the Ch2 key is
            // formed by appending Model.ChannelName(TChannels.Ch2) to the well-known parameter
            // name.
            outputParameters[WellKnownParameter.FullScaleLevel].AfterChange += this.FullScaleLevelAfterChangeHandler;
            outputParameters[WellKnownParameter.FullScaleLevel + Model.ChannelName(TChannels.Ch2)].AfterChange += this.FullScaleLevelAfterChangeHandler;

            postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            // Both parameters must already be present in the setup collection, since the handler
            // is attached through the indexer's result with no null check.
            this.model.SetupParameters["ExposureTime"].AfterChange += ExposureTimeAfterChangeHandler;
            this.model.SetupParameters["ReferenceTime"].AfterChange += ReferenceTimeAfterChangeHandler;


			// Initialize runs only after all parameter groups, output parameters and handlers
			// exist, and before the noise post-processing and commands that take the machine are
			// created.
			measurementMachine.Initialize();

            // The noise post-processing receives the already initialized measurement machine.
            postProcessingNoise = new PostProcessingNoise(model, true, measurementMachine);

			#region Create command objects

			// Create command singletons that the view can use.
			this.model.Commands.Add(new StartCommand(model, measurementMachine));
			// Every command gets the same measurement machine, so the view drives one machine
			// through all of them.
			this.model.Commands.Add(new StopCommand(model, measurementMachine));
			this.model.Commands.Add(new ContinueCommand(model, measurementMachine));
			this.model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
			this.model.Commands.Add(new PauseCommand(model, measurementMachine));
			this.model.Commands.Add(new ResetCommand(model, measurementMachine));
			this.model.Commands.Add(new BackEraseCommand(model, measurementMachine));
			this.model.Commands.Add(new EventCommand(model, measurementMachine));
			this.model.Commands.Add(new LightEventCommand(model, measurementMachine));
			this.model.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));
			this.model.Commands.Add(new NextMarkerCommand(model, measurementMachine));
			this.model.Commands.Add(new PreviousMarkerCommand(model, measurementMachine));
			// MatronSwitchCommand is registered only for SLM generation G3 or later.
			if (this.model.SlmGeneration >= SlmGeneration.G3)
			{
				this.model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
			}

			#endregion

			// remember to watchdog this view
            this.UseWatchDog = true;

			// Ends the timing started before the output parameters were created.
			ModelPerformance.End(ModelPerformanceType.LoggingCPBModelCreate);
		}

		#region Implementation
		/// <summary>
		/// Load a project into the measurement machine.
		/// </summary>
		/// <param name="project">Project to load.</param>
        /// <param name="loadTransducer">Specifies whether or not to load the transducer data from the setup.</param>
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            // The tone processing object is taken from the machine before the null check, so the
            // cast to MeasurementMachineLoggingCPB happens even when project is null.
            ToneProcessing toneProcessing = ((MeasurementMachineLoggingCPB)measurementMachine).toneProc;

            // A null project is rejected before any post-processing or timing state is changed.
            if (project == null)
            {
                throw new ArgumentNullException("project", "BasicEnvModel.LoadFromProject - a project must be specified");
            }

            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);

            // foundSetup becomes the return value when the data record is also present, so it
            // reports whether a setup record was found and applied.
            bool foundSetup = false;

            // Post-processing is resumed before the setup and data are read, so parameter changes
            // made while loading reach the post-processing objects. It is suspended again once
            // the time history has been loaded, or when the data record is missing.
            this.PostProcessingResumeUpdate(true);

            ((MeasurementMachineLoggingCPB)measurementMachine).TaiSILSetFrequencyNames();

            // process the setup record
            IStorageFolder folder = project.StorageFolder;
            // The setup record is looked up by SetupName in the project's storage folder; a
            // missing record is skipped without error.
            IStorageSetup setupRecord = folder.GetSetup(SetupName);
            if (setupRecord != null)
            {
                // The setup is applied with true as the second argument and loadTransducer passed
                // through; the local reference is dropped afterwards.
                LoadSetup(setupRecord, true, loadTransducer);
                setupRecord = null;
                foundSetup = true;
            }

            // process the data record - see if we have one
            IStorageRecording dataRecord = folder.GetRecording("Data");
            // Only a recording named "Data" is read; without it the method leaves early through
            // the else branch.
            if (dataRecord != null)
            {
                IDataDescriptorCollection descriptors = new DataDescriptorCollection();
                // The loader reads stored values into this.saveParameters and fills the
                // descriptors collection; the using block disposes the loader as soon as Read
                // returns.
                using (ParameterRecording loader = new ParameterRecording(model, true, dataRecord, this.saveParameters))
                {
                    loader.Read(descriptors);
                }
            }
            else
            {
                // A project with no "Data" recording returns false even when a setup was found and
                // already applied. LoadSetup has then run, but no recordings are reloaded;
                // post-processing is suspended again here, as the suspend call further down is
                // skipped.
                this.PostProcessingSuspendUpdate();
                ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);
                return false;
            }

            // use the time history to rebuild the STLs and SLMs
            MeasurementMachineLoggingSLM m = (MeasurementMachineLoggingSLM)measurementMachine;
            // After the saved parameters are restored, the machine reloads the project's
            // recordings through its MeasurementMachineLoggingSLM view.
            m.LoadRecordings(project);

            // Marks the loaded project as saved, so it does not count as having unsaved changes
            // right after loading.
            currentProjectIsSaved = true;

            // Suspends post-processing again now that setup, data and recordings have been loaded.
            this.PostProcessingSuspendUpdate();

            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // A full recalculation runs after suspension, with null passed as its argument.
            this.postProcessing.ReCalculate(null);

            // Check tone assessment option after models are loaded.
            if(toneProcessing != null)
            {
                // The tone assessment license is checked only after loading and only when the
                // machine has a tone processing object.
                toneProcessing.CheckForToneAssessmentLicense();
            }

            // Turn tone assessment off if tone option license and selection does not match.
            if (!((MeasurementMachineLoggingCPBLight1_3)measurementMachine).ToneLicense && this.model.SetupParameters["ToneOptionSelected"] != null)
            {
                // Tone assessment is switched off when the machine reports no tone license, but
                // only if the ToneOptionSelected parameter exists.
                this.model.SetupParameters["ToneOptionSelected"].Value = false;
            }

            // Initialize momentary overload
            this.model.OutputParameters["MomentaryOverload"].ValueBoolean = false;

            // Returns true only when both the setup and the data record were found; for example a
            // project with data but no setup is fully loaded yet returns false.
            return foundSetup;
        }

		/// <summary>
		/// Return the parameter groups that should be stored in Setup.xml as CDATA.
		/// </summary>
		/// <returns>Parameter group XML nodes, or null if compatible with an earlier version.</returns>
		public override string SetupParameterGroups()
		{
			// Uses the model's own SLM generation to choose between the two XML variants.
			return SetupParameterGroups(this.model.SlmGeneration);
		}

		/// <summary>
		/// Return the parameter nodes that should be stored in Setup.xml as CDATA.
		/// </summary>
		/// <returns>Parameter nodes XML, or null if compatible with an earlier version.</returns>
		public override string SetupParameterNodes()
		{
			// Uses the model's own SLM generation, though the static method returns the same XML
			// for every generation.
			return SetupParameterNodes(this.model.SlmGeneration);
		}

        /// <summary>
        /// Return the parameter groups that should be stored in Setup.xml as CDATA.
        /// </summary>
        /// <param name="slmGeneration">Current Slm generation.</param>
        /// <returns>Parameter group XML nodes, or null if compatible with an earlier version.</returns>
        public static string SetupParameterGroups(SlmGeneration slmGeneration)
        {
            // The G3 variant differs from the other only by the TriggerInputType parameter in the
            // "_INTERNAL_ Input Full" group; every other group is identical in both strings.
            if (slmGeneration >= SlmGeneration.G3)
            {
                return @"<groups>        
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
                    <Name>_INTERNAL_ Measurement Control Full</Name>
                    <Parameter>TotalLoggingTimespan</Parameter>
                    <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                    <Parameter>SyncLoggingPeriodsWithClock</Parameter>
                    <Parameter>LAeqdTPeriodTime</Parameter>
                    <Parameter>CICCheck</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Logged Broadband Parameters</Name>
                    <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>
                    <Parameter>Leq100msLogged</Parameter>
                    <Parameter>Inst100msLoggedFast</Parameter>
                    <Parameter>Inst100msLoggedSlow</Parameter>
                    <Parameter>_HEADLINE_LoggedBroadband</Parameter>
                    <Parameter>FullStatisticsLogged</Parameter>
                    <Parameter>BroadbandLoggingSelector</Parameter>
                    <!--<Parameter>LAeqTrendPeriods</Parameter>-->
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Logged CPB Parameters</Name>
                    <Parameter>CpbLoggingSelector</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Markers</Name>
                    <Parameter>Marker1Name</Parameter>
                    <Parameter>Marker2Name</Parameter>
                    <Parameter>Marker3Name</Parameter>
                    <Parameter>Marker4Name</Parameter>
                    <Parameter>Marker5Name</Parameter>
                    <Parameter>Marker6Name</Parameter>
                    <Parameter>PreMarkerTime</Parameter>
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
                <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>CPBLoudness</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
                    <Parameter>TriggerInputType</Parameter>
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
                    <Name>_INTERNAL_ Measurement Control Full</Name>
                    <Parameter>TotalLoggingTimespan</Parameter>
                    <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                    <Parameter>SyncLoggingPeriodsWithClock</Parameter>
                    <Parameter>LAeqdTPeriodTime</Parameter>
                    <Parameter>CICCheck</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Logged Broadband Parameters</Name>
                    <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>
                    <Parameter>Leq100msLogged</Parameter>
                    <Parameter>Inst100msLoggedFast</Parameter>
                    <Parameter>Inst100msLoggedSlow</Parameter>
                    <Parameter>_HEADLINE_LoggedBroadband</Parameter>
                    <Parameter>FullStatisticsLogged</Parameter>
                    <Parameter>BroadbandLoggingSelector</Parameter>
                    <!--<Parameter>LAeqTrendPeriods</Parameter>-->
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Logged CPB Parameters</Name>
                    <Parameter>CpbLoggingSelector</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Markers</Name>
                    <Parameter>Marker1Name</Parameter>
                    <Parameter>Marker2Name</Parameter>
                    <Parameter>Marker3Name</Parameter>
                    <Parameter>Marker4Name</Parameter>
                    <Parameter>Marker5Name</Parameter>
                    <Parameter>Marker6Name</Parameter>
                    <Parameter>PreMarkerTime</Parameter>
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
                <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>CPBLoudness</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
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
        /// Return the parameter nodes that should be stored in Setup.xml as CDATA.
        /// </summary>
        /// <param name="slmGeneration">Current Slm generation.</param>
        /// <returns>Parameter nodes XML, or null if compatible with an earlier version.</returns>
        public static string SetupParameterNodes(SlmGeneration slmGeneration)
        {
            // Each Node refers to a group by its Name text from SetupParameterGroups, so renaming
            // a group there needs the same change here; the slmGeneration argument does not change
            // the result.
            return @"<View>
                <LocalName>GUI.LoggingCPBLight1_3.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.LoggingCPB.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>
                    <ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.LoggedBroadBand</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged Broadband Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging Broadband Parameters</ParameterGroup>
                        <Parameter>BroadbandLoggingParameter1</Parameter>
                        <Parameter>BroadbandLoggingParameter2</Parameter>
                        <Parameter>BroadbandLoggingParameter3</Parameter>
                        <Parameter>BroadbandLoggingParameter4</Parameter>
                        <Parameter>BroadbandLoggingParameter5</Parameter>
                        <Parameter>BroadbandLoggingParameter6</Parameter>
                        <Parameter>BroadbandLoggingParameter7</Parameter>
                        <Parameter>BroadbandLoggingParameter8</Parameter>
                        <Parameter>BroadbandLoggingParameter9</Parameter>
                        <Parameter>BroadbandLoggingParameter10</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.LoggedCPB</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged CPB Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging CPB Parameters</ParameterGroup>
                        <Parameter>CpbLoggingParameter1</Parameter>
                        <Parameter>CpbLoggingParameter2</Parameter>
                        <Parameter>CpbLoggingParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>
                </Node>
                <LocalHelp>HelpLight.LoggingSetupView</LocalHelp>
            </View>";
        }

        public override string UsingFrontend
        {
            // Names the frontend this model uses, as a fixed string.
            get { return "FrontendLoggingLight"; }
        }

        /// <summary>
        /// Returns a new array of three fixed license entries on each call; the instrumentType
        /// argument does not change the result.
        /// </summary>
        static public string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            string[] license = null;
            license = new string[]{"BZ7130", "BZ7132", "BZ7133"};

            return license;
        }
        public override string[] RequiredLicense
        {
            get
            {
                string[] license = null;

                // Starts from the default list, to which optional features may add entries below.
                license = DefaultRequiredLicense(this.model.InstrumentType);

                // Add license numbers if optional features are used
                if (soundRecordingParameterGroup.Parameters[WellKnownParameter.SoundRecordingMode] != null &&
                    (SoundRecordingMode)soundRecordingParameterGroup.Parameters[WellKnownParameter.SoundRecordingMode].Value != SoundRecordingMode.Off)
                {
                    // Sound recording adds its license only when the SoundRecordingMode parameter
                    // exists and its value is anything other than Off.
                    license = AddSoundRecording(license);
                }

                // Tone assessment adds its license only when the group exists, its status
                // parameter exists and is not Off, the machine exists and reports a tone license;
                // for example status on but no tone license leaves the three default entries
                // unchanged.
                if (cpbTAParameterGroup != null &&
                    cpbTAParameterGroup.Parameters[WellKnownParameter.CPBToneAssessmentStatus] != null &&
                    (CPBToneAssessmentState)cpbTAParameterGroup.Parameters[WellKnownParameter.CPBToneAssessmentStatus].Value != CPBToneAssessmentState.Off &&
                    measurementMachine != null && ((MeasurementMachineLoggingCPBLight1_3)measurementMachine).ToneLicense)
                {
                    license = AddToneAssessment(license);
                }

                // The result is either the default list or the list returned by the Add calls
                // above.
                return license;
            }
        }

        /// <summary>
        /// Register a static type for this model in the ProjectManager
        /// to support the serialization system.
        /// </summary>
        protected override void RegisterTemplateType()
        {
            // Copies the static template identity values into the instance fields used for project
            // registration.
            this.templateType = LoggingCPBLightThirdOctavesModel.TemplateModelTemplateType;
            this.templateTypeName = LoggingCPBLightThirdOctavesModel.TemplateModelTemplateTypeName;
            this.templateTypeVersion = LoggingCPBLightThirdOctavesModel.TemplateModelTemplateTypeVersion;
            // The description combines a fixed prefix with the version string looked up under the
            // "BZ7133" key.
            this.applicationDescription = "BZ7133 Version " + this.model.VersionInformation["BZ7133"];
        }

		#endregion

		#region interface support
        /// <summary>
        /// Get the string that uniquely identifies the template type of this model within BasicEnv.
        /// </summary>
		internal static string TemplateModelTemplateType
		{
			// Builds an assembly-qualified type name, the class's full name followed by a comma, a
			// space and the assembly's full name.
			get { Type t = typeof(LoggingCPBLightThirdOctavesModel); return t.FullName + ", " + t.Assembly.FullName; }
        }

        /// <summary>
        /// Get the human readable name of the template type of this model.
        /// </summary>
        internal static string TemplateModelTemplateTypeName
		{
			// The same text appears as the middle part of the setup view's LocalName in
			// SetupParameterNodes.
			get { return "LoggingCPBLight1_3"; }
		}

        /// <summary>
        /// Get the version string of the template type of this model.
        /// </summary>
        internal static string TemplateModelTemplateTypeVersion
        {
            // A fixed version string for the template type, stored by RegisterTemplateType.
            get { return "1.0"; }
        }
        #endregion
	}
}
