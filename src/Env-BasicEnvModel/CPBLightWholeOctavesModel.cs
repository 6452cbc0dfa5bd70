/*
 * Builds and runs a whole-octave CPB light template model on top of a shared
 * ITemplateModelSupport. The constructor creates setup parameter groups bound to the model's setup
 * parameters, fills save and no-save output parameter collections, and picks either a measuring or
 * a non-measuring machine. It then attaches post-processing stages and parameter event handlers
 * and registers the measurement commands, all of which share that one machine. SaveSetup and the
 * instance LoadSetup move the groups to and from a storage setup, and LoadFromProject combines a
 * setup load with reading the "Data" recording into the save parameters. The static LoadSetup
 * overloads build throwaway groups so a setup file can be read into any pair of parameter
 * collections without an instance. Dispose detaches the BeforeChange handlers added in the
 * constructor.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Runtime;
using Microsoft.Win32;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// This class is the concrete model class for the CPB1_1 application.
	/// </summary>
	public class CPBLightWholeOctavesModel : CPBModel, IBasicEnvTemplateModel {
		/// <summary>
		/// The order of steps matters here. Groups and parameter collections exist before the
		/// measurement machine is built, handlers are attached before the machine is initialized,
		/// and the noise post-processing and the commands are created last because they take the
		/// initialized machine.
		/// </summary>
		public CPBLightWholeOctavesModel(ITemplateModelSupport model, bool measurementsSupported)
			: base(model, BasicEnvTemplateModel.CPBLight1_1, measurementsSupported) {

			// The same localization manager is handed to every parameter group created below.
			ILocalizationManager localizationManager = model.Localization;

			// Create the application parameter groups
			this.setupParameterGroup = new SetupParameterGroup(localizationManager);
			// Each group is created and then bound with ConnectTo to model.SetupParameters. The
			// instance groups stay bound for the model's lifetime and are reused by SaveSetup and
			// LoadSetup.
			this.setupParameterGroup.ConnectTo(model.SetupParameters);
			// Several groups get true as their second argument here, while the static LoadSetup
			// creates the same group types with false.
			this.slmParameterGroup = new SLMParameterGroup(localizationManager, true);
			this.slmParameterGroup.ConnectTo(model.SetupParameters);
			this.cpbParameterGroup = new CPBParameterGroup(localizationManager, true);
			this.cpbParameterGroup.ConnectTo(model.SetupParameters);
			// There are two input groups, one for Ch1 and one for Ch2, both bound to the same
			// setup parameter collection.
			this.inputParameterGroup = new InputParameterGroup(localizationManager, true, this.model.InstrumentType, TChannels.Ch1);
			this.inputParameterGroup.ConnectTo(model.SetupParameters);
			this.inputParameterGroupCh2 = new InputParameterGroup(localizationManager, true, this.model.InstrumentType, TChannels.Ch2);
			this.inputParameterGroupCh2.ConnectTo(model.SetupParameters);
			this.outputParameterGroup = new OutputParameterGroup(localizationManager, true);
			this.outputParameterGroup.ConnectTo(model.SetupParameters);
			this.statisticsParameterGroup = new StatisticsParameterGroup(localizationManager, true);
			this.statisticsParameterGroup.ConnectTo(model.SetupParameters);
			this.soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localizationManager, true, model.InstrumentType);
			this.soundRecordingParameterGroup.ConnectTo(model.SetupParameters);
			this.triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localizationManager);
			this.triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);
			this.occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localizationManager);
			this.occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);
			this.noiseParameterGroup = new NoiseParameterGroup(localizationManager);
			this.noiseParameterGroup.ConnectTo(model.SetupParameters);

			// Create the save (result) parameters
			IParameterCollection outputParameters = model.OutputParameters;
			// Output parameters placed in saveParameters are the ones that LoadFromProject hands
			// to ParameterRecording when it reads the "Data" recording.
			this.saveParameters = new ParameterCollection();
            
			CPBModel.CreateSaveParameters(model, this.saveParameters, outputParameters);
		
			// Create the non save parameters
			this.noSaveParameters = new ParameterCollection();
            // noSaveParameters starts with the base model's entries and is extended below by the
            // trigger voltage and by both post-processing stages.
            CPBModel.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);

            // Trigger input voltage is only added from generation G4 on. The same
            // check adds TriggerInputType to the setup view and registers MatronSwitchCommand.
            if (model.SlmGeneration >= SlmGeneration.G4)
            {
                // Only models of generation G4 or later get the trigger input voltage parameter.
                // Earlier generations leave it out of noSaveParameters entirely.
                SLMModelBase.CreateTriggerInputVoltageNoSaveParameter(model, this.noSaveParameters, outputParameters);
            }        
		
			// Instantiate the measurement machine
			if (measurementsSupported) {
				// With measurements supported, the real CPB light machine is built. Otherwise a
				// non-measuring machine is used. Both receive this model and the output
				// parameters, so the rest of the constructor can treat them alike.
				this.measurementMachine = new MeasurementMachineCPBLight1_1(model, this, outputParameters, measurementsSupported);
			}
			else {
				// The non-measuring variant still goes through Initialize and is handed to every
				// command below.
				this.measurementMachine = new NoMeasurementMachineCPBLight1_1(model, this, outputParameters);
			}

			// Instantiate the post processing
			this.postProcessing = new PostProcessing(model, false, OutputParameterGroupIndex.Total);
			this.postProcessing.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);
			// One handler serves both channels. The Ch2 parameter name is formed by appending
			// Model.ChannelName(TChannels.Ch2) to "FullScaleLevel".
			outputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
			outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
			// The occupational-health stage follows the same pattern: it is created and then adds
			// its own no-save parameters.
			this.postProcessingOccHealth = new PostProcessingOccHealth(model, false, OutputParameterGroupIndex.Total);
			this.postProcessingOccHealth.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);

			// Add parameter event handler
			model.SetupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(ExposureTimeAfterChangeHandler);
			model.SetupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(ReferenceTimeAfterChangeHandler);

			// The names are kept in a field so Dispose can detach the handler from exactly the
			// same parameters.
			this.lockParamNames = new string[] { "StopMode", "PresetTimespan" };
			// Each listed setup parameter gets LockSetupParametersBeforeChangeHandler on its
			// BeforeChange event.
			for (Int16 i = 0; i < this.lockParamNames.Length; i++)
            {
				model.SetupParameters[this.lockParamNames[i]].BeforeChange += LockSetupParametersBeforeChangeHandler;
			}

			// Initialize the measurement machine
			this.measurementMachine.Initialize();
			this.postProcessingNoise = new PostProcessingNoise(model, false, this.measurementMachine);

			// Add commands
			this.model.Commands.Add(new BackEraseCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new StartCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new StopCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new ContinueCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new PauseContinueCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new PauseCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new ResetCommand(this.model, this.measurementMachine));
			this.model.Commands.Add(new EventCommand(this.model, this.measurementMachine));
            if (this.model.SlmGeneration >= SlmGeneration.G4)
            {
			    // MatronSwitchCommand is added under the same G4 check that controls the trigger
			    // input voltage parameter.
			    this.model.Commands.Add(new MatronSwitchCommand(this.model, this.measurementMachine));
            }
        }

		/// <summary>
		/// Saves the setup to the specified storage folder.
		/// </summary>
		/// <param name="storageFolder">The folder where data is to be saved.</param>
        /// <param name="saveTemplate">True if the setup is saved as a template, in which case transducer settings are left out.</param>       
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            // Both locals start as null so the catch and finally blocks can tell how far the write
            // got.
            IStorageSetup writeSetupFile = null;
            IStorageOpenSetup stream = null;

            // Any failure inside the try is turned into an InvalidOperationException that wraps
            // the original, and the stream is still closed.
            try
            {
                // Delete existing file
                writeSetupFile = storageFolder.GetSetup(SetupName);
                // An existing setup with the same name is deleted first, so CreateSetup below
                // starts a new file. When GetSetup returns null, nothing is deleted.
                if (writeSetupFile != null) writeSetupFile.Delete(false);

                // Create setup file
                writeSetupFile = storageFolder.CreateSetup(SetupName);

                // Create setup stream
                stream = writeSetupFile.CreateBegin();

                // Add setup parameter groups
                stream.AddGroup(this.model.SystemSaveParameterGroup);
                // Groups are written in the order they are added. This list starts with the system
                // save group ahead of the model's own groups.
                stream.AddGroup(this.setupParameterGroup);
                stream.AddGroup(this.slmParameterGroup);
                stream.AddGroup(this.cpbParameterGroup);
                stream.AddGroup(this.inputParameterGroup);
                stream.AddGroup(this.inputParameterGroupCh2);
                stream.AddGroup(this.outputParameterGroup);
                stream.AddGroup(this.statisticsParameterGroup);

                // A template leaves out the transducer groups of both channels. A normal save
                // writes them between the statistics and sound recording groups.
                if(saveTemplate == false)
                {
                    stream.AddGroup(this.model.TransducerParameterGroup);
                    stream.AddGroup(this.model.TransducerParameterGroupCh2);
                }
                // Sound recording, trigger input and occupational-health settings are written in
                // every case, template or not.
                stream.AddGroup(this.soundRecordingParameterGroup);
                stream.AddGroup(this.triggerInputSetupParameterGroup);
                stream.AddGroup(this.occHealthSetupParameterGroup);
                // End setup stream

                stream.CreateEnd();

                // Write to storage setup
                stream.WriteToStorageSetup();
            }
            catch (Exception exception)
            {
                // The message uses the setup's full path when the setup object was obtained, and
                // falls back to the bare SetupName when the failure happened before that.
                string msg = String.Format("Could not write set-up to file: {0}", writeSetupFile != null ? writeSetupFile.FullPath : SetupName);
                DebugPrint.Trace(msg);
                throw new InvalidOperationException(msg, exception);
            }
            finally
            {
                // The stream is closed whether the write succeeded or failed. Clearing the locals
                // afterwards has no further effect.
                if (stream != null) stream.Close();
                stream = null;
                writeSetupFile = null;
            }
        }

		/// <summary>
		/// Loads all persistent data from the given project.
		/// </summary>
		/// <param name="project">The project from which the data is to be loaded from.
		/// If null then an ArgumentNullException is thrown.</param>
		/// <param name="loadTransducer">Flag that tells if transducer settings also should be loaded.</param>
		/// <returns>True if any setup was found, otherwise false.</returns>
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            // A null project is rejected before any timing, post-processing or machine state is
            // touched.
            if (project == null)
            {
                throw new ArgumentNullException("project", "BasicEnvModel.LoadFromProject - a project must be specified");
            }

            // The performance measurement started here is ended only on the path that reaches the
            // end of the method.
            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);

            // hasSetup records whether a setup file was found and loaded. It becomes the return
            // value once the data recording has also been read.
            bool hasSetup = false;

            // Post processing updates are resumed while the project is read in
            this.PostProcessingResumeUpdate(true);

            // Reinitialize
            ((MeasurementMachineCPB)this.measurementMachine).TaiSILSetFrequencyNames();

            // Get the storage folder
            IStorageFolder storageFolder = project.StorageFolder;

            // Load setup
            IStorageSetup setupFile = storageFolder.GetSetup(SetupName);

            // When a setup exists it is loaded with suspend set to true. LoadSetup then
            // reinitializes the machine in suspended form and, if measurements are supported, also
            // loads the transducer setup.
            if (setupFile != null)
            {
                this.LoadSetup(setupFile, true, loadTransducer);
                setupFile = null;
                hasSetup = true;
            }

            // Get the parameter recording from the project
            IStorageRecording parameterRecording = storageFolder.GetRecording("Data");

            // Without a "Data" recording the method returns false at once, even when a setup was
            // loaded. It then skips the saved flag, the suspend, the recalculation and the
            // overload reset.
            if (parameterRecording != null)
            {
                // Create and read a data descriptor collection
                IDataDescriptorCollection dataDescCollection = new DataDescriptorCollection();
                // The reader fills the saveParameters collection and the new descriptor
                // collection. The using block disposes the reader once Read returns.
                using (ParameterRecording reader = new ParameterRecording(this.model, true, parameterRecording, this.saveParameters))
                {
                    reader.Read(dataDescCollection);
                }
            }
            else
            {
                return false;
            }

            // The project is marked as saved only after both the setup and the data recording were
            // handled.
            this.currentProjectIsSaved = true;

            // and suspended again at the end
            this.PostProcessingSuspendUpdate();

            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // The recalculation runs after updates are suspended again. MomentaryOverload is then
            // forced to false regardless of what was read.
            this.postProcessing.ReCalculate(null);
            this.model.OutputParameters["MomentaryOverload"].ValueBoolean = false;
            // The result is true only when both a setup file and a "Data" recording were found. A
            // missing setup with data present returns false.
            return hasSetup;
        }

        /// <summary>
        /// Chooses the group layout from the model's own generation.
        /// </summary>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(this.model.SlmGeneration);
        }

        /// <summary>
        /// Chooses the view layout from the model's own generation.
        /// </summary>
        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(this.model.SlmGeneration);
        }

        /// <summary>
        /// Generation G4 and later add TriggerInputType to the input group; otherwise the two layouts
        /// are the same. Every group name here must match a ParameterGroup entry in
        /// SetupParameterNodes.
        /// </summary>
        public static string SetupParameterGroups(SlmGeneration slmGeneration)
        {
            // G4 and later get the layout that includes TriggerInputType.
            if (slmGeneration >= SlmGeneration.G4)
            {
                return
@"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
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
                </groups>";        
            }
            
            // This layout is for generations before G4. It has the same seven groups without
            // TriggerInputType in the input group.
            return
@"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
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
            </groups>";        
        }

        /// <summary>
        /// The slmGeneration argument is not used, so every generation gets this same view. Each
        /// node links a localized label to a group name from SetupParameterGroups, and the view
        /// ends with a help key.
        /// </summary>
        public static string SetupParameterNodes(SlmGeneration slmGeneration)
        {
            return
@"<View>
                <LocalName>GUI.FrequencyAnalyzer1_1Light.SetupFullView</LocalName>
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
                <LocalHelp>HelpLight.CpbSetupView</LocalHelp>
            </View>";        
        }

        /// <summary>
        /// Returns a fixed frontend name for this model, independent of any setup.
        /// </summary>
        public override string UsingFrontend 
		{ 
			get 
			{ 
				return "FrontendCPBLight"; 
			} 
		}

		/// <summary>
		/// Gets the default required licenses for current measurement
		/// </summary>
		/// <returns>The required licenses</returns>
		public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
		{
			// instrumentType is not used. Every call builds a fresh two-entry array, so a caller
			// that changes it does not affect later calls.
			string[] requiredLicense = null;

			requiredLicense = new string[] {
				"BZ7130",
				"BZ7131"
			};

			return requiredLicense;
		}
		/// <summary>
		/// Gets the default required licenses for current measurement
		/// </summary>
        public override string[] RequiredLicense
        {
			get 
			{ 
				string[] requiredLicense = null;

				// The two base licenses are extended by the sound recording license only when
				// sound recording is enabled.
				requiredLicense = DefaultRequiredLicense(this.model.InstrumentType);

                // The parameter is first checked for null. Its Value is then cast to
                // SoundRecordingMode, and any mode other than Off passes the array through
                // AddSoundRecording.
                if (this.soundRecordingParameterGroup.Parameters[SoundRecordingSetupParameterGroup.SoundRecordingModeName] != null
					&& (SoundRecordingMode)this.soundRecordingParameterGroup.Parameters[SoundRecordingSetupParameterGroup.SoundRecordingModeName].Value != SoundRecordingMode.Off) 
				{
					requiredLicense = AddSoundRecording(requiredLicense);
				}

				return requiredLicense;
			}
		}

		/// <summary>
		/// Loads the setup with the specified name.
		/// </summary>
		/// <param name="setupFile">The set-up file.</param>
		/// <param name="suspend">True if the measurement machine is to be suspended.</param>
		/// <param name="loadTransducer">Flag that tells if transducer settings also should be loaded.</param>
		protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer) {

			// The argument check comes before any machine state changes, so a null file leaves the
			// machine running as it was.
			if (setupFile == null) {
				throw new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}

			// Notify the measurement machine so it can setup necessary parameters
			this.measurementMachine.DisconnectWindScreenParameters();
			// The machine is stopped and then reinitialized, with suspend passed through, before
			// any group values change.
			this.measurementMachine.Stop();
			this.measurementMachine.ReInitialize(suspend);
			// LoadingSetup stays true for the whole load. Both the open-failure path and the
			// finally block after the read set it back to false.
			LoadingSetup = true;

			// Load transducer setting if needed
            if (suspend && this.measurementsSupported)
            {
				// The transducer setup is loaded only when suspending and when measurements are
				// supported, independently of the loadTransducer flag.
				this.LoadTransducerSetup(setupFile);
			}

			bool hasOpenedSetup = false;

			// Open setup
			IStorageOpenSetup stream = null;
			try {
				// hasOpenedSetup becomes true only after Open succeeds. An open failure rethrows,
				// so the read below never runs on a stream that failed to open.
				stream = (IStorageOpenSetup) setupFile.Open(FileAccess.Read);
				hasOpenedSetup = true;
			}
			catch (Exception exception) {
				string msg = String.Format("Could not open setup file: {0}", setupFile.FullPath);
				DebugPrint.Trace(msg);
				this.measurementMachine.ConnectWindScreenParameters();
				LoadingSetup = false;
				throw new InvalidOperationException(msg, exception);
			}

			//
			// The following sequence is important
			// *************************************
			//
			// Add the parameter groups
			stream.AddGroup(this.setupParameterGroup);
			stream.AddGroup(this.slmParameterGroup);
			stream.AddGroup(this.cpbParameterGroup);
			stream.AddGroup(this.inputParameterGroup);
			stream.AddGroup(this.inputParameterGroupCh2);
			stream.AddGroup(this.outputParameterGroup);
			stream.AddGroup(this.statisticsParameterGroup);
			stream.AddGroup(this.soundRecordingParameterGroup);
			stream.AddGroup(this.triggerInputSetupParameterGroup);
			stream.AddGroup(this.occHealthSetupParameterGroup);
			if (loadTransducer) {
				stream.AddGroup(this.model.TransducerParameterGroup);
				stream.AddGroup(this.model.TransducerParameterGroupCh2);
			}

			//
			// Read from storage setup
			//

			try {
                // Disable the frequency limits parameters
                DisableFrequencyLimitsParameters(this.model.SetupParameters);

				// Read
                stream.ReadFromStorageSetup();

                // Re-enable the frequency limits parameters
                EnableFrequencyLimitsParameters(this.model.SetupParameters);
            }
            catch (Exception exception) {
				// A read failure is wrapped in an InvalidOperationException with the file's full
				// path. The finally block below still runs.
				string msg = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);
				DebugPrint.Trace(msg);
				throw new InvalidOperationException(msg, exception);
			}
			finally {
				// Reset flag first in case exception has been generated
				LoadingSetup = false;

                // Close setup
                if (hasOpenedSetup)
                {
                    // The stream is closed here on both success and read failure.
                    stream.Close();
                }

    			// Make sure the parameters have the right values
				AdjustSesitivityUnitOutput(
					this.model.SystemParameters[UnitParameterGroup.PhysicalUniteName],
					this.model.SystemParameters[TransducerParameterGroup.TransducerNominalSensitivityName],
					this.model.SystemParameters[TransducerParameterGroup.CalibrationSensitivityName]
					);
				AdjustSesitivityUnitOutput(
					this.model.SystemParameters[UnitParameterGroup.PhysicalUniteName],
					this.model.SystemParameters[TransducerParameterGroup.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
					this.model.SystemParameters[TransducerParameterGroup.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]
					);

                // The wind screen parameters are reconnected, and then the full scale is
                // recomputed for both channels, whether or not the read succeeded.
                this.measurementMachine.ConnectWindScreenParameters();
                this.measurementMachine.UpdateFullScale(TChannels.Ch1);
                this.measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
		}

		/// <summary>
		/// Loads the specified set-up to the parameter groups known by this object.
		/// </summary>
		/// <param name="setupFile">The set-up file.</param>
		/// <param name="systemParameters">The system parameter collection.</param>
        /// <param name="setupParameters">The set-up parameter collection.</param>
        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // Forwards to the static loader with this model's localization and instrument type.
            // The file is read into the given collections through temporary groups, not into this
            // instance's groups.
            ILocalizationManager localizationManager = this.model.Localization;
            LoadSetup(localizationManager, this.model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

		/// <summary>
		/// Loads the specified set-up to the parameter groups known by this object.
		/// </summary>
        /// <param name="lm">The localization manager.</param>
        /// <param name="instrumentType">The type of the instrument.</param>
		/// <param name="setupFile">The set-up file.</param>
		/// <param name="systemParameters">The system parameter collection.</param>
		/// <param name="setupParameters">The set-up parameter collection.</param>
		public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
		{
		    // Calls the fuller overload and discards the list of groups it returns.
		    ArrayList parameterGroups;
		    LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
		}

		/// <summary>
		/// Loads the specified set-up to the parameter groups known by this object.
		/// </summary>
        /// <param name="lm">The localization manager.</param>
        /// <param name="instrumentType">The type of the instrument.</param>
		/// <param name="setupFile">The set-up file.</param>
		/// <param name="systemParameters">The system parameter collection.</param>
		/// <param name="setupParameters">The set-up parameter collection.</param>
        /// <param name="parameterGroups">The parameter groups added to the setup stream.</param>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups)
        {
            // Nothing is opened or created when the setup file is null.
            if (setupFile == null)
            {
                throw new ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            bool hasOpenedSetup = false;

            // Open setup
            IStorageOpenSetup stream = null;
            // An open failure is traced and wrapped. On this static path there is no machine or
            // loading flag to restore.
            try
            {
                stream = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                hasOpenedSetup = true;
            }
            catch (Exception exception)
            {
                string msg = String.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(msg);
                throw new InvalidOperationException(msg, exception);
            }

            //
            // The following sequence is important
            // *************************************
            //
            // Add the parameter groups
            SystemSaveParameterGroup systemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
            systemSaveParameterGroup.ConnectTo(systemParameters);
            stream.AddGroup(systemSaveParameterGroup);
            SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(setupParameterGroup);
            SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm, false);
            slmParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(slmParameterGroup);
            CPBParameterGroup cpbParameterGroup = new CPBParameterGroup(lm, false);
            cpbParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(cpbParameterGroup);
            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(inputParameterGroup);
            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(setupParameters);
            stream.AddGroup(inputParameterGroupCh2);
            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(outputParameterGroup);
            StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(statisticsParameterGroup);
            // Unlike the instance LoadSetup, this path always registers the transducer groups of
            // both channels. It also registers a noise group.
            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);
            stream.AddGroup(transducerParameterGroup);
            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);
            stream.AddGroup(transducerParameterGroupCh2);
            SoundRecordingSetupParameterGroup soundRecordingSetupParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(soundRecordingSetupParameterGroup);
            var triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(triggerInputSetupParameterGroup);
            OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            occHealthSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(occHealthSetupParameterGroup);
            NoiseParameterGroup noiseParameterGroup = new NoiseParameterGroup(lm);
            noiseParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(noiseParameterGroup);
            // Returns the stream's group list after all groups are added, before the read fills
            // them.
            parameterGroups = stream.Groups;


            //
            // Read from storage setup
            //

            try
            {
                // Disable the frequency limits parameters
                DisableFrequencyLimitsParameters(setupParameters);

                // Read
                stream.ReadFromStorageSetup();

                // Re-enable the frequency limits parameters
                EnableFrequencyLimitsParameters(setupParameters);
            }
            catch (Exception exception)
            {
                // The read failure is traced and wrapped. The finally block still closes the
                // stream and adjusts the sensitivities.
                string msg = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(msg);
                throw new InvalidOperationException(msg, exception);
            }
            finally
            {
                // Close setup
                if (hasOpenedSetup)
                {
                    stream.Close();
                }

                // Make sure the parameters have the right values
                AdjustSesitivityUnitOutput(
                    setupParameters[UnitParameterGroup.PhysicalUniteName],
                    systemParameters[TransducerParameterGroup.TransducerNominalSensitivityName],
                    systemParameters[TransducerParameterGroup.CalibrationSensitivityName]
                    );
                AdjustSesitivityUnitOutput(
                    setupParameters[UnitParameterGroup.PhysicalUniteName],
                    systemParameters[TransducerParameterGroup.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
                    systemParameters[TransducerParameterGroup.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]
                    );
            }

            // These calls run only after a successful read, because a read failure rethrows from
            // the catch block. Every temporary group, all fourteen, is covered.
            systemSaveParameterGroup.RemoveAutoLocalization();
            setupParameterGroup.RemoveAutoLocalization();
            slmParameterGroup.RemoveAutoLocalization();
            cpbParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            statisticsParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            soundRecordingSetupParameterGroup.RemoveAutoLocalization();
            triggerInputSetupParameterGroup.RemoveAutoLocalization();
            occHealthSetupParameterGroup.RemoveAutoLocalization();
            noiseParameterGroup.RemoveAutoLocalization();
        }

        /// <summary>
        /// Fills the base model's template fields from the three static properties below. The
        /// description adds the version string stored under "BZ7131".
        /// </summary>
        protected override void RegisterTemplateType()
        {
            this.templateType = TemplateModelTemplateType;
            this.templateTypeName = TemplateModelTemplateTypeName;
            this.templateTypeVersion = TemplateModelTemplateTypeVersion;
            this.applicationDescription = "BZ7131 Version " + model.VersionInformation["BZ7131"];
        }

        internal static string TemplateModelTemplateType
        {
            get
            {
                // Assembly-qualified type name:
                // "PRIROLOR.BasicEnv.Application.BasicEnv.CPBLightWholeOctavesModel, " followed by
                // the assembly's full name.
                Type type = typeof(CPBLightWholeOctavesModel);
                return type.FullName + ", " + type.Assembly.FullName;
            }
        }
        /// <summary>
        /// The short template type name is a fixed string.
        /// </summary>
        internal static string TemplateModelTemplateTypeName
        {
            get
            {
                return "CPBLight1_1";
            }
        }
        /// <summary>
        /// The template version is a fixed string.
        /// </summary>
        internal static string TemplateModelTemplateTypeVersion
        {
            get
            {
                return "1.0";
            }
        }

		/// <summary>
		/// The disposed flag guards the whole body, so a second call neither detaches handlers
		/// again nor calls the base again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed) {
				// Handlers are detached only for an explicit dispose and only when the constructor
				// got as far as setting lockParamNames.
				if (disposing && this.lockParamNames != null) {
					for (Int16 i = 0; i < this.lockParamNames.Length; i++)
					{
						// The same method is removed from the same named parameters it was added
						// to in the constructor, so each subscription is undone.
						model.SetupParameters[this.lockParamNames[i]].BeforeChange -= this.LockSetupParametersBeforeChangeHandler;
					}
				}

				// Base disposal runs inside the guard, after the handlers are detached.
				base.Dispose(disposing);
			}
		}

	}
}
