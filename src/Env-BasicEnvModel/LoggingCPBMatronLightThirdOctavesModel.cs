/*
 * Builds a logging template model for one-third-octave CPB measurement. The constructor creates
 * each setup parameter group and connects it to the model's shared setup parameters. It then fills
 * save and no-save parameter collections from the output parameters, picks a real or a no-op
 * measurement machine, attaches post-processors and change handlers, and registers commands that
 * all drive that one machine. LoadFromProject restores a stored setup and the "Data" recording
 * into those collections, loads the machine's recordings, recalculates, and then reconciles the
 * tone option with the licence. The static XML strings describe parameter groups and a tree view
 * that refers to those groups by name, so names must match in both strings.
 */
using System;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class LoggingCPBMatronLightThirdOctavesModel : LoggingCPBModel, IBasicEnvTemplateModel
    {
        /// <summary>
        /// Wires the whole model in a fixed order: parameter groups first, then parameter
        /// collections, then the measurement machine, then post-processors and handlers, then
        /// Initialize, then the noise post-processor and commands. Later steps use objects built by
        /// earlier ones; for example, the commands and PostProcessingNoise need measurementMachine,
        /// and the handlers need the output and setup parameters. The base constructor receives the
        /// LoggingCPBMatronLight1_3 template kind and the measurementsSupported flag.
        /// </summary>
        public LoggingCPBMatronLightThirdOctavesModel( ITemplateModelSupport model, bool measurementsSupported )
            : base( model, BasicEnvTemplateModel.LoggingCPBMatronLight1_3, measurementsSupported )
        {
            // The explicit cast throws InvalidCastException if the supplied support object does
            // not also implement IModel, so construction fails before any group is created.
            IModel mdl = (IModel)model; // Cache the cast

            // Parameter Group creation
            setupParameterGroup = new SetupParameterGroup(mdl.Localization);
            setupParameterGroup.ConnectTo(mdl.SetupParameters);

            slmParameterGroup = new SLMParameterGroup(mdl.Localization, true);
            slmParameterGroup.ConnectTo(mdl.SetupParameters);

            cpbParameterGroup = new CPBParameterGroup(mdl.Localization, true);
            cpbParameterGroup.ConnectTo(mdl.SetupParameters);

            loggingSetupParameterGroup = new LoggingSetupParameterGroup(mdl.Localization);
            loggingSetupParameterGroup.ConnectTo(mdl.SetupParameters);

            // Unlike the other groups, this one also receives the setup parameter collection in
            // its constructor, as well as being connected to it afterwards.
            loggingSetupNoSaveParameterGroup = new LoggingSetupNoSaveParameterGroup(mdl.Localization, mdl.SetupParameters);
            loggingSetupNoSaveParameterGroup.ConnectTo(mdl.SetupParameters);

            loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(mdl.Localization); //PreMarkerTime
            loggingMarkerParameterGroup.ConnectTo(mdl.SetupParameters);

            loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(mdl.Localization);
            loggingSlmSetupParameterGroup.ConnectTo(mdl.SetupParameters);

            internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(mdl.Localization, 0);
            internalLevelTriggerSetupParameterGroup.ConnectTo(mdl.SetupParameters);

            loggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(mdl.Localization);
            loggingCpbSetupParameterGroup.ConnectTo(mdl.SetupParameters);

            // The input group is created twice, once for channel Ch1 and once for Ch2, with
            // identical settings apart from the channel argument.
            inputParameterGroup = new InputParameterGroup(mdl.Localization, true, mdl.InstrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(mdl.SetupParameters);

            inputParameterGroupCh2 = new InputParameterGroup(mdl.Localization, true, mdl.InstrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(mdl.SetupParameters);

            outputParameterGroup = new OutputParameterGroup(mdl.Localization, true); // CpbFrequencyWeighting is setup here
            outputParameterGroup.ConnectTo(mdl.SetupParameters);

            statisticsParameterGroup = new StatisticsParameterGroup(mdl.Localization, true);
            statisticsParameterGroup.ConnectTo(mdl.SetupParameters);

            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(mdl.Localization, true, mdl.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(mdl.SetupParameters);

            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(mdl.Localization);
            triggerInputSetupParameterGroup.ConnectTo(mdl.SetupParameters);

            occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(mdl.Localization); // AP, T5, CtTime, CtLevel, PkLevel, ExcRate, TWeight
            occHealthSetupParameterGroup.ConnectTo(mdl.SetupParameters);

            cpbTAParameterGroup = new CPBTAParameterGroup(mdl.Localization, mdl.InstrumentType); //CPBToneAssessmentStatus, CPBToneCheckF
            cpbTAParameterGroup.ConnectTo(mdl.SetupParameters);

            noiseParameterGroup = new NoiseParameterGroup(mdl.Localization); // NLThreshold, NLMaxLevel
            noiseParameterGroup.ConnectTo(mdl.SetupParameters);

            // Timing starts only after the parameter groups exist, so their creation is not
            // counted in the LoggingCPBModelCreate measurement that ends at the bottom of the
            // constructor.
            ModelPerformance.Start(ModelPerformanceType.LoggingCPBModelCreate);

            // Create portable copies of the parameter collections
            IParameterCollection outputParams = mdl.OutputParameters;

            // The base class's static helper fills saveParameters from the model's output
            // parameters. LoadFromProject later reads the "Data" recording into this same
            // collection.
            saveParameters = new ParameterCollection();
            LoggingCPBModel.CreateSaveParameters(model, saveParameters, outputParams);

            // noSaveParameters is filled here and then extended by each post-processor below. All
            // of them add their entries into this one collection instead of keeping separate ones.
            noSaveParameters = new ParameterCollection();
            LoggingCPBModel.CreateNoSaveParameters(model, noSaveParameters, outputParams);

            // When measurements are supported, the real measurement machine is used and the flag
            // is passed on; otherwise a no-measurement machine of the same family is created.
            // Commands and post-processing see only the measurementMachine field, so they are
            // wired the same way in both cases.
            if (measurementsSupported)
            {
                measurementMachine = new MeasurementMachineLoggingCPBMatronLight1_3(model, this, outputParams, measurementsSupported);
            }
            else
            {
                measurementMachine = new NoMeasurementMachineLoggingCPBMatronLight1_3(model, this, outputParams);
            }

            // Two post-processors are created, one for the Total output group and one for the
            // Logged group. Both add their no-save parameters to the shared collection.
            postProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Total);
            loggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Logged);
            postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParams);
            loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParams);


            // The same handler is attached to both channels' full-scale level. The Ch2 parameter
            // name is formed by appending Model.ChannelName(TChannels.Ch2) to "FullScaleLevel".
            outputParams["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            outputParams["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

            // Occupational-health post-processing is bound to the Total output group and adds its
            // own no-save parameters.
            postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParams);

            // Init measurement machine
            mdl.SetupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(ExposureTimeAfterChangeHandler);
            // Both setup handlers are subscribed before measurementMachine.Initialize() runs, so
            // any change that initialization makes to these parameters already reaches them.
            mdl.SetupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(ReferenceTimeAfterChangeHandler);
            measurementMachine.Initialize();

            // The noise post-processor is created after Initialize and receives the already
            // initialized measurement machine.
            postProcessingNoise = new PostProcessingNoise(model, true, measurementMachine);

            // Register commands
            mdl.Commands.Add(new StartCommand(model, measurementMachine));
            // Every registered command gets the same model and the same measurementMachine
            // instance. The start, stop, pause, reset, marker and event actions therefore all act
            // on one shared state machine.
            mdl.Commands.Add(new StopCommand(model, measurementMachine));
            mdl.Commands.Add(new ContinueCommand(model, measurementMachine));
            mdl.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            mdl.Commands.Add(new PauseCommand(model, measurementMachine));
            mdl.Commands.Add(new ResetCommand(model, measurementMachine));
            mdl.Commands.Add(new BackEraseCommand(model, measurementMachine));
            mdl.Commands.Add(new EventCommand(model, measurementMachine));
            mdl.Commands.Add(new LightEventCommand(model, measurementMachine));
            mdl.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));
            mdl.Commands.Add(new NextMarkerCommand(model, measurementMachine));
            mdl.Commands.Add(new PreviousMarkerCommand(model, measurementMachine));
            mdl.Commands.Add(new MatronSwitchCommand(model, measurementMachine));

            // Enables the watchdog inherited from the base model for this template.
            this.UseWatchDog = true;

            ModelPerformance.End(ModelPerformanceType.LoggingCPBModelCreate);
        }

        /// <summary>
        /// Retrieves setup and recording data from persistent storage.
        /// </summary>
        /// <param name="project">The source project.</param>
        /// <param name="loadTransducer">Select if transducer should be loaded from the project</param>
        /// <returns>True if the setup was loaded, otherwise false = recording used.</returns>
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            // The machine is cast to MeasurementMachineLoggingCPB, and its tone processor is read
            // before the project argument is checked. toneProc may be null, which the licence
            // check near the end allows for.
            ToneProcessing toneProcessing = ((MeasurementMachineLoggingCPB)measurementMachine).toneProc;

            // A null project raises ArgumentNullException before any timing starts or
            // post-processing is resumed.
            if (project == null)
            {
                throw new ArgumentNullException("project", "BasicEnvModel.LoadFromProject - a project must be specified");
            }
            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);

            // retval becomes true only when a stored setup was found and loaded. It stays false
            // when only a recording exists.
            bool retval = false;

            // Avoid overwriting FullScaleLevels
            PostProcessingResumeUpdate(true);

            ((MeasurementMachineLoggingCPB)measurementMachine).TaiSILSetFrequencyNames();

            // Both the setup and the "Data" recording are looked up in the project's storage
            // folder.
            IStorageFolder folder = project.StorageFolder;

            // Read LoggingSetup if there
            IStorageSetup setup = folder.GetSetup(SetupName);
            // A missing setup is not an error: loading continues with the recording alone, and the
            // method then returns false.
            if (setup != null)
            {
                // The setup is loaded with the caller's loadTransducer choice passed through.
                LoadSetup(setup, true, loadTransducer);
                // The local reference is cleared once the setup has been applied; it is not used
                // after this point.
                setup = null;
                retval = true;
            }


            // Read recording
            IStorageRecording loggingRecording = folder.GetRecording("Data");
            // If the project has no "Data" recording, the method suspends post-processing again
            // and returns false here even when a setup was just loaded. It then skips loading the
            // measurement recordings, the recalculation, the tone licence handling and the
            // MomentaryOverload reset.
            if (loggingRecording != null)                 // Start recording from last time
            {
                // The recording is read into saveParameters, the collection filled in the
                // constructor. The using block disposes the ParameterRecording as soon as the read
                // finishes. The descriptors collection is local and is discarded after the read.
                IDataDescriptorCollection descriptors = new DataDescriptorCollection();
                using (ParameterRecording recording = new ParameterRecording(model, true, loggingRecording, saveParameters))
                {
                    recording.Read(descriptors);
                }
            }
            else
            {
                PostProcessingSuspendUpdate();
                ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);
                return false;
            }

            ((MeasurementMachineLoggingSLM)measurementMachine).LoadRecordings(project);

            // The project is flagged as saved, since its state now matches what is stored.
            currentProjectIsSaved = true;

            // Suspend update of post processing again at the end of the load.
            PostProcessingSuspendUpdate();

            // Timing ends before ReCalculate, so the recalculation and the licence steps are not
            // counted in the load time.
            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // Calc with last read parameters
            postProcessing.ReCalculate(null);

            // Check if TV computation is licensed
            if (toneProcessing != null)
            {
                // This runs only when the machine has a tone processor; otherwise the licence
                // state checked below is whatever the machine already holds.
                toneProcessing.CheckForToneAssessmentLicense();
            }

            // If not licensed, set active to false.
            if (!(((MeasurementMachineLoggingCPB)measurementMachine).ToneLicense) && ((IModel)model).SetupParameters["ToneOptionSelected"] != null)
            {
                ((IModel)model).SetupParameters["ToneOptionSelected"].Value = false;
            }

            //Important: MomentaryOverload not parameter, must get cleared when file gets loaded
            model.OutputParameters["MomentaryOverload"].ValueBoolean = false; // clear
            // Worked cases: with both a setup and "Data" the result is true; with "Data" but no
            // setup it is false; with no "Data" the early return above gives false whether or not
            // a setup was loaded.
            return retval;
        }

        /// <summary>
        /// Returns a string including the P2P setup parameters for this model
        /// </summary>
        /// <returns></returns>
        public override string SetupParameterGroups()
        {
            // Delegates to the static overload with the model's instrument type; that overload
            // returns the same XML whatever type it is given.
            return SetupParameterGroups(model.InstrumentType);
        }

        /// <summary>
        /// Returns a string defining the tree view structure of the setup parameters
        /// </summary>
        /// <returns></returns>
        public override string SetupParameterNodes()
        {
            // Delegates to the static node overload with the model's instrument type; the returned
            // view does not depend on that argument.
            return SetupParameterNodes(model.InstrumentType);
        }

        /// <summary>
        /// Returns a string providing an appropriate set of P2P setup parameter groups used to communicate with the client.
        /// </summary>
        /// <returns></returns>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            // Each ParameterGroup lists parameter names under a Name. The "_INTERNAL_ ..." names
            // are the keys that the node view in SetupParameterNodes refers to, so renaming a
            // group here needs the same change there.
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
                <Parameter>CPBToneDMStandard</Parameter>
            </ParameterGroup>
            </groups>";
        }

        /// <summary>
        /// Returns a string providing an appropriate set of P2P setup parameter node definitions used to communicate with the client.
        /// </summary>
        /// <returns></returns>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            // Defines the setup tree: each Node has a localization key and the name of a group
            // from SetupParameterGroups. The two ParameterConfiguration blocks list selectable
            // parameter slots: ten for broadband logging and three for CPB logging.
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
                <LocalHelp>HelpMatronLight.LoggingSetupView</LocalHelp>
            </View>";
        }

        /// <summary>
        /// actually used frontend type
        /// </summary>
        public override string UsingFrontend
        {
            // Names the frontend type used with this template as a fixed string.
            get { return "FrontendLoggingMatronLight"; }
        }

        /// <summary>
        /// All licenses required by the setup of the template. Must be kept updated when licenses are added.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // The instrumentType argument is not used; every call returns a new one-element array
            // containing "BZ7141".
            string[] retVal = null;

            retVal = new string[] { "BZ7141" };

            return retVal;
        }

        /// <summary>
        /// All licenses required by the setup of the template. Must be kept updated when licenses are added.
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                // Starts from the base licence list for the model's instrument type.
                string[] retVal = DefaultRequiredLicense(((IModel)model).InstrumentType);

                // Add tone assessment license when tone assessment is active and licensed.
                if ((cpbTAParameterGroup != null &&
                    cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"] != null &&
                    (CPBToneAssessmentState)cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"].Value != CPBToneAssessmentState.Off) &&
                    measurementMachine != null &&
                    ((MeasurementMachineLoggingCPBMatronLight1_3)measurementMachine).ToneLicense)
                {
                    // AddToneAssessment receives the base array and its result replaces retVal;
                    // with the tone licence held and the status not Off, the returned list grows
                    // beyond the single "BZ7141" entry.
                    retVal = AddToneAssessment(retVal);
                }

                return retVal;
            }
        }

        // Template model type registration info
        protected override void RegisterTemplateType()
        {
            // Copies the static registration values into the inherited fields, so instances and
            // static callers report the same type, name and version.
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;
            // The description is "BZ7141 Version " followed by the model's version information
            // entry for the "BZ7141" key.
            applicationDescription = "BZ7141 Version " + model.VersionInformation["BZ7141"];
        }

        internal static string TemplateModelTemplateType
        {
            get
            {
                Type classInfo;
                classInfo = typeof(LoggingCPBMatronLightThirdOctavesModel);
                // Joining the type's FullName and its assembly's FullName with ", " gives the
                // assembly-qualified name form that Type.GetType can resolve, for example
                // "PRIROLOR.BasicEnv.Application.BasicEnv.LoggingCPBMatronLightThirdOctavesModel,
                // <assembly full name>".
                return classInfo.FullName + ", " + classInfo.Assembly.FullName;
            }
        }

        internal static string TemplateModelTemplateTypeName
        {
            get
            {
                // Fixed short template name returned to registration.
                return "LoggingCPB-M1_3";
            }
        }

        internal static string TemplateModelTemplateTypeVersion
        {
            get
            {
                // Fixed template version string returned to registration.
                return "1.0";
            }
        }
    }
}
