/*
 * Builds the constant percentage bandwidth (CPB) analysis template on top of SLMModelBase. The
 * constructor creates the setup parameter groups and connects them to the model's shared setup
 * collection. It then fills separate saved and unsaved output parameter collections and picks a
 * measuring or a non-measuring machine from measurementsSupported. Next it creates the
 * post-processors and hooks change handlers on full-scale, exposure and reference time parameters,
 * plus BeforeChange locks, and finally registers the measurement commands. SaveSetup and the
 * instance LoadSetup write and read those groups through a storage setup file, and project and
 * template saving and loading are built on top of them. Static helpers describe the setup view as
 * XML, list required licenses and load a setup into any pair of parameter collections without a
 * live model.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using PRIROLOR.BasicEnv.Storage;
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Utility;

	/// <summary>
	/// A SLM model for the BasicEnv.
	/// </summary>
	public class CPBModel : SLMModelBase, IBasicEnvTemplateModel, ITemplateModel
	{

        #region Construction

        // Note: View model descriptions must update SetupParameterGroups below if required.
        /// <summary>
        /// A model for constant percentage bandwidth (CPB) analysis.
        /// </summary>
        /// <param name="model">The model that will own us.</param>
        public CPBModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.CPB, measurementsSupported)
        {
            // Every group below gets the same localization manager from the owning model, and each
            // is connected to the model's SetupParameters right after it is built, so its
            // parameters are reachable by name there before the next group is made.
            ILocalizationManager lm = this.model.Localization;

            // Locate existing parameters first as other parameters depend on them:
            this.setupParameterGroup = new SetupParameterGroup(lm, TimeSpan.FromSeconds(1), TimeSpan.FromDays(31));
            // The setup group is built with the two time spans of one second and 31 days and
            // connected first, because the comment above notes that later parameters depend on it.
            this.setupParameterGroup.ConnectTo(this.model.SetupParameters);

            // Create parameter groups which are included in saved setup files:
            this.slmParameterGroup = new SLMParameterGroup(lm, true);
            // The groups created here pass true as their second argument, while the static
            // LoadSetup builds the same group types with false to read a setup into collections
            // that belong to no live model.
            this.slmParameterGroup.ConnectTo(this.model.SetupParameters);

            this.cpbParameterGroup = new CPBParameterGroup(lm, true);
            // These groups are the ones SaveSetup writes and the instance LoadSetup reads, in the
            // same order, so a group added here usually has to be added in both places too.
            this.cpbParameterGroup.ConnectTo(this.model.SetupParameters);

            // Channel 1 and channel 2 each get their own input group, built from the instrument
            // type; the channel 2 parameter names carry a suffix, as in Input-Ch2 in the XML
            // descriptions below.
            this.inputParameterGroup = new InputParameterGroup(lm, true, this.model.InstrumentType, TChannels.Ch1);
            this.inputParameterGroup.ConnectTo(this.model.SetupParameters);

            // The second input group differs only by TChannels.Ch2, and SaveSetup and LoadSetup
            // always handle both channel groups together.
            this.inputParameterGroupCh2 = new InputParameterGroup(lm, true, this.model.InstrumentType, TChannels.Ch2);
            this.inputParameterGroupCh2.ConnectTo(this.model.SetupParameters);

            this.outputParameterGroup = new OutputParameterGroup(lm, true);
            this.outputParameterGroup.ConnectTo(this.model.SetupParameters);

            this.statisticsParameterGroup = new StatisticsParameterGroup(lm, true);
            this.statisticsParameterGroup.ConnectTo(this.model.SetupParameters);

            // The sound recording group needs the instrument type; RequiredLicense later reads its
            // SoundRecordingMode parameter to decide whether a recording license is needed.
            this.soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, true, this.model.InstrumentType);
            this.soundRecordingParameterGroup.ConnectTo(this.model.SetupParameters);

            this.triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            this.triggerInputSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            // ExposureTime and ReferenceTime, listed under the occupational health view, are
            // looked up by name in SetupParameters further down and forwarded to
            // postProcessingOccHealth by change handlers.
            this.occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            this.occHealthSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            // The tone assessment group is the one group that SaveSetup, LoadSetup and
            // RequiredLicense test for null, because DisposeTemplateSpecificParameterGroups sets
            // this field to null after disposing it.
            this.cpbTAParameterGroup = new CPBTAParameterGroup(lm, this.model.InstrumentType);
            this.cpbTAParameterGroup.ConnectTo(this.model.SetupParameters);

            // The noise group is connected to the setup parameters but not added to the storage
            // setup in SaveSetup or the instance LoadSetup; only the static LoadSetup adds a
            // NoiseParameterGroup when reading.
            this.noiseParameterGroup = new NoiseParameterGroup(lm);
            this.noiseParameterGroup.ConnectTo(this.model.SetupParameters);

            // Both collections created below also register their parameters into this shared
            // output collection, so the full-scale level lookups further down find parameters
            // added by the measurement machine.
            IParameterCollection outputParameters = model.OutputParameters;
            // Parameters which are saved into the data file:
            this.saveParameters = new ParameterCollection();
            // saveParameters is what SaveToProject hands to ParameterRecording, so every parameter
            // created in this call ends up in the project's Data recording.
            CreateSaveParameters(model, this.saveParameters, outputParameters);

            // Parameters which needn't be saved into the data file:
            this.noSaveParameters = new ParameterCollection();
            // noSaveParameters collects live values that are displayed but never written to the
            // data file; the trigger input voltage parameter and the post-processors add to the
            // same collection.
            CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);
            CreateTriggerInputVoltageNoSaveParameter(model, this.noSaveParameters, outputParameters);

            // The generator group uses model.Localization, the same manager held in lm, and it is
            // saved and loaded with the others.
            this.generatorSetupParameterGroup = new GeneratorSetupParameterGroup(model.Localization);
            this.generatorSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            // With a measurement license the full CPB machine is built; otherwise a stand-alone
            // machine without the measurementsSupported flag takes its place, and the rest of the
            // constructor treats both alike.
            if (measurementsSupported)
            {
                // create slm measurement machine now, wait until 1st suspend of measurements before reverting
                // to preset parameters and initialize (note, the first resume then is really the suspend...)
                this.measurementMachine = new MeasurementMachineCPB(model, this, outputParameters, measurementsSupported);
            }
            else
            {
                // Later code casts measurementMachine to MeasurementMachineCPB and
                // MeasurementMachineSLM, for example in LoadFromProject, LoadFromTemplate and
                // RequiredLicense.
                this.measurementMachine = new NoMeasurementMachineCPB(model, this, outputParameters);
            }

                // After the creation of the measurement machine, otherwise the parameters FullScaleLevel<ChannelName> would
                // be referenced by 2 different parameters.
                this.postProcessing = new PostProcessingCpb(model, false, OutputParameterGroupIndex.Total);

                // The CPB post-processor adds its own unsaved parameters to the same two
                // collections, which is why the full-scale handlers can only be hooked once it
                // exists.
                this.postProcessing.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);

            // Must be connected after the PostProcessing creation, otherwise it will not use the correct parameter.
            outputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(this.FullScaleLevelAfterChangeHandler);
            // Both channels' full-scale parameters feed the one handler;
            // FullScaleLevelAfterChangeHandler works out the channel from the parameter name,
            // where channel 2 is "FullScaleLevel" plus Model.ChannelName(TChannels.Ch2).
            outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(this.FullScaleLevelAfterChangeHandler);

            // The occupational health post-processor also adds unsaved parameters and receives
            // exposure and reference times through the handlers hooked right after it.
            this.postProcessingOccHealth = new PostProcessingOccHealth(model, false, OutputParameterGroupIndex.Total);
            this.postProcessingOccHealth.CreateNoSaveParameters(model, this.noSaveParameters, outputParameters);

	    // Must be connected after the PostProcessing creation, otherwise it will not use the correct parameter.
            this.model.SetupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(this.ExposureTimeAfterChangeHandler);
            // These two handlers copy the new TimeSpan into postProcessingOccHealth, so they must
            // not be hooked before that object exists or a change event would hit a null field.
            this.model.SetupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(this.ReferenceTimeAfterChangeHandler);

            // Setup parameters which may impact measurements:
            this.lockParamNames = new string[3] { "StopMode", "PresetTimespan", "CPBBandwidth" };

            // Each of the three names in lockParamNames gets the same BeforeChange handler, so a
            // change to any of them can be vetted before it takes effect; Dispose walks this same
            // array to unhook them.
            for (short i = 0; i < this.lockParamNames.Length; i++)
            {
                this.model.SetupParameters[this.lockParamNames[i]].BeforeChange += new ParameterBeforeChangeEventHandler(this.LockSetupParametersBeforeChangeHandler);
            }

            // The machine is initialized only after every group, output parameter, post-processor
            // and handler exists.
            this.measurementMachine.Initialize();
            // The noise post-processor takes the initialized measurement machine, so it is created
            // last; PostProcessingNoise returns this field.
            this.postProcessingNoise = new PostProcessingNoise(model, false, this.measurementMachine);

            // Add our commands:
            this.model.Commands.Add(new BackEraseCommand(model, this.measurementMachine));
            // Every command gets the same measurement machine, so start, stop, pause, continue,
            // reset, event, back-erase and generator requests all drive the one machine chosen
            // above.
            this.model.Commands.Add(new StartCommand(model, this.measurementMachine));
            this.model.Commands.Add(new StopCommand(model, this.measurementMachine));
            this.model.Commands.Add(new ContinueCommand(model, this.measurementMachine));
            this.model.Commands.Add(new PauseContinueCommand(model, this.measurementMachine));
            this.model.Commands.Add(new PauseCommand(model, this.measurementMachine));
            this.model.Commands.Add(new ResetCommand(model, this.measurementMachine));
            this.model.Commands.Add(new EventCommand(model, this.measurementMachine));
            this.model.Commands.Add(new NoiseGenerator(model, this.measurementMachine));
            this.model.Commands.Add(new MatronSwitchCommand(model, this.measurementMachine));
        }

        /// <summary>
        /// Support for MUSIC specific inheritance.
        /// </summary>
        /// <param name="model">The model that will own us.</param>
        /// <param name="measurementsSupported">True if we currently have a measurement license</param>
        /// <param name="templateModelType">Type enumeration of template.</param>
        internal CPBModel(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, bool measurementsSupported)
            : base(model, templateModelType, measurementsSupported)
        {
        }

	#endregion Construction

	#region Support

        /// <summary>
        /// Rewrites the named setup in storageFolder: any existing setup of that name is deleted, a
        /// new one is created, the groups are added in a fixed order, and the result is written.
        /// When saveTemplate is true the transducer groups are left out. Any failure is traced and
        /// rethrown as InvalidOperationException carrying the original exception.
        /// </summary>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            // Both locals start as null so that the catch message and the finally block can tell
            // how far the save got.
            IStorageSetup setupFile = null;
            IStorageOpenSetup storageSetup = null;
            try
            {
	            // Deleting an existing setup of the same name first means each save builds the
	            // file from nothing rather than merging into old content.
	            setupFile = storageFolder.GetSetup(SetupName);
                if (setupFile != null)
                {
		            setupFile.Delete(false);
	            }
	            setupFile = storageFolder.CreateSetup(SetupName);
                // CreateBegin opens the write, the groups are added, CreateEnd closes the
                // definition and WriteToStorageSetup then writes the values; this order has to be
                // kept.
                storageSetup = setupFile.CreateBegin();
                // The system save group goes first; the instance LoadSetup does not read it back,
                // only the static LoadSetup does.
                storageSetup.AddGroup(this.model.SystemSaveParameterGroup);
                storageSetup.AddGroup(this.setupParameterGroup);
                storageSetup.AddGroup(this.slmParameterGroup);
                storageSetup.AddGroup(this.cpbParameterGroup);
                storageSetup.AddGroup(this.inputParameterGroup);
                storageSetup.AddGroup(this.inputParameterGroupCh2);
                storageSetup.AddGroup(this.outputParameterGroup);
                storageSetup.AddGroup(this.statisticsParameterGroup);

                // SaveToTemplate passes true, so templates carry no transducer settings;
                // SaveToProject passes false, so project setups include both channels' transducer
                // groups, which LoadSetup reads only when loadTransducer is true.
                if (!saveTemplate)
                {
		            storageSetup.AddGroup(this.model.TransducerParameterGroup);
                    storageSetup.AddGroup(this.model.TransducerParameterGroupCh2);
	            }

                storageSetup.AddGroup(this.soundRecordingParameterGroup);
                storageSetup.AddGroup(this.triggerInputSetupParameterGroup);
                storageSetup.AddGroup(this.occHealthSetupParameterGroup);
                storageSetup.AddGroup(this.generatorSetupParameterGroup);

                // This field is null once DisposeTemplateSpecificParameterGroups has run, so the
                // tone group is then skipped.
                if (this.cpbTAParameterGroup != null)
                {
                    storageSetup.AddGroup(this.cpbTAParameterGroup);
                }

                storageSetup.CreateEnd();
                storageSetup.WriteToStorageSetup();
            }
            catch (Exception e)
            {
	            // The message names the full path if a setup object was obtained, otherwise just
	            // SetupName.
	            string errorString = string.Format("Could not write set-up to file: {0}", setupFile != null ? setupFile.FullPath : SetupName);
                DebugPrint.Trace(errorString);
                // The original exception is kept as InnerException so the storage cause is not
                // lost.
                throw new InvalidOperationException(errorString, e);
            }
            finally
            {
	            // The open setup is closed whether or not the write worked, but only if
	            // CreateBegin returned one.
	            if (storageSetup != null)
	            {
		            storageSetup.Close();
	            }

	            storageSetup = null;
	            setupFile = null;
            }
        }

        /// <summary>
        /// Get rid of any objects we've created.
        /// </summary>
        /// <param name="disposing">True if we're disposing now, false to finalize.</param>
        protected override void Dispose(bool disposing)
        {
	        // Cleanup runs only while disposed is false, and base.Dispose is reached only on that
	        // same path.
	        if(!this.disposed)
	        {
		        // When called from a finalizer (disposing false), none of the managed objects
		        // below are touched and only base.Dispose runs.
		        if(disposing) // Disposing now, so no need to finalize later...
		        {
			        // Get rid of our references to things, event handlers in particular...

			        if (this.postProcessing != null)
			        {
				        // Each post-processor is disposed and its field cleared, so a second pass
				        // skips it through the null checks.
				        this.postProcessing.Dispose();
				        this.postProcessing = null;
			        }

			        if (this.postProcessingOccHealth != null)
			        {
				        this.postProcessingOccHealth.Dispose();
				        this.postProcessingOccHealth = null;
			        }

			        if (this.postProcessingNoise != null)
			        {
				        this.postProcessingNoise.Dispose();
				        this.postProcessingNoise = null;
			        }

			        // The machine is disposed only if it implements IDisposable, but the field is
			        // cleared in either case.
			        IDisposable d = this.measurementMachine as IDisposable;
			        if(d != null)
			        {
				        d.Dispose();
				        d = null;
			        }
			        this.measurementMachine = null;

			        // Note: Model's parameters and commands are disposed elsewhere.

			        this.model.OutputParameters["FullScaleLevel"].AfterChange -= this.FullScaleLevelAfterChangeHandler;
			        // Both full-scale subscriptions are removed using the same names as in the
			        // constructor, so the long-lived model parameters stop calling back into this
			        // object, whose post-processing fields are now null.
			        this.model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange -= this.FullScaleLevelAfterChangeHandler;

			        // The exposure and reference time handlers are removed for the same reason,
			        // because they write into postProcessingOccHealth.
			        this.model.SetupParameters["ExposureTime"].AfterChange -= this.ExposureTimeAfterChangeHandler;
			        this.model.SetupParameters["ReferenceTime"].AfterChange -= this.ReferenceTimeAfterChangeHandler;


			        // lockParamNames is null when the object came from the internal constructor,
			        // which sets no fields, so the BeforeChange removal is skipped then.
			        if (this.lockParamNames != null)
			        {
				        for (short i = 0; i < this.lockParamNames.Length; i++)
				        {
					        this.model.SetupParameters[this.lockParamNames[i]].BeforeChange -= this.LockSetupParametersBeforeChangeHandler;
				        }
			        }
		        }

		        // The base class finishes disposal for both the disposing and finalizing paths.
		        base.Dispose(disposing);
	        }
        }

        /// <summary>
        /// Disposes the generator and tone assessment groups and clears both fields; the tone group
        /// is null-checked because it may already have been cleared.
        /// </summary>
        protected override void DisposeTemplateSpecificParameterGroups()
        {
            this.DisposeParameterGroup(this.generatorSetupParameterGroup);
            this.generatorSetupParameterGroup = null;

            if (this.cpbTAParameterGroup != null)
            {
                this.DisposeParameterGroup(this.cpbTAParameterGroup);
                this.cpbTAParameterGroup = null;
            }
        }

	/// <summary>
        /// Save measurement data and setup information to a template.
        /// </summary>
        /// <param name="template">The template into which to save our data.</param>
        public override bool SaveToTemplate(IPersistentDataTemplate template)
	    {
	        // Timing for template saves is bracketed by Start and End with the same
	        // ModelPerformanceType.
	        ModelPerformance.Start(ModelPerformanceType.TemplateModelSaveToTemplate);

	        // A null template is rejected with InvalidOperationException rather than
	        // ArgumentNullException.
	        if(template == null)
	        {
		        throw new InvalidOperationException("BasicEnvModel.SaveToTemplate - no template specified");
	        }

	        IStorageFolder storageFolder = template.StorageFolder;

			// Saving into a template passes saveTemplate true, so transducer groups are not
			// written; the method returns true whenever SaveSetup does not throw.
			this.SaveSetup(storageFolder, true);

	        ModelPerformance.End(ModelPerformanceType.TemplateModelSaveToTemplate);
	        return true;
        }

	/// <summary>
	/// Save Leq elements, time histories and setup information to a project.
	/// </summary>
	/// <param name="shutdown">True if we're shutting down, false otherwise.</param>
	/// <param name="moveAnnotations">True if any annotations present should be move with the data, false to copy them instead.</param>
	public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
	{
	        // moveAnnotations is set to true on every path that returns.
	        moveAnnotations = true;
	        bool isRemoved = false;
	        // When the machine reports CantStore, no new data is written: an existing project only
	        // gets its setup and model state refreshed and is marked clean, and the method returns
	        // true.
	        if(this.measurementMachine.CantStore)
	        {
		        if (this.model.CurrentProject != null) // last/scripted job
		        {
                    // saveTemplate false, so the project's setup also keeps the transducer groups.
                    this.SaveSetup(this.model.CurrentProject.StorageFolder, false); // update project setup
                    this.model.SaveModelToProject();
			        this.model.SystemParameters["ProjectDirty"].SetValue(false);
			        return true;
		        }
                else
                {
                    // Project doesn't exist yet, so show message and abort.
                    if (!shutdown)
                    {
                        // Without a project there is nothing to update; the user gets NoFunction
                        // feedback, except during shutdown, and false reports that nothing was
                        // stored.
                        this.measurementMachine.GUIFeedBack(FeedBack.NoFunction);
                    }
                    return false;
                }
            }

	        // Timing for the normal store path starts here and is ended on both the removed-device
	        // and the success branch below.
	        ModelPerformance.Start(ModelPerformanceType.ModelSaveModelToProject);

	        // The machine stores its results before the job and project checks that follow.
	        this.measurementMachine.Store();

	        IPersistentDataTemplate template = this.model.CurrentTemplate;
	        IPersistentDataJob job = this.model.CurrentJob;
	        // A normal save needs a current job and must not already have a current project,
	        // because each normal save creates a new project.
	        if(job == null)
	        {
		        throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current job");
	        }

	        if(this.model.CurrentProject != null)
	        {
		        throw new InvalidOperationException(String.Format("BasicEnvModel.SaveToProject - cannot save into existing project: {0}", this.model.CurrentProject.Name));
	        }

	        // The project is named from the ProjectName system parameter.
	        string projectName = this.model.SystemParameters["ProjectName"].ValueString; // To use given project name.
	        try
	        {
		        IPersistentDataProject existingProject = job.GetProject(projectName);
		        // A same-named project that exists but is not valid is deleted before the new one
		        // is begun.
		        if(existingProject != null && !existingProject.IsValid)
		        {
			        existingProject.Delete();
		        }

		        // CreateProjectBegin here is paired with CreateProjectEnd at the end of the try
		        // block.
		        IPersistentDataProject project = job.CreateProjectBegin(projectName);
		        project.LastTask = null;

		        // The project records the template it came from, or null name and path when there
		        // is no current template.
		        if(template != null)
		        {
			        project.TemplateName = template.Name;
			        project.TemplatePath = template.Path;
		        }
		        else
		        {
			        project.TemplateName = null;
			        project.TemplatePath = null;
		        }

		        // CurrentProject is set before the writes, so SaveModelToProject works on the new
		        // project; if an IOException occurs it is reset to null below.
		        this.model.CurrentProject = project;

		        // The setup, the Data recording and, through SaveGpsAnnotation, the GPS annotation
		        // all go into this project's storage folder.
		        IStorageFolder storageFolder = project.StorageFolder;

		        // Store setup into the storage folder
		        this.SaveSetup(storageFolder, false);

		        // The using block disposes the ParameterRecording once the descriptors are
		        // written, while the saveParameters built in the constructor supply the values.
		        IStorageRecording store = storageFolder.CreateRecording("Data");
		        using(ParameterRecording store2 = new ParameterRecording(this.model, false, store, this.saveParameters))
		        {
			        // One ApplicationDataDescriptor with memo "Env" describes the file as
			        // semicolon-separated key=value pairs; with the values set in
			        // RegisterTemplateType and a model built as CPB, it reads like
			        // ...TemplateTypeVersion=1.0;DataFileType=CPB;DataFileVersion=1.
			        DataDescriptorCollection dataDescriptors = new DataDescriptorCollection();
			        string memo = "Env";
			        // DataFileType is the enum name of templateModelType, so each template model
			        // type stamps its own name.
			        string data = "ApplicationDescription=" + this.applicationDescription + ";" +
					              "TemplateTypeName=" + TemplateTypeName + ";" +
					              "TemplateTypeVersion=" + this.templateTypeVersion + ";" +
					              "DataFileType=" + this.templateModelType.ToString() + ";" +
					              "DataFileVersion=1";
			        // The descriptor uses category Other with both numeric arguments set to 0.
			        ApplicationDataDescriptor applicationData = new ApplicationDataDescriptor(DataDescriptorCategory.Other, 0, 0, memo, data);
			        dataDescriptors.Add(applicationData);
			        store2.Write(dataDescriptors);
		        }

		        // Save calculated GPS position as annotation
		        this.SaveGpsAnnotation(project);

		        // Model-level state is saved and the project marked clean only after the setup and
		        // data are written.
		        this.model.SaveModelToProject();
		        this.model.SystemParameters["ProjectDirty"].SetValue(false);

		        // The machine is told the data was stored only after every write above succeeded.
		        this.measurementMachine.DataStored();

                // currentProjectIsSaved is set before CreateProjectEnd finishes the project.
                currentProjectIsSaved = true;

		        // CreateProjectEnd is reached only when none of the writes above threw.
		        project.CreateProjectEnd();
	        }

	        catch(IOException)
	        {
		        // Only IOException is caught here and read as a removed storage device; other
		        // exceptions propagate with CurrentProject still set.
		        isRemoved = true;
	        }

	        // On removal the current project is dropped, the machine is told the data was not
	        // stored, timing is ended and an error message is shown before false is returned.
	        if(isRemoved)
	        {
		        // Project StorageDevice removed before we could save to it - abandon and mark unavailable
		        this.model.CurrentProject = null;
		        this.measurementMachine.DataNotStored();
		        ModelPerformance.End(ModelPerformanceType.ModelSaveModelToProject);
		        // The message text comes from the localized key GUI.DeviceRemoved.
		        this.model.ShowMessage(this.model.Localization.GetString("GUI.DeviceRemoved"), PopUpSeverity.Error);
		        return false; // Did not store an SLM project
	        }
	        else
	        {
		        // Timing also ends on success, and true means an SLM project was stored.
		        ModelPerformance.End(ModelPerformanceType.ModelSaveModelToProject);
		        return true;
	        }
        }

	/// <summary>
	/// Load SLM specific (DataLog/MovieLog/PresetLog) measurement data and setup information from a project.
	/// </summary>
	/// <param name="project">The project into which to load our data.</param>
	public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
	{
		// It is importnt to remember the toneProc object.
		// during base.LoadFromProject(project, loadTransducer), the tone component may be disposed.
		// and it is lost what would cause the model offline use case to fail in MeasurementMachineTimeHistory.FreeOutput
		ToneProcessing toneProc = ((MeasurementMachineCPB)this.measurementMachine).toneProc;

		// The base class does the actual loading; the CPB-specific state below is refreshed from
		// the newly loaded parameters afterwards.
		bool stored = base.LoadFromProject(project, loadTransducer);
		// The CPB post-processor is recalculated with a null argument so its results follow the
		// loaded parameters.
		this.postProcessing.ReCalculate(null);
		((PostProcessingCpb)this.postProcessing).ReCalculate(null);
		((MeasurementMachineCPB)this.measurementMachine).TaiSILSetFrequencyNames();
		((MeasurementMachineSLM)this.measurementMachine).LAeqdTName();

		// The license check runs on the tone processor captured before the base load, as the
		// comment above requires.
		if (toneProc != null)
		{
			toneProc.CheckForToneAssessmentLicense();
		}

		// Make sure we do not have a ToneLicense - but the setup has ToneOptionSelected=true
		if (!((MeasurementMachineCPB)this.measurementMachine).ToneLicense && this.model.SetupParameters["ToneOptionSelected"] != null)
		{
			// Without a tone license, a loaded setup that has ToneOptionSelected set is forced
			// back to false, but only when that parameter exists.
			this.model.SetupParameters["ToneOptionSelected"].Value = false;
		}

		// A momentary overload flag left over from before the load is cleared so it does not show
		// against loaded data.
		this.model.OutputParameters["MomentaryOverload"].ValueBoolean = false; // Clear any momentary overload display

		// The result is the base load's own result; the steps above do not change it.
		return stored;
	}

    /// <summary>
    /// Load template specific data and setup information from a template.
    /// </summary>
    /// <param name="template">The project into which to load our data.</param>
    public override bool LoadFromTemplate(IPersistentDataTemplate template)
	{
	    // Starts false and takes the value base.LoadFromTemplate returns.
	    bool stored = false;

	    // It is importnt to remember the toneProc object.
	    // during base.LoadFromTemplate(template), the tone component may be disposed.
	    // and it is lost what would cause the model offline use case to fail in MeasurementMachineTimeHistory.FreeOutput
	    ToneProcessing toneProc = ((MeasurementMachineCPB) this.measurementMachine).toneProc;

	    // As in LoadFromProject, the base call may dispose the tone component, so the reference
	    // captured above is used from here on.
	    stored = base.LoadFromTemplate(template);
	    ((MeasurementMachineCPB) this.measurementMachine).TaiSILSetFrequencyNames();
	    ((MeasurementMachineSLM) this.measurementMachine).LAeqdTName();

	    // The tone processor is refreshed only with a measurement license and a captured
	    // processor; in every other case the else branch applies the no-license rule instead.
	    if (this.measurementsSupported && toneProc != null)
	    {
		    // We need to set IsCPBDisplayMsgBox = true as it is reloading the setup in another template.
		    toneProc.IsCPBDisplayMsgBox = true;
		    // Must make sure to now use the correct model
		    toneProc.CheckForToneAssessmentLicense();
		    // After the license check, the enable/disable state of the tone parameters is updated
		    // to match.
		    toneProc.cpbTAParamEnableDisable.Update();

	    }
	    // Make sure we do not have a ToneLicense - but the setup has ToneOptionSelected=true
	    else if (!((MeasurementMachineCPB) this.measurementMachine).ToneLicense &&
	             this.model.SetupParameters["ToneOptionSelected"] != null)
	    {
		    // As in LoadFromProject, ToneOptionSelected is cleared when no tone license exists and
		    // the parameter is present.
		    this.model.SetupParameters["ToneOptionSelected"].Value = false;
	    }

	    return stored;
	}

        #endregion Storage

        #region Public methods

        /// <summary>
        /// The noise post-processor is null until the constructor creates it and again after
        /// Dispose.
        /// </summary>
        public override PostProcessingNoise PostProcessingNoise
        {
            get
            {
                return this.postProcessingNoise; 
            }
        }

        /// <summary>
        /// Resume is the pair of PostProcessingSuspendUpdate: the base runs first, then windscreen
        /// updates are re-enabled and save is passed on to SaveOrRestoreSetup.
        /// </summary>
        public override void PostProcessingResumeUpdate(bool save)
        {
            base.PostProcessingResumeUpdate(save);

            // This flag is cleared before SaveOrRestoreSetup runs.
            this.measurementMachine.WindscreenSuspendUpdate = false;
            this.measurementMachine.SaveOrRestoreSetup(save);
        }

        /// <summary>
        /// Suspending sets WindscreenSuspendUpdate, which stays set until
        /// PostProcessingResumeUpdate clears it.
        /// </summary>
        public override void PostProcessingSuspendUpdate()
        {
            base.PostProcessingSuspendUpdate();

            this.measurementMachine.WindscreenSuspendUpdate = true;
        }

        /// <summary>
        /// Return setup parameter groups specific
        /// </summary>
        /// <returns>Parameter groups in XmlSupport format</returns>
        public override string SetupParameterGroups()
        {
            // Forwards to the static overload with the owning model's instrument type.
            return SetupParameterGroups(this.model.InstrumentType);
        }

        /// <summary>
        /// Return setup parameter nodes
        /// </summary>
        /// <returns>Setup parameter nodes in XmlSupport format</returns>
        public override string SetupParameterNodes()
        {
            // Forwards to the static overload with the model's instrument type, matching
            // SetupParameterGroups.
            return SetupParameterNodes(this.model.InstrumentType);
        }

        /// <summary>
        /// Return setup parameter groups specific
        /// </summary>
        /// <param name="instrumentType">The model for which to return XmlSupport format.</param>
        /// <returns>Parameter groups in XmlSupport format</returns>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            // The two variants differ only in input and sound recording: the Type2270 one adds
            // ChannelUsed, headline entries and the -Ch2 input parameters, plus
            // MaxPeakRecordingLevel-Ch2; every other group lists the same parameters in both.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // Each ParameterGroup name here must match a ParameterGroup reference in
                // SetupParameterNodes, and each Parameter entry names a setup parameter, so a
                // rename has to be made in both methods.
                return "<groups>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Input Full</Name>\r\n" +
                                "<Parameter>_HEADLINE_Input</Parameter>\r\n" +
                                "<Parameter>ChannelUsed</Parameter>\r\n" +
                                "<Parameter>CPBLoudness</Parameter>\r\n" +
                                "<Parameter>ExtendedLowFrequency</Parameter>\r\n" +
                                "<Parameter>TriggerInputType</Parameter>\r\n" +
                                "<Parameter>_HEADLINE_InputCh1</Parameter>\r\n" +
                                "<Parameter>Input</Parameter>\r\n" +
                                "<Parameter>TransducerId</Parameter>\r\n" +
                                "<Parameter>SoundField</Parameter>\r\n" +
                                "<Parameter>WindScreenAutoDetect</Parameter>\r\n" +
                                "<Parameter>WindScreenCorrection</Parameter>\r\n" +
                                "<Parameter>_HEADLINE_InputCh2</Parameter>\r\n" +
                                "<Parameter>Input-Ch2</Parameter>\r\n" +
                                "<Parameter>TransducerId-Ch2</Parameter>\r\n" +
                                "<Parameter>SoundField-Ch2</Parameter>\r\n" +
                                "<Parameter>WindScreenAutoDetect-Ch2</Parameter>\r\n" +
                                "<Parameter>WindScreenCorrection-Ch2</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Frequency Weightings Full</Name>\r\n" +
                                "<Parameter>BroadBandFreqWeight</Parameter>\r\n" +
                                "<Parameter>PeakFreqWeight</Parameter>\r\n" +
                                "<Parameter>CpbFreqWeight</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ BandWidth Full</Name>\r\n" +
                                "<Parameter>CPBBandwidth</Parameter>\r\n" +
                                "<Parameter>LACZeqLowerFrequency</Parameter>\r\n" +
                                "<Parameter>LACZeqHigherFrequency</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Statistics Full</Name>\r\n" +
                                "<Parameter>StatisticsBase</Parameter>\r\n" +
                                "<Parameter>StatisticsBaseCpb</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile1</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile2</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile3</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile4</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile5</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile6</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile7</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Measurement Control Full</Name>\r\n" +
                                "<Parameter>StopMode</Parameter>\r\n" +
                                "<Parameter>PresetTimespan</Parameter>\r\n" +
                                "<Parameter>LAeqdTPeriodTime</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ OutputSockets Full</Name>\r\n" +
                                "<Parameter>AuxOutput</Parameter>\r\n" +
                                "<Parameter>AuxOutputGainInput</Parameter>\r\n" +
                                "<Parameter>AuxDCOutputLevel</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                           "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ SoundRecording Full</Name>\r\n" +
                                "<Parameter>SoundRecordingMode</Parameter>\r\n" +
                                "<Parameter>SoundSampleFrequency</Parameter>\r\n" +
                                "<Parameter>SoundRecordingFrequencyWeighting</Parameter>\r\n" +
                                "<Parameter>SoundRecordingAutomaticGainControl</Parameter>\r\n" +
                                "<Parameter>SoundBitsPerSample</Parameter>\r\n" +
                                "<Parameter>MaxPeakRecordingLevel</Parameter>\r\n" +
                                "<Parameter>MaxPeakRecordingLevel-Ch2</Parameter>\r\n" +
                                "<Parameter>PreRecordingTime</Parameter>\r\n" +
                                "<Parameter>PostRecordingTime</Parameter>\r\n" +
				"<Parameter>LimitedRecordingTime</Parameter>\r\n" +
				"<Parameter>MinimumRecordingTime</Parameter>\r\n" +
                                "<Parameter>MaximumRecordingTime</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ OccupationalHealth Full</Name>\r\n" +
                                    "<Parameter>ExposureTime</Parameter>\r\n" +
                                    "<Parameter>ReferenceTime</Parameter>\r\n" +
                                    "<Parameter>ThresholdLevel</Parameter>\r\n" +
                                    "<Parameter>CriterionLevel</Parameter>\r\n" +
                                    "<Parameter>PeaksOverLevel</Parameter>\r\n" +
                                    "<Parameter>ExchangeRate</Parameter>\r\n" +
                                    "<Parameter>TimeWeightingUS</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Generator Full</Name>\r\n" +
                                "<Parameter>GeneratorType</Parameter>\r\n" +
                                "<Parameter>NoiseType</Parameter>\r\n" +
                                "<Parameter>NoiseLevel</Parameter>\r\n" +
                                "<Parameter>EscapeTime</Parameter>\r\n" +
                                "<Parameter>BuildUpTime</Parameter>\r\n" +
                                "<Parameter>SoundSourceEqualizationType</Parameter>\r\n" +
                                "<Parameter>GeneratorLowerFrequency</Parameter>\r\n" +
                                "<Parameter>GeneratorHigherFrequency</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ CPB Tone Assessment Full</Name>\r\n" +
                                "<Parameter>CPBToneAssessmentStatus</Parameter>\r\n" +
                                "<Parameter>CPBToneStandard</Parameter>\r\n" +
                                "<Parameter>ToneAdjustment</Parameter>\r\n" +
                                "<Parameter>ISOLowMidFrequency</Parameter>\r\n" +
                                "<Parameter>ISOMidHighFrequency</Parameter>\r\n" +
                                "<Parameter>ISOLowBandCriteria</Parameter>\r\n" +
                                "<Parameter>ISOMidBandCriteria</Parameter>\r\n" +
                                "<Parameter>ISOHighBandCriteria</Parameter>\r\n" +
                                "<Parameter>CPBToneDMStandard</Parameter>\r\n" +

                            "</ParameterGroup>\r\n" +
                            "</groups>";
            }
            else
            {
                // Every instrument type other than Type2270 gets a single-channel input group,
                // with its parameters in a different order.
                return "<groups>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Input Full</Name>\r\n" +
                                "<Parameter>Input</Parameter>\r\n" +
                                "<Parameter>TransducerId</Parameter>\r\n" +
                                "<Parameter>SoundField</Parameter>\r\n" +
                                "<Parameter>CPBLoudness</Parameter>\r\n" +
                                "<Parameter>WindScreenAutoDetect</Parameter>\r\n" +
                                "<Parameter>WindScreenCorrection</Parameter>\r\n" +
                                "<Parameter>ExtendedLowFrequency</Parameter>\r\n" +
                                "<Parameter>TriggerInputType</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Frequency Weightings Full</Name>\r\n" +
                                "<Parameter>BroadBandFreqWeight</Parameter>\r\n" +
                                "<Parameter>PeakFreqWeight</Parameter>\r\n" +
                                "<Parameter>CpbFreqWeight</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ BandWidth Full</Name>\r\n" +
                                "<Parameter>CPBBandwidth</Parameter>\r\n" +
                                "<Parameter>LACZeqLowerFrequency</Parameter>\r\n" +
                                "<Parameter>LACZeqHigherFrequency</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Statistics Full</Name>\r\n" +
                                "<Parameter>StatisticsBase</Parameter>\r\n" +
                                "<Parameter>StatisticsBaseCpb</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile1</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile2</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile3</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile4</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile5</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile6</Parameter>\r\n" +
                                "<Parameter>StatisticsPercentile7</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Measurement Control Full</Name>\r\n" +
                                "<Parameter>StopMode</Parameter>\r\n" +
                                "<Parameter>PresetTimespan</Parameter>\r\n" +
                                "<Parameter>LAeqdTPeriodTime</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ OutputSockets Full</Name>\r\n" +
                                "<Parameter>AuxOutput</Parameter>\r\n" +
                                "<Parameter>AuxOutputGainInput</Parameter>\r\n" +
                                "<Parameter>AuxDCOutputLevel</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ SoundRecording Full</Name>\r\n" +
                                "<Parameter>SoundRecordingMode</Parameter>\r\n" +
                                "<Parameter>SoundSampleFrequency</Parameter>\r\n" +
                                "<Parameter>SoundRecordingFrequencyWeighting</Parameter>\r\n" +
                                "<Parameter>SoundRecordingAutomaticGainControl</Parameter>\r\n" +
                                "<Parameter>SoundBitsPerSample</Parameter>\r\n" +
                                "<Parameter>MaxPeakRecordingLevel</Parameter>\r\n" +
                                "<Parameter>PreRecordingTime</Parameter>\r\n" +
                                "<Parameter>PostRecordingTime</Parameter>\r\n" +
				"<Parameter>LimitedRecordingTime</Parameter>\r\n" +
				"<Parameter>MinimumRecordingTime</Parameter>\r\n" +
                                "<Parameter>MaximumRecordingTime</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ OccupationalHealth Full</Name>\r\n" +
                                    "<Parameter>ExposureTime</Parameter>\r\n" +
                                    "<Parameter>ReferenceTime</Parameter>\r\n" +
                                    "<Parameter>ThresholdLevel</Parameter>\r\n" +
                                    "<Parameter>CriterionLevel</Parameter>\r\n" +
                                    "<Parameter>PeaksOverLevel</Parameter>\r\n" +
                                    "<Parameter>ExchangeRate</Parameter>\r\n" +
                                    "<Parameter>TimeWeightingUS</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ Generator Full</Name>\r\n" +
                                "<Parameter>GeneratorType</Parameter>\r\n" +
                                "<Parameter>NoiseType</Parameter>\r\n" +
                                "<Parameter>NoiseLevel</Parameter>\r\n" +
                                "<Parameter>EscapeTime</Parameter>\r\n" +
                                "<Parameter>BuildUpTime</Parameter>\r\n" +
                                "<Parameter>SoundSourceEqualizationType</Parameter>\r\n" +
                                "<Parameter>GeneratorLowerFrequency</Parameter>\r\n" +
                                "<Parameter>GeneratorHigherFrequency</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "<ParameterGroup>\r\n" +
                                "<Name>_INTERNAL_ CPB Tone Assessment Full</Name>\r\n" +
                                "<Parameter>CPBToneAssessmentStatus</Parameter>\r\n" +
                                "<Parameter>CPBToneStandard</Parameter>\r\n" +
                                "<Parameter>ToneAdjustment</Parameter>\r\n" +
                                "<Parameter>ISOLowMidFrequency</Parameter>\r\n" +
                                "<Parameter>ISOMidHighFrequency</Parameter>\r\n" +
                                "<Parameter>ISOLowBandCriteria</Parameter>\r\n" +
                                "<Parameter>ISOMidBandCriteria</Parameter>\r\n" +
                                "<Parameter>ISOHighBandCriteria</Parameter>\r\n" +
                                "<Parameter>CPBToneDMStandard</Parameter>\r\n" +
                            "</ParameterGroup>\r\n" +
                            "</groups>";
            }
        }

        /// <summary>
        /// Return setup parameter nodes
        /// </summary>
        /// <param name="instrumentType">The instrument type for which to return XmlSupport format.</param>
        /// <returns>Setup parameter nodes in XmlSupport format.</returns>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            // Each Node pairs a localized title key with one group name from SetupParameterGroups;
            // the two variants differ only in the LocalHelp key.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // Nodes appear in the order the setup view shows them, and this order differs from
                // the group order above.
                return "<View>\r\n" +
                            "<LocalName>GUI.FrequencyAnalyzer.SetupFullView</LocalName>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Input</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                             "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Statistics</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.MeasurementControl</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.SoundRecording</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Output</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.OccHealth</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Generator</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Generator Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<LocalHelp>Help2270.CpbSetupView</LocalHelp>\r\n" +
                        "</View>";
            }
            else
            {
                // The same ten nodes as the Type2270 variant, with a different help key.
                return "<View>\r\n" +
                            "<LocalName>GUI.FrequencyAnalyzer.SetupFullView</LocalName>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Input</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                             "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Statistics</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.MeasurementControl</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.SoundRecording</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Output</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.OccHealth</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.Generator</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ Generator Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<Node>\r\n" +
                                "<LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>\r\n" +
                                "<ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>\r\n" +
                            "</Node>\r\n" +
                            "<LocalHelp>Help.CpbSetupView</LocalHelp>\r\n" +
                        "</View>";
            }
        }

        /// <summary>
        /// Return front end which we are using.
        /// </summary>
        public override string UsingFrontend
        {
            get
            {
                // A fixed front-end name for the CPB template.
                return "FrontendCPB";
            }
        }

        /// <summary>
        /// The default required licenses
        /// </summary>
        /// <param name="instrumentType">The instrument type to inspect.</param>
        /// <returns>Array of licenses.</returns>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // Returns a new two-entry array on each call, with the same entries for every
            // instrument type, so callers may extend it without affecting other calls.
            string[] required = null; // Do not require, if no license is really required.
			required = new string[2];
            required[0] = "BZ7223";
            required[1] = "BZ7222";
            return required;
        }

        /// <summary>
        /// Our product licenses required, if any.
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                string[] required = null; // Do not require, if no license is really required.

                // Starts from the default licenses and adds sound recording and tone assessment as
                // needed; for example, recording on and tone assessment off gives the default
                // array passed through AddSoundRecording only.
                required = DefaultRequiredLicense(this.model.InstrumentType);
                // Recording counts as enabled for any SoundRecordingMode other than Off, and only
                // when the parameter exists.
                if (this.soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null &&
                    (SoundRecordingMode)this.soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    required = AddSoundRecording(required);
                }

                // Tone assessment is added only when the group still exists, its status parameter
                // exists and is not Off, and the machine exists and reports a tone license; the
                // checks run left to right and stop at the first failure.
                if (this.cpbTAParameterGroup != null && 
                    this.cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"] != null && 
                    (CPBToneAssessmentState)this.cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"].Value != CPBToneAssessmentState.Off &&
                    this.measurementMachine != null && ((MeasurementMachineCPB)this.measurementMachine).ToneLicense)
                {
                     required = AddToneAssessment(required);
                }

                // The result is at least the two default entries.
                return required;
            }
        }

	    #endregion Public methods

		#region Loading and Saving Setup

        /// <summary>
        /// Reloads the model's setup: windscreen parameters are disconnected, the machine is
        /// stopped and reinitialized, LoadingSetup is raised, and the transducer setup is loaded
        /// only on a suspend with a license. The file is then opened, the groups added and read
        /// with the frequency limit parameters disabled. The finally block clears LoadingSetup,
        /// closes the file, adjusts sensitivities, reconnects the windscreen and updates both
        /// channels' full scale.
        /// </summary>
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            IStorageOpenSetup storageSetup = null;

			// A null file is rejected before the machine is touched, so the measurement state is
			// left as it was.
			if (setupFile == null)
			{
				throw new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}

            // This disconnect is undone by the reconnect in the open-failure catch or in the
            // finally block, so every path out after this point reconnects.
            this.measurementMachine.DisconnectWindScreenParameters();   // Stop the windcreen parameters from reconfiguring when reloading
            // The machine is stopped before reinitializing, with suspend passed through so it can
            // tell a suspend reload from another load.
            this.measurementMachine.Stop();
            this.measurementMachine.ReInitialize(suspend);        
            // LoadingSetup stays true until the open-failure catch or the finally block clears it.
            this.LoadingSetup = true;   // sets a flag so we know we're loading setup changes for logging etc.

            // The transducer setup is only loaded during a suspend.
            if (suspend && this.measurementsSupported)
            {
                // The transducer setup is loaded before the main file is opened, and only when
                // suspending with a measurement license.
                this.LoadTransducerSetup(setupFile);
            }

            // isOpen lets the finally block close the setup only when Open succeeded.
            bool isOpen = false;
            try
            {
                // The returned object is cast to IStorageOpenSetup, which the group and read calls
                // below use.
                storageSetup = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                isOpen = true;
            }
			catch (Exception e)
			{
				string errorString = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorString);
                // An open failure reconnects the wind screen parameters and clears LoadingSetup
                // before rethrowing, because the finally block below is not reached.
                this.measurementMachine.ConnectWindScreenParameters();
                this.LoadingSetup = false;
				throw new InvalidOperationException(errorString, e);
			}

            // The groups mirror SaveSetup's order but leave out the system save group; transducer
            // groups are read only when loadTransducer is true.
            storageSetup.AddGroup(this.setupParameterGroup);
            storageSetup.AddGroup(this.slmParameterGroup);
            storageSetup.AddGroup(this.cpbParameterGroup);
            storageSetup.AddGroup(this.inputParameterGroup);
            storageSetup.AddGroup(this.inputParameterGroupCh2);
            storageSetup.AddGroup(this.outputParameterGroup);
            storageSetup.AddGroup(this.statisticsParameterGroup);
            storageSetup.AddGroup(this.soundRecordingParameterGroup);
            storageSetup.AddGroup(this.triggerInputSetupParameterGroup);
            storageSetup.AddGroup(this.occHealthSetupParameterGroup);

            if (loadTransducer)
            {
                storageSetup.AddGroup(this.model.TransducerParameterGroup);
                storageSetup.AddGroup(this.model.TransducerParameterGroupCh2);
            }

            storageSetup.AddGroup(this.generatorSetupParameterGroup);

            // Skipped once the tone group has been disposed, as in SaveSetup.
            if (this.cpbTAParameterGroup != null)
            {
                storageSetup.AddGroup(this.cpbTAParameterGroup);
            }

            try
            {
                // The frequency limit parameters are disabled for the duration of the read and
                // enabled again right after it.
                DisableFrequencyLimitsParameters(this.model.SetupParameters);
                // The read copies the stored values into the parameters of every group added
                // above.
                storageSetup.ReadFromStorageSetup();
                EnableFrequencyLimitsParameters(this.model.SetupParameters);
            }
            catch (Exception e)
            {
				string errorString = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorString);
                throw new InvalidOperationException(errorString, e);
            }
            finally
            {
                // Cleared whether the read succeeded or threw.
                this.LoadingSetup = false;

                // File doesn't need to stay open (has been copied into memory by the above read).
                if (isOpen)
                {
	                // Per the comment above, the data is already in memory, so the file is closed
	                // here.
	                storageSetup.Close();
                }

                // Need to update transducer sensitivities now, in case we've just switched between Lin and Lin+.
                AdjustSesitivityUnitOutput(this.model.SystemParameters["PhysicalUnit"], this.model.SystemParameters["TransducerNominalSensitivity"], this.model.SystemParameters["CalibrationSensitivity"]);
                // The same adjustment for channel 2, whose sensitivity parameter names carry the
                // channel suffix.
                AdjustSesitivityUnitOutput(this.model.SystemParameters["PhysicalUnit"], this.model.SystemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)], this.model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);

                // The windscreen parameters reconnect only after every group has been read and the
                // sensitivities adjusted.
                this.measurementMachine.ConnectWindScreenParameters();

                // Calculate FullScale if not frozen:
                this.measurementMachine.UpdateFullScale(TChannels.Ch1);
                // Full scale is recalculated for each channel after the load, per the comment
                // above, unless it is frozen.
                this.measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
        }
        
		/// <summary>
		/// Load setup parameters from a setup file.
		/// </summary>
		/// <param name="setupFile">The setup file from which to load our state.</param>
		/// <param name="systemParameters">The system parameters to load.</param>
        /// <param name="setupParameters">The setup parameters to load and validate.</param>
        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // Forwards to the public static overload with the model's localization manager and
            // instrument type.
            ILocalizationManager localization = this.model.Localization;
            LoadSetup(localization, this.model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

		/// <summary>
		/// Load setup parameters from a setup file.
		/// </summary>
		/// <param name="lm">The localization manager for any parameter groups we create.</param>
		/// <param name="instrumentType">The instrument type to load.</param>
		/// <param name="setupFile">The setup file from which to load our state.</param>
		/// <param name="systemParameters">The system parameters to load.</param>
		/// <param name="setupParameters">The setup parameters to load and validate.</param>
		public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
		{
            // The group list is produced but not used by this overload.
            ArrayList list;
            // The out list is dropped, so callers that need the groups call the six-argument
            // overload.
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out list);
		}


        /// <summary>
        /// Load setup parameters from a setup file.
        /// </summary>
        /// <param name="lm">Localization manager.</param>
        /// <param name="instrumentType">The model to load.</param>
        /// <param name="setupFile">The file format for stored setup information.</param>
        /// <param name="systemParameters">The parameters for stored setup information.</param>
        /// <param name="setupParameters">The setup parameters to load and validate.</param>
        /// <param name="parameterGroups">Collection of storage groups We instantiate here</param>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups)
        {
            // Works without a live model: it builds its own temporary groups, connects them to the
            // given collections, reads the file and then calls RemoveAutoLocalization on each
            // group. Unlike the instance version it always reads the system save, transducer, tone
            // and noise groups, and it never touches a measurement machine.
            IStorageOpenSetup storageSetup = null;

            // A null file is rejected before anything is opened or created.
            if (setupFile == null)
            {
                throw new ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            bool isOpen = false;

            try
            {
                // If Open throws, the exception is wrapped and no groups are created, so
                // parameterGroups is never assigned.
                storageSetup = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                isOpen = true;
            }
            catch (Exception e)
            {
				string errorString = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorString);
		        throw new InvalidOperationException(errorString, e);
            }

            // The system save group and both transducer groups connect to systemParameters; every
            // other group connects to setupParameters.
            SystemSaveParameterGroup systemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
            systemSaveParameterGroup.ConnectTo(systemParameters);
	        storageSetup.AddGroup(systemSaveParameterGroup);

	        // This setup group is built with only the localization manager, unlike the
	        // constructor's group, which also gets two time spans.
	        SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(setupParameterGroup);

	        SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm, false);
            slmParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(slmParameterGroup);

	        CPBParameterGroup cpbParameterGroup = new CPBParameterGroup(lm, false);
            cpbParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(cpbParameterGroup);

	        InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(inputParameterGroup);

	        InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(setupParameters);
            storageSetup.AddGroup(inputParameterGroupCh2);

	        OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(outputParameterGroup);

	        StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(statisticsParameterGroup);

            // The transducer groups take the instrument type and a channel, like the input groups.
            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);
	        storageSetup.AddGroup(transducerParameterGroup);

            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);
            storageSetup.AddGroup(transducerParameterGroupCh2);

	        SoundRecordingSetupParameterGroup soundRecordingSetupParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingSetupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(soundRecordingSetupParameterGroup);

	        TriggerInputSetupParameterGroup triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(triggerInputSetupParameterGroup);

            OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            occHealthSetupParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(occHealthSetupParameterGroup);

            // The tone group is added unconditionally here because it is freshly built and never
            // null.
            CPBTAParameterGroup cpbTAParameterGroup = new CPBTAParameterGroup(lm, instrumentType);
            cpbTAParameterGroup.ConnectTo(setupParameters);
            storageSetup.AddGroup(cpbTAParameterGroup);

	        // The noise group is read here even though SaveSetup does not write one.
	        NoiseParameterGroup noiseParameterGroup = new NoiseParameterGroup(lm);
            noiseParameterGroup.ConnectTo(setupParameters);
	        storageSetup.AddGroup(noiseParameterGroup);

            // The out list is taken from the storage setup before the read, so it holds every
            // group added above.
            parameterGroups = storageSetup.Groups;

            try
            {
                // The frequency limits are disabled for the read and enabled again after it, as in
                // the instance LoadSetup.
                DisableFrequencyLimitsParameters(setupParameters);
                // The same disable, read and enable order as the instance LoadSetup, applied to
                // the given setupParameters.
                storageSetup.ReadFromStorageSetup();
                EnableFrequencyLimitsParameters(setupParameters);
            }
            catch (Exception e)
            {
				string errorString = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errorString);
                throw new InvalidOperationException(errorString, e);
            }
            finally
            {
                // File doesn't need to stay open (has been copied into memory by the above read).
                if (isOpen)
                {
	                // Closed in finally whether or not the read succeeded, once Open had worked.
	                storageSetup.Close();
                }

                // Need to update transducer sensitivities now, in case we've just switched between Lin and Lin+.
                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"], systemParameters["TransducerNominalSensitivity"], systemParameters["CalibrationSensitivity"]);
                // Channel 2 sensitivities are adjusted with the same physical unit as channel 1,
                // using the suffixed names.
                AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"], systemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)], systemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
            }

			// After a successful read, RemoveAutoLocalization is called on each of the fifteen
			// temporary groups; a read failure throws before this point.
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
			cpbTAParameterGroup.RemoveAutoLocalization();
			noiseParameterGroup.RemoveAutoLocalization();
        }

		#endregion Loading and Saving Setup

        #region Template/UserObject/Serialization Stuff

        /// <summary>Setup the template specific information</summary>
        protected override void RegisterTemplateType()
        {
            // These values identify the template type, and SaveToProject writes
            // TemplateTypeVersion and ApplicationDescription into the data file's descriptor.
            this.templateType = TemplateModelTemplateType;
            this.templateTypeName = TemplateModelTemplateTypeName;
            this.templateTypeVersion = TemplateModelTemplateTypeVersion;
            // The description joins fixed text with the version string the model reports for that
            // key.
            this.applicationDescription = "BZ7223 Version " + this.model.VersionInformation["BZ7223"];
        }

        /// <summary>
        /// The template model type for TemplateModelType.CPB
        /// </summary>
        internal static string TemplateModelTemplateType
        {
            // Returns the assembly-qualified form "type full name, assembly full name", the format
            // Type.GetType accepts.
            get
            {
	            Type type = typeof(CPBModel);
	            return type.FullName + ", " + type.Assembly.FullName;
            }
        }

        internal static string TemplateModelTemplateTypeName
        {
            get
            {
                // A fixed name, "CPB".
                return "CPB";
            }
        }

        internal static string TemplateModelTemplateTypeVersion
        {
            get
            {
                // A fixed version string, "1.0", written to data files as TemplateTypeVersion.
                return "1.0";
            }
        }

	    #endregion Template/UserObject/Serialization Stuff

        #region Parameters

	    /// <summary>
	    /// Create this model's saved output parameters.
	    /// </summary>
        public static void CreateExtraSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Each CPB level group below gets 36 elements, while the SIL-style groups are created
            // with a count of 0.
            const int cpbCounterCount = 36;

            // Each output is made as a group and then a member added to it, with Int16 data and
            // the unit pair UnitdB100 and UnitdB; a new group needs both calls with the same group
            // name.
            CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZFmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZFmax-Group", "CPBLACZFmax", OutputParameterGroupIndex.Total, cpbCounterCount, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZSmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZSmax-Group", "CPBLACZSmax", OutputParameterGroupIndex.Total, cpbCounterCount, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZFmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZFmin-Group", "CPBLACZFmin", OutputParameterGroupIndex.Total, cpbCounterCount, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZSmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZSmin-Group", "CPBLACZSmin", OutputParameterGroupIndex.Total, cpbCounterCount, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZeq-Group", "CPBLACZeq", OutputParameterGroupIndex.Total, cpbCounterCount, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBSIL-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBSIL-Group", "CPBSIL", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBPSIL-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBPSIL-Group", "CPBPSIL", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBSIL3-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBSIL3-Group", "CPBSIL3", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddGroupOutputParameter(model, outputParameters, "CPBTaiSIL-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBTaiSIL-Group", "CPBTaiSIL", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
	        // LANCPB exists only for Type2250 and Type2270; its size is
	        // PostProcessingCpb.noLevelCountersPlusExtras times 36, stored as Int32 with no units,
	        // and other instrument types get no LANCPB parameter.
	        switch (model.InstrumentType)
	        {
			case InstrumentTypes.Type2250:
			case InstrumentTypes.Type2270:
		        CreateAddGroupOutputParameter(model, outputParameters, "LANCPB-Group", null, null);
		        CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LANCPB-Group", "LANCPB", OutputParameterGroupIndex.Total, PostProcessingCpb.noLevelCountersPlusExtras * cpbCounterCount, ParameterDataType.Int32, null, null);
		        break;
	        }
		}

		/// <summary>
		/// Create this model's parameters.
		/// </summary>
        public static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // The base SLM parameters come first, then the CPB extras, both added to the same two
            // collections.
            SLMModelBase.CreateSaveParameters(model, parameters, outputParameters);
            CreateExtraSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Create this model's unsaved output parameters.
        /// </summary>
        public static void CreateExtraNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Four live arrays of 36 Int16 elements with the same unit pair as the saved CPB
            // groups; the noise parameters are then added too.
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZS(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZS", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateNoSaveNoiseParameters(model.Localization, parameters, outputParameters);
        }

		/// <summary>
		/// Create this model's unsaved parameters.
		/// </summary>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
	        // The base unsaved parameters are created first, then the measurement state parameter
	        // and the CPB extras.
	        SLMModelBase.CreateNoSaveParameters(model, parameters, outputParameters);

	        const string name = "MeasurementMachine";
	        const ParameterDataType datatype = ParameterDataType.Enum;
	        // An enum parameter holding the measurement state machine's state, listing the nine
	        // states it may take.
	        IParameter parameter = ParameterFactory.CreateScalarParameter(name,
	                datatype,
					MeasurementStateMachine.States.Error,
					MeasurementStateMachine.States.Halted,
					MeasurementStateMachine.States.Paused,
					MeasurementStateMachine.States.Running,
					MeasurementStateMachine.States.Stored,
					MeasurementStateMachine.States.wfstore,
					MeasurementStateMachine.States.ptReached,
					MeasurementStateMachine.States.Escape,
					MeasurementStateMachine.States.Buildup);

	        // A UserObject is attached before localization; localization is skipped when model is
	        // null.
	        parameter.UserObject = new UserObject();
	        if(model != null)
	        {
		        model.Localization.Localize(parameter, parameter.Name);
	        }

	        // AlwaysUpdate and Undefined are set before the parameter is added, and Undefined
	        // stays true until a local version is configured, per the comment.
	        parameter.AlwaysUpdate = true;
	        parameter.Undefined = true; // Until local version configured.
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject();

	        // The same parameter object goes into both collections, so the unsaved set and the
	        // model's outputs share it.
	        parameters.Add(parameter);
	        outputParameters.Add(parameter);

            // The CPB live level arrays and noise parameters are added after the state parameter.
            CreateExtraNoSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Handle change of full scale level parameter.
        /// </summary>
        /// <param name="sender">The parameter which changed.</param>
        /// <param name="e">The event which triggered us.</param>
        protected override void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // The base handler always runs first; after that only Value changes are handled here.
            base.FullScaleLevelAfterChangeHandler(sender, eventArgs);

            // A sender that is not an IParameter is ignored after the base handler has run.
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
            case ParameterChange.Value:
                // The channel comes from the parameter's name, so "FullScaleLevel" maps to channel
                // 1 and the suffixed name to channel 2.
                TChannels channel = Model.GetChannel(parameter.Name);
                // The CPB post-processor is updated only for a channel the model reports as in
                // use; for example, a channel 2 change while channel 2 is unused leaves
                // postProcessing.FullScaleLevel unchanged.
                if (this.model.ValidChannelUsed(channel))
                {
                    this.postProcessing.FullScaleLevel = parameter.ValueDouble;
                }
                break;
            }
        }

        /// <summary>
        /// Handle change of exposure time parameter.
        /// </summary>
        /// <param name="sender">The parameter which changed.</param>
        /// <param name="e">The event which triggered us.</param>
        protected override void ExposureTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // A sender that is not an IParameter is ignored.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Only Value changes pass through; the value is cast to TimeSpan, so the
                    // parameter must hold a TimeSpan or the cast throws.
                    this.postProcessingOccHealth.ExposureTime = (TimeSpan)parameter.Value;
                    break;
            }

        }

        /// <summary>
        /// Handle change of reference time parameter.
        /// </summary>
        /// <param name="sender">The parameter which changed.</param>
        /// <param name="e">The event which triggered us.</param>
        protected override void ReferenceTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // A sender that is not an IParameter is ignored, as in the exposure time handler.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Only Value changes are forwarded, with the same TimeSpan cast as for
                    // ExposureTime.
                    this.postProcessingOccHealth.ReferenceTime = (TimeSpan)parameter.Value;
                    break;
            }
        }
		#endregion Parameters
    }
}
