/*
 * Adds a second input channel to the building-acoustics environment model. The constructor
 * connects setup parameter groups for both channels and builds the save collections for channel 1
 * and for "-Ch2". It also creates the measurement machine, hooks parameter and project events and
 * registers the commands, all sharing that one machine. Saving is split in two steps.
 * SetSaveVariables, together with the base class, fills the relation fields relationSave,
 * relationSave2, relationNameSave, relationNameSave2 and twoChannels, and SaveRelation then reads
 * those fields to write one recording per channel. FunctionSaveParameters and
 * DualFunctionSaveParameters decide which parameters go into each recording. The static LoadSetup
 * reads a setup file into given parameter collections and does not depend on any instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
    /// <summary>
    /// EnvironmentModel for building acoustics (BA)
    /// </summary>
    public class DualChBAModel : BAModel, IBasicEnvTemplateModel {
        // used for checking when relations in L1 and L2 have to be synchronized (multichannel only)
        private bool newRelations;
        /// <summary>
        /// Channel-2 copies of the save-only transducer and calibration parameters.
        /// CreateExtraSaveParameters fills them, and they are written with the channel-2 recording.
        /// </summary>
        protected IParameterCollection extraSaveParametersCh2;
        /// <summary>
        /// Channel-2 level parameters, "Leq-Ch2" and "LeqStatus-Ch2". They are used for the second
        /// recording of every function except T2.
        /// </summary>
        protected IParameterCollection saveParametersLeqCh2;
        /// <summary>
        /// Channel-2 reverberation parameters: elapsed time, start and stop time, decay, and three
        /// entries for each named RT result. They go into the channel-2 recording only when the
        /// function is T2.
        /// </summary>
        protected IParameterCollection saveParametersRTCh2;

        /// <summary>
        /// Constructs a new instance of the model class.
        /// <remarks>If an exception is thrown by the constructor 
        /// (eg. inherrited classes), please make sure that Dispose() is called</remarks>
        /// </summary>
        /// <param name="model"></param>
        public DualChBAModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.DualChannelBuildingAcoustics, measurementsSupported) {
            // Every group built below takes the same localization manager and is then connected to
            // model.SetupParameters. A group's parameters only exist in the model's setup
            // collection after its ConnectTo call.
            ILocalizationManager lm = model.Localization;
            setupParameterGroup = new SetupParameterGroup(lm, TimeSpan.FromSeconds(1), TimeSpan.FromHours(1));
            setupParameterGroup.ConnectTo(model.SetupParameters);
            slmParameterGroup = new SLMParameterGroup(lm, true);
            slmParameterGroup.ConnectTo(model.SetupParameters);
            // The channel-1 input group. The next group uses the same arguments except
            // TChannels.Ch2, so each channel keeps its own input settings.
            inputParameterGroup = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch1, true);
            inputParameterGroup.ConnectTo(model.SetupParameters);
            inputParameterGroupCh2 = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch2, true);
            inputParameterGroupCh2.ConnectTo(model.SetupParameters);
            outputParameterGroup = new OutputParameterGroup(lm, true);
            outputParameterGroup.ConnectTo(model.SetupParameters);
            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, true, model.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(model.SetupParameters);
            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);
            // The constructor's group for saved building-acoustics settings. LoadSetup builds the
            // same group with the same flag.
            buildingAcousticsSetupParameterGroup = new BuildingAcousticsSetupParameterGroup(model.Localization, true);
            buildingAcousticsSetupParameterGroup.ConnectTo(model.SetupParameters);
            // A companion group of building-acoustics settings that is connected here but is not
            // among the groups LoadSetup reads from a file.
            buildingAcousticsSetupNoSaveParameterGroup = new BuildingAcousticsSetupNoSaveParameterGroup(model.Localization);
            buildingAcousticsSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);
            // There are two generator groups: the one assigned to generatorSetupParameterGroupBAL
            // is built with the extra true flag, and the other uses the default constructor.
            // LoadSetup creates the same pair in the same way.
            generatorSetupParameterGroupBAL = new GeneratorSetupParameterGroup(model.Localization, true);
            generatorSetupParameterGroupBAL.ConnectTo(model.SetupParameters);
            generatorSetupParameterGroup = new GeneratorSetupParameterGroup(model.Localization);
            generatorSetupParameterGroup.ConnectTo(model.SetupParameters);

            // Each creation helper below receives this output collection together with the target
            // collection, so the parameters it creates are reachable both through the model's
            // outputs and through the save lists.
            IParameterCollection outPars = model.OutputParameters;
            // Seven save collections are created empty here: the first four for channel 1 and the
            // last three for channel 2. The two helper calls below fill them.
            saveParameters = new ParameterCollection();
            saveParametersLeq = new ParameterCollection();
            saveParametersRT = new ParameterCollection();
            extraSaveParameters = new ParameterCollection();
            saveParametersLeqCh2 = new ParameterCollection();
            saveParametersRTCh2 = new ParameterCollection();
            extraSaveParametersCh2 = new ParameterCollection();
            // updateAxisDescriptorParameters is contained in saveParameters
            updateAxisDescriptorParameters = new ParameterCollection();
            // Fills the channel-1 collections. Any parameter that needs an axis update is also
            // added to updateAxisDescriptorParameters.
            CreateSaveParameters(model, saveParameters, outPars, saveParametersLeq, saveParametersRT, extraSaveParameters, updateAxisDescriptorParameters);
            // Fills the channel-2 collections and appends to the same
            // updateAxisDescriptorParameters list. That list therefore holds entries for both
            // channels.
            CreateExtraSaveParameters(model, outPars, saveParametersLeqCh2, saveParametersRTCh2, extraSaveParametersCh2, updateAxisDescriptorParameters);
            
            // saveParametersAll is the union of all seven collections. It is built after both
            // helpers have run, so it contains the channel-2 entries too. No duplicate check is
            // made, so a parameter held by two collections would appear twice.
            saveParametersAll = new ParameterCollection();
            foreach (IParameter par in saveParameters) { saveParametersAll.Add(par); }
            foreach (IParameter par in saveParametersLeq) { saveParametersAll.Add(par); }
            foreach (IParameter par in saveParametersRT) { saveParametersAll.Add(par); }
            foreach (IParameter par in extraSaveParameters) { saveParametersAll.Add(par); }
            foreach (IParameter par in saveParametersLeqCh2) { saveParametersAll.Add(par); }
            foreach (IParameter par in extraSaveParametersCh2) { saveParametersAll.Add(par); }
            foreach (IParameter par in saveParametersRTCh2) { saveParametersAll.Add(par); }

            // The no-save parameters and the room and reduction collections are created empty.
            // This class's own CreateNoSaveParameters first calls the base version and then adds
            // the channel-2 live values.
            noSaveParameters = new ParameterCollection();
            roomParametersL1 = new ParameterCollection();
            roomParametersL2 = new ParameterCollection();
            roomParametersB2 = new ParameterCollection();
            roomParametersT2 = new ParameterCollection();
            reductionParameters = new ParameterCollection();
            CreateNoSaveParameters(model, noSaveParameters, outPars, roomParametersL1, roomParametersL2, roomParametersB2, roomParametersT2, reductionParameters, updateAxisDescriptorParameters);
            
            if (measurementsSupported) {
                this.measurementMachine = new MeasurementMachineDualChBA(model, this, outPars);
            } else {
                this.measurementMachine = new NoMeasurementMachineDualChBA(model, this, outPars);
            }

            // Both channels' full-scale level parameters report to one handler.
            // FullScaleLevelAfterChangeHandler tells them apart by the parameter name.
            model.OutputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

            // Changes to the standard and task setup parameters go through
            // LockSetupParametersBeforeChangeHandler. Dispose removes these handlers using the
            // same name list, so the array has to stay assigned for the model's lifetime.
            lockParamNames = new string[2] { "BAStandard", "BATask" };
            for (short i = 0; i < lockParamNames.Length; i++) {
                model.SetupParameters[lockParamNames[i]].BeforeChange += new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
            }

            // Post-processing is built only after measurementMachine exists, because it receives
            // the machine.
            baPostProcessing = new BAPostProcessing(model, measurementMachine);

            // The machine is initialized after the parameters, handlers and post-processing are in
            // place. Initializing it earlier would run it before those objects exist.
            measurementMachine.Initialize();

            // Reacts to changes of the model's persistent data through the PersistentData_Changed
            // handler.
            model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

            // commands
            model.Commands.Add(new BackEraseCommand(model, measurementMachine));

            // Every command below receives the same model and measurementMachine. Start, stop,
            // pause, navigation and generator actions therefore all drive one machine instance.
            model.Commands.Add(new StartCommand(model, measurementMachine));
            model.Commands.Add(new StopCommand(model, measurementMachine));
            model.Commands.Add(new ContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseCommand(model, measurementMachine));
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new EventCommand(model, measurementMachine));

            // Navigation commands that step through relations and frequency bands.
            model.Commands.Add(new NextRelationCommand(model, measurementMachine));
            model.Commands.Add(new PreviousRelationCommand(model, measurementMachine));
            model.Commands.Add(new NextFrequencyCommand(model, measurementMachine));
            model.Commands.Add(new PreviousFrequencyCommand(model, measurementMachine));

            // Commands for adding a source or a receiver.
            model.Commands.Add(new AddSourceCommand(model, measurementMachine));
            model.Commands.Add(new AddReceiverCommand(model, measurementMachine));

            // The noise generator is registered as a command in the same way as the others,
            // followed by the building-acoustics reset.
            model.Commands.Add(new NoiseGenerator(model, measurementMachine));
            model.Commands.Add(new ResetBACommand(model, measurementMachine));
        }

        /// <summary>
        /// Only the work of the first call is done, because the disposed flag guards it. Managed
        /// cleanup, which is removing the lock handlers, happens only when disposing is true. The
        /// base class runs afterwards in both cases.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    // The constructor remarks ask for Dispose to be called when the constructor
                    // throws. lockParamNames may then still be null, so the unhook loop is
                    // skipped.
                    if (null != lockParamNames) {
                        for (short i = 0; i < lockParamNames.Length; i++) {
                            // Unsubscribing with a new delegate instance works because .NET
                            // delegates compare equal by target object and method, so this removes
                            // the handler added in the constructor.
                            model.SetupParameters[lockParamNames[i]].BeforeChange -= new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
                        }
                    }
                }
                base.Dispose(disposing);
            }
        }

        #region ITemplateModel implementation

        /// <summary>
        /// Delegates to the static version with the model's current instrument type.
        /// </summary>
        public override string SetupParameterGroups() {
            return SetupParameterGroups(model.InstrumentType);
        }

        /// <summary>
        /// Delegates to the static version with the model's current instrument type.
        /// </summary>
        public override string SetupParameterNodes() {
            return SetupParameterNodes(model.InstrumentType);
        }

        /// <summary>
        /// Returns the group descriptions as an xml string
        /// </summary>       
        /// <returns></returns>
        public static string SetupParameterGroups(InstrumentTypes instrumentType) {
            // Returns the same XML for every instrument type, because the argument is not read.
            // Each ParameterGroup Name is referenced by a Node in SetupParameterNodes, so renaming
            // a group here means renaming it there as well. The Parameter entries must match
            // parameter names in the setup collection, and channel-2 entries carry the "-Ch2"
            // suffix.
            return "<groups>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ Input Full</Name>\r\n" +
                        "<Parameter>_HEADLINE_Input</Parameter>\r\n" +
                        "<Parameter>MeasL1andL2</Parameter>\r\n" +
                        "<Parameter>L1Input</Parameter>\r\n" +
                        "<Parameter>L2Input</Parameter>\r\n" +
                        "<Parameter>B2Input</Parameter>\r\n" +
                        "<Parameter>T2Input</Parameter>\r\n" +
                        "<Parameter>Autorange</Parameter>\r\n" +
                        "<Parameter>_HEADLINE_InputCh1</Parameter>\r\n" +
                        "<Parameter>Input</Parameter>\r\n" +
                        "<Parameter>TransducerId</Parameter>\r\n" +
                        "<Parameter>SoundField</Parameter>\r\n" +
                        "<Parameter>WindScreenAutoDetect</Parameter>\r\n" +
                        "<Parameter>WindScreenCorrection</Parameter>\r\n" +
                        "<Parameter>RangeSetting</Parameter>\r\n" +
                        "<Parameter>_HEADLINE_InputCh2</Parameter>\r\n" +
                        "<Parameter>Input-Ch2</Parameter>\r\n" +
                            "<Parameter>TransducerId-Ch2</Parameter>\r\n" +
                            "<Parameter>SoundField-Ch2</Parameter>\r\n" +
                            "<Parameter>WindScreenAutoDetect-Ch2</Parameter>\r\n" +
                            "<Parameter>WindScreenCorrection-Ch2</Parameter>\r\n" +
                            "<Parameter>RangeSetting-Ch2</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ StandardEtc Full</Name>\r\n" +
                        "<Parameter>BAStandard</Parameter>\r\n" +
                        "<Parameter>BATask</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ FrequencyRange Full</Name>\r\n" +
                        "<Parameter>CPBBandwidth</Parameter>\r\n" +
                        "<Parameter>LowerFrequency</Parameter>\r\n" +
                        "<Parameter>HigherFrequency</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ LevelMeasurementControl Full</Name>\r\n" +
                        "<Parameter>LevelPlannedMeas</Parameter>\r\n" +
                            "<Parameter>NoOfLevelSources</Parameter>\r\n" +
                            "<Parameter>NoOfL1PerSource</Parameter>\r\n" +
                            "<Parameter>NoOfL2PerSource</Parameter>\r\n" +
                            "<Parameter>LevelMeasFlow</Parameter>\r\n" +
                            "<Parameter>PresetTimespan</Parameter>\r\n" +
                            "<Parameter>LevelAutoSave</Parameter>\r\n" +
                            "<Parameter>LevelMeasurementMode</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ ReverbMeasurementControl Full</Name>\r\n" +
                        "<Parameter>ReverbPlannedMeas</Parameter>\r\n" +
                            "<Parameter>NoOfReverbSources</Parameter>\r\n" +
                            "<Parameter>NoOfT2PerSource</Parameter>\r\n" +
                            "<Parameter>ReverbMeasFlow</Parameter>\r\n" +
                            "<Parameter>ReverbAutoSave</Parameter>\r\n" +
                            "<Parameter>MaxDecayTime</Parameter>\r\n" +
                            "<Parameter>Excitation</Parameter>\r\n" +
                            "<Parameter>NoOfDecays</Parameter>\r\n" +
                            "<Parameter>TriggerLevel</Parameter>\r\n" +
                            "<Parameter>TriggerRepeat</Parameter>\r\n" +
                            "<Parameter>ReverbMeasurementMode</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ LevelGenerator Full</Name>\r\n" +
                        "<Parameter>GeneratorTypeBAL</Parameter>\r\n" +
                        "<Parameter>NoiseTypeBAL</Parameter>\r\n" +
                        "<Parameter>NoiseLevelBAL</Parameter>\r\n" +
                        "<Parameter>EscapeTimeBAL</Parameter>\r\n" +
                        "<Parameter>BuildUpTimeBAL</Parameter>\r\n" +
                        "<Parameter>SoundSourceEqualizationTypeBAL</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ ReverbGenerator Full</Name>\r\n" +
                        "<Parameter>GeneratorType</Parameter>\r\n" +
                        "<Parameter>NoiseType</Parameter>\r\n" +
                        "<Parameter>NoiseLevel</Parameter>\r\n" +
                        "<Parameter>EscapeTime</Parameter>\r\n" +
                        "<Parameter>BuildUpTime</Parameter>\r\n" +
                        "<Parameter>SoundSourceEqualizationType</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                        "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ SoundRecording Full</Name>\r\n" +
                        "<Parameter>SoundRecordingMode</Parameter>\r\n" +
                        "<Parameter>SoundSampleFrequency</Parameter>\r\n" +
                        "<Parameter>MaxPeakRecordingLevel</Parameter>\r\n" +
                        "<Parameter>MaxPeakRecordingLevel-Ch2</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                    "<ParameterGroup>\r\n" +
                        "<Name>_INTERNAL_ Calculations Full</Name>\r\n" +
                        "<Parameter>ReferenceCurveIncrement</Parameter>\r\n" +
                        "<Parameter>EnsembleAveraging</Parameter>\r\n" +
                        "<Parameter>ReceivingRoomVolume</Parameter>\r\n" +
                        "<Parameter>PartitionArea</Parameter>\r\n" +
                        "<Parameter>T0</Parameter>\r\n" +
                        "<Parameter>CalculateUsing</Parameter>\r\n" +
                        "<Parameter>CorrectForBackgroundNoise</Parameter>\r\n" +
                        "<Parameter>Apply6dBRule</Parameter>\r\n" +
                        "<Parameter>ApplyStandardDeviationCheck</Parameter>\r\n" +
                        "<Parameter>ReceivingRoomFloorArea</Parameter>\r\n" +
                        "<Parameter>SourceRoomVolume</Parameter>\r\n" +
                        "<Parameter>SourceRoomFloorArea</Parameter>\r\n" +
                        "<Parameter>RubberHammer</Parameter>\r\n" +
                        "<Parameter>Floor</Parameter>\r\n" +
                        "<Parameter>Cr</Parameter>\r\n" +
                        "<Parameter>TrafficType</Parameter>\r\n" +
                        "<Parameter>CL</Parameter>\r\n" +
                        "<Parameter>CorrOILR</Parameter>\r\n" +
                        "<Parameter>CorrOITL</Parameter>\r\n" +
                    "</ParameterGroup>\r\n" +
                "</groups>";						
        }

		/// <summary>
		/// Returns the node names as an xml string
		/// </summary>
		/// <returns></returns>
		public static string SetupParameterNodes(InstrumentTypes instrumentType) {
            // Builds the setup view. Each Node pairs a localization key with one of the group
            // names from SetupParameterGroups, and the nodes appear in the order listed here. The
            // instrument type argument is not used.
            return "<View>\r\n" +
                    "  <LocalName>GUI.BuildingAcoustics.SetupFullView</LocalName>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.Input</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.StandardEtc</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ StandardEtc Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.FrequencyRange</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ FrequencyRange Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.LevelMeasurementControl</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ LevelMeasurementControl Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.LevelGenerator</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ LevelGenerator Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.ReverbMeasurementControl</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ ReverbMeasurementControl Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.BuildingAcoustics.ReverbGenerator</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ ReverbGenerator Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.ReverberationTime.SoundRecording</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    "  <Node>\r\n" +
                    "	<LocalName>GUI.ReverberationTime.Calculations</LocalName>\r\n" +
                    "	<ParameterGroup>_INTERNAL_ Calculations Full</ParameterGroup>\r\n" +
                    "  </Node>\r\n" +
                    " <LocalHelp>Help2270.BA2ChSetupView</LocalHelp>\r\n" +
                    "</View>";
        }

		
        /// <summary>
        /// Returns a fixed two-entry array no matter which instrument type is passed. A new array
        /// is created on each call, so callers can extend it without touching shared state.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType) {
            return new string[] { "BZ7229", "BZ7222" };
        }

        /// <summary>
        /// List of required license names for the current setup 
        /// </summary>
        public override string[] RequiredLicense {
            // Starts from the default license list and extends it only when sound recording is
            // switched on.
            get {
                // The null start is overwritten right away by the default list.
                string[] licenses = null;
                licenses = DefaultRequiredLicense(model.InstrumentType);
                // The parameter is checked for null before its value is cast. When the group has
                // no SoundRecordingMode parameter, the default list is returned unchanged; the
                // same happens when the mode is Off.
                if ((soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null) && ((SoundRecordingMode)soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)) {
                    licenses = AddSoundRecording(licenses);
                }

                return licenses;
            }
        }

        /// <summary>
        /// Load data in a setup file into the parameters 
        /// </summary>		
        /// <param name="setupFile">The path to the file that is to be loaded.</param>
        /// <param name="systemParameters">Parameter collection to store in</param>
        /// <param name="setupParameters">Parameter collection to read from</param>
        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters) {
            // The group list that the static loader returns is not needed here and is discarded.
            System.Collections.ArrayList parameterGroups;
            // Runs the static loader with this model's localization and instrument type, so the
            // instance and static paths read setups the same way.
            DualChBAModel.LoadSetup(model.Localization, model.InstrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
        }

        /// <summary>
        /// Load data in a setup file into the parameters 
        /// </summary>		
        /// <param name="setupFile">The path to the file that is to be loaded.</param>
        /// <param name="systemParameters">Parameter collection to store in</param>
        /// <param name="setupParameters">Parameter collection to read from</param>
        /// <returns>parameterGroups List groups (out)</returns>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out System.Collections.ArrayList parameterGroups) {
            // Opens the setup file, registers one group per settings area, reads everything in one
            // pass and closes the file. Channel 1 and channel 2 each get their own input group and
            // transducer group. A null setupFile throws ArgumentNullException before anything is
            // opened.
            IStorageOpenSetup openSetupFile = null;

            if (setupFile == null) {
                throw new ArgumentNullException("setupFile", string.Format("BasicEnvModel.LoadSetup - a setup file must be specified"));
            }

            //Opened and closed by this method
            bool weOpenedTheFile = false;
            // A failure to open is traced and rethrown as InvalidOperationException with the file
            // path, and the original exception is kept as the inner exception.
            try {
                openSetupFile = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                // The flag is set only after Open returns, so the finally block below closes the
                // file only when this method opened it.
                weOpenedTheFile = true;
            } catch (Exception e) {
                string error = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(error);
                throw new InvalidOperationException(error, e);
            }

            // include specific system parameters if any
            SystemSaveParameterGroup systemParameterGroup = new SystemSaveParameterGroup(lm, false);
            // The system group and both transducer groups are connected to systemParameters. Every
            // other group is connected to setupParameters. A group connected to the wrong
            // collection would load its values into the wrong place.
            systemParameterGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(systemParameterGroup);

            SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(setupParameterGroup);

            // Groups here are built with the false flag, while the constructor uses true, except
            // for the building-acoustics group, which uses true in both places.
            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1, true);
            inputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(inputParameterGroup);

            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2, true);
            inputParameterGroupCh2.ConnectTo(setupParameters);
            openSetupFile.AddGroup(inputParameterGroupCh2);

            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(outputParameterGroup);

            TransducerParameterGroup transducerParameterGroupI1 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            // Transducer groups exist only on the loading path; the constructor creates none. One
            // is created per channel.
            transducerParameterGroupI1.ConnectTo(systemParameters);
            openSetupFile.AddGroup(transducerParameterGroupI1);

            TransducerParameterGroup transducerParameterGroupI2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupI2.ConnectTo(systemParameters);
            openSetupFile.AddGroup(transducerParameterGroupI2);

            SoundRecordingSetupParameterGroup soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(soundRecordingParameterGroup);

            BuildingAcousticsSetupParameterGroup buildingAcousticsSetupParameterGroup = new BuildingAcousticsSetupParameterGroup(lm, true);
            buildingAcousticsSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(buildingAcousticsSetupParameterGroup);

            // Validation is switched off on these selector parameters before the read below. They
            // are looked up by name after the building-acoustics group has been connected to
            // setupParameters.
            setupParameters["SelectedReductionRatingParameterVP1"].Validating = false;
            setupParameters["SelectedReductionRatingParameterVP2"].Validating = false;
            setupParameters["SelectedReductionRatingParameterVP3"].Validating = false;
            setupParameters["SelectedReductionParameter"].Validating = false;
            // Walks every SuppFunc value from 0 up to and including T2, and builds each key from
            // the enum name. For the member L1 the key is "RelationSelectorL1". The loop assumes
            // the enum values are contiguous, and a member added after T2 would not be covered.
            for (BACalculation.SuppFunc f = 0; f <= BACalculation.SuppFunc.T2; f++) {
                setupParameters["RelationSelector" + f.ToString()].Validating = false;
            }

            GeneratorSetupParameterGroup genParameterGroupBAL = new GeneratorSetupParameterGroup(lm, true);
            genParameterGroupBAL.ConnectTo(setupParameters);
            openSetupFile.AddGroup(genParameterGroupBAL);

            GeneratorSetupParameterGroup genParameterGroup = new GeneratorSetupParameterGroup(lm);
            genParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(genParameterGroup);

            // The out value is set to the open file's group list before reading, so it describes
            // the groups registered above.
            parameterGroups = openSetupFile.Groups;

            // Read errors are traced and rethrown as InvalidOperationException with the file path.
            // The file is closed in finally whether or not the read succeeds.
            try {
                openSetupFile.ReadFromStorageSetup();
            } catch (Exception e) {
                string error = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(error);
                throw new InvalidOperationException(error, e);
            } finally {
                if (weOpenedTheFile) {
                    openSetupFile.Close();
                }
            }

            // RemoveAutoLocalization is called on all eleven groups registered above, and only
            // after reading has finished. A group added to the file later must also be added to
            // this list.
            systemParameterGroup.RemoveAutoLocalization();
            setupParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupI1.RemoveAutoLocalization();
            transducerParameterGroupI2.RemoveAutoLocalization();
            soundRecordingParameterGroup.RemoveAutoLocalization();
            buildingAcousticsSetupParameterGroup.RemoveAutoLocalization();
            genParameterGroupBAL.RemoveAutoLocalization();
            genParameterGroup.RemoveAutoLocalization();
        }

        /// <summary>
        /// Stores the template identity from the static properties below. The application
        /// description joins the fixed license name with the version the model reports for that
        /// name.
        /// </summary>
        protected override void RegisterTemplateType() {
            this.templateType = TemplateModelTemplateType;
            this.templateTypeName = TemplateModelTemplateTypeName;
            this.templateTypeVersion = TemplateModelTemplateTypeVersion;
            this.applicationDescription = "BZ7229" + " Version " + model.VersionInformation["BZ7229"];
        }

        /// <summary>
        /// In two-channel mode one save writes two relations, one per channel. If a relation does
        /// not exist yet it is begun, a "Data" recording is written into each, the user-defined
        /// annotations are moved onto the second relation, and the relations are finished. The
        /// method returns false only when the user cancels a serial save into an empty measurement.
        /// A write error sets storeFailed, but the method still completes the save and returns
        /// true.
        /// </summary>
        protected override bool SaveRelation(BACalculation.SuppFunc function, string relationName, ref bool storeFailed) {
            // twoChannels was set by SetSaveVariables. In single-channel mode the base class does
            // the whole save.
            if (!this.twoChannels) {
                // single channel
                return base.SaveRelation(function, relationName, ref storeFailed);
            }

            // These flags turn false only for relations this call begins with CreateRelationBegin.
            // Only those relations get CreateRelationEnd at the end, while relations that already
            // existed are left as they are.
            bool deleteFunction1 = true;
            bool deleteFunction2 = true;

            // Holds the temporary "SxRy" relation whose user-defined annotations are moved onto
            // relationSave2 near the end.
            IPersistentDataRelation relToDelete = null;

            // In the combined L1-and-L2 case, channel 1 is stored in function L1 and channel 2 in
            // function L2, both under relationNameSave.
            if (function == BACalculation.SuppFunc.L1andL2) {

                // A serial save with no existing relation asks the user first. On Cancel the
                // machine is told the data was not stored and nothing is written.
                if (serialMeas && null == relationSave) {
                    // in serial meas we really need this relation						
                    string message = model.Localization.GetString("GUI.Warning.SerialMeasInEmptyMeas");
                    PopUpAnswer answer = model.QueryUser(message, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                    if (PopUpAnswer.Cancel == answer) {
                        measurementMachine.DataNotStored();
                        return false;
                    }
                }

                // in case of measuring	in parallel and ack to overwrite
                string currChannel;
                // On overwrite, each channel follows the same sequence. In serial mode the backup
                // (BackupDataParallel) runs first, then the existing "SxRy" recording is read back
                // into the save parameters, and in serial mode MergeDataSerial runs after the
                // read. Changing this order would merge before the stored data has been loaded.
                BACalculation.SuppFunc overwriteFunc;
                if (overwrite) {
                    // Ch1	
                    currChannel = Model.ChannelName(TChannels.Ch1);
                    overwriteFunc = BACalculation.SuppFunc.L1;
                    if (serialMeas) {
                        // in case of overwrite serial (start stop)  we need this information to backup the data	
                        ((MeasurementMachineDualChBA)measurementMachine).RelationData(function, relationNameSave);
                        // restore MAX if serialMeas
                        BackupDataParallel(overwriteFunc, currChannel);
                    }

                    // Channel 1's previous data comes from L1's "SxRy" relation. If it has no
                    // "Data" recording, nothing is read, and the descriptor collection is
                    // discarded after the read.
                    IPersistentDataRelation overwriteRelationSave = model.CurrentFunctionProject.Functions["L1"].Relations["SxRy"];
                    IStorageRecording recordingOverwrite = overwriteRelationSave.StorageFolder.GetRecording("Data");
                    if (null != recordingOverwrite) {
                        IDataDescriptorCollection overwriteRecordingDescriptors = new DataDescriptorCollection();
                        ReadRecording(BACalculation.SuppFunc.L1, recordingOverwrite, overwriteRecordingDescriptors);
                    }
                    if (serialMeas) {
                        // case of overwrite serial (start stop), restore parameters from MAX
                        MergeDataSerial(overwriteFunc, currChannel);
                    }

                    // Ch2
                    currChannel = Model.ChannelName(TChannels.Ch2);
                    // Channel 2 repeats the channel-1 sequence against function L2, using L2 for
                    // the backup and the merge.
                    overwriteFunc = BACalculation.SuppFunc.L2;
                    if (serialMeas) {
                        // restore MAX if serialMeas
                        BackupDataParallel(overwriteFunc, currChannel);
                    }

                    // Channel 2's previous data comes from L2's "SxRy" relation and is read
                    // through ReadRecording with L2, which applies the "-Ch2" suffix.
                    IPersistentDataRelation overwriteRelationSave2 = model.CurrentFunctionProject.Functions["L2"].Relations["SxRy"];
                    IStorageRecording recordingOverwrite2 = overwriteRelationSave2.StorageFolder.GetRecording("Data");
                    if (null != recordingOverwrite2) {
                        IDataDescriptorCollection overwriteRecordingDescriptors = new DataDescriptorCollection();
                        ReadRecording(BACalculation.SuppFunc.L2, recordingOverwrite2, overwriteRecordingDescriptors);
                    }
                    if (serialMeas) {
                        // case of overwrite serial (start stop), restore parameters from MAX
                        MergeDataSerial(overwriteFunc, currChannel);
                    }
                }

                // create in case of measuring	in parallel and ack to overwrite
                if (null == relationSave) {
                    // Ch1
                    IPersistentDataFunction funcH = model.CurrentFunctionProject.Functions["L1"];

                    // Begins a new L1 relation under the save name. The function's
                    // MeasurementCounter is raised only for unplanned measurements.
                    relationSave = funcH.CreateRelationBegin(relationNameSave);
                    relationSave.MeasurementName = relationNameSave;
                    if (!IsPlanned(function)) {
                        funcH.MeasurementCounter += 1;
                    }
                    deleteFunction1 = false;
                }
                if (null == relationSave2) {
                    // Ch2
                    IPersistentDataFunction funcH = model.CurrentFunctionProject.Functions["L2"];

                    // The L2 relation is given the same name as the L1 relation, so the two
                    // channels of one combined measurement stay paired by name.
                    relationSave2 = funcH.CreateRelationBegin(relationNameSave);
                    relationSave2.MeasurementName = relationNameSave;
                    if (!IsPlanned(function)) {
                        funcH.MeasurementCounter += 1;
                    }
                    deleteFunction2 = false;
                }

                // create relation STARTS HERE

                IStorageRecording recordingH1 = relationSave.StorageFolder.GetRecording("Data");
                // An existing "Data" recording is reused and overwritten. One is created only when
                // the relation has none.
                if (null == recordingH1) {
                    recordingH1 = relationSave.StorageFolder.CreateRecording("Data");
                }

                IStorageRecording recordingH2 = relationSave2.StorageFolder.GetRecording("Data");
                if (null == recordingH2) {
                    recordingH2 = relationSave2.StorageFolder.CreateRecording("Data");
                }

                // Both channels are written inside one try block. If L1 fails, L2 is not written;
                // storeFailed is set and the rest of the save still runs.
                try {
                    WriteRecording(BACalculation.SuppFunc.L1, recordingH1);
                    WriteRecording(BACalculation.SuppFunc.L2, recordingH2);
                } catch (Exception) {
                    storeFailed = true;
                } finally {
                    // Both recordings are disposed whether or not the writes succeeded.
                    if (recordingH1 != null) {
                        recordingH1.Dispose();
                        recordingH1 = null;
                    }
                    if (recordingH2 != null) {
                        recordingH2.Dispose();
                        recordingH2 = null;
                    }
                }
                // In the combined case the annotations come from L2's temporary "SxRy" relation.
                relToDelete = model.CurrentFunctionProject.Functions["L2"].Relations["SxRy"];
            } else {
                // In any other two-channel function, both channels go into the same function under
                // two names. When SetSaveVariables reported new relations, the machine first
                // receives the fixed pair "SxRy" and "SzRy".
                if (newRelations) {
                    ((MeasurementMachineDualChBA)measurementMachine).RelationData(function, "SxRy", "SzRy");
                }

                // in case of measuring	in parallel and ack to overwrite
                string currChannel;
                // Same overwrite sequence as the combined case, but both channels belong to
                // functionName. Channel 1's data is read from "SxRy" and channel 2's from "SzRy"
                // through DualReadRecording.
                if (overwrite) {
                    // Ch1
                    currChannel = Model.ChannelName(TChannels.Ch1);
                    if (serialMeas) {
                        // in case of overwrite serial (start stop)  we need this information to backup the data	
                        ((MeasurementMachineDualChBA)measurementMachine).RelationData(function, relationNameSave, relationNameSave2);
                        // restore MAX if serialMeas
                        BackupDataParallel(function, currChannel);
                    }

                    // Reads channel 1 with ch1 set to true, so the recording is read without a
                    // suffix.
                    IPersistentDataRelation overwriteRelationSave = model.CurrentFunctionProject.Functions[functionName].Relations["SxRy"];
                    IStorageRecording recordingOverwrite = overwriteRelationSave.StorageFolder.GetRecording("Data");
                    if (null != recordingOverwrite) {
                        IDataDescriptorCollection overwriteRecordingDescriptors = new DataDescriptorCollection();
                        DualReadRecording(function, recordingOverwrite, overwriteRecordingDescriptors, true);
                    }
                    if (serialMeas) {
                        // case of overwrite serial (start stop), restore parameters from MAX
                        MergeDataSerial(function, currChannel);
                    }

                    // Ch2
                    currChannel = Model.ChannelName(TChannels.Ch2);
                    if (serialMeas) {
                        // restore MAX if serialMeas
                        BackupDataParallel(function, currChannel);
                    }

                    // Reads channel 2 from "SzRy" with ch1 set to false, so the recording is read
                    // with the "-Ch2" suffix.
                    IPersistentDataRelation overwriteRelationSave2 = model.CurrentFunctionProject.Functions[functionName].Relations["SzRy"];
                    IStorageRecording recordingOverwrite2 = overwriteRelationSave2.StorageFolder.GetRecording("Data");
                    if (null != recordingOverwrite2) {
                        IDataDescriptorCollection overwriteRecordingDescriptors = new DataDescriptorCollection();
                        DualReadRecording(function, recordingOverwrite2, overwriteRecordingDescriptors, false);
                    }
                    if (serialMeas) {
                        // case of overwrite serial (start stop), restore parameters from MAX
                        MergeDataSerial(function, currChannel);
                    }
                }

                // create in case of measuring	in parallel and ack to overwrite
                if (null == relationSave) {
                    // Ch1
                    IPersistentDataFunction funcH = model.CurrentFunctionProject.Functions[functionName];

                    // Begins channel 1's relation in functionName under relationNameSave. The
                    // counter is raised for unplanned measurements, so a new pair can raise it by
                    // two.
                    relationSave = funcH.CreateRelationBegin(relationNameSave);
                    relationSave.MeasurementName = relationNameSave;
                    if (!IsPlanned(function)) {
                        funcH.MeasurementCounter += 1;
                    }
                    deleteFunction1 = false;
                }
                if (null == relationSave2) {
                    // Ch2
                    IPersistentDataFunction funcH = model.CurrentFunctionProject.Functions[functionName];

                    // Channel 2's relation uses the second name from GetRelationNames, so the pair
                    // is distinguished by name inside the same function.
                    relationSave2 = funcH.CreateRelationBegin(relationNameSave2);
                    relationSave2.MeasurementName = relationNameSave2;
                    if (!IsPlanned(function)) {
                        funcH.MeasurementCounter += 1;
                    }
                    deleteFunction2 = false;
                }

                // create relation STARTS HERE

                IStorageRecording recordingH1 = relationSave.StorageFolder.GetRecording("Data");
                // Reuse an existing "Data" recording, or create one.
                if (null == recordingH1) {
                    recordingH1 = relationSave.StorageFolder.CreateRecording("Data");
                }

                IStorageRecording recordingH2 = relationSave2.StorageFolder.GetRecording("Data");
                if (null == recordingH2) {
                    recordingH2 = relationSave2.StorageFolder.CreateRecording("Data");
                }

                // The ch1 flag selects both the parameter list and the suffix for each recording.
                // Failures are handled as in the combined case.
                try {
                    DualWriteRecording(function, recordingH1, true);
                    DualWriteRecording(function, recordingH2, false);
                } catch (Exception) {
                    storeFailed = true;
                } finally {
                    if (recordingH1 != null) {
                        recordingH1.Dispose();
                        recordingH1 = null;
                    }
                    if (recordingH2 != null) {
                        recordingH2.Dispose();
                        recordingH2 = null;
                    }
                }
                // The annotations come from functionName's temporary "SxRy" relation.
                relToDelete = model.CurrentFunctionProject.Functions[functionName].Relations["SxRy"];
            }

            // move annotations in correct relation
            int i = 0;
            // Deletes every user-defined annotation on relationSave2. The index goes back to 0
            // after each delete because the collection has shrunk. For example, with [UserDefined,
            // Other, UserDefined] the first delete restarts the scan, the index then passes Other,
            // and the second delete restarts again.
            while (i < relationSave2.Annotations.Count) {   // delete a possible template annotation (from the second measurement) as we have to take its place
                if (relationSave2.Annotations[i].Type == PersistentDataAnnotationType.UserDefined) {
                    relationSave2.Annotations[i].Delete();
                    i = 0;
                } else {
                    i++;
                }
            }
            i = 0;
            // Moves each user-defined annotation from the temporary relation onto relationSave2.
            // The scan restarts after every move because MoveTo removes the item from this
            // collection.
            while (i < relToDelete.Annotations.Count) {    // move template annotation (from the first measurement)
                if (relToDelete.Annotations[i].Type == PersistentDataAnnotationType.UserDefined) {
                    relToDelete.Annotations[i].MoveTo(relationSave2);
                    i = 0;
                } else {
                    i++;
                }
            }

            // clean up any temporary relation
            ((MeasurementMachineDualChBA)this.measurementMachine).ClearTemporaryRelation();

            // Only relations begun in this call are finished, as tracked by the flags above.
            if (!deleteFunction1) {
                relationSave.CreateRelationEnd();
            }
            if (!deleteFunction2) {
                relationSave2.CreateRelationEnd();
            }

            ((MeasurementMachineBA)this.measurementMachine).RelationSelectorParameter.Value = relationNameSave;
            // Completes the save: the GPS annotation is written, the model is saved to the
            // project, ProjectDirty is cleared, the machine is told the data was stored, and the
            // project is marked as saved. This runs even when storeFailed was set.
            SaveGpsAnnotation(model.CurrentProject);
            model.SaveModelToProject();
            model.SystemParameters["ProjectDirty"].SetValue(false);
            measurementMachine.DataStored();
            currentProjectIsSaved = true;

            return true;
        }

        
        /// <summary>
        /// Returns Ok without asking when neither relation exists or has data. Otherwise the user
        /// gets OK and Cancel, with a serial-mode message about replacing bands or a general
        /// overwrite message.
        /// </summary>
        protected override PopUpAnswer OverWriteRelation() {
            // overwrite check
            PopUpAnswer answer = PopUpAnswer.Ok;
            if ((null != relationSave && relationSave.HasData) || (null != relationSave2 && relationSave2.HasData)) {
                string message;
                if (serialMeas) {
                    message = model.Localization.GetString("GUI.Warning.ReplaceExistingBands");
                    answer = model.QueryUser(message, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                } else {
                    message = model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
                    answer = model.QueryUser(message, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                }
            }

            return answer;
        }

        /// <summary>
        /// Prepares the fields SaveRelation reads. newRelations is cleared on every call, and
        /// twoChannels is recomputed from ChannelUsed before base.SetSaveVariables runs.
        /// </summary>
        protected override void SetSaveVariables(BACalculation.SuppFunc function, string relationName) {
            newRelations = false;
            twoChannels = ChannelUsed.BothChannels == (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
            base.SetSaveVariables(function, relationName);

            // In the combined case a request for "SxRy" is redirected to the measurement name
            // stored on L1's "SxRy" relation. Both channel relations are then looked up under that
            // name, and either may come back null, in which case SaveRelation creates it.
            if (function == BACalculation.SuppFunc.L1andL2) {   // special corrfunc case for L1 and L2
                IPersistentDataRelation functionRelation = model.CurrentFunctionProject.Functions["L1"].Relations[relationName];
                relationNameSave = (relationName == "SxRy") ? functionRelation.MeasurementName : relationName;
                relationSave = model.CurrentFunctionProject.Functions["L1"].Relations[relationNameSave];
                relationSave2 = model.CurrentFunctionProject.Functions["L2"].Relations[relationNameSave];
            } else {
                // In other two-channel functions the pair of names comes from GetRelationNames. In
                // single-channel mode these fields are left to the base class.
                if (twoChannels) {
                    // new relations in multichannel L1
                    newRelations = GetRelationNames(functionName, relationName, out relationNameSave, out relationNameSave2);
                    relationSave = model.CurrentFunctionProject.Functions[functionName].Relations[relationNameSave];
                    relationSave2 = model.CurrentFunctionProject.Functions[functionName].Relations[relationNameSave2];
                }
            }
        }

        // returns true if new relations are to be created
        internal bool GetRelationNames(string currFunc, string relation, out string relation1, out string relation2) {
            bool newRelations = false;
            relation1 = "";
            relation2 = "";
            if (relation == "SxRy" || relation == "SzRy") {
                // single response measurement -> try to maintain current name, if existing
                IPersistentDataRelation relSave = model.CurrentFunctionProject.Functions[currFunc].Relations["SxRy"];
                if (relSave != null)
                    relation1 = relSave.MeasurementName;

                relSave = model.CurrentFunctionProject.Functions[currFunc].Relations["SzRy"];
                if (relSave != null)
                    relation2 = relSave.MeasurementName;

                newRelations = true;

            } else {
                // serial spectra measurement - we expect the format given below
                string pattern = "";
                // When there is no 'R', the name is split at the first space and the numbers are
                // formatted with two digits.
                int i = relation.IndexOf('R');
                if (i < 0) {      // "RTx.n" format without "R"
                    pattern = "D2";
                    i = relation.IndexOf(' ');
                }
                if (i >= 0) {
                    // Everything after the split character must parse as an integer, or int.Parse
                    // throws FormatException. Example: "S1R4" splits at index 2 and parses 4.
                    int rayLeft = int.Parse(relation.Substring(i + 1));
                    // An even number is lowered by one so that the pair always starts on channel
                    // 1. Zero is left unchanged, giving the pair 0 and 1.
                    if (rayLeft > 0 && rayLeft % 2 == 0)           // if number is even, it should correspond to receive side of the measurement (for different freq B are always Ch1, T2 are always Ch2)
                        rayLeft--;                                  // so decrement it to get Ch1's number

                    // Continuing the example, "S1R4" gives "S1R3" and "S1R4". The name "X 6",
                    // which has no 'R', gives 5, and with the D2 format the pair is "X 05" and "X
                    // 06".
                    relation1 = relation.Substring(0, i + 1) + rayLeft.ToString(pattern);
                    relation2 = relation.Substring(0, i + 1) + (rayLeft + 1).ToString(pattern);
                }
            }

            return newRelations;
        }

        /// <summary>
        /// Read recording for this model.
        /// </summary>		
        public void ReadRecording(BACalculation.SuppFunc function, IStorageRecording recording, IDataDescriptorCollection recordingDescriptors) {
            // Builds the parameter list for the function, then reads the recording into it.
            IParameterCollection parameters = new ParameterCollection();
            FunctionSaveParameters(function, parameters);
            using (ParameterRecording spectrumMeasurement = new ParameterRecording(model, true, recording, parameters)) {
                // Only L1 is read without a suffix; every other function is read as channel 2 with
                // "-Ch2".
                if (function == BACalculation.SuppFunc.L1) {
                    spectrumMeasurement.Read(recordingDescriptors);
                } else {
                    spectrumMeasurement.Read(recordingDescriptors, "-Ch2");
                }
            }
        }

        /// <summary>
        /// Write recording of this model.
        /// </summary>		
        public void WriteRecording(BACalculation.SuppFunc function, IStorageRecording recording) {
            // Picks the parameter list the same way ReadRecording does, then calls the
            // three-argument overload with the suffix.
            IParameterCollection parameters = new ParameterCollection();
            FunctionSaveParameters(function, parameters);

            // Only L1 is written without a suffix; every other function, including L2, gets
            // "-Ch2".
            if (function == BACalculation.SuppFunc.L1) {
                WriteRecording(recording, parameters, "");
            } else {
                WriteRecording(recording, parameters, "-Ch2");
            }
        }

        /// <summary>
        /// Get list of parameters to be saved when using the specified function.
        /// </summary>		
        /// <param name="function">The function (time domain)</param>
        /// <param name="parameters">Collection to store parameters in</param>
        public void FunctionSaveParameters(BACalculation.SuppFunc function, IParameterCollection parameters) {
            // Appends to the caller's collection without clearing it first. With both channels, L1
            // gets saveParameters, extraSaveParameters and saveParametersLeq, and any other
            // function gets the channel-2 extra and Leq collections instead. No RT collection is
            // used in the two-channel branch.
            if ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels) {
                // double channel							
                if (function == BACalculation.SuppFunc.L1) {
                    foreach (IParameter par in saveParameters) { parameters.Add(par); }
                    foreach (IParameter par in extraSaveParameters) { parameters.Add(par); }
                    foreach (IParameter par in saveParametersLeq) { parameters.Add(par); }
                } else {
                    foreach (IParameter par in saveParameters) { parameters.Add(par); }
                    foreach (IParameter par in extraSaveParametersCh2) { parameters.Add(par); }
                    foreach (IParameter par in saveParametersLeqCh2) { parameters.Add(par); }
                }
            } else {
                // single channel
                foreach (IParameter par in saveParameters) { parameters.Add(par); }
                foreach (IParameter par in extraSaveParameters) { parameters.Add(par); }

                // T2 adds the RT collection and the three level functions add the Leq collection.
                // Any other function throws InvalidProgramException.
                if (BACalculation.SuppFunc.T2 == function) {
                    foreach (IParameter par in saveParametersRT) { parameters.Add(par); }

                } else if (BACalculation.SuppFunc.L1 == function || BACalculation.SuppFunc.L2 == function ||
                    BACalculation.SuppFunc.L1andL2 == function) {
                    foreach (IParameter par in saveParametersLeq) { parameters.Add(par); }
                } else {
                    throw new InvalidProgramException("Function L1andL2 not valid");
                }
            }
        }

        /// <summary>
        /// Read recording for this model.
        /// </summary>		
        public void DualReadRecording(BACalculation.SuppFunc function, IStorageRecording recording, IDataDescriptorCollection recordingDescriptors, bool ch1) {
            // Like ReadRecording, except the caller's ch1 flag decides the parameter list and the
            // suffix instead of the function.
            IParameterCollection parameters = new ParameterCollection();
            DualFunctionSaveParameters(function, parameters, ch1);
            using (ParameterRecording spectrumMeasurement = new ParameterRecording(model, true, recording, parameters)) {
                // ch1 true reads without a suffix; false reads with "-Ch2".
                if (ch1 == true) {
                    spectrumMeasurement.Read(recordingDescriptors);
                } else {
                    spectrumMeasurement.Read(recordingDescriptors, "-Ch2");
                }
            }
        }

        /// <summary>
        /// Write recording of this model.
        /// </summary>		
        public void DualWriteRecording(BACalculation.SuppFunc function, IStorageRecording recording, bool ch1) {
            // Like WriteRecording, except the caller's ch1 flag decides the parameter list and the
            // suffix.
            IParameterCollection parameters = new ParameterCollection();
            DualFunctionSaveParameters(function, parameters, ch1);

            if (ch1 == true) {
                WriteRecording(recording, parameters, "");
            } else {
                WriteRecording(recording, parameters, "-Ch2");
            }
        }

        /// <summary>
        /// Get list of parameters to be saved when using the specified function.
        /// </summary>		
        /// <param name="function">The function (time domain)</param>
        /// <param name="parameters">Collection to store parameters in</param>
        public void DualFunctionSaveParameters(BACalculation.SuppFunc function, IParameterCollection parameters, bool ch1) {
            // Appends to the caller's collection. With both channels and ch1 set to true, the list
            // is the common, extra, and RT or Leq collections, with RT chosen for T2. For channel
            // 2 the list starts with extraSaveParametersCh2.
            if ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels) {
                // double channel							
                if (ch1 == true) {
                    foreach (IParameter par in saveParameters) { parameters.Add(par); }
                    foreach (IParameter par in extraSaveParameters) { parameters.Add(par); }
                    if (BACalculation.SuppFunc.T2 == function) {
                        foreach (IParameter par in saveParametersRT) { parameters.Add(par); }
                    } else {
                        foreach (IParameter par in saveParametersLeq) { parameters.Add(par); }
                    }
                } else {
                    foreach (IParameter par in extraSaveParametersCh2) { parameters.Add(par); }
                    // For channel 2 with T2, only the channel-2 extra and RT collections are
                    // included, without saveParameters. For any other function, saveParameters and
                    // saveParametersLeqCh2 follow.
                    if (BACalculation.SuppFunc.T2 == function) {
                        foreach (IParameter par in saveParametersRTCh2) { parameters.Add(par); }
                    } else {
                        foreach (IParameter par in saveParameters) { parameters.Add(par); }
                        foreach (IParameter par in saveParametersLeqCh2) { parameters.Add(par); }
                    }
                }
            } else {
                // single channel
                foreach (IParameter par in saveParameters) { parameters.Add(par); }
                foreach (IParameter par in extraSaveParameters) { parameters.Add(par); }
                if (BACalculation.SuppFunc.T2 == function) {
                    foreach (IParameter par in saveParametersRT) { parameters.Add(par); }
                } else if (BACalculation.SuppFunc.L1 == function || BACalculation.SuppFunc.L2 == function ||
                    BACalculation.SuppFunc.L1andL2 == function) {
                    foreach (IParameter par in saveParametersLeq) { parameters.Add(par); }
                } else {
                    throw new InvalidProgramException("Function L1andL2 not valid");
                }
            }
        }
        #endregion ITemplateModel implementation

        #region Private interface

        /// <summary>
        /// The type's full name followed by its assembly's full name, which is the
        /// assembly-qualified form used to identify the template type.
        /// </summary>
        internal static string TemplateModelTemplateType {
            get {
                Type t = typeof(DualChBAModel);
                return t.FullName + ", " + t.Assembly.FullName;
            }
        }

        /// <summary>
        /// Fixed short name of this template type, which RegisterTemplateType stores.
        /// </summary>
        internal static string TemplateModelTemplateTypeName {
            get {
                return "DUALCHBA";
            }
        }

        /// <summary>
        /// Fixed template version string, which RegisterTemplateType stores.
        /// </summary>
        internal static string TemplateModelTemplateTypeVersion {
            get {
                return "0.1";
            }
        }


        /// <summary>
        /// Creates the channel-2 save parameters in three sections: levels, reverberation results,
        /// and save-only transducer and calibration details. Each parameter is also registered in
        /// outputParameters. Level and RT result parameters are also added to
        /// updateAxisDescriptorParameters, while the time stamps and save-only details are not.
        /// </summary>
        public static void CreateExtraSaveParameters(ITemplateModelSupport model, IParameterCollection outputParameters, IParameterCollection saveParametersLeqCh2, IParameterCollection saveParametersRTCh2, IParameterCollection extraSaveParametersCh2, IParameterCollection updateAxisDescriptorParameters) {
            //Leq section
            IParameter par = CreateAddSimpleOutputParameter(model.Localization, saveParametersLeqCh2, outputParameters, "Leq-Ch2", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(par);
            par = CreateAddSimpleOutputParameter(model.Localization, saveParametersLeqCh2, outputParameters, "LeqStatus-Ch2", 1, ParameterDataType.Int32, null, null);
            updateAxisDescriptorParameters.Add(par);

            //RT section
            par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, "ElapsedTime-Ch2", 0, ParameterDataType.TimeSpan, null, null);
            // The elapsed time is treated as undefined at TimeSpan.Zero. It is then localized
            // under its own name and given its own user object.
            par.UndefinedValue = TimeSpan.Zero;
            model.Localization.Localize(par, par.Name);
            ((UserObject)par.UserObject).SpecificUserObject = new BasicEnvUserObject(par.Name);

            // One DateTimeZone instance built from DateTime.MinValue is shared as the undefined
            // value of both the start and the stop time.
            DateTimeZone dtz = new DateTimeZone(DateTime.MinValue, BKTimeZone.GetTimeZoneByIndex(1), false);
            par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, "StartDateTime-Ch2", 0, ParameterDataType.DateTimeZone, null, null);
            par.UndefinedValue = dtz;
            model.Localization.Localize(par, par.Name);
            ((UserObject)par.UserObject).SpecificUserObject = new BasicEnvUserObject(par.Name);

            par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, "StopDateTime-Ch2", 0, ParameterDataType.DateTimeZone, null, null);
            par.UndefinedValue = dtz;
            model.Localization.Localize(par, par.Name);
            ((UserObject)par.UserObject).SpecificUserObject = new BasicEnvUserObject(par.Name);

            par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, "ReverberationDecay-Ch2", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(par);

            // For each named RT result except the NoneName entry, three channel-2 parameters are
            // created: the value, "Status" and "Regression". The name "T20" would give "T20-Ch2",
            // "T20Status-Ch2" and "T20Regression-Ch2".
            foreach (string paramName in BuildingAcousticsSetupParameterGroup.rtInternalParamNames) {
                if (paramName != NoneName) {
                    par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, paramName + "-Ch2", 1, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units);
                    updateAxisDescriptorParameters.Add(par);
                    par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, paramName + "Status-Ch2", 1, ParameterDataType.Int32, null, null);
                    updateAxisDescriptorParameters.Add(par);
                    par = CreateAddSimpleOutputParameter(model.Localization, saveParametersRTCh2, outputParameters, paramName + "Regression-Ch2", 1, ParameterDataType.Int16, null, null);
                    updateAxisDescriptorParameters.Add(par);
                }
            }

            {
                // save only parameters
                IParameter templateParameter = CreateAddSimpleOutputParameter(model.Localization, extraSaveParametersCh2, outputParameters, "TransducerSerialNo-Ch2", 0, ParameterDataType.String, null, null);
                AddBasicEnvUserObjectInfo(templateParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                ((BasicEnvUserObject)((UserObject)templateParameter.UserObject).SpecificUserObject).BaseLocalName = "TransducerSerialNo";
                model.Localization.Localize(templateParameter, "TransducerSerialNo");

                templateParameter = CreateAddSimpleOutputParameter(model.Localization, extraSaveParametersCh2, outputParameters, "CalibrationSensitivity-Ch2", 0, ParameterDataType.Double, ModelUnits.UnitVPerPa, ModelUnits.UnitmVPerPa);
                AddBasicEnvUserObjectInfo(templateParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                ((BasicEnvUserObject)((UserObject)templateParameter.UserObject).SpecificUserObject).BaseLocalName = "CalibrationSensitivity";
                model.Localization.Localize(templateParameter, "CalibrationSensitivity");

                templateParameter = CreateAddSimpleOutputParameter(model.Localization, extraSaveParametersCh2, outputParameters, "CalibrationTime-Ch2", 0, ParameterDataType.DateTimeZone, null, null);
                templateParameter.UndefinedValue = new DateTimeZone(DateTime.MinValue, BKTimeZone.GetTimeZoneByIndex(1), false);
                AddBasicEnvUserObjectInfo(templateParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                ((BasicEnvUserObject)((UserObject)templateParameter.UserObject).SpecificUserObject).BaseLocalName = "CalibrationTime";
                model.Localization.Localize(templateParameter, "CalibrationTime");

                templateParameter = CreateAddSimpleOutputParameter(model.Localization, extraSaveParametersCh2, outputParameters, "TransducerPreampSerialNo-Ch2", 0, ParameterDataType.String, null, null);
                AddBasicEnvUserObjectInfo(templateParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                ((BasicEnvUserObject)((UserObject)templateParameter.UserObject).SpecificUserObject).BaseLocalName = "TransducerPreampSerialNo";
                model.Localization.Localize(templateParameter, "TransducerPreampSerialNo");

                // The shadow copies of the channel-2 levels are kept up to date by
                // FullScaleLevelAfterChangeHandler. They start undefined with the value set below.
                templateParameter = CreateAddSimpleOutputParameter(model.Localization, extraSaveParametersCh2, outputParameters, "FullScaleLevelShadow-Ch2", 0, ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
                AddBasicEnvUserObjectInfo(templateParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                templateParameter.UndefinedValue = 140d;
                ((BasicEnvUserObject)((UserObject)templateParameter.UserObject).SpecificUserObject).BaseLocalName = "FullScaleLevel";
                model.Localization.Localize(templateParameter, "FullScaleLevel");

                templateParameter = CreateAddSimpleOutputParameter(model.Localization, extraSaveParametersCh2, outputParameters, "MaxInputLevelShadow-Ch2", 0, ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
                AddBasicEnvUserObjectInfo(templateParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                templateParameter.UndefinedValue = 140d;
                ((BasicEnvUserObject)((UserObject)templateParameter.UserObject).SpecificUserObject).BaseLocalName = "MaxInputLevel";
                model.Localization.Localize(templateParameter, "MaxInputLevel");
            }
        }

        /// <summary>
        /// Hides the base static method of the same name. It calls the base version explicitly and
        /// then adds channel-2 live levels, band spectra and overload indicators. All of these go
        /// into both the no-save list and outputParameters.
        /// </summary>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, IParameterCollection roomParametersL1, IParameterCollection roomParametersL2, IParameterCollection roomParametersB2, IParameterCollection roomParametersT2, IParameterCollection reductionParameters, IParameterCollection updateAxisDescriptorParameters) {

            BAModel.CreateNoSaveParameters(model, parameters, outputParameters, roomParametersL1, roomParametersL2, roomParametersB2, roomParametersT2, reductionParameters, updateAxisDescriptorParameters);

            // Channel-2 broadband and spectrum values shown during measurement. They are not part
            // of any save list.
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF-Ch2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF-Ch2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF(100ms)-Ch2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF(100ms)-Ch2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF(100ms)-Ch2", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF-Ch2", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            // The two dual-channel overload indicators are created defined, with value 0, rather
            // than undefined.
            IParameter par = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "MomentaryOverloadDualCh", 0, ParameterDataType.Int16, null, null);
            par.Undefined = false;
            par.ValueInt16 = 0;
            par = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "MomentaryUnderrangeDualCh", 0, ParameterDataType.Int16, null, null);
            par.Undefined = false;
            par.ValueInt16 = 0;
            // The persistent overload flag is built directly through the factory as a Boolean with
            // the values false and true. Because it bypasses the helper, it is given its user
            // object and added to both collections by hand.
            par = ParameterFactory.CreateScalarParameter("PersistentOverload-Ch2", ParameterDataType.Boolean, new object[] { false, true });
            par.UserObject = new UserObject();
            ((UserObject)par.UserObject).SpecificUserObject = new BasicEnvUserObject(par.Name);
            parameters.Add(par);
            outputParameters.Add(par);
        }

        /// <summary>
        /// After the base handling, a change of value or of the undefined state is copied into the
        /// matching channel's shadow parameters. The channel's current MaxInputLevel is copied at
        /// the same moment.
        /// </summary>
        protected override void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
            base.FullScaleLevelAfterChangeHandler(sender, eventArgs);

            // Senders that are not parameters are ignored.
            IParameter par = sender as IParameter;
            if (null == par) {
                return;
            }
            
            if (eventArgs.Part == ParameterChange.Value || eventArgs.Part == ParameterChange.Undefined) { 
                // The channel is taken from the sender's name, so the same handler serves both
                // subscriptions made in the constructor. A channel other than Ch1 or Ch2 matches
                // no case and nothing is copied.
                TChannels channel =  Model.GetChannel(par.Name);
                switch (channel) {
                    case TChannels.Ch1:
                        // Channel 1 updates the shadows without a suffix.
                        model.OutputParameters["FullScaleLevelShadow"].Value = par.ValueDouble;
                        model.OutputParameters["MaxInputLevelShadow"].Value = model.OutputParameters["MaxInputLevel"].ValueDouble; 
                        break;
                    case TChannels.Ch2: 
                        // Channel 2 updates the "-Ch2" shadows that CreateExtraSaveParameters
                        // created.
                        model.OutputParameters["FullScaleLevelShadow-Ch2"].Value = par.ValueDouble;
                        model.OutputParameters["MaxInputLevelShadow-Ch2"].Value = model.OutputParameters["MaxInputLevel-Ch2"].ValueDouble; 
                        break;
                }

            }
        }
        
        #endregion Private interface
    }
}
