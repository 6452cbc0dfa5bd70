/*
 * Builds the light whole-octave logging CPB template model on top of LoggingCPBModel and loads
 * saved projects into it. The constructor connects the setup parameter groups to the model's setup
 * parameters. It then builds the save and no-save parameter collections and picks a measurement
 * machine. After that it creates the post processing objects, subscribes change handlers and
 * registers commands that all drive that one machine. LoadFromProject restores a setup and the
 * "Data" recording into the same parameters and then recalculates. Static XML strings describe the
 * setup parameter groups and the views that show them, keyed by group name.
 */
#region Using directives

using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Tools;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Logging CPB model for whole octaves (light version).
    /// </summary>
    public class LoggingCPBLightWholeOctavesModel : LoggingCPBModel, IBasicEnvTemplateModel
    {
        #region Constructor/destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="model">The underlying model</param>
        /// <param name="measurementsSupported">A value indicating if measurements are supported</param> 
        public LoggingCPBLightWholeOctavesModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.LoggingCPBLight1_1, measurementsSupported)
        {
            // Every parameter group below gets this same localization manager and connects to the
            // one shared model.SetupParameters collection, so all groups publish into and read
            // from a single setup parameter set.
            ILocalizationManager localization = model.Localization;

            // Create the groups to save in the setup data base
            setupParameterGroup = new SetupParameterGroup(localization);
            // Each group is connected at once after it is created. The save and no-save lists, the
            // machine and the handlers built further down then work with a setup collection that
            // already holds every group's parameters.
            setupParameterGroup.ConnectTo(model.SetupParameters);

            // The extra true argument is passed to several groups in this constructor. The class
            // does not use it again, so any change to it only affects the group's own behaviour.
            slmParameterGroup = new SLMParameterGroup(localization, true);
            slmParameterGroup.ConnectTo(model.SetupParameters);

            cpbParameterGroup = new CPBParameterGroup(localization, true);
            cpbParameterGroup.ConnectTo(model.SetupParameters);

            // The group type is written with its full namespace here, unlike the other groups.
            loggingSetupParameterGroup = new  PRIROLOR.BasicEnv.Application.LoggingSetupParameterGroup(localization);
            loggingSetupParameterGroup.ConnectTo(model.SetupParameters);

            // This group receives model.SetupParameters in its constructor as well as through
            // ConnectTo. Both calls are needed for the group to work as the others do.
            loggingSetupNoSaveParameterGroup = new LoggingSetupNoSaveParameterGroup(localization, model.SetupParameters);
            loggingSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);

            loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(localization);
            loggingMarkerParameterGroup.ConnectTo(model.SetupParameters);

            loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(localization);
            loggingSlmSetupParameterGroup.ConnectTo(model.SetupParameters);

            // The trailing 0 is passed to the group as given; nothing else in this class refers to
            // it.
            internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(localization, 0);
            internalLevelTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);

            loggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(localization);
            loggingCpbSetupParameterGroup.ConnectTo(model.SetupParameters);

            // Two input groups are created, one for TChannels.Ch1 and one for TChannels.Ch2. Each
            // takes the instrument type, so both channels get their input parameters from the same
            // instrument description.
            inputParameterGroup = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(model.SetupParameters);

            inputParameterGroupCh2 = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch2);
	        inputParameterGroupCh2.ConnectTo( model.SetupParameters );

            outputParameterGroup = new OutputParameterGroup(localization, true);
            outputParameterGroup.ConnectTo(model.SetupParameters);

            statisticsParameterGroup = new StatisticsParameterGroup(localization, true);
            statisticsParameterGroup.ConnectTo(model.SetupParameters);

            // The SoundRecordingMode parameter read by RequiredLicense comes through this group,
            // so it must exist before that property is used.
            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, model.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(model.SetupParameters);

            triggerInputSetupParameterGroup = 
                new TriggerInputSetupParameterGroup(localization);
	        triggerInputSetupParameterGroup.ConnectTo( model.SetupParameters );

            // The ExposureTime and ReferenceTime setup parameters subscribed to further down are
            // listed in the "_INTERNAL_ OccupationalHealth Full" group. They are looked up only
            // after this group has been connected.
            occHealthSetupParameterGroup = 
                new OccupationalHealthSetupParameterGroup(localization);
	        occHealthSetupParameterGroup.ConnectTo( model.SetupParameters );

            noiseParameterGroup = 
                new NoiseParameterGroup( localization );
	        noiseParameterGroup.ConnectTo( model.SetupParameters );

            // The timing starts after the groups are set up and ends at the last line of the
            // constructor. Only the parameter lists, machine, post processing and commands count
            // towards LoggingCPBModelCreate.
            ModelPerformance.Start(ModelPerformanceType.LoggingCPBModelCreate);

           
            // Every output-side step below shares this one output collection: the parameter lists,
            // the measurement machine, all post processing objects and the full scale
            // subscriptions.
            IParameterCollection customOutputParameters = model.OutputParameters;

            // Save parameter list.
            saveParameters = new ParameterCollection();
            // saveParameters is the list later handed to ParameterRecording in LoadFromProject.
            // Whatever is added here decides which stored values a loaded project restores.
            CreateSaveParameters(model, saveParameters, customOutputParameters);

            // NoSave parameter list.
            noSaveParameters = new ParameterCollection();
            // The no-save list is filled in several steps. This call adds the base parameters,
            // then the G3 trigger input voltage, then the total and logged post processing, then
            // occupational health. Every step adds to the same collection.
            CreateNoSaveParameters(model, noSaveParameters, customOutputParameters);

            // Trigger Input voltage is present. Add it
            if ( model.SlmGeneration >= SlmGeneration.G3 )
            {
			    // The same SlmGeneration.G3 test gates the TriggerInputType setup parameter in
			    // SetupParameterGroups and the MatronSwitchCommand below. A G3-or-later instrument
			    // gets all three, an older one none of them.
			    LoggingSLMModel.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, customOutputParameters);
            }

            // Which measurements machine?
            if (measurementsSupported)
                measurementMachine = new MeasurementMachineLoggingCPBLight1_1(model, this, customOutputParameters, measurementsSupported);
            else
                measurementMachine = new NoMeasurementMachineLoggingCPBLight1_1(model, this, customOutputParameters);

            // Create the post processing objects
            postProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Total);
            // Two PostProcessing objects are made from the same model, one for
            // OutputParameterGroupIndex.Total and one for OutputParameterGroupIndex.Logged. After
            // a project load only the Total one is asked to recalculate.
            loggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Logged);

            // Both post processing objects add into the same noSaveParameters collection after the
            // measurement machine has been created.
            postProcessing.CreateNoSaveParameters(model, noSaveParameters, customOutputParameters);
            loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, customOutputParameters);

            // Start automatically re-calculate when full scale setting is changed
            customOutputParameters["FullScaleLevel"].AfterChange += FullScaleLevelAfterChangeHandler;
	        // The same handler is attached to the channel 1 parameter and to the Ch2 one, whose
	        // name is "FullScaleLevel" plus Model.ChannelName(TChannels.Ch2). A change on either
	        // channel runs identical handling.
	        customOutputParameters["FullScaleLevel" + Model.ChannelName( TChannels.Ch2 )].AfterChange += FullScaleLevelAfterChangeHandler;

            // Occupational health post processing uses the Total group index, like postProcessing,
            // and also adds its parameters to the shared no-save list.
            postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, customOutputParameters);

            // Need to re-calculate if the exposure time or reference time changes
            model.SetupParameters["ExposureTime"].AfterChange += ExposureTimeAfterChangeHandler;
            // Both subscriptions use setup parameters rather than the output collection used for
            // the full scale handlers.
            model.SetupParameters["ReferenceTime"].AfterChange += ReferenceTimeAfterChangeHandler;

            // Initialize the machine
            measurementMachine.Initialize();

            // This object receives the measurement machine after Initialize has run on it. It is
            // created after the occupational health handlers and before any command is registered.
            postProcessingNoise = new PostProcessingNoise( model, true, measurementMachine );

            // Add the commands
            model.Commands.Add(new StartCommand(model, measurementMachine));
            // Every command gets the same model and measurementMachine. Start, stop, pause, reset,
            // marker and event actions from the user all act on the machine chosen above.
            model.Commands.Add(new StopCommand(model, measurementMachine));
            model.Commands.Add(new ContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseCommand(model, measurementMachine));
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new BackEraseCommand(model, measurementMachine));
            // Two event commands are registered, EventCommand and LightEventCommand, both bound to
            // the same machine.
            model.Commands.Add( new EventCommand( model, measurementMachine ) );
            model.Commands.Add( new LightEventCommand( model, measurementMachine ) );
            model.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));     
            // Marker navigation works in both directions through NextMarkerCommand and
            // PreviousMarkerCommand. The marker names they refer to are the Marker1Name to
            // Marker6Name parameters in the "_INTERNAL_ Markers" group.
            model.Commands.Add( new NextMarkerCommand( model, measurementMachine ) );
            model.Commands.Add( new PreviousMarkerCommand( model, measurementMachine ) );

            // Twelve commands are added for every generation. This thirteenth one is added only
            // when SlmGeneration is G3 or later.
            if ( model.SlmGeneration >= SlmGeneration.G3 )
            {
                model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
            }

            // The watchdog is switched on only after the machine, post processing and commands are
            // all in place.
            UseWatchDog = true;
            ModelPerformance.End(ModelPerformanceType.LoggingCPBModelCreate);
        }

        #endregion


        #region Private and protected methods

        /// <summary>
        /// Load a project (from disk)
        /// </summary>
        /// <param name="project">The project to load</param>
        /// <param name="loadTransducer">If true, transducer settings will be copied or retrieved from database using serial number</param> 
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer )
        {
            // Test for null
            if (project == null)
            {
                // The exception names the "project" argument. A null project is rejected before
                // timing starts or post processing state changes.
                throw new ArgumentNullException("project",
                    "BasicEnvModel.LoadFromProject - a project must be specified");
            }

            // The timing is closed on both return paths below, the missing-data path and the
            // normal path. On the normal path it ends before ReCalculate, so recalculation is not
            // counted in TemplateModelLoadFromProject.
            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);

            // The return value reflects only whether a setup table named SetupName was found. With
            // a "Data" recording but no setup, the method still reads the data, recalculates and
            // clears MomentaryOverload, yet returns false.
            bool returnValue = false;

            // PostprocessingResumeUpdate
            PostProcessingResumeUpdate(true);

            ((MeasurementMachineLoggingCPB)measurementMachine).TaiSILSetFrequencyNames();

            // Load setup
            IStorageFolder folder = project.StorageFolder;

            // Get (open) the setup table and load the data
            IStorageSetup setup = folder.GetSetup(SetupName);
            // With a setup present, LoadSetup receives true and the caller's loadTransducer flag,
            // which decides whether transducer settings are copied or retrieved by serial number.
            if (setup != null)
            {
                // Load parameters
                LoadSetup(setup, true, loadTransducer );
                setup = null;
                returnValue = true;
            }

            // Get (open) the recordings table and load the data
            IStorageRecording recording = folder.GetRecording("Data");
            // Without a "Data" recording the method suspends post processing and returns false at
            // once, even when the setup above loaded. The recalculation and the clearing of
            // MomentaryOverload below are then not reached.
            if (recording != null)
            {
                // Load new results
                IDataDescriptorCollection dataDescriptors = new DataDescriptorCollection();
                // The recording is read into the saveParameters collection built in the
                // constructor. The using block disposes the ParameterRecording as soon as Read
                // returns, before the measurement machine loads its own recordings.
                using(ParameterRecording storageRecording = new ParameterRecording(model, true, recording, saveParameters))
                {
                    // A fresh, empty DataDescriptorCollection is filled by Read and not used after
                    // this block.
                    storageRecording.Read(dataDescriptors);
                }
            }
            else
            {
                // Data missing
                PostProcessingSuspendUpdate();
                // On this path PostProcessingSuspendUpdate has already run, so the resume made at
                // the top of the method is matched on both exits.
                ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);
                return false;
            }

            // Calculate the measurement times -- no recalculation needed
            ((MeasurementMachineLoggingSLM)measurementMachine).LoadRecordings(project);

            // The current project is now saved. Important to see if automatic saving 
            // should be carried out or not
            currentProjectIsSaved = true;

            // PostprocessingSuspendUpdate
            PostProcessingSuspendUpdate();

            // Post processing update is suspended and the timing ended before ReCalculate(null)
            // runs over all loaded data for the Total group.
            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // ReCalculate that is:
            // Calculate on all loaded result data 
            postProcessing.ReCalculate(null);

            // Supposed to be off at the end of the load
            model.OutputParameters["MomentaryOverload"].ValueBoolean = false;
            
            // MomentaryOverload has already been forced to false after recalculation, so any value
            // it set is overwritten. The caller gets true only when the setup was found.
            return returnValue;
        }


        /// <summary>Returns a string containing an XML description of the parameter
        /// groups used by the model. The string can be used as it is when subclassing model.
        /// </summary>
        public override string SetupParameterGroups() 
        {
            // The instance overload forwards the model's own SlmGeneration to the static overload,
            // so the group list follows the connected instrument.
            return SetupParameterGroups(model.SlmGeneration);
        }

        /// <summary>Returns a string containing an XML description of the parameter
        /// nodes (hierarchical structure of setup parameters) used by the model. The
        /// string can be used as it is when sub classing model.
        /// </summary>
        public override string SetupParameterNodes()
        {
            // Forwards to the static overload in the same way as SetupParameterGroups.
            return SetupParameterNodes(model.SlmGeneration);
        }

        /// <summary>
        /// Builds the XML for ten named parameter groups. The names, such as "_INTERNAL_ Input
        /// Full", are the keys that SetupParameterNodes refers to, so renaming a group here needs
        /// the same change there.
        /// </summary>
        public static string SetupParameterGroups( SlmGeneration slmGeneration )
        {

            // The two strings returned below have the same ten groups with the same parameters
            // except one. In the G3-or-later case the "_INTERNAL_ Input Full" group also lists
            // TriggerInputType, which matches the trigger input voltage parameter and the command
            // added in the constructor for that generation.
            if ( slmGeneration >= SlmGeneration.G3)
            {
                // LAeqTrendPeriods sits inside an XML comment in the logged broadband group, so it
                // is not part of that group. The LimitedRecordingTime line is indented with tabs,
                // which XML treats as plain whitespace.
                return 
                "<groups>        \r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Frequency Weightings Full</Name>\r\n" +
                "                    <Parameter>BroadBandFreqWeight</Parameter>\r\n" +
                "                    <Parameter>PeakFreqWeight</Parameter>\r\n" +
                "                    <Parameter>CpbFreqWeight</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ BandWidth Full</Name>\r\n" +
                "                    <Parameter>CPBBandwidth</Parameter>\r\n" +
                "                    <Parameter>LACZeqLowerFrequency</Parameter>\r\n" +
                "                    <Parameter>LACZeqHigherFrequency</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Measurement Control Full</Name>\r\n" +
                "                    <Parameter>TotalLoggingTimespan</Parameter>\r\n" +
                "                    <Parameter>LoggingPeriodTimespan-Logged</Parameter>\r\n" +
                "                    <Parameter>SyncLoggingPeriodsWithClock</Parameter>\r\n" +
                "                    <Parameter>LAeqdTPeriodTime</Parameter>\r\n" +
                "                    <Parameter>CICCheck</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Logged Broadband Parameters</Name>\r\n" +
                "                    <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>\r\n" +
                "                    <Parameter>Leq100msLogged</Parameter>\r\n" +
                "                    <Parameter>Inst100msLoggedFast</Parameter>\r\n" +
                "                    <Parameter>Inst100msLoggedSlow</Parameter>\r\n" +
                "                    <Parameter>_HEADLINE_LoggedBroadband</Parameter>\r\n" +
                "                    <Parameter>FullStatisticsLogged</Parameter>\r\n" +
                "                    <Parameter>BroadbandLoggingSelector</Parameter>\r\n" +
                "                    <!--<Parameter>LAeqTrendPeriods</Parameter>-->\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Logged CPB Parameters</Name>\r\n" +
                "                    <Parameter>CpbLoggingSelector</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Markers</Name>\r\n" +
                "                    <Parameter>Marker1Name</Parameter>\r\n" +
                "                    <Parameter>Marker2Name</Parameter>\r\n" +
                "                    <Parameter>Marker3Name</Parameter>\r\n" +
                "                    <Parameter>Marker4Name</Parameter>\r\n" +
                "                    <Parameter>Marker5Name</Parameter>\r\n" +
                "                    <Parameter>Marker6Name</Parameter>\r\n" +
                "                    <Parameter>PreMarkerTime</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Statistics Full</Name>\r\n" +
                "                    <Parameter>StatisticsBase</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile1</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile2</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile3</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile4</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile5</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile6</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile7</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                <Name>_INTERNAL_ Input Full</Name>\r\n" +
                "                    <Parameter>TransducerId</Parameter>\r\n" +
                "                    <Parameter>SoundField</Parameter>\r\n" +
                "                    <Parameter>WindScreenCorrection</Parameter>\r\n" +
                "                    <Parameter>TriggerInputType</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                <Name>_INTERNAL_ OccupationalHealth Full</Name>\r\n" +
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
				"				    <Parameter>LimitedRecordingTime</Parameter>\r\n" +
                "                    <Parameter>MinimumRecordingTime</Parameter>\r\n" +
                "                    <Parameter>MaximumRecordingTime</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                </groups>";
            }
            else
            // No trigger
            {
                // This string matches the G3 one above group for group, without TriggerInputType
                // in the input group.
                return 
                "<groups>        \r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Frequency Weightings Full</Name>\r\n" +
                "                    <Parameter>BroadBandFreqWeight</Parameter>\r\n" +
                "                    <Parameter>PeakFreqWeight</Parameter>\r\n" +
                "                    <Parameter>CpbFreqWeight</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ BandWidth Full</Name>\r\n" +
                "                    <Parameter>CPBBandwidth</Parameter>\r\n" +
                "                    <Parameter>LACZeqLowerFrequency</Parameter>\r\n" +
                "                    <Parameter>LACZeqHigherFrequency</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Measurement Control Full</Name>\r\n" +
                "                    <Parameter>TotalLoggingTimespan</Parameter>\r\n" +
                "                    <Parameter>LoggingPeriodTimespan-Logged</Parameter>\r\n" +
                "                    <Parameter>SyncLoggingPeriodsWithClock</Parameter>\r\n" +
                "                    <Parameter>LAeqdTPeriodTime</Parameter>\r\n" +
                "                    <Parameter>CICCheck</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Logged Broadband Parameters</Name>\r\n" +
                "                    <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>\r\n" +
                "                    <Parameter>Leq100msLogged</Parameter>\r\n" +
                "                    <Parameter>Inst100msLoggedFast</Parameter>\r\n" +
                "                    <Parameter>Inst100msLoggedSlow</Parameter>\r\n" +
                "                    <Parameter>_HEADLINE_LoggedBroadband</Parameter>\r\n" +
                "                    <Parameter>FullStatisticsLogged</Parameter>\r\n" +
                "                    <Parameter>BroadbandLoggingSelector</Parameter>\r\n" +
                "                    <!--<Parameter>LAeqTrendPeriods</Parameter>-->\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Logged CPB Parameters</Name>\r\n" +
                "                    <Parameter>CpbLoggingSelector</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Markers</Name>\r\n" +
                "                    <Parameter>Marker1Name</Parameter>\r\n" +
                "                    <Parameter>Marker2Name</Parameter>\r\n" +
                "                    <Parameter>Marker3Name</Parameter>\r\n" +
                "                    <Parameter>Marker4Name</Parameter>\r\n" +
                "                    <Parameter>Marker5Name</Parameter>\r\n" +
                "                    <Parameter>Marker6Name</Parameter>\r\n" +
                "                    <Parameter>PreMarkerTime</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                    <Name>_INTERNAL_ Statistics Full</Name>\r\n" +
                "                    <Parameter>StatisticsBase</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile1</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile2</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile3</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile4</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile5</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile6</Parameter>\r\n" +
                "                    <Parameter>StatisticsPercentile7</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                <Name>_INTERNAL_ Input Full</Name>\r\n" +
                "                    <Parameter>TransducerId</Parameter>\r\n" +
                "                    <Parameter>SoundField</Parameter>\r\n" +
                "                    <Parameter>WindScreenCorrection</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                <ParameterGroup>\r\n" +
                "                <Name>_INTERNAL_ OccupationalHealth Full</Name>\r\n" +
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
				"				    <Parameter>LimitedRecordingTime</Parameter>\r\n" +
                "                    <Parameter>MinimumRecordingTime</Parameter>\r\n" +
                "                    <Parameter>MaximumRecordingTime</Parameter>\r\n" +
                "                </ParameterGroup>\r\n" +
                "                </groups>";
            }
        }


        /// <summary>
        /// Returns one view for every SlmGeneration. It has ten nodes, and each node's
        /// ParameterGroup names one of the ten groups from SetupParameterGroups. The node order
        /// differs from the group order, so node order alone sets the order of the setup view.
        /// </summary>
        public static string SetupParameterNodes( SlmGeneration slmGeneration )
        {
            // The two logging nodes also carry a ParameterConfiguration that names a separate
            // group and its slots. BroadbandLoggingParameter1 to BroadbandLoggingParameter10 give
            // ten broadband slots, and CpbLoggingParameter1 to CpbLoggingParameter3 give three CPB
            // slots.
            return
                "<View>\r\n" +
                "                <LocalName>GUI.LoggingCPBLight1_1.SetupFullView</LocalName>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.Input</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.FrequencyWeightings</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.Statistics</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.MeasurementControl</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.LoggedBroadBand</LocalName>\r\n" +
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
                "                    <LocalName>GUI.LoggingCPB.LoggedCPB</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Logged CPB Parameters</ParameterGroup>\r\n" +
                "                    <ParameterConfiguration>\r\n" +
                "                        <ParameterGroup>Logging CPB Parameters</ParameterGroup>\r\n" +
                "                        <Parameter>CpbLoggingParameter1</Parameter>\r\n" +
                "                        <Parameter>CpbLoggingParameter2</Parameter>\r\n" +
                "                        <Parameter>CpbLoggingParameter3</Parameter>\r\n" +
                "                    </ParameterConfiguration>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.Markers</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.SoundRecording</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <Node>\r\n" +
                "                    <LocalName>GUI.LoggingCPB.OccHealth</LocalName>\r\n" +
                "                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>\r\n" +
                "                </Node>\r\n" +
                "                <LocalHelp>HelpLight.LoggingSetupView</LocalHelp>\r\n" +
                "            </View>";
        }

        /// <summary>
        /// Used frontend
        /// </summary>
        public override string UsingFrontend
        {
            // The frontend name is a fixed string for this model and does not depend on generation
            // or instrument type.
            get { return "FrontendLoggingLight"; }
        }

        /// <summary>
        /// The required license
        /// </summary>
        public static string[] DefaultRequiredLicense( InstrumentTypes instrumentType )
        {
            // A new three-element array is built on each call, so a caller that changes the array
            // does not affect later calls.
            string[] requiredCodes = null;
            requiredCodes = new string[3];
            requiredCodes[0] = "BZ7130";
            requiredCodes[1] = "BZ7131";
            requiredCodes[2] = "BZ7133";
            return requiredCodes;
        }

        /// <summary>
        /// The required license, including sound recording when enabled
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                // get the model Required Licence Code List depending on SoundRecording Mode
                string[] requiredCodes = null;
                // Starts from the three default codes for the model's instrument type.
                requiredCodes = DefaultRequiredLicense( model.InstrumentType );

                // The SoundRecordingMode parameter is checked for existence before its value is
                // read. When it is absent the three default codes are returned unchanged.
                if ( soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null)
                {
                    // The value is cast to SoundRecordingMode. Any mode other than
                    // SoundRecordingMode.Off passes the codes through AddSoundRecording, and its
                    // result replaces the array.
                    if ((SoundRecordingMode)soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                    {
                        requiredCodes = AddSoundRecording( requiredCodes );
                    }
                }
                // Example: with SoundRecordingMode set to Off, the result is the three codes from
                // DefaultRequiredLicense. With any other mode, it is whatever AddSoundRecording
                // returns for those three codes.
                return requiredCodes;
            }
        }
        #endregion


        #region IBasicEnvTemplateModel Members

        /// <summary>
        /// Register the template type that is running
        /// </summary>
        protected override void RegisterTemplateType()
        {
            // The three template fields are filled from the static properties below, so the
            // instance and any static lookup report the same type, name and version.
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;
            // The description joins a fixed prefix with the entry stored under "BZ7133" in the
            // model's version information.
            applicationDescription = "BZ7133 Version " + model.VersionInformation["BZ7133"];
        }

        internal static string TemplateModelTemplateType
        {
            get
            {
                // The string has the form "Namespace.TypeName, AssemblyFullName", the
                // assembly-qualified format that Type.GetType accepts. Here that is
                // "PRIROLOR.BasicEnv.Application.BasicEnv.LoggingCPBLightWholeOctavesModel"
                // followed by a comma and the assembly's full name.
                Type type = typeof(LoggingCPBLightWholeOctavesModel);
                return type.FullName + ", " + type.Assembly.FullName;
            }
        }

        internal static string TemplateModelTemplateTypeName
        {
            // The same text appears as the model key in the constructor's base call and in the
            // view's "GUI.LoggingCPBLight1_1.SetupFullView" local name.
            get { return "LoggingCPBLight1_1"; }
        }

        internal static string TemplateModelTemplateTypeVersion
        {
            // The version is a fixed string and is written into templateTypeVersion by
            // RegisterTemplateType.
            get { return "1.0"; }
        }

        #endregion
    }
}
