/*
 * Implements the reverberation-time template model. It builds the setup, save and no-save
 * parameter collections, creates the measurement machine and post-processing that work on them,
 * and registers the measurement commands. Setups are written and read as groups of parameters in a
 * setup storage file. Measurements are stored per source-receiver relation as a "Data" recording
 * under function "T2" of a project. Saving can move the temporary project into the current job,
 * merge serial-mode bands into an existing relation, write the recording and transfer text
 * annotations. Loads and persistent-data events keep the RelationSelector value domain in step
 * with the project.
 */
using System;
using System.IO;
using System.Collections;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;


namespace PRIROLOR.BasicEnv.Application.BasicEnv {
	/// <summary>
	/// Template model for reverberation time measurements.
	/// </summary>
	public class ReverberationTimeModel : BasicEnvModel, IBasicEnvTemplateModel

	{
		#region Variables

		/// <summary>
		/// Backup of the EDT, T20 and T30 band values and their regressions for one channel, filled
		/// by BackupDataParallel and then overwritten band by band in MergeDataSerial. ParallelData
		/// and ParallelRegression hold three arrays each, indexed in the order EDT, T20, T30.
		/// </summary>
		private short[][] ParallelData;
		private short[][] ParallelRegression;
		/// <summary>
		/// Backup copy of the ReverberationDecay output for the same channel. MergeDataSerial
		/// writes the merged decays back into this array and then assigns it to the output
		/// parameter.
		/// </summary>
		private short[]   ParallelReverberationDecay;
		/// <summary>
		/// Status arrays that match ParallelData one to one. BackupDataParallel copies as many
		/// status entries as there are data entries, so each status array must be at least as long
		/// as its data array.
		/// </summary>
		private int[][]   ParallelStatus;
		/// <summary>
		/// Set by PersistentData_Changed when an annotation is added to a project. SaveToProject
		/// then calls SaveMetaData once and clears the flag, so repeated saves do not write the
		/// metadata again.
		/// </summary>
		protected bool doSaveMetadata = false;

		protected PRIROLOR.BasicEnv.Application.ReverberationTimeSetupParameterGroup reverberationTimeSetupParameterGroup; // Contains the Setup parameters that are saved.
		protected PRIROLOR.BasicEnv.Application.ReverberationTimeSetupNoSaveParameterGroup reverberationTimeSetupNoSaveParameterGroup; // Contains the Setup parameters that are not saved - controlled by the software.

		/// <summary>
		/// Parameters with the same names, data types, array rank, Validating and AlwaysUpdate
		/// flags as saveParameters, built by CreateSaveParametersClone. Values are not copied, so
		/// changes to these clones leave the originals untouched.
		/// </summary>
		protected IParameterCollection                                saveParametersClone;
		/// <summary>
		/// Room-average outputs gathered by CreateNoSaveParameters: the averaged decay and, for
		/// each reverberation parameter name, its room average, room-average status and
		/// room-average regression.
		/// </summary>
		protected IParameterCollection                                roomParameters;
		/// <summary>
		/// Array outputs (decay, values, status, regression) gathered while the save parameters are
		/// created. All of them have validation off and AlwaysUpdate on, and they are exposed
		/// through UpdateAxisDescriptorParameters.
		/// </summary>
		protected IParameterCollection                                updateAxisDescriptorParameters;
		/// <summary>
		/// Created after the measurement machine because it is given that machine. LoadFromProject
		/// calls ReCalculate on it after loading, and Dispose releases it.
		/// </summary>
		protected RTPostProcessing                                    rTPostProcessing;

		#endregion // Variables

		#region Construction and destruction


		/// <summary>
		/// Constructor. Will create the model and initialize it.
		/// The model is an open model with open commands.
		/// </summary>
		/// <param name="model">Pointer to the template model support.</param>
		/// <param name="measurementsSupported">Should the template be able to perform measurements.</param>
		public ReverberationTimeModel( ITemplateModelSupport model, bool measurementsSupported ) : base( model, BasicEnvTemplateModel.ReverberationTime, measurementsSupported )

		{
			// Each setup group below is built with the localization manager and connected to
			// model.SetupParameters. Channel 1 and channel 2 each get their own input group, and
			// the same group objects are later passed to SaveSetup and LoadSetup.
			ILocalizationManager lm = model.Localization;
			// Setup parameter groups

			// Setup parameters
			setupParameterGroup			 = new SetupParameterGroup( lm );
			setupParameterGroup.ConnectTo( model.SetupParameters );

			// SLM parameters
			slmParameterGroup = new SLMParameterGroup( lm, true );
			slmParameterGroup.ConnectTo( model.SetupParameters );

			// Input parameters
			inputParameterGroup = new InputParameterGroup( lm, true, model.InstrumentType, TChannels.Ch1 );
			inputParameterGroup.ConnectTo( model.SetupParameters );
			// The channel 2 input group is separate from the channel 1 group, so both channels'
			// input settings are stored in and loaded from the same setup file.
			inputParameterGroupCh2 = new InputParameterGroup( lm, true, model.InstrumentType, TChannels.Ch2 );
			inputParameterGroupCh2.ConnectTo( model.SetupParameters );

			// Output setup parameters
			outputParameterGroup = new OutputParameterGroup( lm, true );
			outputParameterGroup.ConnectTo( model.SetupParameters );

			// Sound recording parameters
			soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup( lm, true, model.InstrumentType );
			soundRecordingParameterGroup.ConnectTo( model.SetupParameters );

			// Trigger input parameters
			triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup( lm );
			triggerInputSetupParameterGroup.ConnectTo( model.SetupParameters );

			// Reverberation setup
			reverberationTimeSetupParameterGroup = new ReverberationTimeSetupParameterGroup(model.Localization);
			reverberationTimeSetupParameterGroup.ConnectTo(model.SetupParameters);

			// Setup parameters held here are connected like the others but are never added to a
			// setup file in SaveSetup or LoadSetup, so their values are not persisted.
			reverberationTimeSetupNoSaveParameterGroup = new ReverberationTimeSetupNoSaveParameterGroup(model.Localization);
			reverberationTimeSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);

			// Generator parameters
			generatorSetupParameterGroup = new GeneratorSetupParameterGroup(model.Localization);
			generatorSetupParameterGroup.ConnectTo(model.SetupParameters);

			// Output parameters
			IParameterCollection outputParameters = model.OutputParameters;

			// Save parameters
			saveParameters = new ParameterCollection();
			// The clone collection starts empty and is filled only after saveParameters is
			// complete, because CreateSaveParametersClone walks saveParameters by index.
			saveParametersClone = new ParameterCollection();
			
			roomParameters = new ParameterCollection();
			updateAxisDescriptorParameters = new ParameterCollection();

			// The axis-descriptor collection is filled by both this call and
			// CreateNoSaveParameters. The no-save parameters are created afterwards, so the
			// FullScaleLevel outputs exist before their AfterChange handlers are hooked below.
			ReverberationTimeModel.CreateSaveParameters( model, saveParameters, outputParameters, updateAxisDescriptorParameters );
			ReverberationTimeModel.CreateSaveParametersClone(saveParameters, saveParametersClone);
			noSaveParameters = new ParameterCollection();
			ReverberationTimeModel.CreateNoSaveParameters( model, noSaveParameters, outputParameters, roomParameters, updateAxisDescriptorParameters );

			// Create the measurementMachine
			if (measurementsSupported)
			{
				// Both machine types take the same output collection. Later code casts
				// measurementMachine to MeasurementMachineReverberationTime in many places, such
				// as LoadFromProject, SaveToProject and the frequency validation helpers.
				measurementMachine = new MeasurementMachineReverberationTime(model, this, outputParameters);
			}
			else
			{
				measurementMachine = new NoMeasurementMachineReverberationTime( model, this, outputParameters );
			}

			// The post-processor is given the machine instance, so it must be created after the
			// machine is chosen.
			rTPostProcessing = new RTPostProcessing(model, measurementMachine);

			// Register output changes of FullScaleLevel
			outputParameters[Parameters.FullScaleLevelName].AfterChange += new ParameterEventHandler( FullScaleLevelAfterChangeHandler );
			// One handler serves both channels. FullScaleLevelAfterChangeHandler tells them apart
			// by the sender's parameter name through Model.GetChannel.
			outputParameters[Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

			// Initialize the measurementMachine
			measurementMachine.Initialize();

			// Subscribes to project, source, receiver and relation events. Dispose removes this
			// handler again; a new delegate for the same instance and method compares equal, so
			// the removal works.
			model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

			// Add all commands to model
			model.Commands.Add( new BackEraseCommand( model, measurementMachine ) );
			model.Commands.Add( new StartCommand( model, measurementMachine ) );
			model.Commands.Add( new StopCommand( model, measurementMachine ) );
			model.Commands.Add( new ContinueCommand( model, measurementMachine ) );
			model.Commands.Add( new PauseContinueCommand( model, measurementMachine ) );
			model.Commands.Add( new PauseCommand( model, measurementMachine ) );
			model.Commands.Add( new ResetCommand( model, measurementMachine ) );
			model.Commands.Add( new EventCommand( model, measurementMachine ) );
			model.Commands.Add( new NextRelationCommand( model, measurementMachine ) );
			model.Commands.Add( new PreviousRelationCommand( model, measurementMachine ) );			
			model.Commands.Add( new NextFrequencyCommand( model, measurementMachine ) );			
			model.Commands.Add( new PreviousFrequencyCommand( model, measurementMachine ) );
			model.Commands.Add( new AddSourceCommand( model, measurementMachine ) );
			model.Commands.Add( new AddReceiverCommand( model, measurementMachine ) );
			model.Commands.Add( new NoiseGenerator( model, measurementMachine ));
			model.Commands.Add( new ResetRTCommand( model, measurementMachine ) );
			model.Commands.Add( new AdjustFrequencyDomainCommand( model, measurementMachine ) );
			
		}
		
		#endregion

		#region Public methods. 

		/// <summary>
		/// Saves parameter settings to selected template.
		/// Measurements can be stored into a template using a '+' to add recordings.
		/// </summary>
		/// <param name="storageFolder">Template to save in.</param>
		public override void SaveSetup( IStorageFolder storageFolder, bool saveTemplate )
		{
			// Both references are declared outside the try block so that the catch can name the
			// file path and the finally can close the open setup.
			IStorageSetup setupFile = null;
			IStorageOpenSetup currentSetup = null;
			try
			{
				// Find old setup in templateFolder:
				setupFile = storageFolder.GetSetup( SetupName );
				// An existing setup with the same name is deleted first, so the write always
				// starts from an empty setup rather than adding to old content.
				if( setupFile != null )
				{
					setupFile.Delete( false );
				}

				// Create the new setup file:
				setupFile = storageFolder.CreateSetup( SetupName );

				// Create a configuration datafile to be written by all groups
				currentSetup = setupFile.CreateBegin();
				// Register normal parameter groups:
				currentSetup.AddGroup( model.SystemSaveParameterGroup );
				currentSetup.AddGroup( setupParameterGroup );
				currentSetup.AddGroup( inputParameterGroup );
				currentSetup.AddGroup( inputParameterGroupCh2 );
				currentSetup.AddGroup( outputParameterGroup );
				// Transducer groups are written only for project saves (saveTemplate false). A
				// template therefore carries no transducer settings, while a stored measurement
				// records the transducers used.
				if (!saveTemplate)
				{
					currentSetup.AddGroup(model.TransducerParameterGroup);
					currentSetup.AddGroup(model.TransducerParameterGroupCh2);
				}
				currentSetup.AddGroup(soundRecordingParameterGroup );
				// The trigger input group is written only into templates. The instance LoadSetup
				// registers it for every load, so a project setup simply has no trigger values to
				// read.
				if( saveTemplate )
				{
					currentSetup.AddGroup( triggerInputSetupParameterGroup );
				}
				// Register Reverberation Time parameter groups:
				currentSetup.AddGroup( reverberationTimeSetupParameterGroup );
				currentSetup.AddGroup( generatorSetupParameterGroup );

				// CreateEnd closes the group registration; only after it does WriteToStorageSetup
				// write the registered groups to storage.
				currentSetup.CreateEnd();
				// Write and enable new setup file:
				currentSetup.WriteToStorageSetup();
			}
			catch( Exception e )
			{
				// Any failure while deleting, creating or writing is traced and rethrown as
				// InvalidOperationException with the original exception inside. When the setup
				// object was never created, the message shows only SetupName.
				string exceptionText = string.Format( "Could not write set-up to file: {0}",
													( setupFile != null ) ? setupFile.FullPath : SetupName );
				DebugPrint.Trace( exceptionText );
				throw new InvalidOperationException( exceptionText, e );
			}
			finally
			{
				// The open setup is closed whether or not the write succeeded, so a failed save
				// does not leave the file open.
				if( currentSetup != null )
					currentSetup.Close();
				currentSetup = null;
				setupFile = null;
			}
			return;
		}


