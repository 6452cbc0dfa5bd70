/*
 * Builds a logging sound-level-meter template model that ties setup parameters, output parameters,
 * a measurement machine, post-processing and user commands together around one shared model
 * object. The constructor works in a fixed order: it connects setup parameter groups to the
 * model's setup collection, fills the save and no-save parameter collections, creates the
 * measurement machine, and adds post-processing outputs and change handlers. Only after that does
 * it initialize the machine and register the commands that drive it. Static members return XML
 * strings describing setup parameter groups, a view whose nodes refer to those groups by name, the
 * license list and the template identity, and the instance overrides forward to them with the
 * model's instrument type.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Template model for the LoggingSLMMatronLight variant; it reuses the LoggingSLMModel base and
    /// supplies its own parameter groups, measurement machine, commands and setup XML.
    /// </summary>
    public class LoggingSLMMatronLightModel : LoggingSLMModel
    {
        /// <summary>
        /// Each step depends on the one before: the groups must be connected before the collections
        /// and machine read setup values, the machine must exist before post-processing, and
        /// Initialize runs only once every handler is attached.
        /// </summary>
        public LoggingSLMMatronLightModel ( ITemplateModelSupport model, bool measurementsSupported )
        : base ( model, BasicEnvTemplateModel.LoggingSLMMatronLight, measurementsSupported )
        {
            // The localization manager is read once and handed to every parameter group below.
            ILocalizationManager localization = model.Localization;

            // Every group follows the same two-step pattern: construct it, then ConnectTo the
            // model's single SetupParameters collection, so all groups share and publish into that
            // one collection.
            setupParameterGroup = new SetupParameterGroup ( localization );
            setupParameterGroup.ConnectTo ( model.SetupParameters );
            slmParameterGroup = new SLMParameterGroup ( localization, true );
            slmParameterGroup.ConnectTo ( model.SetupParameters );
            loggingSetupParameterGroup = new LoggingSetupParameterGroup ( localization );
            loggingSetupParameterGroup.ConnectTo ( model.SetupParameters );
            // Unlike the other groups, this one also receives the setup collection in its
            // constructor, in addition to being connected to it on the next line.
            loggingSetupNoSaveParameterGroup = new LoggingSetupNoSaveParameterGroup ( localization, model.SetupParameters );
            loggingSetupNoSaveParameterGroup.ConnectTo ( model.SetupParameters );
            loggingMarkerParameterGroup = new LoggingMarkerParameterGroup ( localization );
            loggingMarkerParameterGroup.ConnectTo ( model.SetupParameters );
            loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup ( localization );
            loggingSlmSetupParameterGroup.ConnectTo ( model.SetupParameters );
            internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(localization, 0);
            internalLevelTriggerSetupParameterGroup.ConnectTo ( model.SetupParameters );

            // Two input groups are created, one per channel, each given the instrument type and
            // its channel so that Ch1 and Ch2 get separate input settings in the shared
            // collection.
            inputParameterGroup = new InputParameterGroup ( localization, true, model.InstrumentType, TChannels.Ch1 );
            inputParameterGroup.ConnectTo ( model.SetupParameters );
            inputParameterGroupCh2 = new InputParameterGroup ( localization, true, model.InstrumentType, TChannels.Ch2 );
            inputParameterGroupCh2.ConnectTo ( model.SetupParameters );
            outputParameterGroup = new OutputParameterGroup ( localization, true );
            outputParameterGroup.ConnectTo ( model.SetupParameters );
            statisticsParameterGroup = new StatisticsParameterGroup ( localization, true );
            statisticsParameterGroup.ConnectTo ( model.SetupParameters );
            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup ( localization, true, model.InstrumentType );
            soundRecordingParameterGroup.ConnectTo ( model.SetupParameters );
            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup ( localization );
            triggerInputSetupParameterGroup.ConnectTo ( model.SetupParameters );
            occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup ( localization );
            occHealthSetupParameterGroup.ConnectTo ( model.SetupParameters );

            // Performance timing starts only after the setup groups are connected, so it measures
            // collection building, machine creation, post-processing and command registration, up
            // to the matching End call.
            ModelPerformance.Start ( ModelPerformanceType.LoggingSLMModelCreate );

            // The same output collection is passed to the parameter builders, the measurement
            // machine and both post-processing objects, and it also supplies the FullScaleLevel
            // parameters that get handlers below.
            IParameterCollection outputParameters = model.OutputParameters;

            // Create the parameter collections

            saveParameters = new ParameterCollection ();
            // Save and no-save parameters go into separate collections; the no-save collection is
            // added to again below by the post-processing objects, so it has to exist before they
            // run.
            CreateSaveParameters ( model, saveParameters, outputParameters );

            noSaveParameters = new ParameterCollection ();
            CreateNoSaveParameters ( model, noSaveParameters, outputParameters );

            // Create the measurement machine immediately to prevent out of order dependencies

            if ( measurementsSupported )
            {
                // The measurementsSupported flag chooses between the full logging machine and the
                // no-measurement variant; both take the same model, owner and output collection,
                // so the rest of the constructor treats them alike.
                measurementMachine = new MeasurementMachineLoggingMatronLight ( model, this, outputParameters, true );
            }
            else
            {
                measurementMachine = new NoMeasurementMachineLoggingMatronLight ( model, this, outputParameters );
            }

            // Now do the parameters dependent on the measurement machine
            postProcessing = new PostProcessing ( model, true, OutputParameterGroupIndex.Total ); // use this for pre-logging
            // The two PostProcessing instances differ only in the output group index: Total serves
            // pre-logging values and Logged serves logged data. Both add their outputs to the same
            // no-save collection, and only after the machine exists.
            loggingPostProcessing = new PostProcessing ( model, true, OutputParameterGroupIndex.Logged ); // use this for logged data
            postProcessing.CreateNoSaveParameters ( model, noSaveParameters, outputParameters );
            loggingPostProcessing.CreateNoSaveParameters ( model, noSaveParameters, outputParameters );

            // One handler is attached to the FullScaleLevel output of both channels. The Ch2
            // parameter name is the base name with Model.ChannelName(TChannels.Ch2) appended, so a
            // change on either channel reaches the same method.
            outputParameters["FullScaleLevel"].AfterChange += FullScaleLevelAfterChangeHandler;
            outputParameters["FullScaleLevel" + Model.ChannelName (TChannels.Ch2)].AfterChange += FullScaleLevelAfterChangeHandler;

            // The occupational-health post-processing works on the Total group, like the
            // pre-logging post-processing, and adds its outputs to the same no-save collection.
            postProcessingOccHealth = new PostProcessingOccHealth ( model, true, OutputParameterGroupIndex.Total ); // Occupational health connection here
            postProcessingOccHealth.CreateNoSaveParameters ( model, noSaveParameters, outputParameters );
            // ExposureTime and ReferenceTime are setup parameters from the occupational-health
            // group connected earlier; their handlers are attached after its post-processing
            // exists, so a change always has outputs to act on.
            model.SetupParameters["ExposureTime"].AfterChange += ExposureTimeAfterChangeHandler;
            model.SetupParameters["ReferenceTime"].AfterChange += ReferenceTimeAfterChangeHandler;

            // Initialization runs after all post-processing outputs and change handlers are in
            // place and before any command can reach the machine.
            measurementMachine.Initialize ();

            // Setup the commands

            model.Commands.Add ( new StartCommand ( model, measurementMachine ) );
            // Every command is built with the same model and measurement machine, so start, stop,
            // pause, markers and events all act on the single machine chosen above.
            model.Commands.Add ( new StopCommand ( model, measurementMachine ) );
            model.Commands.Add ( new ContinueCommand ( model, measurementMachine ) );
            model.Commands.Add ( new PauseContinueCommand ( model, measurementMachine ) );
            model.Commands.Add ( new PauseCommand ( model, measurementMachine ) );
            model.Commands.Add ( new ResetCommand ( model, measurementMachine ) );
            model.Commands.Add ( new BackEraseCommand ( model, measurementMachine ) );
            model.Commands.Add ( new EventCommand ( model, measurementMachine ) );
            model.Commands.Add ( new LightEventCommand ( model, measurementMachine ) );
            model.Commands.Add ( new SoundDragSelectCommand ( model, measurementMachine ) );
            model.Commands.Add ( new NextMarkerCommand ( model, measurementMachine ) );
            model.Commands.Add ( new PreviousMarkerCommand ( model, measurementMachine) );
            model.Commands.Add ( new MatronSwitchCommand ( model, measurementMachine) );

            // Set at the end of construction, once the machine and commands exist.
            UseWatchDog = true;

            // Closes the timing span opened before the parameter collections were built.
            ModelPerformance.End ( ModelPerformanceType.LoggingSLMModelCreate );
        }

        /// <summary>
        /// Fixed name of the frontend this model uses, whatever the instrument type.
        /// </summary>
        public override string UsingFrontend
        {
            get { return "FrontendLoggingMatronLight"; }
        }

        /// <summary>
        /// The named case falls through to default, so every instrument type gets the same
        /// single-element list; a new array is created on each call, so callers may change it
        /// without affecting later calls.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            switch ( instrumentType )
            {
                case InstrumentTypes.Type2250MatronLight:
                default:
                    return new string[] { "BZ7140" };
            }
        }

        /// <summary>
        /// Forwards to the static method with the model's current instrument type.
        /// </summary>
        public override string[] RequiredLicense
        {
            get { return DefaultRequiredLicense ( model.InstrumentType ); }
        }

        /// <summary>
        /// Copies the three static identity values into the base fields. The description is "BZ7140
        /// Version " followed by whatever the model's VersionInformation returns for that same key.
        /// </summary>
        protected override void RegisterTemplateType ()
        {
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;
            applicationDescription = "BZ7140 Version " + model.VersionInformation["BZ7140"];
        }   

        /// <summary>
        /// Forwards to the static overload with the model's instrument type, which that overload
        /// does not use.
        /// </summary>
        public override string SetupParameterGroups ()
        {
            return SetupParameterGroups ( model.InstrumentType );
        }

        /// <summary>
        /// Forwards to the static overload with the model's instrument type, which that overload
        /// does not use.
        /// </summary>
        public override string SetupParameterNodes ()
        {
            return SetupParameterNodes ( model.InstrumentType );
        }

        /// <summary>
        /// The same XML comes back for every instrument type. Each group's Name must exactly match
        /// a ParameterGroup reference in SetupParameterNodes, or that view node will have no group
        /// to show. LAeqTrendPeriods sits inside an XML comment and is not part of any group. One
        /// line is indented with tabs, which XML treats as ordinary whitespace.
        /// </summary>
        public static string SetupParameterGroups ( InstrumentTypes instrumentType )
        {
            string str =
                "<groups>        \r\n" +

                "                    <ParameterGroup>\r\n" +
                "                        <Name>_INTERNAL_ Frequency Weightings Full</Name>\r\n" +
                "                        <Parameter>BroadBandFreqWeight</Parameter>\r\n" +
                "                        <Parameter>PeakFreqWeight</Parameter>\r\n" +
                "                    </ParameterGroup>\r\n" +

                "                    <ParameterGroup>\r\n" +
                "                        <Name>_INTERNAL_ Measurement Control Full</Name>\r\n" +
                "                        <Parameter>TotalLoggingTimespan</Parameter>\r\n" +
                "                        <Parameter>LoggingPeriodTimespan-Logged</Parameter>\r\n" +
                "                        <Parameter>SyncLoggingPeriodsWithClock</Parameter>\r\n" +
                "                        <Parameter>LAeqdTPeriodTime</Parameter>\r\n" +
                "                        <Parameter>CICCheck</Parameter>\r\n" +
                "                    </ParameterGroup>\r\n" +

                "                    <ParameterGroup>\r\n" +
                "                        <Name>_INTERNAL_ Logged Broadband Parameters</Name>\r\n" +

                "                        <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>\r\n" +
                "                        <Parameter>Leq100msLogged</Parameter>\r\n" +
                "                        <Parameter>Inst100msLoggedFast</Parameter>\r\n" +
                "                        <Parameter>Inst100msLoggedSlow</Parameter>\r\n" +

                "                        <Parameter>_HEADLINE_LoggedBroadband</Parameter>\r\n" +
                "                        <Parameter>FullStatisticsLogged</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingSelector</Parameter>\r\n" +
                "                        <!--<Parameter>LAeqTrendPeriods</Parameter>-->\r\n" +

                "                    </ParameterGroup>\r\n" +
                "                    <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Markers</Name>\r\n" +
                "                        <Parameter>Marker1Name</Parameter>\r\n" +
                "                        <Parameter>Marker2Name</Parameter>\r\n" +
                "                        <Parameter>Marker3Name</Parameter>\r\n" +
                "                        <Parameter>Marker4Name</Parameter>\r\n" +
                "                        <Parameter>Marker5Name</Parameter>\r\n" +
                "                        <Parameter>Marker6Name</Parameter>\r\n" +
                "                        <Parameter>PreMarkerTime</Parameter>\r\n" +
                "                    </ParameterGroup>\r\n" +

                "                    <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Statistics Full</Name>\r\n" +
                "                        <Parameter>StatisticsBase</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile1</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile2</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile3</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile4</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile5</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile6</Parameter>\r\n" +
                "                        <Parameter>StatisticsPercentile7</Parameter>\r\n" +
                "                    </ParameterGroup>\r\n" +

                "                    <ParameterGroup>\r\n" +
                "                        <Name>_INTERNAL_ Input Full</Name>\r\n" +
                "                        <Parameter>TransducerId</Parameter>\r\n" +
                "                        <Parameter>SoundField</Parameter>\r\n" +
                "                        <Parameter>WindScreenCorrection</Parameter>\r\n" +
                "                    </ParameterGroup>\r\n" +

                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ OccupationalHealth Full</Name>\r\n" +
                "                    <Parameter>ExposureTime</Parameter>\r\n" +
                "                    <Parameter>ReferenceTime</Parameter>\r\n" +
                "                    <Parameter>ThresholdLevel</Parameter>\r\n" +
                "                    <Parameter>CriterionLevel</Parameter>\r\n" +
                "                    <Parameter>PeaksOverLevel</Parameter>\r\n" +
                "                    <Parameter>ExchangeRate</Parameter>\r\n" +
                "                    <Parameter>TimeWeightingUS</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +

                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ SoundRecording Full</Name>\r\n" +
                "                    <Parameter>SoundRecordingMode</Parameter>\r\n" +
                "                    <Parameter>SoundSampleFrequency</Parameter>\r\n" +
                "                    <Parameter>SoundRecordingFrequencyWeighting</Parameter>\r\n" +
                "                    <Parameter>SoundRecordingAutomaticGainControl</Parameter>\r\n" +
                "                    <Parameter>SoundBitsPerSample</Parameter>\r\n" +
                "                    <Parameter>MaxPeakRecordingLevel</Parameter>\r\n" +
                "                    <Parameter>PreRecordingTime</Parameter>\r\n" +
                "                    <Parameter>PostRecordingTime</Parameter>\r\n" +
                "\t\t\t\t    <Parameter>LimitedRecordingTime</Parameter>\r\n" +
                "                    <Parameter>MinimumRecordingTime</Parameter>\r\n" +
                "                    <Parameter>MaximumRecordingTime</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                </groups>";

            // The string is concatenated anew on each call.
            return str;
        }

        /// <summary>
        /// Returns the setup view; the instrument type is ignored. Nodes are listed in display
        /// order (input, frequency weightings, statistics, measurement control, logged broadband,
        /// markers, sound recording, occupational health), which differs from the order of the
        /// groups. The logged-broadband node also has a ParameterConfiguration naming "Logging
        /// Broadband Parameters" with ten parameter slots, a group not among those returned by
        /// SetupParameterGroups. The sound-recording node uses a GUI.LoggingCPB local-name key
        /// rather than a GUI.LoggingSLM one.
        /// </summary>
        public static string SetupParameterNodes ( InstrumentTypes instrumentType )
        {
            string str =
                "<View>\r\n" +
                "                <LocalName>GUI.LoggingSLMLight.SetupFullView</LocalName>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.Input</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.FrequencyWeightings</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.Statistics</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.MeasurementControl</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.LoggedBroadBand</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Logged Broadband Parameters</ParameterGroup>\r\n" +

                "                    <ParameterConfiguration>\r\n" +

                "                        <ParameterGroup>Logging Broadband Parameters</ParameterGroup>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter1</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter2</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter3</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter4</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter5</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter6</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter7</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter8</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter9</Parameter>\r\n" +
                "                        <Parameter>BroadbandLoggingParameter10</Parameter>\r\n" +

                "                    </ParameterConfiguration>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.Markers</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.SoundRecording</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingSLM.OccHealth</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +

                "                <LocalHelp>HelpMatronLight.LoggingSetupView</LocalHelp>\r\n" +

                "            </View>";

            // The string is concatenated anew on each call.
            return str;
        }

        /// <summary>
        /// Joins the type's full name and its assembly's full name with ", ", which is the
        /// assembly-qualified form Type.GetType accepts, for example
        /// "PRIROLOR.BasicEnv.Application.BasicEnv.LoggingSLMMatronLightModel, AssemblyName, ...".
        /// </summary>
        internal static String TemplateModelTemplateType
        {
            get
            {
                Type type = typeof ( LoggingSLMMatronLightModel );
                return type.FullName + ", " + type.Assembly.FullName;
            }
        }

        /// <summary>
        /// Short template type name copied into templateTypeName by RegisterTemplateType.
        /// </summary>
        internal static String TemplateModelTemplateTypeName
        {
            get { return "LoggingSLM-M"; }
        }

        /// <summary>
        /// Template version string copied into templateTypeVersion by RegisterTemplateType.
        /// </summary>
        internal static String TemplateModelTemplateTypeVersion
        {
            get { return "1.0"; }
        }
    }
}
