/*
 * Sets up the model behind a logging sound level meter template: it builds setup parameter groups,
 * output parameter collections, a measurement machine and its commands, and supplies XML that lays
 * out the setup screen. The constructor first connects every setup parameter group to the model's
 * SetupParameters. It then fills the save and no-save collections from the model's output
 * parameters, and picks a real or a no-op measurement machine based on the measurementsSupported
 * flag. It initializes that machine before any command is registered against it. Instruments of
 * generation G3 and later get one extra no-save parameter, one extra command and one extra Input
 * setup parameter.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// View Model for the logger
    /// </summary>
    public class LoggingSLMLightModel : LoggingSLMModel
    {
        /// <summary>
        /// Passes the LoggingSLMLight template identifier to the base class. From the parameter
        /// groups through to the registered commands, each step depends on the collections and
        /// machine created by the steps before it.
        /// </summary>
        public LoggingSLMLightModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.LoggingSLMLight, measurementsSupported)
        {
            // One localization manager is shared by every parameter group built below.
            ILocalizationManager localization = model.Localization;

            // Setup parameter groups
            setupParameterGroup = new SetupParameterGroup(localization);
            // Each group is constructed first and then connected to the same model.SetupParameters
            // collection, so all groups read and write one shared setup parameter store.
            this.setupParameterGroup.ConnectTo(model.SetupParameters);
            // Measurement control
            slmParameterGroup = new SLMParameterGroup(localization, true);
            this.slmParameterGroup.ConnectTo(model.SetupParameters);
            // Logging setup
            loggingSetupParameterGroup = new LoggingSetupParameterGroup(localization);
            this.loggingSetupParameterGroup.ConnectTo(model.SetupParameters);
            //Logging Setup, No Save
            loggingSetupNoSaveParameterGroup = new LoggingSetupNoSaveParameterGroup(localization, model.SetupParameters);
            this.loggingSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);
            // Markers
            loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(localization);
            this.loggingMarkerParameterGroup.ConnectTo(model.SetupParameters);
            //Logging SLM Setup Parameter Group
            loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(localization);
            this.loggingSlmSetupParameterGroup.ConnectTo(model.SetupParameters);
            // Internal level trigger
            internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(localization, 0);
            this.internalLevelTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);
            
            // Input
            inputParameterGroup = new InputParameterGroup(localization, true, this.model.InstrumentType, TChannels.Ch1); //Channel One
            this.inputParameterGroup.ConnectTo(model.SetupParameters);
            // The second input group differs from the first only in its channel argument. Both
            // groups are connected to the same setup collection.
            inputParameterGroupCh2 = new InputParameterGroup(localization, true, this.model.InstrumentType, TChannels.Ch2); //Channel Two
            this.inputParameterGroupCh2.ConnectTo(model.SetupParameters);
            // Output
            outputParameterGroup = new OutputParameterGroup(localization, true);
            this.outputParameterGroup.ConnectTo(model.SetupParameters);
            // Statistics
            statisticsParameterGroup = new StatisticsParameterGroup(localization, true);
            this.statisticsParameterGroup.ConnectTo(model.SetupParameters);
            // SoundRecording
            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, this.model.InstrumentType);
            this.soundRecordingParameterGroup.ConnectTo(model.SetupParameters);
            // TriggerInputSetupParameterGroup
            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localization);
            this.triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);  
            //OccHealth
            this.occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localization);
            this.occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);
            
            // This timing call is paired with ModelPerformance.End at the end of the constructor.
            // If any step in between throws, End is not reached.
            ModelPerformance.Start(ModelPerformanceType.LoggingSLMModelCreate);

            // The output parameters are used as an IParameterCollection: they are the source for
            // the save and no-save collections and for the FullScaleLevel handler lookups. The
            // object must therefore implement that interface, or the indexing below has nothing to
            // work on.
            IParameterCollection application = model.OutputParameters as IParameterCollection;
            // New save and no save collections, these must be filled by the PostProcessing classes
            saveParameters = new ParameterCollection();
            // Fresh, empty collections are created and then filled by static helpers on
            // LoggingSLMModel, using the output parameter collection as their source.
            LoggingSLMModel.CreateSaveParameters(model, saveParameters, application);   // LoggingSLM
            noSaveParameters = new ParameterCollection();
            // noSaveParameters keeps growing after this call. The trigger input voltage helper,
            // both PostProcessing instances and the occupational health post-processing all add to
            // it later, in that order.
            LoggingSLMModel.CreateNoSaveParameters(model, noSaveParameters, application);   // LoggingSLM
            // Only generation G3 and later add the trigger input voltage no-save parameter. This
            // matches the TriggerInputType entry that only the G3 setup group XML lists.
            if (model.SlmGeneration >= SlmGeneration.G3)
            {
                // The parameter is appended to the same noSaveParameters collection that
                // CreateNoSaveParameters filled just above.
                LoggingSLMModel.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, application);
            }

            // create the measurement machine
            // only active when measurements are supported
            if (measurementsSupported)
            {
                // When measurements are supported, the real logging machine is created. Both
                // variants receive this model and the output collection, so the commands below
                // work the same way whichever one is chosen.
                this.measurementMachine = new MeasurementMachineLoggingLight(model, this, application, true);
            }
            else
            {
                // Chosen when measurements are not supported. The commands registered below are
                // bound to this instance instead.
                this.measurementMachine = new NoMeasurementMachineLoggingLight(model, this, application);
            }

            // Statistics post processing
            postProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Total);     //LoggingSLM Frequency weighting
            // Differs from the instance above only in its output group index, Logged instead of
            // Total.
            loggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Logged);     //LoggingSLM Logging parameters    
            // Called after the LoggingSLM helpers have filled noSaveParameters, so these entries
            // are appended after them.
            postProcessing.CreateNoSaveParameters(model, noSaveParameters, application);
            // The Logged instance appends its entries after those of the Total instance.
            loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, application);

            (application)["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            (application)["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

            // Occupational Health
            postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);
            // Occupational health post-processing adds its own no-save parameters after both
            // statistics post-processing instances.
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, application);
            // ExposureTime and ReferenceTime must exist in SetupParameters, since they are indexed
            // here. Both are listed in the OccupationalHealth setup group below.
            model.SetupParameters["ExposureTime"].AfterChange += ExposureTimeAfterChangeHandler;
            // Subscribed in the same way as the ExposureTime handler on the line above.
            model.SetupParameters["ReferenceTime"].AfterChange += ReferenceTimeAfterChangeHandler;


            // ----- Measurement Machine for Logging and Commands -----
            measurementMachine.Initialize();    // Initialize the measurement machine

            // Every command shares the one measurement machine, which was already initialized on
            // the line above. Command order in model.Commands follows the order of these Add
            // calls.
            model.Commands.Add(new StartCommand(model, this.measurementMachine));
            model.Commands.Add(new StopCommand(model, this.measurementMachine));
            model.Commands.Add(new ContinueCommand(model, this.measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, this.measurementMachine));
            // Registered after PauseContinueCommand, following the Add order above.
            model.Commands.Add(new PauseCommand(model, this.measurementMachine));
            model.Commands.Add(new ResetCommand(model, this.measurementMachine));
            // Like the others, this command is bound to the machine chosen earlier, whether real
            // or no-op.
            model.Commands.Add(new BackEraseCommand(model, this.measurementMachine));
            model.Commands.Add(new EventCommand(model, this.measurementMachine));
            // Added right after EventCommand, with the same model and machine arguments.
            model.Commands.Add(new LightEventCommand(model, this.measurementMachine));
            model.Commands.Add(new SoundDragSelectCommand(model, this.measurementMachine));
            // The two marker navigation commands are added as a pair, next and then previous.
            model.Commands.Add(new NextMarkerCommand(model, this.measurementMachine));
            model.Commands.Add(new PreviousMarkerCommand(model, this.measurementMachine));

            //OccHealth
            if (model.SlmGeneration >= SlmGeneration.G3)
            {
                // Only generation G3 and later register this extra command, after all the common
                // ones.
                model.Commands.Add(new MatronSwitchCommand(model, this.measurementMachine));
            }

            // Set after all commands are registered. This is the last step before the timing call
            // ends.
            UseWatchDog = true;

            // Closes the timing span opened by ModelPerformance.Start above.
            ModelPerformance.End(ModelPerformanceType.LoggingSLMModelCreate);
        }
		
        /// <summary>
        /// Gets which frontend assembly and interface is to be used by the model
        /// </summary>
        public override string UsingFrontend
        {
            // Returns a fixed frontend name, whatever the model's state.
            get
            {
                return "FrontendLoggingLight";
            }
        }

        /// <summary>
        /// The instrumentType argument is not used, so every instrument type gets the same two
        /// license strings. A new array is built on each call, so callers can modify the result.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // The null assignment is replaced at once by the two-element array below.
            string[] licStrings = null;
            licStrings = new string[2];
            licStrings[0] = "BZ7130";
            licStrings[1] = "BZ7133";
            return licStrings;
        }

        /// <summary>
        /// Starts from the default license list and passes it through AddSoundRecording only when
        /// sound recording is turned on. Otherwise it returns the two defaults unchanged.
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                string[] licStrings = LoggingSLMLightModel.DefaultRequiredLicense(model.InstrumentType);
                // The null check covers a group that does not hold SoundRecordingMode. In that
                // case the extra license is not added and the cast below is skipped.
                if (soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null 
                    && (SoundRecordingMode)soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    // The array returned by AddSoundRecording replaces the local reference, and
                    // that array is what is returned.
                    licStrings = AddSoundRecording(licStrings);
                }
                return licStrings;
            }
        }
        
        /// <summary>
        /// Copies the three static template identifiers into the base class fields. It also builds
        /// the description text from the model's version entry under the BZ7133 key.
        /// </summary>
        protected override void RegisterTemplateType()
        {            
            templateType = LoggingSLMLightModel.TemplateModelTemplateType;
            templateTypeName = LoggingSLMLightModel.TemplateModelTemplateTypeName;
            templateTypeVersion = LoggingSLMLightModel.TemplateModelTemplateTypeVersion;
            // If VersionInformation has no usable BZ7133 entry, the description text depends on
            // what that indexer returns.
            this.applicationDescription = "BZ7133 Version " + model.VersionInformation["BZ7133"];
        }

        /// <summary>
        /// The instance override passes the model's own generation to the static version, so
        /// callers without an instance can get the same XML.
        /// </summary>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(model.SlmGeneration);
        }

        /// <summary>
        /// Same delegation pattern as SetupParameterGroups, using the model's generation.
        /// </summary>
        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(model.SlmGeneration);
        }

        /// <summary>
        /// Returns the setup parameter groups as XML. The two branches differ only in the Input
        /// Full group: G3 and later add TriggerInputType. Every other group is listed identically
        /// in both.
        /// </summary>
        public static string SetupParameterGroups(SlmGeneration slmGeneration)
        {
            if (slmGeneration >= SlmGeneration.G3)
            {
                // Group names here must match the ParameterGroup references in SetupParameterNodes
                // exactly, because the view finds its groups by those names.
                return @"<groups>        
                    <ParameterGroup>
                        <Name>_INTERNAL_ Frequency Weightings Full</Name>
                        <Parameter>BroadBandFreqWeight</Parameter>
                        <Parameter>PeakFreqWeight</Parameter>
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
                    </groups>";
            }
            else
            {
                // Used below G3. The Input Full group here lists TransducerId, SoundField and
                // WindScreenCorrection only.
                return @"<groups>        
                    <ParameterGroup>
                        <Name>_INTERNAL_ Frequency Weightings Full</Name>
                        <Parameter>BroadBandFreqWeight</Parameter>
                        <Parameter>PeakFreqWeight</Parameter>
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
                    </groups>";
            }
        }

        /// <summary>
        /// slmGeneration is not used, so every generation gets the same view layout. Generation
        /// differences show up only in the group contents returned by SetupParameterGroups.
        /// </summary>
        public static string SetupParameterNodes(SlmGeneration slmGeneration)
        {
            // Node order sets the order of the view, not the order of the groups. Input comes
            // first here, even though it is the sixth group in the groups XML.
            return @"<View>
                <LocalName>GUI.LoggingSLMLight.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.LoggingSLM.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.LoggedBroadBand</LocalName>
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
                    <LocalName>GUI.LoggingSLM.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <LocalHelp>HelpLight.LoggingSetupView</LocalHelp>
            </View>";
        }

        #region TemplateModelTypeName, TemplateModelType and TemplateModelTypeVersion
        /// <summary>
        /// Builds an assembly-qualified type name of the form
        /// "PRIROLOR.BasicEnv.Application.BasicEnv.LoggingSLMLightModel, " followed by the
        /// assembly's full name. That form is what Type.GetType accepts for loading the type by
        /// name.
        /// </summary>
        static internal string TemplateModelTemplateType
        {
            get
            {
                Type modelType = typeof(LoggingSLMLightModel);
                return modelType.FullName + ", " + modelType.Assembly.FullName;
            }
        }

        /// <summary>
        /// Fixed template name, copied into templateTypeName by RegisterTemplateType.
        /// </summary>
        static internal string TemplateModelTemplateTypeName
        {
            get
            {
                return "LoggingSLMLight";
            }
        }

        /// <summary>
        /// Fixed template version string, copied into templateTypeVersion by RegisterTemplateType.
        /// </summary>
        static internal string TemplateModelTemplateTypeVersion
        {
            get
            {
                return "1.0";
            }
        }
        #endregion
    }

}