		/// <summary>
		/// Disposes of owned object.
		/// Unregisters events define in the contructor.
		/// </summary>
		/// <param name="disposing">Set when called to dispose, not when called for finalization.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.GC.SuppressFinalize")]
		protected override void Dispose( bool disposing )
		{
			// The disposed flag makes repeated Dispose calls do nothing beyond the first.
			if( !this.disposed )
			{
				if( disposing )
				{
					// user objects release here
					// measurementMachine. Implements IDisposable so it must be implementing it
					IDisposable disposable = measurementMachine as IDisposable;
					// The machine is disposed only when it implements IDisposable. Both machine
					// types from the constructor are handled through this cast.
					if( disposable != null )
					{
						disposable.Dispose();
						disposable = null;
					}
					measurementMachine = null;
					// These removals mirror the subscriptions made in the constructor for the
					// FullScaleLevel outputs of both channels and for PersistentData.Changed.
					model.OutputParameters[Parameters.FullScaleLevelName].AfterChange -= new ParameterEventHandler( FullScaleLevelAfterChangeHandler );
					model.OutputParameters[Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

					model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

					// delete temporary project, in order not to get any files/links opened or anything
					model.DeleteTemporaryProjects();
					// The null check lets Dispose run even if the post-processor was already
					// released.
					if (rTPostProcessing != null)
					{
						rTPostProcessing.Dispose();
						rTPostProcessing = null;
					}
				}
				// The base class is called inside the disposed check, so it also runs only once.
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Releases the three parameter groups owned by this template and clears the fields so
		/// later code cannot use disposed groups.
		/// </summary>
		protected override void DisposeTemplateSpecificParameterGroups()
		{
			DisposeParameterGroup(reverberationTimeSetupParameterGroup);
			reverberationTimeSetupParameterGroup = null;
			DisposeParameterGroup(reverberationTimeSetupNoSaveParameterGroup);
			reverberationTimeSetupNoSaveParameterGroup = null;
			DisposeParameterGroup(generatorSetupParameterGroup);
			generatorSetupParameterGroup = null;
		}


		/// <summary>
		/// Load parameter setup, measurement configuration and data from IPersistentDataJob.
		/// Used to recall existing measurements.
		/// </summary>
		/// <param name="project">Project to load from.</param>
		/// <param name="loadTransducer">Should the transducer be loaded?</param>
		/// <returns>true if a setup file was loaded.</returns>
		public override bool LoadFromProject( IPersistentDataProject project, bool loadTransducer )
		{
			// The project must be a function project because the code below needs its
			// StorageFolder and its "T2" function. A null project throws ArgumentNullException and
			// any other kind throws ArgumentException.
			if( project == null )
			{
				throw new ArgumentNullException( "project", "BasicEnvModel.LoadFromProject - a project must be specified" );
			}

			IPersistentDataFunctionProject workingProject = null;
			if( project is IPersistentDataFunctionProject )
			{
				workingProject = project as IPersistentDataFunctionProject;
			}
			else
			{
				throw new ArgumentException( "LoadFromProject (RT): Not an IPersistentDataFunctionProject" );
			}

			ModelPerformance.Start( ModelPerformanceType.TemplateModelLoadFromProject );

			bool retValue = false;

			// Resume and suspend have empty bodies in this class; they frame the load for any
			// override.
			this.PostProcessingResumeUpdate( true );

			// Every saved parameter is marked undefined first, so values not present in the loaded
			// setup or recording do not keep data from an earlier measurement.
			foreach( IParameter parameter in SaveParameters )
			{
				parameter.Undefined = true;
			}

			(measurementMachine as MeasurementMachineReverberationTime ).UndefineRelationAndRoomParameters();

			// First load setup file to receive expected set-up parameters:
			IStorageFolder storageFolder = workingProject.StorageFolder;
			// Clears the relation, room and average outputs before the new project becomes the
			// working project, so stale results are not shown while loading.
			ClearRTNoSaveParameters();

			// WorkingProject must be set before the setup is loaded and before
			// UpdateRelationSelectorValueDomain, which reads it to build the relation list.
			model.SetupParameters["WorkingProject"].Value = workingProject;

			IStorageSetup setupFile = storageFolder.GetSetup( SetupName );

			// A project without a setup file still loads its relations, but the method then
			// returns false. LoadSetup runs with suspend true and with the caller's choice about
			// transducers.
			if( setupFile != null )
			{
				LoadSetup( setupFile, true, loadTransducer );
				setupFile = null;
				retValue = true;
			}

			// The selector domain is rebuilt after the setup is loaded because the setup can
			// change MapBased, MeasAllPos, NoPosPerSource and MeasurementFlow, which decide how
			// the list is built.
			UpdateRelationSelectorValueDomain();

			// Apply setupParameter "RelationSelector":
			IParameter relationParameter = model.SetupParameters["RelationSelector"];
			// AlwaysUpdate is raised only while the machine's RelationSelector_AfterChange handler
			// is called directly with a Value change, so the currently selected relation is
			// applied even if its value did not change.
			relationParameter.AlwaysUpdate = true;
			(measurementMachine as MeasurementMachineReverberationTime).RelationSelector_AfterChange( relationParameter, new ParameterEventArgs( ParameterChange.Value ) );
			relationParameter.AlwaysUpdate = false;

			currentProjectIsSaved = true;

			// Post-processing is recalculated after suspend so it works on the relation just
			// applied.
			this.PostProcessingSuspendUpdate();
			rTPostProcessing.ReCalculate();
			ModelPerformance.End( ModelPerformanceType.TemplateModelLoadFromProject );

			// RTDataAvailable is true after a project load and false after LoadFromTemplate; the
			// momentary overload indicator is cleared because it does not belong to stored data.
			model.SetupParameters["RTDataAvailable"].ValueBoolean = true;
			model.OutputParameters["MomentaryOverload"].ValueBoolean = false;
			return retValue;
		}


		/// <summary>
		/// Writes the given recording with this model's full save-parameter collection.
		/// </summary>
		public void WriteRecording(IStorageRecording recording)
		{
			WriteRecording(recording, saveParameters);
		}

		/// <summary>
		/// Write a recording.
		/// </summary>
		/// <param name="recording">The recording to write.</param>
		/// <param name="saveParameters">The collection of parameters to store in the recording.</param>
		public void WriteRecording(IStorageRecording recording, IParameterCollection saveParameters)
		{
			// ParameterRecording is disposed by the using block even if Write throws.
			using (ParameterRecording parameterRecording = new ParameterRecording(model, false, recording, saveParameters))
			{
				DataDescriptorCollection dataDescriptorCollection = new DataDescriptorCollection();
				string dataSetName = "Env";
				// One "Env" descriptor of category Other carries a description built as key=value
				// pairs joined with ';': application description, template type name, template
				// type version, template model type and a fixed DataFileVersion of 1.
				string setDescription = "ApplicationDescription=" + this.applicationDescription + ";TemplateTypeName=" + this.TemplateTypeName + ";TemplateTypeVersion=" + this.templateTypeVersion + ";DataFileType=" + this.templateModelType.ToString() + ";DataFileVersion=1";
				ApplicationDataDescriptor applicationDataDescriptor = new ApplicationDataDescriptor(DataDescriptorCategory.Other, 0, 0, dataSetName, setDescription);
				dataDescriptorCollection.Add( applicationDataDescriptor );

				parameterRecording.Write( dataDescriptorCollection );
			}
			return;
		}

		/// <summary>
		/// Save actual parameter settings and measurements into previously define job.
		/// </summary>
		/// <param name="shutdown">Are we doing this before shutting down or just during normal processing.</param>
		/// <param name="moveAnnotations">Should existing annotations on the current project be ported to the new stored project?</param>
		/// <returns>true if successful</returns>
		public override bool SaveToProject( bool shutdown, out bool moveAnnotations )
		{
			// moveAnnotations becomes true only when the temporary project is moved into the job
			// below; every other return leaves it false.
			moveAnnotations = false;
			bool doThrow = false;
			// When the machine reports it cannot store, only the setup and model state of the
			// current project are saved and no recording is written. Without a current project the
			// call fails, and GUI feedback is given unless this runs during shutdown.
			if (measurementMachine.CantStore)
			{
				if (model.CurrentProject != null )
				{
					this.SaveSetup( model.CurrentProject.StorageFolder, false );
					model.SaveModelToProject();
					model.SystemParameters["ProjectDirty"].SetValue( false );
					return true;
				}
				else
				{
					if (!shutdown)
					{
						measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
					}
					return false;
				}
			}

			// Timing starts here; each return after this point that ends the timing does so in the
			// device-removed branch or before the final return.
			ModelPerformance.Start( ModelPerformanceType.ModelSaveModelToProject );

			this.measurementMachine.Store();

			IPersistentDataTemplate template = model.CurrentTemplate;
			IPersistentDataJob      job      = model.CurrentJob;
			// A job is required because a new project is created inside it. This check throws
			// rather than returning false.
			if (job == null)
			{
				throw new InvalidOperationException( "BasicEnvModel.SaveToProject - no current job" );
			}
			// pre-storage functionproject
			if( model.CurrentFunctionProject == null )
			{
				// The project name comes from the ProjectName system parameter. A project of that
				// name already in the job is deleted if it is not valid; an IOException during
				// that delete is ignored.
				string projectName = model.SystemParameters["ProjectName"].ValueString;

				// try to get it from the job, because it might be an invalid project left from a previous attempt to save
				IPersistentDataProject project = job.GetProject( projectName );
				if (project != null)
				{
					if (!project.IsValid)
					{
						try
						{
							// try to clean out. Doesn't matter if it fails
							project.Delete();
						}
						catch (IOException)
						{
							// we don't care - it was just typical invalid storage garbage
						}
					}
				}
				// Sessions only have the single function - the T2 temporary one, which was used during the entire session.
				// The projects will have single functions, but it will also be the T2.
				// Now, time to copy it, under the projecct's name.
				IPersistentDataFunctionProject tempProject = model.TemporaryProject as IPersistentDataFunctionProject;
				// The temporary project holds the session's single "T2" function. It is moved into
				// the job under the project name instead of being copied field by field.
				IStorageFolder tempStorageFolder = tempProject.StorageFolder;

				// The temporary project's UI object is deleted with true before the move.
				tempProject.UI.Delete(true); // Just throw away

				bool mapBased = (MapBased)model.SetupParameters[Parameters.MapBased].Value == MapBased.on;
				// Outside map-based mode every receiver and source geometry folder is removed by
				// deleting index 0 until the count reaches zero. Map-based mode keeps these
				// folders because they belong to measured positions.
				if (!mapBased) // For map based measurements, it is prefererable to keep the geometry folders for the existing measurements. So don't delete these, only clear if not map based. 
				{
					while (tempProject.Functions["T2"].Receivers.Count > 0) // Delete all source/receiver geometry folders in temporary project
					{
						tempProject.Functions["T2"].Receivers[0].Delete();
					}
					while (tempProject.Functions["T2"].Sources.Count > 0)
					{
						tempProject.Functions["T2"].Sources[0].Delete();
					}
				}
				// Now move the over to the job as a project
				model.CurrentFunctionProject = (IPersistentDataFunctionProject)tempProject.MoveTo( job, projectName );
				model.SetupParameters[Parameters.WorkingProjectName].Value = model.CurrentFunctionProject;
				IPersistentDataProject movedProject = job.GetProject( projectName );

				// The temporary projects are deleted after the move. moveAnnotations tells the
				// caller that annotations on the previous current project should go to the new
				// one.
				model.DeleteTemporaryProjects();
				moveAnnotations = true;
			}
			try
			{
				// Save the settings in project
				IStorageFolder projectStorageFolder = model.CurrentFunctionProject.StorageFolder;

				SaveSetup( projectStorageFolder, false );

				// Metadata is written only when an annotation was added since the last save; the
				// flag is cleared before the call.
				if( doSaveMetadata )
				{
					doSaveMetadata = false;
					this.model.SaveMetaData( null ); // Sets ValueValid = false for Meta Blob
				}

				// Save the measurement
				string relationSelector = this.model.SetupParameters["RelationSelector"].ValueString;
				// An empty RelationSelector means there is nothing to store; the else branch
				// reports DataNotStored and returns false.
				if( relationSelector != "" )
				{
					bool overwriteRelation = false;

					// With the "SxRy" selection, the relation to store into is named by the
					// temporary relation's MeasurementName. Any other selection is itself the
					// relation name.
					IPersistentDataRelation existingRelation = this.model.CurrentFunctionProject.Functions["T2"].Relations[relationSelector];
					string relationName = relationSelector == "SxRy" ? existingRelation.MeasurementName : relationSelector;
					// Both variables are set to the relation looked up by the final name.
					// existingRelation can later be replaced by a newly created relation, while
					// existingRelationbyName keeps the lookup result for the checks below.
					IPersistentDataRelation existingRelationbyName = existingRelation = this.model.CurrentFunctionProject.Functions["T2"].Relations[relationName];
					MeasurementMode measModeObj = (MeasurementMode)this.model.SetupParameters["ReverbMeasurementMode"].Value;
					bool serialMeas = MeasurementMode.Serial == measModeObj;

					// Serial mode with no existing relation of that name asks the user to confirm;
					// a No answer leaves the data unstored and returns false.
					if (serialMeas && (existingRelationbyName == null))
					{
						string warningString = model.Localization.GetString("GUI.Warning.SerialMeasInEmptyMeas");
						PopUpAnswer popUpAnswer = model.QueryUser(warningString, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
						if (popUpAnswer == PopUpAnswer.No)
						{
							this.measurementMachine.DataNotStored();
							return false;
						}	
					}
					// Overwriting a relation that already has data always needs confirmation. The
					// warning text depends on the mode: replacing bands in serial mode,
					// overwriting the measurement otherwise.
					if (existingRelationbyName != null && existingRelationbyName.HasData) // If existing relation, give options for replacing or adding.
					{
						string warningString;
						if (serialMeas)
						{
							warningString = model.Localization.GetString("GUI.Warning.ReplaceExistingBands");
						}
						else
						{
							warningString = model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
						}
						PopUpAnswer popUpAnswer = model.QueryUser(warningString, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
						if (popUpAnswer == PopUpAnswer.No)
						{
							this.measurementMachine.DataNotStored();
							return false;
						}
						overwriteRelation = true;

					}
					// A new relation under an explicit name (not "SxRy") counts as an overwrite
					// too, so the merge block below runs for it as well.
					if (existingRelationbyName == null && relationSelector != "SxRy")
					{
						overwriteRelation = true;
					}

					// Merge temporary and existing data before screwing up the annotations.
					if (overwriteRelation)
					{
						// Only the channel 1 outputs take part in the serial merge.
						string chName = Model.ChannelName(TChannels.Ch1);
						if (serialMeas)
						{
							(measurementMachine as MeasurementMachineReverberationTime).RelationData(relationName);
							this.BackupDataParallel(chName);
						}
						// The temporary relation's "Data" recording is read into SaveParameters,
						// which loads the temporary measurement back into the outputs. In serial
						// mode this read lies between BackupDataParallel and MergeDataSerial, so
						// the backup holds the values present after RelationData and the merge
						// takes the temporary bands.
						IPersistentDataRelation temporaryRelation = this.model.CurrentFunctionProject.Functions["T2"].Relations["SxRy"];
						IStorageRecording temporaryMeas = temporaryRelation.StorageFolder.GetRecording("Data");
						if (temporaryMeas != null)
						{
							IDataDescriptorCollection dataDescriptorCollecton = new DataDescriptorCollection();
							using (ParameterRecording parameterRecording = new ParameterRecording(model, true, temporaryMeas, this.SaveParameters))
							{
								parameterRecording.Read(dataDescriptorCollecton);
							}
						}
						// MergeDataSerial writes the merged arrays back to the outputs, so
						// WriteRecording below stores the combined result. In parallel mode the
						// outputs keep the temporary data read above.
						if (serialMeas)
						{
							this.MergeDataSerial(chName);
						}
					}
					//END Merge temporary and existing data

					IStorageRecording recording = null;
					// New relation?
					bool newRelation = true;
					// A missing relation is begun here and given its measurement name. Outside
					// map-based mode the function's MeasurementCounter goes up by one for each
					// relation created this way.
					if (existingRelation == null)
					{
						IPersistentDataFunction currentFunction = this.model.CurrentFunctionProject.Functions["T2"];
						existingRelation = currentFunction.CreateRelationBegin(relationName) as IPersistentDataRelation;
						existingRelation.MeasurementName = relationName;

						if ((MapBased)this.model.SetupParameters[Parameters.MapBased].Value == MapBased.off)
						{
							currentFunction.MeasurementCounter += 1;

						}
						// newRelation ends false exactly when a relation was begun in this method,
						// and only then is CreateRelationEnd called after the data and annotations
						// are in place.
						newRelation = false;
					}

					// The relation's "Data" recording is reused when present, so an overwrite
					// replaces the stored data in the same recording.
					recording = existingRelation.StorageFolder.GetRecording("Data");
					if (recording == null)
					{
						recording = existingRelation.StorageFolder.CreateRecording("Data");
					}

					// The recording is disposed in the finally block whether the write succeeds or
					// fails.
					try
					{
						// A failing write is passed on as an IOException to the common device
						// removed handling below; the recording is still disposed first.
						this.WriteRecording(recording);
					}
					catch (Exception e)
					{
						doThrow = true;
						throw new IOException("Could not write recording.", e);
					}
					finally
					{
						if (recording != null)
						{
							recording.Dispose();
							recording = null;
						}
					}

					// Transfer annotations made for temporary measurement to existing measurement or newly created recording (works on annotations, so no difference...)
					for (int counter = 0; counter < existingRelation.Annotations.Count; counter++)
					{
						// Text annotations on the target relation are deleted before the temporary
						// relation's text annotations are moved onto it.
						if (existingRelation.Annotations[counter].Type == PersistentDataAnnotationType.Text)
						{
							existingRelation.Annotations[counter].Delete();
						}
					}
					// The temporary relation is looked up by name again here because the target
					// relation may have changed above.
					IPersistentDataRelation temporaryMeasurement = model.CurrentFunctionProject.Functions["T2"].Relations["SxRy"];
					for (int counter = 0; counter < temporaryMeasurement.Annotations.Count; counter++)
					{
						if (temporaryMeasurement.Annotations[counter].Type == PersistentDataAnnotationType.Text)
						{
							temporaryMeasurement.Annotations[0].MoveTo(existingRelation);
						}
					}
					(measurementMachine as MeasurementMachineReverberationTime).ClearTemporaryRelation();
					// CreateRelationEnd completes the relation that was begun above. The selector
					// then moves to the stored name, so the UI shows the relation just written.
					if (!newRelation)
					{
						existingRelation.CreateRelationEnd();
					}
					// After the selector changes, the GPS annotation and model state are saved,
					// the project is marked clean and the machine is told the data is stored.
					model.SetupParameters["RelationSelector"].Value = relationName;

					// Save settings and state in a Model_d.ini file in the FolderTemplate
					SaveGpsAnnotation(model.CurrentProject);
					this.model.SaveModelToProject();
					model.SystemParameters["ProjectDirty"].SetValue( false );
					this.measurementMachine.DataStored();
					currentProjectIsSaved = true;
				}
				else
				{
					this.measurementMachine.DataNotStored();
					return false;
				}

			}
			catch( System.IO.IOException )
			{
				// IOExceptions from the moves, the setup write or the recording write all end
				// here, including the one wrapped around a failing WriteRecording.
				doThrow = true;
			}
			// On an I/O failure the current function project is dropped, the machine is told
			// nothing was stored and the user sees the device-removed warning. The method returns
			// false instead of throwing.
			if (doThrow)
			{
				// just assume that the project could not be created because the tempstorage was removed.
				// So, don't throw an exception - just tell the user.
				model.CurrentFunctionProject = null;
				this.measurementMachine.DataNotStored();
				ModelPerformance.End( ModelPerformanceType.ModelSaveModelToProject );
				model.ShowMessage(model.Localization.GetString("GUI.DeviceRemoved"), PopUpSeverity.Warning);

				return false;
			}

			// On success the temporary relation is readied for the next measurement before true is
			// returned.
			ModelPerformance.End( ModelPerformanceType.ModelSaveModelToProject );

			// just to make the temporary one ready for the next begin..
			((MeasurementMachineReverberationTime)this.measurementMachine).ActivateNextRelation();
			return true;
		}

		/// <summary>
		/// Copies the three reverberation results, their status and regression arrays, and the
		/// decay output for one channel into the Parallel* fields. It must run before
		/// MergeDataSerial with the same channel name, because the merge writes into these arrays.
		/// </summary>
		protected void BackupDataParallel(string chName)
		{
			int measDataCount = 3;
			string[] paramMeasNames = new string[3] { "EDT"   + chName,
													  "T20"   + chName,
													  "T30"   + chName };
			string measStatName, regrName;
			short[] dataArray;
			ParallelData = new short[measDataCount][];
			ParallelStatus = new int[measDataCount][];

			for (int i = 0; i < measDataCount; i++)
			{
				// Status and regression names put the suffix before the channel name. With an
				// empty channel name "EDT" becomes "EDTStatus"; with a suffix X, "EDTX" becomes
				// "EDTStatusX".
				measStatName = (chName == "") ? paramMeasNames[i] + "Status" : paramMeasNames[i].Replace(chName,"") + "Status" + chName;
				dataArray = (short[])model.OutputParameters[paramMeasNames[i]].Value;
				int[] statusArray = (int[])model.OutputParameters[measStatName].Value;
				// New arrays are allocated for each backup and filled element by element, so later
				// changes to the output parameters do not change the backup.
				ParallelData[i] = new short[dataArray.Length];
				ParallelStatus[i] = new int[statusArray.Length];
				for (int j = 0; j < dataArray.Length; j++)
				{
					ParallelData[i][j] = dataArray[j];
					ParallelStatus[i][j] = statusArray[j];
				}
			}

			// Each regression array is copied at its own length, which can differ from the data
			// array length.
			ParallelRegression = new short[measDataCount][];
			for (int i = 0; i < measDataCount; i++)
			{
				regrName = (chName == "") ? paramMeasNames[i] + "Regression" : paramMeasNames[i].Replace(chName, "") + "Regression" + chName;
				dataArray = (short[])model.OutputParameters[regrName].Value;
				ParallelRegression[i] = new short[dataArray.Length]; 
				for (int j = 0; j < dataArray.Length; j++)
				{
					ParallelRegression[i][j] = dataArray[j];
				}
			}

			// The decay array is backed up whole, including the header elements that
			// MergeDataSerial reads at indexes 1 and 6.
			dataArray = (short[])model.OutputParameters["ReverberationDecay"+chName].Value;
			ParallelReverberationDecay = new short[dataArray.Length];
			for (int j = 0; j < dataArray.Length; j++)
			{
				ParallelReverberationDecay[j] = dataArray[j];
			}
		}

		/// <summary>
		/// Merges serial-mode results into the backup made by BackupDataParallel and writes the
		/// result back to the outputs. For each band whose entry in ReverbSerialMeasurementIndexes
		/// is not -32768, the current output values replace the backed-up ones; other bands keep
		/// the backup.
		/// </summary>
		protected void MergeDataSerial(string chName)
		{
			int measDataCount = 3;
			string[] paramMeasNames = new string[3] {   "EDT"   + chName,
														"T20"   + chName,
														"T30"   + chName };
			string measParamStatusName;
			short[] dataArray;
			int[] statusArray;
			// The number of bands to merge is the length of ReverbSerialMeasurementIndexes. The
			// data, status and regression arrays must each cover at least that many bands.
			short[] currentSerialMeas = (short[])model.SetupParameters["ReverbSerialMeasurementIndexes"].Value;
			int noOfFrequencyBands = currentSerialMeas.Length;
			// Regressions are stored as six consecutive entries per band. Band j occupies indexes
			// 6j to 6j+5; band 2, for example, is indexes 12 to 17.
			int noOfRegrPars = 6;
			
			for (int i = 0; i < measDataCount; i++)
			{
				measParamStatusName = (chName == "") ? paramMeasNames[i] + "Status" : paramMeasNames[i].Replace(chName, "") + "Status" + chName;
				dataArray = (short[])model.OutputParameters[paramMeasNames[i]].Value;
				statusArray = (int[])model.OutputParameters[measParamStatusName].Value;
				for (int j = 0; j < noOfFrequencyBands; j++)
				{
					// Example with indexes {-32768, 3, -32768}: only band 1 takes the serial value
					// and status, and bands 0 and 2 keep the backed-up ones.
					if (currentSerialMeas[j] != -32768)
					{
						ParallelData[i][j] = dataArray[j];
						ParallelStatus[i][j] = statusArray[j];
					}
				}
				// The backup arrays themselves are assigned to the outputs, so the output
				// parameters and the Parallel* fields refer to the same merged arrays afterwards.
				model.OutputParameters[paramMeasNames[i]].Value = ParallelData[i];
				model.OutputParameters[measParamStatusName].Value = ParallelStatus[i];
			}

			string regrName;
			for (int i = 0; i < measDataCount; i++)
			{
				regrName = (chName == "") ? paramMeasNames[i] + "Regression" : paramMeasNames[i].Replace(chName, "") + "Regression" + chName;
				dataArray = (short[])model.OutputParameters[regrName].Value;
				for (int j = 0; j < noOfFrequencyBands; j++)
				{
					if (currentSerialMeas[j] != -32768)
					{
						for (int k = 0; k < noOfRegrPars; k++)
						{
							// All six regression entries of a merged band are copied together, so
							// a band never mixes entries from the two sources.
							ParallelRegression[i][j * noOfRegrPars + k] = dataArray[j * noOfRegrPars + k];
						}
					}
				}
				model.OutputParameters[regrName].Value = ParallelRegression[i];
			}

			// In the decay arrays, element 6 is used as the number of samples per band and element
			// 1 as the offset of band 0. The backup and the serial array can differ in both.
			short parr = ParallelReverberationDecay[6];
			short parb = ParallelReverberationDecay[1];

			dataArray = (short[])model.OutputParameters["ReverberationDecay" + chName].Value;
			short serr = dataArray[6];
			short serb = dataArray[1];
			short lastVal = 0;
			// A shorter serial decay is copied in full and the remaining backup samples of that
			// band are filled with its last value. Example: serr 4, parr 6, so samples 0 to 3 are
			// copied and samples 4 and 5 repeat sample 3.
			if (serr < parr)
			{
              		for (int j = 0; j < noOfFrequencyBands; j++)
				{
					if (currentSerialMeas[j] != -32768)
					{
						for (int k = 0; k < serr; k++)
						{
							lastVal = dataArray[k + serb + j * serr];
							ParallelReverberationDecay[k + parb + j * parr] = lastVal;
						}
						// If serr is 0 the copy loop does nothing and lastVal stays 0, so the
						// whole band is filled with 0.
						for (int k = serr; k < parr; k++)
						{
							ParallelReverberationDecay[k+parb + j * parr] = lastVal;
						}
					}
				}
			}
			else
			{
				// An equal or longer serial decay is cut to the backup's length per band. Only the
				// first parr samples of each merged band are taken.
				for (int j = 0; j < noOfFrequencyBands; j++)
				{
					if (currentSerialMeas[j] != -32768)
					{
						for (int k = 0; k < parr; k++)
						{
							ParallelReverberationDecay[k+ parb + j * parr] = dataArray[k + serb + j * serr];
						}
					}
				}
			}
			model.OutputParameters["ReverberationDecay" + chName].Value = ParallelReverberationDecay;
		}
		/// <summary>
		/// Save actual parameter settings and receiver/source geometry into a template.
		/// </summary>
		/// <param name="template">Template to save in.</param>
		/// <returns>True on success.</returns>
		public override bool SaveToTemplate( IPersistentDataTemplate template )
		{
			// Timing ends only on the success path; the two throws below leave it started.
			ModelPerformance.Start( ModelPerformanceType.TemplateModelSaveToTemplate );

			// A null template throws InvalidOperationException rather than ArgumentNullException.
			if( template == null )
			{
				throw new InvalidOperationException( "BasicEnvModel.SaveToTemplate - no template specified" );
			}

			IStorageFolder templateFolder = template.StorageFolder;

			// Save the settings in template
			this.SaveSetup( templateFolder, true );
			// Remove old functions from template
			for( int i = 0; i < templateFolder.Nodes.Count; i++ )
			{
				// Every subfolder of the template folder is deleted so no geometry from an earlier
				// save remains. The index is stepped back after each delete because the remaining
				// nodes shift down by one.
				if( templateFolder.Nodes[i].Type == StorageNodeType.Folder )
				{
					templateFolder.Nodes[i].Delete( true );
					i--; // back when the folder contained more than one folder and you iterated while you deleted.
				}
			}

			// The working project supplies the geometry. If it is missing, the setup has already
			// been written and the old folders deleted before the exception is thrown.
			IPersistentDataFunctionProject workingProject = (IPersistentDataFunctionProject)model.SetupParameters[Parameters.WorkingProjectName].Value;

			// Save the measurements
			if( workingProject != null )
			{
				// Save receivers:

				for( int i = 0; i < workingProject.Functions["T2"].Receivers.Count; i++ )
				{
					// The receiver will create a folder with its name in the template folder: 
					workingProject.Functions["T2"].Receivers[i].StorageFolder.CopyTo( templateFolder );
					// Remove recordings in the template folder:
					IStorageFolder receiverFolder = templateFolder.GetFolder( workingProject.Functions["T2"].Receivers[i].StorageFolder.Name );
					// Each receiver folder is copied into the template, and its subfolders are
					// then deleted with the same step-back pattern, so only the receiver's own
					// files remain. Source folders below are copied without stripping.
					for( int j = 0; j < receiverFolder.Nodes.Count; j++ )
					{
						if( receiverFolder.Nodes[j].Type == StorageNodeType.Folder )
						{
							receiverFolder.Nodes[j].Delete( true );
							j--; // back when the folder contained more than one folder and you iterated while you deleted.
						}
					}
				}
				// Save sources:
				for( int i = 0; i < workingProject.Functions["T2"].Sources.Count; i++ )
				{
					// The source will create a folder with its name in the template folder: 
					workingProject.Functions["T2"].Sources[i].StorageFolder.CopyTo( templateFolder );
				}

				// LoadFromTemplate later copies these receiver and source folders back into the
				// temporary project's "T2" function.
				ModelPerformance.End( ModelPerformanceType.TemplateModelSaveToTemplate );
			}
			else
			{
				throw new InvalidOperationException("ReverberationTimeModel.SaveToTemplate - no working project" );
			}

			return true;
		}


		/// <summary>
		/// Turns off validation on the four band and wideband frequency parameters and makes the
		/// machine ignore their value changes. LoadSetup calls it just before reading a setup, and
		/// EnableFrequencyParameterValidation reverses it in the finally block.
		/// </summary>
		private void DisableFrequencyParameterValidation()
		{
			model.SetupParameters[Parameters.ParameterLowerFrequency].Validating = false;
			model.SetupParameters[Parameters.ParameterHigherFrequency].Validating = false;
			model.SetupParameters[Parameters.ParameterWBLowerFrequency].Validating = false;
			model.SetupParameters[Parameters.ParameterWBHigherFrequency].Validating = false;
			// Frequencyparameters do not update a subsequent valuedomain
			((MeasurementMachineReverberationTime)measurementMachine).ignoreFrequencyValueChanges = true;
		}
		/// <summary>
		/// The machine stops ignoring frequency changes before the range is adjusted. The range is
		/// then set for the loaded bandwidth, and each frequency is assigned again from its own
		/// string while AlwaysUpdate is on, so change handling runs even for unchanged values.
		/// </summary>
		private void EnableFrequencyParameterValidation()
		{
			((MeasurementMachineReverberationTime)measurementMachine).ignoreFrequencyValueChanges = false;
			model.SetupParameters[Parameters.ParameterLowerFrequency].AlwaysUpdate = true;
			model.SetupParameters[Parameters.ParameterHigherFrequency].AlwaysUpdate = true;
			model.SetupParameters[Parameters.ParameterWBLowerFrequency].AlwaysUpdate = true;
			model.SetupParameters[Parameters.ParameterWBHigherFrequency].AlwaysUpdate = true;

			((MeasurementMachineReverberationTime)measurementMachine).AdjustFrequencyRange(MeasurementMachineReverberationTime.AdjustFreqType.SetBandwidth);
			
			// Each parameter is assigned from its own ValueString after AdjustFrequencyRange, so
			// the loaded value is applied against the adjusted range.
			model.SetupParameters[Parameters.ParameterLowerFrequency].Value = model.SetupParameters[Parameters.ParameterLowerFrequency].ValueString;
			model.SetupParameters[Parameters.ParameterHigherFrequency].Value = model.SetupParameters[Parameters.ParameterHigherFrequency].ValueString;
			model.SetupParameters[Parameters.ParameterWBLowerFrequency].Value = model.SetupParameters[Parameters.ParameterWBLowerFrequency].ValueString;
			model.SetupParameters[Parameters.ParameterWBHigherFrequency].Value = model.SetupParameters[Parameters.ParameterWBHigherFrequency].ValueString;

			// AlwaysUpdate is cleared before Validating is turned back on, so later user changes
			// go through normal validation and change detection.
			model.SetupParameters[Parameters.ParameterLowerFrequency].AlwaysUpdate = false;
			model.SetupParameters[Parameters.ParameterHigherFrequency].AlwaysUpdate = false;
			model.SetupParameters[Parameters.ParameterWBLowerFrequency].AlwaysUpdate = false;
			model.SetupParameters[Parameters.ParameterWBHigherFrequency].AlwaysUpdate = false;
			model.SetupParameters[Parameters.ParameterLowerFrequency].Validating = true;
			model.SetupParameters[Parameters.ParameterHigherFrequency].Validating = true;
			model.SetupParameters[Parameters.ParameterWBLowerFrequency].Validating = true;
			model.SetupParameters[Parameters.ParameterWBHigherFrequency].Validating = true;
		}

		/// <summary>
		/// Load parameter setup, measurement configuration and data from a template.
		/// Used to be able to start a new data collection.
		/// </summary>
		/// <param name="template">Template to load from.</param>
		/// <returns>true if successful.</returns>
		public override bool LoadFromTemplate( IPersistentDataTemplate template )
		{
			// make it start over
			// first undefine all the save parameters
			foreach( IParameter parm in this.SaveParameters )
			{
				// Save parameters and the machine's relation and room parameters are undefined so
				// nothing from the previous measurement survives the template load.
				parm.Undefined = true;
			}

			(measurementMachine as MeasurementMachineReverberationTime ).UndefineRelationAndRoomParameters();

			// Old temporary projects are deleted first, so TemporaryProject below refers to a
			// fresh project.
			model.DeleteTemporaryProjects();

			// second create a new project from the template.
			IPersistentDataFunctionProject workingProject = model.TemporaryProject as IPersistentDataFunctionProject;
			// The "T2" measurement counter restarts at 1 for the new session; SaveToProject raises
			// it for each relation it creates outside map-based mode.
			workingProject.Functions["T2"].MeasurementCounter = 1;
			// Do not set IPersistentDataJob:
			if( model.CurrentTemplate != null )
			{
				// Template name and path are recorded on the project only when a current template
				// exists; no job is assigned here.
				workingProject.TemplateName = model.CurrentTemplate.Name;
				workingProject.TemplatePath = model.CurrentTemplate.Path;
			}

			


			// copy from the templatefolder to then the created project 
			foreach( IStorageNode node in template.StorageFolder.Nodes )
			{
				// Only folder nodes, the receiver and source geometry written by SaveToTemplate,
				// are copied into the "T2" function's storage folder; files such as the setup stay
				// in the template.
				if( node.Type == StorageNodeType.Folder )
				{
					// The receiver will create a folder with its name in the template folder: 
					node.CopyTo( ((IPersistentDataFunction)(workingProject.Functions["T2"])).StorageFolder );
				}
			}

			// The no-save outputs are cleared and WorkingProject is set before the base load,
			// which also uses the working project.
			ClearRTNoSaveParameters();

			model.SetupParameters["WorkingProject"].Value = workingProject;
			
			// The base class loads the template setup. The map-mode conversion then runs with the
			// loaded MeasAllPos value before the selector domain is rebuilt.
			bool retValue = base.LoadFromTemplate( template );

			(measurementMachine as MeasurementMachineReverberationTime).CheckAndConvertBetweenMapModes((MeasAllPos)model.SetupParameters["MeasAllPos"].Value);
			// Update the RelationSelector:
			UpdateRelationSelectorValueDomain();

			// Apply setupParameter "RelationSelector":
			IParameter relationParameter = model.SetupParameters["RelationSelector"];
			// As in LoadFromProject, the selected relation is applied through a direct handler
			// call with AlwaysUpdate raised for that call only.
			relationParameter.AlwaysUpdate = true;
			(measurementMachine as MeasurementMachineReverberationTime).RelationSelector_AfterChange( relationParameter, new ParameterEventArgs( ParameterChange.Value ) );
			relationParameter.AlwaysUpdate = false;
			
			// RTDataAvailable is false because a new session from a template has no stored results
			// yet.
			model.SetupParameters["RTDataAvailable"].ValueBoolean = false;

			return retValue;
		}

		/// <summary>
		/// Packs the current project's stored data into a single ProjectData2. It throws without a
		/// current function project and returns null when "T2" has no relations.
		/// </summary>
		public override IProjectData[] ProjectData
		{
			get
			{
				IPersistentDataFunctionProject functionProject = model.CurrentFunctionProject;
				if( functionProject == null )
				{
					throw new InvalidOperationException( "BasicEnvModel.Project - cannot retrieve data sets - no current project" );
				}

				IStorageFolder storageFolder = functionProject.StorageFolder;
				IStorageSetup   setup		= storageFolder.GetSetup( SetupName );
				int relations				= functionProject.Functions["T2"].Relations.Count;
				// With no relations there is nothing to describe, so null is returned instead of
				// an empty array.
				if( relations == 0 )
				{
					return null;
				}

				// One entry per relation, in relation order. An entry is null when its relation
				// has no "Data" recording.
				IStorageRecording[] rec = new IStorageRecording[relations];
				for( int i = 0; i < relations; i++ )
				{
					IStorageRecording recording   = functionProject.Functions["T2"].Relations[i].StorageFolder.GetRecording( "Data" );
					rec[i] = recording;
				}

				IStorageRecording r;
				// The project's own "Data" recording is used as the main recording; without it the
				// first relation's recording is used.
				r  = functionProject.StorageFolder.GetRecording( "Data" );
				if( r == null )
				{
					r = rec[0];
				}
				// The result always has exactly one element, built from the template type name,
				// the main recording, the setup and the per-relation recordings.
				IProjectData[] projData = new IProjectData[1];
				projData[0] = new ProjectData2( functionProject.TemplateTypeName, r, setup, rec, null );

				return projData;
			}
		}

		#endregion // Public methods

		#region Functionality specific private methods
		/// <summary>
		/// Marks the averaged room decay and, for each reverberation parameter name except
		/// NoneName, the relation, room-average and average outputs as undefined.
		/// </summary>
		private void ClearRTNoSaveParameters()
		{
			model.OutputParameters["ReverberationDecayRoomAverage"].Undefined = true;
			foreach( string paramMeasName in ReverberationTimeSetupParameterGroup.rtParamNames )
			{
				if( paramMeasName != NoneName )
				{
					model.OutputParameters[paramMeasName + "RelationSpectrum"].Undefined = true;
					model.OutputParameters[paramMeasName + "RelationStatus"].Undefined = true;
					model.OutputParameters[paramMeasName + "RoomAverage"].Undefined = true;
					model.OutputParameters[paramMeasName + "RoomAverageStatus"].Undefined = true;
					model.OutputParameters[paramMeasName + "RoomAverageRegression"].Undefined = true;

					model.OutputParameters[paramMeasName + "Average"].Undefined = true;
					model.OutputParameters[paramMeasName + "StatusAverage"].Undefined = true;
					model.OutputParameters[paramMeasName + "RoomAverageAverage"].Undefined = true;
					model.OutputParameters[paramMeasName + "RoomAverageStatusAverage"].Undefined = true;
				}
			}
		}

		/// <summary>
		/// Empty override: no update work is resumed or suspended for this template.
		/// </summary>
		public override void PostProcessingResumeUpdate( bool save )
		{
		}

		public override void PostProcessingSuspendUpdate()
		{
		}

		#endregion

		#region Public overridden methods and properties

		/// <summary>
		/// Confirm that a change can be made
		/// </summary>
		/// <param name="change">The change to confirm</param>
		/// <returns>true if accepted</returns>
		public override bool ConfirmChange( ConfirmedChange change, ref bool needsRestart )
		{
			// Decides whether a system change may happen. needsRestart is only ever set to true
			// here, never cleared, so the caller's value stays unless a restart is needed.
			switch( change )
			{
				case ConfirmedChange.Project:
				case ConfirmedChange.Template:
				{
					// Project and template changes depend on the machine's consent and request a
					// restart when accepted.
					bool ok = measurementMachine.ConfirmChange( change );
					if( ok )
					{
						needsRestart = true;
					}
					return ok;
				}
				case ConfirmedChange.Setup:
				{
					return true;
				}
				// Device and job changes are refused when no machine exists; otherwise the machine
				// decides.
				case ConfirmedChange.CurrentDevice:
				case ConfirmedChange.CurrentJob:
				case ConfirmedChange.CurrentJobSameDevice:
				{
					if (measurementMachine == null )
					{
						return false;
					}
					return measurementMachine.ConfirmChange( change );
				}
				// Save is refused without a machine or its consent. If an existing measurement is
				// shown and cannot be stored, the saved flag is cleared and the ResetRT command
				// runs before the change is allowed.
				case ConfirmedChange.Save:
				{
					if (measurementMachine == null || !measurementMachine.ConfirmChange(change))
					{
						return false;
					}
					if (currentProjectIsSaved && measurementMachine.CantStore) // Drop output if trying to change observation period while viewing an existing measurement.
					{
						((Model)this.model).currentProjectIsSaved = false; 
						model.Commands["ResetRT"].Execute();
					}
					return true;
				}
				// An accepted transducer change requests a restart, stops measuring and
				// reinitializes the machine without suspend.
				case ConfirmedChange.CurrentTransducer:
				{
					bool ok = measurementMachine.ConfirmChange( change );
					if (ok)
					{
						needsRestart = true;
						this.Stop();
						measurementMachine.ReInitialize(false);
					}
					return ok;
				}
				case ConfirmedChange.PowerOff:
				case ConfirmedChange.DateTime:
				case ConfirmedChange.TimeZone:
				{
					if( measurementMachine == null )
					{
						return false;
					}
					return measurementMachine.ConfirmChange( change );
				}
				case ConfirmedChange.AutoSuspend:
				{
					return true;
				}
			}
			// Changes not listed in the switch are refused.
			return false;
		}


		/// <summary>
		/// Both instance methods pass the model's instrument type to the static builders, so the
		/// result matches the connected hardware.
		/// </summary>
		public override string SetupParameterGroups()
		{
			return ReverberationTimeModel.SetupParameterGroups( model.InstrumentType );
		}

		public override string SetupParameterNodes()
		{
			return ReverberationTimeModel.SetupParameterNodes( model.InstrumentType );
		}

		/// <summary>
		/// Returns the setup parameter groups as XML. The instrument type tested here gets the
		/// two-channel form, with a channel selector, per-channel headlines, channel 2 input
		/// parameters and the channel 2 peak recording level; every other type gets the
		/// single-channel form.
		/// </summary>
		public static string SetupParameterGroups( InstrumentTypes instrumentType )
		{
			if( instrumentType == InstrumentTypes.Type2270 )
			{
				return @"<groups>
                <ParameterGroup>
                    <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>_HEADLINE_Input</Parameter>
                    <Parameter>ChannelUsed</Parameter>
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
                    <Name>_INTERNAL_ FrequencyRange Full</Name>
                    <Parameter>CPBBandwidth</Parameter>
                    <Parameter>LowerFrequency</Parameter>
                    <Parameter>HigherFrequency</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ MeasurementControl Full</Name>
                    <Parameter>MapBased</Parameter>
                    <Parameter>MeasAllPos</Parameter>
                    <Parameter>NoPosPerSource</Parameter>
                    <Parameter>MeasurementFlow</Parameter>
                    <Parameter>AutoSave</Parameter>
                    <Parameter>MeasTime</Parameter>
                    <Parameter>Excitation</Parameter>
                    <Parameter>NoOfMeasurements</Parameter>
                    <Parameter>TriggerLevel</Parameter>
                    <Parameter>TriggerRepeat</Parameter>
                    <Parameter>ReverbMeasurementMode</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>
                    <Parameter>MaxPeakRecordingLevel</Parameter>
                    <Parameter>MaxPeakRecordingLevel-Ch2</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Generator Full</Name>
                    <Parameter>GeneratorType</Parameter>
                    <Parameter>NoiseType</Parameter>
                    <Parameter>NoiseLevel</Parameter>
                    <Parameter>EscapeTime</Parameter>
                    <Parameter>BuildUpTime</Parameter>
                    <Parameter>SoundSourceEqualizationType</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ PostProcessing Full</Name>
                    <Parameter>EnsembleAveraging</Parameter>
                    <Parameter>WBLowerFrequency</Parameter>
                    <Parameter>WBHigherFrequency</Parameter>
                </ParameterGroup>
            </groups>";
			}
			else
			{
				// The group names here must match those referenced by the nodes in
				// SetupParameterNodes.
				return @"<groups>
                <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                    <Parameter>Input</Parameter>
                    <Parameter>TransducerId</Parameter>
                    <Parameter>SoundField</Parameter>
                    <Parameter>WindScreenAutoDetect</Parameter>
                    <Parameter>WindScreenCorrection</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ FrequencyRange Full</Name>
                    <Parameter>CPBBandwidth</Parameter>
                    <Parameter>LowerFrequency</Parameter>
                    <Parameter>HigherFrequency</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ MeasurementControl Full</Name>
                    <Parameter>MapBased</Parameter>
                    <Parameter>MeasAllPos</Parameter>
                    <Parameter>NoPosPerSource</Parameter>
                    <Parameter>MeasurementFlow</Parameter>
                    <Parameter>AutoSave</Parameter>
                    <Parameter>MeasTime</Parameter>
                    <Parameter>Excitation</Parameter>
                    <Parameter>NoOfMeasurements</Parameter>
                    <Parameter>TriggerLevel</Parameter>
                    <Parameter>TriggerRepeat</Parameter>
                    <Parameter>ReverbMeasurementMode</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>
                    <Parameter>MaxPeakRecordingLevel</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Generator Full</Name>
                    <Parameter>GeneratorType</Parameter>
                    <Parameter>NoiseType</Parameter>
                    <Parameter>NoiseLevel</Parameter>
                    <Parameter>EscapeTime</Parameter>
                    <Parameter>BuildUpTime</Parameter>
                    <Parameter>SoundSourceEqualizationType</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ PostProcessing Full</Name>
                    <Parameter>EnsembleAveraging</Parameter>
                    <Parameter>WBLowerFrequency</Parameter>
                    <Parameter>WBHigherFrequency</Parameter>
                </ParameterGroup>
            </groups>";
			}
		}

		/// <summary>
		/// Returns the setup view tree. Both variants list the same six nodes in the same order and
		/// differ only in the help reference.
		/// </summary>
		public static string SetupParameterNodes( InstrumentTypes instrumentType )
		{
			if( instrumentType == InstrumentTypes.Type2270 )
			{
				return @"<View>
                <LocalName>GUI.ReverberationTime.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.ReverberationTime.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.FrequencyRange</LocalName>
                    <ParameterGroup>_INTERNAL_ FrequencyRange Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ MeasurementControl Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.Generator</LocalName>
                    <ParameterGroup>_INTERNAL_ Generator Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.PostProcessing</LocalName>
                    <ParameterGroup>_INTERNAL_ PostProcessing Full</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.ReverberationTimeSetupView</LocalHelp>
            </View>";
			}
			else
			{
				return @"<View>
                <LocalName>GUI.ReverberationTime.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.ReverberationTime.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.FrequencyRange</LocalName>
                    <ParameterGroup>_INTERNAL_ FrequencyRange Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ MeasurementControl Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.Generator</LocalName>
                    <ParameterGroup>_INTERNAL_ Generator Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.ReverberationTime.PostProcessing</LocalName>
                    <ParameterGroup>_INTERNAL_ PostProcessing Full</ParameterGroup>
                </Node>
                <LocalHelp>Help.ReverberationTimeSetupView</LocalHelp>
            </View>";
			}
		}

		/// <summary>
		/// Save the metadata
		/// </summary>
		/// <returns>True if successful</returns>
		public override bool SaveMetadata()
		{
			// Metadata is not saved through this method; SaveToProject writes metadata through the
			// model instead.
			return false;
		}

		#endregion Public Methods

		#region Public overrides and properties

		/// <summary>
		/// Name of the frontend this template uses.
		/// </summary>
		public override string UsingFrontend
		{
			get
			{
				return "FrontendRT";
			}
		}

		/// <summary>
		/// Returns a new two-element array on each call with the same two license identifiers for
		/// any instrument type, so callers can extend the result without changing shared data.
		/// </summary>
		public static string[] DefaultRequiredLicense( InstrumentTypes instrumentType )
		{
			string[] requiredLicense = null;
			
			requiredLicense = new string[2];
			requiredLicense[0] = "BZ7227";
			requiredLicense[1] = "BZ7222";
			return requiredLicense;
		}

		/// <summary>
		/// Starts from the default licenses and adds the sound recording license through
		/// AddSoundRecording when the SoundRecordingMode parameter exists and is not Off.
		/// </summary>
		public override string[] RequiredLicense
		{
			get
			{
				// firstly set the default required licenses
				string[] requiredLicense = DefaultRequiredLicense( model.InstrumentType );

				// then add any additional license for other functionality, like SoundRecording.
				if( ( soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null ) && ( (SoundRecordingMode)(soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value) != SoundRecordingMode.Off ) )
				{
					requiredLicense = AddSoundRecording( requiredLicense );
				}
				return requiredLicense;
			}
		}


		/// <summary>
		/// Forwards to the static loader with the model's localization and instrument type.
		/// </summary>
		protected override void LoadSetup( IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters )
		{
			ILocalizationManager lm = model.Localization;
			LoadSetup( lm, model.InstrumentType, setupFile, systemParameters, setupParameters );
		}

		/// <summary>
		/// Loads the setup parameters from the specified setup file 
		/// (Model_?.ini file).
		/// </summary>
		/// <param name="setupFile">Name of setup storage file.</param>
		static public void LoadSetup( ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters )
		{
			// The loaded group list is not needed by this overload, so it is received into a local
			// and discarded.
			ArrayList parameterGroups;
			LoadSetup( lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups );
		}

		/// <summary>
		/// Loads the setup parameters from the specified setup file 
		/// (Model_?.ini file).
		/// </summary>
		/// <param name="setupFile">Name of setup storage file.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes")]
		static public void LoadSetup( ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups )
		{
			// Reads a setup file into the given collections through fresh parameter groups rather
			// than this model's fields, so it can fill parameter collections that belong to no
			// model instance. A null setup file throws ArgumentNullException.
			IStorageOpenSetup currentSetup = null;
			if( setupFile == null )
			{
				throw new ArgumentNullException( "setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified" );
			}
			// logClosed is true once the file is open and tells the finally block that Close must
			// be called.
			bool logClosed = false;
			try
			{
				currentSetup = (IStorageOpenSetup)setupFile.Open( FileAccess.Read );
				logClosed = true;
			}
			catch( Exception e )
			{
				string exceptionText = string.Format( "Could not open setup file: {0}", setupFile.FullPath );
				DebugPrint.Trace( exceptionText );
				throw new InvalidOperationException( exceptionText, e );
			}
			// Create all parameter groups:

			SystemSaveParameterGroup generalSetupGroup = new SystemSaveParameterGroup( lm, false );
			// The system and transducer groups connect to systemParameters and all others to
			// setupParameters. Both channel's input and transducer groups are registered, and
			// trigger input is always included.
			generalSetupGroup.ConnectTo(systemParameters);
			currentSetup.AddGroup(generalSetupGroup);

			SetupParameterGroup reverbSetupGroup = new SetupParameterGroup( lm );
			reverbSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup( reverbSetupGroup );

			InputParameterGroup inputSetupGroup = new InputParameterGroup( lm, false, instrumentType, TChannels.Ch1);
			inputSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup( inputSetupGroup );
			InputParameterGroup inputSetupGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
			inputSetupGroupCh2.ConnectTo(setupParameters);
			currentSetup.AddGroup(inputSetupGroupCh2);

			OutputParameterGroup outputSetupGroup = new OutputParameterGroup( lm, false );
			outputSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup( outputSetupGroup );

			TransducerParameterGroup transducerSetupGroup = new TransducerParameterGroup( lm, false, instrumentType, TChannels.Ch1 );
			transducerSetupGroup.ConnectTo(systemParameters);
			currentSetup.AddGroup( transducerSetupGroup );
			TransducerParameterGroup transducerSetupGroup2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
			transducerSetupGroup2.ConnectTo(systemParameters);
			currentSetup.AddGroup(transducerSetupGroup2);
			SoundRecordingSetupParameterGroup recordingSetupGroup = new SoundRecordingSetupParameterGroup( lm, false, instrumentType );
			recordingSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup( recordingSetupGroup );

			TriggerInputSetupParameterGroup triggerInputSetupGroup = new TriggerInputSetupParameterGroup( lm );
			triggerInputSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup( triggerInputSetupGroup );

			ReverberationTimeSetupParameterGroup reverberationTimeSetupGroup = new ReverberationTimeSetupParameterGroup(lm);
			reverberationTimeSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup(reverberationTimeSetupGroup);

			GeneratorSetupParameterGroup generatorSetupGroup = new GeneratorSetupParameterGroup( lm );
			generatorSetupGroup.ConnectTo(setupParameters);
			currentSetup.AddGroup( generatorSetupGroup );

			// The group list is handed out before reading, so callers get the same groups whether
			// or not the read succeeds.
			parameterGroups = currentSetup.Groups;

			// A read failure is traced and rethrown as InvalidOperationException, but the finally
			// block still closes the file and adjusts the sensitivity units.
			try
			{
				currentSetup.ReadFromStorageSetup();
			}
			catch( Exception e )
			{
				string exceptionText = string.Format( "Could not read set-up from file: {0}", setupFile.FullPath );
				DebugPrint.Trace( exceptionText );
				throw new InvalidOperationException( exceptionText, e );
			}
			finally
			{
				// The sensitivity unit adjustment runs for both channels after every read attempt,
				// using the physical unit from setupParameters and the sensitivities from
				// systemParameters.
				if( logClosed )
				{
					currentSetup.Close();
				}
				// Account for localized reference level (dB computation method, Pa/V). This is independent of any coupling model in use.
				BasicEnvModel.AdjustSesitivityUnitOutput( setupParameters[Parameters.ParameterPhysicalUnit], 
														  systemParameters[Parameters.ParameterTransducerNominalSensitivity],
														  systemParameters[Parameters.ParameterCalibrationSensitivity] );
				BasicEnvModel.AdjustSesitivityUnitOutput( setupParameters[Parameters.ParameterPhysicalUnit],
														  systemParameters[Parameters.ParameterTransducerNominalSensitivity + Model.ChannelName(TChannels.Ch2)],
														  systemParameters[Parameters.ParameterCalibrationSensitivity + Model.ChannelName(TChannels.Ch2)] );
			}

			((ModelParameterGroup)generalSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)reverbSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)inputSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)outputSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)transducerSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)recordingSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)reverberationTimeSetupGroup).RemoveAutoLocalization();
			((ModelParameterGroup)generatorSetupGroup).RemoveAutoLocalization();
			// Automatic localization is removed from most of the groups once their values are
			// read.
			return;
		}

