using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// SLM specific BasicEnv template model
    /// </summary>
    public class SLMModel : SLMModelBase, IBasicEnvTemplateModel
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">The model controlling all of the basic environment</param>
        /// <param name="measurementsSupported">
        /// Specifies if measurements are supported
        /// </param>
        public SLMModel(ITemplateModelSupport model, bool measurementsSupported)
            : base (
                model, 
                BasicEnvTemplateModel.SLM, 
                measurementsSupported
            )
        {
            // Create the optional parameter group
            ILocalizationManager localization = model.Localization;

            // Create the parameter pages
            this.setupParameterGroup = new SetupParameterGroup(localization);
            // Each group is connected to the shared setup parameters right away, so saving and
            // loading through the group reads and writes the live values.
            this.setupParameterGroup.ConnectTo(model.SetupParameters);
            this.slmParameterGroup = new SLMParameterGroup(localization, true);
            this.slmParameterGroup.ConnectTo(model.SetupParameters);
            this.inputParameterGroup = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch1);
            this.inputParameterGroup.ConnectTo(model.SetupParameters);
            this.inputParameterGroupCh2 = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch2);
            this.inputParameterGroupCh2.ConnectTo(model.SetupParameters);
            this.outputParameterGroup = new OutputParameterGroup(localization, true);
            this.outputParameterGroup.ConnectTo(model.SetupParameters);
            this.statisticsParameterGroup = new StatisticsParameterGroup(localization, true);
            this.statisticsParameterGroup.ConnectTo(model.SetupParameters);
            this.soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, model.InstrumentType);
            this.soundRecordingParameterGroup.ConnectTo (model.SetupParameters);
            this.triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup (localization);
            this.triggerInputSetupParameterGroup.ConnectTo (model.SetupParameters);
            this.occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localization);
            this.occHealthSetupParameterGroup.ConnectTo (model.SetupParameters);

            // Create the unlocalized parameters
            IParameterCollection outputParameters = model.OutputParameters;

            // Create the save parameters
            this.saveParameters = new ParameterCollection();
            // Save parameters go into the project data recording; no-save parameters stay in
            // memory only.
            CreateSaveParameters (model, this.saveParameters, outputParameters);

            // Create the internal parameters
            this.noSaveParameters = new ParameterCollection();
            CreateNoSaveParameters (model, this.noSaveParameters, outputParameters);
            CreateTriggerInputVoltageNoSaveParameter (model, this.noSaveParameters, outputParameters);
            if (measurementsSupported)
            {
                this.measurementMachine = new MeasurementMachineSLM(model, this, outputParameters, measurementsSupported);
            }
            else
            {
                this.measurementMachine = new NoMeasurementMachineSLM(model, this, outputParameters);
            }

            // Create the LAeq and Lden calculators
            this.postProcessing = new PostProcessing(model, false, OutputParameterGroupIndex.Total);
            this.postProcessing.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);

            // Connect to the FullScaleLevel event
            outputParameters[Parameters.FullScaleLevelName].AfterChange += FullScaleLevelAfterChangeHandler;
            // Channel 2 full scale uses the same handler; it tells the channels apart by parameter
            // name.
            outputParameters[Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2)].AfterChange += FullScaleLevelAfterChangeHandler;

            // Create the calculations for the EVS
            this.postProcessingOccHealth = new PostProcessingOccHealth(model, false, OutputParameterGroupIndex.Total);
            this.postProcessingOccHealth.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);

            // The occupational health post processing is created before these handlers are
            // attached, because the handlers write into it.
            IParameter paramValidator = model.SetupParameters[OccupationalHealthSetupParameterGroup.ExposureTimeTypeName];
            paramValidator.AfterChange += ExposureTimeAfterChangeHandler;
                                                                                     
            IParameter paramValidatorReferenceTime = model.SetupParameters[OccupationalHealthSetupParameterGroup.ReferenceTimeTypeName];
            paramValidatorReferenceTime.AfterChange += ReferenceTimeAfterChangeHandler;


            // Lock parameters during measurement
            this.lockParamNames = new string[2];
            this.lockParamNames[0] = SetupParameterGroup.StopModeName;
            this.lockParamNames[1] = SetupParameterGroup.PresetTimespanName;
            for (short i = 0; i < this.lockParamNames.Length; ++i)
            {
                model.SetupParameters[this.lockParamNames[i]].BeforeChange += LockSetupParametersBeforeChangeHandler;
            }

            // Initialise the measurement machine
            this.measurementMachine.Initialize();

            // Create the commands
            model.Commands.Add(new BackEraseCommand  (model, this.measurementMachine));
            model.Commands.Add(new StartCommand      (model, this.measurementMachine));
            model.Commands.Add(new StopCommand       (model, this.measurementMachine));
            model.Commands.Add(new ContinueCommand   (model, this.measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, this.measurementMachine));
            model.Commands.Add(new PauseCommand      (model, this.measurementMachine));
            model.Commands.Add(new ResetCommand      (model, this.measurementMachine));
            model.Commands.Add(new EventCommand      (model, this.measurementMachine));
            model.Commands.Add(new MatronSwitchCommand(model, this.measurementMachine));

        }

        /// <summary>
        /// Constructor using a specific template model (allows derived classes to
        /// use different enum field)
        /// </summary>
        internal SLMModel(
            ITemplateModelSupport model,
            BasicEnvTemplateModel templateModelType,    // template type
            bool measurementsSupported                  // Specifies if measurements are supported
        )
            : base (
                model, 
                templateModelType, 
                measurementsSupported
            )
        {}

        #endregion

        #region Methods

	    /// <summary>
	    /// Free resources allocated by the SLM model
	    /// </summary>
	    /// <param name="disposing">Set to true if the object is being manually disposed</param> 
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes a second Dispose call do nothing.
            if (!disposed)
            {
                if (disposing)
                {

                    // Free the measurement machine
                    IDisposable disposable = this.measurementMachine as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                        disposable = null;
                    }
                    this.measurementMachine = null;

                    // Disconnect from the FullScaleLevel event
                    model.OutputParameters[Parameters.FullScaleLevelName].AfterChange -= this.FullScaleLevelAfterChangeHandler;
                    model.OutputParameters[Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2)].AfterChange -= this.FullScaleLevelAfterChangeHandler;

                    // Remove subscription to the 'after change' event
                    IParameter paramValidator = model.SetupParameters[OccupationalHealthSetupParameterGroup.ExposureTimeTypeName];
                    paramValidator.AfterChange -= this.ExposureTimeAfterChangeHandler;
                    IParameter paramReferenceValidator = model.SetupParameters[OccupationalHealthSetupParameterGroup.ReferenceTimeTypeName];
                    paramReferenceValidator.AfterChange -= this.ReferenceTimeAfterChangeHandler;

                    // Set all the parameters to lock it from change
                    if (this.lockParamNames != null)
                    {
                        for (short i = 0; i < this.lockParamNames.Length; ++i)
                        {
                            model.SetupParameters[this.lockParamNames[i]].BeforeChange -= this.LockSetupParametersBeforeChangeHandler;
                        }
                    }

                    // The dispose of post processing
                    if (this.postProcessing != null)
                    {
                        this.postProcessing.Dispose();
                        this.postProcessing = null;
                    }
                    // The dispose of Occ Health
                    if (this.postProcessingOccHealth != null)
                    {
                        this.postProcessingOccHealth.Dispose();
                        this.postProcessingOccHealth = null;
                    }
                }

                // The base is disposed on both the manual and the finalizer path, but only once.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Save the set-up within the folder specified
        /// </summary>
        /// <param name="storageFolder">The folder within which to save the set-up</param>
        /// <param name="saveTemplate">Specifies if the setup is for a template</param>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {

            IStorageSetup setupFile = null;
            IStorageOpenSetup storageSetup = null;

            try
            {
                // Delete the existing file if necessary
                setupFile = storageFolder.GetSetup(SetupName);
                if (setupFile != null)
                {
                    // Any existing setup of the same name is deleted first so CreateSetup starts
                    // from an empty file rather than mixing old groups with new ones.
                    setupFile.Delete(false);
                }

                // Open the file
                setupFile = storageFolder.CreateSetup(SetupName);
                storageSetup = setupFile.CreateBegin();

                // Add the groups to the file
                storageSetup.AddGroup(model.SystemSaveParameterGroup);
                storageSetup.AddGroup(this.setupParameterGroup);
                storageSetup.AddGroup(this.slmParameterGroup);
                storageSetup.AddGroup(this.inputParameterGroup);
                storageSetup.AddGroup(this.inputParameterGroupCh2);
                storageSetup.AddGroup(this.outputParameterGroup);
                storageSetup.AddGroup(this.statisticsParameterGroup);
                // Templates leave out both transducer groups, so loading a template never
                // overwrites the transducers fitted to the instrument; project setups keep them.
                if (!saveTemplate)
                {
                    storageSetup.AddGroup(model.TransducerParameterGroup);
                    storageSetup.AddGroup(model.TransducerParameterGroupCh2);
                }
                storageSetup.AddGroup(this.soundRecordingParameterGroup);
                storageSetup.AddGroup (this.triggerInputSetupParameterGroup);
                storageSetup.AddGroup (this.occHealthSetupParameterGroup);

                // Create the setup
                storageSetup.CreateEnd();

                // Write the setup to the file
                storageSetup.WriteToStorageSetup();
            }
            catch (Exception exception)
            {
                // The path of the created file is reported when it exists; if the failure came
                // before CreateSetup only the setup name is known.
                string errorMessage = string.Format("Could not write set-up to file: {0}", 
                    setupFile != null ? setupFile.FullPath : SetupName);
                DebugPrint.Trace(errorMessage);
                throw new System.InvalidOperationException(errorMessage, exception);
            }
            finally
            {
                // Close runs on both success and failure so the setup file is not left open;
                // storageSetup stays null when the failure happened before CreateBegin.
                if (storageSetup != null)
                {
                    storageSetup.Close();
                }
                storageSetup = null;
                setupFile = null;
            }
        }

        /// <summary>
        /// Save the current model to the .Net reseeded template specified
        /// </summary>
        /// <param name="template">The template to save into</param>
        /// <returns>true if the template was saved successfully</returns>
        public override bool SaveToTemplate(IPersistentDataTemplate template)
        {

            // Start performance time
            ModelPerformance.Start (ModelPerformanceType.TemplateModelSaveToProject);

            // Ensure there is a template to load
            if (template == null)
            {
                // A null template is rejected before the performance timer is stopped, so this
                // timer stays started on that path.
                throw new System.InvalidOperationException("BasicEnvModel.SaveToTemplate - no template specified");
            }

            // Get access to the template folder
            IStorageFolder templateFolder = template.StorageFolder;

            // Write the setup
            SaveSetup (templateFolder, true);

            // End performance time
            ModelPerformance.End (ModelPerformanceType.TemplateModelSaveToProject);

            // Always true; a failed setup save throws from SaveSetup instead.
            return  true;
        }

        /// <summary>
        /// Save the measurement into a new .Net reseeded project
        /// </summary>
        /// <param name="shutdown">True when model is about to close</param>
        /// <param name="moveAnnotations">Return parameter that enables/disables moving of
        /// annotations during shutdown</param>
        /// <returns>true if a valid project could be created</returns>
        public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
        {
            moveAnnotations = true;
            bool reSaveProject = false;

            // Check if store is possible
            if (measurementMachine.CantStore)
            {
                if (model.CurrentProject != null)
                {
                    SaveSetup(model.CurrentProject.StorageFolder, false);
                    model.SaveModelToProject();
                    model.SystemParameters[SystemParameterGroup.ProjectDirtyName].SetValue(false);
                    return true;
                }
                // During shutdown no feedback is shown, since the GUI may already be going away;
                // the caller still gets false.
                if(!shutdown)
                {
                    measurementMachine.GUIFeedBack(FeedBack.NoFunction);  
                }
                return false;
            }

            // Start performance time
            ModelPerformance.Start (ModelPerformanceType.ModelSaveProject);

            // Tell the measurment machine that we are storing
            measurementMachine.Store ();

            // Get access to the relevant parts that need to be save
            IPersistentDataTemplate template = model.CurrentTemplate;
            IPersistentDataJob job = model.CurrentJob;
            if (job == null)
            {
                // Both checks throw after Store has been called and the timer started, without
                // DataNotStored.
                throw new System.InvalidOperationException("BasicEnvModel.SaveToProject - no current job");
            }

            // Close any existing current project
            if (model.CurrentProject != null)
            {
                throw new System.InvalidOperationException(string.Format("BasicEnvModel.SaveToProject - cannot save into existing project: {0}", 
                    model.CurrentProject.Name));
            }

            // Create the project ready for saving the data
            string projectName = model.SystemParameters[SystemParameterGroup.ProjectNameName].ValueString;
            try
            {
                IPersistentDataProject project = job.GetProject (projectName);
                // A leftover project of the same name that never reached CreateProjectEnd is
                // invalid and is removed so the name can be reused; a valid one is left alone.
                if (project != null  &&  !project.IsValid)
                {
                    project.Delete();
                }

                project = job.CreateProjectBegin (projectName);
                project.LastTask = null;
                if (template != null)
                {
                    project.TemplateName = template.Name;
                    project.TemplatePath = template.Path;
                }
                else
                {
                    project.TemplateName = null;
                    project.TemplatePath = null;
                }
                // The project becomes current before the setup and data are written, because
                // SaveModelToProject below works on the current project.
                model.CurrentProject = project;

                IStorageFolder projectFolder = project.StorageFolder;
                // Write the setup to a setup file
                SaveSetup(projectFolder, false);

                IStorageRecording recordingFile = projectFolder.CreateRecording ("Data");

                // Start with the standard data descriptor
                using (ParameterRecording recording = new ParameterRecording(model, false, recordingFile, this.saveParameters))
                {
                    // Start with the standard data descriptor
                    DataDescriptorCollection dataDescriptors = new DataDescriptorCollection();

                    // Create an application specific data descriptor
                    string name1 = "Env";   // Application type
                    // Example of the descriptor text with a template type name of SLM and version
                    // 1.0:
                    // "ApplicationDescription=...;TemplateTypeName=SLM;TemplateTypeVersion=1.0;DataFileType=SLM;DataFileVersion=1".
                    string units1 =
                        "ApplicationDescription=" + applicationDescription +
                        ";TemplateTypeName="      + TemplateTypeName +
                        ";TemplateTypeVersion="   + templateTypeVersion +
                        ";DataFileType="          + this.templateModelType.ToString() + 
                        ";DataFileVersion=1"; // Application version is manually set - it is not correlated with the data file version number
                    ApplicationDataDescriptor descriptor = new ApplicationDataDescriptor(
                        DataDescriptorCategory.Other, // Category of data
                        0,                              // 1 dimension in the data
                        0,                              // 1 sample in the data
                        name1, 
                        units1
                    );

                    // Add the application / template specific data descriptor
                    dataDescriptors.Add(descriptor);

                    // Write the standard and application specific data descriptor
                    recording.Write (dataDescriptors);
                }

                // Save Gps annotation to project
                SaveGpsAnnotation(project);

                // Record any setup changes that have occured
                model.SaveModelToProject();

                // Mark the project as stored
                model.SystemParameters[SystemParameterGroup.ProjectDirtyName].SetValue(false);

                // Start recording
                measurementMachine.DataStored ();

                // Mark current project as saved
                currentProjectIsSaved = true;

                // Mark the project as valid
                project.CreateProjectEnd();
            }
            catch (System.IO.IOException)
            {
                reSaveProject = true;
            }

            // On an I/O failure the current project is cleared and the machine is told nothing was
            // stored, so a later save can start over with a new project.
            if (reSaveProject)
            {
                // Clear current project
                model.CurrentProject = null;

                // Tell the measurement machine we are not storing
                measurementMachine.DataNotStored ();
            
                // End performance time
                ModelPerformance.End (ModelPerformanceType.ModelSaveProject);

                // Show a message box
                model.ShowMessage(model.Localization.GetString("GUI.DeviceRemoved"), PopUpSeverity.Information);
                return false;
            }

            // End performance time
            ModelPerformance.End (ModelPerformanceType.ModelSaveProject);
            return true;
        }

        /// <summary>
        /// Occurs after the model is loaded from a Project
        /// </summary>
        public override bool LoadFromProject (IPersistentDataProject project, bool loadTransducer)
        {

            // The base load runs first so the post processing and the LAeqdT name below are worked
            // out from the loaded parameter values.
            bool success = base.LoadFromProject(project, loadTransducer);

            // Call the pre and post process for events and results, so that any resume events 
            // will appear if the values of the parameter are unchanged.
            this.postProcessing.ReCalculate(null);

            ((MeasurementMachineSLM)this.measurementMachine).LAeqdTName();

            return success;
        }

        /// <summary>
        /// Occurs after model is loaded from template
        /// Takes the Ldn name from the parameter name and reinitializes the measurment machine with the new name.
        /// </summary>
        public override bool LoadFromTemplate(IPersistentDataTemplate template)
        {
            bool success = false;

            success = base.LoadFromTemplate (template);
            
            ((MeasurementMachineSLM)this.measurementMachine).LAeqdTName();

            return success;

        }

        /// <summary>
        /// Resume performing postprocessing
        /// </summary>
        /// <param name="save">Signals if a save should star/stop when the suspend is ended</param>
        public override void PostProcessingResumeUpdate(bool save)
        {
            // The base resume runs before the windscreen flag is cleared, so setup save or restore
            // happens only after post processing is running again.
            base.PostProcessingResumeUpdate (save);

            // Enable Setup restoration in case of Windscreen
            this.measurementMachine.WindscreenSuspendUpdate = false;
            this.measurementMachine.SaveOrRestoreSetup(save);
        }

        /// <summary>
        /// Suspend performing postprocessing
        /// </summary>
        public override void PostProcessingSuspendUpdate()
        {
            base.PostProcessingSuspendUpdate();

            // Inhibit Setup restoration in case of Windscreen
            this.measurementMachine.WindscreenSuspendUpdate = true;
        }

        /// <summary>
        /// Returns a list of default setup parameter groups
        /// </summary>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(model.InstrumentType);
        }

        /// <summary>
        /// Returns a list of default setup parameter nodes
        /// Parameter notes specify where in the tree that parameters are placed.
        /// It is for instance used by the 'Customize menu' dialog
        /// </summary>
        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(model.InstrumentType);
        }

        /// <summary>
        /// Returns a list of default setup parameter groups
        /// </summary>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            // AN17 instruments get a two-channel input page with per-channel headlines and -Ch2
            // parameters, plus a second maximum peak recording level; other instruments show one
            // channel only.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // Group names here must match the ParameterGroup entries in SetupParameterNodes
                // exactly, since the nodes refer to the groups by name.
                return @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>_HEADLINE_Input</Parameter>
                    <Parameter>ChannelUsed</Parameter>
                    <Parameter>ExtendedLowFrequency</Parameter>
                    <Parameter>TriggerInputType</Parameter>
                    <Parameter>_HEADLINE_InputCh1</Parameter>
                    <Parameter>Input</Parameter>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>WindScreenAutoDetect</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
                    <Parameter>_HEADLINE_InputCh2</Parameter>
                    <Parameter>Input-Ch2</Parameter>
                    <Parameter>TransducerId-Ch2</Parameter>
                    <Parameter>SoundField-Ch2</Parameter>
                    <Parameter>WindScreenAutoDetect-Ch2</Parameter>
                    <Parameter>WindScreenCorrection-Ch2</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Frequency Weightings Full</Name>
                    <Parameter>BroadBandFreqWeight</Parameter>
                    <Parameter>PeakFreqWeight</Parameter>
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
                    <Name>_INTERNAL_ OutputSockets Full</Name>
                    <Parameter>AuxOutput</Parameter>
                    <Parameter>AuxOutputGainInput</Parameter>
                    <Parameter>AuxDCOutputLevel</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>
                    <Parameter>SoundRecordingFrequencyWeighting</Parameter>
                    <Parameter>SoundRecordingAutomaticGainControl</Parameter>
                    <Parameter>SoundBitsPerSample</Parameter>
                    <Parameter>MaxPeakRecordingLevel</Parameter>
                    <Parameter>MaxPeakRecordingLevel-Ch2</Parameter>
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
            else
            {
                return @"<groups>
                <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>Input</Parameter>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>WindScreenAutoDetect</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
                    <Parameter>ExtendedLowFrequency</Parameter>
                    <Parameter>TriggerInputType</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Frequency Weightings Full</Name>
                    <Parameter>BroadBandFreqWeight</Parameter>
                    <Parameter>PeakFreqWeight</Parameter>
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
                    <Name>_INTERNAL_ OutputSockets Full</Name>
                    <Parameter>AuxOutput</Parameter>
                    <Parameter>AuxOutputGainInput</Parameter>
                    <Parameter>AuxDCOutputLevel</Parameter>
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
        }

        /// <summary>
        /// Returns a list of default setup parameter nodes
        /// Parameter notes specify where in the tree that parameters are placed.
        /// It is for instance used by the 'Customize menu' dialog
        /// </summary>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // Each Node refers to a group name from SetupParameterGroups; renaming a group on
                // one side only leaves that node empty.
                return @"<View>
                <LocalName>GUI.SoundLevelmeter.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.SlmSetupView</LocalHelp>
            </View>";
            }
            else
            {
                return @"<View>
                <LocalName>GUI.SoundLevelmeter.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.SoundLevelmeter.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <LocalHelp>Help.SlmSetupView</LocalHelp>
            </View>";
            }
        }

        /// <summary>
        /// The hardware front-end using the model
        /// </summary>
        public override string UsingFrontend
        {
            get
            {
                return "FrontendCPB";
            }
        }

        /// <summary>
        /// Returns the default required licensekeys
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // The instrument type is taken but not used; every instrument gets the same single
            // licence key.
            string[] licenseRequired = null;
            licenseRequired = new string[1];
            licenseRequired[0] = "BZ7222";
            return licenseRequired;
        }

        /// <summary>
        /// Gets an array of requird fault keys for the used license key for this template
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                // Default license required
                string[] licenseRequired = null;
                licenseRequired = DefaultRequiredLicense(model.InstrumentType);

                // The sound recording licence is added only when the mode parameter exists and is
                // set to anything other than Off.
                if (this.soundRecordingParameterGroup.Parameters[SoundRecordingSetupParameterGroup.SoundRecordingModeName] != null)
                {
                    if((SoundRecordingMode)this.soundRecordingParameterGroup.Parameters[SoundRecordingSetupParameterGroup.SoundRecordingModeName].Value != SoundRecordingMode.Off)
                    {
                        licenseRequired = AddSoundRecording(licenseRequired);
                    }
                }

                return licenseRequired;
            }
        }

        /// <summary>
        /// Loads the template specific parameters for a template from a setup file
        /// </summary>
        /// <param name="setupFile">The setup file to load the template from </param>
        /// <param name="suspend">Temporary setup load, do not stop or cause reinit of the measurement machine</param>
        /// <param name="loadTransducer">Should the transducer setup be loaded</param>
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            IStorageOpenSetup setupFileRead = null;

            // Check the arguments
            if (setupFile == null)
            {
                throw new System.ArgumentNullException ("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // Stop updating wind screen parameter as a result of setup loading 
            this.measurementMachine.DisconnectWindScreenParameters();

            // Stop the model
            this.measurementMachine.Stop();
            // The machine is stopped and reinitialised before the load; with suspend set, the
            // reinitialise is told this is a temporary load.
            this.measurementMachine.ReInitialize(suspend);
            LoadingSetup = true;

            // For a temporary load with measurements supported, the transducer setup is loaded
            // separately first, whatever loadTransducer says.
            if(suspend && measurementsSupported)
            {
                // Temporary load
                this.LoadTransducerSetup(setupFile);
            }

            // Attempt to open the setup
            bool isOpen = false;
            try
            {
                setupFileRead = (IStorageOpenSetup) setupFile.Open (System.IO.FileAccess.Read);
                isOpen = true;
            }
            catch (Exception exception)
            {
                string errorMessage = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorMessage);
                // Connect wind screen parameters to notifier
                this.measurementMachine.ConnectWindScreenParameters();
                LoadingSetup = false;
                throw new System.InvalidOperationException(errorMessage, exception);
            }

            // Add the groups to Read
            setupFileRead.AddGroup(this.setupParameterGroup);
            setupFileRead.AddGroup(this.slmParameterGroup);
            setupFileRead.AddGroup(this.inputParameterGroup);
            setupFileRead.AddGroup(this.inputParameterGroupCh2);
            setupFileRead.AddGroup(this.outputParameterGroup);
            setupFileRead.AddGroup(this.statisticsParameterGroup);
            setupFileRead.AddGroup(this.soundRecordingParameterGroup);
            setupFileRead.AddGroup (triggerInputSetupParameterGroup);
            setupFileRead.AddGroup (this.occHealthSetupParameterGroup);
            if (loadTransducer)
            {
                setupFileRead.AddGroup(model.TransducerParameterGroup);
                setupFileRead.AddGroup(model.TransducerParameterGroupCh2);
            }
            // The generator group is read only for the CPB template type, which shares this method
            // through the internal constructor.
            if (this.templateModelType == BasicEnvTemplateModel.CPB)
            {
                setupFileRead.AddGroup (generatorSetupParameterGroup);
            }
            try
            {
               // Read the groups from the setup file
                setupFileRead.ReadFromStorageSetup();
            }
            catch (Exception exception)
            {
                string errorMessage = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorMessage);
                throw new System.InvalidOperationException(errorMessage, exception);
            }
            finally
            {
                // The finally block reconnects the windscreen parameters, refreshes full scale on
                // both channels and clears LoadingSetup even if reading fails, so the model is not
                // left half loaded.
                this.measurementMachine.ConnectWindScreenParameters();
                this.measurementMachine.UpdateFullScale(TChannels.Ch1);
                this.measurementMachine.UpdateFullScale(TChannels.Ch2);
                LoadingSetup = false;
                // Close is called only if Open succeeded; Open throws before this point otherwise.
                if (isOpen)
                {
                    setupFileRead.Close();
                }
                // Take into account the units when calculating the output sensitivities
                BasicEnvModel.AdjustSesitivityUnitOutput(
                    model.SystemParameters[Parameters.ParameterPhysicalUnit],
                    model.SystemParameters[TransducerParameterGroup.TransducerNominalSensitivityName],
                    model.SystemParameters[TransducerParameterGroup.CalibrationSensitivityName]
                );
                BasicEnvModel.AdjustSesitivityUnitOutput(
                    model.SystemParameters[Parameters.ParameterPhysicalUnit],
                    model.SystemParameters[TransducerParameterGroup.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
                    model.SystemParameters[TransducerParameterGroup.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]
                );
            }
        }

        /// <summary>
        /// Loads the template specific parameters for a template from a setup file
        /// </summary>
        /// <param name="setupFile">The setup file to load the template from </param>
        /// <param name="systemParameters">The parameter collection of the system parameters</param>
        /// <param name="setupParameters">The parameter collectio of the setup parameters</param>
        protected override void LoadSetup (
            IStorageSetup setupFile, 
            IParameterCollection systemParameters, 
            IParameterCollection setupParameters
        )
        {
            ILocalizationManager localization = model.Localization;

            LoadSetup(localization, model.InstrumentType, setupFile, systemParameters, setupParameters);

        }

        /// <summary>
        /// Loads the template specific parameters for a template from a setup file
        /// </summary>
        /// <param name="lm">The localization manager used to localize the groups and parameters</param>
        /// <param name="instrumentType">The instrument type the that hardware is running</param>
        /// <param name="setupFile">The setup file to load the template from </param>
        /// <param name="systemParameters">The parameter collection of the system parameters</param>
        /// <param name="setupParameters">The parameter collectio of the setup parameters</param>
        public static void LoadSetup(
            ILocalizationManager lm,
            InstrumentTypes instrumentType,
            IStorageSetup setupFile, 
            IParameterCollection systemParameters, 
            IParameterCollection setupParameters
        )
        {
            // The group list is not needed by callers of this overload and is discarded.
            System.Collections.ArrayList array;
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out array);
        }

        /// <summary>
        /// Loads the template specific parameters for a template from a setup file
        /// </summary> 
        /// <param name="lm">The localization manager used to localize the groups and parameters</param>
        /// <param name="instrumentType">The instrument type the that hardware is running</param>
        /// <param name="setupFile">The setup file to load the template from </param>
        /// <param name="systemParameters">The parameter collection of the system parameters</param>
        /// <param name="setupParameters">The parameter collectio of the setup parameters</param>
        /// <param name="parameterGroups">The parameter groups read from the setup file</param>
        public static void LoadSetup(
            ILocalizationManager lm,
            InstrumentTypes instrumentType,
            IStorageSetup setupFile, 
            IParameterCollection systemParameters, 
            IParameterCollection setupParameters,
			out System.Collections.ArrayList parameterGroups
        )
        {
            IStorageOpenSetup setupFileRead = null;

            // Check the arguments
            if (setupFile == null)
            {
                throw new System.ArgumentNullException ("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // Attempt to open the setup
            bool isOpen = false;
            try
            {
                setupFileRead = (IStorageOpenSetup) setupFile.Open (System.IO.FileAccess.Read);
                isOpen = true;
            }
            catch (Exception exception)
            {
                string errorMessage = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorMessage);
                throw new System.InvalidOperationException(errorMessage, exception);
            }

            // Add the groups to read
            SystemSaveParameterGroup systemSaveParameters = new SystemSaveParameterGroup(lm, false);
            systemSaveParameters.ConnectTo (systemParameters);
            setupFileRead.AddGroup(systemSaveParameters);

            SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup(setupParameterGroup);

            SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm, false);
            slmParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup(slmParameterGroup);

            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup(inputParameterGroup);
            
            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo (setupParameters);
            setupFileRead.AddGroup(inputParameterGroupCh2);

            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup(outputParameterGroup);

            StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup(statisticsParameterGroup);

            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            // Transducer groups link to the system parameters rather than the setup parameters,
            // like the system save group, because transducer data belongs to the instrument.
            transducerParameterGroup.ConnectTo (systemParameters);
            setupFileRead.AddGroup(transducerParameterGroup);

            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo (systemParameters);
            setupFileRead.AddGroup(transducerParameterGroupCh2);

            SoundRecordingSetupParameterGroup soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup(soundRecordingParameterGroup);

            TriggerInputSetupParameterGroup triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup (lm);
            triggerInputSetupParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup (triggerInputSetupParameterGroup);

            OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            occHealthSetupParameterGroup.ConnectTo (setupParameters);
            setupFileRead.AddGroup (occHealthSetupParameterGroup);

			// export parameter groups
            parameterGroups = setupFileRead.Groups;
            try
            {
                // Read the groups from the setup file
                setupFileRead.ReadFromStorageSetup();
            }
            catch (Exception exception)
            {
                string errorMessage = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorMessage);
                throw new System.InvalidOperationException(errorMessage, exception);
            }
            finally
            {
                if (isOpen)
                {
                    setupFileRead.Close();
                }

                // Take into account the units when calculating the output sensitivities
                BasicEnvModel.AdjustSesitivityUnitOutput(
                    setupParameters[Parameters.ParameterPhysicalUnit],
                    systemParameters[TransducerParameterGroup.TransducerNominalSensitivityName],
                    systemParameters[TransducerParameterGroup.CalibrationSensitivityName]
                );
                BasicEnvModel.AdjustSesitivityUnitOutput(
                    setupParameters[Parameters.ParameterPhysicalUnit],
                    systemParameters[TransducerParameterGroup.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
                    systemParameters[TransducerParameterGroup.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]
                );
            }

            // Remove the autolocalization to enable access to the parameters in sample project
            systemSaveParameters.RemoveAutoLocalization();
            setupParameterGroup.RemoveAutoLocalization();
            slmParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            statisticsParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            soundRecordingParameterGroup.RemoveAutoLocalization();
            triggerInputSetupParameterGroup.RemoveAutoLocalization();
            occHealthSetupParameterGroup.RemoveAutoLocalization();

        }

        /// <summary>
        /// Register this template type with the model
        /// </summary>
        protected override void RegisterTemplateType()
        {
            // Register the template
            this.templateType        = TemplateModelTemplateType;
            this.templateTypeName    = TemplateModelTemplateTypeName;
            this.templateTypeVersion = TemplateModelTemplateTypeVersion;
            // The description uses the version string stored under BZ7222 in the model version
            // information, the same key as the licence.
            this.applicationDescription = "BZ7222 Version " + model.VersionInformation["BZ7222"];
        }

        /// <summary>
        /// Get the template type of this template
        /// </summary>
        static internal string TemplateModelTemplateType
        {
            get 
            {
                Type type = typeof(SLMModel);
                // The type is identified by full name plus assembly name, so it can be resolved
                // again when a template is loaded.
                return type.FullName + ", " + type.Assembly.FullName;
            }
        }

        /// <summary>
        /// Get the template type name
        /// </summary>
        static internal string TemplateModelTemplateTypeName
        {
            get {return "SLM";}
        }

        /// <summary>
        /// Get the template type version
        /// </summary>
        static internal string TemplateModelTemplateTypeVersion
        {
            // This version goes into each project's data descriptor as TemplateTypeVersion;
            // changing it changes what saved projects report.
            get {return "1.0";}
        }

        /// <summary>
        /// Create the template specific save parameters
        /// </summary>
        /// <param name="model">Data context</param>
        /// <param name="parameters">The parameter collection to add the parameters to</param>
        /// <param name="outputParameters">The output parameter collection</param>
        public static void CreateSaveParameters(
            ITemplateModelSupport model,
            IParameterCollection parameters,
            IParameterCollection outputParameters
        )
        {
            SLMModelBase.CreateSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Create the template specific no save parameters
        /// </summary>
        /// <param name="model">Data context</param>
        /// <param name="parameters">The parameter collection to add the parameters to</param>
        /// <param name="outputParameters">The output parameter collection</param>
        public static void CreateNoSaveParameters(
            ITemplateModelSupport model,
            IParameterCollection parameters,
            IParameterCollection outputParameters
        )
        {
            SLMModelBase.CreateNoSaveParameters(model, parameters, outputParameters);

            // Create the measurement state information
            IParameter parameter = ParameterFactory.CreateScalarParameter(
                "MeasurementMachine",
                ParameterDataType.Enum,
                MeasurementStateMachine.States.Error,
                MeasurementStateMachine.States.Halted,
                MeasurementStateMachine.States.Paused,
                MeasurementStateMachine.States.Running,
                MeasurementStateMachine.States.Stored,
                MeasurementStateMachine.States.wfstore,
                MeasurementStateMachine.States.ptReached
            );

            parameter.UserObject = new UserObject();

            // A null model is allowed here; the parameter then keeps its name unlocalized.
            if (model != null)
            {
                model.Localization.Localize(parameter, parameter.Name);
            }
            parameter.Undefined = true;
            parameter.AlwaysUpdate = true;

            // SpecificUserObject is used to store information about how the parameter is displayed
            ((UserObject) parameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            
            // The same parameter object goes into both collections, so output listeners see the
            // state that the internal parameters hold.
            parameters.Add(parameter);
            outputParameters.Add(parameter);
        }

        /// <summary>
        /// Method that handles FullScaleLevel changes
        /// </summary>
        protected override void FullScaleLevelAfterChangeHandler(
            object sender, 
            ParameterEventArgs eventArgs
        )
        {
            // Call on real handling in the BasicEnvModelBase
            base.FullScaleLevelAfterChangeHandler(sender, eventArgs);
            
            // Ensure what  kind of object we are
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            // Update the postprocesing amd the wind screen iterators with the new value
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Both channel full scale parameters share this handler; the channel comes
                    // from the parameter name, and only a channel in use sets the single full
                    // scale level in post processing.
                    TChannels channel = Model.GetChannel(parameter.Name);
                    if(this.model.ValidChannelUsed(channel))
                    {
                        this.postProcessing.FullScaleLevel = (double)parameter.ValueDouble;
                    }
                    break;
            }
        }

        /// <summary>
        /// Method that handles Exposure time changes
        ///	</summary>
        protected override void ExposureTimeAfterChangeHandler(
            Object sender, 
            ParameterEventArgs eventArgs
        )
        {
            // Ensure what  kind of object we are
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            // Update the postprocesing
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                {
                    // The parameter value is expected to be a TimeSpan; any other type makes the
                    // cast throw.
                    postProcessingOccHealth.ExposureTime = (System.TimeSpan) parameter.Value;
                    break;
                }
            }
        }

        /// <summary>
        /// Method that handles Reference time changes
        ///	</summary>
        protected override void ReferenceTimeAfterChangeHandler(
            Object sender, 
            ParameterEventArgs eventArgs)
        {
            // Ensure what  kind of object we are
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            // Update the postprocesing
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                {
                    // Reference time is handled like exposure time; both reach only the
                    // occupational health post processing.
                    postProcessingOccHealth.ReferenceTime = (System.TimeSpan) parameter.Value;
                    break;
                }
            }
        }


        #endregion
    }
}
