/*
 * Builds a logging template model on top of LoggingSLMModel. It connects setup parameter groups,
 * creates save and no-save output parameters (Report-index values, noise-indicator Results and two
 * CIC sets), starts a measurement machine and registers its commands. Full-scale, exposure-time
 * and reference-time changes reach the Report-index post-processing objects through AfterChange
 * handlers, which Dispose removes before releasing those objects. SaveSetup and the instance
 * LoadSetup pass the model's own groups to an IStorageOpenSetup. The static LoadSetup builds
 * equivalent groups over caller-given collections. Static XML strings describe the setup view,
 * with variants chosen by instrument type.
 */
using System;
using System.Collections;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application.BasicEnv;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{


	/// <summary>
	/// Summary description for EnhancedLoggingSLMModel
	/// </summary>
	public class EnhancedLoggingSLMModel : LoggingSLMModel, IBasicEnvTemplateModel
	{
        #region Attributes

        /// <summary>
        /// Post Processing Enhanced Logging
        /// </summary>
        /// <remarks>
        /// IMPORTANT: this variable must have a different name than the corresponding PostProcessing variable in the base class!!
        /// </remarks>
        [CLSCompliant(false)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected PostProcessing enhancedLoggingPostProcessing = null;

        /// <summary>
        /// Post Processing Occupational Health Enhanced Logging
        /// </summary>
        /// <remarks>
        /// IMPORTANT: this variable must have a different name than the corresponding PostProcessing variable in the base class!!
        /// </remarks>
        [CLSCompliant(false)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected PostProcessingOccHealth enhancedLoggingPostProcessingOccHealth = null;

        /// <summary>
        /// setup parameters for enhanced logging
        /// </summary>
        protected EnhancedLoggingSetupParameterGroup enhancedLoggingSetupParameterGroup = null;

        /// <summary>
        /// parameters for enhanced logging (no save)
        /// </summary>
        protected EnhancedLoggingSetupNoSaveParameterGroup enhancedLoggingSetupNoSaveParameterGroup = null;

        /// <summary>
        /// Parameters for timer trigger
        /// </summary>
        protected TimerTriggerSetupParameterGroup timerTriggerSetupParameterGroup = null;

        /// <summary>
        /// Parameters for internal level trigger
        /// </summary>
        protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup1;

        /// <summary>
        /// Parameters for internal level trigger
        /// </summary>
        protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup2;

        /// <summary>
        /// Parameters for internal level trigger
        /// </summary>
        protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup3;

        #endregion Attributes


        #region Constructors

        /// <summary>
        /// Creates an instance of the EnhancedLoggingSLMModel.
        /// </summary>
        /// <param name="model">the model to which this template model belongs.</param>
        /// <param name="measurementsSupported">true if measurements are supported, false if not.</param>
        public EnhancedLoggingSLMModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.EnhancedLoggingSLM, measurementsSupported)
        {
            // Every group below gets this one localization manager and is connected to
            // model.SetupParameters right after it is created. That way, each group is live in the
            // shared setup collection before any later step, such as creating the measurement
            // machine, runs.
            ILocalizationManager localization = model.Localization;

            // setupParameterGroup, slmParameterGroup and the other groups not declared in this
            // class are inherited fields. The constructor body runs after the base constructor, so
            // these assignments fill fields the base call has left for this class.
            setupParameterGroup = new SetupParameterGroup(localization);
            setupParameterGroup.ConnectTo(model.SetupParameters);

            // The flag passed as true here is passed as false when the static LoadSetup builds the
            // same group types. The constructor uses true for every group that takes it: SLM, both
            // inputs, output, statistics and sound recording.
            slmParameterGroup = new SLMParameterGroup(localization, true);
            slmParameterGroup.ConnectTo(model.SetupParameters);

            enhancedLoggingSetupParameterGroup = new EnhancedLoggingSetupParameterGroup(localization);
            enhancedLoggingSetupParameterGroup.ConnectTo(model.SetupParameters);

            // This group also gets model.SetupParameters in its constructor, as well as being
            // connected to it. It appears in no AddGroup list in SaveSetup or either LoadSetup, so
            // its values are never written to or read from a setup file.
            enhancedLoggingSetupNoSaveParameterGroup = new EnhancedLoggingSetupNoSaveParameterGroup(localization, model.SetupParameters);
            enhancedLoggingSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);

            loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(localization);
            loggingMarkerParameterGroup.ConnectTo(model.SetupParameters);

            loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(localization);
            loggingSlmSetupParameterGroup.ConnectTo(model.SetupParameters);

            // Index 0 goes into the inherited internalLevelTriggerSetupParameterGroup field, while
            // indices 1 to 3 use this class's three own fields. SaveSetup and both LoadSetup
            // methods list the four in index order 0, 1, 2, 3.
            internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(localization, 0);
            internalLevelTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);

            // This class's Dispose disposes only the groups with indices 1, 2 and 3. The index 0
            // group lives in an inherited field and is not disposed by this override.
            internalLevelTriggerSetupParameterGroup1 = new InternalLevelTriggerSetupParameterGroup(localization, 1);
            internalLevelTriggerSetupParameterGroup1.ConnectTo(model.SetupParameters);

            internalLevelTriggerSetupParameterGroup2 = new InternalLevelTriggerSetupParameterGroup(localization, 2);
            internalLevelTriggerSetupParameterGroup2.ConnectTo(model.SetupParameters);

            internalLevelTriggerSetupParameterGroup3 = new InternalLevelTriggerSetupParameterGroup(localization, 3);
            internalLevelTriggerSetupParameterGroup3.ConnectTo(model.SetupParameters);

            // One input group per channel, TChannels.Ch1 and TChannels.Ch2, both built for the
            // model's instrument type. Both are saved and loaded for every instrument type,
            // although only the Type2250 XML from SetupParameterGroups lists the Ch2 input
            // parameters.
            inputParameterGroup = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(model.SetupParameters);

            inputParameterGroupCh2 = new InputParameterGroup(localization, true, model.InstrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(model.SetupParameters);

            outputParameterGroup = new OutputParameterGroup(localization, true);
            outputParameterGroup.ConnectTo(model.SetupParameters);

            statisticsParameterGroup = new StatisticsParameterGroup(localization, true);
            statisticsParameterGroup.ConnectTo(model.SetupParameters);

            // RequiredLicense reads SoundRecordingModeName from this group's Parameters to decide
            // whether a sound-recording license is added.
            soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localization, true, model.InstrumentType);
            soundRecordingParameterGroup.ConnectTo(model.SetupParameters);

            triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localization);
            triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);

            occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localization);
            occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);

            timerTriggerSetupParameterGroup = new TimerTriggerSetupParameterGroup(localization);
            timerTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);

            // The noise group is connected here but is missing from SaveSetup and the instance
            // LoadSetup lists. The static LoadSetup builds and reads its own NoiseParameterGroup.
            noiseParameterGroup = new NoiseParameterGroup(localization);
            noiseParameterGroup.ConnectTo(model.SetupParameters);

            // The performance span opens only after all parameter groups are connected. It
            // therefore measures parameter creation, the machine, post-processing, handler wiring
            // and command registration, but not group construction.
            ModelPerformance.Start(ModelPerformanceType.EnhancedLoggingSLMModelCreate);

			// profileContainerAnnotations is an inherited field. It starts here as a two-slot
			// array with both slots empty, and nothing else in this class writes to it.
			profileContainerAnnotations = new PersistentDataProfileAnnotationContainer[2];
			profileContainerAnnotations[0] = null;
			profileContainerAnnotations[1] = null;

            // All creation calls below, the measurement machine and every post-processing object
            // get this same output collection. Names they create or look up therefore meet in one
            // place.
            IParameterCollection outputParameters = model.OutputParameters;

            // setup and connect the ModelView parameter collection (save parameters)
            saveParameters = new ParameterCollection();
            // CreateExtraEnhancedNoSaveParameters later indexes outputParameters under the same
            // ThirdCIC and FourthCIC names that this save step passes to its create helpers.
            // Building save parameters before no-save parameters keeps that order.
            CreateSaveParameters(model, saveParameters, outputParameters);

            // setup and connect the ModelView parameter collection (noSave parameters)
            noSaveParameters = new ParameterCollection();
            CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            // The trigger-input voltage no-save parameter comes from the base class's static
            // helper. It is added after this class's own no-save set, into the same
            // noSaveParameters collection.
            LoggingSLMModel.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);

            // create the measurement machine for this model
            if (measurementsSupported)
            {
                // Both variants get the same three arguments. Everything after this point
                // (Initialize, the commands, Stop and ReInitialize in LoadSetup, Dispose) works
                // through the measurementMachine field, whichever variant it holds.
                measurementMachine = new MeasurementMachineEnhancedLoggingSLM(model, this, outputParameters);
            }
            else
            {
                measurementMachine = new NoMeasurementMachineEnhancedLoggingSLM(model, this, outputParameters);
            }

			// One PostProcessing per OutputParameterGroupIndex: Total goes into the inherited
			// postProcessing, Logged into loggingPostProcessing and Report into
			// enhancedLoggingPostProcessing. All are constructed with true as the second argument.
			postProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Total);
			loggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Logged);
			enhancedLoggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Report);

            // set the parameters in the post-processing
			postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			// Each post-processing object adds its own no-save parameters to the shared
			// noSaveParameters collection, in the order Total, Logged, Report.
			loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			enhancedLoggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            // and register for changes (underlying PostProcessing does not do this)
		    outputParameters[Parameters.FullScaleLevelName].AfterChange += FullScaleLevelAfterChangeHandler;
			// The Ch1 and Ch2 full-scale parameters share one handler. The Ch2 name is the Ch1
			// name plus Model.ChannelName(TChannels.Ch2), the same pattern Dispose uses to unhook
			// it. The handler dereferences enhancedLoggingPostProcessing, which is why subscribing
			// waits until that object exists.
			outputParameters[Parameters.FullScaleLevelName+Model.ChannelName(TChannels.Ch2)].AfterChange += FullScaleLevelAfterChangeHandler;

            // The Report-index occupational-health object goes into this class's field and the
            // Total-index one into the inherited postProcessingOccHealth. Their no-save parameters
            // are created in that same order, Report first.
            enhancedLoggingPostProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Report);
            postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);

            enhancedLoggingPostProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            // Both handlers write into enhancedLoggingPostProcessingOccHealth, which was created
            // above, so subscribing before its creation would hand a change event a null target.
            // Dispose removes exactly these two subscriptions.
            model.SetupParameters[Nomenclature2270.ExposureTimeName].AfterChange += ExposureTimeAfterChangeHandler;
            model.SetupParameters[Nomenclature2270.ReferenceTimeName].AfterChange += ReferenceTimeAfterChangeHandler;

            // initialize this model
            measurementMachine.Initialize();

            // add the commands for this model
            model.Commands.Add(new StartCommand(model, measurementMachine));
            // Every command, from StartCommand through MatronSwitchCommand, gets the model and the
            // same measurementMachine instance. Initialize has already run by the time the
            // commands are registered.
            model.Commands.Add(new StopCommand(model, measurementMachine));
            model.Commands.Add(new ContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseCommand(model, measurementMachine));
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new BackEraseCommand(model, measurementMachine));
            model.Commands.Add(new EventCommand(model, measurementMachine));
            model.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));
            model.Commands.Add(new NextMarkerCommand(model, measurementMachine));
            model.Commands.Add(new PreviousMarkerCommand(model, measurementMachine));
            model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));

            UseWatchDog = true;

            // This closes the span opened after group creation. UseWatchDog, an inherited
            // property, is set true as the last setup step inside the span.
            ModelPerformance.End(ModelPerformanceType.EnhancedLoggingSLMModelCreate);
        }

        #endregion Constructors


        #region Public methods


        /// <summary>
        /// Save model setup.
        /// </summary>
        /// <param name="storageFolder">folder in storage to save file in.</param>
        /// <param name="saveTemplate">true - save system parameters, false - do not save system parameters.</param>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            // Both locals start null. That lets the catch choose between setupFile.FullPath and
            // SetupName for its message, and lets the finally close the writer only if it was
            // obtained.
            IStorageSetup setupFile = null;
            IStorageOpenSetup setupFileOpen = null;

            try
            {
                // open the setup file for this template type
                setupFile = storageFolder.GetSetup(SetupName);
                // An existing setup with this name is deleted before a new one is created. An
                // IOException from Delete is swallowed and CreateSetup still runs, while any other
                // exception from Delete goes to the outer catch and is wrapped.
                if (setupFile != null)
                {
                    try
                    {
                        setupFile.Delete(true);
                    }
                    catch (IOException)
                    {
                        // ignore and hope it will be overwritten anyway
                    }
                }

                // CreateBegin returns the open writer. Groups are added between CreateBegin and
                // CreateEnd, and only then is the content written.
                setupFile = storageFolder.CreateSetup(SetupName);
                setupFileOpen = setupFile.CreateBegin();

                // add the parameter groups to the setup-file
                setupFileOpen.AddGroup(model.SystemSaveParameterGroup);
                // After the model's system save group, the order matches the static LoadSetup,
                // which also reads a system group first and places both transducer groups between
                // statistics and sound recording. The static reader adds a NoiseParameterGroup at
                // the end, which is not written here.
                setupFileOpen.AddGroup(setupParameterGroup);
                setupFileOpen.AddGroup(slmParameterGroup);
                setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup);
                setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup1);
                setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup2);
                setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup3);
                setupFileOpen.AddGroup(enhancedLoggingSetupParameterGroup);
                setupFileOpen.AddGroup(loggingMarkerParameterGroup);
                setupFileOpen.AddGroup(loggingSlmSetupParameterGroup);
                setupFileOpen.AddGroup(inputParameterGroup);
                setupFileOpen.AddGroup(inputParameterGroupCh2);
                setupFileOpen.AddGroup(outputParameterGroup);
                setupFileOpen.AddGroup(statisticsParameterGroup);
                // With saveTemplate true, the transducer groups for both channels are left out.
                // For example, a template save writes 18 groups, while a save with saveTemplate
                // false writes 20, the two transducer groups sitting between statistics and sound
                // recording.
                if (!saveTemplate)
                {
                    setupFileOpen.AddGroup(model.TransducerParameterGroup);
                    setupFileOpen.AddGroup(model.TransducerParameterGroupCh2);
                }
                setupFileOpen.AddGroup(soundRecordingParameterGroup);
                setupFileOpen.AddGroup(triggerInputSetupParameterGroup);
                setupFileOpen.AddGroup(occHealthSetupParameterGroup);
                setupFileOpen.AddGroup(timerTriggerSetupParameterGroup);

                // CreateEnd completes the group list started by CreateBegin. WriteToStorageSetup
                // then writes the content to storage.
                setupFileOpen.CreateEnd();
                setupFileOpen.WriteToStorageSetup();
            }
            catch (Exception e)
            {
                // rethrow exception as InvalidOperationException
                String sMessage = String.Format("Could not write set-up to file: {0}",
                        setupFile != null ? setupFile.FullPath : SetupName);

                // Any failure from GetSetup through WriteToStorageSetup is traced and rethrown as
                // InvalidOperationException with the original as inner exception. If GetSetup
                // itself threw, setupFile is still null and the message falls back to SetupName.
                // After CreateSetup, it carries the new setup's FullPath.
                DebugPrint.Trace(sMessage);
                throw new InvalidOperationException(sMessage, e);
            }
            finally
            {
                // The finally runs on success and on failure. It closes the writer only if
                // CreateBegin returned one, then clears both locals.
                if (setupFileOpen != null)
                {
                    setupFileOpen.Close();
                }

                setupFileOpen = null;
                setupFile = null;
            }
        }

        /// <summary>
        /// Cleanup contained resources.
        /// </summary>
        /// <param name="disposing">true: release both managed and unmanaged resources; false: release only unmanaged resources.</param>
        protected override void Dispose(Boolean disposing)
        {
            // The whole body, including the base call, runs only while disposed is false.
            if (!disposed)
            {
                // Managed cleanup happens only when disposing is true. With false, the only work
                // done is base.Dispose(false).
                if (disposing)
                {
                    // cleanup the measurement machine
                    IDisposable disposable = measurementMachine as IDisposable;
                    // The machine is disposed only if its runtime type implements IDisposable. The
                    // field is set to null in either case.
                    if (disposable != null)
                    {
                        // let the measurement machine cleanup the rest
                        disposable.Dispose();
                        disposable = null;
                    }
                    measurementMachine = null;
					// The handlers are removed under the same names used when subscribing.
					// Removing them matters because the post-processing fields are nulled just
					// below, and a later full-scale, exposure or reference change would otherwise
					// call a handler that dereferences null. Removing them also stops the
					// parameters' events from holding a reference to this model.
					model.OutputParameters[Parameters.FullScaleLevelName].AfterChange -= FullScaleLevelAfterChangeHandler;
					model.OutputParameters[Parameters.FullScaleLevelName+Model.ChannelName(TChannels.Ch2)].AfterChange -= FullScaleLevelAfterChangeHandler;

                    model.SetupParameters[Nomenclature2270.ExposureTimeName].AfterChange -= ExposureTimeAfterChangeHandler;
                    model.SetupParameters[Nomenclature2270.ReferenceTimeName].AfterChange -= ReferenceTimeAfterChangeHandler;

                    // cleanup the post processing
                    if (postProcessing != null)
                    {
                        // Each post-processing object is disposed and its field nulled, with a
                        // null check first. Once this runs, the EnhancedLoggingPostProcessing and
                        // EnhancedLoggingPostProcessingOccHealth properties return null.
                        postProcessing.Dispose();
                        postProcessing = null;
                    }

                    if (postProcessingOccHealth != null)
                    {
                        postProcessingOccHealth.Dispose();
                        postProcessingOccHealth = null;
                    }


                    if (enhancedLoggingPostProcessing != null)
                    {
                        enhancedLoggingPostProcessing.Dispose();
                        enhancedLoggingPostProcessing = null;
                    }

                    if ( enhancedLoggingPostProcessingOccHealth != null)
                    {
                        enhancedLoggingPostProcessingOccHealth.Dispose();
                        enhancedLoggingPostProcessingOccHealth = null;
                    }

                    if (loggingPostProcessing != null)
                    {
                        loggingPostProcessing.Dispose();
                        loggingPostProcessing = null;
                    }

                    // dispose the setup parameter groups
                    DisposeParameterGroup(enhancedLoggingSetupParameterGroup);
                    // Only the groups declared in this class, plus the timer-trigger group, are
                    // disposed and nulled here. Inherited groups, including the index 0
                    // level-trigger group, are not touched by this override.
                    DisposeParameterGroup(enhancedLoggingSetupNoSaveParameterGroup);
                    DisposeParameterGroup(internalLevelTriggerSetupParameterGroup1);
                    DisposeParameterGroup(internalLevelTriggerSetupParameterGroup2);
                    DisposeParameterGroup(internalLevelTriggerSetupParameterGroup3);
                    enhancedLoggingSetupParameterGroup = null;
                    enhancedLoggingSetupNoSaveParameterGroup = null;
                    internalLevelTriggerSetupParameterGroup1 = null;
                    internalLevelTriggerSetupParameterGroup2 = null;
                    internalLevelTriggerSetupParameterGroup3 = null;
                    DisposeParameterGroup(timerTriggerSetupParameterGroup);
                    timerTriggerSetupParameterGroup = null;

                }

                // The base class is disposed after this class's own cleanup, for either value of
                // disposing.
                base.Dispose(disposing);
            }
        }

        


        /// <summary>
        /// Retrieve the "internal" information for an alarm.
        /// </summary>
        /// <param name="messageTag">the template specific tag used for the message.</param>
        /// <param name="alarm">the alarm to be saved in the logging file.</param>
        /// <returns>a string with additional information for the alarm.</returns>
        public override string AlarmInformation(String messageTag, Alarm alarm)
        {
            // The base text is the starting point. Report lines are appended only when the system
            // notification flag is true and the alarm is a ReportAlarm; otherwise the base text is
            // returned unchanged.
            string msg = base.AlarmInformation(messageTag, alarm);

            // The cast unboxes Value, so it throws if Value is not a boxed bool.
            if ((bool)model.SystemParameters[Nomenclature2270.ReportLevelNotificationAlarmName].Value)
            {
                // The is test also matches any type derived from ReportAlarm.
                if (alarm is ReportAlarm)
                {
                    msg += "\r\n";
                    // The localization key is built from the tag. For example, messageTag "Sms"
                    // gives "NotificationMsg.Sms.ReportThresholdLevel", and the later key becomes
                    // "NotificationMsg.Sms.ReportLevel".
                    msg += model.Localization.GetString("NotificationMsg." + messageTag + ".ReportThresholdLevel");
                    msg += " ";
                    IParameter thrshParameter = model.SystemParameters[Nomenclature2270.ReportLevelNotificationThresholdName];
                    // An undefined threshold prints the localized GUI.Undefined text instead of a
                    // number. A defined one is formatted with the one-decimal "f1" format string.
                    // In both cases UnitOutput.UnitText is appended directly, with no space before
                    // it.
                    if (thrshParameter.Undefined)
                    {
                        msg += model.Localization.GetString("GUI.Undefined");
                    }
                    else
                    {
                        msg += thrshParameter.Text("f1");
                    }
                    msg += thrshParameter.UnitOutput.UnitText;


                    // The name is LACeqName plus "-" plus Report, exactly the name
                    // CreateEnhancedNoSaveParameters registers under the Report group index. This
                    // line depends on that parameter having been created during construction.
                    IParameter rprtParameter = model.OutputParameters[Nomenclature2270.LACeqName + "-" + Nomenclature2270.Report];
                    msg += "\r\n";
                    msg += model.Localization.GetString("NotificationMsg." + messageTag + ".ReportLevel");
                    // The report parameter's localized name sits between single spaces, before the
                    // value or the undefined text and its unit. A typical second line therefore
                    // reads label, space, name, space, value, unit.
                    msg += " " + rprtParameter.LocalName + " ";
                    if (rprtParameter.Undefined)
                    {
                        msg += model.Localization.GetString("GUI.Undefined");
                    }
                    else
                    {
                        msg += rprtParameter.Text("f1");
                    }
                    msg += rprtParameter.UnitOutput.UnitText;
                }

            }
            return msg;
        }

        /// <summary>
        /// Resume operation of the post processing.
        /// </summary>
        /// <param name="save">save to storage - not supported yet, modelChip.dll must first be updated.</param>
        public override void PostProcessingResumeUpdate(bool save)
        {
            // The override only forwards the save flag to the base class, so behaviour is
            // identical to LoggingSLMModel's.
            base.PostProcessingResumeUpdate(save);
        }

        /// <summary>
        /// Suspends operation of the post processing.
        /// </summary>
        public override void PostProcessingSuspendUpdate()
        {
            // Forwards to the base class with no extra work.
            base.PostProcessingSuspendUpdate();
        }

        #endregion Public methods

        #region Public properties

        /// <summary>
        /// Get the persistent data provided by this template model.
        /// </summary>
        public override IProjectData[] ProjectData
        {
            get
            {
                // Without a current project there are no files to gather, so the property throws
                // InvalidOperationException instead of returning an empty array.
                IPersistentDataProject project = model.CurrentProject;
                if (project == null)
                {
                    throw new InvalidOperationException("LoggingSLMModel.Project - cannot retrieve data sets - no current project");
                }

                // The setup, the four recordings and the marker file are looked up by the
                // inherited names in the project's storage folder. The results are passed on as
                // returned, with no null check here.
                IStorageFolder folder = project.StorageFolder;
                IStorageSetup setupFile = folder.GetSetup(SetupName);
                IStorageRecording dataFile = folder.GetRecording(DataName),
                        loggingFile = folder.GetRecording(LoggingDataName),
                        fastLoggingFile = folder.GetRecording(FastLoggingDataName),
                        periodLoggingFile = folder.GetRecording(PeriodLoggingDataName);
                IStorageFile markerFile = folder.GetFile(MarkerFileName);

                // The result always holds exactly one ProjectData2. dataFile is passed both as the
                // main data file and as the first of the four recordings, which follow in the
                // order data, logging, fast logging, period logging.
                return new IProjectData[]{
                    new ProjectData2(project.TemplateTypeName,dataFile,setupFile,new IStorageRecording[]{dataFile, loggingFile, fastLoggingFile,periodLoggingFile},markerFile)
                };
            }
        }

        /// <summary>
        /// Get the parameter groups for the setup parameters of this template model type (as resource).
        /// </summary>
        /// <returns>the parameter groups for the setup parameters(an XML string).</returns>
        public override string SetupParameterGroups()
        {
            // The instance overload forwards the model's instrument type to the static version,
            // which other code can also call without a model instance.
            return SetupParameterGroups(model.InstrumentType);
        }

        /// <summary>
        /// Get the parameter nodes for the setup parameters of this template model type (as resource).
        /// </summary>
        /// <returns>the parameter nodes for the setup parameters (an XML string).</returns>
        public override string SetupParameterNodes()
        {
            // Same forwarding as SetupParameterGroups, using the model's instrument type.
            return SetupParameterNodes(model.InstrumentType);
        }

        /// <summary>
        /// Get the parameter groups for the setup parameters of this template model type (as resource). (full version).
        /// </summary>
        /// <returns>
        /// normal parameter groups followed by parameter selections.</returns>
        public static String SetupParameterGroups(InstrumentTypes instrumentType)
        {
            // Type2250 gets a two-channel variant. Every other instrument type, whatever its
            // value, takes the else branch.
            if (instrumentType == InstrumentTypes.Type2250)
            {
                // Each Name here must match a ParameterGroup entry in SetupParameterNodes text
                // character for character, such as "_INTERNAL_ Input Full". Nomenclature2270
                // constants are spliced into the verbatim string, and Ch2 names add the "-Ch2"
                // suffix to them. The four LevelTrigger groups use parameter names with no suffix,
                // then 1, 2 and 3, one set per trigger; the constructor likewise creates four
                // level-trigger groups with indices 0 to 3.
                return @"<groups>        
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>_HEADLINE_Input</Parameter>
                <Parameter>ChannelUsed</Parameter>
                <Parameter>ExtendedLowFrequency</Parameter>
                <Parameter>TriggerInputType</Parameter>
                <Parameter>_HEADLINE_InputCh1</Parameter>
                <Parameter>" + Nomenclature2270.InputName + @"</Parameter>
                <Parameter>" + Nomenclature2270.TransducerIdName + @"</Parameter>
                <Parameter>" + Nomenclature2270.SoundFieldName + @"</Parameter>
                <Parameter>WindScreenAutoDetect</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
                <Parameter>_HEADLINE_InputCh2</Parameter>
                <Parameter>" + Nomenclature2270.InputName + @"-Ch2</Parameter>
                <Parameter>" + Nomenclature2270.TransducerIdName + @"-Ch2</Parameter>
                <Parameter>" + Nomenclature2270.SoundFieldName + @"-Ch2</Parameter>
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
                <Parameter>SaveLoggedDataAt</Parameter>
                <Parameter>ContinuousLogging</Parameter>
                <Parameter>TotalLoggingTimespan</Parameter>
                <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                <Parameter>LoggingPeriodTimespan-Report</Parameter>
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
                    <Parameter>" + Nomenclature2270.ExposureTimeName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.ReferenceTimeName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.ThresholdLevelName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.CriterionLevelName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.PeaksOverLevelName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.ExchangeRateName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.TimeWeightingUSName + @"</Parameter>
            </ParameterGroup>
        </groups>";
            }
            else
            {
                // This single-channel variant drops ChannelUsed, the per-channel headlines, all
                // "-Ch2" input parameters and MaxPeakRecordingLevel-Ch2. It also lists
                // ExtendedLowFrequency and TriggerInputType after the wind-screen entries instead
                // of before the channel blocks. The remaining groups and the ParameterSelection
                // are the same as in the Type2250 text.
                return @"<groups>        
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>" + Nomenclature2270.InputName + @"</Parameter>
                <Parameter>" + Nomenclature2270.TransducerIdName + @"</Parameter>
                <Parameter>" + Nomenclature2270.SoundFieldName + @"</Parameter>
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
                <Parameter>SaveLoggedDataAt</Parameter>
                <Parameter>ContinuousLogging</Parameter>
                <Parameter>TotalLoggingTimespan</Parameter>
                <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                <Parameter>LoggingPeriodTimespan-Report</Parameter>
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
                <Name>_INTERNAL_ Noise Indicators Full</Name>
                <Parameter>DayStartHour</Parameter>
                <Parameter>EveningStartHour</Parameter>
                <Parameter>NightStartHour</Parameter>
                <Parameter>EveningPenalty</Parameter>
                <Parameter>NightPenalty</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ OccupationalHealth Full</Name>
                    <Parameter>" + Nomenclature2270.ExposureTimeName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.ReferenceTimeName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.ThresholdLevelName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.CriterionLevelName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.PeaksOverLevelName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.ExchangeRateName + @"</Parameter>
                    <Parameter>" + Nomenclature2270.TimeWeightingUSName + @"</Parameter>
            </ParameterGroup>
        </groups>";
            }
        }

        /// <summary>
        /// Get the parameter nodes for the setup parameters of this template model type (as resource). (full version)
        /// </summary>
        /// <returns>the parameter nodes for the setup parameters (an XML string).</returns>
        public static String SetupParameterNodes(InstrumentTypes instrumentType)
        {
            // Type2250 and all other instrument types get the same view tree. The two strings
            // differ only in the LocalHelp key.
            if (instrumentType == InstrumentTypes.Type2250)
            {
                // The Triggers node puts the timer-trigger group first, then each LevelTrigger
                // group followed by a ParameterConfiguration. That configuration binds
                // BBParameter, BBParameter1, BBParameter2 or BBParameter3 to the "_INTERNAL_
                // Trigger Parameters" group, which the ParameterSelection in SetupParameterGroups
                // extends with the listed GUI.ParameterGroups selections.
                return @"<View>
                <LocalName>GUI.EnhancedLoggingSLM.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.LoggedBroadBand</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingSLM.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Triggers</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingSLM.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.NoiseIndicators</LocalName>
                    <ParameterGroup>_INTERNAL_ Noise Indicators Full</ParameterGroup>
                 </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.EnhancedLoggingSetupView</LocalHelp>
            </View>";
            }
            else
            {
                // Identical to the Type2250 view except that LocalHelp points to
                // Help.EnhancedLoggingSetupView instead of Help2270.EnhancedLoggingSetupView.
                return @"<View>
                <LocalName>GUI.EnhancedLoggingSLM.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.LoggedBroadBand</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingSLM.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Triggers</LocalName>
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
                    <LocalName>GUI.EnhancedLoggingSLM.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingCPB.NoiseIndicators</LocalName>
                    <ParameterGroup>_INTERNAL_ Noise Indicators Full</ParameterGroup>
                 </Node>
                <Node>
                    <LocalName>GUI.EnhancedLoggingSLM.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <LocalHelp>Help.EnhancedLoggingSetupView</LocalHelp>
            </View>";
            }
        }

        /// <summary>
        /// Default for the hardware licenses required to run this template type.
        /// </summary>
        /// <returns>a copy of all required hardware licenses.</returns>
        public static String[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            // instrumentType is not used, so every instrument type gets the same two names in the
            // same order. A new array is built on each call, so a caller that changes or replaces
            // it does not affect later calls.
            String[] names = null;
            names = new String[] { "BZ7225", "BZ7222" };
            return names;
        }

        /// <summary>
        /// Get the required hardware licenses to run this template type.
        /// </summary>
        public override String[] RequiredLicense
        {
            get
            {
                // The property starts from the defaults on every read, so the result always
                // reflects the current sound-recording mode, not an earlier one.
                String[] names = null;
                names = DefaultRequiredLicense(model.InstrumentType);
                // If the setup collection has no sound-recording mode parameter, only the two
                // default names are returned.
                if (soundRecordingParameterGroup.Parameters[Nomenclature2270.SoundRecordingModeName] != null)
                {
                    // Value is unboxed to SoundRecordingMode. Any mode other than Off counts as
                    // recording, and names is replaced by whatever AddSoundRecording returns.
                    if ((SoundRecordingMode)soundRecordingParameterGroup.Parameters[Nomenclature2270.SoundRecordingModeName].Value != SoundRecordingMode.Off)
                    {
                        names = AddSoundRecording(names);
                    }
                }

                return (names);
            }
        }

        /// <summary>
        /// Get the name of the frontend that is used when this template is started.
        /// </summary>
        public override string UsingFrontend
        {
            // StartUp code picks the frontend by this fixed name; it does not depend on instrument
            // type or setup.
            get { return "FrontendEnhancedLogging"; }
        }

        #endregion Public properties

        #region Protected methods

        /// <summary>
        /// Load setup from file.
        /// </summary>
        /// <param name="setupFile">stream to load setup from.</param>
        /// <param name="suspend">suspend the exectution of the model during the load - true: suspend, false: no not suspend.</param>
        protected override void LoadSetup(IStorageSetup setupFile, Boolean suspend, Boolean loadTransducer)
        {
            IStorageOpenSetup setupFileOpen = null;

            // check setup-file
            if (setupFile == null)
            {
                // A null setup fails fast with ArgumentNullException, before the measurement
                // machine is stopped or any state is changed.
                throw new ArgumentNullException("SetupFile",
                        "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            //the switch causes some limit values to be retrieved from the software plugins here before load.
            measurementMachine.DisconnectWindScreenParameters();
            // Stop and ReInitialize(suspend) run after the wind-screen parameters are disconnected
            // and before any setup value is read. The file's values therefore land on a stopped,
            // reinitialised machine.
            measurementMachine.Stop();
            measurementMachine.ReInitialize(suspend);

            // LoadingSetup stays true from here until the open-failure catch or the read's finally
            // sets it back to false, so both failure and success exits clear it.
            LoadingSetup = true;
            // The transducer setup is read from the file before the file is opened for the main
            // read, and only when suspend is true and the model supports measurements.
            if (suspend && measurementsSupported)
            {
                LoadTransducerSetup(setupFile);
            }

            // open the setup file

            bool opensetup = false;
            try
            {
                // opensetup becomes true only after Open returns. That way, the later finally
                // closes the setup only when this call succeeded.
                setupFileOpen = setupFile.Open(FileAccess.Read) as IStorageOpenSetup;
                opensetup = true;
            }
            catch (Exception e)
            {
                // rethrow exception as InvalidOperationException
                String sMessage = String.Format("Could not open setup file: {0}",
                        setupFile.FullPath);

                // On an open failure, the flag is cleared and the wind-screen parameters are
                // reconnected before rethrowing. This undoes the two earlier steps that the
                // finally below would otherwise handle, since that finally is never reached on
                // this path.
                DebugPrint.Trace(sMessage);
                LoadingSetup = false;
                measurementMachine.ConnectWindScreenParameters();
                throw new InvalidOperationException(sMessage, e);
            }
            
            // loading the parameters from file
            setupFileOpen.AddGroup(setupParameterGroup);
            // These are the same groups in the same order as in SaveSetup, except that the model's
            // system save group is not added. The transducer groups, when requested, sit between
            // occupational health and the timer trigger.
            setupFileOpen.AddGroup(slmParameterGroup);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup1);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup2);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup3);
            setupFileOpen.AddGroup(enhancedLoggingSetupParameterGroup);
            setupFileOpen.AddGroup(loggingMarkerParameterGroup);
            setupFileOpen.AddGroup(loggingSlmSetupParameterGroup);
            setupFileOpen.AddGroup(inputParameterGroup);
            setupFileOpen.AddGroup(inputParameterGroupCh2);
            setupFileOpen.AddGroup(outputParameterGroup);
            setupFileOpen.AddGroup(statisticsParameterGroup);
            setupFileOpen.AddGroup(soundRecordingParameterGroup);
            setupFileOpen.AddGroup(triggerInputSetupParameterGroup);
            setupFileOpen.AddGroup(occHealthSetupParameterGroup);
            // loadTransducer decides whether the model's Ch1 and Ch2 transducer groups take values
            // from the file. With false, the current transducer settings are kept.
            if (loadTransducer)
            {
                setupFileOpen.AddGroup(model.TransducerParameterGroup);
                setupFileOpen.AddGroup(model.TransducerParameterGroupCh2);
            }
            setupFileOpen.AddGroup(timerTriggerSetupParameterGroup);

            try
            {
                // Frequency-limit parameters in the model's setup collection are disabled while
                // the file is read. EnableFrequencyLimitsParameters follows the read inside the
                // same try block.
                BasicEnvModel.DisableFrequencyLimitsParameters(model.SetupParameters);
                setupFileOpen.ReadFromStorageSetup();
                BasicEnvModel.EnableFrequencyLimitsParameters(model.SetupParameters);
            }
            catch (Exception e)
            {
                // rethrow exception as InvalidOperationException
                String sMessage = String.Format("Could not read set-up from file: {0}",
                        setupFile.FullPath);

                // A read failure is traced and rethrown as InvalidOperationException that carries
                // the setup's FullPath and wraps the original exception.
                DebugPrint.Trace(sMessage);
                throw new InvalidOperationException(sMessage, e);
            }
            finally
            {
                // The finally runs after a successful or failed read. It clears LoadingSetup
                // before the sensitivity adjustments and full-scale updates, so those steps run
                // with the flag already false.
                LoadingSetup = false;
                if (opensetup)
                {
                    setupFileOpen.Close();
                }
                
                // Sensitivity units are adjusted once per channel. Both calls share the
                // PhysicalUnitName parameter, and the Ch2 call adds the
                // Model.ChannelName(TChannels.Ch2) suffix to the sensitivity names.
                BasicEnvModel.AdjustSesitivityUnitOutput(model.SystemParameters[Nomenclature2270.PhysicalUnitName],
                    model.SystemParameters[Nomenclature2270.TransducerNominalSensitivityName],
                    model.SystemParameters[Nomenclature2270.CalibrationSensitivityName]);
                BasicEnvModel.AdjustSesitivityUnitOutput(model.SystemParameters[Nomenclature2270.PhysicalUnitName],
                    model.SystemParameters[Nomenclature2270.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
                    model.SystemParameters[Nomenclature2270.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]);

                //See comment in top of this procedure
                measurementMachine.ConnectWindScreenParameters();
                // Full scale is recomputed for Ch1 and Ch2 only after the wind-screen parameters
                // are reconnected, so the update sees the values just loaded.
                measurementMachine.UpdateFullScale(TChannels.Ch1);
                measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
        }

        /// <summary>
        /// Load a setup file into the given parameter collections.
        /// </summary>
        /// <param name="setupFile">setup-file to load.</param>
        /// <param name="systemParameters">system-parameter collection to use.</param>
        /// <param name="setupParameters">set-up parameter collection to use.</param>
        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // The instance overload supplies the model's localization manager and instrument type,
            // then delegates to the static loader.
            ILocalizationManager lm = model.Localization;
            LoadSetup(lm, model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        /// <summary>
        /// Load a setup file into the given parameter collections. The collections may contain existing parameters
        /// or the method may create new parameter in the collections. The returned parameter groups define the 
        /// load and save structure of the collections.
        /// </summary>
        /// <param name="lm">the localization manager to be used for the parameter groups.</param>
        /// <param name="instrumentType">the instrument type the parameter groups are for.</param>
        /// <param name="setupFile">setup-file to load.</param>
        /// <param name="systemParameters">system-parameter collection to use.</param>
        /// <param name="setupParameters">set-up parameter collection to use.</param>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ArrayList paramerGroups = null;
            // The group list produced by the full overload is discarded; callers of this overload
            // only get the filled collections.
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out paramerGroups);

        }


        /// <summary>
        /// Load a setup file into the given parameter collections. The collections may contain existing parameters
        /// or the method may create new parameter in the collections. The returned parameter groups define the 
        /// load and save structure of the collections.
        /// </summary>
        /// <param name="lm">the localization manager to be used for the parameter groups.</param>
        /// <param name="instrumentType">the instrument type the parameter groups are for.</param>
        /// <param name="setupFile">setup-file to load.</param>
        /// <param name="systemParameters">system-parameter collection to use.</param>
        /// <param name="setupParameters">set-up parameter collection to use.</param>
        /// <param name="paramerGroups">the groups that are added by this function.</param>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList paramerGroups)
        {
            // Unlike the instance LoadSetup, this loader never touches a measurement machine or
            // LoadingSetup. It only fills the two collections it is given.
            IStorageOpenSetup setupFileOpen = null;

            // check setup-file
            if (setupFile == null)
            {
                // The parameter name given to the exception is "setupFile", matching this method's
                // argument.
                throw new ArgumentNullException("setupFile",
                        "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // open the setup file
            bool opensetup = false;
            try
            {
                // Open failures are traced and rethrown as InvalidOperationException. At that
                // point no group has been created yet and the out parameter has not been assigned.
                setupFileOpen = setupFile.Open(FileAccess.Read) as IStorageOpenSetup;
                opensetup = true;
            }
            catch (Exception e)
            {
                // rethrow exception as InvalidOperationException
                String msg = String.Format("Could not open setup file: {0}",
                        setupFile.FullPath);

                DebugPrint.Trace(msg);
                throw new InvalidOperationException(msg, e);
            }

            // loading the parameters from file
            SystemSaveParameterGroup systemGroup = new SystemSaveParameterGroup(lm, false);
            // The system group, and later both transducer groups, connect to systemParameters.
            // Every other group connects to setupParameters.
            systemGroup.ConnectTo(systemParameters);
            setupFileOpen.AddGroup(systemGroup);

            SetupParameterGroup setupGroup = new SetupParameterGroup(lm);
            setupGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(setupGroup);

            SLMParameterGroup slmGroup = new SLMParameterGroup(lm, false);
            slmGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(slmGroup);

            // All four level-trigger groups are built and connected first and then added in index
            // order 0 to 3, the same position they hold in SaveSetup.
            InternalLevelTriggerSetupParameterGroup internaLevelTriggerSetupParameterGroupCh1 = new InternalLevelTriggerSetupParameterGroup(lm, 0);
            internaLevelTriggerSetupParameterGroupCh1.ConnectTo(setupParameters);

            InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroupCh11 = new InternalLevelTriggerSetupParameterGroup(lm, 1);
            internalLevelTriggerSetupParameterGroupCh11.ConnectTo(setupParameters);

            InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup2 = new InternalLevelTriggerSetupParameterGroup(lm, 2);
            internalLevelTriggerSetupParameterGroup2.ConnectTo(setupParameters);

            InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup3 = new InternalLevelTriggerSetupParameterGroup(lm, 3);
            internalLevelTriggerSetupParameterGroup3.ConnectTo(setupParameters);

            setupFileOpen.AddGroup(internaLevelTriggerSetupParameterGroupCh1);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroupCh11);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup2);
            setupFileOpen.AddGroup(internalLevelTriggerSetupParameterGroup3);

            EnhancedLoggingSetupParameterGroup enhancedLoggingSetupParameterGroup = new EnhancedLoggingSetupParameterGroup(lm);
            enhancedLoggingSetupParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(enhancedLoggingSetupParameterGroup);

            LoggingMarkerParameterGroup loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(lm);
            loggingMarkerParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(loggingMarkerParameterGroup);

            LoggingSLMSetupParameterGroup loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(lm);
            loggingSlmSetupParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(loggingSlmSetupParameterGroup);

            // The input, output, statistics, SLM and sound-recording groups here pass false where
            // the constructor passes true.
            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(inputParameterGroup);

            InputParameterGroup inputParameterGroupCh =
                new InputParameterGroup(lm, false, instrumentType , TChannels.Ch2);
            inputParameterGroupCh.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(inputParameterGroupCh);

            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(outputParameterGroup);

            StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(statisticsParameterGroup);

            // Both transducer groups are always added here, unlike the instance loader, where they
            // depend on loadTransducer.
            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType,TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);
            setupFileOpen.AddGroup(transducerParameterGroup);

            TransducerParameterGroup transducerParameterGroupCh2 =
                new TransducerParameterGroup(lm, false, instrumentType,TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);
            setupFileOpen.AddGroup(transducerParameterGroupCh2);

            SoundRecordingSetupParameterGroup soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, false,
                instrumentType);
            soundRecordingParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(soundRecordingParameterGroup);

            TriggerInputSetupParameterGroup triggerInputSetupParameterGroup =
                new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(triggerInputSetupParameterGroup);

            OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            occHealthSetupParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(occHealthSetupParameterGroup);

            TimerTriggerSetupParameterGroup timerTriggerSetupParameterGroup =
                new TimerTriggerSetupParameterGroup(lm);
            timerTriggerSetupParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(timerTriggerSetupParameterGroup);

            // The noise group is added last. It is the only group this loader reads that SaveSetup
            // does not write.
            NoiseParameterGroup noiseParameterGroup = new NoiseParameterGroup(lm);
            noiseParameterGroup.ConnectTo(setupParameters);
            setupFileOpen.AddGroup(noiseParameterGroup);

            // The list is taken from the open setup after all 21 groups have been added and before
            // the read. On a read failure, the exception propagates and the caller never receives
            // it.
            paramerGroups = setupFileOpen.Groups;

            try
            {
                BasicEnvModel.DisableFrequencyLimitsParameters(setupParameters);
                // Frequency-limit parameters in the given setupParameters are disabled first, then
                // ReadFromStorageSetup fills every connected group from the file.
                setupFileOpen.ReadFromStorageSetup();
            }
            catch (Exception e)
            {
                // rethrow exception as InvalidOperationException
                String msg = String.Format("Could not read set-up from file: {0}",
                        setupFile.FullPath);

                DebugPrint.Trace(msg);
                throw new InvalidOperationException(msg, e);
            }
            finally
            {
                // The setup is closed only if Open succeeded. The finally runs whether the read
                // succeeded or threw.
                if (opensetup)
                {
                    setupFileOpen.Close();
                }

                // PhysicalUnitName is taken from setupParameters, while the sensitivity parameters
                // come from systemParameters. The second call uses the Ch2-suffixed sensitivity
                // names.
                BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters[Nomenclature2270.PhysicalUnitName],
                    systemParameters[Nomenclature2270.TransducerNominalSensitivityName],
                    systemParameters[Nomenclature2270.CalibrationSensitivityName]);
                BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters[Nomenclature2270.PhysicalUnitName],
                    systemParameters[Nomenclature2270.TransducerNominalSensitivityName + Model.ChannelName(TChannels.Ch2)],
                    systemParameters[Nomenclature2270.CalibrationSensitivityName + Model.ChannelName(TChannels.Ch2)]);
            }
            // RemoveAutoLocalization runs only after a successful read, because a failed read
            // rethrows from the catch before control reaches these calls.
            systemGroup.RemoveAutoLocalization();
            setupGroup.RemoveAutoLocalization();
            slmGroup.RemoveAutoLocalization();
            internaLevelTriggerSetupParameterGroupCh1.RemoveAutoLocalization();
            internalLevelTriggerSetupParameterGroupCh11.RemoveAutoLocalization();
            internalLevelTriggerSetupParameterGroup2.RemoveAutoLocalization();
            internalLevelTriggerSetupParameterGroup3.RemoveAutoLocalization();
            loggingMarkerParameterGroup.RemoveAutoLocalization();
            loggingSlmSetupParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            statisticsParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            soundRecordingParameterGroup.RemoveAutoLocalization();
            triggerInputSetupParameterGroup.RemoveAutoLocalization();
            occHealthSetupParameterGroup.RemoveAutoLocalization();
            timerTriggerSetupParameterGroup.RemoveAutoLocalization();
            noiseParameterGroup.RemoveAutoLocalization();
        }

        /// <summary>
        /// Register type for this template model.
        /// </summary>
        protected override void RegisterTemplateType()
        {
            // The three template fields are filled from the internal static properties, so an
            // instance reports the same type, name and version that static callers see.
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;

            // The description joins the fixed prefix with the entry that model.VersionInformation
            // returns for the "BZ7225" key.
            applicationDescription = "BZ7225 Version " + model.VersionInformation["BZ7225"];
        }

        #endregion Protected methods

        #region Static methods

        /// <summary>
        /// Get a string of the template type.
        /// </summary>
        internal static String TemplateModelTemplateType
        {
            get
            {
                Type type = typeof(EnhancedLoggingSLMModel);

                // Type FullName, a comma and space, then the assembly FullName together form an
                // assembly-qualified type name, the form Type.GetType accepts.
                return (type.FullName + ", " + type.Assembly.FullName);
            }
        }

        /// <summary>
        /// Get a string of the template type name.
        /// </summary>
        internal static String TemplateModelTemplateTypeName
        {
            // This fixed name is copied into templateTypeName by RegisterTemplateType.
            get { return "EnhancedLoggingSLM"; }
        }

        /// <summary>
        /// Get a string of the template type version.
        /// </summary>
        internal static String TemplateModelTemplateTypeVersion
        {
            get { return "1.0"; }
        }


        /// <summary>
        /// Create the parameters, which should be Saved in the storage system during this template type.
        /// </summary>
        /// <param name="model">the model to which the parameters are added.</param>
        /// <param name="parameters">the collection in which the parameters are created/added.</param>
        /// <param name="outputParameters">the output parameter collection from which the parameters are derived.</param>
        public static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Base logging save parameters come first. The extras then add the Lday to Ldn group
            // and member parameters and the ThirdCIC and FourthCIC parameters under the Total
            // index.
            LoggingSLMModel.CreateSaveParameters(model, parameters, outputParameters);
            CreateExtraEnhancedSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Create the parameters used for user-interface screens only.
        /// </summary>
        /// <param name="model">the model to which the parameters are added.</param>
        /// <param name="parameters">the collection in which the parameters are created/added.</param>
        /// <param name="outputParameters">the output parameter collection from which the parameters are derived.</param>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters,
                IParameterCollection outputParameters)
        {
            // Order: logging no-save (with its extra no-save), the enhanced Report parameters, then
            // the noise-indicator and daily-check Result parameters.
            LoggingSLMModel.CreateNoSaveParameters(model, parameters, outputParameters);
            CreateEnhancedNoSaveParameters(model, parameters, outputParameters);
            CreateExtraEnhancedNoSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Adds one "-Report" output parameter per quantity to its matching "-Group" parameter
        /// under OutputParameterGroupIndex.Report. Each call builds the group name and the member
        /// name from the same Nomenclature2270 constant. For example, LACeqName gives
        /// "&lt;LACeqName&gt;-Group" and "&lt;LACeqName&gt;-Report", where the middle part is that
        /// constant's value. Most entries are Int16 with ModelUnits.UnitdB100 as storage unit and
        /// ModelUnits.UnitdB as output unit.
        /// </summary>
        private static void CreateEnhancedNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters,
                IParameterCollection outputParameters)
        {
            // create 'result' output parameters
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LAFTeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LAFTeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACFmaxName + "-" + Nomenclature2270.Group, Nomenclature2270.LACFmaxName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACSmaxName + "-" + Nomenclature2270.Group, Nomenclature2270.LACSmaxName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACImaxName + "-" + Nomenclature2270.Group, Nomenclature2270.LACImaxName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZFmaxName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZFmaxName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZSmaxName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZSmaxName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZImaxName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZImaxName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACFminName + "-" + Nomenclature2270.Group, Nomenclature2270.LACFminName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACSminName + "-" + Nomenclature2270.Group, Nomenclature2270.LACSminName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACIminName + "-" + Nomenclature2270.Group, Nomenclature2270.LACIminName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZFminName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZFminName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZSminName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZSminName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZIminName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZIminName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACZpeakName + "-" + Nomenclature2270.Group, Nomenclature2270.LACZpeakName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);


            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACIeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LACIeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZIeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZIeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // This creates the LACeq Report parameter that AlarmInformation looks up by name when
            // building a report-level notification.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LACeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LACEName + "-" + Nomenclature2270.Group, Nomenclature2270.LACEName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCZEName + "-" + Nomenclature2270.Group, Nomenclature2270.LCZEName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LAIeqminusLAeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LAIeqminusLAeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LCeqminusLAeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LCeqminusLAeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LAFTeqminusLAeqName + "-" + Nomenclature2270.Group, Nomenclature2270.LAFTeqminusLAeqName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // OLpct is the only entry in this method that uses the percent pair
            // ModelUnits.UnitPercent100 and ModelUnits.UnitPercent with an Int16 type.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.OLpct + "-" + Nomenclature2270.Group, Nomenclature2270.OLpct + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true);

            // LAN is the only entry that passes PostProcessing.noLevelCountersPlusExtras in place
            // of 0. It also uses Int32 with no units and adds a trailing 1.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LAN + "-" + Nomenclature2270.Group, Nomenclature2270.LAN + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, PostProcessing.noLevelCountersPlusExtras, ParameterDataType.Int32, null, null, true, 1);

            // Time and date entries pass null for both units. Elapsed time is a TimeSpan, while
            // the start and stop stamps use DateTimeZone.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ElapsedTime + "-" + Nomenclature2270.Group, Nomenclature2270.ElapsedTime + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.TimeSpan, null, null, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.StartDateTime + "-" + Nomenclature2270.Group, Nomenclature2270.StartDateTime + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.DateTimeZone, null, null, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.StopDateTime + "-" + Nomenclature2270.Group, Nomenclature2270.StopDateTime + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.DateTimeZone, null, null, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.PersistentOverload + "-" + Nomenclature2270.Group, Nomenclature2270.PersistentOverload + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Boolean, null, null, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.LAFSavQName + "-" + Nomenclature2270.Group, Nomenclature2270.LAFSavQName + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.TWA + "-" + Nomenclature2270.Group, Nomenclature2270.TWA + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                   Nomenclature2270.TWAv + "-" + Nomenclature2270.Group, Nomenclature2270.TWAv + "-" + Nomenclature2270.Report,
                   OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // EA is a Double that uses ModelUnits.UnitPa2h for both storage and output, so no unit
            // conversion applies.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.EA + "-" + Nomenclature2270.Group, Nomenclature2270.EA + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitPa2h, ModelUnits.UnitPa2h, true, 1);

            // The four dose entries are Int32 with the percent unit pair, each with a trailing 1.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.DoseA + "-" + Nomenclature2270.Group, Nomenclature2270.DoseA + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.DoseAFSQ + "-" + Nomenclature2270.Group, Nomenclature2270.DoseAFSQ + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.PROJDoseA + "-" + Nomenclature2270.Group, Nomenclature2270.PROJDoseA + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.PROJDoseAFSQ + "-" + Nomenclature2270.Group, Nomenclature2270.PROJDoseAFSQ + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitPercent100, ModelUnits.UnitPercent, true, 1);


            // The three peak-count entries have no unit (ModelUnits.UnitNoUnit on both sides).
            // TACZpeak right after them is a DateTimeZone with null units.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ACZPeaksLimit + "-" + Nomenclature2270.Group, Nomenclature2270.ACZPeaksLimit + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit, true, 1);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ACZPeaksUpper + "-" + Nomenclature2270.Group, Nomenclature2270.ACZPeaksUpper + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit, true, 1);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ACZPeaksLower + "-" + Nomenclature2270.Group, Nomenclature2270.ACZPeaksLower + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int32, ModelUnits.UnitNoUnit, ModelUnits.UnitNoUnit, true, 1);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.TACZpeak + "-" + Nomenclature2270.Group, Nomenclature2270.TACZpeak + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.DateTimeZone, null, null, true, 1);

            // Wind direction uses degrees for both units, and wind speed uses metres-per-second
            // units as Double.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.WindDirectionAverage + "-" + Nomenclature2270.Group, Nomenclature2270.WindDirectionAverage + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                   Nomenclature2270.WindDirectionMin + "-" + Nomenclature2270.Group, Nomenclature2270.WindDirectionMin + "-" + Nomenclature2270.Report,
                   OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.WindDirectionMax + "-" + Nomenclature2270.Group, Nomenclature2270.WindDirectionMax + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.WindSpeedAverage + "-" + Nomenclature2270.Group, Nomenclature2270.WindSpeedAverage + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                   Nomenclature2270.WindSpeedMin + "-" + Nomenclature2270.Group, Nomenclature2270.WindSpeedMin + "-" + Nomenclature2270.Report,
                   OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.WindSpeedMax + "-" + Nomenclature2270.Group, Nomenclature2270.WindSpeedMax + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers, true);

            // Temperature is the only entry stored in ModelUnits.UnitKelvin and output in
            // ModelUnits.UnitCelsius.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.TemperatureAverage + "-" + Nomenclature2270.Group, Nomenclature2270.TemperatureAverage + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitKelvin, ModelUnits.UnitCelsius, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.HumidityAverage + "-" + Nomenclature2270.Group, Nomenclature2270.HumidityAverage + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitPercent, ModelUnits.UnitPercent, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.PressureAverage + "-" + Nomenclature2270.Group, Nomenclature2270.PressureAverage + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnithPa, ModelUnits.UnithPa, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.RainGaugeAverage + "-" + Nomenclature2270.Group, Nomenclature2270.RainGaugeAverage + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Double, ModelUnits.UnitMilliMeter, ModelUnits.UnitMilliMeter, true);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.MaxLAeqdT + "-" + Nomenclature2270.Group, Nomenclature2270.MaxLAeqdT + "-" + Nomenclature2270.Report,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);

            // UpdateFinished takes its names from LoggingSLMModel.UpdateFinished and omits the
            // trailing true that the other entries pass. It is kept in p so it can be set up
            // afterwards.
            IParameter p = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    LoggingSLMModel.UpdateFinished.NameGroup, LoggingSLMModel.UpdateFinished.NameReport,
                    OutputParameterGroupIndex.Report, 0, ParameterDataType.Boolean, null, null);

            // Value is set to false and then Undefined is set to true, so the parameter starts
            // undefined with false as its undefined value. AlwaysUpdate true is set last.
            p.UndefinedValue = false;
            p.Value = false;
            p.Undefined = true;
            p.AlwaysUpdate = true;
        }

        /// <summary>
        /// Creates Result parameters for Lday, Levening, Lnight, Lden and Ldn, then for each
        /// ThirdCIC and FourthCIC quantity. Status and DeviationFromReference results are also
        /// given display info and are linked back from the plain output parameter and its "-Group"
        /// parameter, through their UserObject.ResultParameter.
        /// </summary>
        private static void CreateExtraEnhancedNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters,
                    IParameterCollection outputParameters)
        {
            // Each Result call pairs the "-Group" name with a "-Result" name for the same constant
            // and uses Int16 with the dB unit pair.
            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Lday + "-" + Nomenclature2270.Group, Nomenclature2270.Lday + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Levening + "-" + Nomenclature2270.Group, Nomenclature2270.Levening + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Lnight + "-" + Nomenclature2270.Group, Nomenclature2270.Lnight + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Lden + "-" + Nomenclature2270.Group, Nomenclature2270.Lden + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Ldn + "-" + Nomenclature2270.Group, Nomenclature2270.Ldn + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // calStatusParam is reused for every CIC Result parameter in this method; it always
            // holds the parameter created most recently. The Status result is an Enum of
            // CICStatusInformation with no units.
            IParameter calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ThirdCICStatus + "-" + Nomenclature2270.Group,
                    Nomenclature2270.ThirdCICStatus + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Enum, null, null, typeof(CICStatusInformation));
            // AddUserObjectInfo gets the result's own name and null for the other two arguments,
            // the same pattern used for every CIC result below.
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICStatus + "-" + Nomenclature2270.Result,
                    null, null);
            // Only the Status and DeviationFromReference results get AddBasicEnvUserObjectInfo
            // with EDisplayType.BroadBandSlow. TimeZone, Level and the background, measure and
            // generator results do not.
            BasicEnvModel.AddBasicEnvUserObjectInfo(calStatusParam, EParameterType.None,
                    EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[Nomenclature2270.ThirdCICStatus].UserObject).ResultParameter = calStatusParam;
            ((UserObject)outputParameters[Nomenclature2270.ThirdCICStatus + "-" + Nomenclature2270.Group].UserObject).ResultParameter = calStatusParam;


            // The TimeZone, Level, BackgroundLevelBefore, MeasureLevel, GeneratorLevel and
            // BackgroundLevelAfter results are not linked back from their output parameters. Only
            // Status and DeviationFromReference get a ResultParameter assignment.
            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ThirdCICTimeZone + "-" + Nomenclature2270.Group,
                    Nomenclature2270.ThirdCICTimeZone + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.DateTimeZone, null, null);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICTimeZone + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ThirdCICLevel + "-" + Nomenclature2270.Group,
                    Nomenclature2270.ThirdCICLevel + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICLevel + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICBackgroundLevelBefore + "-" + Nomenclature2270.Group,
                Nomenclature2270.ThirdCICBackgroundLevelBefore + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICBackgroundLevelBefore + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICMeasureLevel + "-" + Nomenclature2270.Group,
                Nomenclature2270.ThirdCICMeasureLevel + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICMeasureLevel + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICGeneratorLevel + "-" + Nomenclature2270.Group,
                Nomenclature2270.ThirdCICGeneratorLevel + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICGeneratorLevel + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICBackgroundLevelAfter + "-" + Nomenclature2270.Group,
                Nomenclature2270.ThirdCICBackgroundLevelAfter + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICBackgroundLevelAfter + "-" + Nomenclature2270.Result,
                    null, null);

            // The back-links after this call cast each UserObject to UserObject. This cast throws
            // InvalidCastException if either of the output parameters found by these names holds
            // some other object type.
            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICDeviationFromReference + "-" + Nomenclature2270.Group,
                Nomenclature2270.ThirdCICDeviationFromReference + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.ThirdCICDeviationFromReference + "-" + Nomenclature2270.Result,
                    null, null);
            BasicEnvModel.AddBasicEnvUserObjectInfo(calStatusParam, EParameterType.None,
                    EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[Nomenclature2270.ThirdCICDeviationFromReference].UserObject).ResultParameter = calStatusParam;
            ((UserObject)outputParameters[Nomenclature2270.ThirdCICDeviationFromReference + "-" + Nomenclature2270.Group].UserObject).ResultParameter = calStatusParam;

            // The FourthCIC block repeats the ThirdCIC pattern exactly: the same types, units,
            // display info and back-links, just with the FourthCIC constants.
            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.FourthCICStatus + "-" + Nomenclature2270.Group,
                    Nomenclature2270.FourthCICStatus + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Enum, null, null, typeof(CICStatusInformation));
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICStatus + "-" + Nomenclature2270.Result,
                    null, null);
            BasicEnvModel.AddBasicEnvUserObjectInfo(calStatusParam, EParameterType.None,
                    EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[Nomenclature2270.FourthCICStatus].UserObject).ResultParameter = calStatusParam;
            ((UserObject)outputParameters[Nomenclature2270.FourthCICStatus + "-" + Nomenclature2270.Group].UserObject).ResultParameter = calStatusParam;


            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.FourthCICTimeZone + "-" + Nomenclature2270.Group,
                    Nomenclature2270.FourthCICTimeZone + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.DateTimeZone, null, null);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICTimeZone + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.FourthCICLevel + "-" + Nomenclature2270.Group,
                    Nomenclature2270.FourthCICLevel + "-" + Nomenclature2270.Result,
                    0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICLevel + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICBackgroundLevelBefore + "-" + Nomenclature2270.Group,
                Nomenclature2270.FourthCICBackgroundLevelBefore + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICBackgroundLevelBefore + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICMeasureLevel + "-" + Nomenclature2270.Group,
                Nomenclature2270.FourthCICMeasureLevel + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICMeasureLevel + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICGeneratorLevel + "-" + Nomenclature2270.Group,
                Nomenclature2270.FourthCICGeneratorLevel + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICGeneratorLevel + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICBackgroundLevelAfter + "-" + Nomenclature2270.Group,
                Nomenclature2270.FourthCICBackgroundLevelAfter + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICBackgroundLevelAfter + "-" + Nomenclature2270.Result,
                    null, null);

            calStatusParam = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICDeviationFromReference + "-" + Nomenclature2270.Group,
                Nomenclature2270.FourthCICDeviationFromReference + "-" + Nomenclature2270.Result,
                0, ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(calStatusParam, Nomenclature2270.FourthCICDeviationFromReference + "-" + Nomenclature2270.Result,
                    null, null);
            BasicEnvModel.AddBasicEnvUserObjectInfo(calStatusParam, EParameterType.None,
                    EParameterGroup.None, EDisplayType.BroadBandSlow);
            ((UserObject)outputParameters[Nomenclature2270.FourthCICDeviationFromReference].UserObject).ResultParameter = calStatusParam;
            ((UserObject)outputParameters[Nomenclature2270.FourthCICDeviationFromReference + "-" + Nomenclature2270.Group].UserObject).ResultParameter = calStatusParam;
        }


        /// <summary>
        /// For each quantity, creates a "-Group" output parameter first and then a member under
        /// OutputParameterGroupIndex.Total with the plain constant as its name. The member is added
        /// to both parameters and outputParameters. These plain names and "-Group" names are what
        /// CreateExtraEnhancedNoSaveParameters later indexes in outputParameters.
        /// </summary>
        private static void CreateExtraEnhancedSaveParameters(ITemplateModelSupport model, IParameterCollection parameters,
                        IParameterCollection outputParameters)
        {
            // create 'result' output parameters
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.Lday + "-" + Nomenclature2270.Group, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            // Lday through Ldn are Int16 members using the dB unit pair, with the group parameter
            // created on the same unit pair just before each one.
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Lday + "-" + Nomenclature2270.Group, Nomenclature2270.Lday,
                    OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.Levening + "-" + Nomenclature2270.Group, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Levening + "-" + Nomenclature2270.Group, Nomenclature2270.Levening,
                    OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.Lnight + "-" + Nomenclature2270.Group, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Lnight + "-" + Nomenclature2270.Group, Nomenclature2270.Lnight,
                    OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.Lden + "-" + Nomenclature2270.Group, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Lden + "-" + Nomenclature2270.Group, Nomenclature2270.Lden,
                    OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.Ldn + "-" + Nomenclature2270.Group, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.Ldn + "-" + Nomenclature2270.Group, Nomenclature2270.Ldn,
                    OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // CIC group parameters are created with null units. Their members pass false, 100 and
            // typeof(CICStatusInformation) as the extra arguments.
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.ThirdCICStatus + "-" + Nomenclature2270.Group, null, null);
            // The Status member is an Enum of CICStatusInformation. Its UndefinedValue is set to
            // CICStatusInformation.Undefined right after creation.
            IParameter calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ThirdCICStatus + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICStatus,
                    OutputParameterGroupIndex.Total, 0,
                    ParameterDataType.Enum, null, null, false, 100,
                    typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.ThirdCICTimeZone + "-" + Nomenclature2270.Group, null, null);
            // The TimeZone member is a DateTimeZone whose UndefinedValue is
            // PersistentDataCICCalibration.CICDefaultReferenceTimeZone, rather than an enum
            // member.
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.ThirdCICTimeZone + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICTimeZone,
                    OutputParameterGroupIndex.Total, 0,
                    ParameterDataType.DateTimeZone, null, null, false, 100, typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = PersistentDataCICCalibration.CICDefaultReferenceTimeZone;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.ThirdCICLevel + "-" + Nomenclature2270.Group, null, null);
            // The level-type members (Level, the two background levels, MeasureLevel,
            // GeneratorLevel and DeviationFromReference) are Doubles on the dB unit pair. Each has
            // its UndefinedValue assigned CICStatusInformation.Undefined.
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICLevel + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICLevel,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.ThirdCICBackgroundLevelBefore + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICBackgroundLevelBefore + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICBackgroundLevelBefore,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.ThirdCICMeasureLevel + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICMeasureLevel + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICMeasureLevel,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.ThirdCICGeneratorLevel + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICGeneratorLevel + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICGeneratorLevel,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.ThirdCICBackgroundLevelAfter + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICBackgroundLevelAfter + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICBackgroundLevelAfter,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.ThirdCICDeviationFromReference + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.ThirdCICDeviationFromReference + "-" + Nomenclature2270.Group, Nomenclature2270.ThirdCICDeviationFromReference,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;




            // The FourthCIC block mirrors the ThirdCIC block member for member, using the
            // FourthCIC constants, so both checks have the same parameter shape.
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.FourthCICStatus + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.FourthCICStatus + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICStatus,
                    OutputParameterGroupIndex.Total, 0,
                    ParameterDataType.Enum, null, null, false, 100,
                    typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters,
                Nomenclature2270.FourthCICTimeZone + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                    Nomenclature2270.FourthCICTimeZone + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICTimeZone,
                    OutputParameterGroupIndex.Total, 0,
                    ParameterDataType.DateTimeZone, null, null, false, 100, typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = PersistentDataCICCalibration.CICDefaultReferenceTimeZone;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.FourthCICLevel + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICLevel + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICLevel,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.FourthCICBackgroundLevelBefore + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICBackgroundLevelBefore + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICBackgroundLevelBefore,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.FourthCICMeasureLevel + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICMeasureLevel + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICMeasureLevel,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.FourthCICGeneratorLevel + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICGeneratorLevel + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICGeneratorLevel,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.FourthCICBackgroundLevelAfter + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICBackgroundLevelAfter + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICBackgroundLevelAfter,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;

            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, Nomenclature2270.FourthCICDeviationFromReference + "-" + Nomenclature2270.Group, null, null);
            calStatusParam = BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters,
                Nomenclature2270.FourthCICDeviationFromReference + "-" + Nomenclature2270.Group, Nomenclature2270.FourthCICDeviationFromReference,
                OutputParameterGroupIndex.Total, 0,
                ParameterDataType.Double, ModelUnits.UnitdB100, ModelUnits.UnitdB, false, 100,
                typeof(CICStatusInformation));
            calStatusParam.UndefinedValue = CICStatusInformation.Undefined;
        }

        #endregion Static methods

        #region Model specific event handlers

        /// <summary>
        /// Event handler called after a full-scale level parameter has changed.
        /// </summary>
        /// <param name="sender">the object, which caused the event.</param>
        /// <param name="eventArgs">the event arguments.</param>
        protected override void FullScaleLevelAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            // The base handler runs first, for every change. Only after that does this override
            // look at the sender.
            base.FullScaleLevelAfterChangeHandler(sender, eventArgs);
            // A sender that is not an IParameter ends the handler, leaving only the base handler's
            // effect.
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }


            // The switch reacts only when Part equals ParameterChange.Value or
            // ParameterChange.UserObject exactly. Any other Part, including one with further flags
            // set alongside these, does nothing here.
            switch (eventArgs.Part)
            {
                // ignore 'parameter' changes that do not really have an effect on template model
                // (beware that the comparaison operator for the ParameterChange enum type works as a bitmask!)
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    // The channel is derived from the parameter name, so the Ch1 name and the
                    // Ch2-suffixed name map to different channels. Changes on a channel the model
                    // reports as not in use are ignored.
                    TChannels channel = Model.GetChannel(param.Name);
                    if (model.ValidChannelUsed(channel))
                    {
                        // The Report post-processing holds one FullScaleLevel. With both channels
                        // in use, the latest accepted change on either channel sets it.
                        enhancedLoggingPostProcessing.FullScaleLevel =
                                param.ValueDouble;
                    }
                    break;
            }
        }

        /// <summary>
        /// Event handler called after the exposure time parameter has changed.
        /// </summary>
        /// <param name="sender">the object, which caused the event.</param>
        /// <param name="eventArgs">the event arguments.</param>
        protected override void ExposureTimeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            // The base handler updates its own state first. This override then pushes the same
            // value into the Report-index occupational-health object.
            base.ExposureTimeAfterChangeHandler(sender, eventArgs);
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            // ignore 'parameter' changes that do not really have an effect on template model
            // (beware that the comparaison operator for the ParameterChange enum type works as a bitmask!)
            switch (eventArgs.Part)
            {
                // Only an exact Value or UserObject change is applied. Every other Part value
                // leaves ExposureTime as it was.
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    // Value is unboxed to TimeSpan, so a value of another type throws
                    // InvalidCastException.
                    enhancedLoggingPostProcessingOccHealth.ExposureTime =
                            (TimeSpan)param.Value;
                    break;
            }
        }

        /// <summary>
        /// Event handler called after the reference time parameter has changed.
        /// </summary>
        /// <param name="sender">the object, which caused the event.</param>
        /// <param name="eventArgs">the event arguments.</param>
        protected override void ReferenceTimeAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            // The base handler runs first. This override then mirrors the reference time into the
            // Report-index occupational-health object.
            base.ReferenceTimeAfterChangeHandler(sender, eventArgs);
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            // ignore 'parameter' changes that do not really have an effect on template model
            // (beware that the comparaison operator for the ParameterChange enum type works as a bitmask!)
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.UserObject:
                    // The unboxing to TimeSpan throws if Value holds any other type. Other Part
                    // values leave ReferenceTime unchanged.
                    enhancedLoggingPostProcessingOccHealth.ReferenceTime =
                            (TimeSpan)param.Value;
                    break;
            }
        }

        #endregion Model specific event hanlders

        #region Public properties

        /// <summary>
        /// Get the post processing object.
        /// </summary>
        public override PostProcessing EnhancedLoggingPostProcessing
        {
            // Returns the Report-index PostProcessing built in the constructor. After
            // Dispose(true) it returns null.
            get { return enhancedLoggingPostProcessing; }
        }

        /// <summary>
        /// Get the post processing object for occupational health.
        /// </summary>
        public override PostProcessingOccHealth EnhancedLoggingPostProcessingOccHealth
        {
            // Returns the Report-index PostProcessingOccHealth that the exposure-time and
            // reference-time handlers update. After Dispose(true) it returns null.
            get { return enhancedLoggingPostProcessingOccHealth; }
        }


        #endregion Public properties
    }
}