		/// <summary>
		/// precondition: The setup file must be specified
		/// </summary>
		/// <param name="setupFile"></param>
		protected override void LoadSetup( IStorageSetup setupFile, bool suspend, bool loadTransducer )
		{
			// Reads a setup into this model's own parameter groups. Before reading, the machine is
			// stopped and reinitialized and the windscreen parameters are disconnected; after
			// reading, they are reconnected and the full-scale levels are updated.
			IStorageOpenSetup currentSetup = null;

			if( setupFile == null )
			{
				throw new ArgumentNullException( "SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified" );
			}
			// Windscreen parameters are disconnected before the setup values are read; the
			// open-failure path and the finally block both reconnect them.
			measurementMachine.DisconnectWindScreenParameters();
			measurementMachine.Stop();
			measurementMachine.ReInitialize( suspend );
			bool isOpen = false;
			try
			{
				// isOpen tells the finally block whether Close must be called.
				currentSetup = (IStorageOpenSetup)setupFile.Open( FileAccess.Read );
				isOpen = true;
			}
			catch( Exception e )
			{
				string exceptionText = string.Format( "Could not open setup file: {0}", setupFile.FullPath );
				DebugPrint.Trace( exceptionText );
				// On an open failure the windscreen parameters are reconnected before the
				// exception leaves, because the finally block below has not been reached yet.
				measurementMachine.ConnectWindScreenParameters();
				throw new InvalidOperationException( exceptionText, e );
			}
			// Unlike the static loader, this one does not register the system save group, so
			// system parameters are not changed by this read.
			currentSetup.AddGroup( setupParameterGroup );
			currentSetup.AddGroup( inputParameterGroup );
			currentSetup.AddGroup( inputParameterGroupCh2 );
			currentSetup.AddGroup( outputParameterGroup );
			currentSetup.AddGroup( soundRecordingParameterGroup );
			currentSetup.AddGroup( triggerInputSetupParameterGroup );
			// Transducer settings are read only when the caller asks for them; the static loader
			// always reads them.
			if (loadTransducer)
			{
				currentSetup.AddGroup(model.TransducerParameterGroup);
				currentSetup.AddGroup(model.TransducerParameterGroupCh2);
			}
			currentSetup.AddGroup( reverberationTimeSetupParameterGroup );
			currentSetup.AddGroup( generatorSetupParameterGroup );
			
			try
			{
				// Frequency validation is disabled inside the try, so the finally block always
				// re-enables it once it has been disabled.
				this.DisableFrequencyParameterValidation();
				currentSetup.ReadFromStorageSetup();
			}
			catch( Exception e )
			{
				string exceptionText = string.Format( "Could not read set-up from file: {0}", setupFile.FullPath );
				DebugPrint.Trace( exceptionText );
				throw new InvalidOperationException( exceptionText, e );
			}
			finally
			{
				// The sensitivity adjustment here uses the model's system parameters for the
				// physical unit and for both channels' sensitivities.
				if( isOpen )
				{
					currentSetup.Close();
				}
				// Account for localized reference level (dB computation method, Pa/V). This is independent of any coupling model in use.
				BasicEnvModel.AdjustSesitivityUnitOutput( model.SystemParameters[Parameters.ParameterPhysicalUnit],
														  model.SystemParameters[Parameters.ParameterTransducerNominalSensitivity],
														  model.SystemParameters[Parameters.ParameterCalibrationSensitivity] );
				BasicEnvModel.AdjustSesitivityUnitOutput( model.SystemParameters[Parameters.ParameterPhysicalUnit],
														  model.SystemParameters[Parameters.ParameterTransducerNominalSensitivity + Model.ChannelName(TChannels.Ch2)],
														  model.SystemParameters[Parameters.ParameterCalibrationSensitivity + Model.ChannelName(TChannels.Ch2)] );

				// Frequency validation is re-enabled, windscreen parameters are reconnected and
				// both channels' full-scale levels are updated, even when the read failed.
				this.EnableFrequencyParameterValidation();
				measurementMachine.ConnectWindScreenParameters();
				measurementMachine.UpdateFullScale(TChannels.Ch1);
				measurementMachine.UpdateFullScale(TChannels.Ch2);
			}
		}

