/*
 * Builds and runs the FFT analysis environment on top of BasicEnvModel. The constructor creates
 * the setup parameter groups and connects them to the model's setup parameters, registers the save
 * and no-save output parameters, and guards five setup parameters with a before-change handler. It
 * then chooses a live or recall-only measurement machine and registers the environment commands
 * against it. Saving writes a fixed list of groups into a setup file through SaveSetup and, for
 * projects, a recording of the save parameters. Loading runs the other way: full-scale levels
 * first, then the setup, then the recorded outputs, with shared flags such as SuspendYaxisUpdate,
 * SetYAxisParameters and SaveYAxisParameters raised before and cleared after. The static
 * CreateSaveParameters, CreateNoSaveParameters and LoadSetup need no instance, so other callers
 * can build the same parameters or read a setup without a live FFTModel.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Utility;
    using System.Collections;
    using System;
    using System.IO;
    using PRIROLOR.BasicEnv.Storage;
    using PRIROLOR.BasicEnv.Hardware;

    /// <summary>
    /// Default implementation class of the FFT environment
    /// </summary>
    public class FFTModel : BasicEnvModel, IBasicEnvTemplateModel
    {
        /// <summary>
        /// Maximum FFT Lines
        /// </summary>
        private const int _MAXFFTLINES = 6401;
        /// <summary>
        /// Full-scale ceiling that LoadFromProject hands to post-processing when the recalled
        /// transducer family is Microphone and measurements are not supported. With live
        /// measurements the family is still read, but this value is not applied.
        /// </summary>
        private const double MICRO_MAXFSL = 200.0;
        /// <summary>
        /// Ceiling for the Accelerometer family. It is also the fallback LoadFromProject applies
        /// when the used channel's TransducerFamily system parameter is undefined, whether or not
        /// measurements are supported.
        /// </summary>
        private const double ACC_MAXFSL = 200.0;
        /// <summary>
        /// Ceiling for the Auxiliary family. LoadFromProject and GetTypeOfTransducer map that
        /// family to the Direct input type.
        /// </summary>
        private const double DIR_MAXFSL = 200.0;

        /// <summary>
        /// Number of tolerance windows. The loops in CreateNoSaveParameters and
        /// CreateSaveParameters run from 1 to this value and build per-window names such as
        /// ToleranceResult1 to ToleranceResult10. The ten window parameter-group fields, their
        /// save, load and dispose calls and ResetToleranceSetup are written out one by one, so
        /// changing this constant alone changes only the looped outputs.
        /// </summary>
        private const int MAX_TOL_WINDOWS = 10;

        #region Constant Definitions

        // processed FFT spectrum output parameter name
        private const string ProcFFTName = "Proc_FFT";
        /// <summary>
        /// Strings returned by GetTypeOfTransducer. LoadFromProject writes the returned string into
        /// the Transducer field of the FFT and MAX axis descriptors.
        /// </summary>
        private const string MICROPHONE = "Microphone";
        private const string ACCELEROMETER = "Accelerometer";
        private const string DIRECT = "Direct";
        private const string NONE = "None";
        // processed MAX spectrum output parameter name
        private const string ProcMAXName = "Proc_MAX";
        // raw FFT spectrum output parameter name
        private const string RawFFTName = "Raw_FFT";
        // raw MAX spectrum output parameter name
        private const string RawMAXName = "Raw_MAX";
        /// <summary>
        /// Name of the raw combined spectrum output, which CreateNoSaveParameters sizes at twice
        /// the line count: 2 × 6401 = 12802 Int16 entries.
        /// </summary>
        private const string RawALLFFTName = "Raw_ALLFFT";
        // processed Tolerance Windows output parameter name
        private const string ProcTWName = "Proc_TW";
        // raw Tolerance Windows output parameter name
        private const string RawTWName = "Raw_TW";
        private const string YAxisRealTickMarkValuesName = "FFTYAxisRealTickMarkValues";
        #endregion

        #region member fields

        /// <summary>
        /// Tone assessment setup group. Its ToneAssessmentStatus parameter also decides, in
        /// RequiredLicense, whether the tone assessment license is added; any value other than Off
        /// adds it.
        /// </summary>
        protected ToneAssessmentParameterGroup toneAssessmentParameterGroup;
        /// <summary>
        /// Tone-at-cursor setup group. It is saved and read back by the instance LoadSetup, and its
        /// ToneAtCursorStatus parameter is forced Off after every project or template load.
        /// </summary>
        protected ToneAtCursorParameterGroup toneAtCursorParameterGroup;
        /// <summary>
        /// Set to true by LoadFromProject to mark that the model holds recalled data. This class
        /// only ever sets it, to true.
        /// </summary>
        internal bool isRecall;
        internal bool isMeasurementStarted;
        /// <summary>
        /// True only while base.LoadFromTemplate runs inside LoadFromTemplate, so code reached from
        /// that call can tell that a template load is in progress. It is reset to false right after
        /// the base call returns.
        /// </summary>
        internal bool isTemplateLoading = false;

        /// <summary>
        /// Unit and scaling setup group. It is the first group the instance LoadSetup adds, and
        /// SaveSetup writes it right after the SLM group.
        /// </summary>
        protected UnitParameterGroup FFTunitParameterGroup;
        /// <summary>
        /// FFT frequency setup group. The constructor builds it with the frequency-weighting flag
        /// derived from the frontend PCB version, while the static LoadSetup builds its own copy
        /// with that flag false.
        /// </summary>
        protected FFTParameterGroup fftParameterGroup;
        /// <summary>
        /// Y-axis setup group. It is written by SaveSetup for both projects and templates and read
        /// back by both LoadSetup variants.
        /// </summary>
        protected FFTYAxisParameterGroup fftYaxisParameterGroup;

        /// <summary>
        /// Shared tolerance configuration group. Its ToleranceCheck parameter is set to Off by
        /// ResetToleranceSetup together with all per-quantity and per-window checks.
        /// </summary>
        protected ToleranceWindowConfigParameterGroup toleranceWindowConfigParameterGroup;
        /// <summary>
        /// Single-value tolerance groups, one per quantity passed as the constructor string (LAeq,
        /// LBeq, RPM, LAF, LBF, InstRPM). Each exposes a check parameter named ToleranceCheck plus
        /// that string, for example ToleranceCheckRPM, which ResetToleranceSetup looks up by name.
        /// </summary>
        protected ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLAeq;
        protected ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLBeq;
        protected ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupRPM;
        protected ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLAF;
        protected ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLBF;
        protected ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupInstRPM;
        /// <summary>
        /// Spectrum tolerance window groups 1 to 10. Group N is built with window number N and
        /// exposes ToleranceCheckN. The matching outputs Proc_TWN, Raw_TWN, ToleranceResultN,
        /// TOTAL_RMSN, MAX_RMSN, TW_RPMN and TW_LAFN are created in the static parameter builders.
        /// </summary>
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup1;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup2;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup3;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup4;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup5;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup6;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup7;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup8;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup9;
        protected FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup10;
        /// <summary>
        /// XL view settings group. It is saved last by SaveSetup, read by both LoadSetup variants
        /// and disposed last.
        /// </summary>
        protected XLViewParameterGroup xlViewParameterGroup;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">parent model reference</param>
        /// <param name="measurementsSupported">True if measurements are supported for this kind of template</param>
        /// 
        public FFTModel(ITemplateModelSupport model, bool measurementsSupported)
            : base(model, BasicEnvTemplateModel.FFT, measurementsSupported)

        {
            // create FFT model: 
            // - managing parameter groups
            // - measurement machine

            // create parameter groups
            // Setup

            if (model == null)
            {
                // A null model is rejected before any group is built, because every group below
                // connects to the model's SetupParameters and every save and no-save parameter is
                // registered in the model's OutputParameters.
                throw new Exception("Critical Error: Model instance null");
            }

            // Cached once and passed to CreateSaveParameters, CreateNoSaveParameters and the
            // measurement machine, so all of them register into and read from the same output
            // collection.
            IParameterCollection outputParameters = model.OutputParameters;
            ILocalizationManager localMan = model.Localization;

            // Each setup group is created with the localization manager and then connected to the
            // shared SetupParameters. All ConnectTo calls finish before the lock-handler loop
            // further down, which looks entries up in SetupParameters by name and dereferences
            // them.
            this.setupParameterGroup = new SetupParameterGroup(localMan);
            this.setupParameterGroup.ConnectTo(this.model.SetupParameters);

            // The second constructor argument is true for most groups built here, while the static
            // LoadSetup builds the same group types with false.
            this.slmParameterGroup = new SLMParameterGroup(localMan, true);
            this.slmParameterGroup.ConnectTo(this.model.SetupParameters);

            // Two input groups share the same SetupParameters collection and differ only in the
            // TChannels argument, Ch1 or Ch2. SaveSetup and the instance LoadSetup both handle
            // them as a pair.
            this.inputParameterGroup = new InputParameterGroup(localMan, true, this.model.InstrumentType, TChannels.Ch1);
            this.inputParameterGroup.ConnectTo(this.model.SetupParameters);

            this.inputParameterGroupCh2 = new InputParameterGroup(localMan, true, this.model.InstrumentType, TChannels.Ch2);
            this.inputParameterGroupCh2.ConnectTo(this.model.SetupParameters);

            this.outputParameterGroup = new OutputParameterGroup(localMan, true);
            this.outputParameterGroup.ConnectTo(this.model.SetupParameters);

            this.statisticsParameterGroup = new StatisticsParameterGroup(localMan, true);
            this.statisticsParameterGroup.ConnectTo(this.model.SetupParameters);

            // Sound recording setup group. RequiredLicense reads its SoundRecordingMode parameter
            // and adds the recording license for any value other than Off.
            this.soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(localMan, true, this.model.InstrumentType);
            this.soundRecordingParameterGroup.ConnectTo(this.model.SetupParameters);

            this.triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(localMan);
            this.triggerInputSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            this.occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(localMan);
            this.occHealthSetupParameterGroup.ConnectTo(this.model.SetupParameters);

            // Save Parameters
            this.saveParameters = new ParameterCollection();
            // Save parameters form the list written into and read back from the project's Data
            // recording by SaveToProject and LoadFromProject. ResetOutputParameters marks all of
            // them undefined before a recall.
            CreateSaveParameters(model, this.saveParameters, outputParameters);

            // NoSave Parameters
            this.noSaveParameters = new ParameterCollection();
            // No-save parameters are runtime outputs that are not written to the recording. They
            // include the measurement state, the processed spectra, tone assessment results,
            // tolerance results and the UI coordination flags.
            CreateNoSaveParameters(model, noSaveParameters, outputParameters);

            FFTunitParameterGroup = new UnitParameterGroup(localMan);
            FFTunitParameterGroup.ConnectTo(this.model.SetupParameters);
            //check the HW version to know the frequency weigthings support
            ISystemInfo SystemInfo = SystemInfoFactory.CreateSystemInfo();
            // Frequency weightings are enabled only when the Frontend PCB reports a version number
            // of 18 or higher. For example, a reported 17 leaves the flag false and
            // FFTParameterGroup is built without weighting support, while 18 or 19 turns it on.
            bool IsFrequecyWeigthingSupported = false;
            if (SystemInfo.PcbInfos[PRIROLOR.BasicEnv.Hardware.Pcb.Frontend].VersionNoPcb >= 18)
            {
                IsFrequecyWeigthingSupported = true;
            }

            // The hardware-derived flag is used only here. The static LoadSetup always builds its
            // FFTParameterGroup with false.
            this.fftParameterGroup = new FFTParameterGroup(localMan, true, IsFrequecyWeigthingSupported);
            this.fftParameterGroup.ConnectTo(this.model.SetupParameters);

            this.fftYaxisParameterGroup = new FFTYAxisParameterGroup(localMan);
            this.fftYaxisParameterGroup.ConnectTo(this.model.SetupParameters);

            this.measurementControlParameterGroup = new MeasurementControlParameterGroup(localMan);
            this.measurementControlParameterGroup.ConnectTo(this.model.SetupParameters);

            this.toneAssessmentParameterGroup = new ToneAssessmentParameterGroup(localMan);
            this.toneAssessmentParameterGroup.ConnectTo(this.model.SetupParameters);

            this.toneAtCursorParameterGroup = new ToneAtCursorParameterGroup(localMan);
            this.toneAtCursorParameterGroup.ConnectTo(this.model.SetupParameters);

            this.triggerParameterGroup = new TriggerParameterGroup(localMan);
            this.triggerParameterGroup.ConnectTo(this.model.SetupParameters);

            toleranceWindowConfigParameterGroup = new ToleranceWindowConfigParameterGroup(localMan);
            toleranceWindowConfigParameterGroup.ConnectTo(this.model.SetupParameters);

            // The string argument names the quantity and forms the suffix of the group's check
            // parameter. ResetToleranceSetup looks up ToleranceCheckLAeq, ToleranceCheckLBeq and
            // so on, so the string and the parameter name must stay in step.
            toleranceWindowSingleValueParameterGroupLAeq = new ToleranceWindowSingleValueParameterGroup(localMan, "LAeq");
            toleranceWindowSingleValueParameterGroupLAeq.ConnectTo(this.model.SetupParameters);

            toleranceWindowSingleValueParameterGroupLBeq = new ToleranceWindowSingleValueParameterGroup(localMan, "LBeq");
            toleranceWindowSingleValueParameterGroupLBeq.ConnectTo(this.model.SetupParameters);

            toleranceWindowSingleValueParameterGroupLAF = new ToleranceWindowSingleValueParameterGroup(localMan, "LAF");
            toleranceWindowSingleValueParameterGroupLAF.ConnectTo(this.model.SetupParameters);

            toleranceWindowSingleValueParameterGroupLBF = new ToleranceWindowSingleValueParameterGroup(localMan, "LBF");
            toleranceWindowSingleValueParameterGroupLBF.ConnectTo(this.model.SetupParameters);

            toleranceWindowSingleValueParameterGroupRPM = new ToleranceWindowSingleValueParameterGroup(localMan, "RPM");
            toleranceWindowSingleValueParameterGroupRPM.ConnectTo(this.model.SetupParameters);

            toleranceWindowSingleValueParameterGroupInstRPM = new ToleranceWindowSingleValueParameterGroup(localMan, "InstRPM");
            toleranceWindowSingleValueParameterGroupInstRPM.ConnectTo(this.model.SetupParameters);

            // Window numbers 1 to 9 are passed as literals and the tenth as MAX_TOL_WINDOWS, which
            // is 10. Group N then owns ToleranceCheckN.
            fftToleranceWindowParameterGroup1 = new FFTToleranceWindowParameterGroup(localMan, 1);
            fftToleranceWindowParameterGroup1.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup2 = new FFTToleranceWindowParameterGroup(localMan, 2);
            fftToleranceWindowParameterGroup2.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup3 = new FFTToleranceWindowParameterGroup(localMan, 3);
            fftToleranceWindowParameterGroup3.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup4 = new FFTToleranceWindowParameterGroup(localMan, 4);
            fftToleranceWindowParameterGroup4.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup5 = new FFTToleranceWindowParameterGroup(localMan, 5);
            fftToleranceWindowParameterGroup5.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup6 = new FFTToleranceWindowParameterGroup(localMan, 6);
            fftToleranceWindowParameterGroup6.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup7 = new FFTToleranceWindowParameterGroup(localMan, 7);
            fftToleranceWindowParameterGroup7.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup8 = new FFTToleranceWindowParameterGroup(localMan, 8);
            fftToleranceWindowParameterGroup8.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup9 = new FFTToleranceWindowParameterGroup(localMan, 9);
            fftToleranceWindowParameterGroup9.ConnectTo(this.model.SetupParameters);

            fftToleranceWindowParameterGroup10 = new FFTToleranceWindowParameterGroup(localMan, MAX_TOL_WINDOWS);
            fftToleranceWindowParameterGroup10.ConnectTo(this.model.SetupParameters);

            // xl view
            this.xlViewParameterGroup = new XLViewParameterGroup(localMan);
            this.xlViewParameterGroup.ConnectTo(this.model.SetupParameters);

            // create handler for the configuration requires a measurement reset
            this.lockParamNames = new string[] { 
                "SpectrumDisplay", 
                "Scaling",
                "AveragingType",
                "FrequencyCorrection",
                "Weighting" };

            // Every listed name must exist in SetupParameters. A missing one makes the indexer
            // result null, the += throws, and the constructor fails.
            // DisposeTemplateSpecificParameterGroups walks the same array to unsubscribe, so both
            // loops always agree on the names.
            for (short index = 0; index < (short)this.lockParamNames.Length; index++)
            {
                // A new delegate is built for each subscription. Removing it later with a newly
                // built delegate still works, because delegates compare equal when they have the
                // same target and method.
                this.model.SetupParameters[this.lockParamNames[index]].BeforeChange +=
                    new ParameterBeforeChangeEventHandler(this.LockSetupParametersBeforeChangeHandler);
            }

            // create measurement machine (for either measurement supported or not)

            if (this.measurementsSupported)
            {
                // With measurements supported, a live MeasurementMachineFFT is used.
                // LoadFromTemplate later casts to this exact type to set IsDisplayMsgBox, and it
                // does so only under the same measurementsSupported condition.
                this.measurementMachine = new MeasurementMachineFFT(model, this, outputParameters);
            }
            else
            {
                // Without measurement support, a NoMeasurementMachineFFT serves recall only. Many
                // methods here cast the machine with as MeasurementMachineFFTBase and use the
                // result directly, so both machine types must be usable as that base, or those
                // calls throw on a null result.
                this.measurementMachine = new NoMeasurementMachineFFT(model, this, outputParameters);
            }

            // perform the initialization
            this.measurementMachine.Initialize();

            // create commands (for the environment)
            this.model.Commands.Add(new BackEraseCommand(model, measurementMachine));
            // All commands share the same model and machine instance. They are registered only
            // after Initialize has run on the machine.
            this.model.Commands.Add(new StartCommand(model, measurementMachine));
            this.model.Commands.Add(new StopCommand(model, measurementMachine));
            this.model.Commands.Add(new ContinueCommand(model, measurementMachine));
            this.model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            this.model.Commands.Add(new PauseCommand(model, measurementMachine));
            this.model.Commands.Add(new ResetCommand(model, measurementMachine));
            this.model.Commands.Add(new EventCommand(model, measurementMachine));
            this.model.Commands.Add(new ZoomOut(model, measurementMachine));
            this.model.Commands.Add(new NoZoom(model, measurementMachine));
            this.model.Commands.Add(new AlignCommand(model, measurementMachine));
            this.model.Commands.Add(new SpectrumTypeCommand(model, measurementMachine));
            this.model.Commands.Add(new SaveYaxisParameters(model, measurementMachine));
        }

        #endregion

        #region public member methods

        // save the specified parameter groups (at least the save parameters groups) 
        // in the test setups and write them to the specified file.
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            // Both handles start null. The catch block uses setupFile to pick a path for its
            // message, and the finally block closes openSetupFile only if it was created.
            IStorageSetup setupFile = null;
            IStorageOpenSetup openSetupFile = null;
            try
            {
                // prepare setup file for writing content
                setupFile = storageFolder.GetSetup(SetupName);
                // An existing setup with this name is deleted before a new one is created, so the
                // written setup holds only the groups added below, never leftovers from an earlier
                // save.
                if (setupFile != null)
                {
                    setupFile.Delete(false);
                }

                setupFile = storageFolder.CreateSetup(SetupName);

                // CreateBegin opens the setup for collecting groups. Groups are then added in a
                // fixed order, CreateEnd closes the list, and only WriteToStorageSetup writes
                // anything to storage.
                openSetupFile = setupFile.CreateBegin();

                // The system-level save group goes first, followed by the environment's setup and
                // SLM groups.
                openSetupFile.AddGroup(model.SystemSaveParameterGroup);

                openSetupFile.AddGroup(setupParameterGroup);
                openSetupFile.AddGroup(slmParameterGroup);

                // Templates are saved with saveTemplate true, so they never contain the two
                // transducer groups. Project setups include both channels' transducer groups.
                if (saveTemplate == false)
                {
                    openSetupFile.AddGroup(model.TransducerParameterGroup);
                    openSetupFile.AddGroup(model.TransducerParameterGroupCh2);
                }

                openSetupFile.AddGroup(FFTunitParameterGroup);

                openSetupFile.AddGroup(fftParameterGroup);

                openSetupFile.AddGroup(measurementControlParameterGroup);

                // environment specific
                openSetupFile.AddGroup(inputParameterGroup);
                openSetupFile.AddGroup(inputParameterGroupCh2);

                // Trigger settings, outputs, statistics, sound recording and trigger input follow.
                // Their order here does not have to match the instance LoadSetup, which adds the
                // same groups in a different order.
                openSetupFile.AddGroup(triggerParameterGroup);

                // output parameters
                openSetupFile.AddGroup(outputParameterGroup);

                openSetupFile.AddGroup(statisticsParameterGroup);
                openSetupFile.AddGroup(soundRecordingParameterGroup);

                openSetupFile.AddGroup(triggerInputSetupParameterGroup);

                // Both tone groups are written. The instance LoadSetup reads both back, while the
                // static LoadSetup builds only the tone assessment group.
                openSetupFile.AddGroup(toneAssessmentParameterGroup);
                openSetupFile.AddGroup(toneAtCursorParameterGroup);

                openSetupFile.AddGroup(fftYaxisParameterGroup);

                openSetupFile.AddGroup(toleranceWindowConfigParameterGroup);
                openSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLAeq);
                openSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLBeq);
                openSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLAF);
                openSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLBF);
                openSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupRPM);
                openSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupInstRPM);
                // The ten spectrum tolerance windows are written in ascending order after the six
                // single-value tolerance groups.
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup1);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup2);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup3);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup4);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup5);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup6);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup7);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup8);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup9);
                openSetupFile.AddGroup(fftToleranceWindowParameterGroup10);
                // xl view group
                openSetupFile.AddGroup(xlViewParameterGroup);
                // CreateEnd must come after the last AddGroup and before WriteToStorageSetup. A
                // group added after CreateEnd would not be part of the written setup.
                openSetupFile.CreateEnd();
                // write test setups to setup file
                openSetupFile.WriteToStorageSetup();
            }
            catch (System.Exception exception)
            {
                // The message names the full path when the setup object exists and falls back to
                // SetupName when the failure came earlier, for example while deleting. The
                // original exception becomes the inner exception of the InvalidOperationException.
                string errormessage = string.Format("Could not write set-up to file: {0}", setupFile != null ? setupFile.FullPath : SetupName);
                DebugPrint.Trace(errormessage);
                throw new System.InvalidOperationException(errormessage, exception);
            }
            finally
            {
                // Runs on success and on failure, so an opened setup is always closed, even when
                // the write throws.
                if (openSetupFile != null)
                {
                    openSetupFile.Close();
                }

                // Run garbage collection
                openSetupFile = null;
                setupFile = null;
            }
        }

        /// <summary>
        /// Static, so callers without an FFTModel can build the same runtime outputs. Every
        /// parameter goes into both the given list and outputParameters, and the base-class no-save
        /// parameters are appended at the end. model must not be null, because model.Localization
        /// is read on the first call, before any of the later null checks.
        /// </summary>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Set to true to prevent updates to YAxis parameters from occurring while loading a new template.
            IParameter outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                                         parameters,
                                                                                         outputParameters,
                                                                                         "SuspendYaxisUpdate",
                                                                                         0,
                                                                                         ParameterDataType.Boolean,
                                                                                         null,
                                                                                         null);
            // Starts false. LoadFromProject and LoadFromTemplate set it to true while loading and
            // back to false near their end.
            outputParameter.Value = false;


            // Scalar level outputs use size 0 and Int16 storage, with UnitdB100 as the stored unit
            // and UnitdB as the output unit. The 100ms variants below follow the same pattern
            // under different names.
            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "LCZF",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitdB100,
                                         ModelUnits.UnitdB);


            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "LACF(100ms)",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitdB100,
                                         ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "LACS(100ms)",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitdB100,
                                         ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "LCZF(100ms)",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitdB100,
                                         ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "LCZS(100ms)",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitdB100,
                                         ModelUnits.UnitdB);

            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "LACF",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitdB100,
                                         ModelUnits.UnitdB);

            // Wind direction keeps degrees as both stored and output unit in Int16, while wind
            // speed below is a Double in metres per second for both units.
            CreateAddSimpleOutputParameter(model.Localization,
                                         parameters,
                                         outputParameters,
                                         "WindDirectionInst",
                                         0,
                                         ParameterDataType.Int16,
                                         ModelUnits.UnitDeg,
                                         ModelUnits.UnitDeg);

            CreateAddSimpleOutputParameter(model.Localization,
                                 parameters,
                                 outputParameters,
                                 "WindSpeedInst",
                                 0,
                                 ParameterDataType.Double,
                                 ModelUnits.UnitmPers,
                                 ModelUnits.UnitmPers);

            #region Output Parameters

            string measurementMachineParameterName = "MeasurementMachine";

            // add and connect all parameters to be used by the modules of the environment
            // NOTE: if the parameters are also input parameters (stored to template) 
            //       it must be added to the setup parameters also
            IParameter measurementMachine =
                ParameterFactory.CreateScalarParameter(measurementMachineParameterName,
                                                       ParameterDataType.Enum,
                                                       MeasurementStateMachine.States.Error, MeasurementStateMachine.States.Halted, MeasurementStateMachine.States.Paused,
                                                       MeasurementStateMachine.States.Running, MeasurementStateMachine.States.Stored, MeasurementStateMachine.States.wfstore,
                                                       MeasurementStateMachine.States.ptReached, MeasurementStateMachine.States.WaitForTrigger);

            // The enum lists every state the measurement machine can report, from Error to
            // WaitForTrigger. CommandAllowed compares this parameter against the Stored state to
            // decide whether Save is allowed.
            measurementMachine.UserObject = new UserObject();

            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(measurementMachine, measurementMachine.Name);
            }

            // set to 'undefined' when a measurement is running - do not update
            measurementMachine.Undefined = true;

            ((UserObject)measurementMachine.UserObject).SpecificUserObject = new BasicEnvUserObject();
            // The same object goes into the no-save list and the output collection, so a later
            // lookup by MeasurementMachine in model.OutputParameters returns this instance when
            // outputParameters is the model's own collection.
            parameters.Add(measurementMachine);

            outputParameters.Add(measurementMachine);

            // add the default output (processed spectrum)
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             ProcFFTName,
                                                             _MAXFFTLINES,
                                                             ParameterDataType.Double,
                                                             null,
                                                             ModelUnits.UnitdB);

            // The local name is set through model.OutputParameters rather than the returned
            // reference. This finds the new parameter only when the outputParameters argument is
            // the model's own collection, as it is in the constructor.
            model.OutputParameters[ProcFFTName].LocalName = "FFT";

            // The processed spectra get a UserObject with SpecificUserObject left null, unlike
            // MeasurementMachine, which carries a BasicEnvUserObject.
            outputParameter.UserObject = new UserObject();
            ((UserObject)outputParameter.UserObject).SpecificUserObject = null;

            // create and add descriptor to parameter
            IDescriptor descriptor = new ConstantBandwidthAxisDescriptor();
            // A default constant-bandwidth axis descriptor is attached. LoadFromProject later
            // fetches it by DescriptorType and sets its Transducer field, so removing it here
            // would make that load throw on a null descriptor.
            model.OutputParameters[ProcFFTName].Descriptors.Add(descriptor);

            // add the spectrum for the MAX parameter (hold MAX for the processes spectrum)
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             ProcMAXName,
                                                             _MAXFFTLINES,
                                                             ParameterDataType.Double,
                                                             null,
                                                             ModelUnits.UnitdB);

            // The MAX spectrum is set up like the FFT spectrum: 6401 Double lines in dB, a local
            // name, a UserObject and an axis descriptor that LoadFromProject also updates.
            model.OutputParameters[ProcMAXName].LocalName = "MAX";

            outputParameter.UserObject = new UserObject();
            ((UserObject)outputParameter.UserObject).SpecificUserObject = null;

            // create and add descriptor to parameter
            descriptor = new ConstantBandwidthAxisDescriptor();
            model.OutputParameters[ProcMAXName].Descriptors.Add(descriptor);

            // add the processed reference spectrum.
            IParameter refSpectrumOutput = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             "Proc_RefSpectrum",
                                                             _MAXFFTLINES,
                                                             ParameterDataType.Double,
                                                             null,
                                                             ModelUnits.UnitdB);

            // Proc_RefSpectrum gets no descriptor at this point. The reference block below adds
            // one only if the parameter still has none, and copies values into it otherwise.
            model.OutputParameters["Proc_RefSpectrum"].LocalName = "Ref";

            // add the Momentory_Exceedence parameter

            measurementMachine =
                ParameterFactory.CreateScalarParameter("Momentory_Exceedence",
                                                       ParameterDataType.Enum,
                                                       ToleranceResult.Passed, ToleranceResult.BelowLimit,
                                                       ToleranceResult.AboveLimit,
                                                       ToleranceResult.BeyondLimits, ToleranceResult.None);
                
            // Starts undefined, with None as the default. ResetToleranceSetup sets it back to None
            // before every instance setup load.
            measurementMachine.Undefined = true;
            measurementMachine.DefaultValue = ToleranceResult.None;
            parameters.Add(measurementMachine);

            outputParameters.Add(measurementMachine);


            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(measurementMachine, measurementMachine.Name);
            }

            // Processed LRPM
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                    parameters,
                                                                    outputParameters,
                                                                    "Proc_LRPM",
                                                                    0,
                                                                    ParameterDataType.Double,
                                                                    null,
                                                                    null);
            // Units are set after creation because the helper was given null units. The processed
            // RPM values use RPM for both stored and output unit.
            outputParameter.Unit = ModelUnits.UnitRPM;
            outputParameter.UnitOutput = ModelUnits.UnitRPM;
            // MinValue marks the RPM as not measured (no tacho).
            outputParameter.Value = double.MinValue;

            // Processed IRPM
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                    parameters,
                                                                    outputParameters,
                                                                    "Proc_IRPM",
                                                                    0,
                                                                    ParameterDataType.Double,
                                                                    null,
                                                                    null);
            outputParameter.Unit = ModelUnits.UnitRPM;
            outputParameter.UnitOutput = ModelUnits.UnitRPM;
            // MinValue marks the RPM as not measured (no tacho).
            outputParameter.Value = double.MinValue;

            // Internal and external trigger flags start false and live only in the no-save list.
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                    parameters,
                                                                    outputParameters,
                                                                    "InternalTriggerFlag",
                                                                    0,
                                                                    ParameterDataType.Boolean,
                                                                    null,
                                                                    null);
            outputParameter.Value = false;

            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                    parameters,
                                                                    outputParameters,
                                                                    "ExternalTriggerFlag",
                                                                    0,
                                                                    ParameterDataType.Boolean,
                                                                    null,
                                                                    null);
            outputParameter.Value = false;

            // the IParameter between saved data and model
            IParameter RawRefParam = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");
            // The raw reference spectrum is kept in the model's key-value store under
            // REFSPECTRUM_KEY, not in either parameter list. The first call creates and stores it,
            // and every later call takes the else branch and reuses the stored object.
            if (RawRefParam == null)
            {
                // create
                IParameter refSpectrum = CreateOutputParameter(model.Localization,
                                                                "Raw_RefSpectrum",
                                                                _MAXFFTLINES,
                                                                ParameterDataType.Int16,
                                                                ModelUnits.UnitdB100,
                                                                ModelUnits.UnitdB, false);
                // After storing, the entry is read back, so RawRefParam refers to the stored
                // object. The UserObject sharing at the end of this block uses that reference.
                model.CreateEntry("REFSPECTRUM_KEY", refSpectrum);
                RawRefParam = (IParameter)model.RetriveValue("REFSPECTRUM_KEY");

                // create descriptors (needed for correct load setup)
                int FFTLines = -1;
                // Placeholder axis values: line count, span and centre frequency are -1,
                // pre-weighting is -1 and Total is double.MinValue. A real frequency setup
                // overwrites them later.
                int Span = -1;
                float CentreFrequency = -1;
                string Transducer = "";
                double Total = double.MinValue;
                short PreWeightingType = -1;

                // set descriptor, if none
                if (refSpectrum.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType] == null)
                {
                    // A descriptor is added only if none of this type is present, which keeps one
                    // constant-bandwidth descriptor per parameter.
                    IDescriptor desc = new ConstantBandwidthAxisDescriptor(FFTLines, Span, CentreFrequency, Transducer, PreWeightingType);
                    ConstantBandwidthAxisDescriptor cbaDesc = (ConstantBandwidthAxisDescriptor)desc;
                    cbaDesc.Total = Total;
                    refSpectrum.Descriptors.Add(desc);
                }

                // set ref.spectrum to -inf
                short[] setBuffer = new short[_MAXFFTLINES];
                // All 6401 lines are set to short.MinValue (-32768), which the code treats as
                // minus infinity. The same buffer is then used as the value and as the undefined
                // value.
                for (int i = 0; i < _MAXFFTLINES; i++)
                {
                    setBuffer[i] = short.MinValue;
                }
                refSpectrum.SetValue(setBuffer);
                // Value and UndefinedValue are both set from setBuffer, and Undefined marks the
                // raw reference as holding no measured data yet.
                refSpectrum.UndefinedValue = setBuffer;
                refSpectrum.Undefined = true;

                // processed Reference
                IParameter procRefParam = model.OutputParameters["Proc_RefSpectrum"];
                // The processed reference gets its own 6401-line Double buffer and, if it has none
                // yet, a placeholder descriptor like the raw one.
                double[] procBuffer = new double[_MAXFFTLINES];
                // set descriptor, if none
                if (procRefParam.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType] == null)
                {
                    IDescriptor desc = new ConstantBandwidthAxisDescriptor(FFTLines, Span, CentreFrequency, Transducer, PreWeightingType);
                    ConstantBandwidthAxisDescriptor cbaDesc = (ConstantBandwidthAxisDescriptor)desc;
                    cbaDesc.Total = double.MinValue;
                    procRefParam.Descriptors.Add(desc);
                }

                // The processed buffer holds the same -32768 marker, widened to Double, so raw and
                // processed references start out matching.
                for (int i = 0; i < _MAXFFTLINES; i++)
                {
                    procBuffer[i] = short.MinValue;
                }
                procRefParam.SetValue(procBuffer);
                // The new raw parameter gets a fresh UserObject. After this if/else,
                // Proc_RefSpectrum takes the same UserObject from RawRefParam.
                refSpectrum.UserObject = new UserObject();
                ((UserObject)refSpectrum.UserObject).SpecificUserObject = null;
            }
            else
            {
                // copy descriptors
                ConstantBandwidthAxisDescriptor rrp_cbDesc = (ConstantBandwidthAxisDescriptor)RawRefParam.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                // When a stored reference exists but carries no constant-bandwidth descriptor,
                // nothing is copied and the processed reference keeps its freshly created empty
                // state.
                if (rrp_cbDesc != null)
                {
                    // set from original
                    int FFTLines = rrp_cbDesc.FFTLines;
                    int Span = rrp_cbDesc.Span;
                    float CentreFrequency = rrp_cbDesc.CenterFrequency;
                    string Transducer = rrp_cbDesc.Transducer;
                    double Total = rrp_cbDesc.Total;
                    short PreWeightingType = rrp_cbDesc.PreWeightingType;
                    

                    IParameter PrpRefParam = model.OutputParameters["Proc_RefSpectrum"];

                    // if none create descriptors (needed for correct load setup)
                    if (PrpRefParam.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType] == null)
                    {
                        // A new processed descriptor copies every field except Total, which starts
                        // at double.MinValue. The else branch copies Total as well.
                        IDescriptor prp_descriptors = new ConstantBandwidthAxisDescriptor(FFTLines, Span, CentreFrequency, Transducer, PreWeightingType);
                        ConstantBandwidthAxisDescriptor prcd_cbDesc = (ConstantBandwidthAxisDescriptor)prp_descriptors;
                        prcd_cbDesc.Total = double.MinValue;
                        PrpRefParam.Descriptors.Add(prp_descriptors);
                    }
                    else // copy to processed
                    {
                        ConstantBandwidthAxisDescriptor prcd_cbDesc = (ConstantBandwidthAxisDescriptor)PrpRefParam.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
                        prcd_cbDesc.FFTLines = FFTLines;
                        prcd_cbDesc.Span = Span;
                        prcd_cbDesc.CenterFrequency = CentreFrequency;
                        prcd_cbDesc.Transducer = Transducer;
                        prcd_cbDesc.Total = Total;
                        prcd_cbDesc.PreWeightingType = PreWeightingType;
                    }


                    // copy the short[] to double[] and set parameter
                    short[] shortBuffer = (short[])RawRefParam.Value;
                    // Each stored Int16 value is widened unchanged; for example -32768 becomes
                    // -32768.0 and 4250 becomes 4250.0. No scaling happens here, and the loop
                    // reads 6401 entries from the raw array.
                    double[] copyBuffer = new double[_MAXFFTLINES];
                    for (int i = 0; i < _MAXFFTLINES; i++)
                    {
                        copyBuffer[i] = (double)shortBuffer[i];
                    }

                    PrpRefParam.SetValue(copyBuffer);
                }
            }

            // Proc_RefSpectrum shares the raw parameter's UserObject. Setting SpecificUserObject
            // to null on that shared object affects both parameters, since they refer to the same
            // instance.
            refSpectrumOutput.UserObject = RawRefParam.UserObject;
            ((UserObject)refSpectrumOutput.UserObject).SpecificUserObject = null;

            // These Boolean flags coordinate axis updates. SetYAxisParameters is raised during
            // LoadFromProject, SetXAxis by LoadFromTemplate, and SaveYAxisParameters while
            // SaveToProject and SaveToTemplate write the setup.
            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SetYAxisParameters", 0, ParameterDataType.Boolean, null, null);
            outputParameter.Value = false;

            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SetXAxis", 0, ParameterDataType.Boolean, null, null);
            outputParameter.Value = false;

            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "SaveYAxisParameters", 0, ParameterDataType.Boolean, null, null);
            outputParameter.Value = false;

            // Adjustment is a Single that starts at 0.0f, stored in UnitdB100 and shown in UnitdB.
            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "Adjustment", 0, ParameterDataType.Single, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            outputParameter.Value = 0.0f;

            // The tone status starts at zero and tone detection at false. In recall-only mode
            // LoadFromProject sets both back to these values after each load.
            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ToneStatusIndicator", 0, ParameterDataType.Int16);
            outputParameter.SetValue((short)0);

            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "IsToneDetected", 0, ParameterDataType.Boolean);
            outputParameter.Value = false;

            // Flag that indicates cursor is selected in the FFT graph to measure tones while measurement is still running.
            outputParameter = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "IsToneCursorSelected", 0, ParameterDataType.Boolean);
            outputParameter.Value = false;

            // output to the model: LTA for ANSI and DIN
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                         parameters,
                                                                         outputParameters,
                                                                         "Lta",
                                                                         0,
                                                                         ParameterDataType.Double,
                                                                         ModelUnits.UnitdB100,
                                                                         ModelUnits.UnitdB);
            // The tone results Lta, Lpn, Lpti, Lpt and CFCB are Double parameters that all use
            // short.MinValue (-32768) as their undefined value.
            model.OutputParameters["Lta"].UndefinedValue = short.MinValue;

            // output to the model: Lpn for ANSI and DIN
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                         parameters,
                                                                         outputParameters,
                                                                         "Lpn",
                                                                         0,
                                                                         ParameterDataType.Double,
                                                                         ModelUnits.UnitdB100,
                                                                         ModelUnits.UnitdB);
            model.OutputParameters["Lpn"].UndefinedValue = short.MinValue;

            // output to the model: Lpti for ANSI and DIN          
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                     parameters,
                                                                     outputParameters,
                                                                     "Lpti",
                                                                     0,
                                                                     ParameterDataType.Double,
                                                                     ModelUnits.UnitdB100,
                                                                     ModelUnits.UnitdB);
            model.OutputParameters["Lpti"].UndefinedValue = short.MinValue;

            // output to the model: SCB_ECB for DIN
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                         parameters,
                                                                         outputParameters,
                                                                         "SCB-ECB",
                                                                          0,
                                                                         ParameterDataType.String);
            model.OutputParameters["SCB-ECB"].UndefinedValue = string.Empty;

            // output to the model: Lpt for DIN

            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                         parameters,
                                                                         outputParameters,
                                                                         "Lpt",
                                                                         0,
                                                                         ParameterDataType.Double,
                                                                         ModelUnits.UnitdB100,
                                                                         ModelUnits.UnitdB);
            model.OutputParameters["Lpt"].UndefinedValue = short.MinValue;

            // output to the model: CFCB for DIN
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                         parameters,
                                                                         outputParameters,
                                                                         "CFCB",
                                                                         0,
                                                                         ParameterDataType.Double,
                                                                         ModelUnits.UnitHz,
                                                                         ModelUnits.UnitHz);
            model.OutputParameters["CFCB"].UndefinedValue = short.MinValue;

            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                        parameters,
                                                                        outputParameters,
                                                                        "ToneAssessmentProgress",
                                                                        0,
                                                                        ParameterDataType.Int16);
            // Progress of tone assessment starts at zero, stored as Int16.
            outputParameter.Value = (short)0;


            // initial default value
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                        parameters,
                                                                        outputParameters,
                                                                        "IsToneAssessmentAborted",
                                                                        0,
                                                                        ParameterDataType.Boolean);
            // The abort flag starts false for each new model.
            outputParameter.Value = false;

            // Keeps the number of spectra averaged to produce ref.spectrum.
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                        parameters,
                                                                        outputParameters,
                                                                        "AssessmentOnRefSpectrum",
                                                                        0,
                                                                        ParameterDataType.Int16);

            // The first AssessmentOnRefSpectrum instance is kept in the model store under
            // ASSESSMENT_ON_REF_KEY. Later calls create a new output parameter with the same name
            // but leave the stored entry as it was.
            outputParameter.Value = (short)0;

            IParameter RawAssessmentParam = (IParameter)model.RetriveValue("ASSESSMENT_ON_REF_KEY");
            if (RawAssessmentParam == null)
            {
                model.CreateEntry("ASSESSMENT_ON_REF_KEY", outputParameter);
            }

            // intentionally not part of the save parameters - set back to default value at load setup
            outputParameter = ParameterFactory.CreateScalarParameter("ToleranceDisplay", ParameterDataType.Boolean);
            // Built directly rather than through the helper, with a fixed LocalName and true as
            // its default value, undefined value and undefined state. It is not part of the save
            // list, so a load always starts it from these values.
            outputParameter.LocalName = "ToleranceDisplay";
            outputParameter.Undefined = true;
            outputParameter.UndefinedValue = true;
            outputParameter.DefaultValue = true;
            parameters.Add(outputParameter);

            outputParameters.Add(outputParameter);

            // add the Persistent_Exceedence
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                           parameters,
                                                                           outputParameters,
                                                                           "Persistent_Exceedence",
                                                                           0,
                                                                           ParameterDataType.Boolean,
                                                                           ModelUnits.UnitdB100,
                                                                           ModelUnits.UnitdB);
            // Persistent_Exceedence is a Boolean whose undefined value is false.
            outputParameter.UndefinedValue = false;


            // add the ToleranceResult parameters


            for (short index = 1; index <= MAX_TOL_WINDOWS; index++)
            {

                // The names run ToleranceResult1 to ToleranceResult10. The local name is the
                // localized window caption with the index appended, so window 3 gets the caption
                // text followed by 3.
                string TRname = "ToleranceResult" + index;

                IParameter toleranceResult =
               ParameterFactory.CreateScalarParameter(TRname,
                                                      ParameterDataType.Enum,
                                                      ToleranceResult.BelowLimit, ToleranceResult.Passed,
                                                      ToleranceResult.AboveLimit, ToleranceResult.BeyondLimits,
                                                      ToleranceResult.None);

                toleranceResult.Undefined = true;
                // The undefined value is the text ---, and the default is None. The enum lists
                // BelowLimit before Passed here, an order that differs from Momentory_Exceedence.
                toleranceResult.UndefinedValue = "---";
                toleranceResult.DefaultValue = ToleranceResult.None;

                if (model != null)
                {
                    toleranceResult.LocalName = (model.Localization.GetString("ToleranceWindowCaption.LocalName")) + index.ToString();
                }

                parameters.Add(toleranceResult);

                outputParameters.Add(toleranceResult);

            }

            // add the ToleranceResultLACeq
            IParameter toleranceResultLACeq =
           ParameterFactory.CreateScalarParameter("ToleranceResultLACeq",
                                                  ParameterDataType.Enum,
                                                  ToleranceResult.BelowLimit, ToleranceResult.Passed,
                                                  ToleranceResult.AboveLimit, ToleranceResult.BeyondLimits,
                                                  ToleranceResult.None);

            // LACeq and LACF results are built like the per-window results, with --- as undefined
            // value and None as default, but they are given no localized name.
            toleranceResultLACeq.Undefined = true;
            toleranceResultLACeq.UndefinedValue = "---";
            toleranceResultLACeq.DefaultValue = ToleranceResult.None;

            parameters.Add(toleranceResultLACeq);

            outputParameters.Add(toleranceResultLACeq);

            // add the ToleranceResultLACF
            IParameter toleranceResultLACF =
           ParameterFactory.CreateScalarParameter("ToleranceResultLACF",
                                                  ParameterDataType.Enum,
                                                  ToleranceResult.BelowLimit, ToleranceResult.Passed,
                                                  ToleranceResult.AboveLimit, ToleranceResult.BeyondLimits,
                                                  ToleranceResult.None);

            toleranceResultLACF.Undefined = true;
            toleranceResultLACF.UndefinedValue = "---";
            toleranceResultLACF.DefaultValue = ToleranceResult.None;

            parameters.Add(toleranceResultLACF);

            outputParameters.Add(toleranceResultLACF);

            // add the ToleranceResultRPM
            IParameter toleranceResultRPM =
           ParameterFactory.CreateScalarParameter("ToleranceResultRPM",
                                                  ParameterDataType.Enum,
                                                  ToleranceResult.BelowLimit, ToleranceResult.Passed,
                                                  ToleranceResult.AboveLimit, ToleranceResult.BeyondLimits,
                                                  ToleranceResult.None);

            if (model != null)
            {
                // The RPM result takes its local name from its own localization key instead of the
                // window caption.
                toleranceResultRPM.LocalName = model.Localization.GetString("ToleranceResultRPM.LocalName");
            }

            toleranceResultRPM.Undefined = true;
            toleranceResultRPM.UndefinedValue = "---";
            toleranceResultRPM.DefaultValue = ToleranceResult.None;

            parameters.Add(toleranceResultRPM);

            outputParameters.Add(toleranceResultRPM);

            // add the ToleranceResultInstRPM
            IParameter toleranceResultInstRPM =
           ParameterFactory.CreateScalarParameter("ToleranceResultInstRPM",
                                                  ParameterDataType.Enum,
                                                  ToleranceResult.BelowLimit, ToleranceResult.Passed,
                                                  ToleranceResult.AboveLimit, ToleranceResult.BeyondLimits,
                                                  ToleranceResult.None);

            if (model != null)
            {
                // InstRPM follows the RPM pattern with its own localization key.
                toleranceResultInstRPM.LocalName = model.Localization.GetString("ToleranceResultInstRPM.LocalName");
            }

            toleranceResultInstRPM.Undefined = true;
            toleranceResultInstRPM.UndefinedValue = "---";
            toleranceResultInstRPM.DefaultValue = ToleranceResult.None;

            parameters.Add(toleranceResultInstRPM);

            outputParameters.Add(toleranceResultInstRPM);

            // Generate the tolerance window spectrum parameters.

            outputParameter = null;

            // Proc_TW1 to Proc_TW10 each hold a processed 6401-line Double spectrum in dB. Each
            // has a local name built from the localized graph key plus the index.
            for (short index = 1; index <= MAX_TOL_WINDOWS; index++)
            {
                // add the Proc_TW spectrum for the tol window (hold MAX for the processes spectrum)
                outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                                parameters,
                                                                outputParameters,
                                                                ProcTWName + index.ToString(),
                                                                _MAXFFTLINES,
                                                                ParameterDataType.Double,
                                                                null,
                                                                ModelUnits.UnitdB);

                if (model != null)
                {
                    outputParameter.LocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWgraph") + index.ToString();
                }

                // create and add descriptor to parameter
                descriptor = new ConstantBandwidthAxisDescriptor(-1, -1, -1.0f, string.Empty, -1);
                // Every window spectrum gets a placeholder descriptor of -1 values with an empty
                // transducer and a -1 pre-weighting.
                outputParameter.Descriptors.Add(descriptor);

                // Each window spectrum gets its own new UserObject, with SpecificUserObject left
                // unset.
                outputParameter.UserObject = new UserObject();
            }

            // RAW_ALL_FFT
            short[] rawAllFFTdata = new short[_MAXFFTLINES * 2];
            // The undefined value for Raw_ALLFFT is 12802 entries of -32768, twice the 6401 lines
            // of the other spectra, matching the size passed to the helper below.
            for (int i = 0; i < (_MAXFFTLINES * 2); i++)
            {
                rawAllFFTdata[i] = short.MinValue;
            }

            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             RawALLFFTName,
                                                             _MAXFFTLINES * 2,
                                                             ParameterDataType.Int16,
                                                             ModelUnits.UnitdB100,
                                                             ModelUnits.UnitdB);
            outputParameter.UndefinedValue = rawAllFFTdata;


            // Base-class no-save parameters are appended last, after all FFT-specific runtime
            // outputs.
            BasicEnvModel.CreateNoSaveParameters(model, parameters, outputParameters);

            #endregion
        }

        // CreateSaveParameter valid for ANSI and DIN.
        public static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            // Save parameters are written into the project Data recording by SaveToProject and
            // read back by LoadFromProject. model must not be null, because model.Localization is
            // read before any null check.
            IParameter outputParameter = null;

            #region Output Parameters

            // undefined value of the raw spectra (full resolution)
            short[] setBuffer = new short[_MAXFFTLINES];
            // One 6401-line buffer of -32768 serves as undefined value for both Raw_FFT and
            // Raw_MAX.
            for (int i = 0; i < _MAXFFTLINES; i++)
            {
                setBuffer[i] = short.MinValue;
            }

            // add the raw FFT spectrum
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             RawFFTName,
                                                             _MAXFFTLINES,
                                                             ParameterDataType.Int16,
                                                             ModelUnits.UnitdB100,
                                                             ModelUnits.UnitdB);

            // Both raw spectra are stored as Int16 in UnitdB100 and shown in UnitdB, unlike their
            // processed Double counterparts.
            outputParameter.UndefinedValue = setBuffer;

            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             RawMAXName,
                                                             _MAXFFTLINES,
                                                             ParameterDataType.Int16,
                                                             ModelUnits.UnitdB100,
                                                             ModelUnits.UnitdB);
            outputParameter.UndefinedValue = setBuffer;

            // current average number
            IParameter currentAverage =
                CreateAddSimpleOutputParameter(model.Localization,
                                               parameters,
                                               outputParameters,
                                               "CurrentAverageNumber",
                                               0,
                                               ParameterDataType.Int32,
                                               null,
                                               null);
            // CurrentAverageNumber starts at 0 and is defined, while CurrentTrigger below starts
            // undefined. Both use short.MinValue as their undefined value.
            currentAverage.Value = 0;
            currentAverage.UndefinedValue = short.MinValue;

            // current trigger number
            IParameter currentTrigger =
                CreateAddSimpleOutputParameter(model.Localization,
                                               parameters,
                                               outputParameters,
                                               "CurrentTrigger",
                                               0,
                                               ParameterDataType.Int32,
                                               null,
                                               null);
            currentTrigger.Undefined = true;
            currentTrigger.UndefinedValue = short.MinValue;

            // current spectrum
            outputParameter = CreateAddSimpleOutputParameter(model.Localization,
                                                             parameters,
                                                             outputParameters,
                                                             "CurrentSpectrum",
                                                             0,
                                                             ParameterDataType.Double);
            // CurrentSpectrum is a Double with no units that uses -32768 as its undefined value.
            outputParameter.UndefinedValue = short.MinValue;

            // output to the model: total of the BB full spectrum
            IParameter totalFFTOutput = CreateAddSimpleOutputParameter(model.Localization,
                                                                              parameters,
                                                                              outputParameters,
                                                                              "TOTAL_FFT",
                                                                              0,
                                                                              ParameterDataType.Double,
                                                                              ModelUnits.UnitdB100,
                                                                              ModelUnits.UnitdB);
            // The totals for the FFT, MAX and reference spectra all share the -32768 undefined
            // marker and the dB100-to-dB unit pair.
            totalFFTOutput.UndefinedValue = short.MinValue;

            // output to the model: total of the MAX spectrum
            totalFFTOutput = CreateAddSimpleOutputParameter(model.Localization,
                                                                       parameters,
                                                                       outputParameters,
                                                                       "TOTAL_MAX",
                                                                       0,
                                                                       ParameterDataType.Double,
                                                                       ModelUnits.UnitdB100,
                                                                       ModelUnits.UnitdB);
            totalFFTOutput.UndefinedValue = short.MinValue;

            // output to the model: total of the reference spectrum
            totalFFTOutput = CreateAddSimpleOutputParameter(model.Localization,
                                                                       parameters,
                                                                       outputParameters,
                                                                       "TOTAL_REF",
                                                                       0,
                                                                       ParameterDataType.Double,
                                                                       ModelUnits.UnitdB100,
                                                                       ModelUnits.UnitdB);
            totalFFTOutput.UndefinedValue = short.MinValue;

            // Raw LRPM
            totalFFTOutput = CreateAddSimpleOutputParameter(model.Localization,
                                                                   parameters,
                                                                   outputParameters,
                                                                   "Raw_LRPM",
                                                                   0,
                                                                   ParameterDataType.Double,
                                                                   null,
                                                                   null);
            // Raw RPM outputs start at a Single zero with RPM as both units. The processed
            // Proc_LRPM and Proc_IRPM start at double.MinValue instead.
            totalFFTOutput.Value = (System.Single)0;
            totalFFTOutput.UndefinedValue = short.MinValue;
            totalFFTOutput.Unit = ModelUnits.UnitRPM;
            totalFFTOutput.UnitOutput = ModelUnits.UnitRPM;

            // Raw IRPM
            totalFFTOutput = CreateAddSimpleOutputParameter(model.Localization,
                                                                      parameters,
                                                                      outputParameters,
                                                                      "Raw_IRPM",
                                                                      0,
                                                                      ParameterDataType.Double,
                                                                      null,
                                                                      null);

            totalFFTOutput.Value = (System.Single)0;
            totalFFTOutput.Unit = ModelUnits.UnitRPM;
            totalFFTOutput.UnitOutput = ModelUnits.UnitRPM;

            totalFFTOutput.UndefinedValue = short.MinValue;


            // output: max full scale level
            IParameter fsl =
                ParameterFactory.CreateScalarParameter("MaxFullScaleLevel", ParameterDataType.Double);
            // MaxFullScaleLevel defaults to 20000.0, shows in dB, uses -32768 as its undefined
            // value and is added without localization.
            fsl.UnitOutput = ModelUnits.UnitdB;
            fsl.UserObject = new UserObject();
            fsl.DefaultValue = 20000.0;
            parameters.Add(fsl);
            ((UserObject)fsl.UserObject).SpecificUserObject = new BasicEnvUserObject(fsl.Name);

            outputParameters.Add(fsl);
            fsl.UndefinedValue = short.MinValue;

            // Base-class save parameters are added here, between the FFT totals and the logger
            // outputs below.
            BasicEnvModel.CreateSaveParameters(model, parameters, outputParameters);

            #endregion

            #region Logger Outputs

            #region LogSpL

            // increment of 'CurrentAveragingNumber'
            IParameter averagingTime =
                   CreateAddSimpleOutputParameter(model.Localization,
                                                  parameters,
                                                  outputParameters,
                                                  "CurrentAverageTime",
                                                  0,
                                                  ParameterDataType.TimeSpan,
                                                  null,
                                                  null);
            // TimeSpan outputs use TimeSpan.MinValue as their undefined value.
            averagingTime.UndefinedValue = TimeSpan.MinValue;

            // " Total Averaging time": should be reset at start of measurement or restart of measurement
            outputParameter =
                CreateAddSimpleOutputParameter(model.Localization,
                                               parameters,
                                               outputParameters,
                                               "TotalAveragingTimeDisplay",
                                               0,
                                               ParameterDataType.TimeSpan,
                                               null,
                                               null);
            // The total averaging time starts at TimeSpan.Zero.
            outputParameter.Value = TimeSpan.Zero;
            outputParameter.UndefinedValue = TimeSpan.MinValue;

            // Each logger level is a group output plus one Total member. The group name is the
            // member name with -Group appended, so LACeq-Group holds LACeq.
            CreateAddGroupOutputParameter(model, outputParameters, "LACeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACeq-Group", "LACeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LCZeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZeq-Group", "LCZeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LACZpeak-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACZpeak-Group", "LACZpeak", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LACFmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACFmax-Group", "LACFmax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LCZFmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZFmax-Group", "LCZFmax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LACFmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACFmin-Group", "LACFmin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LCZFmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZFmin-Group", "LCZFmin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LACIeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LACIeq-Group", "LACIeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LCZIeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LCZIeq-Group", "LCZIeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            CreateAddGroupOutputParameter(model, outputParameters, "LAFTeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAFTeq-Group", "LAFTeq", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // OLpct is stored in UnitPercent100 and shown in UnitPercent instead of dB.
            CreateAddGroupOutputParameter(model, outputParameters, "OLpct-Group", ModelUnits.UnitPercent100, ModelUnits.UnitPercent);
            CreateAddToGroupOutputParameter(model, parameters, outputParameters, "OLpct-Group", "OLpct", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitPercent100, ModelUnits.UnitPercent);

            CreateAddGroupOutputParameter(model, outputParameters, "WindDirectionAverage-Group", ModelUnits.UnitDeg, ModelUnits.UnitDeg);
            IParameter windDirectionAverageOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindDirectionAverage-Group", "WindDirectionAverage", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
            // Weather outputs use type-matched undefined markers: short.MinValue for the Int16
            // wind direction values, and double.MinValue for the Double wind speed, temperature,
            // humidity, pressure and rain values.
            windDirectionAverageOutput.UndefinedValue = short.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "WindDirectionMin-Group", ModelUnits.UnitDeg, ModelUnits.UnitDeg);
            IParameter windDirectionMinOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindDirectionMin-Group", "WindDirectionMin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
            windDirectionMinOutput.UndefinedValue = short.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "WindDirectionMax-Group", ModelUnits.UnitDeg, ModelUnits.UnitDeg);
            IParameter windDirectionMaxOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindDirectionMax-Group", "WindDirectionMax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitDeg, ModelUnits.UnitDeg);
            windDirectionMaxOutput.UndefinedValue = short.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "WindSpeedAverage-Group", ModelUnits.UnitmPers, ModelUnits.UnitmPers);
            IParameter windSpeedAverageOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindSpeedAverage-Group", "WindSpeedAverage", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);
            windSpeedAverageOutput.UndefinedValue = double.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "WindSpeedMin-Group", ModelUnits.UnitmPers, ModelUnits.UnitmPers);
            IParameter windSpeedMinOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindSpeedMin-Group", "WindSpeedMin", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);
            windSpeedMinOutput.UndefinedValue = double.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "WindSpeedMax-Group", ModelUnits.UnitmPers, ModelUnits.UnitmPers);
            IParameter windSpeedMaxOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "WindSpeedMax-Group", "WindSpeedMax", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitmPers, ModelUnits.UnitmPers);
            windSpeedMaxOutput.UndefinedValue = double.MinValue;

            // Temperature is stored in Kelvin and shown in Celsius, so the stored and output units
            // differ.
            CreateAddGroupOutputParameter(model, outputParameters, "TemperatureAverage-Group", ModelUnits.UnitKelvin, ModelUnits.UnitCelsius);
            IParameter temperatureAverageOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "TemperatureAverage-Group", "TemperatureAverage", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitKelvin, ModelUnits.UnitCelsius);
            temperatureAverageOutput.UndefinedValue = double.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "HumidityAverage-Group", ModelUnits.UnitPercent, ModelUnits.UnitPercent);
            IParameter humidityAverageOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "HumidityAverage-Group", "HumidityAverage", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitPercent, ModelUnits.UnitPercent);
            humidityAverageOutput.UndefinedValue = double.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "PressureAverage-Group", ModelUnits.UnithPa, ModelUnits.UnithPa);
            IParameter pressureAverageOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PressureAverage-Group", "PressureAverage", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnithPa, ModelUnits.UnithPa);
            pressureAverageOutput.UndefinedValue = double.MinValue;

            CreateAddGroupOutputParameter(model, outputParameters, "RainGaugeAverage-Group", ModelUnits.UnitMilliMeter, ModelUnits.UnitMilliMeter);
            IParameter rainGaugeAverageOutput = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "RainGaugeAverage-Group", "RainGaugeAverage", OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitMilliMeter, ModelUnits.UnitMilliMeter);
            rainGaugeAverageOutput.UndefinedValue = double.MinValue;

            #endregion

            #region Full scale levels

            // LoadFromProject reads FullScaleLevel, and its Ch2 counterpart, from the Data
            // recording before anything else. It has validation off, always updates and uses 140.0
            // as its undefined value.
            IParameter fullscalelevel =
                ParameterFactory.CreateScalarParameter("FullScaleLevel", ParameterDataType.Double);
            fullscalelevel.UnitOutput = ModelUnits.UnitdB;
            fullscalelevel.UserObject = new UserObject();
            ((UserObject)fullscalelevel.UserObject).SpecificUserObject = new BasicEnvUserObject(fullscalelevel.Name);
            fullscalelevel.Validating = false;
            fullscalelevel.UndefinedValue = 140.0;
            fullscalelevel.AlwaysUpdate = true;

            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(fullscalelevel, fullscalelevel.Name);
            }

            parameters.Add(fullscalelevel);
            outputParameters.Add(fullscalelevel);

            // MaxInputLevel mirrors FullScaleLevel but also sets a dB storage unit and does not
            // set AlwaysUpdate.
            IParameter maxInputLevel =
                ParameterFactory.CreateScalarParameter("MaxInputLevel", ParameterDataType.Double);
            maxInputLevel.Unit = ModelUnits.UnitdB;
            maxInputLevel.UnitOutput = ModelUnits.UnitdB;
            maxInputLevel.UserObject = new UserObject();
            ((UserObject)maxInputLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel.Name);
            maxInputLevel.Validating = false;
            maxInputLevel.UndefinedValue = 140.0;

            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(maxInputLevel, maxInputLevel.Name);
            }

            parameters.Add(maxInputLevel);
            outputParameters.Add(maxInputLevel);

            // output: full scale level of channel 2
            fullscalelevel =
                ParameterFactory.CreateScalarParameter("FullScaleLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            // The channel 2 copies use the same base names with the suffix from
            // Model.ChannelName(TChannels.Ch2). LoadFromProject builds the same name when it picks
            // the Ch2 full-scale level.
            fullscalelevel.UnitOutput = ModelUnits.UnitdB;
            fullscalelevel.UserObject = new UserObject();
            ((UserObject)fullscalelevel.UserObject).SpecificUserObject = new BasicEnvUserObject(fullscalelevel.Name);
            fullscalelevel.Validating = false;
            fullscalelevel.UndefinedValue = 140.0;
            fullscalelevel.AlwaysUpdate = true;

            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(fullscalelevel, fullscalelevel.Name);
            }

            parameters.Add(fullscalelevel);
            outputParameters.Add(fullscalelevel);

            maxInputLevel =
                ParameterFactory.CreateScalarParameter("MaxInputLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            maxInputLevel.Unit = ModelUnits.UnitdB;
            maxInputLevel.UnitOutput = ModelUnits.UnitdB;
            maxInputLevel.UserObject = new UserObject();
            ((UserObject)maxInputLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel.Name);
            maxInputLevel.Validating = false;
            maxInputLevel.UndefinedValue = 140.0;

            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(maxInputLevel, maxInputLevel.Name);
            }

            parameters.Add(maxInputLevel);
            outputParameters.Add(maxInputLevel);

            #endregion

            #region tolerance window results

            #region tolerance

            // The persistent tolerance result starts defined, with None as value, default and
            // undefined value, unlike the per-window results, which start undefined.
            IParameter locOutputF =
                 ParameterFactory.CreateScalarParameter("Tolerance_Persistent_Exceedence",
                                                        ParameterDataType.Enum,
                                                        ToleranceResult.Passed, 
                                                        ToleranceResult.BelowLimit,
                                                        ToleranceResult.AboveLimit, 
                                                        ToleranceResult.BeyondLimits,
                                                        ToleranceResult.None);


            locOutputF.Undefined = false;
            locOutputF.UndefinedValue = ToleranceResult.None;
            locOutputF.DefaultValue = ToleranceResult.None;

            locOutputF.UserObject = new UserObject();
            locOutputF.Validating = false;
            ((UserObject)locOutputF.UserObject).SpecificUserObject = new BasicEnvUserObject(locOutputF.Name);

            // use localized LocalName
            if (model != null)
            {
                model.Localization.Localize(locOutputF, locOutputF.Name);
            }

            parameters.Add(locOutputF);
            outputParameters.Add(locOutputF);

            #endregion

            locOutputF = null;

            // per tolerance window: local RMS, local MAX, RPM and LAF
            for (short index = 1; index <= MAX_TOL_WINDOWS; index++)
            {
                // Four outputs are created per window: TOTAL_RMSn, MAX_RMSn, TW_RPMn and TW_LAFn.
                // For window 2 these are TOTAL_RMS2, MAX_RMS2, TW_RPM2 and TW_LAF2, each with the
                // caption plus index and a suffix string as local name.
                locOutputF = CreateAddSimpleOutputParameter(model.Localization,
                                                                 parameters,
                                                                 outputParameters,
                                                                 "TOTAL_RMS" + index,
                                                                 0,
                                                                 ParameterDataType.Double,
                                                                 ModelUnits.UnitdB100,
                                                                 ModelUnits.UnitdB);
                locOutputF.UndefinedValue = double.MinValue;

                // use localized LocalName
                if (model != null)
                {
                    locOutputF.LocalName =
                        model.Localization.GetString("ToleranceWindowCaption.LocalName") + index +
                            model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRMS");
                }

                locOutputF = CreateAddSimpleOutputParameter(model.Localization,
                                                                     parameters,
                                                                     outputParameters,
                                                                     "MAX_RMS" + index,
                                                                     0,
                                                                     ParameterDataType.Double,
                                                                     ModelUnits.UnitdB100,
                                                                     ModelUnits.UnitdB);
                locOutputF.UndefinedValue = double.MinValue;

                // use localized LocalName
                if (model != null)
                {
                    locOutputF.LocalName =
                        model.Localization.GetString("ToleranceWindowCaption.LocalName") + index +
                            model.Localization.GetString("GUI.FFTSpectrum.Graph.TWMAX");
                }

                locOutputF = CreateAddSimpleOutputParameter(model.Localization,
                                                                     parameters,
                                                                     outputParameters,
                                                                     "TW_RPM" + index,
                                                                     0,
                                                                     ParameterDataType.Double,
                                                                     null,
                                                                     null);
                // RPM and LAF window values set AlwaysUpdate, while the two RMS values do not.
                // TW_LAF uses Int16 with a short.MinValue undefined value.
                locOutputF.UndefinedValue = double.MinValue;
                locOutputF.AlwaysUpdate = true;

                // use localized LocalName
                if (model != null)
                {
                    locOutputF.LocalName =
                        model.Localization.GetString("ToleranceWindowCaption.LocalName") + index +
                            model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRPM");
                }

                locOutputF = CreateAddSimpleOutputParameter(model.Localization,
                                                                     parameters,
                                                                     outputParameters,
                                                                     "TW_LAF" + index,
                                                                     0,
                                                                     ParameterDataType.Int16,
                                                                     ModelUnits.UnitdB100,
                                                                     ModelUnits.UnitdB);
                locOutputF.UndefinedValue = short.MinValue;
                locOutputF.AlwaysUpdate = true;

                // use localized LocalName
                if (model != null)
                {
                    locOutputF.LocalName =
                        model.Localization.GetString("ToleranceWindowCaption.LocalName") + index +
                            model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLAF");
                }
            }

            locOutputF = null;

            // TW
            for (short index = 1; index <= MAX_TOL_WINDOWS; index++)
            {
                // Raw_TW1 to Raw_TW10 are Int16 6401-line spectra in dB100, with the plain local
                // name TW plus the index.
                locOutputF = CreateAddSimpleOutputParameter(model.Localization,
                                                                     parameters,
                                                                     outputParameters,
                                                                     RawTWName + (index),
                                                                     _MAXFFTLINES,
                                                                     ParameterDataType.Int16,
                                                                     ModelUnits.UnitdB100,
                                                                     ModelUnits.UnitdB);

                locOutputF.LocalName = "TW" + index;
            }

            #endregion

            #endregion
        }

        private void ResetOutputParameters()
        {
            // Every save parameter is marked undefined before LoadFromProject reads the recording
            // into them. Without this, a parameter the recording does not set would keep its value
            // from the previous measurement.
            IParameter param = null;

            for (int index = 0; index < this.saveParameters.Count; index++)
            {
                param = this.saveParameters[index];
                param.Undefined = true;
            }
        }

        // load recording from the specified setup
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            IParameter param = null;

            isRecall = true;
            // channel starts as Microphone and is replaced only when the used channel's
            // TransducerFamily system parameter is defined.
            FamilyEnum channel = FamilyEnum.Microphone;

            if (project == null)
            {
                throw new System.ArgumentNullException("project", "BasicEnvModel.LoadFromProject - a project must be specified");
            }

            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);

            // This becomes the return value. It stays false unless a setup file is found and
            // loaded, so a project without a setup returns false even when its data was read.
            bool fileNotParsed = false;

            // Set to true to prevent updates to YAxis parameters from occurring while loading a new project.
            model.OutputParameters["SuspendYaxisUpdate"].SetValue(true);
            // Resume is called with save true, which also passes true to the machine's
            // SaveOrRestoreSetup. PostProcessingSuspendUpdate near the end reverses the three
            // suspend flags.
            PostProcessingResumeUpdate(true);

            IStorageFolder folder = project.StorageFolder;
            IStorageRecording storageRecording = folder.GetRecording("Data");

            // The first, narrow read loads only the two full-scale levels from the Data recording,
            // before the setup is applied.
            ParameterCollection loadParams = new ParameterCollection();

            // Always load the FSL
            loadParams.Add(model.OutputParameters["FullScaleLevel"]);
            loadParams.Add(model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)]);

            if (storageRecording != null)
            {
                IDataDescriptorCollection dataCollection = new DataDescriptorCollection();

                using (ParameterRecording paramDataFile = new ParameterRecording(this.model, true, storageRecording, loadParams))
                {
                    paramDataFile.Read(dataCollection);
                }
            }
            else
            {
                // Without a Data recording the method returns false at once, and the Y-axis
                // suspend and the resumed post-processing flags are left as they are.
                return fileNotParsed;
            }

            // Tone assessment is switched off before the setup is read, if that setup parameter
            // exists.
            if (this.model.SetupParameters["ToneAssessmentStatus"] != null)
            {
                this.model.SetupParameters["ToneAssessmentStatus"].SetValue(ToneAssessmentState.Off);
            }

            IStorageSetup setupFile = folder.GetSetup(SetupName);
            if (setupFile != null)
            {
                // suspend is passed as true, so the instance LoadSetup also loads the transducer
                // setup when measurements are supported.
                LoadSetup(setupFile, true, loadTransducer);
                setupFile = null;
                fileNotParsed = true;
            }


            // Only Channel1 and Channel2 are mapped. Any other ChannelUsed value keeps Ch1 as the
            // channel used.
            TChannels channelUsed = TChannels.Ch1;
            switch ((ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value)
            {
                case ChannelUsed.Channel1:
                    channelUsed = TChannels.Ch1;
                    break;
                case ChannelUsed.Channel2:
                    channelUsed = TChannels.Ch2;
                    break;
            }

            string extension = Model.ChannelName(channelUsed);

            // For example, with Channel2 in use the lookup key is TransducerFamily followed by the
            // Ch2 channel name.
            IParameter parameter = this.model.SystemParameters["TransducerFamily" + extension];
            // A defined family changes the full-scale ceiling only in recall-only mode. An
            // undefined family takes the else branch, which sets the accelerometer ceiling whether
            // or not measurements are supported.
            if (!(parameter.Undefined))
            {

                channel = (FamilyEnum)this.model.SystemParameters["TransducerFamily" + extension].Value;
                if (!this.measurementsSupported)
                {
                    if (channel == FamilyEnum.Microphone)
                    {
                        (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.MaxFullScaleLevel = MICRO_MAXFSL;
                    }
                    else if (channel == FamilyEnum.Accelerometer)
                    {
                        (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.MaxFullScaleLevel = ACC_MAXFSL;
                    }
                    else if (channel == FamilyEnum.Auxiliary)
                    {
                        (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.MaxFullScaleLevel = DIR_MAXFSL;
                    }

                }
            }
            else
            {
                (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.MaxFullScaleLevel = ACC_MAXFSL;
            }

            // The physical unit in the setup may not correspond to the family of  transducer, make sure
            // the the spectrum display parameter is set to plots with the type of transducer used
            model.OutputParameters["SetYAxisParameters"].SetValue(true);

            // The transducer string comes from different sources depending on the mode. Live mode
            // asks the model for the current transducer, while recall mode reads the
            // TransducerFamily system parameter.
            string transducer = null;
            transducer = GetTypeOfTransducer(channelUsed);

            // This is newly introduced to update the resepctive parameters which are out of sync with 
            // spectrum display parameter or the unit parameter 
            (this.measurementMachine as MeasurementMachineFFTBase).UpdateSpectrumDisplayAndYaxisParameters(channel.ToString());

            // Both processed spectra must carry the constant-bandwidth descriptor created in
            // CreateNoSaveParameters. Otherwise the cast result is null and setting Transducer
            // throws.
            IParameter fftp_param = model.OutputParameters[ProcFFTName];
            IParameter fftp_procMAX = model.OutputParameters[ProcMAXName];
            // set the descriptor to the values on the screen
            ConstantBandwidthAxisDescriptor cbad = (ConstantBandwidthAxisDescriptor)fftp_param.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            // The FFT and MAX descriptors get the same transducer string.
            cbad.Transducer = transducer.ToString();

            cbad = (ConstantBandwidthAxisDescriptor)fftp_procMAX.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
            cbad.Transducer = transducer.ToString();

            // Read the important parameters required to display from the data file.
            storageRecording = folder.GetRecording("Data");
            // The second read fills every save parameter, after ResetOutputParameters has cleared
            // them and with the loaded setup already in effect.
            this.ResetOutputParameters();

            if (storageRecording != null)
            {
                IDataDescriptorCollection dataCollection = new DataDescriptorCollection();

                using (ParameterRecording paramDataFile = new ParameterRecording(this.model, true, storageRecording, this.saveParameters))
                {
                    paramDataFile.Read(dataCollection);
                }
            }
            else
            {
                // A recording missing at this point returns false even though the setup has
                // already been loaded.
                return false;
            }

            // The input type follows the family: Auxiliary maps to Direct, and Accelerometer and
            // Microphone map to their namesakes. An undefined family keeps the default Microphone.
            if (channel == FamilyEnum.Auxiliary)
            {
                (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.InputType = TInput.Direct;
            }
            else if (channel == FamilyEnum.Accelerometer)
            {
                (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.InputType = TInput.Accelerometer;
            }
            else if (channel == FamilyEnum.Microphone)
            {
                (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.InputType = TInput.Microphone;
            }

            // Post-processing updates are suspended again once the recalled data and input type
            // are in place.
            PostProcessingSuspendUpdate();

            // check if tone assessment licences available
            if (this.measurementsSupported)
            {
                (this.measurementMachine as MeasurementMachineFFTBase).CheckForToneAssessmentLicense();
            }

            (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.toneAssessmentPerformedOnGraph = 0;

            // In recall-only mode the tone detection outputs are reset to false and zero after
            // each load.
            if (!this.measurementsSupported)
            {
                model.OutputParameters["IsToneDetected"].SetValue(false);
                model.OutputParameters["ToneStatusIndicator"].SetValue((short)0);
            }
            model.OutputParameters["IsToneCursorSelected"].SetValue(false);


            this.isRecall = true;

            // Marks the loaded project as already saved.
            currentProjectIsSaved = true;
            param = this.model.SetupParameters["ToneAtCursorStatus"];
            if (param != null)
            {
                param.SetValue(ToneAtCursorState.Off);
            }

            // Clear flag used to prevent updates to YAxis parameters from occurring while loading a project.
            model.OutputParameters["SuspendYaxisUpdate"].SetValue(false);

            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // a new job/project has been loaded, the Y axis settings has been updated reset the flag
            model.OutputParameters["SetYAxisParameters"].SetValue(false);

            // clear the overload indicator on the status bar
            model.OutputParameters["MomentaryOverload"].ValueBoolean = false;

            return fileNotParsed;
        }

        protected override void DisposeTemplateSpecificParameterGroups()
        {
            // Remove any event handlers
            if (this.lockParamNames != null)
            {
                // Removes the handler from the same names the constructor subscribed. A name
                // missing from SetupParameters would throw here as well.
                for (short index = 0; index < (short)this.lockParamNames.Length; index++)
                {
                    this.model.SetupParameters[this.lockParamNames[index]].BeforeChange -=
                        new ParameterBeforeChangeEventHandler(this.LockSetupParametersBeforeChangeHandler);
                }
            }
            
            // Each group is disposed and its field set to null. Any later use of that field then
            // fails with a null reference.
            DisposeParameterGroup(fftParameterGroup);
            fftParameterGroup = null;

            DisposeParameterGroup(toleranceWindowConfigParameterGroup);
            toleranceWindowConfigParameterGroup = null;

            DisposeParameterGroup(toleranceWindowSingleValueParameterGroupLAeq);
            toleranceWindowSingleValueParameterGroupLAeq = null;

            DisposeParameterGroup(toleranceWindowSingleValueParameterGroupLBeq);
            toleranceWindowSingleValueParameterGroupLBeq = null;

            DisposeParameterGroup(toleranceWindowSingleValueParameterGroupLAF);
            toleranceWindowSingleValueParameterGroupLAF = null;

            DisposeParameterGroup(toleranceWindowSingleValueParameterGroupLBF);
            toleranceWindowSingleValueParameterGroupLBF = null;

            DisposeParameterGroup(toleranceWindowSingleValueParameterGroupRPM);
            toleranceWindowSingleValueParameterGroupRPM = null;

            DisposeParameterGroup(toleranceWindowSingleValueParameterGroupInstRPM);
            toleranceWindowSingleValueParameterGroupInstRPM = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup1);
            fftToleranceWindowParameterGroup1 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup2);
            fftToleranceWindowParameterGroup2 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup3);
            fftToleranceWindowParameterGroup3 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup4);
            fftToleranceWindowParameterGroup4 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup5);
            fftToleranceWindowParameterGroup5 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup6);
            fftToleranceWindowParameterGroup6 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup7);
            fftToleranceWindowParameterGroup7 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup8);
            fftToleranceWindowParameterGroup8 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup9);
            fftToleranceWindowParameterGroup9 = null;

            DisposeParameterGroup(fftToleranceWindowParameterGroup10);
            fftToleranceWindowParameterGroup10 = null;

            DisposeParameterGroup(triggerParameterGroup);
            triggerParameterGroup = null;

            DisposeParameterGroup(toneAssessmentParameterGroup);
            toneAssessmentParameterGroup = null;

            DisposeParameterGroup(toneAtCursorParameterGroup);
            toneAtCursorParameterGroup = null;

            DisposeParameterGroup(FFTunitParameterGroup);
            FFTunitParameterGroup = null;

            // The save list is released only by dropping the reference, between the group
            // disposals.
            this.saveParameters = null;

            DisposeParameterGroup(fftYaxisParameterGroup);
            fftYaxisParameterGroup = null;

            DisposeParameterGroup(measurementControlParameterGroup);
            measurementControlParameterGroup = null;

            DisposeParameterGroup(xlViewParameterGroup);
            xlViewParameterGroup = null;
        }

        public override void PostProcessingResumeUpdate(bool save)
        {
            // After the base resume, windscreen and input-type updates are turned back on while
            // transducer parameter updates are suspended. PostProcessingSuspendUpdate sets all
            // three flags the other way.
            base.PostProcessingResumeUpdate(save);

            this.measurementMachine.WindscreenSuspendUpdate = false;
            (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.SuspendInputType = false;
            (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.SuspendTransducerParameters = true;

            // The save flag is passed on unchanged. LoadFromProject calls this method with true.
            this.measurementMachine.SaveOrRestoreSetup(save);
        }

        public override void PostProcessingSuspendUpdate()
        {
            // Mirror of PostProcessingResumeUpdate, without the SaveOrRestoreSetup call.
            base.PostProcessingSuspendUpdate();

            this.measurementMachine.WindscreenSuspendUpdate = true;
            (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.SuspendInputType = true;
            (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.SuspendTransducerParameters = false;
        }

        /// <summary>
        /// Returns string representation of type of transducer corresponding to the channel used
        /// </summary>
        /// <returns></returns>
        internal string GetTypeOfTransducer(TChannels channel)
        {
            string type = "";
            string extension = Model.ChannelName(channel);

            // Live mode asks the model for the channel's current transducer family. Recall mode
            // reads the TransducerFamily system parameter for that channel.
            if (this.measurementsSupported)
            {
                var transducerFamily = model.GetCurrentTransducer(channel).Family;

                switch (transducerFamily)
                {
                    case FamilyEnum.Accelerometer:
                        type = ACCELEROMETER;
                        break;
                    case FamilyEnum.Auxiliary:
                        type = DIRECT;
                        break;
                    case FamilyEnum.Microphone:
                        type = MICROPHONE;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                IParameter param = this.model.SystemParameters["TransducerFamily" + extension];

                if (param.Undefined)
                {
                    // An undefined family is reported as Microphone.
                    return MICROPHONE;
                }

                FamilyEnum transducerFamily = (FamilyEnum)param.Value;

                switch (transducerFamily)
                {
                    case FamilyEnum.Auxiliary:
                        type = DIRECT;
                        break;
                    case FamilyEnum.Accelerometer:
                        type = ACCELEROMETER;
                        break;
                    case FamilyEnum.Microphone:
                        type = MICROPHONE;
                        break;
                }
            }

            return type;
        }


        // load all parameter groups (at least the save parameters groups) 
        // from the specified setup and update the relevant parameters defining the current environment.
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            // Order matters here. Wind-screen parameters are disconnected, the machine is stopped
            // and reinitialized, and only then is LoadingSetup raised and the setup opened. Both
            // the open-failure path and the finally block reconnect the wind-screen parameters.
            IStorageOpenSetup wrapperSetupFile = null;

            if (setupFile == null)
            {
                throw new System.ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // must stop and re-initialize before loading 
            this.measurementMachine.DisconnectWindScreenParameters();

            this.measurementMachine.Stop();

            this.measurementMachine.ReInitialize(suspend);

            // LoadingSetup stays true while the groups are read. It is cleared on an open failure
            // and always in the finally block.
            LoadingSetup = true;

            // The transducer setup is loaded first, and only when suspend is true and measurements
            // are supported. LoadFromProject passes suspend true.
            if (suspend && this.measurementsSupported)
            {
                LoadTransducerSetup(setupFile);
            }

            // try to open wrapper file
            bool openSuccess = false;
            try
            {
                // open setup for reading
                wrapperSetupFile = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                // openSuccess tells the finally block below whether there is an open setup to
                // close.
                openSuccess = true;
            }
            catch (System.Exception exception)
            {
                string errormessage = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errormessage);
                this.measurementMachine.ConnectWindScreenParameters();
                LoadingSetup = false;

                throw new System.InvalidOperationException(errormessage, exception);
            }

            // add all the parameter groups
            // - only the actual group will be loaded
            wrapperSetupFile.AddGroup(this.FFTunitParameterGroup);
            // Unlike SaveSetup, this list has no system save group.
            wrapperSetupFile.AddGroup(this.setupParameterGroup);
            wrapperSetupFile.AddGroup(this.slmParameterGroup);
            wrapperSetupFile.AddGroup(this.inputParameterGroup);
            wrapperSetupFile.AddGroup(this.inputParameterGroupCh2);
            wrapperSetupFile.AddGroup(this.outputParameterGroup);
            wrapperSetupFile.AddGroup(this.statisticsParameterGroup);
            wrapperSetupFile.AddGroup(this.soundRecordingParameterGroup);
            wrapperSetupFile.AddGroup(this.triggerInputSetupParameterGroup);

            wrapperSetupFile.AddGroup(this.fftParameterGroup);
            wrapperSetupFile.AddGroup(this.measurementControlParameterGroup);
            wrapperSetupFile.AddGroup(this.triggerParameterGroup);
            wrapperSetupFile.AddGroup(this.toleranceWindowConfigParameterGroup);
            wrapperSetupFile.AddGroup(this.toleranceWindowSingleValueParameterGroupLAeq);
            wrapperSetupFile.AddGroup(this.toleranceWindowSingleValueParameterGroupLBeq);
            wrapperSetupFile.AddGroup(this.toleranceWindowSingleValueParameterGroupLAF);
            wrapperSetupFile.AddGroup(this.toleranceWindowSingleValueParameterGroupLBF);
            wrapperSetupFile.AddGroup(this.toleranceWindowSingleValueParameterGroupRPM);
            wrapperSetupFile.AddGroup(this.toleranceWindowSingleValueParameterGroupInstRPM);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup1);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup2);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup3);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup4);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup5);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup6);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup7);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup8);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup9);
            wrapperSetupFile.AddGroup(this.fftToleranceWindowParameterGroup10);
            wrapperSetupFile.AddGroup(this.fftYaxisParameterGroup);
            wrapperSetupFile.AddGroup(this.toneAssessmentParameterGroup);
            wrapperSetupFile.AddGroup(this.toneAtCursorParameterGroup);
            wrapperSetupFile.AddGroup(this.xlViewParameterGroup);

            // optionally
            if (loadTransducer == true)
            {
                // The transducer groups for both channels are read only when the caller asks for
                // them.
                wrapperSetupFile.AddGroup(this.model.TransducerParameterGroup);
                wrapperSetupFile.AddGroup(this.model.TransducerParameterGroupCh2);
            }

            // All tolerance checks are switched off before reading. A setup that does not set a
            // check therefore leaves it Off instead of keeping the previous state.
            ResetToleranceSetup();

            try
            {
                // read test setups from setup file
                wrapperSetupFile.ReadFromStorageSetup();
            }
            catch (System.Exception exception)
            {
                string errormessage = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errormessage);

                throw new System.InvalidOperationException(errormessage, exception);
            }
            finally
            {
                // Whether the read succeeds or fails, LoadingSetup is cleared and the setup closed
                // before the post-load steps run.
                LoadingSetup = false;

                if (openSuccess == true)
                {
                    wrapperSetupFile.Close();
                }

                // Environment dependant one time call for the Environment in question after loading the setup
                this.measurementMachine.ConnectWindScreenParameters();

                // needed to update LO and Ni Full Scale levels            
                this.measurementMachine.UpdateFullScale(TChannels.Ch1);
                // The full scale of both channels is updated, whichever channel is in use.
                this.measurementMachine.UpdateFullScale(TChannels.Ch2);

                // call adjust sensitivty fn based on the channesl currently being used
                switch ((ChannelUsed)this.model.SetupParameters["ChannelUsed"].Value)
                {
                    case ChannelUsed.Channel1:
                        // Channel 1 takes its sensitivities from the model's transducer group, and
                        // channel 2 from the system parameters with the Ch2 suffix. Any other
                        // ChannelUsed value skips the adjustment.
                        BasicEnvModel.AdjustSesitivityUnitOutput(this.model.SystemParameters["PhysicalUnit"],
                                                                 this.model.TransducerParameterGroup.Parameters["TransducerNominalSensitivity"],
                                                                 this.model.TransducerParameterGroup.Parameters["CalibrationSensitivity"]);
                        break;
                    case ChannelUsed.Channel2:
                        BasicEnvModel.AdjustSesitivityUnitOutput(this.model.SystemParameters["PhysicalUnit"], 
                                                                 this.model.SystemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
                                                                 this.model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
                        break;
                }
            }
        }

        // load measurement job from template from specified name of template
        public override bool LoadFromTemplate(IPersistentDataTemplate template)
        {
            // The flag covers only the base load. SuspendYaxisUpdate is raised after the base load
            // and cleared near the end.
            isTemplateLoading = true;

            bool ret = base.LoadFromTemplate(template);
            model.OutputParameters["SuspendYaxisUpdate"].SetValue(true);
            isTemplateLoading = false;

            IParameter param = null;

            // check if tone assessment licences available
            if (this.measurementsSupported)
            {
                (this.measurementMachine as MeasurementMachineFFTBase).CheckForToneAssessmentLicense();
            }

            (this.measurementMachine as MeasurementMachineFFTBase).postProcessing.toneAssessmentPerformedOnGraph = 0;

            param = this.model.SetupParameters["ToneAtCursorStatus"];
            if (param != null)
            {
                param.SetValue(ToneAtCursorState.Off);
            }
            model.OutputParameters["IsToneCursorSelected"].SetValue(false);
            model.OutputParameters["SuspendYaxisUpdate"].SetValue(false);

            // SetXAxis is raised here and not cleared in this method.
            model.OutputParameters["SetXAxis"].SetValue(true);

            // Only the live machine type has IsDisplayMsgBox. The cast matches the constructor,
            // which picks MeasurementMachineFFT exactly when measurementsSupported is true.
            if (this.measurementsSupported)
            {
                (this.measurementMachine as MeasurementMachineFFT).IsDisplayMsgBox = true;
            }

            return ret;
        }

        // save the current measurement data at least the save parameters as a recording into the current project
        // if the current project is undefined: create a new one
        // the method return true on success - false if the configuration does not allow store
        public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
        {
            // On every normal return moveAnnotations is true, whichever path is taken.
            moveAnnotations = true;

            // When the machine cannot store, only the setup is rewritten into an existing project.
            // Without a project the method returns false and gives NoFunction feedback, unless the
            // call comes during shutdown.
            if (this.measurementMachine.CantStore)
            {
                if (this.model.CurrentProject != null)
                {
                    SaveSetup(this.model.CurrentProject.StorageFolder, false);
                    model.SaveModelToProject();
                    this.model.SystemParameters["ProjectDirty"].SetValue(false);

                    return true;
                }
                else
                {
                    if (shutdown == false)
                    {
                        this.measurementMachine.GUIFeedBack(FeedBack.NoFunction);
                    }

                    return false;
                }
            }

            ModelPerformance.Start(ModelPerformanceType.ModelSaveModelToProject);

            // cause the measurement machine to exit the measurement running state
            // read out all measurement data and process - storage may still work in the background
            this.measurementMachine.Store();

            // save current measurement data
            IPersistentDataTemplate template = this.model.CurrentTemplate;
            IPersistentDataJob job = this.model.CurrentJob;

            // A current job is required, and an existing current project is refused. On the
            // successful path this method therefore always creates a new project.
            if (job == null)
            {
                throw new System.InvalidOperationException("BasicEnvModel.SaveToProject - no current job");
            }

            if (this.model.CurrentProject != null)
            {
                throw new System.InvalidOperationException(string.Format("BasicEnvModel.SaveToProject - cannot save into existing project: {0}", this.model.CurrentProject.Name));
            }

            IParameter param = null;

            // try to create a new project if there is no project are there is one invalid
            string proposedName = this.model.SystemParameters["ProjectName"].ValueString;
            // Only IOException is caught. It clears CurrentProject, reports DataNotStored, ends
            // the timing and shows the device-removed message. Any other exception propagates.
            try
            {
                // check for existing invalid project
                IPersistentDataProject project = job.GetProject(proposedName);
                // An invalid project with the proposed name is deleted first. A valid one is left
                // for CreateProjectBegin to handle.
                if ((project != null) && (project.IsValid == false))
                {
                    // delete invalid project
                    project.Delete();
                }


                // SaveYAxisParameters stays true while the setup is written and is cleared after
                // storing. AxisVoltage records whether SpectrumDisplay is Voltage.
                this.model.OutputParameters["SaveYAxisParameters"].SetValue(true);
                if ((SpectrumDisplay)(this.model.SetupParameters["SpectrumDisplay"].Value) == SpectrumDisplay.Voltage)
                {
                    param = this.model.SetupParameters["AxisVoltage"];
                    param.SetValue(true);
                }
                else
                {
                    param = this.model.SetupParameters["AxisVoltage"];
                    param.SetValue(false);
                }

                project = job.CreateProjectBegin(proposedName);

                // always overwrite the last task (local environemnt is for projects)
                project.LastTask = null;

                // write template name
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

                // CurrentProject is set before writing. The IOException path sets it back to null.
                this.model.CurrentProject = project;

                IStorageFolder folder = project.StorageFolder;

                // write project file
                SaveSetup(folder, false);

                // write measurement results
                IStorageRecording storageRecording = folder.CreateRecording("Data");
                // The recording writes all save parameters after one application descriptor.
                using (ParameterRecording file = new ParameterRecording(this.model, false, storageRecording, this.saveParameters))
                {
                    // write file data: data descriptors
                    DataDescriptorCollection dataDescriptorCollection = new DataDescriptorCollection();
                    string appText = "Env";
                    // Key=value pairs joined by semicolons: ApplicationDescription,
                    // TemplateTypeName, TemplateTypeVersion, DataFileType from templateModelType,
                    // and a fixed DataFileVersion of 1.
                    string valText = "ApplicationDescription=" + applicationDescription +
                                      ";TemplateTypeName=" + TemplateTypeName +
                                      ";TemplateTypeVersion=" + templateTypeVersion +
                                      ";DataFileType=" + templateModelType.ToString() +
                                      ";DataFileVersion=" + "1";
                    ApplicationDataDescriptor descr = new ApplicationDataDescriptor(DataDescriptorCategory.Other, 0, 0, appText, valText);
                    dataDescriptorCollection.Add(descr);

                    // write file data: parameters
                    file.Write(dataDescriptorCollection);
                }

                // write GPS granularity results as annotation            
                SaveGpsAnnotation(project);

                // and the setup
                model.SaveModelToProject();

                this.model.SystemParameters["ProjectDirty"].SetValue(false); // prevent user from saving twice
                // The machine is told the data is stored before the project is finalized by
                // CreateProjectEnd.
                this.measurementMachine.DataStored();
                currentProjectIsSaved = true;
                model.OutputParameters["SaveYAxisParameters"].SetValue(false);

                // update project information
                project.CreateProjectEnd();
            }
            catch (System.IO.IOException)
            {
                this.model.CurrentProject = null;
                this.measurementMachine.DataNotStored();
                ModelPerformance.End(ModelPerformanceType.ModelSaveModelToProject);
                this.model.ShowMessage(this.model.Localization.GetString("GUI.DeviceRemoved"), PopUpSeverity.Error);
                return false;
            }

            ModelPerformance.End(ModelPerformanceType.ModelSaveModelToProject);
            return true;
        }

        // save the current measurement data at least the save parameters as a template into the specified folder
        // the method return true on success
        public override bool SaveToTemplate(IPersistentDataTemplate template)
        {
            ModelPerformance.Start(ModelPerformanceType.TemplateModelSaveToTemplate);

            // Templates are saved with saveTemplate true, so SaveSetup leaves out the transducer
            // groups. No Data recording is written.
            if (template == null)
            {
                throw new System.InvalidOperationException("BasicEnvModel.SaveToTemplate - no template specified");
            }

            // write template specific data
            IStorageFolder folder = template.StorageFolder;

            // write template settings to wrapper setup
            IParameter param = null;

            // AxisVoltage and SaveYAxisParameters are handled as in SaveToProject, and the flag is
            // cleared once SaveSetup returns.
            this.model.OutputParameters["SaveYAxisParameters"].SetValue(true);
            if ((SpectrumDisplay)(this.model.SetupParameters["SpectrumDisplay"].Value) == SpectrumDisplay.Voltage)
            {
                param = this.model.SetupParameters["AxisVoltage"];
                param.SetValue(true);
            }
            else
            {
                param = this.model.SetupParameters["AxisVoltage"];
                param.SetValue(false);
            }

            SaveSetup(folder, true);
            model.OutputParameters["SaveYAxisParameters"].SetValue(false);

            ModelPerformance.End(ModelPerformanceType.TemplateModelSaveToTemplate);

            return true;
        }

        // commands to be supported by the environment
        public override void Stop()
        {
            base.Stop();
        }

        // provide the environment specific setup parameter groups as a XML ordered sequence of 
        // group elements
        public override string SetupParameterGroups()
        {
            // Delegates to the static overload with the model's instrument type.
            return SetupParameterGroups(this.model.InstrumentType);
        }

        // provide the environment specific full setup view as an XML ordered sequence of 
        // node elements
        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(this.model.InstrumentType);
        }

        /// <summary>
        /// Returns one of two fixed XML group lists. The instrument type tested here gets a
        /// two-channel input group with ChannelUsed, per-channel headlines, -Ch2 entries and a
        /// second peak recording level. Every other type gets a single-channel list.
        /// </summary>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // The group names here are the ones the node XML in SetupParameterNodes refers to,
                // so renaming a group needs the same change there.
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
                    <Name>_INTERNAL_ Frequency Setup Full</Name>
                    <Parameter>Span</Parameter>                    
                    <Parameter>Lines</Parameter>
                    <Parameter>CentreFrequency</Parameter>
                    <Parameter>RecordLength</Parameter>
                    <Parameter>PostWeighting</Parameter>
                    <Parameter>FrequencyCorrection</Parameter>
                    <Parameter>PreWeighting</Parameter>
                    </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Tolerance Windows Setup Full</Name> 
                    <Parameter>ToleranceFor</Parameter>
                    <Parameter>ToleranceWindowNumber</Parameter>
                    <Parameter>ToleranceCheck</Parameter>     
                    <Parameter>ToleranceValue</Parameter>      
                    <Parameter>ToleranceWindowUpperLimit</Parameter>
                    <Parameter>ToleranceWindowLowerLimit</Parameter>
                    <Parameter>ToleranceFreqRangeUpperLimit</Parameter>
                    <Parameter>ToleranceFreqRangeLowerLimit</Parameter>
                    <Parameter>ToleranceCaption</Parameter>
                </ParameterGroup>
               <ParameterGroup>
                    <Name>_INTERNAL_ Units Setup Full</Name>
                    <Parameter>Scaling</Parameter>
                    <Parameter>SpectrumDisplay</Parameter>
                    <Parameter>PhysicalUnit</Parameter>
                    <Parameter>YaxisDisplay</Parameter>
                    <Parameter>Unit</Parameter>
                   </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ OutputSockets Full</Name>
                    <Parameter>AuxOutput</Parameter>
                    <Parameter>AuxOutputGainInput</Parameter>                    
                   </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>                 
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
                    <Name>_INTERNAL_ Measurement Control Full</Name>
                    <Parameter>MeasurementMode</Parameter>
                    <Parameter>AveragingType</Parameter>
                    <Parameter>NumberOfAverageSpectra</Parameter>
                    <Parameter>SignalType</Parameter>
                    <Parameter>WindowType</Parameter>
                    <Parameter>NumberOfTriggers</Parameter>
                    <Parameter>NumberOfSpectraPerTrigger</Parameter>
                    <Parameter>AveragingTime</Parameter>
                    <Parameter>TotalAveragingTime</Parameter>
                    <Parameter>AutoSaveMeasurement</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Trigger Input Full</Name>
                    <Parameter>TriggerType</Parameter>
                    <Parameter>Delay</Parameter>
                    <Parameter>HoldOffTime</Parameter>  
                    <Parameter>Level</Parameter>
                    <Parameter>Tacho</Parameter>  
                    <Parameter>GearRatio</Parameter>    
                    <Parameter>ExternalLevel</Parameter>               
                    <Parameter>Hysterisis</Parameter>
                    <Parameter>Slope</Parameter>
                    <Parameter>PullUp</Parameter>
                </ParameterGroup>      
                <ParameterGroup>
                    <Name>_INTERNAL_ Tone Assessment</Name>
                    <Parameter>ToneAssessmentStatus</Parameter>
                    <Parameter>ToneStandard</Parameter>
                    <Parameter>ToneSeekCriterion</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Tone At Cursor</Name>
                    <Parameter>Gain</Parameter>
                 </ParameterGroup>      
                 <ParameterGroup>
                    <Name>_INTERNAL_ Frequency Weightings Full</Name>
                    <Parameter>BroadBandFreqWeight</Parameter>
                    <Parameter>PeakFreqWeight</Parameter>
                </ParameterGroup>   
             </groups>";
            }
            else
            {
                // Single-channel variant: no headlines, no ChannelUsed or -Ch2 entries, and
                // ExtendedLowFrequency and TriggerInputType come after the wind-screen entries.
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
                    <Name>_INTERNAL_ Frequency Setup Full</Name>
                    <Parameter>Span</Parameter>                    
                    <Parameter>Lines</Parameter>
                    <Parameter>CentreFrequency</Parameter>
                    <Parameter>RecordLength</Parameter>
                    <Parameter>PostWeighting</Parameter>
                    <Parameter>FrequencyCorrection</Parameter>
                    <Parameter>PreWeighting</Parameter>
                    </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Tolerance Windows Setup Full</Name>
                    <Parameter>ToleranceFor</Parameter>
                    <Parameter>ToleranceWindowNumber</Parameter>
                    <Parameter>ToleranceCheck</Parameter> 
                    <Parameter>ToleranceValue</Parameter>           
                    <Parameter>ToleranceWindowUpperLimit</Parameter>
                    <Parameter>ToleranceWindowLowerLimit</Parameter>
                    <Parameter>ToleranceFreqRangeUpperLimit</Parameter>
                    <Parameter>ToleranceFreqRangeLowerLimit</Parameter>
                    <Parameter>ToleranceCaption</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Units Setup Full</Name>
                    <Parameter>Scaling</Parameter>
                    <Parameter>SpectrumDisplay</Parameter>
                    <Parameter>PhysicalUnit</Parameter>
                    <Parameter>YaxisDisplay</Parameter>
                    <Parameter>Unit</Parameter>
                   </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ OutputSockets Full</Name>
                    <Parameter>AuxOutput</Parameter>
                    <Parameter>AuxOutputGainInput</Parameter>                    
                   </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ SoundRecording Full</Name>
                    <Parameter>SoundRecordingMode</Parameter>
                    <Parameter>SoundSampleFrequency</Parameter>                 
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
                    <Name>_INTERNAL_ Measurement Control Full</Name>
                    <Parameter>MeasurementMode</Parameter>
                    <Parameter>AveragingType</Parameter>
                    <Parameter>NumberOfAverageSpectra</Parameter>
                    <Parameter>SignalType</Parameter>
                    <Parameter>WindowType</Parameter>
                    <Parameter>NumberOfTriggers</Parameter>
                    <Parameter>NumberOfSpectraPerTrigger</Parameter>
                    <Parameter>AveragingTime</Parameter>
                    <Parameter>TotalAveragingTime</Parameter>
                    <Parameter>AutoSaveMeasurement</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Trigger Input Full</Name>
                    <Parameter>TriggerType</Parameter>
                    <Parameter>Delay</Parameter>
                    <Parameter>HoldOffTime</Parameter>  
                    <Parameter>Level</Parameter>
                    <Parameter>Tacho</Parameter>  
                    <Parameter>GearRatio</Parameter>    
                    <Parameter>ExternalLevel</Parameter>               
                    <Parameter>Hysterisis</Parameter>
                    <Parameter>Slope</Parameter>
                    <Parameter>PullUp</Parameter>
                </ParameterGroup>      
                <ParameterGroup>
                    <Name>_INTERNAL_ Tone Assessment</Name>
                    <Parameter>ToneAssessmentStatus</Parameter>
                    <Parameter>ToneStandard</Parameter>
                    <Parameter>ToneSeekCriterion</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                    <Name>_INTERNAL_ Tone At Cursor</Name>
                    <Parameter>Gain</Parameter>
                 </ParameterGroup>      
                 <ParameterGroup>
                    <Name>_INTERNAL_ Frequency Weightings Full</Name>
                    <Parameter>BroadBandFreqWeight</Parameter>
                    <Parameter>PeakFreqWeight</Parameter>
                </ParameterGroup>   
             </groups>";
            }
        }



        /// <summary>
        /// Both views list the same nodes in the same order and differ only in the LocalHelp key.
        /// </summary>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            if (instrumentType == InstrumentTypes.Type2270)
            {
                return @"<View>
                <LocalName>GUI.FFTAnalyzer.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node> 
                <Node>
                    <LocalName>GUI.SoundLevelmeter.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node> 
                <Node>
                    <LocalName>GUI.FFTAnalyzer.FrequencySettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Setup Full</ParameterGroup>
                </Node>  
                <Node>
                    <LocalName>GUI.FFTAnalyzer.MeasurementControlSettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.TriggerSettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Trigger Input Full</ParameterGroup>
                </Node>  
                <Node>
                    <LocalName>GUI.FFTAnalyzer.ToleranceWindow</LocalName>
                    <ParameterGroup>_INTERNAL_ Tolerance Windows Setup Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.UnitSettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Units Setup Full</ParameterGroup>
                </Node>
                 <Node>
                    <LocalName>GUI.FrequencyAnalyzer.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>    
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>  
                <Node>
                    <LocalName>GUI.FFTAnalyzer.ToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ Tone Assessment</ParameterGroup>
                 </Node>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.ToneAtCursor</LocalName>
                    <ParameterGroup>_INTERNAL_ Tone At Cursor</ParameterGroup>
                 </Node>
             
                <LocalHelp>Help2270.FFTSetupView</LocalHelp>
            </View>";
            }
            else
            {
                return @"<View>
                <LocalName>GUI.FFTAnalyzer.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node> 
                <Node>
                    <LocalName>GUI.SoundLevelmeter.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node> 
                <Node>
                    <LocalName>GUI.FFTAnalyzer.FrequencySettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Setup Full</ParameterGroup>
                </Node>  
                <Node>
                    <LocalName>GUI.FFTAnalyzer.MeasurementControlSettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.TriggerSettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Trigger Input Full</ParameterGroup>
                </Node>  
                <Node>
                    <LocalName>GUI.FFTAnalyzer.ToleranceWindow</LocalName>
                    <ParameterGroup>_INTERNAL_ Tolerance Windows Setup Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.UnitSettings</LocalName>
                    <ParameterGroup>_INTERNAL_ Units Setup Full</ParameterGroup>
                </Node>
                 <Node>
                    <LocalName>GUI.FrequencyAnalyzer.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>    
                <Node>
                    <LocalName>GUI.SoundLevelmeter.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>  
                <Node>
                    <LocalName>GUI.FFTAnalyzer.ToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ Tone Assessment</ParameterGroup>
                 </Node>
                <Node>
                    <LocalName>GUI.FFTAnalyzer.ToneAtCursor</LocalName>
                    <ParameterGroup>_INTERNAL_ Tone At Cursor</ParameterGroup>
                 </Node>
             
                <LocalHelp>Help.FFTSetupView</LocalHelp>
            </View>";
            }
        }

        public override string UsingFrontend
        {
            get
            {
                // Names the frontend this environment uses.
                return "FrontendFFT";
            }
        }

        /// <summary>
        /// Builds a new one-element array on each call, holding the environment's base license
        /// identifier.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            string[] result = null;

            result = new string[1];
            result[0] = "BZ7230";
            return result;
        }

        // return required license (null or empty array: no license required)
        public override string[] RequiredLicense
        {
            get
            {
                string[] result = null;
                result = DefaultRequiredLicense(this.model.InstrumentType);

                // Sound recording adds its license only when the mode parameter exists and is not
                // Off. Tone assessment does the same below, so both licenses can be added.
                if ((soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null) &&
                     ((SoundRecordingMode)(soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value)) != SoundRecordingMode.Off)
                {
                    result = AddSoundRecording(result);
                }


                if ((toneAssessmentParameterGroup.Parameters["ToneAssessmentStatus"] != null) &&
                    ((ToneAssessmentState)toneAssessmentParameterGroup.Parameters["ToneAssessmentStatus"].Value) != ToneAssessmentState.Off)
                {
                    result = AddToneAssessment(result);
                }

                return result;
            }
        }

        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // Forwards to the static LoadSetup with the model's localization and instrument type.
            ILocalizationManager localMan = this.model.Localization;
            LoadSetup(localMan, this.model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ArrayList parameterGroups;
            // Drops the group list returned by the full overload.
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out parameterGroups);
        }

        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out ArrayList parameterGroups)
        {
            // Builds temporary parameter groups, connects them to the given collections, reads the
            // setup into them and then removes their auto-localization. This version touches no
            // measurement machine and no instance fields.
            IStorageOpenSetup wrapperSetupFile = null;

            if (setupFile == null)
            {
                throw new System.ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            // try to open wrapper file
            bool openSuccess = false;
            try
            {
                // open setup for reading
                wrapperSetupFile = (IStorageOpenSetup)setupFile.Open(FileAccess.Read);
                openSuccess = true;
            }
            catch (System.Exception exception)
            {
                string errormessage = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errormessage);
                throw new System.InvalidOperationException(errormessage, exception);
            }

            // The system save and transducer groups connect to systemParameters, and the rest
            // connect to setupParameters.
            SystemSaveParameterGroup systemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
            systemSaveParameterGroup.ConnectTo(systemParameters);

            SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo(setupParameters);

            SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm, false);
            slmParameterGroup.ConnectTo(setupParameters);

            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(setupParameters);

            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(setupParameters);

            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);

            StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo(setupParameters);

            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);

            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);

            SoundRecordingSetupParameterGroup soundRecordingSetupParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingSetupParameterGroup.ConnectTo(setupParameters);

            TriggerInputSetupParameterGroup triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);

            UnitParameterGroup FFTunitParameterGroup = new UnitParameterGroup(lm);
            FFTunitParameterGroup.ConnectTo(setupParameters);

            // Frequency weighting support is always passed as false here.
            FFTParameterGroup fftParameterGroup = new FFTParameterGroup(lm, false, false);
            fftParameterGroup.ConnectTo(setupParameters);

            ToleranceWindowConfigParameterGroup toleranceWindowConfigParameterGroup = new ToleranceWindowConfigParameterGroup(lm);
            toleranceWindowConfigParameterGroup.ConnectTo(setupParameters);

            ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLAeq = new ToleranceWindowSingleValueParameterGroup(lm, "LAeq");
            toleranceWindowSingleValueParameterGroupLAeq.ConnectTo(setupParameters);

            ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLBeq = new ToleranceWindowSingleValueParameterGroup(lm, "LBeq");
            toleranceWindowSingleValueParameterGroupLBeq.ConnectTo(setupParameters);

            ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLAF = new ToleranceWindowSingleValueParameterGroup(lm, "LAF");
            toleranceWindowSingleValueParameterGroupLAF.ConnectTo(setupParameters);

            ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupLBF = new ToleranceWindowSingleValueParameterGroup(lm, "LBF");
            toleranceWindowSingleValueParameterGroupLBF.ConnectTo(setupParameters);

            ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupRPM = new ToleranceWindowSingleValueParameterGroup(lm, "RPM");
            toleranceWindowSingleValueParameterGroupRPM.ConnectTo(setupParameters);

            ToleranceWindowSingleValueParameterGroup toleranceWindowSingleValueParameterGroupInstRPM = new ToleranceWindowSingleValueParameterGroup(lm, "InstRPM");
            toleranceWindowSingleValueParameterGroupInstRPM.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup1 = new FFTToleranceWindowParameterGroup(lm, 1);
            fftToleranceWindowParameterGroup1.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup2 = new FFTToleranceWindowParameterGroup(lm, 2);
            fftToleranceWindowParameterGroup2.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup3 = new FFTToleranceWindowParameterGroup(lm, 3);
            fftToleranceWindowParameterGroup3.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup4 = new FFTToleranceWindowParameterGroup(lm, 4);
            fftToleranceWindowParameterGroup4.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup5 = new FFTToleranceWindowParameterGroup(lm, 5);
            fftToleranceWindowParameterGroup5.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup6 = new FFTToleranceWindowParameterGroup(lm, 6);
            fftToleranceWindowParameterGroup6.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup7 = new FFTToleranceWindowParameterGroup(lm, 7);
            fftToleranceWindowParameterGroup7.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup8 = new FFTToleranceWindowParameterGroup(lm, 8);
            fftToleranceWindowParameterGroup8.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup9 = new FFTToleranceWindowParameterGroup(lm, 9);
            fftToleranceWindowParameterGroup9.ConnectTo(setupParameters);

            FFTToleranceWindowParameterGroup fftToleranceWindowParameterGroup10 = new FFTToleranceWindowParameterGroup(lm, MAX_TOL_WINDOWS);
            fftToleranceWindowParameterGroup10.ConnectTo(setupParameters);

            MeasurementControlParameterGroup measurementControlParameterGroup = new MeasurementControlParameterGroup(lm);
            measurementControlParameterGroup.ConnectTo(setupParameters);

            TriggerParameterGroup triggerParameterGroup = new TriggerParameterGroup(lm);
            triggerParameterGroup.ConnectTo(setupParameters);

            FFTYAxisParameterGroup fftYaxisParameterGroup = new FFTYAxisParameterGroup(lm);
            fftYaxisParameterGroup.ConnectTo(setupParameters);

            ToneAssessmentParameterGroup toneAssessmentParameterGroup = new ToneAssessmentParameterGroup(lm);
            toneAssessmentParameterGroup.ConnectTo(setupParameters);

            // xl view group
            XLViewParameterGroup xlViewParameterGroup = new XLViewParameterGroup(lm);
            xlViewParameterGroup.ConnectTo(setupParameters);

            wrapperSetupFile.AddGroup(systemSaveParameterGroup);
            wrapperSetupFile.AddGroup(setupParameterGroup);
            wrapperSetupFile.AddGroup(slmParameterGroup);
            wrapperSetupFile.AddGroup(inputParameterGroup);
            wrapperSetupFile.AddGroup(inputParameterGroupCh2);
            wrapperSetupFile.AddGroup(outputParameterGroup);
            wrapperSetupFile.AddGroup(statisticsParameterGroup);
            wrapperSetupFile.AddGroup(transducerParameterGroup);
            wrapperSetupFile.AddGroup(transducerParameterGroupCh2);
            wrapperSetupFile.AddGroup(soundRecordingSetupParameterGroup);
            wrapperSetupFile.AddGroup(triggerInputSetupParameterGroup);
            wrapperSetupFile.AddGroup(FFTunitParameterGroup);
            wrapperSetupFile.AddGroup(fftParameterGroup);
            wrapperSetupFile.AddGroup(toleranceWindowConfigParameterGroup);
            wrapperSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLAeq);
            wrapperSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLBeq);
            wrapperSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLAF);
            wrapperSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupLBF);
            wrapperSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupRPM);
            wrapperSetupFile.AddGroup(toleranceWindowSingleValueParameterGroupInstRPM);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup1);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup2);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup3);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup4);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup5);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup6);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup7);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup8);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup9);
            wrapperSetupFile.AddGroup(fftToleranceWindowParameterGroup10);
            wrapperSetupFile.AddGroup(measurementControlParameterGroup);
            wrapperSetupFile.AddGroup(triggerParameterGroup);
            wrapperSetupFile.AddGroup(fftYaxisParameterGroup);
            wrapperSetupFile.AddGroup(toneAssessmentParameterGroup);
            wrapperSetupFile.AddGroup(xlViewParameterGroup);

            // The out list is the wrapper's group collection, taken after all groups have been
            // added.
            parameterGroups = wrapperSetupFile.Groups;

            try
            {
                // read test setups from setup file
                wrapperSetupFile.ReadFromStorageSetup();
            }
            catch (System.Exception exception)
            {
                string errormessage = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(errormessage);

                throw new System.InvalidOperationException(errormessage, exception);
            }
            finally
            {
                if (openSuccess == true)
                {
                    wrapperSetupFile.Close();
                }

                // This runs in finally, so the sensitivity adjustment also happens before a read
                // failure is rethrown.
                if (ControlGUnit.UseGAsAcceleration)
                {
                    BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
                                                          systemParameters["TransducerNominalSensitivity"],
                                                          systemParameters["CalibrationSensitivity"]);

                    BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
                                                          systemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
                                                          systemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
                }
            }

            // Auto-localization is removed only after a successful read, because a failed read has
            // already thrown.
            systemSaveParameterGroup.RemoveAutoLocalization();
            setupParameterGroup.RemoveAutoLocalization();
            slmParameterGroup.RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            statisticsParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            soundRecordingSetupParameterGroup.RemoveAutoLocalization();
            triggerInputSetupParameterGroup.RemoveAutoLocalization();
            FFTunitParameterGroup.RemoveAutoLocalization();
            fftParameterGroup.RemoveAutoLocalization();
            measurementControlParameterGroup.RemoveAutoLocalization();
            triggerParameterGroup.RemoveAutoLocalization();
            toleranceWindowSingleValueParameterGroupLAeq.RemoveAutoLocalization();
            toleranceWindowSingleValueParameterGroupLBeq.RemoveAutoLocalization();
            toleranceWindowSingleValueParameterGroupLAF.RemoveAutoLocalization();
            toleranceWindowSingleValueParameterGroupLBF.RemoveAutoLocalization();
            toleranceWindowSingleValueParameterGroupRPM.RemoveAutoLocalization();
            toleranceWindowSingleValueParameterGroupInstRPM.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup1.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup2.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup3.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup4.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup5.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup6.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup7.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup8.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup9.RemoveAutoLocalization();
            fftToleranceWindowParameterGroup10.RemoveAutoLocalization();
            fftYaxisParameterGroup.RemoveAutoLocalization();
            toneAssessmentParameterGroup.RemoveAutoLocalization();
            xlViewParameterGroup.RemoveAutoLocalization();
        }

        // internal helper methods

        // setup the environment specific parameters in their dependency
        protected override void RegisterTemplateType()
        {
            // The template type is the assembly-qualified type name, with name FFT and version
            // 1.0. applicationDescription appends the version the model reports for the base
            // license identifier.
            templateType = TemplateModelTemplateType;
            templateTypeName = TemplateModelTemplateTypeName;
            templateTypeVersion = TemplateModelTemplateTypeVersion;
            applicationDescription = "BZ7230 Version " + model.VersionInformation["BZ7230"];
        }

        private void ResetToleranceSetup()
        {
            // Switches off every tolerance check: six single-value checks, ten window checks and
            // the shared one. It then sets the momentary exceedance result to None. The instance
            // LoadSetup calls this just before reading a setup.
            this.toleranceWindowSingleValueParameterGroupLAeq.Parameters["ToleranceCheckLAeq"].SetValue(ToleranceCheck.Off);
            this.toleranceWindowSingleValueParameterGroupLBeq.Parameters["ToleranceCheckLBeq"].SetValue(ToleranceCheck.Off);
            this.toleranceWindowSingleValueParameterGroupLAF.Parameters["ToleranceCheckLAF"].SetValue(ToleranceCheck.Off);
            this.toleranceWindowSingleValueParameterGroupLBF.Parameters["ToleranceCheckLBF"].SetValue(ToleranceCheck.Off);
            this.toleranceWindowSingleValueParameterGroupRPM.Parameters["ToleranceCheckRPM"].SetValue(ToleranceCheck.Off);
            this.toleranceWindowSingleValueParameterGroupInstRPM.Parameters["ToleranceCheckInstRPM"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup1.Parameters["ToleranceCheck1"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup2.Parameters["ToleranceCheck2"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup3.Parameters["ToleranceCheck3"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup4.Parameters["ToleranceCheck4"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup5.Parameters["ToleranceCheck5"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup6.Parameters["ToleranceCheck6"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup7.Parameters["ToleranceCheck7"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup8.Parameters["ToleranceCheck8"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup9.Parameters["ToleranceCheck9"].SetValue(ToleranceCheck.Off);
            this.fftToleranceWindowParameterGroup10.Parameters["ToleranceCheck10"].SetValue(ToleranceCheck.Off);
            this.toleranceWindowConfigParameterGroup.Parameters["ToleranceCheck"].SetValue(ToleranceCheck.Off);

            this.model.OutputParameters["Momentory_Exceedence"].SetValue(ToleranceResult.None);
        }

        public override bool CommandAllowed(string cmdName)
        {
            // Save is refused, with Store feedback, only when all three conditions hold: triggered
            // mode, machine not in Stored state and auto save Off. For example, triggered mode
            // with a Running machine and auto save Off returns false, while the Stored state
            // allows Save.
            if (cmdName == "Save" &&
                ((MeasMode)(this.model.SetupParameters["MeasurementMode"].Value) == MeasMode.Triggered) &&
                ((MeasurementStateMachine.States)(this.model.OutputParameters["MeasurementMachine"].Value) != MeasurementStateMachine.States.Stored) &&
                ((AutoSaveMeasurement)(this.model.SetupParameters["AutoSaveMeasurement"].Value) == AutoSaveMeasurement.Off))
            {
                this.measurementMachine.GUIFeedBack(FeedBack.Store);

                return false;
            }

            return true;
        }

        #endregion

        #region max property get methods

        internal static string TemplateModelTemplateType
        {
            get
            {
                // The assembly-qualified form is the full type name, a comma and space, then the
                // assembly's full name.
                System.Type type = typeof(FFTModel);
                return type.FullName + ", " + type.Assembly.FullName;
            }
        }

        internal static string TemplateModelTemplateTypeName
        {
            get
            {
                return "FFT";
            }
        }

        internal static string TemplateModelTemplateTypeVersion
        {
            get
            {
                return "1.0";
            }
        }

        #endregion
    }
}
