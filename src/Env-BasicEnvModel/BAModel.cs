/* ******************************************************************
 * DESCRIPTION: BAModel contains all logic for all but the measurement part of BA.
 * The main class is BAModel. BAModel inherit BasicEnvModel.
 * ******************************************************************/

using System;
using System.Configuration;
using System.Collections.Generic;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Template model for building acoustics. It connects the parameter groups to the shared setup
    /// collection and creates the output parameters that are saved and shown. It then picks a
    /// measurement machine and runs the save, reuse, load and template flows for the functions L1,
    /// L2, B2 and T2. Many methods cast measurementMachine to MeasurementMachineBA to reach its
    /// building acoustics operations, so those paths expect that machine type.
    /// </summary>
    public class BAModel : BasicEnvModel, IBasicEnvTemplateModel
    {
        #region ParallelData and Status
        /// <summary>
        /// Backup of band results taken by BackupDataParallel: one array per band, so one for Leq
        /// and two (T20, T30) for T2. MergeDataSerial overwrites its serial indexes and writes it
        /// back. It must therefore be filled for the same function and channel before
        /// MergeDataSerial runs.
        /// </summary>
        private short[][] ParallelData;
        /// <summary>
        /// Regression backup for T2 only, one array per band holding six values per spectrum index;
        /// MergeDataSerial addresses it as k * 6 + j.
        /// </summary>
        private short[][] ParallelRegression;
        /// <summary>
        /// Backup of the T2 decay buffer; MergeDataSerial reads slot 1 as the offset of the first
        /// block and slot 6 as the block length, and copies blocks inside it.
        /// </summary>
        private short[] ParallelReverberationDecay;
        /// <summary>
        /// Status words backed up alongside ParallelData, with the same band-by-index shape; merged
        /// and written back together with the data.
        /// </summary>
        private int[][] ParallelStatus;
        #endregion
        #region Internal variables
        /// <summary>
        /// When false, SetSaveVariables resolves relationSave from the current function project;
        /// ResetSaveVariables sets it back to false before every save.
        /// </summary>
        protected bool twoChannels;
        /// <summary>
        /// Function name as text, set by SetSaveVariables from the selected function and used by
        /// SaveRelation to find the function in the current project; null after ResetSaveVariables.
        /// </summary>
        protected string functionName;
        /// <summary>
        /// Name of the relation a save writes to; when the selector holds "SxRy" it is the
        /// measurement name recorded on that relation instead.
        /// </summary>
        protected string relationNameSave;
        protected string relationNameSave2;
        /// <summary>
        /// Existing relation named relationNameSave, or null when none exists yet, in which case
        /// SaveRelation begins a new one and ends it after writing.
        /// </summary>
        protected PRIROLOR.BasicEnv.Application.IPersistentDataRelation relationSave;
        protected PRIROLOR.BasicEnv.Application.IPersistentDataRelation relationSave2;
        /// <summary>
        /// Set only when the user answers Yes in SaveToProject; it makes SaveRelation read the
        /// pending recording before writing, and merge it for serial measurements.
        /// </summary>
        protected bool overwrite;
        /// <summary>
        /// True when the level or reverb measurement mode is Serial; SetSaveVariables never sets it
        /// for B2. It selects the replace-bands question and the backup/merge path in SaveRelation.
        /// </summary>
        protected bool serialMeas;
        /// <summary>
        /// Raised by PersistentData_Changed on a LastTaskChanged project event and consumed once,
        /// after the setup is saved, by MoveToProjectFolder or SaveToProject.
        /// </summary>
        protected bool doSaveMetadata;

        #endregion
        #region ParameterGroups
        /// <summary>
        /// Building acoustics setup group, connected to the setup collection in the constructor and
        /// both written by SaveSetup and read by the instance LoadSetup.
        /// </summary>
        protected BuildingAcousticsSetupParameterGroup buildingAcousticsSetupParameterGroup;
        /// <summary>
        /// Connected like the others but never added to a setup file, so its values are neither
        /// saved nor restored with a project or template.
        /// </summary>
        protected PRIROLOR.BasicEnv.Application.BuildingAcousticsSetupNoSaveParameterGroup buildingAcousticsSetupNoSaveParameterGroup;
        /// <summary>
        /// Generator group built with a false flag; its parameters carry the "BAL" suffix that the
        /// generator and traffic-noise checks look up by name.
        /// </summary>
        protected PRIROLOR.BasicEnv.Application.GeneratorSetupParameterGroup generatorSetupParameterGroupBAL;
        #endregion
        /// <summary>
        /// Post-processing helper created after the measurement machine; FunctionSaveParameters
        /// uses it to apply the 6 dB rule to L1 status words.
        /// </summary>
        protected BAPostProcessing baPostProcessing;
        /// <summary>
        /// Room average parameters per function, filled by CreateNoSaveParameters and handed out by
        /// FunctionRoomAverageParameters and the matching properties.
        /// </summary>
        protected IParameterCollection roomParametersL1;
        protected IParameterCollection roomParametersL2;
        protected IParameterCollection roomParametersB2;
        protected IParameterCollection roomParametersT2;
        /// <summary>
        /// Leq-specific save parameters; FunctionSaveParameters adds them for L1, L2 and B2.
        /// </summary>
        protected IParameterCollection saveParametersLeq;
        /// <summary>
        /// Reverberation save parameters (decay, per-name values, status and regression);
        /// FunctionSaveParameters adds them only for T2.
        /// </summary>
        protected IParameterCollection saveParametersRT;
        /// <summary>
        /// Transducer, calibration and shadow level parameters that FunctionSaveParameters adds for
        /// every function.
        /// </summary>
        protected IParameterCollection extraSaveParameters;
        /// <summary>
        /// Union of the four save collections, used by LoadFromProject and LoadFromTemplate to mark
        /// every saved value undefined before loading.
        /// </summary>
        protected IParameterCollection saveParametersAll;
        /// <summary>
        /// Reduction spectrum, status and rating parameters collected by CreateNoSaveParameters.
        /// </summary>
        protected IParameterCollection reductionParameters;
        /// <summary>
        /// Array-valued parameters gathered from both CreateSaveParameters and
        /// CreateNoSaveParameters, because the constructor passes the same collection to each.
        /// </summary>
        protected IParameterCollection updateAxisDescriptorParameters;
        /// <summary>
        /// True between DisableSelectionParametersValidation and
        /// EnableSelectionParametersValidation; LoadFromProject and LoadFromTemplate test it to
        /// decide whether validation must be turned back on.
        /// </summary>
        internal bool ignoreSelectionValueChanges;
        #region Constructor

        /// <summary>
        /// Builds the model in a fixed order. Groups and parameter collections are created first,
        /// because the machine, the event hooks and the commands all look parameters up by name.
        /// The machine is chosen before baPostProcessing, which needs it, and Initialize runs
        /// before the commands are added.
        /// </summary>
        public BAModel(ITemplateModelSupport model, bool measurementsSupported) : this(model, BasicEnvTemplateModel.BuildingAcoustics, measurementsSupported)
        {
            // Localization manager handed to every parameter group constructed below.
            ILocalizationManager lm = model.Localization;

            //INITIALIZE PARAMETERGROUPS
            //----------------------------
            //BasicEnv PG LEVEL RANGE _INTERNAL_ Setup Full
            this.setupParameterGroup = new SetupParameterGroup(lm, TimeSpan.FromSeconds(1), TimeSpan.FromHours(1));
            // Every group connects to the one model.SetupParameters collection, so the setup
            // lookups by name elsewhere in this class all go through that shared collection.
            this.setupParameterGroup.ConnectTo(model.SetupParameters);
            //BasicEnv PG _INTERNAL_ SLMSetup Full
            this.slmParameterGroup = new SLMParameterGroup(lm, true);
            // SLM group; unlike the groups below it is connected but not written by SaveSetup.
            this.slmParameterGroup.ConnectTo(model.SetupParameters);
            //BasicEnv PG _INTERNAL_ Input Full
            this.inputParameterGroup = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch1);
            // Channel 1 and channel 2 input groups are separate instances; both are saved and
            // loaded.
            this.inputParameterGroup.ConnectTo(model.SetupParameters);
            //BasicEnv PG _INTERNAL_ Input Ch2 Full
            this.inputParameterGroupCh2 = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch2);
            this.inputParameterGroupCh2.ConnectTo(model.SetupParameters);
            //BasicEnv PG _INTERNAL_ Output Full
            this.outputParameterGroup = new OutputParameterGroup(lm, true);
            this.outputParameterGroup.ConnectTo(model.SetupParameters);
            //BasicEnv PG SoundRecording _INTERNAL_ Full
            this.soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, true, model.InstrumentType);
            this.soundRecordingParameterGroup.ConnectTo(model.SetupParameters);
            //BasicEnv PG SoundRecordingTrigger _INTERNAL_ Full
            this.triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            // Trigger input group; connected here but not listed in SaveSetup or the instance
            // LoadSetup.
            this.triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);

            //BA PG BuildingAcoustics Setup _INTERNAL_ Full
            this.buildingAcousticsSetupParameterGroup = new PRIROLOR.BasicEnv.Application.BuildingAcousticsSetupParameterGroup(model.Localization, false);
            this.buildingAcousticsSetupParameterGroup.ConnectTo(model.SetupParameters);
            //BA PG BuildingAcoustics Setup NoSave _INTERNAL_ Full
            this.buildingAcousticsSetupNoSaveParameterGroup = new PRIROLOR.BasicEnv.Application.BuildingAcousticsSetupNoSaveParameterGroup(model.Localization);
            this.buildingAcousticsSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);
            // Two generator groups exist: this one with the false flag and the one in the base
            // field; SaveSetup and LoadSetup handle both.
            this.generatorSetupParameterGroupBAL = new PRIROLOR.BasicEnv.Application.GeneratorSetupParameterGroup(model.Localization, false);
            this.generatorSetupParameterGroupBAL.ConnectTo(model.SetupParameters);
            this.generatorSetupParameterGroup = new PRIROLOR.BasicEnv.Application.GeneratorSetupParameterGroup(model.Localization);
            this.generatorSetupParameterGroup.ConnectTo(model.SetupParameters);

            //FILL PARAMETERCOLLECTIONS
            //------------------------------
            //add parameters to the saveParameters collection
            IParameterCollection outputParameters = model.OutputParameters;//just to shorten code
            // The five collections must exist before CreateSaveParameters, which fills them in one
            // pass and also registers each parameter in outputParameters.
            this.saveParameters = new ParameterCollection();
            this.saveParametersLeq = new ParameterCollection();
            this.saveParametersRT = new ParameterCollection();
            this.extraSaveParameters = new ParameterCollection();
            this.updateAxisDescriptorParameters = new ParameterCollection();
            // Passes updateAxisDescriptorParameters so array-valued save parameters are collected
            // there.
            CreateSaveParameters(model, this.saveParameters, outputParameters, this.saveParametersLeq, this.saveParametersRT, this.extraSaveParameters, this.updateAxisDescriptorParameters);

            //create saveParametersAll
            this.saveParametersAll = new ParameterCollection();
            // saveParametersAll is built after the four source collections are filled, in the
            // order band, Leq, RT, extra; it holds the same parameter objects, and later additions
            // to the sources do not reach it.
            foreach (IParameter parameter in this.saveParameters)
            {
                this.saveParametersAll.Add(parameter);
            }

            foreach (IParameter parameter in this.saveParametersLeq)
            {
                this.saveParametersAll.Add(parameter);
            }
            foreach (IParameter parameter in this.saveParametersRT)
            {
                this.saveParametersAll.Add(parameter);
            }
            foreach (IParameter parameter in this.extraSaveParameters)
            {
                this.saveParametersAll.Add(parameter);
            }


            //add parameters to the noSaveParameters collections
            this.noSaveParameters = new ParameterCollection();
            //lists to roomaverage parameters
            this.roomParametersL1 = new ParameterCollection();
            // One room collection per function; CreateNoSaveParameters fills them and
            // FunctionRoomAverageParameters reads them.
            this.roomParametersL2 = new ParameterCollection();
            this.roomParametersB2 = new ParameterCollection();
            this.roomParametersT2 = new ParameterCollection();
            this.reductionParameters = new ParameterCollection();
            // Also fills noSaveParameters and creates FullScaleLevel for both channels in
            // outputParameters, which the AfterChange hooks below need to exist.
            CreateNoSaveParameters(model, this.noSaveParameters, outputParameters, this.roomParametersL1, this.roomParametersL2, this.roomParametersB2, this.roomParametersT2, this.reductionParameters, this.updateAxisDescriptorParameters);

            //MEASUREMENT MACHINE
            if (measurementsSupported)
            {
                // With measurements supported a MeasurementMachineBA is created; otherwise
                // NoMeasurementMachineBA. Both receive this model and the output parameters.
                this.measurementMachine = new MeasurementMachineBA(model, this, outputParameters);
            }
            else
            {
                // Methods that cast measurementMachine to MeasurementMachineBA expect the machine
                // created in the other branch.
                this.measurementMachine = new NoMeasurementMachineBA(model, this, outputParameters);
            }

            //INITIALIZE EVENT HANDLERS
            //-------------------------------
            outputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            // The same handler serves both channels; FullScaleLevelAfterChangeHandler tells them
            // apart from the sender's name.
            outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            // Two setup parameters whose changes pass LockSetupParametersBeforeChangeHandler;
            // Dispose walks this same array to remove the hooks.
            lockParamNames = new string[2];
            lockParamNames[0] = "BAStandard";
            lockParamNames[1] = "BATask";

            // The loop runs once per entry in lockParamNames.
            for (short i = 0; i < lockParamNames.Length; i++)
            {
                // BeforeChange lets the handler act before the new standard or task value is
                // applied.
                model.SetupParameters[lockParamNames[i]].BeforeChange += new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
            }

            // Needs measurementMachine, so it must follow the machine selection above.
            baPostProcessing = new BAPostProcessing(model, measurementMachine);
            //INITIALIZE

            measurementMachine.Initialize();

            //Hook up to PersistentDataChanging for updating relation selector etc.
            model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

            //initialize the commands
            model.Commands.Add(new BackEraseCommand(model, measurementMachine));
            // Every command receives the same machine instance, so they all act on one measurement
            // state.
            model.Commands.Add(new StartCommand(model, measurementMachine));
            model.Commands.Add(new StopCommand(model, measurementMachine));
            model.Commands.Add(new ContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
            model.Commands.Add(new PauseCommand(model, measurementMachine));
            model.Commands.Add(new ResetCommand(model, measurementMachine));
            model.Commands.Add(new EventCommand(model, measurementMachine));
            model.Commands.Add(new NextRelationCommand(model, measurementMachine));
            model.Commands.Add(new PreviousRelationCommand(model, measurementMachine));
            model.Commands.Add(new NextFrequencyCommand(model, measurementMachine));
            model.Commands.Add(new PreviousFrequencyCommand(model, measurementMachine));
            model.Commands.Add(new AddSourceCommand(model, measurementMachine));
            model.Commands.Add(new AddReceiverCommand(model, measurementMachine));
            model.Commands.Add(new NoiseGenerator(model, measurementMachine));
            model.Commands.Add(new ResetBACommand(model, measurementMachine));
            // Added last, once the machine has been initialized.
            model.Commands.Add(new AdjustFrequencyDomainCommand(model, measurementMachine));
        }

        /// <summary>
        /// Only chains to the base with the template kind; all parameter and machine wiring is done
        /// in the public constructor after this runs.
        /// </summary>
        internal BAModel(ITemplateModelSupport model, BasicEnvTemplateModel basicEnvTemplateModel, bool measurementsSupported)
            : base(model, basicEnvTemplateModel, measurementsSupported)
        {
        }
        #endregion // Constructor

        #region Public methods
        /// <summary>
        /// Replaces the named setup in storageFolder with a new one built from the connected
        /// groups. Any failure is rethrown as InvalidOperationException carrying the file path, and
        /// the open setup is always closed.
        /// </summary>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            IStorageSetup setupFile = null;
            IStorageOpenSetup openSetupFile = null;
            try
            {
                // An existing setup of the same name is deleted first, so the written file holds
                // only the groups added below.
                setupFile = storageFolder.GetSetup(SetupName);

                if (setupFile != null)
                {
                    setupFile.Delete(false);
                }

                setupFile = storageFolder.CreateSetup(SetupName);
                // Groups may only be added between CreateBegin and CreateEnd; WriteToStorageSetup
                // follows CreateEnd to put the result on storage.
                openSetupFile = setupFile.CreateBegin();

                //add the groups
                openSetupFile.AddGroup(this.model.SystemSaveParameterGroup);
                openSetupFile.AddGroup(this.setupParameterGroup);
                openSetupFile.AddGroup(this.inputParameterGroup);
                openSetupFile.AddGroup(this.inputParameterGroupCh2);
                openSetupFile.AddGroup(this.outputParameterGroup);
                // Templates leave out the transducer groups; SaveToTemplate passes true, while
                // project saves pass false and keep them.
                if (!saveTemplate)
                {
                    openSetupFile.AddGroup(this.model.TransducerParameterGroup);
                    openSetupFile.AddGroup(this.model.TransducerParameterGroupCh2);
                }

                // The no-save building acoustics group, the SLM group and the trigger group are
                // not added, so they are left out of the file.
                openSetupFile.AddGroup(this.soundRecordingParameterGroup);

                openSetupFile.AddGroup(this.buildingAcousticsSetupParameterGroup);
                openSetupFile.AddGroup(this.generatorSetupParameterGroup);
                // Both generator groups are written, matching the two that the instance LoadSetup
                // reads.
                openSetupFile.AddGroup(this.generatorSetupParameterGroupBAL);

                //commit and write to disk
                openSetupFile.CreateEnd();
                openSetupFile.WriteToStorageSetup();
            }
            catch (Exception ex)
            {
                // Uses the full path when the setup object exists, otherwise only SetupName; the
                // caught exception is kept as the inner exception.
                string exceptionText = String.Format("Could not write set-up to file: {0}", setupFile != null ? setupFile.FullPath : SetupName);
                DebugPrint.Trace(exceptionText);
                throw new System.InvalidOperationException(exceptionText, ex);
            }
            finally
            {
                // Runs on success and failure alike, so an open setup is never left open.
                if (openSetupFile != null)
                    openSetupFile.Close();
                openSetupFile = null;
                setupFile = null;
            }

        }

        /// <summary>
        /// Releases the machine, event hooks, temporary projects and post-processing once, then
        /// always calls the base. A second call does nothing, because of the disposed flag check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {

                if (disposing)
                {
                    // The machine is disposed only when it implements IDisposable, and the field
                    // is cleared in both cases, so ConfirmChange's null checks see it gone.
                    IDisposable dlock = this.measurementMachine as IDisposable;
                    if (dlock != null)
                    {
                        dlock.Dispose();
                        dlock = null;
                    }
                    this.measurementMachine = null;

                    //Remove event handlers
                    this.model.OutputParameters["FullScaleLevel"].AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
                    this.model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
                    //Unhook from PersistentDataChanging
                    model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
                    // Unhooks the same BeforeChange handlers the constructor added for each name
                    // in lockParamNames.
                    if (this.lockParamNames != null)
                    {
                        for (short i = 0; i < this.lockParamNames.Length; i++)
                        {
                            this.model.SetupParameters[lockParamNames[i]].BeforeChange -= new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
                        }
                    }

                    // Temporary projects are removed when the model is disposed.
                    model.DeleteTemporaryProjects();

                    // Post-processing is disposed after the machine and the hooks have been
                    // released.
                    if (this.baPostProcessing != null)
                    {
                        this.baPostProcessing.Dispose();
                        this.baPostProcessing = null;
                    }
                }
                // Called only on the first Dispose, inside the disposed check.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Disposes and nulls the four template-specific groups created in the constructor; the
        /// no-save group is included even though it is never saved.
        /// </summary>
        protected override void DisposeTemplateSpecificParameterGroups()
        {
            DisposeParameterGroup(this.buildingAcousticsSetupParameterGroup);
            this.buildingAcousticsSetupParameterGroup = null;
            DisposeParameterGroup(this.buildingAcousticsSetupNoSaveParameterGroup);
            this.buildingAcousticsSetupNoSaveParameterGroup = null;
            DisposeParameterGroup(this.generatorSetupParameterGroupBAL);
            this.generatorSetupParameterGroupBAL = null;
            DisposeParameterGroup(this.generatorSetupParameterGroup);
            this.generatorSetupParameterGroup = null;

        }

        /// <summary>
        /// Clears one function of a project and recreates it empty. When it holds data, the user is
        /// asked first and a No keeps it untouched. Returns true only when the function was
        /// replaced.
        /// </summary>
        public bool DeleteFunction(IPersistentDataFunctionProject project, BACalculation.SuppFunc function, bool hasData)
        {
            // No project means nothing to delete, and the caller stops.
            if (project == null)
                return false;
            string functionName = function.ToString();

            if (hasData)
            {
                // The question is only asked when the caller says the function has data; otherwise
                // deletion goes ahead silently.
                string overwriteQuestion = this.model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
                PopUpAnswer answer = this.model.QueryUser(overwriteQuestion, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
                if (answer == PopUpAnswer.No)
                    return false;
            }

            // The function is deleted and then added again by AddNewFunction, leaving an empty
            // function of the same kind ready for copied data.
            project.Functions[functionName].Delete();

            project.AddNewFunction(function);

            return true;
        }

        /// <summary>
        /// True as soon as any relation of the function reports data; the function must exist in
        /// the project, because the lookup is not checked for null.
        /// </summary>
        private bool HasData(IPersistentDataFunctionProject project, BACalculation.SuppFunc function)
        {
            for (int i = 0; i < project.Functions[function.ToString()].Relations.Count; i++)
            {
                if (project.Functions[function.ToString()].Relations[i].HasData)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Check if Generator settings in BZ7222 mismatch with settings in current project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns>true if mismatch</returns>
        private bool GeneratorSettingMisMatch(IPersistentDataFunctionProject project)
        {
            // BASetupCompatibleGeneratorSetting returns true when any BAL generator setting
            // differs. A true result here therefore means a mismatch: the user is shown an OK-only
            // warning and the reuse stops.
            if (this.BASetupCompatibleGeneratorSetting(project))
            {
                string questionGeneratorSettings = this.model.Localization.GetString("GUI.Warning.GeneratorSettingsDiffers");
                this.model.QueryUser(questionGeneratorSettings, PopUpButtons.Ok, PopUpSeverity.Warning);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if number of source mismatch in BZ7222 mismatch with settings in current project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns>true if mismatch. </returns>
        private bool NoOfSrcMisMatch(IPersistentDataFunctionProject project)
        {
            // BASetupCompatibleNoOfSrc returns true when the source counts differ, so true means a
            // mismatch; the warning has only an OK button.
            if (this.BASetupCompatibleNoOfSrc(project))
            {
                string questionNoOfSources = this.model.Localization.GetString("GUI.Warning.NoOfSourcesDiffers");
                this.model.QueryUser(questionNoOfSources, PopUpButtons.Ok, PopUpSeverity.Warning);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if bandwidth mismatch in BZ7222 mismatch with settings in current project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns>true if mismatch. </returns>
        private bool BwMisMatch(IPersistentDataFunctionProject project)
        {
            // BASetupCompatibleBW reports only the first difference, checking bandwidth, then
            // lower, then higher frequency. At most one warning is shown, and true is returned for
            // any difference.
            bool retVal = false;
            BAModel.BASetupCompatibility ret = this.BASetupCompatibleBW(project);
            switch (ret)
            {
                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.Compatible:
                    retVal = false;
                    break;

                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.HigherFrequencyDiffers:
                    string questionHigherFrequencyDiffers = this.model.Localization.GetString("GUI.Warning.HigherFreqDiffers");
                    this.model.QueryUser(questionHigherFrequencyDiffers, PopUpButtons.Ok, PopUpSeverity.Warning);
                    retVal = true;
                    break;
                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.LowerFrequencyDiffers:
                    string questionLowerFrequencyDiffers = this.model.Localization.GetString("GUI.Warning.LowerFreqDiffers");
                    this.model.QueryUser(questionLowerFrequencyDiffers, PopUpButtons.Ok, PopUpSeverity.Warning);
                    retVal = true;
                    break;
                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.CpbBandwidthDiffers:
                    string questionCpbBandwidthDiffers = this.model.Localization.GetString("GUI.Warning.CpbBandwidthDiffers");
                    this.model.QueryUser(questionCpbBandwidthDiffers, PopUpButtons.Ok, PopUpSeverity.Warning);
                    retVal = true;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// The Planned result, where the current setup is unplanned and the source setup planned,
        /// shows the "planned, expected unplanned" text; Unplanned shows the reverse. Compatible
        /// returns false without a message.
        /// </summary>
        private bool PlannedMisMatch(IPersistentDataFunctionProject project, BACalculation.SuppFunc function)
        {
            bool retVal = false;
            BAModel.BASetupCompatibility ret = this.BASetupCompatiblePlanned(project, project.Functions[function.ToString()]);
            switch (ret)
            {
                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.Compatible:
                    retVal = false;
                    break;
                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.Planned:
                    string questionPlanned = this.model.Localization.GetString("GUI.Warning.IsPlannedExpectedUnplanned");
                    this.model.QueryUser(questionPlanned, PopUpButtons.Ok, PopUpSeverity.Warning);
                    retVal = true;
                    break;
                case PRIROLOR.BasicEnv.Application.BasicEnv.BAModel.BASetupCompatibility.Unplanned:
                    string questionUnPlanned = this.model.Localization.GetString("GUI.Warning.IsUnplannedExpectedPlanned");
                    this.model.QueryUser(questionUnPlanned, PopUpButtons.Ok, PopUpSeverity.Warning);
                    retVal = true;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Reads only the current LevelPlannedMeas; the project and function arguments are not
        /// used. A value of 1 gives true and any other value false.
        /// </summary>
        private bool Planned(IPersistentDataFunctionProject project, BACalculation.SuppFunc function)
        {
            if (1 == this.model.SetupParameters["LevelPlannedMeas"].ValueInt32)
                return true;
            return false;
        }

        /// <summary>
        /// Reuses one function from another project's data in the current or temporary project.
        /// Each compatibility check may show a message and stop with false. On success the current
        /// function is replaced by a copy, and the machine's setup is adjusted from the source
        /// project's setup.
        /// </summary>
        public override bool Reuse(IPersistentDataProject sourceProject, object functionObject)
        {

            // The Save change must be confirmed first; if declined, nothing has been touched.
            bool confirmed = this.measurementMachine.ConfirmChange(ConfirmedChange.Save);

            if (!confirmed)
            {
                return false;
            }

            // functionObject is one of the function objects listed by the menu form of
            // ReusePossible; its name decides the case below.
            IPersistentDataFunction selectedFunction = (IPersistentDataFunction)functionObject;
            string name = selectedFunction.Name.ToString();
            // Names other than L1, L2, B2, T2 and L1andL2 give NoOfFuncs, which ends in the
            // default case.
            BACalculation.SuppFunc buildingAcousticsFunction = ParseFunction(name);
            ParameterCollection setupParameters = new ParameterCollection();
            ParameterCollection setupParametersFirstInGroup = new ParameterCollection();
            // The destination is the current project when one exists, otherwise the temporary
            // project.
            IPersistentDataFunctionProject currentProject = this.model.CurrentProject == null ? this.model.TemporaryProject as IPersistentDataFunctionProject : this.model.CurrentProject as IPersistentDataFunctionProject;
            IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)sourceProject;

            // If the current function has been saved we have to delete the last measurement
            bool dataStored = false;
            ((MeasurementMachineBA)this.measurementMachine).SavedDataInProject(out dataStored);
            // When the current function's data is already saved, the temporary relation must be
            // found and deleted; if that fails, the reuse stops.
            if (dataStored && !((MeasurementMachineBA)this.measurementMachine).FindAndDeleteTemporaryRelation(true))
                return false;

            // Data flags are taken before any deletion, so the DeleteFunction prompt and the
            // compatibility branch reflect the state before reuse.
            bool dataAvailableL1 = this.HasData(currentProject, BACalculation.SuppFunc.L1);
            bool dataAvailableL2 = this.HasData(currentProject, BACalculation.SuppFunc.L2);
            bool dataAvailableB2 = this.HasData(currentProject, BACalculation.SuppFunc.B2);
            bool dataAvailableT2 = this.HasData(currentProject, BACalculation.SuppFunc.T2);
            string bwErrorText;

            switch (buildingAcousticsFunction)
            {
                // Replacing L1 runs the strictest checks when L2 holds data, because levels from
                // both rooms are combined.
                case BACalculation.SuppFunc.L1:
                    //test if measurement setting are the same as the selected project
                    LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);

                    //If there is data in another function test for compatibility
                    if (dataAvailableL2 || dataAvailableB2 || dataAvailableT2)
                    {
                        // When any other function has data, the frequency settings must match the
                        // source project.
                        if (this.BwMisMatch(project))
                            return false;

                        // With L2 data, the planned mode must match, the number of sources must
                        // match when planned, and the level generator settings must match.
                        if (dataAvailableL2)
                        {
                            if (this.PlannedMisMatch(project, buildingAcousticsFunction))
                                return false;
                            if ((this.Planned(project, buildingAcousticsFunction)) && this.NoOfSrcMisMatch(project))
                                return false;
                            if (this.GeneratorSettingMisMatch(project))
                                return false;

                            // The user may refuse to overwrite existing L1 data here, which stops
                            // the reuse.
                            if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableL1))
                                return false;

                            ((MeasurementMachineBA)this.measurementMachine).SetParametersForL1AndDataInL2(setupParametersFirstInGroup);
                        }
                        else
                        {
                            if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableL1))
                                return false;
                            ((MeasurementMachineBA)this.measurementMachine).SetParametersForL1AndDataInB2OrT2(setupParametersFirstInGroup);
                        }
                        // The copy follows the deletion, so copied relations land in the freshly
                        // recreated function.
                        CopyFunctionData(project, currentProject, name);
                    }
                    else
                    {
                        // With no data elsewhere, only the source's frequency range and bandwidth
                        // are checked against the current standard and task.
                        if (!((MeasurementMachineBA)this.measurementMachine).CheckFrequencyRangeAndBandwidth((BACalculation.SuppStd)this.model.SetupParameters["BAStandard"].Value, (BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value, setupParametersFirstInGroup))
                        {
                            bwErrorText = this.model.Localization.GetString("GUI.Warning.NotInAccordance");
                            this.model.QueryUser(bwErrorText, PopUpButtons.Ok, PopUpSeverity.Warning);
                            return false;
                        }
                        if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableL1))
                            return false;
                        ((MeasurementMachineBA)this.measurementMachine).SetParametersForL1AndNoDataInOtherFunctions(setupParametersFirstInGroup);
                        this.CopyFunctionData(project, currentProject, name);
                        // Only in this branch is the temporary project moved into the job folder
                        // after the copy.
                        this.MoveToProjectFolder();
                    }
                    return true;

                //========================B2
                case BACalculation.SuppFunc.B2:
                    //test if measurement setting are the same as the selected project
                    LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);

                    //If there is data in another function test for compatibility
                    if (dataAvailableL1 || dataAvailableL2 || dataAvailableT2)
                    {
                        // B2 checks only the frequency settings against the source when any other
                        // function has data.
                        if (this.BwMisMatch(project))
                            return false;
                        if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableB2))
                            return false;
                        ((MeasurementMachineBA)this.measurementMachine).SetParametersForB2AndDataInL1orL2orT2(setupParametersFirstInGroup);
                        this.CopyFunctionData(project, currentProject, name);
                    }
                    else
                    {
                        if (!((MeasurementMachineBA)this.measurementMachine).CheckFrequencyRangeAndBandwidth((BACalculation.SuppStd)this.model.SetupParameters["BAStandard"].Value, (BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value, setupParametersFirstInGroup))
                        {
                            bwErrorText = this.model.Localization.GetString("GUI.Warning.NotInAccordance");
                            this.model.QueryUser(bwErrorText, PopUpButtons.Ok, PopUpSeverity.Warning);
                            return false;
                        }
                        if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableB2))
                            return false;
                        ((MeasurementMachineBA)this.measurementMachine).SetParametersForB2AndNoDataInOtherFunctions(setupParametersFirstInGroup);
                        this.CopyFunctionData(project, currentProject, name);
                        this.MoveToProjectFolder();
                    }
                    return true;

                //========================T2
                case BACalculation.SuppFunc.T2:
                    //test if measurement setting are the same as the selected project
                    LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);

                    //If there is data in another function test for compatibility
                    if (dataAvailableL1 || dataAvailableL2 || dataAvailableB2)
                    {
                        // T2 follows the same pattern as B2.
                        if (this.BwMisMatch(project))
                            return false;
                        if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableT2))
                            return false;
                        ((MeasurementMachineBA)this.measurementMachine).SetParametersForT2AndDataInL1orL2orB2(setupParametersFirstInGroup);
                        this.CopyFunctionData(project, currentProject, name);
                    }
                    else
                    {
                        if (!((MeasurementMachineBA)this.measurementMachine).CheckFrequencyRangeAndBandwidth((BACalculation.SuppStd)this.model.SetupParameters["BAStandard"].Value, (BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value, setupParametersFirstInGroup))
                        {
                            bwErrorText = this.model.Localization.GetString("GUI.Warning.NotInAccordance");
                            this.model.QueryUser(bwErrorText, PopUpButtons.Ok, PopUpSeverity.Warning);
                            return false;
                        }
                        if (!DeleteFunction(currentProject, buildingAcousticsFunction, dataAvailableT2))
                            return false;
                        ((MeasurementMachineBA)this.measurementMachine).SetParametersForT2AndNoDataInOtherFunctions(setupParametersFirstInGroup);
                        this.CopyFunctionData(project, currentProject, name);
                        this.MoveToProjectFolder();
                    }
                    return true;

                // L2, L1andL2 and NoOfFuncs fall here; the menu form of ReusePossible never lists
                // an L2 entry.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Copies one function's relations from srcProject to dstProject. Validation of that
        /// function's relation selector is off during the copy and turned back on afterwards.
        /// </summary>
        private void CopyFunctionData(IPersistentDataFunctionProject srcProject, IPersistentDataFunctionProject dstProject,
            string functionName)
        {
            IParameter functionSelector = this.model.SetupParameters["RelationSelector" + functionName];
            functionSelector.Validating = false;

            srcProject.Functions[functionName].CopyTo(dstProject);

            functionSelector.Validating = true;
        }

        /// <summary>
        /// Returns true when either the source setup or the current setup measures L1 and L2
        /// separately. Otherwise the destination folder name must contain ".DUALCHBA.".
        /// ReusePossible uses a true result to hide the L1 entry.
        /// </summary>
        private bool TrafficNoiseOrSimmultaneous(IPersistentDataFunctionProject sourceProject, IPersistentDataProject destinationProject)
        {
            // Each call reads the source project's setup from storage into fresh collections.
            ParameterCollection setupParameters = new ParameterCollection();
            ParameterCollection setupParametersFirstInGroup = new ParameterCollection();
            BasicEnvModel.LoadSetup(this.model.Localization, sourceProject.StorageFolder, setupParameters,
                setupParametersFirstInGroup);

            // Test for Simultaneous measurements
            if (((SimmultaneousSeparate)setupParametersFirstInGroup["MeasL1andL2"].Value
                 == SimmultaneousSeparate.Separately) ||
                ((SimmultaneousSeparate)this.model.SetupParameters["MeasL1andL2"].Value
                 == SimmultaneousSeparate.Separately))
                return true;

            // Here we know that we have simmultaneous measurements so destination template must be DUALCHBA
            if (destinationProject.StorageFolder.Name.ToUpper().IndexOf(".DUALCHBA.") < 0)
                return false;

            // Test for trafic noise
            string srcBal = "BAL";
            // Suffix of the level generator parameters, as in "GeneratorTypeBAL".
            string dstBal = "BAL";
            if ((sourceProject.StorageFolder.Name.ToUpper().IndexOf(".DUALCHBA.") >= 0) &&
                ((BACalculation.SuppTask)setupParametersFirstInGroup["BATask"].Value == BACalculation.SuppTask.Facade) &&
                ((GeneratorType)setupParametersFirstInGroup["GeneratorType" + srcBal].Value == GeneratorType.Off) &&
                ((SimmultaneousSeparate)setupParametersFirstInGroup["MeasL1andL2"].Value == SimmultaneousSeparate.Separately))
            {
                return true;
            }
            if ((destinationProject.StorageFolder.Name.ToUpper().IndexOf(".DUALCHBA.") >= 0) &&
                ((BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value == BACalculation.SuppTask.Facade) &&
                ((GeneratorType)this.model.SetupParameters["GeneratorType" + dstBal].Value == GeneratorType.Off) &&
                ((SimmultaneousSeparate)this.model.SetupParameters["MeasL1andL2"].Value == SimmultaneousSeparate.Separately))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lists the functions of another project that can be copied into the current one. It
        /// returns false with null arrays when a project is missing, both are the same project, or
        /// either folder name lacks ".BA." or ".DUALCHBA.".
        /// </summary>
        public override bool ReusePossible(IPersistentDataProject project, out object[] functions, out string[] menuItems)
        {
            bool retVal = false;
            int menuIndex = 0;
            // Room for four entries: at most three function entries (L1, B2, T2), or the single
            // no-data entry.
            object[] menuContents = new object[4];
            string[] menuTexts = new string[4];
            ILocalizationManager lm = this.model.Localization;
            IPersistentDataFunctionProject sourceProject = project as IPersistentDataFunctionProject;
            // The destination is the current project, or the temporary project when none is open.
            IPersistentDataProject destinationProject = this.model.CurrentProject == null ? this.model.TemporaryProject as IPersistentDataFunctionProject : this.model.CurrentProject as IPersistentDataFunctionProject;

            // If null
            if ((sourceProject == null) || (destinationProject == null))
            {
                functions = null;
                menuItems = null;
                return false;
            }

            // If the same project
            if (sourceProject.Path.ToString() == destinationProject.Path.ToString())
            {
                // Identical paths mean reusing a project into itself, which is refused.
                functions = null;
                menuItems = null;
                return false;
            }

            // If not the same template
            string srcName = sourceProject.StorageFolder.Name.ToUpper();
            // Folder names are upper-cased, so the template markers match regardless of case.
            string destName = destinationProject.StorageFolder.Name.ToUpper();
            // Both source and destination must belong to one of the two building acoustics
            // templates.
            if ((srcName.IndexOf(".BA.") >= 0) || (srcName.IndexOf(".DUALCHBA.") >= 0))
            {
                if ((destName.IndexOf(".BA.") >= 0) || (destName.IndexOf(".DUALCHBA.") >= 0))
                    retVal = true;
                else
                {
                    functions = null;
                    menuItems = null;
                    return false;
                }
            }
            else
            {
                functions = null;
                menuItems = null;
                return false;
            }

            bool dataAvailableL1 = false;
            bool dataAvailableB2 = false;
            bool dataAvailableT2 = false;
            // When true, the L1 entry is left out of the menu.
            bool simmLongTermTrafficNoiseMeasurements = this.TrafficNoiseOrSimmultaneous(sourceProject, destinationProject);

            // Test L1 for data
            if (!simmLongTermTrafficNoiseMeasurements)
            {
                // L1 is also not offered when the current task is Facade.
                if ((BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value != BACalculation.SuppTask.Facade)
                {
                    if (sourceProject.Functions[BACalculation.SuppFunc.L1.ToString()] != null)
                    {
                        // The first relation with data adds one L1 entry and stops the scan, so
                        // each function appears at most once.
                        for (int i = 0; i < sourceProject.Functions[BACalculation.SuppFunc.L1.ToString()].Relations.Count; i++)
                        {
                            if (sourceProject.Functions[BACalculation.SuppFunc.L1.ToString()].Relations[i].HasData)
                            {
                                dataAvailableL1 = true;
                                menuTexts[menuIndex] = lm.GetString("GUI.DropDownList.copyL1");
                                menuContents[menuIndex] = sourceProject.Functions[BACalculation.SuppFunc.L1.ToString()];
                                menuIndex++;
                                break;
                            }
                        }
                    }
                }
            }

            // Test B2 for data
            if (sourceProject.Functions[BACalculation.SuppFunc.B2.ToString()] != null)
            {
                for (int i = 0; i < sourceProject.Functions[BACalculation.SuppFunc.B2.ToString()].Relations.Count; i++)
                {
                    if (sourceProject.Functions[BACalculation.SuppFunc.B2.ToString()].Relations[i].HasData)
                    {
                        dataAvailableB2 = true;
                        menuTexts[menuIndex] = lm.GetString("GUI.DropDownList.copyB2");
                        menuContents[menuIndex] = sourceProject.Functions[BACalculation.SuppFunc.B2.ToString()];
                        menuIndex++;
                        break;
                    }
                }
            }

            // Test T2 for data
            if (sourceProject.Functions[BACalculation.SuppFunc.T2.ToString()] != null)
            {
                for (int i = 0; i < sourceProject.Functions[BACalculation.SuppFunc.T2.ToString()].Relations.Count; i++)
                {
                    if (sourceProject.Functions[BACalculation.SuppFunc.T2.ToString()].Relations[i].HasData)
                    {
                        dataAvailableT2 = true;
                        menuTexts[menuIndex] = lm.GetString("GUI.DropDownList.copyT2");
                        menuContents[menuIndex] = sourceProject.Functions[BACalculation.SuppFunc.T2.ToString()];
                        menuIndex++;
                        break;
                    }
                }
            }

            // With no data at all, one informational entry with a null function object is
            // returned, and retVal is still true.
            if ((!dataAvailableL1) && (!dataAvailableB2) && (!dataAvailableT2))
            {
                menuTexts[menuIndex] = lm.GetString("GUI.DropDownList.noBaData");
                menuContents[menuIndex] = null;
                menuIndex++;
            }

            // The output arrays are trimmed to the entries actually filled.
            functions = new object[menuIndex];
            menuItems = new string[menuIndex];
            for (int i = 0; i < menuIndex; i++)
            {
                functions[i] = menuContents[i];
                menuItems[i] = menuTexts[i];
            }


            return retVal;
        }

        /// <summary>
        /// Same project and template checks as the menu form, without scanning for data.
        /// </summary>
        public override bool ReusePossible(IPersistentDataProject project)
        {
            bool retVal = false;
            ILocalizationManager lm = this.model.Localization;

            IPersistentDataFunctionProject sourceProject = project as IPersistentDataFunctionProject;
            IPersistentDataProject destinationProject = this.model.CurrentProject == null ? this.model.TemporaryProject as IPersistentDataFunctionProject : this.model.CurrentProject as IPersistentDataFunctionProject;

            // If null
            if ((sourceProject == null) || (destinationProject == null))
            {
                return false;
            }

            // If the same project
            if (sourceProject.Path.ToString() == destinationProject.Path.ToString())
            {
                return false;
            }

            // If not the same template
            string srcName = sourceProject.StorageFolder.Name.ToUpper();
            string destName = destinationProject.StorageFolder.Name.ToUpper();
            if ((srcName.IndexOf(".BA.") >= 0) || (srcName.IndexOf(".DUALCHBA.") >= 0))
            {
                if ((destName.IndexOf(".BA.") >= 0) || (destName.IndexOf(".DUALCHBA.") >= 0))
                    retVal = true;
                else
                    return false;
            }
            else
            {
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// Loads a saved project into the model. All saved values are first undefined, then the
        /// project's setup file is read when present, and the relation data is hooked up. Returns
        /// whether a setup file was loaded.
        /// </summary>
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            // A null project is rejected with ArgumentNullException before anything is changed.
            if (project == null)
                throw new ArgumentNullException("project",
                    "BasicEnvModel.LoadFromProject - a project must be specified");

            IPersistentDataFunctionProject functionProject = null;

            try
            {
                functionProject = project as IPersistentDataFunctionProject;
            }
            catch (Exception)
            {
                DebugPrint.Trace("LoadFromProject (BA): Not an IPersistentDataFunctionProject");
                throw new ArgumentException("LoadFromProject (BA): Not an IPersistentDataFunctionProject");
            }

            // Paired with ModelPerformance.End near the end.
            ModelPerformance.Start(ModelPerformanceType.TemplateModelLoadFromProject);
            // WorkingProject is set first, because the parameterless
            // UpdateRelationSelectorValueDomain and the relation loading read the project from
            // this parameter.
            this.model.SetupParameters["WorkingProject"].Value = functionProject;
            bool loadSetup = false;

            #region Undefine all parameters before copying
            // Passed as false to each UndefineRelationParametersLeq call below.
            var isSimultaneousLeqLoadPossible = false;
            ((MeasurementMachineBA)this.measurementMachine).RemoveSoundRecordingAnnotations();
            // Every saved value becomes undefined, so nothing from the previous project remains
            // where the new project has no value.
            foreach (IParameter parameter in this.saveParametersAll)
            {
                parameter.Undefined = true;
            }

            ((MeasurementMachineBA)this.measurementMachine).UndefineRelationAndRoomParameters();

            // Reset relation and room
            ((MeasurementMachineBA)this.measurementMachine).UndefineRelationParametersLeq(BACalculation.SuppFunc.B2, isSimultaneousLeqLoadPossible);
            ((MeasurementMachineBA)this.measurementMachine).UndefineRoomParametersLeq(BACalculation.SuppFunc.B2);

            // Reset relation and room
            ((MeasurementMachineBA)this.measurementMachine).UndefineRelationParametersLeq(BACalculation.SuppFunc.L1, isSimultaneousLeqLoadPossible);
            ((MeasurementMachineBA)this.measurementMachine).UndefineRoomParametersLeq(BACalculation.SuppFunc.L1);

            // Reset relation and room
            ((MeasurementMachineBA)this.measurementMachine).UndefineRelationParametersLeq(BACalculation.SuppFunc.L2, isSimultaneousLeqLoadPossible);
            ((MeasurementMachineBA)this.measurementMachine).UndefineRoomParametersLeq(BACalculation.SuppFunc.L2);
            #endregion

            // Test for setup file
            IStorageFolder storageFolder = functionProject.StorageFolder;
            // The setup file is optional; without it loadSetup stays false and only the relation
            // data is loaded.
            IStorageSetup setupFile = storageFolder.GetSetup(SetupName);
            if (setupFile != null)
            {
                // The instance LoadSetup disables selection validation while reading, which sets
                // ignoreSelectionValueChanges, so the next step turns validation back on with this
                // project's relations.
                this.LoadSetup(setupFile, true, loadTransducer);

                // Enable validation for Selection parameters
                if (this.ignoreSelectionValueChanges)
                    this.EnableSelectionParametersValidation(functionProject);

                setupFile = null;
                // Only a found setup file makes the method return true.
                loadSetup = true;
            }


            // Hook up data to measurement machine and indicators
            ((MeasurementMachineBA)this.measurementMachine).LoadRelationParametersAllLeq();

            // ConfirmChange reads this flag for the Save change.
            this.currentProjectIsSaved = true;
            ModelPerformance.End(ModelPerformanceType.TemplateModelLoadFromProject);

            // Marks reverberation data as available after a project load; LoadFromTemplate sets
            // the same parameter to false.
            this.model.SetupParameters["RTDataAvailable"].ValueBoolean = true;
            this.model.OutputParameters["MomentaryOverload"].ValueBoolean = false;
            // True only when a setup file was read.
            return loadSetup;
        }

        /// <summary>
        /// Writes the parameters belonging to one function into a recording, with no name
        /// extension.
        /// </summary>
        public void WriteRecording(BACalculation.SuppFunc function, IStorageRecording recording)
        {
            IParameterCollection parameterCollection = new ParameterCollection();
            // Picks the function's parameters; for L1 this also applies the 6 dB rule to the Leq
            // status before writing.
            FunctionSaveParameters(function, parameterCollection);
            WriteRecording(recording, parameterCollection, "");
        }

        /// <summary>
        /// Writes parameterCollection to the recording together with one descriptor identifying the
        /// application, template and data file type.
        /// </summary>
        public void WriteRecording(IStorageRecording recording, IParameterCollection parameterCollection, string extension)
        {
            using (ParameterRecording parameterRecording = new ParameterRecording(this.model, false, recording, parameterCollection, extension))
            {
                IDataDescriptorCollection recordingDescriptors = new DataDescriptorCollection();

                const string applicationDescriptor = "Env";
                // Semicolon-separated key=value pairs. DataFileVersion is fixed at 1, and the
                // template type name, its version and the model type are appended.
                string dataDescription = "ApplicationDescription=" + applicationDescription + ";TemplateTypeName=" + this.TemplateTypeName + ";TemplateTypeVersion=" + this.templateTypeVersion + ";DataFileType=" + this.templateModelType + ";DataFileVersion=1";
                ApplicationDataDescriptor env = new ApplicationDataDescriptor(DataDescriptorCategory.Other, 0, 0, applicationDescriptor, dataDescription);
                recordingDescriptors.Add(env);
                parameterRecording.Write(recordingDescriptors);
            }
        }

        /// <summary>
        /// Reads a function's recording back into that function's save parameters. For L1,
        /// FunctionSaveParameters first applies the 6 dB rule to the current Leq status, before the
        /// read replaces it.
        /// </summary>
        public void ReadRecording(BACalculation.SuppFunc function, IStorageRecording recording,
            IDataDescriptorCollection recordingDescriptors)
        {
            IParameterCollection parameterCollection = new ParameterCollection();
            FunctionSaveParameters(function, parameterCollection);

            using (ParameterRecording parameterRecording = new ParameterRecording(this.model, true, recording, parameterCollection))
            {
                parameterRecording.Read(recordingDescriptors);
            }
        }

        /// <summary>
        /// On the first save of a temporary project it moves the project into the current job under
        /// the configured project name. It then moves the job annotations to it, saves the model
        /// and setup, and deletes the temporary projects. When a current project already exists it
        /// does nothing.
        /// </summary>
        internal void MoveToProjectFolder()
        {
            IPersistentDataFunctionProject tempProject = this.model.TemporaryProject as IPersistentDataFunctionProject;

            // Without a temporary project there is nothing to move.
            if (tempProject == null)
            {
                // tempProject can be null when multi allowed mode or replace template asked a second time
                return;
            }

            //get the current job
            IPersistentDataJob currentJob = this.model.CurrentJob;

            // A job is required from here on; without one an InvalidOperationException is thrown.
            if (currentJob == null)
                throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current job");

            // Only the first save of a temporary project moves folders; later saves leave
            // everything in place.
            if (this.model.CurrentProject == null)
            {
                //we have a temp project and are saving it for the first time

                //get the base project name
                string projectName = this.model.SystemParameters["ProjectName"].ValueString;

                //check if a project already exists with that name and is invalid
                IPersistentDataProject exitsingProject = currentJob.GetProject(projectName);

                // An existing but invalid project with the target name is deleted so the move can
                // use the name; an IOException from the delete is ignored.
                if (exitsingProject != null && !exitsingProject.IsValid)
                {
                    try
                    {
                        exitsingProject.Delete();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }


                // The temporary project's UI object is deleted before MoveTo relocates its
                // storage.
                this.model.TemporaryProject.UI.Delete(true);

                //move the project to the newly created job and store the result
                this.model.CurrentProject = (IPersistentDataProject)tempProject.MoveTo(currentJob, projectName);
                // The moved project becomes the working project, so later selector updates read
                // it.
                this.model.SetupParameters["WorkingProject"].Value = this.model.CurrentProject;

                //move the job annotations to the new project
                exitsingProject = currentJob.GetProject(projectName);
                if (exitsingProject != null)
                {
                    IPersistentDataDevice parentDevice = exitsingProject.Device;
                    IPersistentDataAnnotationCollection annotations = parentDevice.AnnotationJob.Annotations;
                    // Each MoveTo is expected to remove the first annotation from the job's
                    // collection; the loop repeats until the collection is empty.
                    while (annotations.Count > 0)
                    {
                        annotations[0].MoveTo(exitsingProject);
                    }

                    // Text, image and sound annotation counters restart at 1 once the job's
                    // annotations have moved.
                    parentDevice.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Text, 1);
                    parentDevice.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Image, 1);
                    parentDevice.AnnotationJob.SetAnnotationCounter(PersistentDataAnnotationType.Sound, 1);

                    // The model is saved into the project only when the moved project can be found
                    // again by name.
                    this.model.SaveModelToProject();
                }

                // Clears the dirty flag, then deletes the temporary projects now that their
                // content has moved.
                this.model.SystemParameters["ProjectDirty"].SetValue(false);
                this.model.DeleteTemporaryProjects();

                IStorageFolder storageFolder = this.model.CurrentProject.StorageFolder;
                // Saved with saveTemplate false, so the transducer groups are included.
                SaveSetup(storageFolder, false);

                // Metadata is saved once per request and the flag is cleared first.
                if (doSaveMetadata)
                {
                    doSaveMetadata = false;
                    this.model.SaveMetaData((PRIROLOR.BasicEnv.Application.IPersistentDataProject)null);
                }
            }
        }

        /// <summary>
        /// Saves the current measurement into the relation chosen by the selector. On the first
        /// save it turns the temporary project into a real project. It returns false when the user
        /// declines, when storing fails, or when there is nothing to store and no project.
        /// moveAnnotations is set only when the temporary project was moved.
        /// </summary>
        public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
        {
            moveAnnotations = false;

            //save parameters etc. belonging to this template model
            //N.B. this method (SaveToProject) is only called when the Save command is executed
            // i.e. if the users quits BZ7227 without pressing SAVE the project will not be saved
            // even if complete L1- and L2- functions has been measured
            bool saveRelationDone = false;
            bool storeFailed = false;
            // Clears the save fields, so state from an earlier save cannot leak into this one.
            ResetSaveVariables();
            BACalculation.SuppFunc function = (BACalculation.SuppFunc)this.buildingAcousticsSetupParameterGroup.Parameters["BAFunction"].Value;
            // The relation name comes from the machine's relation selector; an empty name later
            // counts as a failed store.
            string relationName = ((MeasurementMachineBA)this.measurementMachine).RelationSelectorParameter.ValueString;

            // When the machine has nothing storable, an existing project still gets its setup and
            // model saved and counts as success. Without a project, the GUI gets NoFeedBack unless
            // shutting down, and the method returns false.
            if (measurementMachine.CantStore)
            {
                if (this.model.CurrentProject != null)
                {
                    this.SaveSetup(this.model.CurrentProject.StorageFolder, false);
                    this.model.SaveModelToProject();
                    this.model.SystemParameters["ProjectDirty"].SetValue(false);
                    return true;
                }
                if (!shutdown)
                {
                    this.measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
                }
                return false;
            }

            // With a function project available, the target relation is resolved and the user may
            // be asked whether to overwrite it.
            if (this.model.CurrentFunctionProject != null)
            {
                SetSaveVariables(function, relationName);
                PopUpAnswer overWriteAnswer = this.OverWriteRelation();
                switch (overWriteAnswer)
                {
                    case PopUpAnswer.No:
                        // On No the machine is told the data was not stored and nothing is
                        // written.
                        measurementMachine.DataNotStored();
                        return false;

                    case PopUpAnswer.Yes:
                        this.overwrite = true;
                        break;

                    // default(PopUpAnswer) is what OverWriteRelation returns when it asked
                    // nothing. C# rejects two case labels with one constant, so this value is
                    // neither Yes nor No.
                    case default(PopUpAnswer):
                        this.overwrite = false;
                        break;
                }
            }

            // start store
            ModelPerformance.Start(ModelPerformanceType.TemplateModelSaveToProject);
            // The machine stores its data before any project is moved or any relation is written.
            this.measurementMachine.Store();
            var currentTemplate = this.model.CurrentTemplate;
            IPersistentDataJob currentJob = this.model.CurrentJob;
            if (currentJob == null)
                throw new InvalidOperationException("BasicEnvModel.SaveToProject - no current job");

            // First save of a temporary project: it is moved into the job as in
            // MoveToProjectFolder, but the annotations stay where they are for the caller, as
            // moveAnnotations is set.
            if (this.model.CurrentProject == null)
            {

                //we have a temp project and are saving it for the first time
                moveAnnotations = true;

                //get the base project name
                string projectName = this.model.SystemParameters["ProjectName"].ValueString;

                //check if a project already exists with that name and is invalid
                IPersistentDataProject exitsingProject = currentJob.GetProject(projectName);

                // Same handling of an invalid project with the target name as in
                // MoveToProjectFolder.
                if (exitsingProject != null && !exitsingProject.IsValid)
                {
                    try
                    {
                        exitsingProject.Delete();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                IPersistentDataFunctionProject tempProject = this.model.TemporaryProject as IPersistentDataFunctionProject;
                if (tempProject == null)
                {
                    // Without a temporary project the method stops with false after Store has
                    // already run.
                    return false;
                }

                IStorageFolder storageFolder = tempProject.StorageFolder;

                tempProject.UI.Delete(true);

                //move the project to the newly created job and store the result
                this.model.CurrentProject = (IPersistentDataProject)tempProject.MoveTo(currentJob, projectName);
                this.model.SetupParameters["WorkingProject"].Value = this.model.CurrentProject;
                // Don't want annotations attached to the persistent project in this case
                // They will be attached at a later stage

                this.model.DeleteTemporaryProjects();
                // Resolved again because relationSave must now refer to the relation inside the
                // moved project.
                SetSaveVariables(function, relationName);
            }
            try
            {
                // An empty relation name is treated as a failed store.
                if (relationName != "")
                {
                    // SaveRelation may set storeFailed and still return true, so both values are
                    // checked below.
                    saveRelationDone = this.SaveRelation(function, relationName, ref storeFailed);
                }
                else
                {
                    storeFailed = true;
                }

                // The setup is written only when the relation was saved without failure.
                if (saveRelationDone && !storeFailed)
                {
                    IStorageFolder storageFolder = this.model.CurrentProject.StorageFolder;
                    SaveSetup(storageFolder, false);
                    if (this.doSaveMetadata)
                    {
                        this.doSaveMetadata = false;
                        this.model.SaveMetaData((PRIROLOR.BasicEnv.Application.IPersistentDataProject)null);
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // Only IOException is caught here; other exceptions leave the method.
                storeFailed = true;
            }
            // A failed store clears CurrentProject, tells the machine the data was not stored, and
            // shows the device-removed message.
            if (storeFailed)
            {
                this.model.CurrentProject = null;
                this.measurementMachine.DataNotStored();
                ModelPerformance.End(ModelPerformanceType.TemplateModelSaveToProject);
                this.model.ShowMessage(this.model.Localization.GetString("GUI.DeviceRemoved"), PopUpSeverity.Warning);
                return false;
            }
            // End of the timing for the successful path; the failure path ends it separately.
            ModelPerformance.End(ModelPerformanceType.TemplateModelSaveToProject);
            //Activate next function and relation
            if (saveRelationDone)
            {
                ((MeasurementMachineBA)this.measurementMachine).ActivateNextRelation(function);
            }

            // Also true when SaveRelation returned false after the user declined; in that case the
            // next relation is not activated.
            return true;
        }

        /// <summary>
        /// Copies the current band results and status words of one function and channel from the
        /// output parameters into the Parallel fields. For T2 it also copies the regression values
        /// and the decay buffer. Copies are element by element into new arrays, so later writes to
        /// the outputs leave the backup unchanged.
        /// </summary>
        protected void BackupDataParallel(BACalculation.SuppFunc function, string chName)
        {
            // Parallel Measurements
            // Backup the first measured values
            int nNoOfBands;
            string[] nameLeq;
            short[] shortResult;
            int[] intResult;
            string nameStatus;
            int i;

            // Construct nameStatus & nameLeq
            // If T2 measurement: 2 bands
            if (function == BACalculation.SuppFunc.T2)
            {
                // T2 has two result bands, T20 and T30; every other function has only Leq.
                nNoOfBands = 2;
                nameLeq = new string[] { "T20" + chName, "T30" + chName };
            }
            // Other 1 band
            else
            {
                nNoOfBands = 1;
                nameLeq = new string[] { "Leq" + chName };
            }
            // Alloc  ParallelData
            this.ParallelData = new short[nNoOfBands][];
            this.ParallelStatus = new int[nNoOfBands][];
            // For each band
            for (i = 0; i < nNoOfBands; i++)
            {
                // The channel suffix moves to the end of the status name. With chName "" the name
                // is "T20Status". With a suffix c, "T20"+c becomes "T20Status"+c.
                if (chName == "")
                    nameStatus = nameLeq[i] + "Status";
                else
                    nameStatus = nameLeq[i].Replace(chName, "") + "Status" + chName;

                // Backup the data
                shortResult = (short[])model.OutputParameters[nameLeq[i]].Value;
                // The status parameter is read as int[], the band values as short[].
                intResult = (int[])model.OutputParameters[nameStatus].Value;
                this.ParallelData[i] = new short[shortResult.Length];
                this.ParallelStatus[i] = new int[intResult.Length];
                // Copies shortResult.Length entries of both arrays, so the status array must be at
                // least as long as the band array.
                for (int j = 0; j < shortResult.Length; j++)
                {
                    this.ParallelData[i][j] = shortResult[j];
                    this.ParallelStatus[i][j] = intResult[j];
                }
            }

            // T2: Backup 6 Regression bands & ReverberationDecay
            if (function == BACalculation.SuppFunc.T2)
            {
                // START Regression band -5, 0, .. , 20 dB Below Post soundsource trailing part
                this.ParallelRegression = new short[nNoOfBands][];
                // For each band
                for (i = 0; i < nNoOfBands; i++)
                {
                    // Built like the status name, with "Regression" in place of "Status".
                    string nameRegression;
                    if (chName == "")
                        nameRegression = nameLeq[i] + "Regression";
                    else
                        nameRegression = nameLeq[i].Replace(chName, "") + "Regression" + chName;

                    // Backup the data
                    shortResult = (short[])model.OutputParameters[nameRegression].Value;
                    // Copied element by element into a new array, like the band data.
                    this.ParallelRegression[i] = new short[shortResult.Length];
                    for (int j = 0; j < shortResult.Length; j++)
                    {
                        this.ParallelRegression[i][j] = shortResult[j];
                    }
                }

                // START  ReverberationDecay Background/Trailing (start/end index in ReverberationDecay)
                shortResult = (short[])model.OutputParameters["ReverberationDecay" + chName].Value;
                // The whole decay buffer is copied, including the layout slots that
                // MergeDataSerial reads.
                this.ParallelReverberationDecay = new short[shortResult.Length];
                for (int j = 0; j < shortResult.Length; j++)
                {
                    this.ParallelReverberationDecay[j] = shortResult[j];
                }
            }
        }

        /// <summary>
        /// Rebuilds the full result after a serial run. The outputs now hold the new run, and the
        /// Parallel fields hold the earlier backup. Every index flagged in the serial index array
        /// takes the new value, all others keep the backup, and the merged arrays are written back
        /// to the outputs. BackupDataParallel must have run first for the same function and
        /// channel.
        /// </summary>
        protected void MergeDataSerial(BACalculation.SuppFunc function, string chName)
        {
            int nNoOfBands;
            string[] nameLeq;
            short[] shortResultParallel;
            short[] shortResult;
            int[] intResult;
            string nameStatus;
            int i;
            int k;

            // Serial Measurements
            // Replace data not connected to serial bands in the second measurements
            // Construct nameStatus & nameLeq
            // If T2 measurement: 2 bands
            if (function == BACalculation.SuppFunc.T2)
            {
                nNoOfBands = 2;
                nameLeq = new string[] { "T20" + chName, "T30" + chName };
                // T2 uses the reverb serial index array, other functions the level one; only
                // whether an entry differs from short.MinValue matters.
                shortResultParallel = (short[])this.model.SetupParameters["ReverbSerialMeasurementIndexes"].Value;
            }
            // Other 1 band
            else
            {
                nNoOfBands = 1;
                nameLeq = new string[] { "Leq" + chName };
                shortResultParallel = (short[])this.model.SetupParameters["LevelSerialMeasurementIndexes"].Value;
            }
            // For each band
            for (i = 0; i < nNoOfBands; i++)
            {
                // Same status name rule as in BackupDataParallel.
                if (chName == "")
                    nameStatus = nameLeq[i] + "Status";
                else
                    nameStatus = nameLeq[i].Replace(chName, "") + "Status" + chName;

                // Backup the second measurements
                shortResult = (short[])model.OutputParameters[nameLeq[i]].Value;
                intResult = (int[])model.OutputParameters[nameStatus].Value;
                // Example: indexes [MinValue, 5, MinValue] replace only position 1 with the new
                // run's value and status; positions 0 and 2 keep the backup.
                for (k = 0; k < shortResultParallel.Length; k++)
                {
                    // Exchange the second measurements with first
                    if (shortResultParallel[k] != short.MinValue)
                    {
                        // Index k addresses the backup and the fresh arrays alike, so both must be
                        // at least as long as the index array.
                        this.ParallelData[i][k] = shortResult[k];
                        this.ParallelStatus[i][k] = intResult[k];
                    }
                }

                // Restore merged result
                model.OutputParameters[nameLeq[i]].Value = this.ParallelData[i];
                // The backup arrays themselves become the output values.
                model.OutputParameters[nameStatus].Value = this.ParallelStatus[i];
            }

            // T2: restore 6 Regression bands when serial
            if (function == BACalculation.SuppFunc.T2)
            {
                for (i = 0; i < nNoOfBands; i++)
                {
                    string nameRegression;
                    if (chName == "")
                        nameRegression = nameLeq[i] + "Regression";
                    else
                        nameRegression = nameLeq[i].Replace(chName, "") + "Regression" + chName;

                    // New regression values; six entries belong to each spectrum index.
                    shortResult = (short[])model.OutputParameters[nameRegression].Value;
                    for (k = 0; k < shortResultParallel.Length; k++)
                    {
                        if (shortResultParallel[k] != short.MinValue)
                        {
                            // For flagged index k, entries k*6 to k*6+5 are replaced; with k = 2
                            // that is entries 12 to 17.
                            for (int j = 0; j < 6; j++)
                            {
                                this.ParallelRegression[i][k * 6 + j] = shortResult[k * 6 + j];
                            }
                        }
                    }
                    // Restore merged result
                    model.OutputParameters[nameRegression].Value = this.ParallelRegression[i];
                }
                // START  ReverberationDecay Background/Trailing (start/end index in ReverberationDecay)
                int backupBlockLength = this.ParallelReverberationDecay[6];
                // Slot 6 of a decay buffer is used as the length of one spectrum's block and slot
                // 1 as the offset of the first block, so block i2 starts at slot1 + i2 * slot6.
                // With slot 6 = 100 and slot 1 = 8, block 2 covers indexes 208 to 307. The backup's
                // layout is read first, then the fresh measurement's from the output parameter.
                int backupBlockOffset = this.ParallelReverberationDecay[1];
                shortResult = (short[])model.OutputParameters["ReverberationDecay" + chName].Value;
                // Layout of the fresh buffer, read from the same slots as the backup's.
                int freshBlockLength = shortResult[6];
                int freshBlockOffset = shortResult[1];
                // Keeps the last copied sample, used to fill the rest of a longer backup block.
                short freshValue = 0;
                // If start has moved, then backward fill and forward fill again
                if (freshBlockLength < backupBlockLength)
                {
                    // for each spectrum
                    for (int i2 = 0; i2 < shortResultParallel.Length; i2++)
                    {
                        // The same "not in the serial run" flag as above.
                        if (shortResultParallel[i2] != short.MinValue)
                        {
                            // BACK fill from old start until new sample (then new sample btw)
                            for (int j = 0; j < freshBlockLength; j++)
                            {
                                // Reads the fresh block at its own offset and length and writes it
                                // at the backup's offset and length.
                                freshValue = shortResult[j + freshBlockOffset + i2 * freshBlockLength];
                                this.ParallelReverberationDecay[j + backupBlockOffset + i2 * backupBlockLength] = freshValue;
                            }
                            // if new is larger than old, FORWARD fill the difference
                            for (int j = freshBlockLength; j < backupBlockLength; j++)
                            {
                                // Example: backup length 100, fresh 80; samples 0 to 79 are
                                // copied, and samples 80 to 99 repeat fresh sample 79.
                                this.ParallelReverberationDecay[j + backupBlockOffset + i2 * backupBlockLength] = freshValue;
                            }
                        }
                    }
                }
                else
                {
                    // When the fresh blocks are as long or longer, the first backupBlockLength samples of
                    // each flagged block are copied and any further fresh samples are dropped.
                    for (int i2 = 0; i2 < shortResultParallel.Length; i2++)
                    {
                        if (shortResultParallel[i2] != short.MinValue)
                        {
                            for (int j = 0; j < backupBlockLength; j++)
                            {
                                // Fresh samples beyond backupBlockLength are not copied.
                                this.ParallelReverberationDecay[j + backupBlockOffset + i2 * backupBlockLength] = shortResult[j + freshBlockOffset + i2 * freshBlockLength];
                            }
                        }
                    }
                }
                // The merged buffer replaces the decay output, keeping the backup's layout.
                model.OutputParameters["ReverberationDecay" + chName].Value = this.ParallelReverberationDecay;
                // END  ReverberationDecay Background/Trailing (start/end index in ReverberationDecay)
            }
        }

        /// <summary>
        /// Writes the current results into relationSave, creating the relation when it does not
        /// exist yet. When overwriting, it first reads the pending recording, and for serial
        /// measurements backs up and merges. User-defined annotations then move from the temporary
        /// relation to the saved one, and the temporary relation is cleared. It returns false only
        /// when the user declines a serial save into an empty relation.
        /// </summary>
        protected virtual bool SaveRelation(BACalculation.SuppFunc function, string relationName, ref bool storeFailed)
        {
            bool saveresult = true;

            //Any data from before
            if (this.serialMeas && this.relationSave is null)
            {
                // A serial run without an existing relation has no earlier bands to merge into, so
                // the user must confirm; No leaves the data unstored.
                string question3 = this.model.Localization.GetString("GUI.Warning.SerialMeasInEmptyMeas");
                PopUpAnswer answer = this.model.QueryUser(question3, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
                if (answer == PopUpAnswer.No)
                {
                    measurementMachine.DataNotStored();
                    return false;
                }
            }


            //Any data from before
            if (this.overwrite)
            {
                // The backup and merge always use the channel 1 name.
                string channel = Model.ChannelName(TChannels.Ch1);
                if (this.serialMeas)
                {
                    ((MeasurementMachineBA)this.measurementMachine).RelationData(function, this.relationNameSave);
                    // RelationData is called with relationNameSave first, so the backup holds
                    // whatever it leaves in the output parameters.
                    this.BackupDataParallel(function, channel);
                }
                // The pending measurement sits in the relation named "SxRy"; its "Data" recording
                // is read only when present.
                IPersistentDataRelation relation = this.model.CurrentFunctionProject.Functions[functionName].Relations["SxRy"];
                IStorageRecording storageRecordingToLoad = relation.StorageFolder.GetRecording("Data");
                if (storageRecordingToLoad != null)
                {
                    IDataDescriptorCollection recordingDescriptors = new DataDescriptorCollection();
                    ReadRecording(function, storageRecordingToLoad, recordingDescriptors);
                }
                if (this.serialMeas)
                {
                    // Merges the freshly read serial bands into the backup taken above.
                    this.MergeDataSerial(function, channel);
                }
            }

            // Save the result
            IStorageRecording storageRecording = null;
            bool saveIsToPlanned = true;
            // If setup do not exist, an annotation will be created, and thereby the relation
            if (this.relationSave is null)
            {
                // A new relation is begun under relationNameSave; only unplanned functions advance
                // the function's measurement counter.
                IPersistentDataFunction function2 = this.model.CurrentFunctionProject.Functions[functionName];
                this.relationSave = function2.CreateRelationBegin(this.relationNameSave);
                this.relationSave.MeasurementName = this.relationNameSave;
                if (!IsPlanned(function))
                    function2.MeasurementCounter++;
                // False marks a relation begun here, which must be finished with CreateRelationEnd
                // below.
                saveIsToPlanned = false;
            }

            // The "Data" recording is reused when present, otherwise created.
            storageRecording = this.relationSave.StorageFolder.GetRecording("Data");
            if (storageRecording == null)
                storageRecording = this.relationSave.StorageFolder.CreateRecording("Data");
            try
            {
                // Any exception while writing sets storeFailed; the method still carries on with
                // annotations and returns true.
                WriteRecording(function, storageRecording);
            }
            // Annotation can here be committed before complete measurement is done
            catch (Exception)
            {
                storeFailed = true;
            }
            finally
            {
                // The recording is disposed whether or not the write succeeded.
                if (storageRecording != null)
                {
                    storageRecording.Dispose();
                    storageRecording = null;
                }
            }
            // Move the annotations to the save data relation
            for (int i = 0; i < this.relationSave.Annotations.Count; )
            {
                // After a delete the index restarts at 0, because the collection has shrunk. With
                // types [Text, UserDefined], index 1 is deleted and the scan restarts over [Text].
                if (this.relationSave.Annotations[i].Type == PersistentDataAnnotationType.UserDefined)
                {
                    this.relationSave.Annotations[i].Delete();
                    i = 0;
                }
                else
                {
                    i++;
                }
            }

            // The temporary "SxRy" relation holds the annotations made during the measurement.
            IPersistentDataRelation tempRelation = this.model.CurrentFunctionProject.Functions[functionName].Relations["SxRy"];
            for (int i = 0; i < tempRelation.Annotations.Count; )
            {
                if (tempRelation.Annotations[i].Type == PersistentDataAnnotationType.UserDefined)
                {
                    // MoveTo removes the annotation from the temporary relation, so the scan
                    // restarts from 0 as above.
                    tempRelation.Annotations[i].MoveTo(this.relationSave);
                    i = 0;
                }
                else
                {
                    i++;
                }
            }

            // Remove the data in Data/SxRy (Data/SzRy)
            ((MeasurementMachineBA)this.measurementMachine).ClearTemporaryRelation();

            //Just to stop a suspended serial measurement.
            ((MeasurementMachineBA)this.measurementMachine).SerialMeasurementInit();

            // Ends only a relation begun in this call; an existing relation was never begun.
            if (!saveIsToPlanned)
                this.relationSave.CreateRelationEnd();

            // The selector now points at the relation just saved.
            this.model.SetupParameters["RelationSelector" + functionName].Value = this.relationNameSave;
            SaveGpsAnnotation(this.model.CurrentProject);
            this.model.SaveModelToProject();
            this.model.SystemParameters["ProjectDirty"].SetValue(false);

            // Tells the machine the data is stored and marks the project as saved.
            this.measurementMachine.DataStored();
            this.currentProjectIsSaved = true;

            return saveresult;
        }

        /// <summary>
        /// Asks whether to replace data in relationSave: a replace-bands question for serial runs,
        /// an overwrite question otherwise. Without a relation, or with one without data, nothing
        /// is asked and default(PopUpAnswer) is returned.
        /// </summary>
        protected virtual PopUpAnswer OverWriteRelation()
        {
            PopUpAnswer answer = default(PopUpAnswer);
            //Any data from before
            if (this.relationSave != null)
            {
                if (this.relationSave.HasData)
                {
                    if (serialMeas)
                    {
                        string question2 = this.model.Localization.GetString("GUI.Warning.ReplaceExistingBands");
                        answer = this.model.QueryUser(question2, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
                    }
                    else
                    {
                        string question = this.model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
                        answer = this.model.QueryUser(question, PopUpButtons.YesAndNo, PopUpSeverity.Warning);
                    }
                }
            }
            return answer;
        }

        /// <summary>
        /// Clears all fields used by one save; called at the start of SaveToProject.
        /// </summary>
        protected void ResetSaveVariables()
        {
            this.twoChannels = false;
            this.functionName = null;
            this.relationNameSave = null;
            this.relationNameSave2 = null;
            this.relationSave = null;
            this.relationSave2 = null;
            this.overwrite = false;
            this.serialMeas = false;
        }

        /// <summary>
        /// Resolves the save target for a function and relation name and sets serialMeas from the
        /// measurement mode. It is called again after a temporary project moves, so relationSave
        /// refers to the moved project.
        /// </summary>
        protected virtual void SetSaveVariables(BACalculation.SuppFunc function, string relationName)
        {
            this.functionName = function.ToString();

            IPersistentDataRelation relation;

            if (!this.twoChannels)
            {
                relation = this.model.CurrentFunctionProject.Functions[functionName].Relations[relationName];
                // Selecting "SxRy" means saving into the relation named by its measurement name.
                // For example, SxRy with measurement name "S1R2" saves into S1R2.
                this.relationNameSave = relationName == "SxRy" ? relation.MeasurementName : relationName;

                // Null when no relation of that name exists yet; SaveRelation then creates it.
                this.relationSave = this.model.CurrentFunctionProject.Functions[functionName].Relations[relationNameSave];
            }
            // Is this Separate/Simm measurement
            MeasurementMode mode = 0;
            // mode starts at 0, and B2 reads no mode setting.
            if (function == BACalculation.SuppFunc.L1 || function == BACalculation.SuppFunc.L2 || function == BACalculation.SuppFunc.L1andL2)
            {
                mode = (MeasurementMode)this.model.SetupParameters["LevelMeasurementMode"].Value;
            }
            else if (function == BACalculation.SuppFunc.T2)
            {
                mode = (MeasurementMode)this.model.SetupParameters["ReverbMeasurementMode"].Value;
            }

            // Serial only when the mode says Serial and the function is not B2.
            this.serialMeas = (mode == MeasurementMode.Serial) &&
                              (!(function == BACalculation.SuppFunc.B2));
        }
        #endregion // Project save, reuse etc.
        #region Template methods
        /// <summary>
        /// Writes the setup into the template folder without transducer groups; a null template
        /// throws InvalidOperationException.
        /// </summary>
        public override bool SaveToTemplate(IPersistentDataTemplate template)
        {
            ModelPerformance.Start(ModelPerformanceType.TemplateModelSaveToTemplate);

            if (template == null)
                throw new InvalidOperationException("BAModel.SaveToTemplate - no template specified");

            IStorageFolder storageFolder = template.StorageFolder;
            SaveSetup(storageFolder, true);
            ModelPerformance.End(ModelPerformanceType.TemplateModelSaveToTemplate);
            return true;
        }

        /// <summary>
        /// Stops validation of both frequency limits and tells the machine to ignore frequency
        /// changes, so values read from a file are taken as they stand.
        /// </summary>
        private void DisableFrequencyParameterValidation()
        {
            this.model.SetupParameters["LowerFrequency"].Validating = false;
            this.model.SetupParameters["HigherFrequency"].Validating = false;
            ((MeasurementMachineBA)this.measurementMachine).ignoreFrequencyValueChanges = true;
        }
        /// <summary>
        /// Undoes DisableFrequencyParameterValidation. The limits are adjusted to the bandwidth,
        /// then each limit is reassigned its own text while AlwaysUpdate is on, so change handling
        /// runs even though the value is unchanged. Validation is turned back on last.
        /// </summary>
        private void EnableFrequencyParameterValidation()
        {
            ((MeasurementMachineBA)this.measurementMachine).ignoreFrequencyValueChanges = false;
            this.model.SetupParameters["LowerFrequency"].AlwaysUpdate = true;
            this.model.SetupParameters["HigherFrequency"].AlwaysUpdate = true;
            ((MeasurementMachineBA)this.measurementMachine).AdjustFrequencyRange(MeasurementMachineBA.AdjustFreqType.SetBandwidth);
            this.model.SetupParameters["LowerFrequency"].Value = this.model.SetupParameters["LowerFrequency"].ValueString;
            this.model.SetupParameters["HigherFrequency"].Value = this.model.SetupParameters["HigherFrequency"].ValueString;
            this.model.SetupParameters["LowerFrequency"].AlwaysUpdate = false;
            this.model.SetupParameters["HigherFrequency"].AlwaysUpdate = false;
            this.model.SetupParameters["LowerFrequency"].Validating = true;
            this.model.SetupParameters["HigherFrequency"].Validating = true;
        }
        /// <summary>
        /// Stops validation of the reduction selections and of the relation selector of every
        /// function from L1 up to, but not including, L1andL2, and sets
        /// ignoreSelectionValueChanges.
        /// </summary>
        private void DisableSelectionParametersValidation()
        {
            this.model.SetupParameters["SelectedReductionRatingParameterVP1"].Validating = false;
            this.model.SetupParameters["SelectedReductionRatingParameterVP2"].Validating = false;
            this.model.SetupParameters["SelectedReductionRatingParameterVP3"].Validating = false;
            this.model.SetupParameters["SelectedReductionParameter"].Validating = false;
            for (BACalculation.SuppFunc function = BACalculation.SuppFunc.L1; function < BACalculation.SuppFunc.L1andL2; function++)
            {
                this.model.SetupParameters["RelationSelector" + function.ToString()].Validating = false;
            }
            ignoreSelectionValueChanges = true;
        }
        /// <summary>
        /// Turns selection validation back on and rebuilds each function's relation selector list
        /// from the given project before clearing ignoreSelectionValueChanges.
        /// </summary>
        private void EnableSelectionParametersValidation(IPersistentDataFunctionProject project)
        {
            this.model.SetupParameters["SelectedReductionParameter"].Validating = true;
            this.model.SetupParameters["SelectedReductionRatingParameterVP1"].Validating = true;
            this.model.SetupParameters["SelectedReductionRatingParameterVP2"].Validating = true;
            this.model.SetupParameters["SelectedReductionRatingParameterVP3"].Validating = true;
            IParameter traficNoiseOrSimmultaneous = this.model.SetupParameters["MeasL1andL2"];
            for (BACalculation.SuppFunc function = BACalculation.SuppFunc.L1; function < BACalculation.SuppFunc.L1andL2; function++)
            {
                this.UpdateRelationSelectorValueDomain(project, function);
                // MeasL1andL2 validation is turned on inside the loop, once per function.
                traficNoiseOrSimmultaneous.Validating = true;
            }
            ignoreSelectionValueChanges = false;
        }

        /// <summary>
        /// Starts a new temporary project from a template. Saved values are undefined, old
        /// temporary projects are deleted, and a fresh one is stamped with template and instrument
        /// details. It is then set as the working project before the base loads the template.
        /// Returns false when no temporary project is available.
        /// </summary>
        public override bool LoadFromTemplate(IPersistentDataTemplate template)
        {
            #region Undefine all parameters before copying
            foreach (IParameter parameter in this.saveParametersAll)
            {
                parameter.Undefined = true;
            }
            #endregion

            ((MeasurementMachineBA)this.measurementMachine).RemoveSoundRecordingAnnotations();
            //create the temp project
            model.DeleteTemporaryProjects();
            // Read after DeleteTemporaryProjects, so this is the new temporary project.
            IPersistentDataFunctionProject tempBAProject = this.model.TemporaryProject as IPersistentDataFunctionProject;

            if (tempBAProject == null)
            {
                DebugPrint.Trace("tempProject == null");
                return false;
            }

            //add the template name, description, version etc
            tempBAProject.TemplateType = this.TemplateType;
            tempBAProject.TemplateTypeName = this.TemplateTypeName;
            tempBAProject.TemplateTypeVersion = this.TemplateTypeVersion;
            tempBAProject.ApplicationDescription = this.ApplicationDescription;

            //store the instrument type
            tempBAProject.InstrumentType = this.model.PersistentData.SystemInfo.InstrumentType;
            tempBAProject.InstrumentSerialNumber = this.model.PersistentData.SystemInfo.InstrumentSerialNumber;
            // Taken from the application configuration key "EnvVersion"; a missing key gives null.
            tempBAProject.EnvVersion = ConfigurationManager.AppSettings["EnvVersion"];
            tempBAProject.Buffered = false;

            //Set Project Counter to staring point
            foreach (IPersistentDataFunction function in tempBAProject.Functions)
            {
                // Every function's measurement counter restarts at 1.
                function.MeasurementCounter = 1;
            }
            if (this.model.CurrentTemplate != null)
            {
                tempBAProject.TemplateName = this.model.CurrentTemplate.Name;
                tempBAProject.TemplatePath = this.model.CurrentTemplate.Path;
            }


            //hang this project under the model, so that the measurements are moved
            //with the SaveModelToProject command
            this.model.SetupParameters["WorkingProject"].Value = tempBAProject;

            // The base load runs after WorkingProject is set, so loading relation parameters and
            // re-enabling selection validation use the new project.
            bool retVal = base.LoadFromTemplate(template);
            ((MeasurementMachineBA)this.measurementMachine).LoadRelationParametersAll();

            // Enable validation for Selection parameters
            if (this.ignoreSelectionValueChanges)
                this.EnableSelectionParametersValidation(tempBAProject);

            // No reverberation data is available yet in a fresh project.
            this.model.SetupParameters["RTDataAvailable"].ValueBoolean = false;
            return retVal;
        }

        /// <summary>
        /// Gathers the "Data" recordings of the current project, of each function and of each
        /// relation, together with the setup, into one entry for the builder. Throws
        /// InvalidOperationException when no project is open.
        /// </summary>
        public override PRIROLOR.BasicEnv.Application.IProjectData[] ProjectData
        {
            get
            {
                //create data provider for the builder
                PRIROLOR.BasicEnv.Application.IPersistentDataFunctionProject project = this.model.CurrentProject as PRIROLOR.BasicEnv.Application.IPersistentDataFunctionProject;

                if (project == null)
                {
                    throw new InvalidOperationException("BasicEnvModel.Project - cannot retrieve data sets - no current project");
                }

                IStorageFolder storageFolder = project.StorageFolder;
                IStorageSetup setup = storageFolder.GetSetup(SetupName);

                //Get results and status for the this.model
                string functionName = BACalculation.SuppFunc.L1.ToString();
                // Stays null when the function has no relations; otherwise it has one entry per
                // relation.
                PRIROLOR.BasicEnv.Storage.IStorageRecording[] l1Relations = null;
                int size = project.Functions[functionName].Relations.Count;
                if (size != 0)
                {
                    l1Relations = new IStorageRecording[size];
                    for (int i = 0; i < size; i++)
                    {

                        IStorageRecording relationData = project.Functions[functionName].Relations[i].StorageFolder.GetRecording("Data");
                        l1Relations[i] = relationData;
                    }
                }
                // The function-level "Data" recording, separate from the relation recordings.
                IStorageRecording l1Function = project.Functions[functionName].StorageFolder.GetRecording("Data");

                functionName = BACalculation.SuppFunc.L2.ToString();
                PRIROLOR.BasicEnv.Storage.IStorageRecording[] l2Relations = null;
                size = project.Functions[functionName].Relations.Count;
                if (size != 0)
                {
                    l2Relations = new IStorageRecording[size];
                    for (int i = 0; i < size; i++)
                    {

                        IStorageRecording relationData = project.Functions[functionName].Relations[i].StorageFolder.GetRecording("Data");
                        l2Relations[i] = relationData;
                    }
                }
                IStorageRecording l2Function = project.Functions[functionName].StorageFolder.GetRecording("Data");

                functionName = BACalculation.SuppFunc.B2.ToString();
                PRIROLOR.BasicEnv.Storage.IStorageRecording[] b2Relations = null;
                size = project.Functions[functionName].Relations.Count;
                if (size != 0)
                {
                    b2Relations = new IStorageRecording[size];
                    for (int i = 0; i < size; i++)
                    {

                        IStorageRecording relationData = project.Functions[functionName].Relations[i].StorageFolder.GetRecording("Data");
                        b2Relations[i] = relationData;
                    }
                }
                IStorageRecording b2Function = project.Functions[functionName].StorageFolder.GetRecording("Data");

                functionName = BACalculation.SuppFunc.T2.ToString();
                PRIROLOR.BasicEnv.Storage.IStorageRecording[] t2Relations = null;
                size = project.Functions[functionName].Relations.Count;
                if (size != 0)
                {
                    t2Relations = new IStorageRecording[size];
                    for (int i = 0; i < size; i++)
                    {

                        IStorageRecording relationData = project.Functions[functionName].Relations[i].StorageFolder.GetRecording("Data");
                        t2Relations[i] = relationData;
                    }
                }
                // The four functions are collected the same way, in the order L1, L2, B2, T2,
                // matching the argument order of ProjectData3.
                IStorageRecording t2Function = project.Functions[functionName].StorageFolder.GetRecording("Data");

                //create an array of project data for the builder
                return new IProjectData[]
                    {
                        new ProjectData3("BA", project.StorageFolder.GetRecording("Data"), setup, l1Function, l2Function, b2Function, t2Function, l1Relations, l2Relations, b2Relations, t2Relations)
                    };
            }
        }

        /// <summary>
        /// Nothing to resume for this template.
        /// </summary>
        public override void PostProcessingResumeUpdate(bool save)
        {
        }

        public override void PostProcessingSuspendUpdate()
        {
        }

        /// <summary>
        /// Decides whether a requested change may proceed, mostly by asking the machine. Template,
        /// project and transducer changes also set needsRestart when confirmed. Changes not listed
        /// are refused.
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change, ref bool needsRestart)
        {
            bool confirm;
            switch (change)
            {
                case ConfirmedChange.Template:
                // Template and project changes ask the machine and request a restart when
                // confirmed.
                case ConfirmedChange.Project:
                    confirm = this.measurementMachine.ConfirmChange(change);
                    if (confirm)
                    {
                        needsRestart = true;
                    }
                    return confirm;

                // Removal of the current device is always accepted.
                case ConfirmedChange.CurrentDeviceRemoved:
                    return true;

                case ConfirmedChange.CurrentDevice:
                case ConfirmedChange.CurrentJob:
                case ConfirmedChange.AutoSuspend:
                    // A missing machine refuses these changes.
                    if (this.measurementMachine == null)
                        return false;
                    return this.measurementMachine.ConfirmChange(change);

                case ConfirmedChange.Save:
                    if ((this.measurementMachine == null) || (!this.measurementMachine.ConfirmChange(change)))
                    {
                        return false;
                    }
                    // A project that counts as saved while the machine cannot store is reset
                    // through the ResetBA command, after the model's saved flag is cleared.
                    if ((this.currentProjectIsSaved) && this.measurementMachine.CantStore)
                    {
                        ((PRIROLOR.BasicEnv.Application.Model)this.model).currentProjectIsSaved = false;
                        this.model.Commands["ResetBA"].Execute();
                    }
                    return true;

                // A confirmed transducer change stops the model and reinitializes the machine
                // without suspending it.
                case ConfirmedChange.CurrentTransducer:
                    confirm = this.measurementMachine.ConfirmChange(change);
                    if (confirm)
                    {
                        needsRestart = true;
                        this.Stop();
                        this.measurementMachine.ReInitialize(false);
                    }
                    return confirm;

                case ConfirmedChange.DateTime:
                case ConfirmedChange.TimeZone:

                // DateTime, TimeZone and PowerOff share this handling.
                case ConfirmedChange.PowerOff:
                    if (this.measurementMachine == null)
                        return false;
                    return this.measurementMachine.ConfirmChange(change);

                // Setup changes are always accepted.
                case ConfirmedChange.Setup:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the model's instrument type to pick the layout.
        /// </summary>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(this.model.InstrumentType);
        }

        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(this.model.InstrumentType);
        }

        /// <summary>
        /// Returns the XML setup groups for the given instrument; the group names must match the
        /// ParameterGroup entries that SetupParameterNodes refers to.
        /// </summary>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            if (instrumentType == PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2270)
            {
                // Type2270 layout: the input group adds channel 2 inputs and per-function input
                // entries, and sound recording adds a channel 2 peak level.
                return @"<groups>
                    <ParameterGroup>
                        <Name>_INTERNAL_ Input Full</Name>
                        <Parameter>_HEADLINE_Input</Parameter>
                            <Parameter>L1Input</Parameter>
                            <Parameter>L2Input</Parameter>
                            <Parameter>B2Input</Parameter>
                            <Parameter>T2Input</Parameter>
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
                            <Name>_INTERNAL_ StandardEtc Full</Name>
                            <Parameter>BAStandard</Parameter>
                            <Parameter>BATask</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ FrequencyRange Full</Name>
                            <Parameter>CPBBandwidth</Parameter>
                            <Parameter>LowerFrequency</Parameter>
                            <Parameter>HigherFrequency</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ LevelMeasurementControl Full</Name>
                            <Parameter>LevelPlannedMeas</Parameter>
                            <Parameter>NoOfLevelSources</Parameter>
                            <Parameter>NoOfL1PerSource</Parameter>
                            <Parameter>NoOfL2PerSource</Parameter>
                            <Parameter>LevelMeasFlow</Parameter>
                            <Parameter>PresetTimespan</Parameter>
                            <Parameter>LevelAutoSave</Parameter>
                            <Parameter>LevelMeasurementMode</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ ReverbMeasurementControl Full</Name>
                            <Parameter>ReverbPlannedMeas</Parameter>
                            <Parameter>NoOfReverbSources</Parameter>
                            <Parameter>NoOfT2PerSource</Parameter>
                            <Parameter>ReverbMeasFlow</Parameter>
                            <Parameter>ReverbAutoSave</Parameter>
                            <Parameter>MaxDecayTime</Parameter>
                            <Parameter>Excitation</Parameter>
                            <Parameter>NoOfDecays</Parameter>
                            <Parameter>TriggerLevel</Parameter>
                            <Parameter>TriggerRepeat</Parameter>
                            <Parameter>ReverbMeasurementMode</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ LevelGenerator Full</Name>
                            <Parameter>GeneratorTypeBAL</Parameter>
                            <Parameter>NoiseTypeBAL</Parameter>
                            <Parameter>NoiseLevelBAL</Parameter>
                            <Parameter>EscapeTimeBAL</Parameter>
                            <Parameter>BuildUpTimeBAL</Parameter>
                            <Parameter>SoundSourceEqualizationTypeBAL</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ ReverbGenerator Full</Name>
                            <Parameter>GeneratorType</Parameter>
                            <Parameter>NoiseType</Parameter>
                            <Parameter>NoiseLevel</Parameter>
                            <Parameter>EscapeTime</Parameter>
                            <Parameter>BuildUpTime</Parameter>
                            <Parameter>SoundSourceEqualizationType</Parameter>
                        </ParameterGroup>
                            <ParameterGroup>
                            <Name>_INTERNAL_ SoundRecording Full</Name>
                            <Parameter>SoundRecordingMode</Parameter>
                            <Parameter>SoundSampleFrequency</Parameter>
                            <Parameter>MaxPeakRecordingLevel</Parameter>
                            <Parameter>MaxPeakRecordingLevel-Ch2</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ Calculations Full</Name>
                            <Parameter>ReferenceCurveIncrement</Parameter>
                            <Parameter>EnsembleAveraging</Parameter>
                            <Parameter>ReceivingRoomVolume</Parameter>
                            <Parameter>PartitionArea</Parameter>
                            <Parameter>T0</Parameter>
                            <Parameter>CalculateUsing</Parameter>
                            <Parameter>CorrectForBackgroundNoise</Parameter>
                            <Parameter>Apply6dBRule</Parameter>
                            <Parameter>ApplyStandardDeviationCheck</Parameter>
                            <Parameter>ReceivingRoomFloorArea</Parameter>
                            <Parameter>SourceRoomVolume</Parameter>
                            <Parameter>SourceRoomFloorArea</Parameter>
                            <Parameter>RubberHammer</Parameter>
                            <Parameter>Floor</Parameter>
                            <Parameter>Cr</Parameter>
                            <Parameter>TrafficType</Parameter>
                            <Parameter>CL</Parameter>
                            <Parameter>CorrOILR</Parameter>
                            <Parameter>CorrOITL</Parameter>
                        </ParameterGroup>
                    </groups>";
            }
            else
            {

                // Single-channel layout with the same groups, without the channel 2 and
                // per-function input entries.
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
                            <Name>_INTERNAL_ StandardEtc Full</Name>
                            <Parameter>BAStandard</Parameter>
                            <Parameter>BATask</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ FrequencyRange Full</Name>
                            <Parameter>CPBBandwidth</Parameter>
                            <Parameter>LowerFrequency</Parameter>
                            <Parameter>HigherFrequency</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ LevelMeasurementControl Full</Name>
                            <Parameter>LevelPlannedMeas</Parameter>
                            <Parameter>NoOfLevelSources</Parameter>
                            <Parameter>NoOfL1PerSource</Parameter>
                            <Parameter>NoOfL2PerSource</Parameter>
                            <Parameter>LevelMeasFlow</Parameter>
                            <Parameter>PresetTimespan</Parameter>
                            <Parameter>LevelAutoSave</Parameter>
                            <Parameter>LevelMeasurementMode</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ ReverbMeasurementControl Full</Name>
                            <Parameter>ReverbPlannedMeas</Parameter>
                            <Parameter>NoOfReverbSources</Parameter>
                            <Parameter>NoOfT2PerSource</Parameter>
                            <Parameter>ReverbMeasFlow</Parameter>
                            <Parameter>ReverbAutoSave</Parameter>
                            <Parameter>MaxDecayTime</Parameter>
                            <Parameter>Excitation</Parameter>
                            <Parameter>NoOfDecays</Parameter>
                            <Parameter>TriggerLevel</Parameter>
                            <Parameter>TriggerRepeat</Parameter>
                            <Parameter>ReverbMeasurementMode</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ LevelGenerator Full</Name>
                            <Parameter>GeneratorTypeBAL</Parameter>
                            <Parameter>NoiseTypeBAL</Parameter>
                            <Parameter>NoiseLevelBAL</Parameter>
                            <Parameter>EscapeTimeBAL</Parameter>
                            <Parameter>BuildUpTimeBAL</Parameter>
                            <Parameter>SoundSourceEqualizationTypeBAL</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ ReverbGenerator Full</Name>
                            <Parameter>GeneratorType</Parameter>
                            <Parameter>NoiseType</Parameter>
                            <Parameter>NoiseLevel</Parameter>
                            <Parameter>EscapeTime</Parameter>
                            <Parameter>BuildUpTime</Parameter>
                            <Parameter>SoundSourceEqualizationType</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ SoundRecording Full</Name>
                            <Parameter>SoundRecordingMode</Parameter>
                            <Parameter>SoundSampleFrequency</Parameter>
                            <Parameter>MaxPeakRecordingLevel</Parameter>
                        </ParameterGroup>
                        <ParameterGroup>
                            <Name>_INTERNAL_ Calculations Full</Name>
                            <Parameter>ReferenceCurveIncrement</Parameter>
                            <Parameter>EnsembleAveraging</Parameter>
                            <Parameter>ReceivingRoomVolume</Parameter>
                            <Parameter>PartitionArea</Parameter>
                            <Parameter>T0</Parameter>
                            <Parameter>CalculateUsing</Parameter>
                            <Parameter>CorrectForBackgroundNoise</Parameter>
                            <Parameter>Apply6dBRule</Parameter>
                            <Parameter>ApplyStandardDeviationCheck</Parameter>
                            <Parameter>ReceivingRoomFloorArea</Parameter>
                            <Parameter>SourceRoomVolume</Parameter>
                            <Parameter>SourceRoomFloorArea</Parameter>
                            <Parameter>RubberHammer</Parameter>
                            <Parameter>Floor</Parameter>
                            <Parameter>Cr</Parameter>
                            <Parameter>TrafficType</Parameter>
                            <Parameter>CL</Parameter>
                            <Parameter>CorrOILR</Parameter>
                            <Parameter>CorrOITL</Parameter>
                        </ParameterGroup>
                    </groups>";
            }
        }

        /// <summary>
        /// Returns the XML setup view whose nodes refer to the groups from SetupParameterGroups by
        /// name; only the help key differs between instruments.
        /// </summary>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            if (instrumentType == PRIROLOR.BasicEnv.Application.InstrumentTypes.Type2270)
            {
                return @"<View>
                        <LocalName>GUI.BuildingAcoustics.SetupFullView</LocalName>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.Input</LocalName>
                            <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.StandardEtc</LocalName>
                            <ParameterGroup>_INTERNAL_ StandardEtc Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.FrequencyRange</LocalName>
                            <ParameterGroup>_INTERNAL_ FrequencyRange Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.LevelMeasurementControl</LocalName>
                            <ParameterGroup>_INTERNAL_ LevelMeasurementControl Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.LevelGenerator</LocalName>
                            <ParameterGroup>_INTERNAL_ LevelGenerator Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.ReverbMeasurementControl</LocalName>
                            <ParameterGroup>_INTERNAL_ ReverbMeasurementControl Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.ReverbGenerator</LocalName>
                            <ParameterGroup>_INTERNAL_ ReverbGenerator Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.ReverberationTime.SoundRecording</LocalName>
                            <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.ReverberationTime.Calculations</LocalName>
                            <ParameterGroup>_INTERNAL_ Calculations Full</ParameterGroup>
                        </Node>
                        <LocalHelp>Help2270.BASetupView</LocalHelp>
                    </View>";
            }
            else
            {
                return @"<View>
                        <LocalName>GUI.BuildingAcoustics.SetupFullView</LocalName>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.Input</LocalName>
                            <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.StandardEtc</LocalName>
                            <ParameterGroup>_INTERNAL_ StandardEtc Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.FrequencyRange</LocalName>
                            <ParameterGroup>_INTERNAL_ FrequencyRange Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.LevelMeasurementControl</LocalName>
                            <ParameterGroup>_INTERNAL_ LevelMeasurementControl Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.LevelGenerator</LocalName>
                            <ParameterGroup>_INTERNAL_ LevelGenerator Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.ReverbMeasurementControl</LocalName>
                            <ParameterGroup>_INTERNAL_ ReverbMeasurementControl Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.BuildingAcoustics.ReverbGenerator</LocalName>
                            <ParameterGroup>_INTERNAL_ ReverbGenerator Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.ReverberationTime.SoundRecording</LocalName>
                            <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                        </Node>
                        <Node>
                            <LocalName>GUI.ReverberationTime.Calculations</LocalName>
                            <ParameterGroup>_INTERNAL_ Calculations Full</ParameterGroup>
                        </Node>
                        <LocalHelp>Help.BASetupView</LocalHelp>
                    </View>";
            }
        }
        #endregion // Template methods
        #region App template specific methods
        /// <summary>
        /// This template writes no separate metadata here.
        /// </summary>
        public override bool SaveMetadata()
        {
            return false;
        }

        #endregion // hook-up to template and automation

        #region Template definitions

        /// <summary>
        /// Names the frontend this template uses.
        /// </summary>
        public override string UsingFrontend
        {
            get
            {
                return "FrontendBA";
            }
        }

        /// <summary>
        /// Returns two license entries: a first entry that depends on the instrument type, and a
        /// fixed second entry.
        /// </summary>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            string[] lics = null;
            lics = new string[2];
            if (instrumentType == InstrumentTypes.Type2270)
            {
                // One string holding two names separated by '|'.
                lics[0] = "BZ7228|BZ7229";
            }
            else
            {
                lics[0] = "BZ7228";
            }
            lics[1] = "BZ7222";
            return lics;
        }

        /// <summary>
        /// Starts from the default licenses and adds the sound recording license when sound
        /// recording is not Off.
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                string[] lics = null;
                lics = DefaultRequiredLicense(this.model.InstrumentType);
                // The mode parameter may be missing from the group, which is checked before its
                // value is read.
                if (this.soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null &&
                         (SoundRecordingMode)this.soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                {
                    lics = this.AddSoundRecording(lics);
                }
                return lics;
            }
        }
        #endregion // Template definitions
        #region Internal methods

        /// <summary>
        /// Loads a setup file, when the machine is off.
        /// Used when loading e.g. after load project.
        /// </summary>
        protected override void LoadSetup(IStorageSetup setupFile,
            IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            // Delegates to the static overload with this model's instrument type.
            ILocalizationManager lm = this.model.Localization;
            LoadSetup(lm, this.model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        /// <summary>
        /// Same as the overload with parameterGroups, with the group list discarded.
        /// </summary>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType,
                    IStorageSetup setupFile, IParameterCollection systemParameters,
                    IParameterCollection setupParameters)
        {
            System.Collections.ArrayList dummyGroups;
            LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out dummyGroups);
        }
        /// <summary>
        /// Reads a setup file into the caller's collections through temporary groups. Setup values
        /// go to setupParameters, and system and transducer values to systemParameters. Nothing in
        /// the running model is touched. Open and read failures are rethrown as
        /// InvalidOperationException with the file path.
        /// </summary>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile,
            IParameterCollection systemParameters, IParameterCollection setupParameters, out System.Collections.ArrayList parameterGroups)
        {
            IStorageOpenSetup openSetupFile = null;
            // A null setupFile throws ArgumentNullException before anything is opened.
            if (setupFile == null)
                throw new ArgumentNullException("setupFile",
                    "BasicEnvModel.LoadSetup - a setup file must be specified");

            bool closeAfterRead = false;
            try
            {
                // closeAfterRead becomes true only after a successful open, so the finally below
                // closes only an opened file.
                openSetupFile = (IStorageOpenSetup)setupFile.Open(System.IO.FileAccess.Read);
                closeAfterRead = true;
            }
            catch (Exception ex)
            {
                string exceptionText = String.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(exceptionText);
                throw new System.InvalidOperationException(exceptionText, ex);
            }

            //add the groups
            SystemSaveParameterGroup tempSystemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
            tempSystemSaveParameterGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(tempSystemSaveParameterGroup);

            SetupParameterGroup tempBasicEnvSetupParameterGroup = new SetupParameterGroup(lm);
            tempBasicEnvSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempBasicEnvSetupParameterGroup);

            InputParameterGroup tempInputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            tempInputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempInputParameterGroup);

            InputParameterGroup tempInputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            tempInputParameterGroupCh2.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempInputParameterGroupCh2);

            OutputParameterGroup tempOutputParameterGroup = new OutputParameterGroup(lm, false);
            tempOutputParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempOutputParameterGroup);

            // Transducer groups connect to systemParameters, not setupParameters.
            TransducerParameterGroup tempTransducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            tempTransducerParameterGroup.ConnectTo(systemParameters);
            openSetupFile.AddGroup(tempTransducerParameterGroup);

            TransducerParameterGroup tempTransducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            tempTransducerParameterGroupCh2.ConnectTo(systemParameters);
            openSetupFile.AddGroup(tempTransducerParameterGroupCh2);

            SoundRecordingSetupParameterGroup tempSoundRecordSetupParamBAGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            tempSoundRecordSetupParamBAGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempSoundRecordSetupParamBAGroup);

            BuildingAcousticsSetupParameterGroup tempBuildingAcousticsSetupParameterGroup = new BuildingAcousticsSetupParameterGroup(lm, false);
            tempBuildingAcousticsSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempBuildingAcousticsSetupParameterGroup);

            //switch off RT parameter validation to force update of values coming from the file
            setupParameters["SelectedReductionRatingParameterVP1"].Validating = false;
            setupParameters["SelectedReductionRatingParameterVP2"].Validating = false;
            setupParameters["SelectedReductionRatingParameterVP3"].Validating = false;
            setupParameters["SelectedReductionParameter"].Validating = false;
            for (BACalculation.SuppFunc function = BACalculation.SuppFunc.L1; function < BACalculation.SuppFunc.L1andL2; function++)
            {
                setupParameters["RelationSelector" + function.ToString()].Validating = false;
            }

            GeneratorSetupParameterGroup tempGeneratorBALSetupParameterGroup = new GeneratorSetupParameterGroup(lm, false);
            tempGeneratorBALSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempGeneratorBALSetupParameterGroup);
            GeneratorSetupParameterGroup tempGeneratorSetupParameterGroup = new GeneratorSetupParameterGroup(lm);
            tempGeneratorSetupParameterGroup.ConnectTo(setupParameters);
            openSetupFile.AddGroup(tempGeneratorSetupParameterGroup);
            // parameterGroups returns the file's group list to the caller.
            parameterGroups = openSetupFile.Groups;

            try
            {
                // All groups added above are filled in one read.
                openSetupFile.ReadFromStorageSetup();
            }
            catch (Exception ex)
            {
                string exceptionText = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(exceptionText);
                throw new System.InvalidOperationException(exceptionText, ex);
            }
            finally
            {
                // The file is closed whether or not the read succeeded.
                if (closeAfterRead)
                    openSetupFile.Close();
            }

            // Automatic localization is removed from every temporary group after the read.
            tempSystemSaveParameterGroup.RemoveAutoLocalization();
            tempBasicEnvSetupParameterGroup.RemoveAutoLocalization();
            tempInputParameterGroup.RemoveAutoLocalization();
            tempInputParameterGroupCh2.RemoveAutoLocalization();
            tempOutputParameterGroup.RemoveAutoLocalization();
            tempTransducerParameterGroup.RemoveAutoLocalization();
            tempTransducerParameterGroupCh2.RemoveAutoLocalization();
            tempSoundRecordSetupParamBAGroup.RemoveAutoLocalization();
            tempBuildingAcousticsSetupParameterGroup.RemoveAutoLocalization();
            tempGeneratorBALSetupParameterGroup.RemoveAutoLocalization();
            tempGeneratorSetupParameterGroup.RemoveAutoLocalization();
        }
        /// <summary>
        /// Loads a setup file, when the machine is on.
        /// Used when loading e.g. after load setup file, true is also passed when loading a project.
        /// </summary>
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {

            // Loads a setup file into the running model. The machine is stopped and reinitialized,
            // and wind screen parameters are disconnected during the read. Frequency and selection
            // validation are disabled during the read. Afterwards, frequency validation and full
            // scale are restored, but selection validation stays off until
            // EnableSelectionParametersValidation runs.
            IStorageOpenSetup openSetupFile = null;
            if (setupFile == null)
                throw new ArgumentNullException("SetupFile",
                    "BasicEnvModel.LoadSetup - a setup file must be specified");

            // Wind screen parameters are disconnected before the read and reconnected on every
            // exit path.
            this.measurementMachine.DisconnectWindScreenParameters();
            this.measurementMachine.Stop();
            this.measurementMachine.ReInitialize(suspend);
            bool closeAfterRead = false;
            try
            {
                openSetupFile = (IStorageOpenSetup)setupFile.Open(System.IO.FileAccess.Read);
                closeAfterRead = true;
            }
            catch (Exception ex)
            {
                string exceptionText = String.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(exceptionText);
                // When opening fails, the wind screen connection is restored before throwing.
                this.measurementMachine.ConnectWindScreenParameters();
                throw new System.InvalidOperationException(exceptionText, ex);
            }

            //add the groups
            openSetupFile.AddGroup(this.setupParameterGroup);
            openSetupFile.AddGroup(this.inputParameterGroup);
            openSetupFile.AddGroup(this.inputParameterGroupCh2);

            openSetupFile.AddGroup(this.outputParameterGroup);

            openSetupFile.AddGroup(this.soundRecordingParameterGroup);
            // Transducer groups are read only on request.
            if (loadTransducer)
            {
                openSetupFile.AddGroup(model.TransducerParameterGroup);
                openSetupFile.AddGroup(model.TransducerParameterGroupCh2);
            }
            openSetupFile.AddGroup(this.buildingAcousticsSetupParameterGroup);
            openSetupFile.AddGroup(this.generatorSetupParameterGroupBAL);
            openSetupFile.AddGroup(this.generatorSetupParameterGroup);
            try
            {
                // Both validations are disabled inside the try, so the finally also runs if the
                // read fails.
                DisableFrequencyParameterValidation();
                DisableSelectionParametersValidation();

                openSetupFile.ReadFromStorageSetup();
            }
            catch (Exception ex)
            {
                string exceptionText = String.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(exceptionText);
                throw new System.InvalidOperationException(exceptionText, ex);
            }
            finally
            {
                // Full scale is refreshed for both channels before frequency validation is
                // re-enabled.
                if (closeAfterRead)
                    openSetupFile.Close();
                this.measurementMachine.ConnectWindScreenParameters();
                this.measurementMachine.UpdateFullScale(TChannels.Ch1);
                this.measurementMachine.UpdateFullScale(TChannels.Ch2);
                EnableFrequencyParameterValidation();
            }
        }

        /// <summary>
        /// Records template identity; the application description includes the version the model
        /// reports under the key "BZ7228".
        /// </summary>
        protected override void RegisterTemplateType()
        {
            this.templateType = TemplateModelTemplateType;
            this.templateTypeName = TemplateModelTemplateTypeName;
            this.templateTypeVersion = TemplateModelTemplateTypeVersion;
            this.applicationDescription = "BZ7228 Version " + this.model.VersionInformation["BZ7228"];
        }
        #endregion // Internal methods
        #region Template properties
        internal static string TemplateModelTemplateType
        {
            get
            {
                // FullName plus ", " plus the assembly's full name is the assembly-qualified form
                // that Type.GetType accepts.
                Type t = typeof(BAModel);
                return t.FullName + ", " + t.Assembly.FullName;
            }
        }

        internal static string TemplateModelTemplateTypeName
        {
            get
            {
                // Short template type name stored with projects.
                return "BA";
            }
        }

        internal static string TemplateModelTemplateTypeVersion
        {
            get
            {
                // Template type version string.
                return "0.1";
            }
        }

        // Create saveParameters
        public static void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters, IParameterCollection saveParametersLeq, IParameterCollection saveParametersRT,
            IParameterCollection extraSaveParameters, IParameterCollection updateAxisDescriptorParameters)
        {
            // Everything is created by CreateExtraSaveParameters with the same arguments.
            CreateExtraSaveParameters(model, parameters, outputParameters, saveParametersLeq, saveParametersRT, extraSaveParameters, updateAxisDescriptorParameters);
        }

        /// <summary>
        /// Creates the saved output parameters and places each in the right subset. Time data goes
        /// to parameters, Leq to saveParametersLeq, reverberation data to saveParametersRT, and
        /// transducer data to extraSaveParameters. Array-valued ones are also added to
        /// updateAxisDescriptorParameters.
        /// </summary>
        public static void CreateExtraSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters,
            IParameterCollection saveParametersLeq, IParameterCollection saveParametersRT,
            IParameterCollection extraSaveParameters, IParameterCollection updateAxisDescriptorParameters)
        {

            // Time data for SLM
            IParameter parameter;
            // Elapsed time; its undefined value is TimeSpan.Zero.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ElapsedTime", 0, ParameterDataType.TimeSpan, null, null);
            parameter.UndefinedValue = TimeSpan.Zero;
            model.Localization.Localize(parameter, parameter.Name);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject(parameter.Name);

            // StartDateTime, StopDateTime and CalibrationTime share one undefined value.
            DateTimeZone dtz = new DateTimeZone(DateTime.MinValue, PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.GetTimeZoneByIndex(1), false);
            // StartDateTime, StopDateTime and CalibrationTime use the same dtz instance as
            // undefined value.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "StartDateTime", 0, ParameterDataType.DateTimeZone, null, null);
            parameter.UndefinedValue = dtz;
            model.Localization.Localize(parameter, parameter.Name);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject(parameter.Name);

            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "StopDateTime", 0, ParameterDataType.DateTimeZone, null, null);
            parameter.UndefinedValue = dtz;
            model.Localization.Localize(parameter, parameter.Name);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject(parameter.Name);

            // Leq and its status are rank 1 arrays in hundredths of a dB, shown in dB.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, saveParametersLeq, outputParameters, "Leq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, saveParametersLeq, outputParameters, "LeqStatus", 1, ParameterDataType.Int32, null, null);
            updateAxisDescriptorParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, saveParametersRT, outputParameters, "ReverberationDecay", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(parameter);
            // The decay array skips validation and always raises updates, even for equal values.
            parameter.Validating = false;
            parameter.AlwaysUpdate = true;

            // Arrays
            for (int index = 0; index < BuildingAcousticsSetupParameterGroup.rtInternalParamNames.Length; index++)
            {
                // NoneName entries in the name list are skipped.
                string name = BuildingAcousticsSetupParameterGroup.rtInternalParamNames[index];
                if (name != BAModel.NoneName)
                {
                    // Each name gets values in hundredths, a Status array and a Regression array,
                    // all unvalidated and always updated.
                    parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, saveParametersRT, outputParameters, name, 1,
                        ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units);
                    updateAxisDescriptorParameters.Add(parameter);
                    parameter.Validating = false;
                    parameter.AlwaysUpdate = true;

                    parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, saveParametersRT, outputParameters, name + "Status", 1, ParameterDataType.Int32, null, null);
                    updateAxisDescriptorParameters.Add(parameter);
                    parameter.Validating = false;
                    parameter.AlwaysUpdate = true;

                    parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, saveParametersRT, outputParameters, name + "Regression", 1,
                        ParameterDataType.Int16, null, null);
                    updateAxisDescriptorParameters.Add(parameter);
                    parameter.Validating = false;
                    parameter.AlwaysUpdate = true;
                }
            }

            #region Electro acoustical parameters : TransducerId , sens , sens time , preamp + FSL save parameters
            // Transducer serial numbers, sensitivity, calibration time and shadow levels are saved
            // with every function.
            IParameter electroAcousticalParameter;
            // TransducerId
            electroAcousticalParameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, extraSaveParameters,
                            outputParameters, "TransducerSerialNo", 0, ParameterDataType.String, null, null);
            BasicEnvModel.AddBasicEnvUserObjectInfo(electroAcousticalParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            model.Localization.Localize(electroAcousticalParameter, electroAcousticalParameter.Name);

            // Microfon sensitivity
            electroAcousticalParameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, extraSaveParameters,
                            outputParameters, "CalibrationSensitivity", 0, ParameterDataType.Double, ModelUnits.UnitVPerPa,
                            ModelUnits.UnitmVPerPa);
            BasicEnvModel.AddBasicEnvUserObjectInfo(electroAcousticalParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            model.Localization.Localize(electroAcousticalParameter, electroAcousticalParameter.Name);

            // Sensitivity time
            electroAcousticalParameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, extraSaveParameters,
                            outputParameters, "CalibrationTime", 0, ParameterDataType.DateTimeZone, null, null);
            electroAcousticalParameter.UndefinedValue = dtz;
            BasicEnvModel.AddBasicEnvUserObjectInfo(electroAcousticalParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            model.Localization.Localize(electroAcousticalParameter, electroAcousticalParameter.Name);

            // Preamplifier name serial id
            electroAcousticalParameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, extraSaveParameters,
                            outputParameters, "TransducerPreampSerialNo", 0, ParameterDataType.String, null, null);
            BasicEnvModel.AddBasicEnvUserObjectInfo(electroAcousticalParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            model.Localization.Localize(electroAcousticalParameter, electroAcousticalParameter.Name);

            // Full scale shadow FSLShadow
            electroAcousticalParameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, extraSaveParameters,
                            outputParameters, "FullScaleLevelShadow", 0, ParameterDataType.Double, ModelUnits.UnitdB,
                            ModelUnits.UnitdB);
            BasicEnvModel.AddBasicEnvUserObjectInfo(electroAcousticalParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            // The shadow full scale level is undefined at 140.0 and uses FullScaleLevel's
            // localized name.
            electroAcousticalParameter.UndefinedValue = 140.0;
            ((BasicEnvUserObject)((UserObject)electroAcousticalParameter.UserObject).SpecificUserObject).BaseLocalName = "FullScaleLevel";
            model.Localization.Localize(electroAcousticalParameter, "FullScaleLevel");

            // Max input level shadow MILShadow
            electroAcousticalParameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, extraSaveParameters,
                            outputParameters, "MaxInputLevelShadow", 0, ParameterDataType.Double, ModelUnits.UnitdB,
                            ModelUnits.UnitdB);
            BasicEnvModel.AddBasicEnvUserObjectInfo(electroAcousticalParameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
            // Same handling for the max input level shadow.
            electroAcousticalParameter.UndefinedValue = 140.0;
            ((BasicEnvUserObject)((UserObject)electroAcousticalParameter.UserObject).SpecificUserObject).BaseLocalName = "MaxInputLevel";
            model.Localization.Localize(electroAcousticalParameter, "MaxInputLevel");

            #endregion
        }

        /// <summary>
        /// Creates new parameters in parametersClone with the same names, data types and validation
        /// flags. Rank becomes 1 for any array, otherwise 0. Values are not copied.
        /// </summary>
        public void CreateParametersClone(IParameterCollection parameters, IParameterCollection parametersClone)
        {
            int numberOfNonDataParameters = parameters.Count;

            for (int i = 0; i < numberOfNonDataParameters; i++)
            {
                IParameter curParameter = parameters[i];
                string name = curParameter.Name;
                DataType dataType = parameters[i].DataFormatDataType;
                // A rank of 2 or more still becomes 1.
                int rank = parameters[i].Rank > 0 ? 1 : 0;
                IParameter parameter = ParameterFactory.CreateParameter(name, dataType, rank, false);
                parameter.UserObject = new UserObject();
                ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject(name);
                parameter.Validating = parameters[i].Validating;
                parameter.AlwaysUpdate = parameters[i].AlwaysUpdate;
                parametersClone.Add(parameter);
            }

        }

        /// <summary>
        /// Adds the save parameters of one function to parameters. Band and extra parameters are
        /// added for all functions, RT only for T2, and Leq for L1, L2 and B2. For L1 the 6 dB rule
        /// is then applied to the Leq status.
        /// </summary>
        public void FunctionSaveParameters(BACalculation.SuppFunc function, IParameterCollection parameters)
        {
            // All (band)
            foreach (IParameter parameter in this.saveParameters)
            {
                parameters.Add(parameter);
            }

            foreach (IParameter parameter in this.extraSaveParameters)
            {
                parameters.Add(parameter);
            }

            // only for T2
            if (function == BACalculation.SuppFunc.T2)
            {
                foreach (IParameter parameter in this.saveParametersRT)
                {
                    parameters.Add(parameter);
                }
            }
            // else (...only for L1,L2,B2)
            else if ((function == BACalculation.SuppFunc.L1) || (function == BACalculation.SuppFunc.L2) || (function == BACalculation.SuppFunc.B2))
            {
                foreach (IParameter parameter in this.saveParametersLeq)
                {
                    parameters.Add(parameter);
                }
            }
            else
            {
                // Any other function value, including L1andL2, throws.
                throw new System.InvalidProgramException("Function L1andL2 not valid");
            }

            // only for L1
            if (function == BACalculation.SuppFunc.L1)
            {
                // For L1 the status is checked against the 6 dB rule and written back to the
                // LeqStatus parameter.
                short[] dataSave = (short[])parameters["Leq"].Value;
                int[] statusSave = (int[])parameters["LeqStatus"].Value;
                this.BAPostProcessing.CheckFor6dBRule(dataSave, statusSave);
                parameters["LeqStatus"].Value = statusSave;
            }
        }

        /// <summary>
        /// Adds the room average parameters of one function; other function values add nothing.
        /// </summary>
        public void FunctionRoomAverageParameters(BACalculation.SuppFunc function, IParameterCollection parameters)
        {
            switch (function)
            {
                case (BACalculation.SuppFunc.L1):
                    foreach (IParameter parameter in this.roomParametersL1)
                    {
                        parameters.Add(parameter);
                    }
                    break;
                case (BACalculation.SuppFunc.L2):
                    foreach (IParameter parameter in this.roomParametersL2)
                    {
                        parameters.Add(parameter);
                    }
                    break;
                case (BACalculation.SuppFunc.B2):
                    foreach (IParameter parameter in this.roomParametersB2)
                    {
                        parameters.Add(parameter);
                    }
                    break;
                case (BACalculation.SuppFunc.T2):
                    // Create Parameter Array for save with dimensions for band and source receiver
                    foreach (IParameter parameter in this.roomParametersT2)
                    {
                        parameters.Add(parameter);
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates the unsaved output parameters: live levels, the machine state, relation spectra,
        /// room averages, reduction results, T2 per-name results, full scale levels for both
        /// channels, per-source arrays and overload flags. Room and reduction parameters also go to
        /// the matching lists.
        /// </summary>
        public static void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters,
            IParameterCollection roomParametersL1, IParameterCollection roomParametersL2, IParameterCollection roomParametersB2, IParameterCollection roomParametersT2,
            IParameterCollection reductionParameters, IParameterCollection updateAxisDescriptorParameters)
        {

            // Time weights and time weighted values
            BasicEnvModel.CreateNoSaveParameters(model, parameters, outputParameters);
            // Live level values on top of the base no-save parameters.
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LACF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100,
            ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "LCZF(100ms)", 0, ParameterDataType.Int16, ModelUnits.UnitdB100,
            ModelUnits.UnitdB);

            string measurementMachineName = "MeasurementMachine";

            int measurementMachineType = 10;
            // The sixteen States values form the value domain; CommandAllowed casts this parameter
            // back to States.
            object[] measurementMachineValueDomainList =
                new object[] 
                            { 
                                States.Halted,
                                States.Running,
                                States.Paused,
                                States.AutorangeEnding,
                                States.Autorange,
                                States.Escape,
                                States.BuildUp,
                                States.Stopped,
                                States.wfpause,
                                States.Stored,
                                States.wfpauseStore,
						        States.PausedBeforeStore,
                                States.wfstore,
                                States.ptReached,
                                States.WaitForTrigger,
                                States.RunningCalib
                            };
            IParameter parameter;
            // Starts undefined and always raises updates, even when set to the same state.
            parameter = ParameterFactory.CreateScalarParameter(measurementMachineName, (ParameterDataType)measurementMachineType, measurementMachineValueDomainList);
            parameter.UserObject = new UserObject();
            if (model != null) model.Localization.Localize(parameter, parameter.Name);
            parameter.Undefined = true;
            parameter.AlwaysUpdate = true;
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            parameters.Add(parameter);
            outputParameters.Add(parameter);
            // Progress indicator starting at false.
            parameter = ParameterFactory.CreateScalarParameter("ProgressIndicator", ParameterDataType.Boolean);
            parameter.UserObject = new UserObject();
            if (model != null) model.Localization.Localize(parameter, parameter.Name);
            parameter.ValueBoolean = false;
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject();
            parameters.Add(parameter);
            outputParameters.Add(parameter);

            // Parameters with band dimension, used in post processing to calculate average levels in Duplex mode
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // Create Parameter Array for Spectrum/Statuses
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1RelationSpectrum", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2RelationSpectrum", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "B2RelationSpectrum", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1RelationStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2RelationStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "B2RelationStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1RoomAverage", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2RoomAverage", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "B2RoomAverage", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1RoomAverageStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2RoomAverageStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "B2RoomAverageStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // The Save variants go to the room lists and the axis descriptors and take the base
            // names without "Save" as their names.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1RoomAverageSave", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            roomParametersL1.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject("L1RoomAverage");
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2RoomAverageSave", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            roomParametersL2.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject("L2RoomAverage");
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "B2RoomAverageSave", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            roomParametersB2.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject("B2RoomAverage");

            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1RoomAverageSaveStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            roomParametersL1.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject("L1RoomAverageStatus");
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2RoomAverageSaveStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            roomParametersL2.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject("L2RoomAverageStatus");
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "B2RoomAverageSaveStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            roomParametersB2.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            ((UserObject)parameter.UserObject).SpecificUserObject = new BasicEnvUserObject("B2RoomAverageStatus");

            // Combined L1/L2 and L2/B2 room averages with status.
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1L2RoomAverage", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2B2RoomAverage", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L1L2RoomAverageStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "L2B2RoomAverageStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // Parameters for Reduction of sound pressure level
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReductionSpectrum", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            reductionParameters.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReductionSpectrumStatus", 1, ParameterDataType.Int32, null, null);
            reductionParameters.Add(parameter);
            updateAxisDescriptorParameters.Add(parameter);

            // Scalar reduction status and three rating values.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReductionStatus", 0, ParameterDataType.Int32, null, null);
            reductionParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReductionRatingVP1", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            reductionParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReductionRatingVP2", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            reductionParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReductionRatingVP3", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            reductionParameters.Add(parameter);
            // The reference curve spectrum is created but not added to reductionParameters.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "RefCurveReductionSpectrum", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            // Parameters for T2 result for save
            foreach (string param in BuildingAcousticsSetupParameterGroup.rtInternalParamNames)
            {
                // Relation spectrum and status for each reverberation name except NoneName.
                if (param != BAModel.NoneName)
                    BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, param + "RelationSpectrum", 1, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units);
                if (param != BAModel.NoneName)
                    BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, param + "RelationStatus", 1, ParameterDataType.Int32, null, null);
            }

            // Finally the T2 room average, not saved
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "ReverberationDecayRoomAverage", 1, ParameterDataType.Int16, ModelUnits.Units100, ModelUnits.Units);
            // Decay room average, first in the T2 room list, followed by each name's average,
            // status and regression.
            roomParametersT2.Add(parameter);
            foreach (string param in BuildingAcousticsSetupParameterGroup.rtInternalParamNames)
            {
                if (param != BAModel.NoneName)
                {
                    parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, param + "RoomAverage", 1, ParameterDataType.Int16,
                        ModelUnits.Units100, ModelUnits.Units);
                    BasicEnvModel.AddBasicEnvUserObjectInfo(parameter, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow);
                    BasicEnvModel.AddUserObjectInfo(parameter, param + "RoomAverage", "", "");
                    ((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName = parameter.Name;
                    roomParametersT2.Add(parameter);

                    parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, param + "RoomAverageStatus", 1, ParameterDataType.Int32, null, null);
                    roomParametersT2.Add(parameter);
                    parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, param + "RoomAverageRegression", 1, ParameterDataType.Int16, null, null);
                    roomParametersT2.Add(parameter);
                }
            }

            // Parameters for display
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "RelationsLoaded", 0, ParameterDataType.Boolean, null, null);
            // Always updates and starts defined as false.
            parameter.AlwaysUpdate = true;
            parameter.Undefined = false;
            parameter.Value = false;

            // Full scale level for channel 1, undefined at 140.0 dB; the constructor hooks
            // AfterChange on it.
            IParameter fullScaleLevel = ParameterFactory.CreateScalarParameter("FullScaleLevel", ParameterDataType.Double);
            fullScaleLevel.UnitOutput = ModelUnits.UnitdB;
            fullScaleLevel.UserObject = new UserObject();
            fullScaleLevel.Validating = false;
            fullScaleLevel.UndefinedValue = 140.0;
            fullScaleLevel.AlwaysUpdate = true;
            ((UserObject)fullScaleLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(fullScaleLevel.Name);
            if (model != null) model.Localization.Localize(fullScaleLevel, fullScaleLevel.Name);
            parameters.Add(fullScaleLevel);
            outputParameters.Add(fullScaleLevel);

            // Max input level for channel 1, undefined at 140.0 dB.
            IParameter maxInputLevel = ParameterFactory.CreateScalarParameter("MaxInputLevel", ParameterDataType.Double);
            maxInputLevel.Unit = ModelUnits.UnitdB;
            maxInputLevel.UnitOutput = ModelUnits.UnitdB;
            maxInputLevel.UserObject = new UserObject();
            maxInputLevel.Validating = false;
            maxInputLevel.UndefinedValue = 140.0;
            ((UserObject)maxInputLevel.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel.Name);
            if (model != null) model.Localization.Localize(maxInputLevel, maxInputLevel.Name);
            parameters.Add(maxInputLevel);
            outputParameters.Add(maxInputLevel);

            // Channel 2 variants are named with Model.ChannelName(TChannels.Ch2) appended.
            IParameter fullScaleLevel2 = ParameterFactory.CreateScalarParameter(
                "FullScaleLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            fullScaleLevel2.UnitOutput = ModelUnits.UnitdB;
            fullScaleLevel2.UserObject = new UserObject();
            fullScaleLevel2.Validating = false;
            fullScaleLevel2.UndefinedValue = 140.0;
            fullScaleLevel2.AlwaysUpdate = true;
            ((UserObject)fullScaleLevel2.UserObject).SpecificUserObject = new BasicEnvUserObject(fullScaleLevel2.Name);
            if (model != null) model.Localization.Localize(fullScaleLevel2, fullScaleLevel2.Name);
            parameters.Add(fullScaleLevel2);
            outputParameters.Add(fullScaleLevel2);

            IParameter maxInputLevel2 = ParameterFactory.CreateScalarParameter(
                "MaxInputLevel" + Model.ChannelName(TChannels.Ch2), ParameterDataType.Double);
            maxInputLevel2.Unit = ModelUnits.UnitdB;
            maxInputLevel2.UnitOutput = ModelUnits.UnitdB;
            maxInputLevel2.UserObject = new UserObject();
            maxInputLevel2.Validating = false;
            maxInputLevel2.UndefinedValue = 140.0;
            ((UserObject)maxInputLevel2.UserObject).SpecificUserObject = new BasicEnvUserObject(maxInputLevel2.Name);
            if (model != null) model.Localization.Localize(maxInputLevel2, maxInputLevel2.Name);
            parameters.Add(maxInputLevel2);
            outputParameters.Add(maxInputLevel2);

            #region adding a few 'this is a trafic noise measurement' and 'this is a dual channel measurement' extra output parameters

            // Ten iterations create names S1 to S10, e.g. "S3L1L2Status", each with L1, L2, L1L2
            // and their status arrays.
            for (int i = 0; i < 10; i++)
            {
                int iterationInt= i + 1;
                string iteration = iterationInt.ToString();
                parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "S" + iteration + "L1", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
                updateAxisDescriptorParameters.Add(parameter);
                parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "S" + iteration + "L2", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
                updateAxisDescriptorParameters.Add(parameter);
                parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "S" + iteration + "L1L2", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
                updateAxisDescriptorParameters.Add(parameter);
                parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "S" + iteration + "L1Status", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
                updateAxisDescriptorParameters.Add(parameter);
                parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "S" + iteration + "L2Status", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
                updateAxisDescriptorParameters.Add(parameter);
                parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "S" + iteration + "L1L2Status", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
                updateAxisDescriptorParameters.Add(parameter);
            }

            // DLeq and Dtr arrays with status.
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "DLeq", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "Dtr", 1, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "DLeqStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(parameter);
            parameter = BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "DtrStatus", 1, ParameterDataType.Int32, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            updateAxisDescriptorParameters.Add(parameter);

            #endregion

            #region MomentaryOverload

            string name = "MomentaryOverload";
            short type = (short)ParameterDataType.Boolean;
            // Momentary overload starts undefined with undefined value false; LoadFromProject sets
            // it to false.
            IParameter boolParameter = ParameterFactory.CreateScalarParameter(name, (ParameterDataType)type, false, true);
            boolParameter.UserObject = new UserObject();
            boolParameter.UndefinedValue = false;
            boolParameter.Value = false;
            boolParameter.Validating = false;
            boolParameter.Undefined = true;
            ((UserObject)boolParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(boolParameter.Name);
            parameters.Add(boolParameter);
            outputParameters.Add(boolParameter);
            // Persistent overload flag.
            name = "PersistentOverload";
            type = (short)ParameterDataType.Boolean;
            boolParameter = ParameterFactory.CreateScalarParameter(name, (ParameterDataType)type, false, true);
            boolParameter.UserObject = new UserObject();
            ((UserObject)boolParameter.UserObject).SpecificUserObject = new BasicEnvUserObject(boolParameter.Name);
            parameters.Add(boolParameter);
            outputParameters.Add(boolParameter);
            #endregion
        }

        /// <summary>
        /// After the base handling, value or undefined changes of a full scale level on a valid
        /// channel are copied into the shadow parameters. MaxInputLevelShadow takes the value of
        /// the parameter named "MaxInputLevel".
        /// </summary>
        protected override void FullScaleLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            base.FullScaleLevelAfterChangeHandler(sender, eventArgs);

            IParameter param = sender as IParameter;
            // The sender must be an IParameter; anything else is ignored.
            if (param == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:

                    // The channel is derived from the sender's name, so one handler serves both
                    // channels.
                    TChannels channel = Model.GetChannel(param.Name);

                    if (this.model.ValidChannelUsed(channel))
                    {
                        this.model.OutputParameters["FullScaleLevelShadow"].Value = param.ValueDouble;
                        this.model.OutputParameters["MaxInputLevelShadow"].Value = this.model.OutputParameters["MaxInputLevel"].ValueDouble;
                    }
                    break;
            }
        }
        #endregion // Template properties
        #region Internal properties

        /// <summary>
        /// Properties returning the collections built in the constructor.
        /// </summary>
        [CLSCompliant(false)]
        public IParameterCollection SaveParametersAll
        {
            get { return this.saveParametersAll; }
        }

        [CLSCompliant(false)]
        public BAPostProcessing BAPostProcessing
        {
            get { return this.baPostProcessing; }
        }
        [CLSCompliant(false)]
        public IParameterCollection RoomParametersL1
        {
            get { return this.roomParametersL1; }
        }

        [CLSCompliant(false)]
        public IParameterCollection RoomParametersL2
        {
            get { return this.roomParametersL2; }
        }

        [CLSCompliant(false)]
        public IParameterCollection RoomParametersB2
        {
            get { return this.roomParametersB2; }
        }

        [CLSCompliant(false)]
        public IParameterCollection RoomParametersT2
        {
            get { return this.roomParametersT2; }
        }

        [CLSCompliant(false)]
        public IParameterCollection ReductionParameters
        {
            get { return this.reductionParameters; }
        }

        [CLSCompliant(false)]
        public IParameterCollection UpdateAxisDescriptorParameters
        {
            get { return this.updateAxisDescriptorParameters; }
        }
        #endregion
        /// <summary>
        /// Maps a function name to its enum value; unknown names give NoOfFuncs, which callers
        /// treat as no function.
        /// </summary>
        public BACalculation.SuppFunc ParseFunction(string name)
        {
            switch (name)
            {
                case "L1":
                    return BACalculation.SuppFunc.L1;
                case "L2":
                    return BACalculation.SuppFunc.L2;
                case "B2":
                    return BACalculation.SuppFunc.B2;
                case "T2":
                    return BACalculation.SuppFunc.T2;
                case "L1andL2":
                    return BACalculation.SuppFunc.L1andL2;
                default:
                    return BACalculation.SuppFunc.NoOfFuncs;
            }
        }
        /// <summary>
        /// Rebuilds the selector list for the working project and the selected function. For
        /// planned level measurements the L1 and L2 selectors jump to their first list entry, and
        /// for planned T2 the T2 selector does.
        /// </summary>
        public void UpdateRelationSelectorValueDomainAndReset()
        {
            IPersistentDataFunctionProject fProject = (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;
            BACalculation.SuppFunc function = (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;
            UpdateRelationSelectorValueDomain(fProject, function);
            if (((MeasurementMachineBA)this.measurementMachine).Planned(BACalculation.SuppFunc.L1))
            {
                IParameter levelParameter = this.model.SetupParameters["RelationSelector" + BACalculation.SuppFunc.L1.ToString()];
                // Takes the text of the first entry of the selector's value domain.
                levelParameter.ValueString = levelParameter.ValueDomain.List[0].Text;
                levelParameter = this.model.SetupParameters["RelationSelector" + BACalculation.SuppFunc.L2.ToString()];
                levelParameter.ValueString = levelParameter.ValueDomain.List[0].Text;
            }
            if (((MeasurementMachineBA)this.measurementMachine).Planned(BACalculation.SuppFunc.T2))
            {
                IParameter reverbParameter = this.model.SetupParameters["RelationSelector" + BACalculation.SuppFunc.T2.ToString()];
                reverbParameter.ValueString = reverbParameter.ValueDomain.List[0].Text;
            }
        }
        /// <summary>
        /// Uses the working project and the BAFunction setting.
        /// </summary>
        public IParameter UpdateRelationSelectorValueDomain()
        {
            IPersistentDataFunctionProject fProject = (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;
            BACalculation.SuppFunc function = (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;
            return UpdateRelationSelectorValueDomain(fProject, function);
        }
        /// <summary>
        /// Uses the working project with an explicit function.
        /// </summary>
        public IParameter UpdateRelationSelectorValueDomain(BACalculation.SuppFunc function)
        {
            IPersistentDataFunctionProject fProject = (IPersistentDataFunctionProject)this.model.SetupParameters["WorkingProject"].Value;
            return UpdateRelationSelectorValueDomain(fProject, function);
        }
        /// <summary>
        /// Replaces a function's relation selector list and picks its value. L1andL2 shares L1's
        /// selector. Planned functions list every planned S#R# name plus "SxRy"/"SzRy". Unplanned
        /// ones list the project's relations. Returns null for a missing project or NoOfFuncs.
        /// </summary>
        private IParameter UpdateRelationSelectorValueDomain(IPersistentDataFunctionProject project, BACalculation.SuppFunc function)
        {
            // if no project or if function is unknown then do nothing
            if ((project == null) || (function == BACalculation.SuppFunc.NoOfFuncs))
                return null;
            // Change domains to the same values as 'SxRy'
            if (BACalculation.SuppFunc.L1andL2 == function)
                function = BACalculation.SuppFunc.L1;
            // Relation names in the project are looked up with this text.
            string functionString = function.ToString();
            IParameter relation = this.model.SetupParameters["RelationSelector" + functionString];
            // The first element of the value domain is the explicit list whose values get
            // replaced.
            IValueDomainExplicitList list = (IValueDomainExplicitList)relation.ValueDomain.Elements[0];
            object[] values = null;
            IPersistentDataRelationCollection srcRelations = project.Functions[functionString].Relations;
            bool hasSxRyMeasDefined = false;
            bool hasSzRyMeasDefined = false;
            string measNameSxRy = "";
            string measNameSzRy = "";
            // Records whether "SxRy" and "SzRy" relations exist and their measurement names, used
            // below to place them in the list.
            if ((srcRelations.Count > 0) && (srcRelations["SxRy"] != null))
            {
                hasSxRyMeasDefined = true;
                measNameSxRy = srcRelations["SxRy"].MeasurementName;
            }
            if ((srcRelations.Count > 0) && (srcRelations["SzRy"] != null))
            {
                hasSzRyMeasDefined = true;
                measNameSzRy = srcRelations["SzRy"].MeasurementName;
            }
            int listSize = 0;
            // Save old value
            string oldValue = relation.ValueString;
            // Check  for meas name possible changed?
            string defaultValue = "";
            int i;
            // When "SxRy" was selected but no such relation exists, the entry before it in the old
            // list becomes the new value. With [S1R1, S1R2, SxRy] that is S1R2. A match at index 0
            // or 1 gives no default.
            if (oldValue == "SxRy" && !hasSxRyMeasDefined)
            {
                for (i = 0; i < list.ListValues.Length; i++)
                {
                    if (((string)list.ListValues[i] == oldValue) && (i > 1))
                    {
                        defaultValue = (string)list.ListValues[i - 1];
                        break;
                    }
                }
            }
            // Same rule for "SzRy".
            if (oldValue == "SzRy" && !hasSzRyMeasDefined)
            {
                for (i = 0; i < list.ListValues.Length; i++)
                {
                    if (((string)list.ListValues[i] == oldValue) && (i > 1))
                    {
                        defaultValue = (string)list.ListValues[i - 1];
                        break;
                    }
                }
            }
            // Planned lists are built from the configured source and position counts.
            if (IsPlanned(function))
            {
                // Works for Planned
                //--------------------------
                int roomAverage = 0;
                int noOfSources = 0;
                // B2 is never planned, so only L1, L2 and T2 set counts.
                switch (function)
                {
                    case BACalculation.SuppFunc.L1:
                        roomAverage = this.model.SetupParameters["NoOfL1PerSource"].ValueInt32;
                        noOfSources = this.model.SetupParameters["NoOfLevelSources"].ValueInt32;
                        break;
                    case BACalculation.SuppFunc.L2:
                        roomAverage = this.model.SetupParameters["NoOfL2PerSource"].ValueInt32;
                        noOfSources = this.model.SetupParameters["NoOfLevelSources"].ValueInt32;
                        break;
                    case BACalculation.SuppFunc.T2:
                        roomAverage = this.model.SetupParameters["NoOfT2PerSource"].ValueInt32;
                        noOfSources = this.model.SetupParameters["NoOfReverbSources"].ValueInt32;
                        break;
                }

                // Example: 2 sources and 3 positions give 6 names, one more slot when SxRy exists
                // and one more for SzRy.
                listSize = noOfSources * roomAverage;
                if (hasSxRyMeasDefined)
                    listSize++;
                if (hasSzRyMeasDefined)
                    listSize++;
                // A zero size still gets one slot.
                values = new object[listSize > 0 ? listSize : 1];
                int valueIndex = 0;

                // "SxRy" is the first entry until the loops overwrite it.
                values[valueIndex] = "SxRy";
                IParameter MeasFlow = null;
                if (project != null)
                {
                    // i2 restarts at 1 for each source in the source-major loop.
                    int i2 = 1; // Measurement index

                    if (function == BACalculation.SuppFunc.T2)
                        MeasFlow = this.model.SetupParameters["ReverbMeasFlow"];
                    else
                        MeasFlow = this.model.SetupParameters["LevelMeasFlow"];

                    // SourcesFirst and ReceiversFirst both give source-major order; any other flow
                    // gives receiver-major order.
                    if ((MeasurementFlow)MeasFlow.Value == MeasurementFlow.SourcesFirst || (MeasurementFlow)MeasFlow.Value == MeasurementFlow.ReceiversFirst)
                    {
                        // Forehere: In and sort order = S1R1,S1R2,S1R3,S2R1,S2R2,S2R3 (Src1 is line 0)
                        for (int i3 = 0; i3 < noOfSources; i3++)  // Speaker
                        {
                            for (int i4 = 0; i4 < roomAverage; i4++) // Microphone
                            {
                                // After each name, "SxRy" or "SzRy" is inserted when its
                                // measurement name equals that name, placing it right after the
                                // relation it refers to.
                                string name = "S" + (i3 + 1).ToString() + "R" + i2.ToString();
                                i2++;
                                values[valueIndex] = name;
                                valueIndex++;
                                if (name == measNameSxRy)
                                {
                                    values[valueIndex] = "SxRy";
                                    valueIndex++;
                                }
                                if (name == measNameSzRy)
                                {
                                    values[valueIndex] = "SzRy";
                                    valueIndex++;
                                }
                            }
                            i2 = 1;
                        }
                    }
                    else  // RecAndSource= true
                    {
                        // Forehere: In and sort order = S1R1,S2R1,S1R2,S2R2,S1R3,S2R3 (Src1 is line 0)
                        for (int i3 = 0; i3 < roomAverage; i3++) // Microphone
                        {
                            for (int i4 = 0; i4 < noOfSources; i4++)  // Speaker
                            {
                                // In receiver-major order, positions form the outer loop.
                                string name = "S" + (i4 + 1).ToString() + "R" + (i3 + 1).ToString();
                                values[valueIndex] = name;
                                valueIndex++;
                                if (name == measNameSxRy)
                                {
                                    values[valueIndex] = "SxRy";
                                    valueIndex++;
                                }
                                if (name == measNameSzRy)
                                {
                                    values[valueIndex] = "SzRy";
                                    valueIndex++;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Works for unPlanned
                //--------------------------
                listSize = (project != null) ? srcRelations.Count : 0;
                // Unplanned lists have one entry per relation in the project, or a single "" when
                // there are none.
                values = new object[listSize > 0 ? listSize : 1];
                int valueIndex = 0;
                values[valueIndex] = "";
                if (project != null)
                {
                    for (int i5 = 0; i5 < srcRelations.Count; i5++)
                    {
                        // The relation names come in the project's own order.
                        values[valueIndex] = srcRelations[i5].Name;
                        valueIndex++;
                    }
                }
            }
            // Allways new value domain
            list.ListValues = values;
            // A fallback found above takes priority.
            if (defaultValue != "")
            {
                relation.Value = defaultValue;
            }
            else if (((listSize > 0) && (oldValue == "")) || (!relation.ValueDomain.Validate(oldValue)))
            {
                // The first entry is used when the old value was empty in a non-empty list, or
                // when the new domain rejects the old value.
                relation.Value = values[0];
            }
            else
            {
                // Otherwise the previous selection is kept.
                relation.Value = oldValue;
            }
            return relation;
        }
        /// <summary>
        /// T2 uses ReverbPlannedMeas, B2 is never planned, and all other functions use
        /// LevelPlannedMeas; 1 means planned.
        /// </summary>
        protected bool IsPlanned(BACalculation.SuppFunc function)
        {
            bool retVal = false;
            if (function == BACalculation.SuppFunc.T2)
                retVal = (1 == this.model.SetupParameters["ReverbPlannedMeas"].ValueInt32);
            else if (function != BACalculation.SuppFunc.B2)
                retVal = (1 == this.model.SetupParameters["LevelPlannedMeas"].ValueInt32);
            return retVal;
        }

        /// <summary>
        /// Compares the planned flag of the current setup with the project's, reverb for T2 and
        /// level otherwise. When they differ, the result is Planned if the current setup is not
        /// planned, else Unplanned.
        /// </summary>
        private BAModel.BASetupCompatibility BASetupCompatiblePlanned(IPersistentDataFunctionProject project, IPersistentDataFunction function)
        {
            ParameterCollection setupParameters = new ParameterCollection();
            ParameterCollection setupParametersFirstInGroup = new ParameterCollection();
            BasicEnvModel.LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);

            if (function.Name == "T2")
            {
                if (this.model.SetupParameters["ReverbPlannedMeas"].ValueInt32 != setupParametersFirstInGroup["ReverbPlannedMeas"].ValueInt32)
                {
                    if (this.model.SetupParameters["ReverbPlannedMeas"].ValueInt32 != 1)
                        return BAModel.BASetupCompatibility.Planned;
                    return BAModel.BASetupCompatibility.Unplanned;
                }
            }
            else
            {
                if (this.model.SetupParameters["LevelPlannedMeas"].ValueInt32 != setupParametersFirstInGroup["LevelPlannedMeas"].ValueInt32)
                {
                    if (this.model.SetupParameters["LevelPlannedMeas"].ValueInt32 != 1)
                        return BAModel.BASetupCompatibility.Planned;
                    return BAModel.BASetupCompatibility.Unplanned;
                }
            }
            return BAModel.BASetupCompatibility.Compatible;
        }

        /// <summary>
        /// Returns true when any of four BAL generator settings differs, compared as strings
        /// between the project's setup and the current one.
        /// </summary>
        private bool BASetupCompatibleGeneratorSetting(IPersistentDataFunctionProject project)
        {
            ParameterCollection setupParameters = new ParameterCollection();
            ParameterCollection setupParametersFirstInGroup = new ParameterCollection();
            BasicEnvModel.LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);
            string bal = "BAL";
            if (setupParametersFirstInGroup["GeneratorType" + bal].Value.ToString() != this.model.SetupParameters["GeneratorType" + bal].Value.ToString())
                return true;
            if (setupParametersFirstInGroup["NoiseType" + bal].Value.ToString() != this.model.SetupParameters["NoiseType" + bal].Value.ToString())
                return true;
            if (setupParametersFirstInGroup["NoiseLevel" + bal].Value.ToString() != this.model.SetupParameters["NoiseLevel" + bal].Value.ToString())
                return true;
            if (setupParametersFirstInGroup["SoundSourceEqualizationType" + bal].Value.ToString() != this.model.SetupParameters["SoundSourceEqualizationType" + bal].Value.ToString())
                return true;

            return false;
        }

        /// <summary>
        /// True when the number of level sources differs from the project's setup.
        /// </summary>
        private bool BASetupCompatibleNoOfSrc(IPersistentDataFunctionProject project)
        {
            bool retVal = false;
            ParameterCollection setupParameters = new ParameterCollection();
            ParameterCollection setupParametersFirstInGroup = new ParameterCollection();
            BasicEnvModel.LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);

            if (setupParametersFirstInGroup["NoOfLevelSources"].ValueInt32 != this.model.SetupParameters["NoOfLevelSources"].ValueInt32)
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// The first difference wins, checked in the order bandwidth, lower frequency, higher
        /// frequency; frequencies are compared as strings.
        /// </summary>
        private BAModel.BASetupCompatibility BASetupCompatibleBW(IPersistentDataFunctionProject project)
        {
            ParameterCollection setupParameters = new ParameterCollection();
            ParameterCollection setupParametersFirstInGroup = new ParameterCollection();
            BasicEnvModel.LoadSetup(this.model.Localization, project.StorageFolder, setupParameters, setupParametersFirstInGroup);
            if (setupParametersFirstInGroup["CPBBandwidth"].ValueInt32 != this.model.SetupParameters["CPBBandwidth"].ValueInt32)
            {
                return BAModel.BASetupCompatibility.CpbBandwidthDiffers;
            }
            else if (setupParametersFirstInGroup["LowerFrequency"].ValueString != this.model.SetupParameters["LowerFrequency"].ValueString)
            {
                return BAModel.BASetupCompatibility.LowerFrequencyDiffers;
            }
            else if (setupParametersFirstInGroup["HigherFrequency"].ValueString != this.model.SetupParameters["HigherFrequency"].ValueString)
            {
                return BAModel.BASetupCompatibility.HigherFrequencyDiffers;
            }
            return BAModel.BASetupCompatibility.Compatible;
        }

        /// <summary>
        /// Keeps selectors and results in step with persistent data events while the template is
        /// active. Renames and annotation changes rebuild the relation selector. New relations with
        /// data trigger result recalculation, and function changes reload their relation
        /// parameters.
        /// </summary>
        protected void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
        {
            // Inactive templates ignore all events.
            if (!this.Active)
                return;
            IParameter selector;
            string function;
            BACalculation.SuppFunc suppFunc;
            bool simmLongTermTrafficNoiseMeasurements;
            switch (objectType)
            {
                case PersistentDataObjectType.Project:
                    selector = null;
                    // The current function decides which selector is read.
                    function = this.model.SetupParameters["BAFunction"].Value.ToString();
                    // L1andL2 shares the L1 selector.
                    string relation = this.model.SetupParameters["RelationSelector" + function.Replace("L1andL2", "L1")].Value.ToString();
                    // These project events rebuild the selector for the current function; renames
                    // and added annotations also mark the template dirty.
                    switch ((PersistentDataProjectEventType)eventType)
                    {
                        case PersistentDataProjectEventType.Renamed:
                        case PersistentDataProjectEventType.AnnotationAdded:
                        case PersistentDataProjectEventType.RelationAdded:
                        case PersistentDataProjectEventType.AnnotationDeleted:
                            selector = this.UpdateRelationSelectorValueDomain();
                            string selectedRelation = selector.ValueString;

                            if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.Renamed ||
                                (PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.AnnotationAdded)
                            {
                                this.model.SystemParameters["TemplateDirty"].SetValue(true);
                            }
                            break;
                    }
                    // After an annotation is deleted, relation parameters reload and the selector
                    // change is replayed with the rebuilt selector.
                    if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.AnnotationDeleted)
                    {
                        ((MeasurementMachineBA)this.measurementMachine).LoadRelationParameters();
                        ((MeasurementMachineBA)measurementMachine).RelationSelector_AfterChange(selector, new ParameterEventArgs(ParameterChange.Value));
                    }
                    // Only sets the flag; MoveToProjectFolder or SaveToProject writes the
                    // metadata.
                    if ((PersistentDataProjectEventType)eventType == PersistentDataProjectEventType.LastTaskChanged)
                    {
                        this.doSaveMetadata = true;
                    }
                    break;
                // Receiver and source renames rebuild the selector; location changes only mark the
                // template dirty.
                case PersistentDataObjectType.Receiver:
                    switch ((PersistentDataReceiverEventType)eventType)
                    {
                        case PersistentDataReceiverEventType.Renamed:
                            UpdateRelationSelectorValueDomain();
                            this.model.SystemParameters["TemplateDirty"].SetValue(true);
                            break;
                        case PersistentDataReceiverEventType.LocationChanged:
                            this.model.SystemParameters["TemplateDirty"].SetValue(true);
                            break;
                    }
                    break;
                case PersistentDataObjectType.Source:
                    switch ((PersistentDataSourceEventType)eventType)
                    {
                        case PersistentDataSourceEventType.Renamed:
                            UpdateRelationSelectorValueDomain();
                            this.model.SystemParameters["TemplateDirty"].SetValue(true);
                            break;
                        case PersistentDataSourceEventType.LocationChanged:
                            this.model.SystemParameters["TemplateDirty"].SetValue(true);
                            break;
                    }
                    break;

                // Exclusions rebuild the selector list.
                case PersistentDataObjectType.Relation:
                    switch ((PersistentDataRelationEventType)eventType)
                    {
                        case PersistentDataRelationEventType.Excluded:
                            UpdateRelationSelectorValueDomain();
                            break;
                        case PersistentDataRelationEventType.Created:
                            // Relations created without data change nothing.
                            if (!((IPersistentDataRelation)changedObject).HasData)
                                break;
                            // T2 reloads its relation parameters; other functions recompute their
                            // room average, and results are recalculated for all.
                            suppFunc = ParseFunction(((IPersistentDataRelation)changedObject).ParentFunctionName);
                            if (suppFunc == BACalculation.SuppFunc.T2)
                            {
                                ((MeasurementMachineBA)this.measurementMachine).LoadRelationParameters(suppFunc);
                            }
                            else
                            {
                                // True only for the DUALCHBA template, separate L1/L2 measurement,
                                // Facade task and the level generator Off; then the Leq relation
                                // parameters are reloaded first.
                                simmLongTermTrafficNoiseMeasurements = (
                                    this.model.TemplateModel.TemplateTypeName == "DUALCHBA" &&
                                    (SimmultaneousSeparate)this.model.SetupParameters["MeasL1andL2"].Value == SimmultaneousSeparate.Separately &&
                                    (BACalculation.SuppTask)this.model.SetupParameters["BATask"].Value == BACalculation.SuppTask.Facade &&
                                    (GeneratorType)model.SetupParameters["GeneratorTypeBAL"].Value == GeneratorType.Off
                                    );
                                if (simmLongTermTrafficNoiseMeasurements)
                                    ((MeasurementMachineBA)this.measurementMachine).LoadRelationParametersLeq(suppFunc);
                                ((MeasurementMachineBA)this.measurementMachine).CalculateRoomAverageLeq(suppFunc);
                            }
                            ((MeasurementMachineBA)this.measurementMachine).ResultCalculations();

                            break;
                    }

                    break;
                // A changed function rebuilds its selector, reloads its relation parameters and
                // replays the selector change.
                case PersistentDataObjectType.Function:
                    switch ((PersistentDataFunctionEventType)eventType)
                    {
                        case PersistentDataFunctionEventType.Changed:
                            suppFunc = ParseFunction(((IPersistentDataFunction)changedObject).Name.ToString());
                            selector = UpdateRelationSelectorValueDomain(suppFunc);
                            ((MeasurementMachineBA)this.measurementMachine).LoadRelationParameters(suppFunc);
                            ((MeasurementMachineBA)this.measurementMachine).RelationSelector_AfterChange(selector, new ParameterEventArgs(ParameterChange.Value));
                            break;
                    }
                    break;
            }
        }


        /// <summary>
        /// Blocks Save while the machine is not Halted and either no function is selected or auto
        /// save is on for the function's kind; in those cases the GUI gets NoFeedBack. All other
        /// commands are allowed.
        /// </summary>
        public override bool CommandAllowed(string cmdName)
        {
            if (cmdName == "Save")
            {
                // A Halted machine allows Save without further checks.
                if ((States)this.model.OutputParameters["MeasurementMachine"].Value != States.Halted)
                {
                    BACalculation.SuppFunc function = (BACalculation.SuppFunc)this.model.SetupParameters["BAFunction"].Value;
                    if (BACalculation.SuppFunc.NoOfFuncs == function)
                    {
                        this.measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
                        return false;
                    }
                    if (BACalculation.SuppFunc.T2 == function)
                    {
                        if (AutoSave.on == (AutoSave)this.model.SetupParameters["ReverbAutoSave"].Value)
                        {
                            this.measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
                            return false;
                        }
                    }
                    else
                    {
                        if (AutoSave.on == (AutoSave)this.model.SetupParameters["LevelAutoSave"].Value)
                        {
                            this.measurementMachine.GUIFeedBack(FeedBack.NoFeedBack);
                            return false;
                        }
                    }

                }
            }
            return true;

        }
        #region internal enum
        /// <summary>
        /// Results of the setup comparisons; the warning helpers map each non-Compatible value to
        /// its own message.
        /// </summary>
        public enum BASetupCompatibility
        {
            Compatible,
            LowerFrequencyDiffers,
            HigherFrequencyDiffers,
            CpbBandwidthDiffers,
            Planned,
            Unplanned
        }
        #endregion
    }
}