		/// <summary>
		/// Sets the template identity fields from the static properties below; the application
		/// description includes the version string found in the model's version information.
		/// </summary>
		protected override void RegisterTemplateType()
		{
			this.templateType = TemplateModelTemplateType;
			this.templateTypeName = TemplateModelTemplateTypeName;
			this.templateTypeVersion = TemplateModelTemplateTypeVersion;
			this.applicationDescription = "BZ7227 Version " + model.VersionInformation["BZ7227"];
		}

		internal static String TemplateModelTemplateType
		{
			get
			{
				// Builds an assembly-qualified type name, the full type name, a comma and the
				// assembly's full name, which is the form Type.GetType resolves.
				Type type = typeof( ReverberationTimeModel );
				return( type.FullName + ", " + type.Assembly.FullName );

			}
		}

		/// <summary>
		/// Type name "RT" and version "0.1" are the template identity values used by
		/// RegisterTemplateType.
		/// </summary>
		internal static string TemplateModelTemplateTypeName { get { return "RT"; } }

		internal static string TemplateModelTemplateTypeVersion { get { return "0.1"; } }

		#endregion // Public utility functions

			#region CreateParameters

		/// <summary>
		/// Create the recorded save data and place it in the input collection.
		/// </summary>
		/// <param name="model">Pointer to the template model support.</param>
		/// <param name="parameters"> the collection to put theme in</param>
		/// <param name="parameters"> the output collection to use</param>
		public static void CreateSaveParameters( ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// Builds the base save parameters and then the reverberation-specific ones. The
			// axis-descriptor list is collected into a local collection that is then dropped.
			BasicEnvModel.CreateSaveParameters( model, parameters, outputParameters );

			
			IParameterCollection updateAxisDescriptorParameters = new ParameterCollection();
			ReverberationTimeModel.CreateExtraSaveParameters(model, parameters, outputParameters, updateAxisDescriptorParameters);


		}

