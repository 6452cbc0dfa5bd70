using System;
using System.Collections.Generic;

using PRIROLOR.BasicEnv.Application;

using PRIROLOR.BasicEnv.Hardware;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Implementation of the Sound Intensity for GPFFT basic environment system behaviour
    /// </summary>
    partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region after change handler

        /// <summary>
        /// Event handler that handles the after change event of the AmbientTemperature parameter
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="eventArgs">The event arguments that describes this event</param>
        protected virtual void AmbientTemperatureAfterChangeHandler(
                                                    object sender,
                                                    ParameterEventArgs eventArgs)
        {
            if (!(sender is IParameter))
            {
                return;
            }

            IParameter p = sender as IParameter;

            // Only value or subscription changes update the frontend; any other change part
            // returns without touching settings or the changed flag.
            if (!(eventArgs.Part == ParameterChange.Value
                || eventArgs.Part == ParameterChange.Undefined))
            {
                return;
            }

            // The frontend is written only when measurements are supported, but ActionsAfterChange
            // and the changed flag always run.
            if (measurementsSupported)
            {
                ((SettingsSI)frontend.Settings).Temperature = p.ValueDouble;
            }

            this.ActionsAfterChange();

            this.SetupParameterChanged(true);
        }

        /// <summary>
        /// Event handler that handles the after change event of the length unit parameter
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="eventArgs">The event arguments that describes this event</param>
        protected override void LengthUnitAfterChangeHandler(
                                                    object sender,
                                                    ParameterEventArgs eventArgs)
        {
            if (!(sender is IParameter))
            {
                return;
            }

            IParameter p = sender as IParameter;

            if (eventArgs.Part == ParameterChange.Value
                || eventArgs.Part == ParameterChange.Undefined)
            {
                // Unit values other than SI and USCustomary leave the output units unchanged but
                // still mark a non-critical change.
                switch ((PhysicalUnit)p.Value)
                {
                    case PhysicalUnit.SI:
                        this.setupParameters["SurfaceHeight"].UnitOutput = ModelUnits.Unitm;
                        this.setupParameters["SurfaceWidth"].UnitOutput = ModelUnits.Unitm;
                        this.setupParameters["SegmentHeight"].UnitOutput = ModelUnits.Unitm;
                        this.setupParameters["SegmentWidth"].UnitOutput = ModelUnits.Unitm;

                        break;
                   case PhysicalUnit.USUK:
                       this.setupParameters["SurfaceHeight"].UnitOutput = ModelUnits.UnitFt;
                        this.setupParameters["SurfaceWidth"].UnitOutput = ModelUnits.UnitFt;
                        this.setupParameters["SegmentHeight"].UnitOutput = ModelUnits.UnitFt;
                        this.setupParameters["SegmentWidth"].UnitOutput = ModelUnits.UnitFt;

                        break;
                }

                // A length unit switch changes only output units, so it is reported as a
                // non-critical setup change; a list change is reported as a full setup change.
                this.SetupParameterNotCriticalChanged(true);
            }
            else if (eventArgs.Part == ParameterChange.ValueDomain)
            {
                this.SetupParameterChanged(true);
            }
        }

        /// <summary>
        /// Event handler that handles the after change event of the temperature unit parameter
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="eventArgs">The event arguments that describes this event</param>
        protected override void TemperatureUnitAfterChangeHandler(
                                                    object sender,
                                                    ParameterEventArgs eventArgs)
        {
            if (!(sender is IParameter))
            {
                return;
            }

            IParameter p = sender as IParameter;

            if (eventArgs.Part == ParameterChange.Value
                || eventArgs.Part == ParameterChange.Undefined)
            {
                if (measurementsSupported)
                {
                    // Any unit other than SI displays ambient temperature in Fahrenheit.
                    if ((PhysicalUnit)p.Value == PhysicalUnit.SI)
                    {
                        systemParameters["AmbientTemperature"].UnitOutput = ModelUnits.UnitCelsius;
                    }
                    else
                    {
                        systemParameters["AmbientTemperature"].UnitOutput = ModelUnits.UnitFahrenheit;
                    }
                }
            }
            else
            {
                // The Setup Parameter list has changed.
            }
        }

        /// <summary>
        /// Event handler that handles the after change event of the AmbientPressure parameter
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="eventArgs">The event arguments that describes this event</param>
        protected virtual void AmbientPressureAfterChangeHandler(
                                                    object sender,
                                                    ParameterEventArgs eventArgs)
        {
            if (!(sender is IParameter))
            {
                return;
            }

            IParameter p = sender as IParameter;

            if (eventArgs.Part == ParameterChange.Value
                || eventArgs.Part == ParameterChange.Undefined)
            {
                if (measurementsSupported)
                {
                    ((SettingsSI)frontend.Settings).Pressure = p.ValueDouble;
                }

                this.ActionsAfterChange();

                this.SetupParameterChanged(true);
            }
            else
            {
                // The Setup Parameter list has changed.
            }
        }

        #endregion after change handler

        #region methods

        /// <summary>
        /// Event handler that handles the MeasurementMachine after change event of the MeasurementMachine.
        /// </summary>
        /// <param name="sender">The object that send the event</param>
        /// <param name="eventArgs">The event arguments that describes this event</param>
        protected override void MeasurementMachineAfterChangeHandler(
                                                    object sender,
                                                    ParameterEventArgs eventArgs)
        {
            if (!(sender is IParameter))
            {
                return;
            }

            IParameter p = sender as IParameter;

            // Only changes that carry the Value flag are mapped; list or subscription-only changes
            // are ignored. This handler tests the flag bitwise, whereas the other handlers compare
            // Part for equality.
            if ((eventArgs.Part & ParameterChange.Value) == 0)
            {
                return;
            }

            // The measurement state is only mapped when measurements are supported (SI BASIC).
            if (measurementsSupported)
            {
                switch ((States)p.Value)
                {
                    case States.wfstore:
                    case States.wfpauseStore:
                    case States.ptReached:
                    case States.ptReachedScan2:
                    case States.Autorange:
                    case States.AutorangeEnding:
                    case States.wfpause:
                        {
                            break;
                        }
                    // While running or paused, the general measurement state is reported as Idle,
                    // not as a running state.
                    case States.Running:
                        {
                            outputParameters["MeasState"].Value = States.Running;
                            model.CurrentUser.LastMeasState = States.Running;

                            break;
                        }
                    case States.RunningScan2:
                        {
                            outputParameters["MeasState"].Value = States.Running;
                            model.CurrentUser.LastMeasState = States.Running;

                            break;
                        }
                    case States.Stopped:
                    case States.Paused:
                    case States.Scan1Done:
                    case States.Scan2Done:
                        {
                            // only idle if nothing stored this measurement
                            if (this.slowDisplayBuffer.ElapsedTime == 0)
                            {
                                outputParameters["MeasState"].Value = States.Stopped;
                                model.CurrentUser.LastMeasState = States.Stopped;
                            }
                            else
                            {
                                outputParameters["MeasState"].Value = States.Paused;
                                model.CurrentUser.LastMeasState = States.Paused;
                            }

                            break;
                        }
                    // Initialized and back-erased states both map to the general Initialized
                    // state.
                    case States.Stored:
                    case States.PausedBeforeStore:
                        {
                            this.outputParameters["MeasState"].Value = States.Paused;
                            this.model.CurrentUser.LastMeasState = States.Paused;

                            break;
                        }
                    // An error state is reported as Idle; only an explicit Aborted state is
                    // reported as Aborted.
                    case States.Error:
                        {
                            outputParameters["MeasState"].Value = States.Stopped;
                            model.CurrentUser.LastMeasState = States.Stopped;

                            break;
                        }
                    case States.Halted:
                        {
                            outputParameters["MeasState"].Value = States.Stopped;
                            model.CurrentUser.LastMeasState = States.Stopped;

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Return the elapsed time from the display buffer. Virtual
        /// so that derived measurement machines can return the time differently.
        /// </summary>
        protected virtual long DisplayBufferElapsedTime => this.slowDisplayBuffer.ElapsedTime;

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.Back
        /// Return to DONE/DONE/RUN
        /// </summary>
        public override void BackErase()
        {
            // Each transition is bracketed by Enter and Leave; unlike Event, an exception from the
            // transition here skips Leave.
            Enter();

            stateMachine.DoTransition(SIStateMachine.StateTransitions.BackErase);

            Leave();
        }

        /// <summary>
        /// Stop the MeasurementMachine active events.
        /// </summary>
        protected override void StopActiveEvents()
        {
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.HasStoredData
        /// Some data has been stored, but measurements is not done.
        /// </summary>
        public override void DataStored()
        {
            Enter();

            stateMachine.DoTransition(SIStateMachine.StateTransitions.HasStoredData);

            Leave();
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.HasNotStoredData
        /// No data has been stored since last measurement was resetted.
        /// </summary>
        public override void DataNotStored()
        {
            Enter();

            stateMachine.DoTransition(SIStateMachine.StateTransitions.HasNotStoredData);

            Leave();
        }

        /// <summary>
        /// Initialize the calculations and processes with the new setup parameters.
        /// </summary>
        public override void ReInitialize(bool suspend)
        {
            // Changing setup parameters, used to modify the calculations and processes.
            // For the active calculations and processes, these changes
            // needs to be delayed until we are in the proper state(s).
            Init = true;
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.Reset
        /// Return to INIT/INIT/IDLE
        /// </summary>
        public override void Reset()
        {
            Enter();

            // Reset has four paths: running, measuring, temporary-variable machine, and idle.
            // Every path calls Leave exactly once before it returns or continues.
            if (stateMachine.Running)
            {
                // While running => Reset current measure, return to running
                stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                Leave();
            }
            // pop-up information about new measurement starting
            else if (stateMachine.Measuring)
            {
                // while measuring -> keep measuring - return to running state
                if (PopUpAnswer.Ok == model.QueryUser(
                    model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement"),
                    PopUpButtons.OkAndCancel,
                    PopUpSeverity.Warning))
                {
                    this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);

                    if (this.TotalSurface.CurrentSurface != null)
                    {
                        this.TotalSurface.CurrentSurface.State = SegmentState.None;
                    }

                    // redraw the display depending on the reset choice.
                    ((SIModel)this.templateModel).UpdateDisplayFromCurrentProject();
                }
                Leave();
            }
            else if (stateMachine is SITempVarStateMachine)
            {
                stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                Leave();
            }
            else
            {
                // Leave is called before the project is moved so the user query below runs outside
                // Enter/Leave; Enter is taken again only around the reset transition.
                Leave();

                // With no stored data there is nothing to move aside, so the user only gets
                // negative feedback.
                if (TotalSurface.AnyData())
                {
                    // if stored data ' Query user about new project
                    if (PopUpAnswer.Yes == model.QueryUser(
                        model.Localization.GetString("GUI.Warning.ResetProjectWithSavedData"),
                        PopUpButtons.YesAndNo,
                        PopUpSeverity.Information))
                    {
                        // Copy data from current project to temporary project
                        // delete previous temporary projects
                        model.DeleteTemporaryProjects();

                        // Create a temporary project
                        IPersistentDataProject dest = model.TemporaryProject;
                        // Without a temporary project the reset stops here, after old temporary
                        // projects are already deleted and before any data is copied.
                        if (dest == null)
                        {
                            this.GUIFeedBack(FeedBack.NoFeedBack);
                            return;
                        }

                        // Copy data
                        // A Project Contains Surfaces
                        // A Surface contains Segments
                        // A Segment contains Data
                        // A Surface searches for Segments in it's StorageFolder
                        // so to move segments, move the StorageFolders
                        foreach (IStorageNode node in model.CurrentProject.StorageFolder.Nodes)
                        {
                            if (node.Type == StorageNodeType.Folder)
                            {
                                node.CopyTo(dest.StorageFolder);
                            }
                        }

                        // Copy any job annotations
                        // removes any jobannotations in the deviceconfiguration

                        IPersistentDataAnnotationCollection annotations =
                            model.CurrentDevice.AnnotationJob.Annotations;
                        // Deleting always index 0 until the count reaches zero avoids skipping
                        // items while the collection shrinks.
                        while (annotations.Count > 0)
                        {
                            annotations[0].Delete();
                        }

                        // move any projectannotations to the devices jobannotations.
                        annotations = model.CurrentProject.Annotations;
                        // MoveTo removes each item from the project, so index 0 is read each time
                        // until the project holds no annotations.
                        while (annotations.Count > 0)
                        {
                            annotations[0].MoveTo(model.CurrentDevice.AnnotationJob);
                        }

                        // copy back the jobannotations to the project.

                        annotations = model.CurrentDevice.AnnotationJob.Annotations;
                        // Copying back leaves the annotations in both the device job and the
                        // project.
                        for (int i = 0; i < annotations.Count; i++)
                        {
                            annotations[i].CopyTo(model.CurrentProject);
                        }

                        // Some parameters needs to be temporarily modified
                        bool changingSurface = model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean;
                        // The previous value is saved and restored at the end. An exception in
                        // between leaves the parameter set to true.
                        model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = true;

                        // No cursors - keep the measured area!

                        // Store total surface p to model
                        CreateTotalSurface(GetPath(dest, true, true));

                        // Deselect current project
                        model.CurrentProject = null;

                        // Reset "unsaved changes" parameter
                        SetupParameterChanged(false);

                        // Remove all cursors
                        if (TotalSurface != null)
                        {
                            TotalSurface.ResetCursors();
                        }

                        // Go to Initial mode
                        Enter();
                        // The reset transition runs only after the data has been copied and the
                        // project deselected.
                        stateMachine.DoTransition(SIStateMachine.StateTransitions.Reset);
                        Leave();

                        /* To qualify the parameter list as "unchanged", no call to
                         * SetupParameterChanged should be done. Parameters should be reset
                         * because we are non longer in a measurement (whatever the run
                         * history could be).
                         */
                        ((SIModel)this.templateModel).ResetSaveParameters();

                        // Segment and surface values are recalculated only when a current surface
                        // exists; all surfaces are always recalculated.
                        if (this.TotalSurface.CurrentSurface != null)
                        {
                            this.TotalSurface.RecalculateSegmentValues();
                            this.TotalSurface.RecalculateSurfaceValues();
                        }
                        this.TotalSurface.RecalculateAllSurfaces();

                        //--Restoring Temporary Modified Parameters
                        model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = changingSurface;
                    }
                }
                else
                {
                    // Nothing stored, still idle, play -
                    GUIFeedBack(FeedBack.NoFeedBack);
                }
            }
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.Start
        /// Go to "SavePath needed?" in: RUN/SAVE/SIRUNNING or
        /// RUN/SAVE/JUDGE
        /// </summary>
        public override void Start()
        {
            Enter();

            stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);

            Leave();
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.Autorange
        /// Action to do according to resulting measurement range
        /// </summary>
        public override void Event()
        {
            Enter();

            // This is the only transition wrapped in try/finally, so Leave runs even if the
            // autorange transition throws.
            try
            {
                stateMachine.DoTransition(SIStateMachine.StateTransitions.Autorange);
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Not implemented in this class.
        /// </summary>
        /// <param name="typeOfCIC">Not used.</param>
        public override void StartCICCalibration(CICType typeOfCIC)
        {
            throw new NotImplementedException("StartCICCalibration");
        }

        public override void StopCICCalibration()
        {
        }
        #region SIStateMachine entry points

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.Calibrate
        /// Go from stopped to internal calibration,
        /// wait for calibration to be done, and restart measurement.
        /// </summary>
        public void InitializeCalibration()
        {
            Enter();
            // Marked active before saving settings, so code that checks the flag sees calibration
            // in progress while settings are changed.
            this.siCalibration.CalibrationActive = true;

            // Ask other states to do their own calibrate functionality, if any
            SaveSettingsBeforeCalibration();

            // Enable all analog channels background run for pressure calibration
            ((FrontendSI)frontend).TwoChannelPressure = true;

            // The calibrator is chosen from the channel 1 transducer only. A null result fails on
            // the next line.
            IPersistentDataCalibrator currentCalibrator =
                model.PersistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(
                model.GetCurrentTransducer(TChannels.Ch1));
            siCalibration.CalibratorType = currentCalibrator.CalibratorType;
            siCalibration.SetCalibStartState();

            Leave();
        }

        public void TerminateCalibration()
        {
            Enter();

            // Order: terminate, stop the transition, restore settings, then clear the active flag
            // and the two-channel mode, the reverse of InitializeCalibration.
            siCalibration.Terminate();

            StopCalibration();

            // Ask other states to do their own calibrate functionality, if any
            RestoreSettingsAfterCalibration();

            siCalibration.CalibrationActive = false;

            // Restore the dual analog channels background setting to false
            ((FrontendSI)frontend).TwoChannelPressure = false;

            Leave();
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.CalibrateAfterMeasure
        /// Go to internal calibration, from after a completed measurement.
        /// Viewing results. (From DONE/RESULT/STOPPED.)
        /// </summary>
        public override void StartCalibration()
        {
            Enter();

            try
            {
            // Measurement is stopped before the frontend is switched to internal calibration and
            // the calibration signal.
            stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);

            frontend.Settings.DoInternalCalibration();
            ((SettingsSI)frontend.Settings).SimulationTypeSI = SimulationTypeSI.SIPressure;
            frontend.Settings.CalibrationSignal = true;
            // Init stays true across the Start transition so the initialization state applies the
            // calibration sensitivity and range; it is cleared right after.
            Init = true;

            // store transducer families before calib (not to be changed during calib)
            siCalibration.TransducerFamilyCh1 = model.GetCurrentTransducer(TChannels.Ch1).Family;
            // Transducer families are captured here so a change during calibration does not affect
            // it.
            siCalibration.TransducerFamilyCh2 = model.GetCurrentTransducer(TChannels.Ch2).Family;

            // Runs after the Stop transition and frontend setup, and before the calibration flag
            // is set and measurement restarts. Any exception it throws still reaches the
            // matching Leave.
            BeforeCalibrationActions();

            siCalibration.AcousticCalibrationRunning = true;

            // Go to initialization state, to setup the correct sensitivity etc for calibration
            stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            Init = false;

            stateMachine.DoTransition(SIStateMachine.StateTransitions.StartAfterInternalCalib);
            }
            finally
            {
                Leave();
            }
        }

        public override void ContinueCalibration()
        {
            Enter();

            siCalibration.ContinueCalibration();

            Leave();
        }

        /// <summary>
        /// Corresponds to SIStateMachine.Transition.StopCalibration
        /// Exit from internal calibration; return to run (when in the DONE section).
        /// </summary>
        public override void StopCalibration()
        {
            Enter();

            stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);

            // Init is raised so the following Start reinitializes with the sensitivity and range
            // the calibration may have changed.
            Init = true;

            AfterCalibrationActions();
            /* Revert back signal only, not the other settings as we don't want them back,
             * we want the new ones. The sensitivity and range may be changed by the
             * calibration process, that is why they need updating.
             */

            frontend.Settings.CalibrationSignal = false;
            // Only the calibration signal and the running flag are reverted; the other calibration
            // settings are kept as the new values.
            siCalibration.AcousticCalibrationRunning = false;

            stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            Init = false;

            Leave();
        }

        protected virtual void BeforeCalibrationActions()
        {
            IPersistentDataTransducerDatabase transducerDatabase = model.PersistentData.TransducerDatabase;
            IPersistentDataTransducer transducerCh1 = null; // Top socket or rear socket transducer
            IPersistentDataTransducer transducerCh2 = null; // Top socket or rear socket transducer

            string ch1Name = Model.ChannelName(TChannels.Ch1);
            string ch2Name = Model.ChannelName(TChannels.Ch2);

            // For Channel 1 get transducer used. Note: There is only one input per channel so we need to check if top or rear socket is used.

            InputEnum ch1Input = (InputEnum)this.model.SetupParameters["Input" + ch1Name].Value;
            TChannels ch1 = TChannels.Ch1;
            // Each channel has one input, so the selected socket decides which transducer is
            // calibrated; any other input value aborts calibration with an exception.
            switch (ch1Input)
            {
                case InputEnum.TopSocket:
                    {
                        transducerCh1 = transducerDatabase.GetTopSocketTransducer(ch1, true);
                        break;
                    }

                case InputEnum.Direct:
                    {
                        transducerCh1 = transducerDatabase.GetRearSocketTransducer(ch1, true);
                        break;
                    }

                default:
                    {
                        throw new InvalidOperationException(
                            $"MeasurementMachineSI.CalibrationSettings - unknown Channel 1 'Input' value: {ch1Input}");
                    }
            }

            // For Channel 2 get transducer used. Note: There is only one input per channel so we need to check if top or rear socket is used.
            InputEnum ch2Input = (InputEnum)this.model.SetupParameters["Input" + ch2Name].Value;
            TChannels ch2 = TChannels.Ch2;
            // Same socket selection as channel 1; an unknown input value throws before any
            // settings are applied.
            switch (ch2Input)
            {
                case InputEnum.TopSocket:
                    transducerCh2 = transducerDatabase.GetTopSocketTransducer(ch2, true);
                    break;

                case InputEnum.Direct:
                    transducerCh2 = transducerDatabase.GetRearSocketTransducer(ch2, true);
                    break;

                default:
                    throw new InvalidOperationException(
                        $"MeasurementMachineSI.CalibrationSettings - unknown Channel 2 'Input' value: {ch2Input}");
            }

            // Both channel lookups must yield a transducer; calibration cannot continue without
            // its history and calibrator. The serial number in the message is always empty here
            // because the transducer is null.
            if (transducerCh1 == null)
            {
                throw new InvalidOperationException(
                                    $"MeasurementMachineSI.CalibrationSettings - unknown Channel 1 transducer serial no: '{transducerCh1?.SerialNo}'");
            }

            if (transducerCh2 == null)
            {
                throw new InvalidOperationException(
                                    $"MeasurementMachineSI.CalibrationSettings - unknown Channel 2 transducer serial no: '{transducerCh2?.SerialNo}'");
            }

            // Dereferencing is only reached after both null checks above have passed.
            IPersistentDataCalibrationHistory calibHistoryCh1 = transducerCh1.CalibrationHistory;
            IPersistentDataCalibrationHistory calibHistoryCh2 = transducerCh2.CalibrationHistory;

            // Get calibrator that is used
            IPersistentDataCalibrator calibrator = transducerDatabase.CalibrationSetup.SelectedCalibrator(transducerCh1);

            // Defaults for every calibrator type; the switch below may override
            // AutomaticCalibration and CalibratorLevel.
            siCalibration.AutomaticCalibration = false;
            siCalibration.FrequencyWeight = FreqWeight.Z;
            this.model.SetupParameters["BroadBandFreqWeight"].Value = BroadBandFreqWeight.ZZ;
            frontend.Settings.BroadBandFreqWeight = BroadBandFreqWeight.ZZ;

            // Calibrator types not listed leave CalibratorLevel unchanged.
            switch (calibrator.CalibratorType)
            {
                case PersistentDataCalibratorType.Type4231:

                    var al = model.SystemParameters["AmbientPressure"];
                    // Pistonphone output follows ambient pressure, so the reference level is
                    // corrected by the ratio to 101300: e.g. 99000 gives 20*log10(0.9773) ≈ -0.20
                    // dB. AmbientPressure is read as an integer, so fractions are dropped before
                    // the ratio.
                    var dif = 20 * Math.Log10(al.ValueInt32 / 101300.0);

                    // The pressure correction is applied only for a top-socket input or a
                    // microphone on channel 1; otherwise CalibratorLevel keeps whatever value it
                    // already had.
                    if (ch1Input == InputEnum.TopSocket || model.GetCurrentTransducer(ch1).Family == FamilyEnum.Microphone)
                        siCalibration.CalibratorLevel = calibrator.ReferenceLevel + dif;

                    break;

                case PersistentDataCalibratorType.Type3541:
                    if (ch1Input == InputEnum.TopSocket)
                    {
                        // Automatic calibration is enabled only for this calibrator on the top
                        // socket; every other path leaves it false from the reset above.
                        siCalibration.AutomaticCalibration = true;

                        if (transducerCh1 is IPersistentDataMicrophoneTransducer mic && mic.IsFreeField)
                        {
                            // A free-field microphone on the top socket gets a level 0.15 dB below
                            // the calibrator reference; other top-socket transducers use the
                            // reference as is.
                            siCalibration.CalibratorLevel = calibrator.ReferenceLevel - 0.15;
                        }
                        else
                        {
                            siCalibration.CalibratorLevel = calibrator.ReferenceLevel;
                        }
                    }
                    else
                    {
                        if (model.GetCurrentTransducer(ch1).Family == FamilyEnum.Microphone)
                        {
                            siCalibration.CalibratorLevel = calibrator.ReferenceLevel;
                        }
                    }

                    break;

                case PersistentDataCalibratorType.Type4297:
                case PersistentDataCalibratorType.Custom:
                    if (ch1Input == InputEnum.TopSocket || model.GetCurrentTransducer(ch1).Family == FamilyEnum.Microphone)
                        siCalibration.CalibratorLevel = calibrator.ReferenceLevel;
                    break;
            }

            // Apply settings
            this.model.SetupParameters["StopMode"].Value = StopMode.Manual;
            this.model.SetupParameters["AutoSave"].Value = AutoSave.off;
            this.model.SetupParameters["RangeSetting"].Value = RangeSetting.Low;
            this.model.SetupParameters["Sensitivity" + ch1Name].ValueSingle = (float)model.GetCurrentTransducer(TChannels.Ch1).NominalSensitivity;
            this.model.SetupParameters["Sensitivity" + ch2Name].ValueSingle = (float)model.GetCurrentTransducer(TChannels.Ch2).NominalSensitivity;

            // Channel 1 settings
            if (model.GetCurrentTransducer(ch1).Family == FamilyEnum.Microphone)
            {
                this.frontend.Settings.SetMicrophoneType(ch1, MicrophoneType.Unknown);
                // Level for a microphone channel derived from nominal sensitivity: e.g. a
                // sensitivity of 50 gives 93.98 - 20*log10(50) ≈ 93.98 - 33.98 = 60.0. A
                // sensitivity of zero or below makes Log10 return -Infinity or NaN, which
                // propagates into the result.
                siCalibration.CurrentSensitivityCh1 = 93.98 - 20 * Math.Log10(model.GetCurrentTransducer(ch1).NominalSensitivity);
            }
            else
            {
                if (FamilyEnum.Accelerometer == model.GetCurrentTransducer(ch1).Family)
                {
                    this.frontend.Settings.SetAccelerometerType(ch1, AccelerometerType.Unknown);
                }

                // Non-microphone channels use a base of 120.0 instead of 93.98: e.g. a sensitivity
                // of 10 gives 120 - 20 = 100.0.
                siCalibration.CurrentSensitivityCh1 = 120.0 - 20 * Math.Log10(model.GetCurrentTransducer(ch1).NominalSensitivity);
            }

            // Channel 2 settings
            if (model.GetCurrentTransducer(ch2).Family == FamilyEnum.Microphone)
            {
                this.frontend.Settings.SetMicrophoneType(ch2, MicrophoneType.Unknown);
                // Same derivation as channel 1, applied to the channel 2 transducer.
                siCalibration.CurrentSensitivityCh2 = 93.98 - 20 * Math.Log10(model.GetCurrentTransducer(ch2).NominalSensitivity);
            }
            else
            {
                if (FamilyEnum.Accelerometer == model.GetCurrentTransducer(ch2).Family)
                {
                    this.frontend.Settings.SetAccelerometerType(ch2, AccelerometerType.Unknown);
                }

                // Same derivation as channel 1 for a non-microphone transducer on channel 2.
                siCalibration.CurrentSensitivityCh2 = 120.0 - 20 * Math.Log10(model.GetCurrentTransducer(ch2).NominalSensitivity);
            }

            // High pass filter is fixed during intensity calibration
            this.frontend.Settings.SetHighPassFilter(TChannels.Ch1, THpfFrequency.Hz5);
            this.frontend.Settings.SetHighPassFilter(TChannels.Ch2, THpfFrequency.Hz5);
        }
        #endregion SIStateMachine entry points
        #endregion methods
    }
}
