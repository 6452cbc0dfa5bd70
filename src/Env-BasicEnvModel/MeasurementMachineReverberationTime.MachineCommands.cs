/*
 * Implements the command side of the reverberation-time measurement machine. ConfirmChange vets
 * requested changes, Initialize wires the function blocks together, and the remaining methods move
 * RTMeasurementStateMachine through its transitions for start, pause, store, reset, suspend and
 * calibration. Most methods that touch the state machine wrap the transition in Enter/Leave or
 * TryEnter/TryLeave, and most measurement commands do nothing while calibration.CalibrationActive
 * is set. The CurrentDevice and CurrentJob cases of ConfirmChange record changedFromProject, and a
 * later CurrentJobSameDevice case reads it to fill the temporary project. Reset, ResetRT and
 * StartCalibration also call ConfirmChange(ConfirmedChange.Project) themselves, so the same
 * prompts and autosave apply to those commands.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv {
    using System;
    using System.Text;
    using System.Threading;
    using PRIROLOR.BasicEnv.Application;
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.BasicEnv.Storage;
    using PRIROLOR.BasicEnv.Utility;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System;

    public partial class MeasurementMachineReverberationTime : MeasurementMachineBase,IMeasurementMachine {

        // If this function returns false, the new value is considered invalid, i.e. it's value is illegal,
        // and the SetupParameter.Value won't be changed.
        // If this function returns true, the new value is considered valid, and the SetupParameter.Value will
        // be set to the given new value.
        public override bool ConfirmChange(ConfirmedChange change) {
            // Each case returns true to accept the change or false to veto it, and any kind not
            // listed falls to default and is refused. Several cases also act when they accept: a
            // state transition, a project switch or a silent save.
            switch(change) {
            case ConfirmedChange.CurrentDeviceRemoved:
                // The disk-removed transition runs under the guard, and the finally block releases
                // it even if DoTransition throws. This case never vetoes.
                Enter();
                try {
                    stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.DiskRemoved);
                } finally {
                    Leave();
                }
                return true;
            // Records which function project was active before the front-end change, so that
            // CurrentJobSameDevice can copy its data later. The current project is preferred and the
            // temporary project is the fallback.
            case ConfirmedChange.CurrentDevice:
                // A device change is refused while a measurement runs: the user gets an error
                // popup and changedFromProject is not touched.
                if(IsMeasuring()) {
                    string message = model.Localization.GetString("GUI.Warning.NoDeviceChangeWhenMeasuring");
                    model.ShowMessage(message, PopUpSeverity.Error);
                    return false;
                } else {
                    IPersistentDataFunctionProject functionProject = null;
                    IPersistentDataFunctionProject project = model.CurrentProject as IPersistentDataFunctionProject;
                    if (project != null) {
                        functionProject = project;
                    }
                    else {
                        functionProject = model.TemporaryProject as IPersistentDataFunctionProject;
                    }
                    // changedFromProject stays null when neither project is an
                    // IPersistentDataFunctionProject. CurrentJobSameDevice dereferences it without a
                    // null check.
                    changedFromProject = functionProject;
                    return true;
                }
            // Same capture as CurrentDevice, but for job settings. It is refused while a
            // measurement runs.
            case ConfirmedChange.CurrentJob:
                // No else branch is needed here, because the veto path returns early.
                if (IsMeasuring()) {
                    string message = model.Localization.GetString("GUI.Warning.NoJobChangeWhenMeasuring");
                    model.ShowMessage(message, PopUpSeverity.Error);
                    return false;
                }
                IPersistentDataFunctionProject changedFrom = null;
                IPersistentDataFunctionProject currentProject = model.CurrentProject as IPersistentDataFunctionProject;
                if (currentProject != null) {
                    changedFrom = currentProject;
                }
                else {
                    changedFrom = model.TemporaryProject as IPersistentDataFunctionProject;
                }
                changedFromProject = changedFrom;
                return true;
            // Makes the temporary project the working project. When that project is not the one
            // captured by CurrentDevice or CurrentJob, temporary projects are deleted, a new one
            // is fetched, and the storage folders of every receiver and every source under
            // function "T2" of the captured project are copied into it.
            case ConfirmedChange.CurrentJobSameDevice:
                IPersistentDataFunctionProject tempProject = model.TemporaryProject as IPersistentDataFunctionProject;
                // This is a reference comparison. If the captured project already is the temporary
                // project, nothing is deleted or copied, and its data stays where it is.
                if (tempProject != changedFromProject) {
                    model.DeleteTemporaryProjects();
                    // The temporary project is read again after deletion, so the copies go to the
                    // project the model supplies now, not to the deleted one.
                    tempProject = model.TemporaryProject as IPersistentDataFunctionProject;
                    IPersistentDataReceiverCollection receiverCollection = changedFromProject.Functions["T2"].Receivers;
                    foreach (IPersistentDataReceiver recevier in receiverCollection) {
                        recevier.StorageFolder.CopyTo(tempProject.StorageFolder);
                    }
                    IPersistentDataSourceCollection sourceCollection = changedFromProject.Functions["T2"].Sources;
                    foreach (IPersistentDataSource source in sourceCollection) {
                        source.StorageFolder.CopyTo(tempProject.StorageFolder);
                    }
                }

                // CurrentProject is cleared before WorkingProject is set, so measurement continues
                // in the temporary project with no saved project selected.
                model.CurrentProject = null;
                model.SetupParameters["WorkingProject"].Value = tempProject;

                // The relation selector domain is rebuilt for the new working project. Then the
                // first value of the first explicit-list element is selected and its relation
                // parameters are loaded. An empty domain or list would throw at the indexers.
                ReverberationTimeModel rtModel = (ReverberationTimeModel)this.templateModel;
                rtModel.UpdateRelationSelectorValueDomain();
                IParameter relationParam = model.SetupParameters["RelationSelector"];
                IValueDomainExplicitList domain = (IValueDomainExplicitList)relationParam.ValueDomain.Elements[0];
                relationParam.Value = ((Object[])domain.ListValues)[0];
                this.LoadRelationParameters();
                return true;
            // Project and Template changes share this path. If SetupChangeWarningNeeded is true,
            // the user is asked, and answering No vetoes the change. Otherwise a Project change
            // saves silently when three things hold: the current persistent project is dirty, it
            // was already saved once, and the state machine is Stored or Paused.
            case ConfirmedChange.Project:
            case ConfirmedChange.Template:
                // The silent save runs only when no warning is needed. After a Yes answer the
                // change is accepted without saving.
                if (SetupChangeWarningNeeded()) {
                    string message = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                    PopUpAnswer answer = model.QueryUser(message, PopUpButtons.YesAndNo, PopUpSeverity.Error);
                    if (answer == PopUpAnswer.No) {
                        return false;
                    }
                }
                else {
                    // When no project is open as IPersistentDataProject, nothing is saved and the
                    // change is accepted.
                    IPersistentDataProject project = model.CurrentProject as IPersistentDataProject;
                    if (project != null) {
                        if (change == PRIROLOR.BasicEnv.Application.ConfirmedChange.Project) {
                            if (systemParameters["ProjectDirty"].ValueBoolean && templateModel.CurrentProjectIsSaved) {
                                if ((stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored) || (stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused)) {
                                    // The current state is saved or paused i.e having result data in store
                                    model.SaveProject(false); // false - no message
                                }
                            }
                        }
                    }
                }
                return true;
            case ConfirmedChange.CurrentTransducer:
                // A transducer change is vetoed while the warning condition holds, and the user
                // sees an unsaved-data message.
                if (SetupChangeWarningNeeded()) {
                    string message = model.Localization.GetString("GUI.Warning.NoChangeWhenUnsavedData");
                    model.ShowMessage(message, PopUpSeverity.Error,5);
                    return false;
                }
                return true;
            case ConfirmedChange.Save:
                // A Save change is blocked while UnsavedDataInProject is true, and it is accepted
                // otherwise.
                if (UnsavedDataInProject) {
                    string message = model.Localization.GetString("GUI.Warning.NoChangeWhenUnsavedData");
                    model.ShowMessage(message, PopUpSeverity.Error, 5);
                    return false;
                }
                return true;
            case ConfirmedChange.PowerOff:
                // A long-running measurement takes priority over unsaved data. For example, if the
                // machine has measured for a long time and CantStore is false, the user sees only
                // the measuring message. Power-off is accepted only when there is no long
                // measurement and CantStore is true.
                string stringId = null;
                if (HasBeenMeasuringForLongPeriod()) {
                    stringId = "GUI.Warning.NoPowerOffWhenMeasuring";
                }
                else if (this.CantStore == false) {
                    stringId = "GUI.Warning.NoPowerOffWhenUnsavedData";
                }
                else {
                    return true;
                }
                string warning = model.Localization.GetString(stringId);
                model.ShowMessage(warning, PopUpSeverity.Error);
                return false;
            case ConfirmedChange.DateTime:
            case ConfirmedChange.TimeZone:
                // Date and time-zone changes are blocked only during a long-running measurement.
                // The inner switch picks the message key for the kind of change, and its default
                // branch cannot be reached, because the outer cases admit only these two values.
                if (HasBeenMeasuringForLongPeriod()) {
                    string dateTimeErrString = "";
                    switch(change) {
                    case(PRIROLOR.BasicEnv.Application.ConfirmedChange.DateTime):
                        dateTimeErrString = "GUI.Warning.NoDateTimeChangeWhenMeasuring";
                        break;
                    case(PRIROLOR.BasicEnv.Application.ConfirmedChange.TimeZone):
                        dateTimeErrString = "GUI.Warning.NoTimeZoneChangeWhenMeasuring";
                        break;
                    default:
                        break;
                    }
                    string dateTimeErrorWarning = model.Localization.GetString(dateTimeErrString);
                    model.ShowMessage(dateTimeErrorWarning, PopUpSeverity.Error);
                    return false;
                }
                return true;
            // Setup parameters can never change while a timer-driven auto start is active.
            // Otherwise they can change only in an idle state: Halted, Paused, Stored or Stopped.
            case ConfirmedChange.Setup:
                // Examples: autoStarter present with RunByTimer true gives false in any state.
                // autoStarter null in state Stored gives true. autoStarter null in RunningImpulse
                // gives false.
                bool changeAllowed =
                    autoStarter != null && autoStarter.RunByTimer
                        ? false
                        : stateMachine.CurrentState == RTMeasurementStateMachine.States.Halted ||
                          stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused ||
                          stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored ||
                          stateMachine.CurrentState == RTMeasurementStateMachine.States.Stopped;

                return changeAllowed;
            default:
                return false;
            }
        }

        /// <summary>
        /// Builds the slow output array from ReverberationTimeDisplayBuffer and the fast one from
        /// RTFastDisplayBuffer, both from outputParameters. It hands each array to its buffer only
        /// if that buffer exists, and then applies the frequency weightings. When measurements are
        /// not supported, the weightings are forced to ZZ/Z instead of being read from
        /// frontend.Settings. If this runs before the buffers are created, the arrays are kept only
        /// in the fields.
        /// </summary>
        public override void CreateSetMeasurementOutputs(bool measurementsSupported) {
            // The cast needs the returned array to really be a MeasurementOutput array, or it
            // throws at runtime.
            slowMeasurementOutputs =
                (MeasurementOutput[])ReverberationTimeDisplayBuffer.CreateMeasurementOutputs(templateModel.TemplateModelType,outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            fastMeasurementOutputs =
                (MeasurementOutput[])RTFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).ToArray(typeof(MeasurementOutput));
            if(reverberationTimeDisplayBuffer != null) {
                reverberationTimeDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
            }
            if (fastDisplayBuffer != null) {
                fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
            }

            BroadBandFreqWeight bbFreqWeightSlow;
            FreqWeight peakFreqWeightSlow;
            if(measurementsSupported) {
                bbFreqWeightSlow = frontend.Settings.BroadBandFreqWeight;
                peakFreqWeightSlow = frontend.Settings.PeakFreqWeight;
            }
            else {
                bbFreqWeightSlow = BroadBandFreqWeight.ZZ;
                peakFreqWeightSlow = FreqWeight.Z;
            }
            DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, bbFreqWeightSlow);
            DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeightSlow);
            // The fast outputs get the same broadband and peak weighting as the slow ones, so one
            // front-end setting controls both lists.
            DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, bbFreqWeightSlow);
            DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeightSlow);

            FreqWeight freqWeightSlow;
            if(measurementsSupported) {
                freqWeightSlow = frontend.Settings.CpbFreqWeight;
            }
            else {
                freqWeightSlow = FreqWeight.Z;
            }

            // CPB weighting follows the same pattern: the front-end setting when measurements are
            // supported, Z otherwise, applied to both lists.
            DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, freqWeightSlow);
            DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, freqWeightSlow);
        }

        /// <summary>
        /// Reports the result of a store attempt to the state machine as HasStoredData.
        /// DataNotStored below does the same with HasNotStoredData. During calibration both return
        /// without a transition.
        /// </summary>
        public override void DataStored() {
            Enter();
            if(calibration.CalibrationActive) {
                Leave();
                return;
            }
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.HasStoredData);
            Leave();
        }

        public override void DataNotStored() {
            Enter();
            if(calibration.CalibrationActive) {
                Leave();
                return;
            }
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.HasNotStoredData);
            Leave();
        }

        /// <summary>
        /// Function blocks are built and wired only when measurements are supported and
        /// createFuntionBlocks is true. Otherwise only the base initialization and the
        /// setup-parameter work below run, and the existing block fields are left as they were.
        /// </summary>
        public override void Initialize(bool createFuntionBlocks) {
            if(measurementsSupported) {                
                if(createFuntionBlocks) {
                    this.InitializeSerialPorts();                   
                    // Order matters: both display buffers must exist before
                    // CreateSetMeasurementOutputs, so that each buffer gets its output array at
                    // once.
                    this.reverberationTimeDisplayBuffer = new ReverberationTimeDisplayBuffer(this, model, frontend, outputParameters);
                    this.fastDisplayBuffer = new RTFastDisplayBuffer(this, model, outputParameters);
                    this.CreateSetMeasurementOutputs(true);
                    this.reverberationDecay = new ReverberationDecay();
                    this.rtStateFunctionBlock = new RTStateFunctionBlock(this);
                    this.soundRecordingBlock = new SoundRecordingBlock((Model)model, this, frontend);
                    this.calibration = new Calibration(frontend);

                    // frontend.Outputs must be an OutputsRT, or this cast throws.
                    OutputsRT outputs = (OutputsRT)frontend.Outputs;
                    
                    // Data path, wired for channel 1 only. Front-end level and CPB outputs feed
                    // reverberationDecay. Its decay, T20, T30 and EDT values, statuses and
                    // regressions feed the slow display buffer. The fast buffer reads the
                    // broadband instantaneous level straight from the front end, and reads CPB
                    // instantaneous data through reverberationDecay.
                    this.fastDisplayBuffer.LinstInput = outputs.LInstOutput[(int)TChannels.Ch1];
                    this.fastDisplayBuffer.LCPBinstInput = this.reverberationDecay.CpbInstOutput;
                    this.reverberationDecay.CpbInstInput = outputs.CpbLInstOutput[(int)TChannels.Ch1];
                    this.reverberationDecay.CpbInput = outputs.CpbLeqOutput[(int)TChannels.Ch1];
                    this.reverberationDecay.GeneratorOnInput = outputs.NoiseGeneratorOutput[(int)TChannels.Ch1];
                    this.reverberationTimeDisplayBuffer.DataAvailableInput = this.reverberationDecay.DataAvailableOutput;

                    // The decay block watches the fast overload output, while the slow display
                    // buffer watches the regular overload output.
                    this.reverberationDecay.OverloadInput = outputs.FastOverloadOutput[(int)TChannels.Ch1];
                    this.reverberationTimeDisplayBuffer.OverloadInput = outputs.OverloadOutput[(int)TChannels.Ch1];

                    this.reverberationTimeDisplayBuffer.CalibrationStateInput = this.calibration.CurrentCalibStateOutput;
                    
                    this.reverberationTimeDisplayBuffer.ElapsedTimeInput = this.reverberationDecay.ElapsedTimeOutput;
                    this.reverberationTimeDisplayBuffer.DecayInput = this.reverberationDecay.DecayOutput;
                    this.reverberationTimeDisplayBuffer.T20Input = this.reverberationDecay.T20Output;
                    this.reverberationTimeDisplayBuffer.T30Input = this.reverberationDecay.T30Output;
                    this.reverberationTimeDisplayBuffer.EdtInput = this.reverberationDecay.EdtOutput;
                    this.reverberationTimeDisplayBuffer.T20StatusInput = this.reverberationDecay.T20Status;
                    this.reverberationTimeDisplayBuffer.T30StatusInput = this.reverberationDecay.T30Status;
                    this.reverberationTimeDisplayBuffer.EdtStatusInput = this.reverberationDecay.EdtStatus;

                    this.reverberationTimeDisplayBuffer.T20RegressionInput = this.reverberationDecay.T20Regression;
                    this.reverberationTimeDisplayBuffer.T30RegressionInput = this.reverberationDecay.T30Regression;
                    this.reverberationTimeDisplayBuffer.EdtRegressionInput = this.reverberationDecay.EdtRegression;


                    this.reverberationTimeDisplayBuffer.LinstInput = outputs.LInstOutput[(int)TChannels.Ch1];                    

                    this.reverberationTimeDisplayBuffer.GpsDataInputs = gpsData.Outputs;
                   
                    // Decay state changes come back to this machine through
                    // ReverberationDecay_StateChange.
                    this.reverberationDecay.StateChange += new ReverberationDecay.StateChangeEventHandler(ReverberationDecay_StateChange);

                    this.calibration.Leq100msInput = outputs.CalibrationLeq100msOutput[(int)TChannels.Ch1];
                    this.calibration.LeqCpbInput   = outputs.CpbLeqOutput[(int)TChannels.Ch1];
                    this.calibration.NoOfInputSamplesPerSec = 5;
                    // The front end is initialized last, after every input above has been
                    // connected.
                    this.frontend.Initialize();

                }
            }
            // The base class is initialized with false, whatever createFuntionBlocks was.
            base.Initialize(false);

            // Each Initialize call resets the sound field to free field, both for the general
            // parameter and for the Ch1-suffixed one, and overwrites any earlier value.
            setupParameters["SoundField"].Value = SoundField.FreeField;
            setupParameters["SoundField" + Model.ChannelName(TChannels.Ch1)].Value = SoundField.FreeField;

            // For both the reverberation-time and the SLM parameters, event handlers are
            // registered before the parameter values are initialized.
            this.InitializeReverberationTimeSetupParameterEvents();
            this.InitializeReverberationTimeSetupParameters();

            this.InitializeSLMSetupParameterEvents();
            this.InitializeSLMSetupParameters();
        }

        /// <summary>
        /// Toggles between starting and pausing. held records whether this call owns the guard
        /// right now, so the finally block releases it exactly once. The guard is dropped during
        /// the checks and user dialogs, and taken again only around the transition.
        /// </summary>
        public override void PauseContinue() {
            bool held = false;
            try {
                Enter();
                held = true;
                if(calibration.CalibrationActive) {
                    // held is still true here, so the finally block releases the guard on this
                    // early return.
                    return;
                }
                held = false;
                Leave();
                // From Paused, Stored or Stopped this call starts a new measurement. From any
                // other state it pauses.
                bool paused = stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused ||
                          stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored ||
                          stateMachine.CurrentState == RTMeasurementStateMachine.States.Stopped;
                if (paused) {
                    // A chain of start preconditions. Each failure returns with held false, so the
                    // finally block does nothing. Only some failures show a popup.
                    if(!lC.Valid()) {
                        return;
                    }
                    if(!this.SpeedTestResult()) {
                        return;
                    }
                    if(!setupParamValidation.Validate()) {
                        return;
                    }
                    // On the main device, any sound recording mode other than Off stops the start
                    // with an information popup.
                    if (model.CurrentDevice.IsMainDevice && ((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value) != SoundRecordingMode.Off) {
                        model.QueryUser(model.Localization.GetString("GUI.SoundSDCardRequired"), PopUpButtons.Ok, PopUpSeverity.Information);
                        return;
                    }
                    // These checks run only when nothing has been measured yet (ElapsedTime is 0).
                    // The CCLD-incompatibility popup only informs and does not stop the start, but
                    // answering No to the CCLD-transducer question cancels it.
                    if(reverberationTimeDisplayBuffer.ElapsedTime == 0) {
                        templateModel.PostProcessingResumeUpdate(false);
                        
                        if (this.HardwareCCLDIncompatible) {
                            model.QueryUser(model.Localization.GetString("GUI.CCLDRequireUpdate"), PopUpButtons.Ok, PopUpSeverity.Error);
                        }

                        if (CCLDTransducerOnTopSocket()) {
                            PopUpAnswer confirmationAnswer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.YesAndNo, PopUpSeverity.Error);
                            if (confirmationAnswer == PopUpAnswer.No) {
                                return;
                            }
                        }
                    }
                    // The start is refused only when AvailableDiskSpace(true) returns exactly 0.
                    if(this.AvailableDiskSpace(true) == 0) {
                        model.QueryUser(model.Localization.GetString("GUI.NoDiskSpaceForMeas"), PopUpButtons.Ok, PopUpSeverity.Error);
                        return;
                    }
                    MeasurementMode mode = (MeasurementMode)setupParameters["ReverbMeasurementMode"].Value;
                    // In serial band modes, -1 means no band is selected yet. The method looks up
                    // the next band, and short.MinValue afterwards means none is enabled. In
                    // mixed mode the index is cleared again after the check.
                    if (mode == MeasurementMode.Serial || mode == MeasurementMode.Mixed){
                        // Example: in Mixed mode, with the index at -1 and a band found, both
                        // fields go back to -1 and short.MinValue, so the start goes on with no
                        // band preselected. In Serial mode the band that was found is kept.
                        if (SerialFrequencyBandIndex == -1) {
                            NextBandToMeasureSerially();
                            if (BkIndexToMeasureSerially == short.MinValue) {
                                model.QueryUser(model.Localization.GetString("GUI.NoSerialBandsSelected"), PopUpButtons.Ok, PopUpSeverity.Error);
                                return;
                            } 
                            else {
                                if (mode == MeasurementMode.Mixed) {
                                    SerialFrequencyBandIndex = -1;
                                    BkIndexToMeasureSerially = short.MinValue;
                                }
                            }
                        }
                    }
                    // If no template is current, the SaveTemplate command runs before the
                    // measurement starts.
                    if(model.CurrentTemplate == null) {
                        model.Commands["SaveTemplate"].Execute();
                    }
                    // Restarting from Paused discards the current measurement, so the user must
                    // confirm, and No cancels. From Stored or Stopped no question is asked.
                    if(stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused) {
                        string message = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                        PopUpAnswer answer = model.QueryUser(message, PopUpButtons.YesAndNo, PopUpSeverity.Error);
                        if (answer == PopUpAnswer.No) {
                            return;
                        }
                    }
                    Enter();
                    held = true;
                    // The Excitation setup parameter chooses between the impulse start and the
                    // interrupted start.
                    if ((Excitation)model.SetupParameters["Excitation"].Value == Excitation.Impulsive) {
                        stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.StartImpulse);
                    }
                    else {
                        stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.StartInterrupted);
                    }
                }
                else {
                    Enter();
                    held=true;
                    stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Pause);
                }
            }
            finally {
                if(held) {
                    held = false;
                    Leave();
                }
            }
        }

        /// <summary>
        /// A voltage-level event starts or stops sound recording only when recording is in
        /// TriggerInput mode and the trigger source is VoltageLevel. The event is ignored during
        /// calibration, and finally releases the guard on every path.
        /// </summary>
        public override void EventVoltageLevel(bool level) {
            Enter();
            try {
                if(calibration.CalibrationActive) {
                    return;
                }
                if(actualRecordingMode == SoundRecordingMode.TriggerInput && triggerInputSource == TriggerInputType.VoltageLevel) {
                    SoundRecording(SoundRecordingMode.TriggerInput, level);
                }
            }
            finally {
                Leave();
            }
        }

        public override void ResetVoltageLevelEvent() {
            // TryEnter reports whether the guard was taken, and TryLeave releases it only in that
            // case. The flag is set even when the guard was not obtained.
            bool held = TryEnter();        
            voltageLevelEvent = true;
            TryLeave(held);
        }

        public override void EventZH0666() {
        }

        public override void ResetZH0666Event() {
            // Clears ZH0666On with the same TryEnter/TryLeave pattern. When MatronEnable is set,
            // the cleared value is also copied to MatronLed.
            bool held = TryEnter();
            ZH0666On = false;
            if (this.frontend.Settings.MatronEnable) {
                this.frontend.Settings.MatronLed = ZH0666On;
            }
            TryLeave(held);
        }

        public override void ReInitialize(bool suspend) {
            // Only raises the Init flag. No transition or front-end call happens here.
            Init = true;
        }

        /// <summary>
        /// The calibration flag is read under the guard, and the sound player is then stopped
        /// outside it. During calibration nothing else happens. Without unsaved data, relation and
        /// room parameters are cleared, the decay output is marked undefined, and the relation
        /// selector is rebuilt, all without a state transition. Otherwise ConfirmChange(Project)
        /// must accept, which may prompt the user or save silently, before the serial state is
        /// reset and the Reset transition runs.
        /// </summary>
        public override void Reset() {
            Enter();
            bool calibrationActive = calibration.CalibrationActive;
            Leave();
            if (model.SoundPlayer != null) {
                model.SoundPlayer.StopPlaying();
            }
            if(calibrationActive) {
                return;
            }
            if (!UnsavedDataInProject) {
                this.UndefineRelationAndRoomParameters();
                this.outputParameters["ReverberationDecay"].Undefined = true;
                this.outputParameters["RelationsLoaded"].Value = false;
                ReverberationTimeModel rtModel = (ReverberationTimeModel)this.templateModel;
                rtModel.UpdateRelationSelectorValueDomain();
                return;
            }
            if (ConfirmChange(ConfirmedChange.Project)) {
                this.SerialMeasurementInit();
                StopActiveEvents();
                Enter();
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Reset);
                Leave();
            }
        }

        /// <summary>
        /// Works like Reset with less clearing. Without unsaved data, only FeedBack is set to
        /// NoFunction. With unsaved data, the Reset transition runs after confirmation, but
        /// SerialMeasurementInit is not called.
        /// </summary>
        public override void ResetRT() {
            Enter();
            bool calibrationActive = calibration.CalibrationActive;
            Leave();
            if (model.SoundPlayer != null) {
                model.SoundPlayer.StopPlaying();
            }
            if (calibrationActive) {
                return;
            }
            if (!UnsavedDataInProject) {
                outputParameters["FeedBack"].Value = FeedBack.NoFunction;
                return;
            }
            if (ConfirmChange(ConfirmedChange.Project)) {
                StopActiveEvents();
                Enter();
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Reset);
                Leave();
            }
        }

        public override void Start() {
            Enter();
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Start);
            Leave();
        }

        public override void StartCICCalibration(CICType typeOfCIC) {
            throw new NotImplementedException("StartCICCalibration");
            
        }
        
        public override void StopCICCalibration() {
             
        }

        /// <summary>
        /// Allowed only from Paused, Stopped or Stored; from any other state the guard is released
        /// and InvalidOperationException is thrown. The guard is held through the confirmation and
        /// CCLD dialogs. Sequence: calibration flags set, Stop, internal calibration, calibration
        /// signal on, CalibrationSettings(true) with Init raised, then Start and
        /// StartAfterInternalCalib.
        /// </summary>
        public override void StartCalibration() {
            Enter();
            if(this.stateMachine.CurrentState == RTMeasurementStateMachine.States.Paused || this.stateMachine.CurrentState == RTMeasurementStateMachine.States.Stopped || this.stateMachine.CurrentState == RTMeasurementStateMachine.States.Stored) {
                // If calibration is already active, the condition short-circuits and ConfirmChange
                // is skipped. Otherwise a No answer to its reset prompt aborts.
                if(calibration.CalibrationActive || !ConfirmChange(ConfirmedChange.Project)) {
                    Leave();
                    return;
                }
                if (CCLDTransducerOnTopSocket()) {
                    PopUpAnswer confirmationAnswer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.YesAndNo, PopUpSeverity.Error);
                    if (confirmationAnswer == PopUpAnswer.No) {
                        Leave();
                        return;
                    }
                }
                reverberationDecay.CalibrationActive = true;
                calibration.CalibrationActive = true;
                // While this flag is set, StopCalibration returns without doing anything, so a
                // stop cannot cut into the start sequence.
                startCalibrationInProgress = true;
                this.stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Stop);
                frontend.Settings.DoInternalCalibration();
                frontend.Settings.CalibrationSignal = true;
                Init = true;
                TChannels usedChannel = new TChannels(); //Init for to remove warning
                // ChannelUsed selects the channel whose current transducer family is passed to the
                // calibration block.
                switch((ChannelUsed)model.SetupParameters["ChannelUsed"].Value) {
                    case ChannelUsed.Channel1:
                        usedChannel = TChannels.Ch1;
                        break;
                    case ChannelUsed.Channel2:
                        usedChannel = TChannels.Ch2;
                        break;
                    case ChannelUsed.BothChannels:
                        throw new NotImplementedException();
                }
                calibration.TransducerFamily = (Hardware.FamilyEnum)model.GetCurrentTransducer(usedChannel).Family;
                CalibrationSettings(true);
                Init = false;
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Start);
                stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.StartAfterInternalCalib);
                startCalibrationInProgress = false;
                Leave();
            }
            else {
                startCalibrationInProgress = false;
                Leave();
                throw new InvalidOperationException("MeasurementMachineReverberationTime.StartCalibration - must be 'Paused' before starting Calibration");
            }
        }

        public override void ContinueCalibration() {

        }

        public override void StartUp() {
            // Clears Init and sets refCount to zero before the first Start transition.
            Init = false;
            refCount = 0;
            Start();
        }

        public override void Stop() {
            Enter();
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Stop);
            Leave();
        }

        /// <summary>
        /// Ignored unless calibration is active and no start or stop of calibration is in progress.
        /// The steps reverse StartCalibration: interrupted start, CalibrationSettings(false) with
        /// Init raised, signal off, then Start. The calibration flags are cleared after the guard
        /// is released.
        /// </summary>
        public override void StopCalibration() {
            Enter();
            if(!calibration.CalibrationActive || startCalibrationInProgress || stopCalibrationInProgress) {
                Leave();
                return;
            }
            stopCalibrationInProgress = true;
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.StartInterrupted);
            Init = true;
            CalibrationSettings(false);
            Init = false;
            frontend.Settings.CalibrationSignal = false;
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Start);
            Leave();
            calibration.CalibrationActive = false;
            reverberationDecay.CalibrationActive = false;
            stopCalibrationInProgress = false;
        }

        /// <summary>
        /// Ignored during calibration. After the Store transition, the guard is released first and
        /// only then does the call block in WaitForUpdateDone, so the display buffer's update can
        /// proceed while the caller waits.
        /// </summary>
        public override void Store() {
            Enter();
            if(calibration.CalibrationActive) {
                Leave();
                return;
            }
            stateMachine.DoTransition(RTMeasurementStateMachine.StateTransitions.Store);
            Leave();
            reverberationTimeDisplayBuffer.WaitForUpdateDone();
        }

        public override void SuspendUpdate(bool suspend) {

        }

        /// <summary>
        /// The windscreen thread is told to stop and then joined before the front end is suspended.
        /// Join returns only when that thread ends, and it needs a thread object created by an
        /// earlier UnSuspend.
        /// </summary>
        public override void Suspend() {
            windScreenAutoDetectRunning = false;
            windScreenAutoDetectThread.Join();
            Enter();
            frontend.Suspend();
            Leave();
        }

        /// <summary>
        /// The front end is resumed and the headphone annotation gain restored only when
        /// measurements are supported. A new windscreen thread is created on each call. Its run
        /// flag is set before Start so the loop sees it, and the thread quantum is set after it
        /// starts.
        /// </summary>
        public override void UnSuspend() {
            Enter();
            if (measurementsSupported) {
                frontend.UnSuspend();
                frontend.Settings.HeadphoneOutputAnnotationGain = systemParameters["HeadphoneGainAnnotation"].ValueSingle;
            }
            windScreenAutoDetectRunning = true;
            windScreenAutoDetectThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(WindScreenAutoDetectThread));
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0);
            Leave();
        }

        /// <summary>
        /// Creates a sound-recording annotation only while a measurement is active (WaitForTrigger,
        /// Buildup or one of the running states) and a working project exists. The annotation
        /// begins on relation "SxRy" of function "T2" under a generated name. In every other case
        /// the result is null.
        /// </summary>
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone) {
            IPersistentDataAnnotation newAnnotation = null;
            Enter();
            try {
                if(stateMachine.CurrentState == RTMeasurementStateMachine.States.WaitForTrigger || stateMachine.CurrentState == RTMeasurementStateMachine.States.Buildup
                        || stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningInterrupted || stateMachine.CurrentState == RTMeasurementStateMachine.States.RunningImpulse) {
                    IPersistentDataFunctionProject workingProject = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
                    if (workingProject != null) {
                        IPersistentDataRelation relation = workingProject.Functions["T2"].Relations["SxRy"];
                        IPersistentDataAnnotationContainer dataAnnotationContainer = relation;
                        string name = dataAnnotationContainer.GenerateAnnotationName(PersistentDataAnnotationType.SoundRec);
                        newAnnotation = dataAnnotationContainer.CreateAnnotationBegin(name, PersistentDataAnnotationType.SoundRec);
                    }
                } 
            }
            finally {
                Leave();
            }
            return newAnnotation;
        }

        public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone) {

        }
    }
}