			/// <summary>
		/// Create the recorded save data and place it in the input collection.
		/// </summary>
		/// <param name="model">Pointer to the template model support.</param>
		/// <param name="parameters"> the collection to put theme in</param>
		/// <param name="parameters"> the output collection to use</param>
		public static void CreateSaveParameters( ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, IParameterCollection updateAxisDescriptorParameters)
		{
			// Same as the three-argument overload, but the axis-descriptor parameters go into the
			// caller's collection. The constructor uses this form to fill
			// updateAxisDescriptorParameters.
			BasicEnvModel.CreateSaveParameters( model, parameters, outputParameters );
			ReverberationTimeModel.CreateExtraSaveParameters(model, parameters, outputParameters, updateAxisDescriptorParameters);


		}

		/// <summary>
		/// Creates the ones that specific saveParameters add
		/// </summary>
		/// <param name="model"></param>
		/// <param name="parameters"></param>
		/// <param name="outputParameters"></param>
		/// <param name="updateAxisDescriptorParameters"></param>
		public static void CreateExtraSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, IParameterCollection updateAxisDescriptorParameters)
		{

			// The decay array is Int16 in hundredths of a dB shown as dB. Validation is off and
			// AlwaysUpdate on, as for all the array outputs added to the axis list here.
			IParameter p =	BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "ReverberationDecay", (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			p.Validating = false;
			p.AlwaysUpdate = true;
			updateAxisDescriptorParameters.Add(p);
			


			// Each reverberation parameter name except NoneName gets three saved arrays: values,
			// status named name + Status and regression named name + Regression.
			// BackupDataParallel and MergeDataSerial look these up by name.
			foreach( string parameterNames in ReverberationTimeSetupParameterGroup.rtParamNames )
			{
				if(parameterNames != BasicEnvModel.NoneName)  
				{
					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units );
					p.Validating = false;
					p.AlwaysUpdate = true;
					updateAxisDescriptorParameters.Add(p);

					// Status arrays use Int32 and have no units, unlike the Int16 value arrays.
					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.Status, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int32, null, null );
					p.Validating = false;
					p.AlwaysUpdate = true;
					updateAxisDescriptorParameters.Add(p);


					// Regression arrays have the same declared length as the decay array.
					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.Regression, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, null, null );
					p.Validating = false;
					p.AlwaysUpdate = true;
					updateAxisDescriptorParameters.Add(p);
				}
			}

			// The transducer details, calibration and level-shadow values are saved with each
			// recording, each with default user-object info and localized by name.
			p = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "TransducerSerialNo", 0, ParameterDataType.String, null, null);
			BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
			model.Localization.Localize(p, p.Name);

			p = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CalibrationSensitivity", 0, ParameterDataType.Double, ModelUnits.UnitVPerPa, ModelUnits.UnitmVPerPa);
			BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
			model.Localization.Localize(p, p.Name);

			p = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CalibrationTime", 0, ParameterDataType.DateTimeZone, null, null);
			// Without a calibration the time is undefined; it is saved as DateTime.MinValue in the zone at index 1.
			p.UndefinedValue = new DateTimeZone(DateTime.MinValue, PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.GetTimeZoneByIndex(1), false);
			BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
			model.Localization.Localize(p, p.Name);

			p = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "TransducerPreampSerialNo", 0, ParameterDataType.String, null, null);
			BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
			model.Localization.Localize(p, p.Name);

			// The shadow levels are stored under their own names but take their local names and
			// localization from the live FullScaleLevel and MaxInputLevel parameters. Both are 140
			// when undefined.
			p = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "FullScaleLevelShadow", 0, ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
			BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
			p.UndefinedValue = 140d;
			((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = Parameters.FullScaleLevelName;
			model.Localization.Localize(p, Parameters.FullScaleLevelName);

			// The max-input shadow is updated from FullScaleLevelAfterChangeHandler whenever a
			// full-scale level changes on a channel in use.
			p = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "MaxInputLevelShadow", 0, ParameterDataType.Double, ModelUnits.UnitdB, ModelUnits.UnitdB);
			BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
			p.UndefinedValue = 140d;
			((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = Parameters.MaxInputLevelName;
			model.Localization.Localize(p, Parameters.MaxInputLevelName);
		}


		/// <summary>
		/// Builds one clone per parameter, keeping the order of the source collection.
		/// </summary>
		public static void CreateSaveParametersClone(IParameterCollection parameters, IParameterCollection parametersClone)
		{
			// A second list of save parameters is created - to avoid that changes in
			// range or undefined status affect the basicenvmodel.
			for( int i = 0; i < parameters.Count; i++ )
			{
				// Each clone takes only the name, data type, array rank flag, Validating and
				// AlwaysUpdate. Value, range and undefined state are not copied.
				string             name     = parameters[i].Name;
				PRIROLOR.Platform.Data.DataType type     = parameters[i].DataFormatDataType;
				// Rank is reduced to a flag: 1 for any array parameter and 0 for a scalar.
				int                isArray  = parameters[i].Rank > 0 ? 1 : 0;
				IParameter         parameter = ParameterFactory.CreateParameter( name, type, isArray, true );
				parameter.UserObject = new UserObject(); 
				((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject(); 
				// Each clone gets new user objects, so user-object settings on the originals do
				// not appear on the clones.
				parameter.Validating	 = parameters[i].Validating;
				parameter.AlwaysUpdate	 = parameters[i].AlwaysUpdate;
				parametersClone.Add( parameter );
			}
		}

		/// <summary>
		/// Create the data that is only calculated during the measurement and is thus 
		/// not allowed to be placed in file storage.
		/// </summary>
		public static void CreateNoSaveParameters( ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, IParameterCollection roomParameters, IParameterCollection updateAxisDescriptorParameters)

		{
			// Creates the outputs that are computed during measurement and are never written to
			// storage, adding each to both parameters and outputParameters.
			BasicEnvModel.CreateNoSaveParameters(model, parameters, outputParameters );
			BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "LACF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB );
			BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "LCZF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB );
			BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "LACF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB );
			BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "LCZF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB );

			// A parameter that gives the state of the statemachine is added.
			string delegateName = "MeasurementMachine";
			// The state-machine output is an enum whose allowed values are the listed
			// RTMeasurementStateMachine states. It starts undefined.
			int mType = (int)ParameterDataType.Enum;
			IParameter p;
			p = ParameterFactory.CreateScalarParameter( delegateName, (ParameterDataType)mType, new object[] {
				RTMeasurementStateMachine.States.Error ,
				RTMeasurementStateMachine.States.Halted ,
				RTMeasurementStateMachine.States.Stopped ,
				RTMeasurementStateMachine.States.RunningImpulse ,
				RTMeasurementStateMachine.States.RunningInterrupted ,
				RTMeasurementStateMachine.States.Stored ,
				RTMeasurementStateMachine.States.wfstore ,
				RTMeasurementStateMachine.States.wfpause ,
				RTMeasurementStateMachine.States.wfpauseStore ,
				RTMeasurementStateMachine.States.Escape ,
				RTMeasurementStateMachine.States.Buildup ,
				RTMeasurementStateMachine.States.WaitForTrigger ,
				RTMeasurementStateMachine.States.Stopped ,
				RTMeasurementStateMachine.States.Paused,
				RTMeasurementStateMachine.States.PausedBeforeStore
				} );
			p.UserObject = new UserObject();
			if( model != null)
			{// To avoid breaking client/server functionality.
				 model.Localization.Localize( p, p.Name );
			}
			// The parameter is undefined until the machine reports a state.
			p.Undefined = true; // when nothing ia available
			((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject();
			parameters.Add( p );
			outputParameters.Add( p );

			// ProgressIndicator is a Boolean output that starts false.
			p = ParameterFactory.CreateScalarParameter("ProgressIndicator", ParameterDataType.Boolean);
			p.UserObject = new UserObject();
			if (model != null)
			{// To avoid breaking client/server functionality.
				model.Localization.Localize(p, p.Name);
			}
			p.ValueBoolean = false; // The the progress indicator changes when an output is received.
			((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject();
			parameters.Add(p);
			outputParameters.Add(p);

			// Both CPB spectra are sized by MeasurementDataLengths.CPBSpectrumLength rather than
			// the decay length.
			BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF(100ms)", MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF", MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

			// The averaged room decay and the per-name room-average arrays below are also added to
			// roomParameters, with their base local name set to their own name.
			p =	BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "ReverberationDecayRoomAverage", (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, null, null );
			((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;
			roomParameters.Add(p);

			// For each reverberation name except NoneName this creates relation spectrum and
			// status arrays, room-average arrays, and scalar average values with their status.
			foreach( string parameterNames in ReverberationTimeSetupParameterGroup.rtParamNames )
			{
				if(parameterNames != BasicEnvModel.NoneName)  
				{
					BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RelationSpectrum, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units );
					BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RelationStatus, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int32, null, null );

					// Room averages use Int16 in Units100 shown as Units, like the per-relation
					// values.
					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RoomAverage, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units );
					BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)0, (EDisplayType)0);
					BasicEnvModel.AddUserObjectInfo(p, parameterNames + Parameters.RoomAverage, "", "");
					((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;
					roomParameters.Add(p);

					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RoomAverageStatus, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int32, null, null );
					((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;
					roomParameters.Add(p);

					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RoomAverageRegression, (int)ArrayLength.LengthReverberationDecay, ParameterDataType.Int16, null, null );
					((BasicEnvUserObject)((UserObject)p.UserObject).SpecificUserObject).BaseLocalName = p.Name;
					roomParameters.Add(p);

					// Average and room-average scalars have length 0, making them single values
					// rather than per-band arrays.
					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.Average, 0, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units );
					BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)(268435479), (EDisplayType)0);
					BasicEnvModel.AddUserObjectInfo(p, parameterNames + Parameters.Average, "", "");

					BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.StatusAverage, 0, ParameterDataType.Int32, null, null );

					p = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RoomAverageAverage, 0, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units );
					BasicEnvModel.AddBasicEnvUserObjectInfo(p, EParameterType.None, (EParameterGroup)(268435479), (EDisplayType)0);
					BasicEnvModel.AddUserObjectInfo(p, parameterNames + Parameters.RoomAverageAverage, "", "");

					BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, parameterNames + Parameters.RoomAverageStatusAverage, 0, ParameterDataType.Int32, null, null );
				}
			}

			// The torealtime machine might be true before actual data is ready...
			IParameter toRealTime = BasicEnvModel.CreateAddSimpleOutputParameter( model.Localization, parameters, outputParameters, "RelationsLoaded", 0, ParameterDataType.Boolean, null, null );
			// RelationsLoaded starts defined and false, with AlwaysUpdate on.
			toRealTime.AlwaysUpdate = true;
			toRealTime.Undefined = false;
			toRealTime.Value = false;

			// Full scale and max input levels for both channels
			p = ParameterFactory.CreateScalarParameter( Parameters.FullScaleLevelName, ParameterDataType.Double );
			// The full-scale and max-input levels for both channels are scalar doubles in dB with
			// validation off and 140 as the undefined value. Only the full-scale ones have
			// AlwaysUpdate on.
			p.UnitOutput = ModelUnits.UnitdB;
			p.UserObject = new UserObject();
			p.Validating = false;
			p.UndefinedValue = 140d;
			p.AlwaysUpdate = true;
			((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject( p.Name );
			if( model != null )
			{
				model.Localization.Localize( p, p.Name );
			}
			parameters.Add( p );
			outputParameters.Add( p );

			// The max-input levels set both Unit and UnitOutput to dB; the full-scale levels set
			// only UnitOutput.
			p = ParameterFactory.CreateScalarParameter( Parameters.MaxInputLevelName, ParameterDataType.Double );
			p.Unit = ModelUnits.UnitdB;
			p.UnitOutput = ModelUnits.UnitdB;
			p.UserObject = new UserObject();
			p.Validating = false;
			p.UndefinedValue = 140d;
			((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject( p.Name );
			if( model != null )
			{
				model.Localization.Localize( p, p.Name );
			}
			parameters.Add( p );
			outputParameters.Add( p );

			// Channel 2 names are the base names with Model.ChannelName(TChannels.Ch2) appended,
			// which is the name the constructor and Dispose use to hook the channel 2 handler.
			p = ParameterFactory.CreateScalarParameter( Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double );
			p.UnitOutput = ModelUnits.UnitdB;
			p.UserObject = new UserObject();
			p.Validating = false;
			p.UndefinedValue = 140d;
			p.AlwaysUpdate = true;
			((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject( p.Name );
			if( model != null )
			{
				model.Localization.Localize( p, p.Name );
			}
			parameters.Add( p );
			outputParameters.Add( p );

			p = ParameterFactory.CreateScalarParameter( Parameters.MaxInputLevelName + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double );
			p.Unit = ModelUnits.UnitdB;
			p.UnitOutput = ModelUnits.UnitdB;
			p.UserObject = new UserObject();
			p.Validating = false;
			p.UndefinedValue = 140d;
			((UserObject)p.UserObject).SpecificUserObject = new BasicEnvUserObject( p.Name );
			if( model != null )
			{
				model.Localization.Localize( p, p.Name );
			}
			parameters.Add( p );
			outputParameters.Add( p );
		}

		/// <summary>
		/// Runs the base handling first, then copies the new full-scale level and the current
		/// max-input level into the shadow outputs that are saved with recordings.
		/// </summary>
		protected override void FullScaleLevelAfterChangeHandler( object sender, ParameterEventArgs eventArgs )
		{
			base.FullScaleLevelAfterChangeHandler(sender, eventArgs);
			// A sender that is not an IParameter is ignored after the base call.
			IParameter p = sender as IParameter;
			if (p == null)
			{
				return;
			}

			// Only value changes and defaulted values update the shadows; undefined changes and
			// any other part return without action.
			switch( eventArgs.Part )
			{
				case ParameterChange.Defaulted: // From wrapper
				case ParameterChange.Value:
				{
					// Ch2
					TChannels ch = Model.GetChannel(p.Name);

					// The shadows are updated only when the sender's channel is in use. The
					// max-input shadow always takes the MaxInputLevelName value, whichever channel
					// changed.
					if (model.ValidChannelUsed(ch))
					{
						// Normal FullScaleLevel update:
						model.OutputParameters[Parameters.FullScaleLevelShadowName].Value = p.ValueDouble;
						// Update MaxInputScaleLevel:
						model.OutputParameters[Parameters.MaxInputLevelShadowName].Value = model.OutputParameters[Parameters.MaxInputLevelName].ValueDouble;
					}
					return;
				}
				// Undefined and undefined-value changes leave the shadows as they are.
				case ParameterChange.UndefinedValue:
				case ParameterChange.Undefined:
				{
					return;
				}
			} // switch( eventArgs.Part )
			return;
		}

		/// <summary>
		/// Read-only access to the collections built in the constructor and to the post-processor.
		/// SaveParameters returns the same collection as the saveParameters field.
		/// </summary>
		[CLSCompliantAttribute( false )]
		public IParameterCollection SaveParameters	{			get { return saveParameters; }		} // New dependent collection for RT
		[CLSCompliantAttribute( false )]
		public IParameterCollection SaveParametersClone { get { return saveParametersClone; } }
		[CLSCompliantAttribute( false )]
		public IParameterCollection RoomParameters { get { return roomParameters; } }
		[CLSCompliantAttribute( false )]
		public IParameterCollection UpdateAxisDescriptorParameters { get { return updateAxisDescriptorParameters; } }
		[CLSCompliantAttribute( false )]
		public RTPostProcessing RTPostProcessing { get { return rTPostProcessing; } }



		#endregion // Private utility methods It is same as model.OutputParameters

		#region Events and delegates
		/// <summary>
		/// Rebuilds the RelationSelector value list from the working project's "T2" function and
		/// moves the selection if it is no longer valid. Nothing happens without a working project
		/// or "T2" function.
		/// </summary>
		public void UpdateRelationSelectorValueDomain()
		{

			// The working project is read from the setup parameters rather than from
			// CurrentFunctionProject, so it also works for the temporary project during a session.
			IPersistentDataFunctionProject workingProject = model.SetupParameters[Parameters.WorkingProjectName].Value as IPersistentDataFunctionProject;
			IPersistentDataFunction        function       = (workingProject != null) ? workingProject.Functions["T2"] : null;

			if( (workingProject != null) && (function != null) )
			{
				IParameter measurementFlow = model.SetupParameters[Parameters.MeasurementFlowName];
				int receiverCount = function.Receivers.Count;
				int sourceCount = function.Sources.Count;
				bool mapBased = (MapBased)model.SetupParameters[Parameters.MapBased].Value == MapBased.on;

				// In map-based mode the list is built from every source-receiver name pair, in
				// measuring order; otherwise it lists the stored relations.
				if (mapBased)
				{
					bool measAll = (MeasAllPos)model.SetupParameters[Parameters.MeasAllPos].Value == MeasAllPos.on;
					int noPosPerSource = model.SetupParameters[Parameters.NoPosPerSource].ValueInt32;
					IParameter relationSelector = model.SetupParameters[Parameters.RelationSelectorName];
					string currentSelectedParam = relationSelector.ValueString;
					// Expected list length: sources times receivers with MeasAllPos on, otherwise
					// sources times positions per source. Example: 2 sources, 3 receivers,
					// MeasAllPos on gives 6 entries.
					int lengthOfAllStringArrays = sourceCount * ( measAll ? receiverCount : noPosPerSource ); // If MeasAll, then geometrylength * sourcelength else srclength * noPosPerSource


					// With MeasAllPos off the receiver count must equal sources times positions
					// per source. Example: 2 sources and 3 positions per source need 6 receivers;
					// with any other count the list is left unchanged.
					if( !measAll )
					{
						if( receiverCount != lengthOfAllStringArrays ) // If not this, there's no point in displaying anything.
						{
							return;
						}
					}

					// Now Relations are in measuring orders 1 - x, the geometries can be both after measurements has begun (when partially measured map is loaded)
					// and after measurements has finished (when sessions is loaded. A check for whether x measurements are available must be done etc.

					// Check whether unfinished measurements - the "SxRy" label is active - if so, it should be in the ordered value domain. Might look like (--> "S3R4")

					bool temporaryExists = false;
					string temporaryMeasurementNameByConvention = "";
					
					// When a temporary "SxRy" relation exists, its MeasurementName marks where
					// "SxRy" is inserted in the list.
					if (function.Relations.Count > 0)
					{
						if (function.Relations["SxRy"] != null)
						{
							temporaryExists = true;
							temporaryMeasurementNameByConvention = function.Relations["SxRy"].MeasurementName;
						}
					}


					if (temporaryExists == true)
					{
						// One extra slot is reserved for the "SxRy" entry.
						lengthOfAllStringArrays += 1;
					}

					
				
					// Fill out the valueDomain with all the names:
					IValueDomainExplicitList valueDomainList = (IValueDomainExplicitList)(relationSelector.ValueDomain.Elements[0]);

					// The array has at least one slot. Element 0 starts as "" and is replaced by
					// the first name when there is one.
					object[] measNames = new object[lengthOfAllStringArrays > 0 ? lengthOfAllStringArrays : 1]; // Add the default valuedomain of "" when no measurements can be made
					int count = 0;

					measNames[count] = "";

					// ReceiversFirst with MeasAllPos on lists receiver by receiver, each with
					// every source. With sources S1, S2 and receivers R1, R2 this gives S1R1,
					// S2R1, S1R2, S2R2. "SxRy" follows the name matching the temporary relation.
					if( measAll && (MeasurementFlow)measurementFlow.Value == MeasurementFlow.ReceiversFirst )
					{
						for( int receiverCounter = 0; receiverCounter < receiverCount; receiverCounter++ )
						{
							for( int sourceCounter = 0; sourceCounter < sourceCount; sourceCounter++ )
							{


								string measurementName = (workingProject.Functions["T2"].Sources[sourceCounter] as IPersistentDataSourceReceiverNode).Name + (workingProject.Functions["T2"].Receivers[receiverCounter] as IPersistentDataSourceReceiverNode).Name;

								measNames[count] = measurementName;

								count++;
								if (measurementName == temporaryMeasurementNameByConvention)
								{
									measNames[count] = "SxRy";
									count++;
								}
							}
						}
					}
					else
					{
						// Source by source otherwise, giving S1R1, S1R2, S2R1, S2R2 in the example
						// above. Without MeasAllPos only receivers whose Source equals the
						// source's name are listed.
						for( int sourceCounter = 0; sourceCounter < sourceCount; sourceCounter++ )
						{
							for( int receiverCounter = 0; receiverCounter < receiverCount; receiverCounter++ )
							{
								// A receiver is paired with a source only when MeasAllPos is on or
								// the receiver's Source matches the source's name.
								if( measAll || workingProject.Functions["T2"].Receivers[receiverCounter].Source == (workingProject.Functions["T2"].Sources[sourceCounter] as IPersistentDataSourceReceiverNode).Name ) // Probably source must be measured in an mapped measurement to be allowed to turn it around
								{

									string measurementName = (workingProject.Functions["T2"].Sources[sourceCounter] as IPersistentDataSourceReceiverNode).Name + (workingProject.Functions["T2"].Receivers[receiverCounter] as IPersistentDataSourceReceiverNode).Name;
									measNames[count] = measurementName;
									count++;
									if (measurementName == temporaryMeasurementNameByConvention)
									{
										measNames[count] = "SxRy";
										count++;
									}
								}
							}
						}
					}

					// If "SxRy" was selected but no temporary relation remains, the entry before
					// "SxRy" in the old list is chosen. Example: old list S1R1, S1R2, SxRy gives
					// S1R2. When "SxRy" was at index 0 or 1 no fallback is chosen here.
					string newSelectedParam = "";
					if (currentSelectedParam == "SxRy" && !temporaryExists)
					{
						for (int counter = 0; counter < ((object[])valueDomainList.ListValues).Length; counter++ )
						{
							if ((string)((object[])valueDomainList.ListValues)[counter] == currentSelectedParam)
							{
								if (counter > 1)
								{
									newSelectedParam = (string)((object[])valueDomainList.ListValues)[counter - 1];
									break;
								}
							}
						}
					}
					// The new list replaces the old one before any new value is assigned, so the
					// assignment is checked against the new list.
					valueDomainList.ListValues = measNames;

					// Use the first in the list if existing measurement
					// Check if the a new Value is needed this could be
					// if the current selection in Relationselector is ""
					
					if( newSelectedParam != "" )
					{
						relationSelector.Value = newSelectedParam;
					}
					else
					{
						// An empty selection takes the first name when entries are expected; a
						// selection no longer in the list is reset to the first entry.
						if( currentSelectedParam == "" && lengthOfAllStringArrays > 0 )
						{
							relationSelector.Value = measNames[0];
						}
						else
						{

							// Validate is checked against the value domain after the new list is
							// in place.
							if( !relationSelector.ValueDomain.Validate( currentSelectedParam ) )
							{

								relationSelector.Value = measNames[0];
							}
								
						}
					}
					
				}
				else
				{
					// Outside map-based mode the list holds the stored names directly, with no
					// "SxRy" insertion.
					IParameter relationSelector = model.SetupParameters[Parameters.RelationSelectorName];
					string currentSelectedParam = relationSelector.ValueString;
					
					int relationCount = 0;
					IValueDomainExplicitList valueDomainList = (IValueDomainExplicitList)(relationSelector.ValueDomain.Elements[0]);

					// Fill out the valueDomain with all the names:
					int lengthOfAllStringArrays = 0;
					object[] measNames = null;
					// With no functions in the working project, the list is taken from the names
					// of the nodes in its storage folder.
					if( workingProject.Functions.Count == 0 ) 
					{
						// If no project is selected, the valuedomain should be all the selected names within the template folder
						if (workingProject.StorageFolder.Nodes.Count > 0)
						{
							IStorageNodeCollection nodes = workingProject.StorageFolder.Nodes;

							lengthOfAllStringArrays = nodes.Count;
							measNames = new object[lengthOfAllStringArrays > 0 ? lengthOfAllStringArrays : 1]; // Add the default valuedomain of "" when no measurements can be made
							measNames[relationCount] = "";
							for (int receiverCounter = 0; receiverCounter < nodes.Count; receiverCounter++)
							{
								measNames[relationCount] = nodes[receiverCounter].Name;
								relationCount++;
							}
						}
					}
					else
					{
						// Otherwise the list is the "T2" relation names in relation order, and
						// element 0 starts as "" only to be replaced when a relation exists.
						lengthOfAllStringArrays = function.Relations.Count;
						relationCount = 0;
						measNames = new object[lengthOfAllStringArrays > 0 ? lengthOfAllStringArrays : 1]; // Add the default valuedomain of "" when no measurements can be made
						measNames[relationCount] = "";
						for( int receiverCounter = 0; receiverCounter < function.Relations.Count; receiverCounter++ )
						{
							measNames[relationCount] = function.Relations[receiverCounter].Name;
							relationCount++;
						}
					}

					// Assigned before the selection checks, so validation uses the new list, as in
					// the map-based branch.
					valueDomainList.ListValues = measNames;

					// Use the first in the list if existing measurement
					// Check if the a new Value is needed this could be
					// if the current selection in Relationselector is ""
					if( currentSelectedParam == "" && lengthOfAllStringArrays > 0 )
					{
						relationSelector.Value = measNames[0];
					}
					else
					{

						if( !relationSelector.ValueDomain.Validate( currentSelectedParam ) )
						{

							relationSelector.Value = measNames[0];
						}
								
					}
				}
			}



		}



		/// <summary>
		/// Handles data changed events fired from either the Explorer or the Recorder.
		///	<br>The model is opened during the callback from persistent data, as Explorer calls back to the BasicEnv, and the command to open is only queued.</br>
		///	<br>For the recorder a data changed event can be seen as opening a project event.</br>
		///	<br>PersistentDataChangedEvent are based in the items created through CreateBegin CreateEnd methods.</br>
		/// <list type="bullet|number|table">
		///		<item>
		///		<term>Project events</term>
		///		<description>Project renamed, Project deleted, Project moved, Project edited</description>
		///		</item>
		///		<item>
		///		<term>Source events</term>
		///		<description>Source created, Source deleted</description>
		///		</item>
		///		<item>
		///		<term>Receiver events</term>
		///		<description>Receiver created, Receiver deleted</description>
		///		</item>
		///		<item>
		///		<term>Recording events</term>
		///		<description>Recording created, Recording edited</description>
		///		</item>
		/// </list>
		/// </summary>
		/// <param name="objectType">Description of object that has changes.</param>
		/// <param name="changedObject">The object that has changed.</param>
		/// <param name="eventType">What kind of event it is. Created etc. The type depend on the changedObject.</param>
		/// <param name="oldFullPath">Set for some objects to be the the full path of the item before the event occurred.</param>
		/// <param name="userObject">The UserObject created by BasicEnv code. It is the UserObject from the container the event occurred in.</param>
		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			#region Active test - Model IsActive.

			// Periodically notifications of create/edit/delete project are received.

			if (!Active)
			{
				return;
			}

			#endregion // Active test - Model IsActive.

			// Events are ignored while the model is inactive. Otherwise each object type handles
			// only the event kinds tested below.
			switch (objectType)
			{	

				case PersistentDataObjectType.Project:
				{
					// Renames and relation changes on the project rebuild the selector list.
					// Renames and relation deletions also mark the template dirty.
					if( (PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.Renamed ||
						(PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.RelationDeleted ||
						(PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.RelationAdded )
					{


						this.UpdateRelationSelectorValueDomain();
						
						if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.Renamed || (PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.RelationDeleted)
						{
							model.SystemParameters["TemplateDirty"].SetValue(true);
						}
					}
					// An added relation reloads the relation parameters and re-applies the current
					// RelationSelector value through the machine's handler.
					if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.RelationAdded)
					{
						(this.measurementMachine as MeasurementMachineReverberationTime).LoadRelationParameters();
						(this.measurementMachine as MeasurementMachineReverberationTime).RelationSelector_AfterChange(
							this.model.SetupParameters["RelationSelector"],
							new ParameterEventArgs(ParameterChange.Value));
					}
					// An added annotation only sets doSaveMetadata, so the metadata is written on
					// the next SaveToProject.
					if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.AnnotationAdded)
					{
						this.doSaveMetadata = true;
					}
				}
					break;

				case PersistentDataObjectType.Source:
				{
					// A created source rebuilds the selector list and marks the template dirty; a
					// temporary source only marks it dirty. Receivers follow the same rules.
					if( (PersistentDataSourceEventType)eventType == PersistentDataSourceEventType.Created )
					{
						this.UpdateRelationSelectorValueDomain();
						model.SystemParameters["TemplateDirty"].SetValue(true);
					}
					else if ((PersistentDataSourceEventType)eventType == PersistentDataSourceEventType.Temporary)
					{
						model.SystemParameters["TemplateDirty"].SetValue(true);
					}

				}
					break;


				case PersistentDataObjectType.Receiver:
				{
					if( (PersistentDataReceiverEventType)eventType == PersistentDataReceiverEventType.Created )
					{
						this.UpdateRelationSelectorValueDomain();
						model.SystemParameters["TemplateDirty"].SetValue(true);
					}
					else if ((PersistentDataReceiverEventType)eventType == PersistentDataReceiverEventType.Temporary)
					{
						model.SystemParameters["TemplateDirty"].SetValue(true);
					}
				}
					break;


				case PersistentDataObjectType.Relation:
				{
					// A created relation rebuilds the selector list; an excluded relation reloads
					// the relation parameters.
					if( (PersistentDataRelationEventType)eventType == PersistentDataRelationEventType.Created )
					{
						// Update the valueDomain:
						this.UpdateRelationSelectorValueDomain();
					}
					else if( (PersistentDataRelationEventType)eventType == PersistentDataRelationEventType.Excluded )
					{
						(this.measurementMachine as MeasurementMachineReverberationTime).LoadRelationParameters();
					}

				}
					break;
			}
		}

		/// <summary>
		/// Only "Save" can be refused. Every other command is allowed.
		/// </summary>
		public override bool CommandAllowed(string cmdName)
		{
			// With AutoSave on, a manual Save is refused unless the machine state is Paused, and
			// the machine gives no-feedback GUI feedback.
			if (cmdName == "Save" && RTMeasurementStateMachine.States.Paused != (RTMeasurementStateMachine.States)model.OutputParameters["MeasurementMachine"].Value && AutoSave.on == (AutoSave)model.SetupParameters["AutoSave"].Value)
			{
				this.measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
				return false;
			}
			return true;
		}


		#endregion // Events and delegates
	}
}
