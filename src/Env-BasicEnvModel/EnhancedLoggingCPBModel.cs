/*
 * Builds and runs the enhanced-logging CPB template model. The constructor creates the setup
 * parameter groups and connects each to the model's shared setup collection. It then fills the
 * save and no-save output parameters, builds the measurement machine and the post-processing
 * objects, registers the user commands and hooks parameter change events. SaveSetup and the
 * instance LoadSetup write and read those same group instances, and a load stops and reinitialises
 * the measurement machine around the read. The static LoadSetup reads a setup file into
 * caller-supplied collections through fresh local groups, and Dispose removes the handlers the
 * constructor attached.
 */
using System;
using System.IO;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

// NOTE ALWAYS make sure src/util/BasicEnvLib/CurrentVersion.cs has the version number aligned with anything done in
// this model. e.g. adding a parameter require a minor version update.

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Implementation of the story of a basic <see cref="EnhancedLoggingCPBModel"/>.
	/// </summary>
	public class EnhancedLoggingCPBModel : LoggingCPBModel, IBasicEnvTemplateModel
	{
		/// <summary>
		/// Names of the CPB setup and output parameters of the template.
		/// </summary>
		public const string CPBBandwidthName = "CPBBandwidth";
		/// <summary>
		/// The four Group/Report pairs below are passed to CreateExtraEnhancedNoSaveParameters,
		/// which adds one Report-index output parameter per pair. CPBBandwidthName is the single
		/// entry of lockParamNames, and its text also appears as a literal in the
		/// SetupParameterGroups XML, so renaming the constant would not rename the XML entry.
		/// </summary>
		public const string CPBSILGroupName = "CPBSIL-Group";
		public const string CPBSILReportName = "CPBSIL-Report";
		public const string CPBPSILGroupName = "CPBPSIL-Group";
		public const string CPBPSILReportName = "CPBPSIL-Report";
		public const string CPBSIL3GroupName = "CPBSIL3-Group";
		public const string CPBSIL3ReportName = "CPBSIL3-Report";
		public const string CPBTaiSILGroupName = "CPBTaiSIL-Group";
		public const string CPBTaiSILReportName = "CPBTaiSIL-Report";

		/// <summary>
		/// Post processing of levels on an enhanced logging selected load.
		/// </summary>
		[System.CLSCompliant(false)]
		protected PostProcessingCpb enhancedLoggingPostProcessing;

		/// <summary>
		/// Post processing of levels on an enhanced logging selected load for occ.health.
		/// </summary>
		[System.CLSCompliant(false)]
		protected PostProcessingOccHealth enhancedLoggingPostProcessingOccHealth;


		// Parameters

		/// <summary>
		/// ParameterGroup which defines parameters in the measurement configuration of the enhanced logging template.
		/// </summary>
		protected EnhancedLoggingSetupParameterGroup enhancedLoggingSetupParameterGroup;

		/// <summary>
		/// ParameterGroup which defines parameters in the measurement configuration of the enhanced logging template.
		/// </summary>
		protected EnhancedLoggingSetupNoSaveParameterGroup enhancedLoggingSetupNoSaveParameterGroup;

		/// <summary>
		/// The parameter group for the timer trigger.
		/// </summary>
		protected TimerTriggerSetupParameterGroup timerTriggerSetupParameterGroup;

		/// <summary>
		/// The parameter group for the timer trigger level measurements 1.
		/// </summary>
		protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup1;

		/// <summary>
		/// The parameter group for the timer trigger level measurements 2.
		/// </summary>
		protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup2;

		/// <summary>
		/// The parameter group for the timer trigger level measurements 3.
		/// </summary>
		protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup3;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="model">Reference to the instrument model.</param>
		/// <param name="measurementsSupported">Do the templates support measurement.</param>
		public EnhancedLoggingCPBModel(ITemplateModelSupport model, bool measurementsSupported)
			: base(model, BasicEnvTemplateModel.EnhancedLoggingCPB, measurementsSupported)
		{
			// All parameter groups below are built with this one localization manager. Each group
			// is created and then connected to model.SetupParameters in the same step, so the
			// collection holds every group before any output parameter or measurement machine is
			// created further down.
			ILocalizationManager localization = model.Localization;

			// create and connect parameter groups that control the setup
			setupParameterGroup = new SetupParameterGroup(localization); // created for the first time
			// ConnectTo binds the group to the shared setup collection. SaveSetup and the instance
			// LoadSetup later add these same group instances to the open setup, so replacing a
			// field here without connecting it would write or read a group not bound to the
			// model's parameters.
			setupParameterGroup.ConnectTo(model.SetupParameters);
			// The SLM and CPB groups get true as their second argument here, while the static
			// LoadSetup builds the same group types with false when it reads a file into
			// collections that are not the model's own.
			slmParameterGroup = new SLMParameterGroup(localization, true); // created for the first time
			slmParameterGroup.ConnectTo(model.SetupParameters);
			cpbParameterGroup = new CPBParameterGroup(localization, true); // created for the first time
			cpbParameterGroup.ConnectTo(model.SetupParameters);
			// This enhanced logging group is written by SaveSetup and read by the instance
			// LoadSetup, unlike the no-save group created next.
			enhancedLoggingSetupParameterGroup = new EnhancedLoggingSetupParameterGroup(localization); // created for the first time
			enhancedLoggingSetupParameterGroup.ConnectTo(model.SetupParameters);
			// The no-save group is the only group whose constructor also receives
			// model.SetupParameters. SaveSetup and LoadSetup never add it, so its values live only
			// in memory and are not written to or restored from the setup file.
			enhancedLoggingSetupNoSaveParameterGroup = new EnhancedLoggingSetupNoSaveParameterGroup(localization, model.SetupParameters); // created for the first time
			enhancedLoggingSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);
			// Marker names and pre-marker time listed under the Markers XML group belong to this
			// group, which is saved and loaded with the others.
			loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(localization); // created for the first time
			loggingMarkerParameterGroup.ConnectTo(model.SetupParameters);

			// The SLM logging group and the CPB logging group created further down are both saved
			// and loaded, and they fill the logging selectors shown in the XML groups.
			loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(localization); // created for the first time
			loggingSlmSetupParameterGroup.ConnectTo(model.SetupParameters);
            
			// Four level trigger groups are built with indices 0 to 3. The XML views name their
			// parameters with no suffix for index 0 and suffixes 1, 2 and 3 for the others, for
			// example StartLevel, StartLevel1, StartLevel2, StartLevel3. The index 0 field is not
			// declared here, and Dispose in this class releases only the groups with indices 1 to
			// 3.
			internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(localization, 0); // created for the first file
			internalLevelTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);
			// Second level trigger group (index 1), matching the LevelTrigger2 XML group and its
			// BBParameter1 configuration.
			internalLevelTriggerSetupParameterGroup1 = new InternalLevelTriggerSetupParameterGroup(localization, 1); // created for the first file
			internalLevelTriggerSetupParameterGroup1.ConnectTo(model.SetupParameters);
			// Third level trigger group (index 2), matching LevelTrigger3 and BBParameter2.
			internalLevelTriggerSetupParameterGroup2 = new InternalLevelTriggerSetupParameterGroup(localization, 2); // created for the first file
			internalLevelTriggerSetupParameterGroup2.ConnectTo(model.SetupParameters);
			// Fourth level trigger group (index 3), matching LevelTrigger4 and BBParameter3.
			internalLevelTriggerSetupParameterGroup3 = new InternalLevelTriggerSetupParameterGroup(localization, 3); // created for the first file
			internalLevelTriggerSetupParameterGroup3.ConnectTo(model.SetupParameters);
			// The CPB logging setup group is saved and loaded right after the four level trigger
			// groups in both SaveSetup and LoadSetup.
			loggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(localization); // created for the first time
			loggingCpbSetupParameterGroup.ConnectTo(model.SetupParameters);
            
			// One input group is created per channel, Ch1 and Ch2, both taking the instrument
			// type. SaveSetup and LoadSetup handle the Ch1 group and then the Ch2 group.
			inputParameterGroup = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch1); // created for the first time
			inputParameterGroup.ConnectTo(model.SetupParameters);
			inputParameterGroupCh2 = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch2); // created for the first time
			inputParameterGroupCh2.ConnectTo(model.SetupParameters);

			// Output socket settings such as AuxOutput belong to the output group created here.
			outputParameterGroup = new OutputParameterGroup(localization, true); // created for the first time
			outputParameterGroup.ConnectTo(model.SetupParameters);
			// Statistics base and percentile settings are held by this group.
			statisticsParameterGroup = new StatisticsParameterGroup(localization, true); // created for the first time
			statisticsParameterGroup.ConnectTo(model.SetupParameters);
			// The sound recording group also takes the instrument type. RequiredLicense reads its
			// SoundRecordingModeName parameter to decide whether a sound recording license is
			// needed.
			soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, model.InstrumentType); // created for the first time
			soundRecordingParameterGroup.ConnectTo(model.SetupParameters);
			// The trigger input group is saved and loaded with the rest.
			triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localization); // created for the first time
			triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);
			// The occupational health setup group holds the exposure and reference time parameters
			// that the handlers registered further down listen to.
			occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localization); // created for the first time
			occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);
			// SaveSetup, LoadSetup, Dispose and RequiredLicense all null-check cpbTAParameterGroup
			// before use, and Dispose sets it to null. Code that runs after disposal therefore
			// skips this group instead of touching a released one.
			cpbTAParameterGroup = new CPBTAParameterGroup(localization, model.InstrumentType); // created for the first time
			cpbTAParameterGroup.ConnectTo(model.SetupParameters);
			
			// The timer trigger group is created like the others and is written last by SaveSetup
			// and read last by LoadSetup.
			timerTriggerSetupParameterGroup = new TimerTriggerSetupParameterGroup(localization);
			timerTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);
			// The noise group holds the day, evening and night hours and penalties listed in the
			// Noise Indicators XML group.
			noiseParameterGroup = new NoiseParameterGroup(localization);
			noiseParameterGroup.ConnectTo(model.SetupParameters);

			// The performance measurement starts only after the parameter groups exist. It ends at
			// the last line of the constructor, so it covers output parameter creation, the
			// measurement machine, post processing and command registration.
			ModelPerformance.Start(ModelPerformanceType.EnhancedLoggingCPBModelCreate);

			// The array has exactly two slots and is indexed with the integer values of
			// TChannels.Ch1 and TChannels.Ch2, so both channel values must fall in the range 0 to
			// 1 or these assignments throw. Both slots start out as null.
			profileContainerAnnotations = new PersistentDataProfileAnnotationContainer[2];
			profileContainerAnnotations[(int)TChannels.Ch1] = null;
			profileContainerAnnotations[(int)TChannels.Ch2] = null;

			// The output collection is read once and reused by every create call and
			// post-processing constructor below.
			IParameterCollection outputParameters = model.OutputParameters;

			// Parameters to save
			saveParameters = new ParameterCollection();
			// The save parameters must be created before the no-save parameters.
			// CreateExtraEnhancedNoSaveParameters casts the UserObject of the CIC status and
			// deviation parameters that CreateExtraEnhancedSaveParameters adds to
			// outputParameters. Reversing these two calls would make those lookups run before the
			// parameters exist.
			CreateSaveParameters(model, saveParameters, outputParameters);

			// parameters to hold in memory only
			noSaveParameters = new ParameterCollection();
			// Both collections end up owned by the model: saveParameters and noSaveParameters are
			// fields set here and filled by the static creators below.
			CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            
			// Now create extra no save parameters that use out own parameters as they have dependencies
			LoggingSLMModel.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);

			// if measurements can be done on the DSP, create and initialize the measurement machine
			if (measurementsSupported)
			{
				measurementMachine = new MeasurementMachineEnhancedLogging(model, this, outputParameters);
			}
			else
			{
				// Path taken when the measurementsSupported constructor argument is false.
				measurementMachine = new NoMeasurementMachineEnhancedLogging(model, this, outputParameters);
			}

			// Three CPB post-processing objects are created, each for one output group index:
			// Total, Logged and Report. The Report instance is the one the full scale handler
			// updates and the EnhancedLoggingPostProcessing property returns.
			postProcessing = new PostProcessingCpb(model, true, OutputParameterGroupIndex.Total);
			loggingPostProcessing = new PostProcessingCpb(model, true, OutputParameterGroupIndex.Logged);
			enhancedLoggingPostProcessing = new PostProcessingCpb(model, true, OutputParameterGroupIndex.Report);

			// Each post-processing object adds its own parameters to the shared no-save
			// collection, so all three draw on the same outputParameters.
			postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			enhancedLoggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

			// The handler writes to enhancedLoggingPostProcessing, so it is attached only after
			// that object exists at the Report line above. Attaching it earlier would let a full
			// scale change reach a null field.
			outputParameters[Parameters.FullScaleLevelName].AfterChange += FullScaleLevelAfterChangeHandler;
			// The Ch2 parameter name is the base name with Model.ChannelName(TChannels.Ch2)
			// appended. The handler maps the name back to a channel with Model.GetChannel.
			outputParameters[Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2)].AfterChange += FullScaleLevelAfterChangeHandler;


			// The occupational health post processing gets a Report instance (exposed through
			// EnhancedLoggingPostProcessingOccHealth) and a Total instance.
			enhancedLoggingPostProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Report);
			postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);

			enhancedLoggingPostProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			// The exposure and reference time handlers write to
			// enhancedLoggingPostProcessingOccHealth, so they are attached only after it is
			// created above. They listen on model.SetupParameters, not on the output collection.
			model.SetupParameters[Nomenclature2270.ExposureTimeName].AfterChange += ExposureTimeAfterChangeHandler;
			model.SetupParameters[Nomenclature2270.ReferenceTimeName].AfterChange += ReferenceTimeAfterChangeHandler;


			// The array currently holds one name, so the loop attaches one BeforeChange handler,
			// on CPBBandwidth. Dispose walks the same field to detach it, which is why the names
			// are kept in a field and not a local.
			lockParamNames = new string[] { EnhancedLoggingCPBModel.CPBBandwidthName }; // class local, so that the event can be unregistered at template destruction
			// Adding a name to lockParamNames is enough to lock another setup parameter, provided
			// the name exists in model.SetupParameters; the indexer is used directly without a
			// null check.
			for (short cnt = 0; cnt < lockParamNames.Length; cnt++)
				model.SetupParameters[lockParamNames[cnt]].BeforeChange += LockSetupParametersBeforeChangeHandler;

			// initialize measurement machine - needed to register MM parameters in MM
			measurementMachine.Initialize();

			// The noise post processing takes the measurement machine, so it is built only after
			// Initialize has registered the machine's parameters.
			postProcessingNoise = new PostProcessingNoise(model, true, measurementMachine);

			// register commands in Model.Commands collection
			model.Commands.Add(new StartCommand(model, measurementMachine));
			// Every command receives the same measurementMachine instance, so a command acts on
			// whichever machine the measurementsSupported branch chose.
			model.Commands.Add(new StopCommand(model, measurementMachine));
			model.Commands.Add(new ContinueCommand(model, measurementMachine));
			model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseCommand(model,measurementMachine));
            model.Commands.Add(new ResetCommand(model,measurementMachine));
			model.Commands.Add(new BackEraseCommand(model, measurementMachine));
			model.Commands.Add(new EventCommand(model, measurementMachine));
			model.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));
			model.Commands.Add(new NextMarkerCommand(model, measurementMachine));
			model.Commands.Add(new PreviousMarkerCommand(model, measurementMachine));
			model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
			// The watchdog flag is set once construction has finished.
			UseWatchDog = true;

			// Closes the timing interval opened after the parameter groups were built.
			ModelPerformance.End(ModelPerformanceType.EnhancedLoggingCPBModelCreate);
		}

		/// <summary>
		/// Save parameters as defined by a template.
		/// </summary>
		/// <param name="storageFolder">Where the settings are to be save.</param>
		/// <param name="saveTemplate">Save a template and not a current environment.</param>
		public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
		{
			// Both references start as null so the catch can tell whether the setup file was
			// reached, and the finally can tell whether a writer was opened.
			IStorageSetup setupFile = null;
			IStorageOpenSetup writeSetup = null;

			try
			{
				// Any existing setup with the same name is deleted first, so the write always
				// starts from a newly created setup.
				setupFile = storageFolder.GetSetup(SetupName);
				if (setupFile != null)
				{
					try
					{
						// Delete is called with true. An IOException from it is swallowed because
						// CreateSetup below writes a new setup anyway; any other exception type
						// falls to the outer catch.
						setupFile.Delete(true); // make room for a new, no fragmentation; throw away eventual sub folder(s)
					}
					catch (System.IO.IOException)
					{
						// The file seems to be kind of bad. Don't worry we will overwrite it with this save
					}
				}

				// setupFile is reassigned here, so if creation succeeds the error message uses the
				// new file's FullPath; if it fails before this, the message falls back to
				// SetupName.
				setupFile = storageFolder.CreateSetup(SetupName);
				// CreateBegin opens the writer. Groups are added to it, and CreateEnd and
				// WriteToStorageSetup must follow in that order before Close in the finally.
				writeSetup = setupFile.CreateBegin();
                				
				// The system save group is written only here. The instance LoadSetup does not read
				// it back, while the static LoadSetup reads it into the supplied system
				// collection.
				writeSetup.AddGroup(model.SystemSaveParameterGroup);
				writeSetup.AddGroup(setupParameterGroup);
				writeSetup.AddGroup(slmParameterGroup);
				writeSetup.AddGroup(cpbParameterGroup);
				writeSetup.AddGroup(internalLevelTriggerSetupParameterGroup);
				writeSetup.AddGroup(internalLevelTriggerSetupParameterGroup1);
				writeSetup.AddGroup(internalLevelTriggerSetupParameterGroup2);
				writeSetup.AddGroup(internalLevelTriggerSetupParameterGroup3);
				writeSetup.AddGroup(loggingCpbSetupParameterGroup);
				writeSetup.AddGroup(enhancedLoggingSetupParameterGroup);
				writeSetup.AddGroup(loggingMarkerParameterGroup);
				writeSetup.AddGroup(loggingSlmSetupParameterGroup);
				writeSetup.AddGroup(inputParameterGroup);
				writeSetup.AddGroup(inputParameterGroupCh2);
				writeSetup.AddGroup(outputParameterGroup);
				writeSetup.AddGroup(statisticsParameterGroup);
				// Transducer groups for both channels are written only when saving the current
				// environment. With saveTemplate true the setup holds no transducer data, and
				// LoadSetup's loadTransducer flag controls whether a read tries to take them.
				if (saveTemplate == false)
				{
					// do not save tranducer data in template
					writeSetup.AddGroup(model.TransducerParameterGroup);
					writeSetup.AddGroup(model.TransducerParameterGroupCh2);
				}
				writeSetup.AddGroup(soundRecordingParameterGroup);
				writeSetup.AddGroup(triggerInputSetupParameterGroup);
				writeSetup.AddGroup(occHealthSetupParameterGroup);
				// Skipped once Dispose has set the field to null.
				if(cpbTAParameterGroup!=null)
					writeSetup.AddGroup(cpbTAParameterGroup);
				writeSetup.AddGroup(timerTriggerSetupParameterGroup);
				// The groups above are finished with CreateEnd and then written out by
				// WriteToStorageSetup.
				writeSetup.CreateEnd();
				// If any step throws, the catch wraps the exception in InvalidOperationException
				// with the file path; the finally still closes the writer.
				writeSetup.WriteToStorageSetup();
			}
			catch (Exception e)
			{
				// Uses FullPath when a setup object exists and SetupName otherwise, for example
				// when GetSetup or CreateSetup throws before setupFile is set.
				string s = string.Format("Could not write set-up to file: {0}", setupFile != null ? setupFile.FullPath : SetupName);
				DebugPrint.Trace(s);
				throw new InvalidOperationException(s, e);
			}
			finally
			{
				// The writer is closed only if CreateBegin succeeded. Both locals are then
				// cleared.
				if (writeSetup != null)
					writeSetup.Close();
				writeSetup = null;
				setupFile = null;
			}
		}
        
		/// <summary>
		/// Free managed and unmanaged resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The disposed guard makes repeated Dispose calls do nothing. base.Dispose is also
			// called only on the first pass.
			if (!disposed)
			{
				// Managed objects and event handlers are released only on the disposing path; a
				// finaliser-style call with false goes straight to base.Dispose.
				if (disposing)
				{
					// The machine is disposed only if it implements IDisposable, and the field is
					// cleared either way.
					IDisposable instance = measurementMachine as IDisposable;
					if (instance != null)
					{
						instance.Dispose();
						instance = null;
					}
					// After this, LoadSetup and RequiredLicense would see a null machine;
					// RequiredLicense checks for null, LoadSetup does not.
					measurementMachine = null;

					// These removals mirror the AfterChange subscriptions made in the constructor
					// for both channels. Without them the output parameters would keep calling
					// into this disposed template.
					model.OutputParameters[Parameters.FullScaleLevelName].AfterChange -= FullScaleLevelAfterChangeHandler;
					model.OutputParameters[Parameters.FullScaleLevelName + Model.ChannelName(TChannels.Ch2)].AfterChange -= FullScaleLevelAfterChangeHandler;

					// Detaches the exposure and reference time handlers attached in the
					// constructor, before the occupational health post processing they write to is
					// disposed below.
					model.SetupParameters[Nomenclature2270.ExposureTimeName].AfterChange -= ExposureTimeAfterChangeHandler;
					model.SetupParameters[Nomenclature2270.ReferenceTimeName].AfterChange -= ReferenceTimeAfterChangeHandler;

					// Walks lockParamNames to detach the BeforeChange lock handler from each named
					// setup parameter. The null check covers the case where the field was never
					// set.
					if (lockParamNames != null)
					{
						for (short cnt = 0; cnt < lockParamNames.Length; cnt++)
							model.SetupParameters[lockParamNames[cnt]].BeforeChange -= LockSetupParametersBeforeChangeHandler;
					}


					#region Dispose of post processings

					// Each post-processing object is disposed and its field cleared, so a second
					// pass through this block skips it.
					if (postProcessing != null)
					{
						postProcessing.Dispose();
						postProcessing = null;
					}

					if (enhancedLoggingPostProcessing != null)
					{
						enhancedLoggingPostProcessing.Dispose();
						enhancedLoggingPostProcessing = null;
					}

					if (postProcessingOccHealth != null)
					{
						postProcessingOccHealth.Dispose();
						postProcessingOccHealth = null;
					}

                    // The noise post processing was created after Initialize in the constructor
                    // and is released along with the others here.
                    if (postProcessingNoise != null)
                    {
                        postProcessingNoise.Dispose();
                        postProcessingNoise = null;
                    }
                    

					if (enhancedLoggingPostProcessingOccHealth != null)
					{
						enhancedLoggingPostProcessingOccHealth.Dispose();
						enhancedLoggingPostProcessingOccHealth = null;
					}

					// The Logged post processing is released last of the six.
					if (loggingPostProcessing != null)
					{
						loggingPostProcessing.Dispose();
						loggingPostProcessing = null;
					}

					#endregion
                    
					// release managed objects
					DisposeParameterGroup(enhancedLoggingSetupParameterGroup);
					// The enhanced logging, no-save and level trigger 1 to 3 groups are released
					// here, then their fields are cleared below. The index 0 level trigger group
					// and the other shared groups are left to base.Dispose.
					DisposeParameterGroup(enhancedLoggingSetupNoSaveParameterGroup);
					DisposeParameterGroup(internalLevelTriggerSetupParameterGroup1);
					DisposeParameterGroup(internalLevelTriggerSetupParameterGroup2);
					DisposeParameterGroup(internalLevelTriggerSetupParameterGroup3);
					// The TA group is released and nulled in one step, which is what the null
					// checks in SaveSetup, LoadSetup and RequiredLicense rely on.
					if (cpbTAParameterGroup != null)
					{
						DisposeParameterGroup(cpbTAParameterGroup);
						cpbTAParameterGroup = null;
					}

					// Fields are only cleared after DisposeParameterGroup has run on them above.
					enhancedLoggingSetupParameterGroup = null; // Just reset references
					enhancedLoggingSetupNoSaveParameterGroup = null; // Just reset references
					internalLevelTriggerSetupParameterGroup1 = null;
					internalLevelTriggerSetupParameterGroup2 = null;
					internalLevelTriggerSetupParameterGroup3 = null;

					// The timer trigger group is released and cleared last, just before
					// base.Dispose.
					DisposeParameterGroup(timerTriggerSetupParameterGroup);
					timerTriggerSetupParameterGroup = null;
				}
				// Runs whether or not disposing is true, but only on the first call because of the
				// disposed guard.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Gets information about alarm state changes. Static method must be implemented in sub classes.
		/// </summary>
		/// <param name="messageTag">Identifier for the alarm message.</param>
		/// <param name="alarm">The alarm for which the information is required.</param>
		/// <returns>A string to be displayed to the user.</returns>
		public override string AlarmInformation(string messageTag, Alarm alarm)
		{
			// Starts from the base text and appends report details only when the
			// ReportLevelNotificationAlarm system parameter is true and the alarm is a
			// ReportAlarm. Otherwise the base text is returned unchanged.
			string info = base.AlarmInformation(messageTag, alarm);

			// The system parameter's Value is cast directly to bool, so it must hold a boolean.
			if ((bool)model.SystemParameters[Nomenclature2270.ReportLevelNotificationAlarmName].Value)
			{
				// Only report alarms get the extra threshold and level lines.
				if (alarm is ReportAlarm)
				{
					info += "\r\n";
					// The resource key is built from messageTag; for a tag X the key is
					// NotificationMsg.X.ReportThresholdLevel, and the level line below uses
					// NotificationMsg.X.ReportLevel.
					info += model.Localization.GetString("NotificationMsg." + messageTag + ".ReportThresholdLevel");
					info += " ";
					// Find the set-up value
					IParameter ntParameter = model.SystemParameters[Nomenclature2270.ReportLevelNotificationThresholdName];
					// An undefined threshold prints the localized GUI.Undefined text in place of a
					// number, but the unit text is still appended after it.
					if (ntParameter.Undefined)
					{
						info += model.Localization.GetString("GUI.Undefined");
					}
					else
					{
						// The threshold text is produced by the parameter's Text method with
						// format string f1.
						info += ntParameter.Text("f1");
					}
					// The unit comes from the parameter's output unit, so it follows the same unit
					// the value is displayed in.
					info += ntParameter.UnitOutput.UnitText;
                    
					// Find the parameter, which caused the alarm
					IParameter logLAeqParameter = model.OutputParameters[LoggingSLMModel.LACeqReportName];
					// The second line reports the report-index LACeq output parameter, labelled
					// with its LocalName, using the same undefined and f1 handling as the
					// threshold.
					info += "\r\n";
					info += model.Localization.GetString("NotificationMsg." + messageTag + ".ReportLevel");
					info += " ";
					info += logLAeqParameter.LocalName;
					info += " ";
					// An undefined level prints GUI.Undefined, and the unit is appended after it
					// as for the threshold.
					if (logLAeqParameter.Undefined)
					{
						info += model.Localization.GetString("GUI.Undefined");
					}
					else
					{
						info += logLAeqParameter.Text("f1");
					}

					info += logLAeqParameter.UnitOutput.UnitText;
				}
			}
			// The result is the base text plus, for a report alarm with notification on, two lines
			// each starting with a CR LF pair.
			return info;
		}


		/// <summary>
		/// Is called when ever we are about to resume post processings.
		/// </summary>
		/// <param name="save">True if post processings will be saving to disc.</param>
		public override void PostProcessingResumeUpdate(bool save)
		{
			// Only forwards to the base class.
			base.PostProcessingResumeUpdate(save);
		}


		/// <summary>
		/// Is called when ever we are about to suspend post processings.
		/// </summary>
		public override void PostProcessingSuspendUpdate()
		{
			// Only forwards to the base class.
			base.PostProcessingSuspendUpdate();
		}

		/// <summary>
		/// Gets the measurement identifier currently loaded.
		/// </summary>
		public override IProjectData[] ProjectData
		{
			get
			{
				// The project is read once into a local so that a change of model.CurrentProject
				// during the getter cannot mix data from two projects. A null project throws
				// InvalidOperationException.
				IPersistentDataProject project = model.CurrentProject; // keep this reference: multitasking !
				if (project == null)
				{
					throw new System.InvalidOperationException("LoggingCPBModel.Project - cannot retrieve data sets - no current project");
				}

				// All items are fetched from the one project folder: the setup under SetupName,
				// the main recording, three extra recordings and the marker file.
				IStorageFolder folder = project.StorageFolder;
				IStorageSetup setup = folder.GetSetup(SetupName);
				IStorageRecording data = folder.GetRecording(LoggingSLMModel.DataName);
				// The extra recordings are the logging, fast logging and period logging
				// recordings, in that order.
				IStorageRecording[] extraData = new IStorageRecording[]{
				                                                       	folder.GetRecording(LoggingSLMModel.LoggingDataName),
				                                                        folder.GetRecording(LoggingSLMModel.FastLoggingDataName),
																		folder.GetRecording(LoggingSLMModel.PeriodLoggingDataName)
				                                                       };
				// The marker file is looked up by name like the recordings.
				IStorageFile markers = folder.GetFile(LoggingSLMModel.MarkerFileName);
				// The result always holds a single ProjectData2 built from the project's template
				// type name and the items fetched above.
				return new IProjectData[]
				       	{
				       		new ProjectData2(project.TemplateTypeName, data, setup, extraData, markers)
				       	}
					;
			}
		}

		/// <summary>
		/// Gets the parameter grouping used for getting parameters out using the new instrument interface.
		/// </summary>
		public override string SetupParameterGroups()
		{
			// Delegates to the static overload with the model's instrument type, so the static
			// form can be used before a model exists.
			return SetupParameterGroups(model.InstrumentType);
		}

		/// <summary>
		/// Gets the parameter grouping used for getting parameters out using the new instrument interface.
		/// </summary>
		/// <param name="instrumentType">The type of instrument the grouping is for.</param>
		public static string SetupParameterGroups(InstrumentTypes instrumentType)
		{
            // Type2270 gets a variant with per-channel input headings, the Ch2 input parameters
            // and MaxPeakRecordingLevel-Ch2. Every other instrument type gets the single-channel
            // variant.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // Each group Name here is referred to from SetupParameterNodes by the same text,
                // so renaming a group in one string means renaming it in both variants of the
                // other. Parameter entries are names of setup parameters, such as CPBBandwidth
                // matching CPBBandwidthName.
                return
                    /////////////////////////////////////////////////////
                    @"<groups>        
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>_HEADLINE_Input</Parameter>
                <Parameter>ChannelUsed</Parameter>
                <Parameter>CPBLoudness</Parameter>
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
                <Parameter>StatisticsBaseCpb</Parameter>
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
                <Parameter>SaveLoggedDataAt</Parameter>
                <Parameter>ContinuousLogging</Parameter>
                <Parameter>TotalLoggingTimespan</Parameter>
                <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                <Parameter>LoggingPeriodTimespan-Report</Parameter>
				<Parameter>StatisticsCpbEnhancedLoggingSelector</Parameter>
                <Parameter>SyncLoggingPeriodsWithClock</Parameter>
                <Parameter>LAeqdTPeriodTime</Parameter>
                <Parameter>_HEADLINE_CIC</Parameter>
                <Parameter>DailyCIC</Parameter>
                <Parameter>FirstCheck</Parameter>
                <Parameter>SecondCheck</Parameter>
                <Parameter>ThirdCheck</Parameter>
                <Parameter>FourthCheck</Parameter>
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
		        <Parameter>StatisticsCpbLoggingSelector</Parameter>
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
                <Name>_INTERNAL_ TimerTrigger Full</Name>
                <Parameter>_HEADLINE_TimerTrigger</Parameter>
                <Parameter>TimerTriggerEnable</Parameter>
                <Parameter>TimerTriggerPeriod</Parameter>
				<Parameter>TimerTriggerSyncWithClock</Parameter>
                <Parameter>TimerTriggerDuration</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger1 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger1</Parameter>
                <Parameter>ILTrigger</Parameter>
                <Parameter>StartTime</Parameter>
				<Parameter>StopTime</Parameter>
                <Parameter>HoldOffTime</Parameter>
				<Parameter>LevelSlope</Parameter>
				<Parameter>StartLevel</Parameter>
				<Parameter>StartDuration</Parameter>
				<Parameter>StopLevel</Parameter>
				<Parameter>StopDuration</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger2 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger2</Parameter>
                <Parameter>ILTrigger1</Parameter>
                <Parameter>StartTime1</Parameter>
				<Parameter>StopTime1</Parameter>
                <Parameter>HoldOffTime1</Parameter>
				<Parameter>LevelSlope1</Parameter>
				<Parameter>StartLevel1</Parameter>
				<Parameter>StartDuration1</Parameter>
				<Parameter>StopLevel1</Parameter>
				<Parameter>StopDuration1</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger3 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger3</Parameter>
                <Parameter>ILTrigger2</Parameter>
                <Parameter>StartTime2</Parameter>
				<Parameter>StopTime2</Parameter>
                <Parameter>HoldOffTime2</Parameter>
				<Parameter>LevelSlope2</Parameter>
				<Parameter>StartLevel2</Parameter>
				<Parameter>StartDuration2</Parameter>
				<Parameter>StopLevel2</Parameter>
				<Parameter>StopDuration2</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger4 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger4</Parameter>
                <Parameter>ILTrigger3</Parameter>
                <Parameter>StartTime3</Parameter>
				<Parameter>StopTime3</Parameter>
                <Parameter>HoldOffTime3</Parameter>
				<Parameter>LevelSlope3</Parameter>
				<Parameter>StartLevel3</Parameter>
				<Parameter>StartDuration3</Parameter>
				<Parameter>StopLevel3</Parameter>
				<Parameter>StopDuration3</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Trigger Parameters</Name>
                <Parameter>LACeq</Parameter>
                <Parameter>LACZpeak</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LACFmax</Parameter>
                <Parameter>LACFmin</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <LocalName>GUI.ParameterGroups.InternalLeq</LocalName>
                <Parameter>LACeq</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LAeqdT</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <LocalName>GUI.ParameterGroups.InternalSpecial</LocalName>
                <Parameter>CPBTaiSIL</Parameter>
            </ParameterGroup>
            <ParameterSelection>
                <Selectable>_INTERNAL_ Trigger Parameters</Selectable>
                <Selection>GUI.ParameterGroups.InternalLeq</Selection>
                <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                <Selection>GUI.ParameterGroups.Lpeak</Selection>
                <Selection>GUI.ParameterGroups.Lmax</Selection>
                <Selection>GUI.ParameterGroups.Lmin</Selection>
                <Selection>GUI.ParameterGroups.LSPL</Selection> 
                <Selection>GUI.ParameterGroups.InternalSpecial</Selection> 
            </ParameterSelection>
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
                <Name>_INTERNAL_ OutputSockets Full</Name>
                <Parameter>AuxOutput</Parameter>
                <Parameter>AuxOutputGainInput</Parameter>
                <Parameter>AuxDCOutputLevel</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Noise Indicators Full</Name>
                <Parameter>DayStartHour</Parameter>
                <Parameter>EveningStartHour</Parameter>
                <Parameter>NightStartHour</Parameter>
                <Parameter>EveningPenalty</Parameter>
                <Parameter>NightPenalty</Parameter>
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
            else
            {
                // The single-channel variant lists Input, TransducerId, SoundField and the wind
                // screen settings without headings or Ch2 entries, and puts the noise indicators
                // group last. Otherwise its groups match the Type2270 variant.
                return
                    /////////////////////////////////////////////////////
                    @"<groups>        
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>Input</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
                <Parameter>CPBLoudness</Parameter>
                <Parameter>WindScreenAutoDetect</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
                <Parameter>ExtendedLowFrequency</Parameter>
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
                <Parameter>StatisticsBaseCpb</Parameter>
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
                <Parameter>SaveLoggedDataAt</Parameter>
                <Parameter>ContinuousLogging</Parameter>
                <Parameter>TotalLoggingTimespan</Parameter>
                <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                <Parameter>LoggingPeriodTimespan-Report</Parameter>
				<Parameter>StatisticsCpbEnhancedLoggingSelector</Parameter>
                <Parameter>SyncLoggingPeriodsWithClock</Parameter>
                <Parameter>LAeqdTPeriodTime</Parameter>
                <Parameter>_HEADLINE_CIC</Parameter>
                <Parameter>DailyCIC</Parameter>
                <Parameter>FirstCheck</Parameter>
                <Parameter>SecondCheck</Parameter>
                <Parameter>ThirdCheck</Parameter>
                <Parameter>FourthCheck</Parameter>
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
		        <Parameter>StatisticsCpbLoggingSelector</Parameter>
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
                <Name>_INTERNAL_ TimerTrigger Full</Name>
                <Parameter>_HEADLINE_TimerTrigger</Parameter>
                <Parameter>TimerTriggerEnable</Parameter>
                <Parameter>TimerTriggerPeriod</Parameter>
				<Parameter>TimerTriggerSyncWithClock</Parameter>
                <Parameter>TimerTriggerDuration</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger1 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger1</Parameter>
                <Parameter>ILTrigger</Parameter>
                <Parameter>StartTime</Parameter>
				<Parameter>StopTime</Parameter>
                <Parameter>HoldOffTime</Parameter>
				<Parameter>LevelSlope</Parameter>
				<Parameter>StartLevel</Parameter>
				<Parameter>StartDuration</Parameter>
				<Parameter>StopLevel</Parameter>
				<Parameter>StopDuration</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger2 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger2</Parameter>
                <Parameter>ILTrigger1</Parameter>
                <Parameter>StartTime1</Parameter>
				<Parameter>StopTime1</Parameter>
                <Parameter>HoldOffTime1</Parameter>
				<Parameter>LevelSlope1</Parameter>
				<Parameter>StartLevel1</Parameter>
				<Parameter>StartDuration1</Parameter>
				<Parameter>StopLevel1</Parameter>
				<Parameter>StopDuration1</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger3 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger3</Parameter>
                <Parameter>ILTrigger2</Parameter>
                <Parameter>StartTime2</Parameter>
				<Parameter>StopTime2</Parameter>
                <Parameter>HoldOffTime2</Parameter>
				<Parameter>LevelSlope2</Parameter>
				<Parameter>StartLevel2</Parameter>
				<Parameter>StartDuration2</Parameter>
				<Parameter>StopLevel2</Parameter>
				<Parameter>StopDuration2</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ LevelTrigger4 Full</Name>
                <Parameter>_HEADLINE_LevelTrigger4</Parameter>
                <Parameter>ILTrigger3</Parameter>
                <Parameter>StartTime3</Parameter>
				<Parameter>StopTime3</Parameter>
                <Parameter>HoldOffTime3</Parameter>
				<Parameter>LevelSlope3</Parameter>
				<Parameter>StartLevel3</Parameter>
				<Parameter>StartDuration3</Parameter>
				<Parameter>StopLevel3</Parameter>
				<Parameter>StopDuration3</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Trigger Parameters</Name>
                <Parameter>LACeq</Parameter>
                <Parameter>LACZpeak</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LACFmax</Parameter>
                <Parameter>LACFmin</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <LocalName>GUI.ParameterGroups.InternalLeq</LocalName>
                <Parameter>LACeq</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LAeqdT</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <LocalName>GUI.ParameterGroups.InternalSpecial</LocalName>
                <Parameter>CPBTaiSIL</Parameter>
            </ParameterGroup>
            <ParameterSelection>
                <Selectable>_INTERNAL_ Trigger Parameters</Selectable>
                <Selection>GUI.ParameterGroups.InternalLeq</Selection>
                <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                <Selection>GUI.ParameterGroups.Lpeak</Selection>
                <Selection>GUI.ParameterGroups.Lmax</Selection>
                <Selection>GUI.ParameterGroups.Lmin</Selection>
                <Selection>GUI.ParameterGroups.LSPL</Selection> 
                <Selection>GUI.ParameterGroups.InternalSpecial</Selection> 
            </ParameterSelection>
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
                <Name>_INTERNAL_ OutputSockets Full</Name>
                <Parameter>AuxOutput</Parameter>
                <Parameter>AuxOutputGainInput</Parameter>
                <Parameter>AuxDCOutputLevel</Parameter>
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
            <ParameterGroup>
                <Name>_INTERNAL_ Noise Indicators Full</Name>
                <Parameter>DayStartHour</Parameter>
                <Parameter>EveningStartHour</Parameter>
                <Parameter>NightStartHour</Parameter>
                <Parameter>EveningPenalty</Parameter>
                <Parameter>NightPenalty</Parameter>
            </ParameterGroup>
        </groups>";
            }
		}

		/// <summary>
		/// Gets the parameter nodes grouping used for getting parameters out using the new instrument interface.
		/// </summary>
		public override string SetupParameterNodes()
		{
            // Delegates to the static overload with the model's instrument type.
            return SetupParameterNodes(model.InstrumentType);
        }

		/// <summary>
		/// Gets the parameter nodes grouping used for getting parameters out using the new instrument interface.
		/// </summary>
		/// <param name="instrumentType">The type of instrument the nodes are for.</param>
		public static string SetupParameterNodes(InstrumentTypes instrumentType)
		{
            // The two views differ only in the LocalHelp key; every node and group reference is
            // the same.
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // Each Node names XML groups from SetupParameterGroups by their Name text. The
                // Triggers node lists the timer group and then the four level trigger groups, each
                // followed by a configuration that selects its BBParameter from the Trigger
                // Parameters group.
                return
                    // The following local names must be specified in the ProjectInformation resource file in the user interface.
                    @"<View>
                <LocalName>GUI.EnhancedLoggingCPB.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Input</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingCPB.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.LoggedBroadBand</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingCPB.LoggedCPB</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged CPB Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging CPB Parameters</ParameterGroup>
                        <Parameter>CpbLoggingParameter1</Parameter>
                        <Parameter>CpbLoggingParameter2</Parameter>
                        <Parameter>CpbLoggingParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Triggers</LocalName>
                    <ParameterGroup>_INTERNAL_ TimerTrigger Full</ParameterGroup>
                    <ParameterGroup>_INTERNAL_ LevelTrigger1 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter</Parameter>
                    </ParameterConfiguration>
                    <ParameterGroup>_INTERNAL_ LevelTrigger2 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter1</Parameter>
                    </ParameterConfiguration>
                    <ParameterGroup>_INTERNAL_ LevelTrigger3 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter2</Parameter>
                    </ParameterConfiguration>
                    <ParameterGroup>_INTERNAL_ LevelTrigger4 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.NoiseIndicators</LocalName>
                    <ParameterGroup>_INTERNAL_ Noise Indicators Full</ParameterGroup>
                 </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>
                 </Node>
                <LocalHelp>Help2270.EnhancedLoggingSetupView</LocalHelp>
            </View>";
            }
            else
            {
                // Same nodes as the Type2270 view, with a different LocalHelp key.
                return
                    // The following local names must be specified in the ProjectInformation resource file in the user interface.
                    @"<View>
                <LocalName>GUI.EnhancedLoggingCPB.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Input</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingCPB.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.LoggedBroadBand</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingCPB.LoggedCPB</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged CPB Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging CPB Parameters</ParameterGroup>
                        <Parameter>CpbLoggingParameter1</Parameter>
                        <Parameter>CpbLoggingParameter2</Parameter>
                        <Parameter>CpbLoggingParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Triggers</LocalName>
                    <ParameterGroup>_INTERNAL_ TimerTrigger Full</ParameterGroup>
                    <ParameterGroup>_INTERNAL_ LevelTrigger1 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter</Parameter>
                    </ParameterConfiguration>
                    <ParameterGroup>_INTERNAL_ LevelTrigger2 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter1</Parameter>
                    </ParameterConfiguration>
                    <ParameterGroup>_INTERNAL_ LevelTrigger3 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter2</Parameter>
                    </ParameterConfiguration>
                    <ParameterGroup>_INTERNAL_ LevelTrigger4 Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.NoiseIndicators</LocalName>
                    <ParameterGroup>_INTERNAL_ Noise Indicators Full</ParameterGroup>
                 </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>
                 </Node>
                <LocalHelp>Help.EnhancedLoggingSetupView</LocalHelp>
            </View>";
            }
		}

        /// <summary>
        /// Gets the licenses required by default for the given instrument type.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // instrumentType is not used. Every call returns a new array of the same three license
            // identifiers, in the same order.
            string[] licenseArray = null;

            licenseArray = new string[3];

		    licenseArray[0] = "BZ7225"; // Telemacros templates are always parts of BZ7225
		    licenseArray[1] = "BZ7223";
		    licenseArray[2] = "BZ7222";// Frequency Analyzer parts of CPB template is always a part of BZ7222

            // A new array is allocated on every call, so callers such as RequiredLicense can
            // replace it without affecting other callers.
            return licenseArray;
        }

		/// <summary>
        /// Gets a collection of license that have to be enabled for this template model to operate.
        /// This method is included to make the information available before the
        /// model has been created.
		/// </summary>
		public override string[] RequiredLicense
		{
			get
			{
                // The three default licenses are always the starting point. Sound recording and
                // tone assessment may then each replace the array with one returned by a helper.
                string[] licenseArray = DefaultRequiredLicense(model.InstrumentType);

				// Get parameter defing - via model to check which license any sound recording needs.
				// It starts out as undefined and is not update before init part of SoundRecordAlarm etc is executed,
				// so an update event from the parameter as usual does not work and the license info is not in the template info.
                if (soundRecordingParameterGroup.Parameters[SoundRecordingSetupParameterGroup.SoundRecordingModeName] != null
					&& ((SoundRecordingMode)soundRecordingParameterGroup.Parameters[SoundRecordingSetupParameterGroup.SoundRecordingModeName].Value) != SoundRecordingMode.Off)
				{
					// Reached only if the mode parameter exists and its value, cast to
					// SoundRecordingMode, is not Off.
					licenseArray = AddSoundRecording(licenseArray);
				}

				// Is hardware licensed for Tone Assessment
				if (cpbTAParameterGroup != null 
					&& cpbTAParameterGroup.Parameters[CPBTAParameterGroup.CPBToneAssessmentStatusName] != null
					&& (CPBToneAssessmentState)cpbTAParameterGroup.Parameters[CPBTAParameterGroup.CPBToneAssessmentStatusName].Value != CPBToneAssessmentState.Off 
					&& measurementMachine!=null 
                    && ((MeasurementMachineEnhancedLogging)measurementMachine).ToneLicense)
				{
					// Reached only if the TA group and its status parameter exist, the status is
					// not Off, a machine exists and the machine reports ToneLicense. The && chain
					// short-circuits, so the cast of measurementMachine to
					// MeasurementMachineEnhancedLogging runs only after the earlier checks pass.
					licenseArray = AddToneAssessment(licenseArray);
				}

				// For example, with sound recording on and tone assessment off, the result is
				// whatever AddSoundRecording returns for the three default entries.
				return licenseArray;
			}
		}



		/// <summary>
		/// Gets the 2270 front end template name.
		/// </summary>
		public override string UsingFrontend
		{
			get
			{
				// A fixed front end name returned regardless of instrument type.
				return "FrontendEnhancedLogging";
			}
		}

		/// <summary>
		/// Load and validate measurement settings from a measurement setup file.
		/// </summary>
		/// <param name="setupFile">Source for all paramter settings.</param>
		/// <param name="suspend">Template is being simple suspended, hence no measurement loaded so no Init data available..</param>
		/// <param name="loadTransducer">Load transducer from disk.</param>
		protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
		{
			// The reader stays null if Open fails; success records whether it must be closed in
			// the finally.
			IStorageOpenSetup readSetup = null;

			// A null setup file is rejected before the measurement machine is touched, so nothing
			// is stopped or disconnected in that case.
			if (setupFile == null)
			{
				throw new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}

			// Wind screen parameters are disconnected before any group is read and reconnected in
			// both the open-failure path and the finally. A load therefore leaves them connected
			// again whether it succeeds or fails after this point.
			measurementMachine.DisconnectWindScreenParameters();
			measurementMachine.Stop();
			// The machine is stopped and reinitialised before values change, with suspend passed
			// through.
			measurementMachine.ReInitialize(suspend);

			// LoadingSetup stays true while groups are read and is reset both when Open fails and
			// in the finally.
			LoadingSetup = true;

			// Transducer data is loaded separately when suspending with measurements supported.
			if (suspend && measurementsSupported)
			{
				// we know that the transducer  data is not used when suspending, but we load them anyway for simulations.
				LoadTransducerSetup(setupFile);
			}

			// Open has its own try so that its failure can undo the earlier steps here. The later
			// finally, which closes the reader and reconnects, is not reached from this block.
			bool success = false;
			try
			{
				// The storage object returned by Open is cast directly to IStorageOpenSetup.
				readSetup = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
				success = true;
			}
			catch (System.Exception e)
			{
				string s = string.Format("Could not open setup file: {0}", setupFile.FullPath);
				DebugPrint.Trace(s);
				// Mirrors the cleanup the later finally would do: reset the loading flag and
				// reconnect the wind screen parameters before rethrowing as
				// InvalidOperationException.
				LoadingSetup = false;
				// Reconnect te wind screen parameter because the disconnect at the beginning of this method
				measurementMachine.ConnectWindScreenParameters();
				// The original exception is kept as the inner exception.
				throw new InvalidOperationException(s, e);
			}

			// The same group instances the constructor connected to model.SetupParameters are
			// registered for reading, so read values land directly in the model's setup
			// collection. The system save group that SaveSetup writes is not added here.
			readSetup.AddGroup(setupParameterGroup);
			readSetup.AddGroup(slmParameterGroup);
			readSetup.AddGroup(cpbParameterGroup);

			readSetup.AddGroup(internalLevelTriggerSetupParameterGroup);
			readSetup.AddGroup(internalLevelTriggerSetupParameterGroup1);
			readSetup.AddGroup(internalLevelTriggerSetupParameterGroup2);
			readSetup.AddGroup(internalLevelTriggerSetupParameterGroup3);
			readSetup.AddGroup(loggingCpbSetupParameterGroup);
			readSetup.AddGroup(enhancedLoggingSetupParameterGroup);
			readSetup.AddGroup(loggingMarkerParameterGroup);
			readSetup.AddGroup(loggingSlmSetupParameterGroup);
			readSetup.AddGroup(inputParameterGroup);
			readSetup.AddGroup(inputParameterGroupCh2);
			readSetup.AddGroup(outputParameterGroup);
			readSetup.AddGroup(statisticsParameterGroup);
			readSetup.AddGroup(soundRecordingParameterGroup);
			readSetup.AddGroup(triggerInputSetupParameterGroup);
			readSetup.AddGroup(occHealthSetupParameterGroup);
			if(cpbTAParameterGroup!=null)
				readSetup.AddGroup(cpbTAParameterGroup);
			
			// Transducer groups for both channels are read only when the caller asks for them,
			// matching SaveSetup, which writes them only for non-template saves.
			if (loadTransducer)
			{
				// tranducer data in template is accepted (typically not allowed in old instrument software - prove to user than it can not be trusted)
				readSetup.AddGroup(model.TransducerParameterGroup);
				readSetup.AddGroup(model.TransducerParameterGroupCh2);
			}

			// The timer trigger group is registered last, after the optional transducer groups.
			readSetup.AddGroup(timerTriggerSetupParameterGroup);


			// Frequency limit parameters are disabled around the read so that setting values in
			// file order cannot put a group into a state not ready for the next value. If the read
			// throws, the enable call is skipped and the exception is rethrown wrapped.
			try
			{
				// we must disable changes that may make the parameter group not ready for read when setting values,
				BasicEnvModel.DisableFrequencyLimitsParameters(model.SetupParameters);
				// Values from the file are written into every registered group.
				readSetup.ReadFromStorageSetup();             
				// Re-enabled only when the read succeeds.
				BasicEnvModel.EnableFrequencyLimitsParameters(model.SetupParameters);
			}
			catch (Exception e)
			{
				// Wraps any read failure with the file path and keeps the original as the inner
				// exception.
				string s = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
				DebugPrint.Trace(s);
				throw new InvalidOperationException(s, e);
			}
			finally
			{
				// The finally always resets the loading flag, closes the reader if it was opened,
				// adjusts sensitivity units and reconnects the machine, even when the read threw.
				LoadingSetup = false;
				// success is true here unless Open threw, and that path already left the method,
				// so in practice the reader is always closed.
				if (success)
					readSetup.Close();

				// Sensitivity output units are adjusted per channel from the physical unit, the
				// nominal sensitivity and the calibration sensitivity. The Ch2 call uses the same
				// physical unit with the channel-suffixed sensitivity names.
				BasicEnvModel.AdjustSesitivityUnitOutput(model.SystemParameters[Nomenclature2270.PhysicalUnitName], model.SystemParameters[Nomenclature2270.TransducerNominalSensitivityName], model.SystemParameters[Nomenclature2270.CalibrationSensitivityName]);
				BasicEnvModel.AdjustSesitivityUnitOutput(model.SystemParameters[Nomenclature2270.PhysicalUnitName], model.SystemParameters[Nomenclature2270.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
				                                         model.SystemParameters[Nomenclature2270.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]);

				// Reconnected only after values are read, so wind screen handling sees the loaded
				// settings.
				measurementMachine.ConnectWindScreenParameters();

				// Full scale is recomputed for both channels after the load. Through the
				// FullScaleLevel AfterChange events this can reach
				// FullScaleLevelAfterChangeHandler.
				measurementMachine.UpdateFullScale(TChannels.Ch1);
				measurementMachine.UpdateFullScale(TChannels.Ch2);
			}
		}

		/// <summary>
		/// Load setup from disk - simpler version of the prototype in the BasicEnvModel class.
		/// </summary>
		/// <param name="setupFile">The setup file to read.</param>
		/// <param name="systemParameters">Some parameters are connected to/ retrived from system parameters.</param>
		/// <param name="setupParameters">The setup parameters to fill.</param>
		protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
		{
			// Forwards to the static overload with the model's localization and instrument type
			// and discards the group list it returns.
			ILocalizationManager lm = model.Localization;

			// Load the setup without connecting the parameters to hardware if you want to save
			// them to POD file.
			ArrayList outGroups;
			// The static method connects fresh groups to the given collections and does not touch
			// the measurement machine or the wind screen parameters.
			LoadSetup(lm, model.InstrumentType, setupFile, systemParameters, setupParameters, out outGroups);
		}

		/// <summary>
		/// Load setup from disk - use this method when you want to load a setup file not connected to the hardware.
		/// This method exist as a static so if avoids all Model context related code, like connecting parameters to
		/// the hardware parameters. The method is also dependent ot the LocalizationManager.
		/// </summary>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters,
            out ArrayList parameterGroups)
		{
			// Unlike the instance overload, this version needs no model: every group is a local
			// connected to the caller's collections, and no measurement machine is stopped or
			// reconnected.
			IStorageOpenSetup readSetup = null;


			// A null setup file throws before anything is created.
			if (setupFile == null)
			{
				throw new ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}

			// Open has its own try; a failure throws InvalidOperationException with the path
			// before any group is created.
			bool success = false;
			try
			{
				// The storage object returned by Open is cast directly to IStorageOpenSetup.
				readSetup = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
				success = true;
			}
			catch (System.Exception e)
			{
				string s = string.Format("Could not open setup file: {0}", setupFile.FullPath);
				DebugPrint.Trace(s);
				throw new InvalidOperationException(s, e);
			}
			// One local per group type read from the file. They are connected to the supplied
			// collections, not to any model.
			SystemSaveParameterGroup localSystemSaveParameterGroup;
			SetupParameterGroup localSetupParameterGroup;
			SLMParameterGroup localSlmParameterGroup;
			CPBParameterGroup localCpbParameterGroup;
			InternalLevelTriggerSetupParameterGroup localInternalLevelTriggerSetupParameterGroup;
			InternalLevelTriggerSetupParameterGroup localInternalLevelTriggerSetupParameterGroup1;
			InternalLevelTriggerSetupParameterGroup localInternalLevelTriggerSetupParameterGroup2;
			InternalLevelTriggerSetupParameterGroup localInternalLevelTriggerSetupParameterGroup3;
			LoggingCPBSetupParameterGroup localLoggingCpbSetupParameterGroup;
			EnhancedLoggingSetupParameterGroup localEnhancedLoggingSetupParameterGroup;
			LoggingMarkerParameterGroup localLoggingMarkerParameterGroup;
			LoggingSLMSetupParameterGroup localLoggingSlmSetupParameterGroup;
			InputParameterGroup localInputParameterGroup;
			InputParameterGroup localInputParameterGroupCh2;
			OutputParameterGroup localOutputParameterGroup;
			StatisticsParameterGroup localStatisticsParameterGroup;
			TransducerParameterGroup localTransducerParameterGroup;
			TransducerParameterGroup localTransducerParameterGroupCh2;
			SoundRecordingSetupParameterGroup localSoundRecordingParameterGroup;
			TriggerInputSetupParameterGroup localTriggerInputSetupParameterGroup;
			OccupationalHealthSetupParameterGroup localOccHealthSetupParameterGroup;
			CPBTAParameterGroup localCpbTAParameterGroup;
			TimerTriggerSetupParameterGroup localTimerTriggerSetupParameterGroup;
			NoiseParameterGroup localNoiseParameterGroup;

			// The system save group is connected to systemParameters and is read first, mirroring
			// the order SaveSetup writes it in.
			localSystemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
			localSystemSaveParameterGroup.ConnectTo(systemParameters);
			readSetup.AddGroup(localSystemSaveParameterGroup);

			// Setup, SLM and CPB groups connect to setupParameters; the SLM and CPB groups are
			// built with false here where the constructor passes true.
			localSetupParameterGroup = new SetupParameterGroup(lm);
			localSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localSetupParameterGroup);
			localSlmParameterGroup = new SLMParameterGroup(lm, false);
			localSlmParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localSlmParameterGroup);
			localCpbParameterGroup = new CPBParameterGroup(lm, false);
			localCpbParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localCpbParameterGroup);


			// All four level trigger groups are connected first and then added to the reader
			// together, indices 0 to 3.
			localInternalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(lm, 0);
			localInternalLevelTriggerSetupParameterGroup.ConnectTo(setupParameters);
			localInternalLevelTriggerSetupParameterGroup1 = new InternalLevelTriggerSetupParameterGroup(lm, 1);
			localInternalLevelTriggerSetupParameterGroup1.ConnectTo(setupParameters);
			localInternalLevelTriggerSetupParameterGroup2 = new InternalLevelTriggerSetupParameterGroup(lm, 2);
			localInternalLevelTriggerSetupParameterGroup2.ConnectTo(setupParameters);
			localInternalLevelTriggerSetupParameterGroup3 = new InternalLevelTriggerSetupParameterGroup(lm, 3);
			localInternalLevelTriggerSetupParameterGroup3.ConnectTo(setupParameters);
			// Adding them in index order keeps the reader's group list in the same order as in
			// SaveSetup.
			readSetup.AddGroup(localInternalLevelTriggerSetupParameterGroup);
			readSetup.AddGroup(localInternalLevelTriggerSetupParameterGroup1);
			readSetup.AddGroup(localInternalLevelTriggerSetupParameterGroup2);
			readSetup.AddGroup(localInternalLevelTriggerSetupParameterGroup3);


			localLoggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(lm);
			localLoggingCpbSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localLoggingCpbSetupParameterGroup);
			localEnhancedLoggingSetupParameterGroup = new EnhancedLoggingSetupParameterGroup(lm);
			localEnhancedLoggingSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localEnhancedLoggingSetupParameterGroup);
			localLoggingMarkerParameterGroup = new LoggingMarkerParameterGroup(lm);
			localLoggingMarkerParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localLoggingMarkerParameterGroup);


			localLoggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(lm);
			localLoggingSlmSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localLoggingSlmSetupParameterGroup);

            // Channel input groups use the instrumentType argument in place of a model's type.
            localInputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
			localInputParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localInputParameterGroup);

			localInputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
			localInputParameterGroupCh2.ConnectTo(setupParameters);
			readSetup.AddGroup(localInputParameterGroupCh2);

			localOutputParameterGroup = new OutputParameterGroup(lm, false);
			localOutputParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localOutputParameterGroup);
			localStatisticsParameterGroup = new StatisticsParameterGroup(lm, false);
			localStatisticsParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localStatisticsParameterGroup);
			// Both transducer groups connect to systemParameters, not setupParameters, and are
			// always read here; there is no loadTransducer switch in this overload.
			localTransducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
			localTransducerParameterGroup.ConnectTo(systemParameters);
			readSetup.AddGroup(localTransducerParameterGroup);

			localTransducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
			localTransducerParameterGroupCh2.ConnectTo(systemParameters);
			readSetup.AddGroup(localTransducerParameterGroupCh2);

			localSoundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
			localSoundRecordingParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localSoundRecordingParameterGroup);

			localTriggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
			localTriggerInputSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localTriggerInputSetupParameterGroup);

			localOccHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
			localOccHealthSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localOccHealthSetupParameterGroup);

			// The TA group is always created in this overload, so no null check is needed, unlike
			// the model fields.
			localCpbTAParameterGroup = new CPBTAParameterGroup(lm, instrumentType);
			localCpbTAParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localCpbTAParameterGroup);

			localTimerTriggerSetupParameterGroup = new TimerTriggerSetupParameterGroup(lm);
			localTimerTriggerSetupParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localTimerTriggerSetupParameterGroup);

			// The noise group is added last.
			localNoiseParameterGroup = new NoiseParameterGroup(lm);
			localNoiseParameterGroup.ConnectTo(setupParameters);
			readSetup.AddGroup(localNoiseParameterGroup);

			// The out list is taken from the reader after all groups are added and before reading,
			// so the caller receives the same group objects the read fills.
			parameterGroups = readSetup.Groups;

			// Same disable, read, enable sequence as the instance overload; a read failure skips
			// the enable and is rethrown wrapped with the file path.
			try
			{
				BasicEnvModel.DisableFrequencyLimitsParameters(setupParameters);
				readSetup.ReadFromStorageSetup();
				BasicEnvModel.EnableFrequencyLimitsParameters(setupParameters);
			}
			catch (Exception e)
			{
				string s = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
				DebugPrint.Trace(s);
				throw new InvalidOperationException(s, e);
			}
			finally
			{
				// Closes the reader opened above; success is true whenever this point is reached.
				if (success)
					readSetup.Close();

				// The physical unit is looked up in setupParameters while the sensitivities come
				// from systemParameters, for Ch1 and then Ch2.
				BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters[Nomenclature2270.PhysicalUnitName], systemParameters[Nomenclature2270.TransducerNominalSensitivityName],
				                                         systemParameters[Nomenclature2270.CalibrationSensitivityName]);
				BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters[Nomenclature2270.PhysicalUnitName],
				                                         systemParameters[Nomenclature2270.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
				                                         systemParameters[Nomenclature2270.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]);
			}

			// Remove auto localization in order to localize selection parameters ourself.
			localSystemSaveParameterGroup.RemoveAutoLocalization();
			// Auto localization is removed from the groups after the read, so the caller localizes
			// selection parameters itself when it uses the returned group list.
			localSetupParameterGroup.RemoveAutoLocalization();
			localSlmParameterGroup.RemoveAutoLocalization();
			localCpbParameterGroup.RemoveAutoLocalization();
			localInternalLevelTriggerSetupParameterGroup.RemoveAutoLocalization();
			localInternalLevelTriggerSetupParameterGroup1.RemoveAutoLocalization();
			localInternalLevelTriggerSetupParameterGroup2.RemoveAutoLocalization();
			localInternalLevelTriggerSetupParameterGroup3.RemoveAutoLocalization();
			localLoggingCpbSetupParameterGroup.RemoveAutoLocalization();
			localLoggingMarkerParameterGroup.RemoveAutoLocalization();
			localLoggingSlmSetupParameterGroup.RemoveAutoLocalization();
			localInputParameterGroup.RemoveAutoLocalization();
			localInputParameterGroupCh2.RemoveAutoLocalization();
			localOutputParameterGroup.RemoveAutoLocalization();
			localStatisticsParameterGroup.RemoveAutoLocalization();
			localTransducerParameterGroup.RemoveAutoLocalization();
			localTransducerParameterGroupCh2.RemoveAutoLocalization();
			localSoundRecordingParameterGroup.RemoveAutoLocalization();
			localTriggerInputSetupParameterGroup.RemoveAutoLocalization();
			localOccHealthSetupParameterGroup.RemoveAutoLocalization();
			localCpbTAParameterGroup.RemoveAutoLocalization();
			localTimerTriggerSetupParameterGroup.RemoveAutoLocalization();
			localNoiseParameterGroup.RemoveAutoLocalization();

		}

		/// <summary>
		/// Method is used to register template type from within a template model where the polymorphism does not work.
		/// </summary>
		protected override void RegisterTemplateType()
		{
			// The three template identifiers are copied from the internal static properties, so
			// the instance and static views stay equal.
			templateType = TemplateModelTemplateType;
			templateTypeName = TemplateModelTemplateTypeName;
			templateTypeVersion = TemplateModelTemplateTypeVersion;
			// The description is a fixed prefix followed by the version entry looked up in
			// model.VersionInformation under the same identifier the prefix names.
			applicationDescription = "BZ7225 Version " + model.VersionInformation["BZ7225"];
		}

		/// <summary>
		/// Gets the type of the sound level meter template model.
		/// Form: Fully qualified name of the template and the assembly with complete version information to and including build number.
		/// Use a search on this < to see a list of the currently used numbering scheme >
		/// Normally one would load teh same assembly as was was used when the type was detected. So the version number is never normally used
		/// and therefore not included. It may be useful when using an older assembly cannot support some data in a pod file 
		/// and you need to load a more recent version of the template.
		/// </summary>
		internal static string TemplateModelTemplateType
		{
			get
			{
				// The value is the assembly-qualified type name: the full type name, a comma and
				// space, then the assembly's full name with its version, culture and public key
				// token.
				Type type = typeof(EnhancedLoggingCPBModel);
				return type.FullName + ", " + type.Assembly.FullName;
			}
		}

		/// <summary>
		/// Gets the type of the sound level meter template model.
		/// Form: Fully qualified name of the template and the assembly with complete version information to and including build number.
		/// Use a search on this < to see a list of the currently used numbering scheme >
		/// Normally one would load teh same assembly as was was used when the type was detected. So the version number is never normally used
		/// and therefore not included. It may be useful when using an older assembly cannot support some data in a pod file 
		/// and you need to load a more recent version of the template.
		/// </summary>
		internal static string TemplateModelTemplateTypeName
		{
			get
			{
				// A fixed name, the same text used for the BasicEnvTemplateModel member passed to
				// the base constructor.
				return "EnhancedLoggingCPB";
			}
		}

		/// <summary>
		/// Gets the type of the sound level meter template model.
		/// Form: Fully qualified name of the template and the assembly with complete version information to and including build number.
		/// Use a search on this < to see a list of the currently used numbering scheme >
		/// </summary>
		internal static string TemplateModelTemplateTypeVersion
		{
			get
			{
				// A fixed version string, independent of the assembly version used in
				// TemplateModelTemplateType.
				return "1.0";
			}
		}


		/// <summary>
		/// INTERNAL METHOD. Should only be called from the EnhancedLoggingCPBModelFactory.
		/// <br>
		/// Create all save parameters.
		/// </summary>
		/// <param name="model">Reference to the instrument model.</param>
		/// <param name="parameters">Container of all save parameters.</param>
		/// <param name="outputParameters">Container of all output parameters.</param>
		public static new void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The three steps run in order: the SLM logging save parameters, the CPB extras, then
			// the enhanced extras. The enhanced extras create group output parameters that the
			// no-save step later reads, so this method must run before CreateNoSaveParameters.
			LoggingSLMModel.CreateSaveParameters(model, parameters, outputParameters);
			// The base CPB save extras come between the SLM parameters and the enhanced
			// parameters.
			LoggingCPBModel.CreateExtraSaveParameters(model,parameters,outputParameters); // new with EnhancedLoggingCPB template
            // Adds the daily noise exposure and third and fourth CIC save parameters.
            CreateExtraEnhancedSaveParameters(model, parameters, outputParameters);
		}

		/// <summary>
		/// Create all no save parameters.
		/// <br>
		/// INTERNAL METHOD. Should only be called from the EnhancedLoggingCPBModelFactory.
		/// </summary>
		/// <param name="model">Reference to the instrument model.</param>
		/// <param name="parameters">Container of all no save parameters.</param>
		/// <param name="outputParameters">Container of all output parameters.</param>
		public static new void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The no-save chain is the SLM step, the CPB extras, then the two enhanced steps in
			// this order.
			LoggingSLMModel.CreateNoSaveParameters(model, parameters, outputParameters);
			LoggingCPBModel.CreateExtraNoSaveParameters(model, parameters, outputParameters);
            // Adds Report-index broadband parameters.
            CreateEnhancedNoSaveParameters(model, parameters, outputParameters);
            // Adds the Report CPB spectra, the SIL values and the Result parameters. Its CIC part
            // needs the parameters from CreateExtraEnhancedSaveParameters to exist already.
            CreateExtraEnhancedNoSaveParameters(model, parameters, outputParameters);
		}

        /// <summary>
		/// <br>
		/// INTERNAL METHOD. Should only be called from localy defined methods.
		/// <br>
		/// Create all no save parameters.
		/// </summary>
		/// <param name="model">Reference to the instrument model.</param>
		/// <param name="parameters">Container of all no save parameters.</param>
		/// <param name="outputParameters">Container of all output parameters.</param>
        private static void CreateEnhancedNoSaveParameters( ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters )
        {
            // Every call in this method adds a Report-index output parameter to a group defined by
            // LoggingSLMModel, passing 0 where the CPB spectra elsewhere pass a spectrum length.
            // Levels are stored as Int16 in the first unit and shown in the second.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LAFTeqGroupName, LoggingSLMModel.LAFTeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			// Max levels for three time weightings on the AC channel follow, then the same three
			// on the CZ channel.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACFmaxGroupName, LoggingSLMModel.LACFmaxReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACSmaxGroupName, LoggingSLMModel.LACSmaxReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACImaxGroupName, LoggingSLMModel.LACImaxReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZFmaxGroupName, LoggingSLMModel.LCZFmaxReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZSmaxGroupName, LoggingSLMModel.LCZSmaxReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZImaxGroupName, LoggingSLMModel.LCZImaxReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			// Min levels follow the same pattern as the max levels above.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACFminGroupName, LoggingSLMModel.LACFminReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACSminGroupName, LoggingSLMModel.LACSminReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACIminGroupName, LoggingSLMModel.LACIminReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZFminGroupName, LoggingSLMModel.LCZFminReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZSminGroupName, LoggingSLMModel.LCZSminReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZIminGroupName, LoggingSLMModel.LCZIminReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			// The peak level uses the same Int16 storage and units as the levels above.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACZpeakGroupName, LoggingSLMModel.LACZpeakReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			// Update group info
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACIeqGroupName, LoggingSLMModel.LACIeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            // The equivalent level, exposure and difference parameters that follow are all created
            // the same way for the Report index.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZIeqGroupName, LoggingSLMModel.LCZIeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACeqGroupName, LoggingSLMModel.LACeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZeqGroupName, LoggingSLMModel.LCZeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LACEGroupName, LoggingSLMModel.LACEReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCZEGroupName, LoggingSLMModel.LCZEReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            
            // The two difference parameters are created like the levels, with the same units.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LAIeqLAeqGroupName, LoggingSLMModel.LAIeqLAeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LCeqLAeqGroupName, LoggingSLMModel.LCeqLAeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LAFTeqLAeqGroupName, LoggingSLMModel.LAFTeqLAeqReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // The overload percentage uses percent units instead of level units.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.OLpctGroupName, LoggingSLMModel.OLpctReportName, 
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true);

            // This one differs from the rest: its size is
            // PostProcessing.noLevelCountersPlusExtras, it is stored as Int32 with no units, and
            // it takes an extra trailing argument of 1.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LANGroupName, LoggingSLMModel.LANReportName, 
                OutputParameterGroupIndex.Report, BasicEnv.PostProcessing.noLevelCountersPlusExtras, ParameterDataType.Int32, null, null, true, 1);

            // Elapsed time is a TimeSpan without units.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ElapsedTimeGroupName, LoggingSLMModel.ElapsedTimeReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.TimeSpan, null, null, true);

			// Start and stop of the report period are DateTime values without units.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.StartDateTimeGroupName, LoggingSLMModel.StartDateTimeReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.DateTime, null, null, true);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.StopDateTimeGroupName, LoggingSLMModel.StopDateTimeReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.DateTime, null, null, true);

			// The persistent overload flag is a Boolean without units.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.PersistentOverloadGroupName, LoggingSLMModel.PersistentOverloadReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Boolean, null, null, true);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LAFSavQGroupName, LoggingSLMModel.LAFSavQReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // Protection groups, starts
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.TWAGroupName, LoggingSLMModel.TWAReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			// The Protection group parameters are created like the levels above, with the same
			// Report index and units.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.TWAvGroupName, LoggingSLMModel.TWAvReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // EA is stored as a Double with the same unit for storage and output, and takes the
            // trailing argument 1.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.EAGroupName, LoggingSLMModel.EAReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitPa2h, ModelUnits.UnitPa2h, true, 1);

            // The dose parameters, measured and projected, are Int32 with percent units, each with
            // the trailing argument 1.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.DoseAGroupName, LoggingSLMModel.DoseAReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.DoseAFSQGroupName, LoggingSLMModel.DoseAFSQReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.PROJDoseAGroupName, LoggingSLMModel.PROJDoseAReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.PROJDoseAFSQGroupName, LoggingSLMModel.PROJDoseAFSQReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

			// Peak counts are Int32 without a physical unit.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ACZPeaksLimitGroupName, LoggingSLMModel.ACZPeaksLimitReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit, true, 1);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ACZPeaksUpperGroupName, LoggingSLMModel.ACZPeaksUpperReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit, true, 1);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ACZPeaksLowerGroupName, LoggingSLMModel.ACZPeaksLowerReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit, true, 1);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.TACZpeakGroupName, LoggingSLMModel.TACZpeakReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.DateTime, null, null, true, 1);
            // Protection groups, ends.



            // Report and Result measurement parameters:

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.WindDirectionAverageGroupName, LoggingSLMModel.WindDirectionAverageReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg, true);
            // Wind direction min, max and average all use degree units for both storage and
            // output.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.WindDirectionMinGroupName, LoggingSLMModel.WindDirectionMinReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.WindDirectionMaxGroupName, LoggingSLMModel.WindDirectionMaxReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg, true);

            // Wind speed values are Doubles in the same unit for storage and output.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.WindSpeedAverageGroupName, LoggingSLMModel.WindSpeedAverageReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.WindSpeedMinGroupName, LoggingSLMModel.WindSpeedMinReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.WindSpeedMaxGroupName, LoggingSLMModel.WindSpeedMaxReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers, true);

            // Temperature is stored in one unit (UnitKelvin) and output in another (UnitCelsius),
            // unlike the other weather values.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.TemperatureAverageGroupName, LoggingSLMModel.TemperatureAverageReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitKelvin, ModelUnits.UnitCelsius, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.HumidityAverageGroupName, LoggingSLMModel.HumidityAverageReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitPercent, ModelUnits.UnitPercent, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.PressureAverageGroupName, LoggingSLMModel.PressureAverageReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnithPa, ModelUnits.UnithPa, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.RainGaugeAverageGroupName, LoggingSLMModel.RainGaugeAverageReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitMilliMeter, ModelUnits.UnitMilliMeter, true);

            // The maximum LAeqdT value is an Int16 level like the others.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.MaxLAeqdTGroupName, LoggingSLMModel.MaxLAeqdTReportName, 
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);


            // UpdateFinished is the only parameter in this method created without the trailing
            // true argument. Its reference is kept so it can be set up directly.
            IParameter updateFinished = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.UpdateFinished.NameGroup, LoggingSLMModel.UpdateFinished.NameReport,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Boolean, null, null);
            // The undefined value and the current value are both false before the parameter is
            // marked undefined, so it starts as undefined false.
            updateFinished.UndefinedValue = false;
            updateFinished.Value = false;
            // The parameter is left undefined after creation.
            updateFinished.Undefined = true;
            // AlwaysUpdate is set on this parameter only.
            updateFinished.AlwaysUpdate = true;
        }

        /// <summary>
        /// <br>
        /// INTERNAL METHOD. Should only be called from localy defined methods.
        /// <br>
		/// Create all no save parameters.
		/// </summary>
		/// <param name="model">Reference to the instrument model.</param>
		/// <param name="parameters">Container of all no save parameters.</param>
		/// <param name="outputParameters">Container of all output parameters.</param>
        private static void CreateExtraEnhancedNoSaveParameters( ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters )
        {
            // The CPB max and min arrays hold MeasurementDataLengths.CPBSpectrumLength entries, one per
            // band.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.CPBLACZFmaxGroupName, LoggingSLMModel.CPBLACZFmaxReportName,
                OutputParameterGroupIndex.Report, MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            // Each CPB spectrum gets MeasurementDataLengths.CPBSpectrumLength Int16 entries, in
            // contrast to the single Report values created by the broadband method.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.CPBLACZSmaxGroupName, LoggingSLMModel.CPBLACZSmaxReportName,
                OutputParameterGroupIndex.Report, MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.CPBLACZFminGroupName, LoggingSLMModel.CPBLACZFminReportName,
                OutputParameterGroupIndex.Report, MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.CPBLACZSminGroupName, LoggingSLMModel.CPBLACZSminReportName,
                OutputParameterGroupIndex.Report, MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.CPBLACZeqGroupName, LoggingSLMModel.CPBLACZeqReportName,
                OutputParameterGroupIndex.Report, MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // The four SIL-type values use the class's own Group and Report name constants and are
            // single Int16 levels.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, EnhancedLoggingCPBModel.CPBSILGroupName, EnhancedLoggingCPBModel.CPBSILReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, EnhancedLoggingCPBModel.CPBPSILGroupName, EnhancedLoggingCPBModel.CPBPSILReportName,
                OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, EnhancedLoggingCPBModel.CPBSIL3GroupName, EnhancedLoggingCPBModel.CPBSIL3ReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

			// The TaiSIL report value is created here; the XML groups list CPBTaiSIL as a trigger
			// choice.
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, EnhancedLoggingCPBModel.CPBTaiSILGroupName, EnhancedLoggingCPBModel.CPBTaiSILReportName,
				OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // The size is the product of PostProcessingCpb.noLevelCountersPlusExtras and the
            // spectrum length, one block of counters per band. For illustration, were they 3 and 4
            // the array would hold 12 Int32 entries.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LANCPBGroupName, LoggingSLMModel.LANCPBReportName, 
                OutputParameterGroupIndex.Report, PostProcessingCpb.noLevelCountersPlusExtras * MeasurementDataLengths.CPBSpectrumLength, ParameterDataType.Int32, null, null, true, 1);


            // Daily noise exposure group
            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LdayGroupName, LoggingSLMModel.LdayResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            // The Result parameters are created with CreateAddResultOutputParameter against the
            // groups built in CreateExtraEnhancedSaveParameters, with the same Int16 level units.
            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LeveningGroupName, LoggingSLMModel.LeveningResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LnightGroupName, LoggingSLMModel.LnightResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // Lden and Ldn results follow the same pattern as the day, evening and night results.
            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LdenGroupName, LoggingSLMModel.LdenResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LdnGroupName, LoggingSLMModel.LdnResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);


            // Daily CIC checks

            // Third daily activity check, starts
            IParameter param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICStatusGroupName, LoggingSLMModel.ThirdCICStatusResultName,
                0, ParameterDataType.Enum, null, null, typeof(CICStatusInformation));
            // The Result parameter gets its user object info from the Result name.
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICStatusResultName, null, null);
            // Only the status and deviation results get the extra user object info with
            // BroadBandSlow display.
            BasicEnvModel.AddBasicEnvUserObjectInfo(param, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[LoggingSLMModel.ThirdCICStatusName].UserObject).ResultParameter = param;
            ((UserObject)outputParameters[LoggingSLMModel.ThirdCICStatusGroupName].UserObject).ResultParameter = param;

            // The time zone result is a DateTime with no units.
            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICTimeZoneGroupName, LoggingSLMModel.ThirdCICTimeZoneResultName,
                0, ParameterDataType.DateTime, null, null);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICTimeZoneResultName, null, null);

            // The level results get only AddUserObjectInfo, without the extra display info or
            // linking.
            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICLevelGroupName, LoggingSLMModel.ThirdCICLevelResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICLevelResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICBackgroundLevelBeforeGroupName, LoggingSLMModel.ThirdCICBackgroundLevelBeforeResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICBackgroundLevelBeforeResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICMeasureLevelGroupName, LoggingSLMModel.ThirdCICMeasureLevelResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICMeasureLevelResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICGeneratorLevelGroupName, LoggingSLMModel.ThirdCICGeneratorLevelResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICGeneratorLevelResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICBackgroundLevelAfterGroupName, LoggingSLMModel.ThirdCICBackgroundLevelAfterResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICBackgroundLevelAfterResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICDeviationFromReferenceGroupName, LoggingSLMModel.ThirdCICDeviationFromReferenceResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.ThirdCICDeviationFromReferenceResultName, null, null);
            // The deviation result is linked the same way as the status result: both the named
            // parameter's and its group's UserObject get it as ResultParameter. Those UserObjects
            // are cast directly, so they must exist and be of type UserObject.
            BasicEnvModel.AddBasicEnvUserObjectInfo(param, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[LoggingSLMModel.ThirdCICDeviationFromReferenceName].UserObject).ResultParameter = param;
            ((UserObject)outputParameters[LoggingSLMModel.ThirdCICDeviationFromReferenceGroupName].UserObject).ResultParameter = param;
            // Third daily activity check, ends



            // Fourth daily activity check, starts
            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICStatusGroupName, LoggingSLMModel.FourthCICStatusResultName,
                0, ParameterDataType.Enum, null, null, typeof(CICStatusInformation));
            // The fourth check repeats the third-check pattern with the Fourth names.
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICStatusResultName, null, null);
            BasicEnvModel.AddBasicEnvUserObjectInfo(param, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[LoggingSLMModel.FourthCICStatusName].UserObject).ResultParameter = param;
            ((UserObject)outputParameters[LoggingSLMModel.FourthCICStatusGroupName].UserObject).ResultParameter = param;

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICTimeZoneGroupName, LoggingSLMModel.FourthCICTimeZoneResultName,
                0, ParameterDataType.DateTime, null, null);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICTimeZoneResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICLevelGroupName, LoggingSLMModel.FourthCICLevelResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICLevelResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICBackgroundLevelBeforeGroupName, LoggingSLMModel.FourthCICBackgroundLevelBeforeResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICBackgroundLevelBeforeResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICMeasureLevelGroupName, LoggingSLMModel.FourthCICMeasureLevelResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICMeasureLevelResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICGeneratorLevelGroupName, LoggingSLMModel.FourthCICGeneratorLevelResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICGeneratorLevelResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICBackgroundLevelAfterGroupName, LoggingSLMModel.FourthCICBackgroundLevelAfterResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICBackgroundLevelAfterResultName, null, null);

            param = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICDeviationFromReferenceGroupName, LoggingSLMModel.FourthCICDeviationFromReferenceResultName,
                0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(param, LoggingSLMModel.FourthCICDeviationFromReferenceResultName, null, null);
            // Same linking as for the third check's deviation.
            BasicEnvModel.AddBasicEnvUserObjectInfo(param, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[LoggingSLMModel.FourthCICDeviationFromReferenceName].UserObject).ResultParameter = param;
            ((UserObject)outputParameters[LoggingSLMModel.FourthCICDeviationFromReferenceGroupName].UserObject).ResultParameter = param;
            // Fourth daily activity check, ends
        }

        /// <summary>
        /// Setup all the extra default values for the Enhanced Logging save parameters
        /// </summary>
        /// <param name="model">Reference to the instrument model.</param>
        /// <param name="parameters">Container of all save parameters.</param>
        /// <param name="outputParameters">Container of all output parameters.</param>
		private static void CreateExtraEnhancedSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
            // EnhancedLogging full 200 ralated ************************************

            // Daily noise exposure parameters
			BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.LdayGroupName, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            // Each daily exposure value first gets a group output parameter, then a named save
            // parameter in that group. The no-save method later attaches its Result parameter to
            // the same group.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LdayGroupName, LoggingSLMModel.LdayName, 0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

			// Evening, night, Lden and Ldn follow the same two-step pattern.
			BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.LeveningGroupName, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LeveningGroupName, LoggingSLMModel.LeveningName, 0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

			BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.LnightGroupName, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LnightGroupName, LoggingSLMModel.LnightName, 0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

			BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.LdenGroupName, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LdenGroupName, LoggingSLMModel.LdenName, 0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

			BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.LdnGroupName, ModelUnits.UnitdB100, ModelUnits.UnitdB);
			BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.LdnGroupName, LoggingSLMModel.LdnName, 0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // Daily CIC checks

            // Third daily activity check, starts
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICStatusGroupName, null, null);
            // The CIC status is an enum parameter of type CICStatusInformation. Its reference is
            // kept so its undefined value can be set.
            IParameter param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICStatusGroupName, LoggingSLMModel.ThirdCICStatusName,
                0, 0, ParameterDataType.Enum, null, null, false, 100, typeof(CICStatusInformation));
            // An undefined status reads as CICStatusInformation.Undefined.
            param.UndefinedValue = CICStatusInformation.Undefined;

         	BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICTimeZoneGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICTimeZoneGroupName, LoggingSLMModel.ThirdCICTimeZoneName,
                0, 0, ParameterDataType.DateTime, null, null, false, 100, typeof(CICStatusInformation));
            // An undefined time zone takes the default reference time zone from
            // PersistentDataCICCalibration.
            param.UndefinedValue = PersistentDataCICCalibration.CICDefaultReferenceTimeZone;

			BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICLevelGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICLevelGroupName, LoggingSLMModel.ThirdCICLevelName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            // Level parameters of the check use Int16.MinValue as the undefined value, the lowest
            // Int16, which lies outside normal levels.
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICBackgroundLevelBeforeGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICBackgroundLevelBeforeGroupName, LoggingSLMModel.ThirdCICBackgroundLevelBeforeName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICMeasureLevelGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICMeasureLevelGroupName, LoggingSLMModel.ThirdCICMeasureLevelName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICGeneratorLevelGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICGeneratorLevelGroupName, LoggingSLMModel.ThirdCICGeneratorLevelName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICBackgroundLevelAfterGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICBackgroundLevelAfterGroupName, LoggingSLMModel.ThirdCICBackgroundLevelAfterName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.ThirdCICDeviationFromReferenceGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.ThirdCICDeviationFromReferenceGroupName, LoggingSLMModel.ThirdCICDeviationFromReferenceName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;
            // Third daily activity check, ends

            // Fourth daily activity check, starts
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICStatusGroupName, null, null);
            // The fourth check repeats the third check's parameters and undefined values with the
            // Fourth names.
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICStatusGroupName, LoggingSLMModel.FourthCICStatusName,
                0, 0, ParameterDataType.Enum, null, null, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICTimeZoneGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICTimeZoneGroupName, LoggingSLMModel.FourthCICTimeZoneName,
                0,0, ParameterDataType.DateTime, null, null, false, 100, typeof(CICStatusInformation));
            // Same default time zone as for the third check.
            param.UndefinedValue = PersistentDataCICCalibration.CICDefaultReferenceTimeZone;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICLevelGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICLevelGroupName, LoggingSLMModel.FourthCICLevelName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICBackgroundLevelBeforeGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICBackgroundLevelBeforeGroupName, LoggingSLMModel.FourthCICBackgroundLevelBeforeName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICMeasureLevelGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICMeasureLevelGroupName, LoggingSLMModel.FourthCICMeasureLevelName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICGeneratorLevelGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICGeneratorLevelGroupName, LoggingSLMModel.FourthCICGeneratorLevelName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;


            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICBackgroundLevelAfterGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICBackgroundLevelAfterGroupName, LoggingSLMModel.FourthCICBackgroundLevelAfterName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            param.UndefinedValue = Int16.MinValue;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, LoggingSLMModel.FourthCICDeviationFromReferenceGroupName, null, null);
            param = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, LoggingSLMModel.FourthCICDeviationFromReferenceGroupName, LoggingSLMModel.FourthCICDeviationFromReferenceName,
                0, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100, typeof(CICStatusInformation));
            // Last parameter of the fourth check, with the same Int16.MinValue undefined value.
            param.UndefinedValue = Int16.MinValue;
            // Fourth daily activity check, ends
		}

		/// <summary>
		/// Find the most suitable FSQ for the slected outputs.
		/// </summary>
		/// <param name="sender">The full scale level parameter that changed.</param>
		/// <param name="eventArgs">Describes the change.</param>
		protected override void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// The base handler runs first, then this template copies the level into the Report CPB
			// post processing.
			base.FullScaleLevelAfterChangeHandler(sender, eventArgs);

			// A sender that is not an IParameter is ignored.
			IParameter param = sender as IParameter;
			if (param == null)
				return;


			// Only value and undefined-state changes are forwarded; other change parts are
			// ignored.
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					{
						// The channel is derived from the parameter's name, so the Ch2 parameter,
						// named with the channel suffix, maps to Ch2.
						TChannels ch = Model.GetChannel(param.Name);
						// The level is copied only if the model reports that channel as in use, so
						// a change on an unused channel leaves the post processing unchanged.
						if (model.ValidChannelUsed(ch))
							enhancedLoggingPostProcessing.FullScaleLevel = param.ValueDouble;
					}
					break;
			}

		}

		/// <summary>
		/// Passes a changed exposure time on to the enhanced logging occupational health post processing.
		/// </summary>
		/// <param name="sender">The exposure time parameter.</param>
		/// <param name="eventArgs">Describes the change.</param>
		protected override void ExposureTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// The base handler runs first, then a value or undefined change is copied to the
			// Report occupational health post processing.
			base.ExposureTimeAfterChangeHandler(sender, eventArgs);

			IParameter ExposureTimeParameter = sender as IParameter;
			if (ExposureTimeParameter == null)
				return;


			// Value is cast directly to TimeSpan, so the exposure time parameter must hold a
			// TimeSpan on both change kinds.
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// Writes to the Report instance, which exists because the constructor attaches
					// this handler only after creating it.
					this.enhancedLoggingPostProcessingOccHealth.ExposureTime = (TimeSpan)ExposureTimeParameter.Value;
					break;
			}
		}

		/// <summary>
		/// Passes a changed reference time on to the enhanced logging occupational health post processing.
		/// </summary>
		/// <param name="sender">The reference time parameter.</param>
		/// <param name="eventArgs">Describes the change.</param>
		protected override void ReferenceTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// Same flow as the exposure time handler, for the reference time.
			base.ReferenceTimeAfterChangeHandler(sender, eventArgs);

			IParameter referenceTimeParameter = sender as IParameter;
			if (referenceTimeParameter == null)
				return;


			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// The cast requires a TimeSpan value; the Report instance receives it.
					this.enhancedLoggingPostProcessingOccHealth.ReferenceTime = (TimeSpan)referenceTimeParameter.Value;
					break;
			}
		}


		/// <summary>
		/// Gets Post processing of levels on an measurement session.
		/// </summary>
		public override PostProcessing EnhancedLoggingPostProcessing
		{
			get
			{
				// Returns the Report-index CPB post processing created in the constructor, or null
				// after Dispose.
				return this.enhancedLoggingPostProcessing;
			}
		}

		/// <summary>
		/// Gets Post processing of levels on an measurement session.
		/// </summary>
		public override PostProcessingOccHealth EnhancedLoggingPostProcessingOccHealth
		{
			get
			{
				// Returns the Report-index occupational health post processing, or null after
				// Dispose.
				return this.enhancedLoggingPostProcessingOccHealth;
			}
		}
	}
}
