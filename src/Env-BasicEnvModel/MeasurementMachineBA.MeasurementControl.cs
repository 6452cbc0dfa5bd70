/*
 * Implements the user-facing controls of the BA measurement machine: start and pause, store, stop,
 * reset, calibration start and stop, suspend and resume, the event keys and sound annotation
 * creation. Most controls take the machine's lock through Enter and Leave (or TryEnter and
 * TryLeave), return early when a calibration is active, and then drive the shared state machine
 * with a BAMeasurementStateMachine transition. PauseContinue drops the lock while it runs its
 * pre-start checks and dialogs, and retakes it only for the transition. Calibration start and stop
 * raise Init around CalibrationSettings and use startCalibrationInProgress and
 * stopCalibrationInProgress to keep one from running inside the other. A private helper rewrites
 * the value lists of several weighting and output parameters when the broadband weighting switches
 * between its Z-based and non-Z groups.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Windows.Forms;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Provides a generic instrument measurement state machine.
    /// </summary>
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Operation pause, synchronous operation which pauses the measurement
        /// if it is measuring or starts the measurement if it is paused.
        /// Behaviour undefined if measurement is  suspended.</summary>
        public override void PauseContinue()
        {
            // Records whether this call holds the lock, so the finally block releases it exactly
            // once, whatever return path is taken.
            bool locked = false;
            try
            {
                Enter();
                locked = true;

                // While a calibration runs the key is ignored; this return happens with the lock
                // held, and the finally block releases it.
                if (calibration.CalibrationActive)
                {
                    return;
                }

                // The lock is released before the checks because they can show modal dialogs and
                // run commands; locked is cleared so the finally block won't release it a second
                // time.
                Leave();
                locked = false;

                // go is true when the machine is in Paused, Stopped or Stored; from any other
                // state every check below is skipped and only the transition is done.
                bool go = (stateMachine.CurrentState == States.Paused || stateMachine.CurrentState == States.Stopped || stateMachine.CurrentState == States.Stored);

                // At the first start of measurements - do some validations:
                if (go && (DisplayBufferElapsedTime == 0))
                {
                    //check license state before start measurement
                    if (!lC.Valid())
                    {//cancel measurement
                        // Each failed check returns before the transition, so the state stays
                        // unchanged; the lock isn't held at this point, so the finally block does
                        // nothing.
                        return;
                    }

                    // A false SpeedTestResult cancels the start the same way as the check above.
                    if (!SpeedTestResult())
                    {
                        return;
                    }

                    //validation of the limits for all the available setup parameters, with a rollback of the invalid parameters if needed
                    if (!setupParamValidation.Validate())
                    {
                        return;
                    }

                    // On the main device, any sound recording mode other than Off blocks the
                    // start: the GUI.SoundSDCardRequired message is shown and the method returns.
                    if (model.CurrentDevice.IsMainDevice && ((SoundRecordingMode)model.SetupParameters["SoundRecordingMode"].Value) != SoundRecordingMode.Off)
                    {
                        model.QueryUser(model.Localization.GetString("GUI.SoundSDCardRequired"), PopUpButtons.Ok, PopUpSeverity.Information);
                        return;
                    }

                    // CCLD Transducer on top socket
                    if (CCLDTransducerOnTopSocket())
                    {
                        // Only a Cancel answer stops the start; Ok carries on with the CCLD
                        // transducer on the top socket.
                        PopUpAnswer answer1 = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                        if (answer1 == PopUpAnswer.Cancel)
                        {
                            return;
                        }
                    }
                    // This message is informational only: whatever the answer, the start
                    // continues.
                    if (HardwareCCLDIncompatible)
                    {// Hardware not compatible with CCLD, need to update
                        model.QueryUser(model.Localization.GetString("GUI.CCLDRequireUpdate"), PopUpButtons.Ok, PopUpSeverity.Warning);
                    }

                    // Same Transducer for Ch1 and Ch2
                    if (SameTransducerUsedForBothChannels)
                    {
                        // The shared-transducer warning is shown only when resuming from Paused or
                        // Stored; from Stopped it is skipped, and in both cases the start
                        // continues.
                        if (stateMachine.CurrentState == States.Paused || stateMachine.CurrentState == States.Stored)
                        {
                            model.QueryUser(model.Localization.GetString("GUI.TransducerUsedForBothChannels"), PopUpButtons.Ok, PopUpSeverity.Warning);
                        }
                    }

                    // With no current template, the SaveTemplate command runs before the first
                    // start.
                    if (model.CurrentTemplate == null)
                    {
                        model.Commands["SaveTemplate"].Execute();
                    }
                }

                // Let the user have a chance to abort and clear template before we throw up a "No available disk space"
                if (go)
                {
                    // Disk space is checked on every start or resume, not only the first; zero
                    // bytes available blocks the transition.
                    long nBytesAvailable = AvailableDiskSpace(true);
                    if (nBytesAvailable == 0)
                    {
                        model.QueryUser(model.Localization.GetString("GUI.NoDiskSpaceForMeas"), PopUpButtons.Ok, PopUpSeverity.Warning);
                        return;
                    }

                    //Check that atleast one filter is selected when using serial measurement
                    if ((currentFunction != BACalculation.SuppFunc.B2))
                    {
                        // The mode comes from ReverbMeasurementMode for T2 and from
                        // LevelMeasurementMode for every other function except B2, which skips the
                        // band check.
                        MeasurementMode mode;
                        if (currentFunction == BACalculation.SuppFunc.T2)
                        {
                            mode = ((MeasurementMode)setupParameters["ReverbMeasurementMode"].Value);
                        }
                        else
                        {
                            mode = ((MeasurementMode)setupParameters["LevelMeasurementMode"].Value);
                        }

                        if ((mode == MeasurementMode.Serial || mode == MeasurementMode.Mixed))
                        {
                            // -1 means no serial band is chosen yet; NextBandToMeasureSerially is
                            // asked for one, and Int16.MinValue left in BkIndexToMeasureSerially
                            // afterwards means no band is selected, which blocks the start.
                            if (SerialFrequencyBandIndex == -1)
                            {
                                NextBandToMeasureSerially();
                                if (BkIndexToMeasureSerially == Int16.MinValue)
                                {
                                    model.QueryUser(model.Localization.GetString("GUI.NoSerialBandsSelected"), PopUpButtons.Ok, PopUpSeverity.Warning);
                                    return;
                                }
                                // In Mixed mode the lookup only proves a band exists, so both
                                // indices go back to their unchosen values; short.MinValue is the
                                // same value as the Int16.MinValue checked above.
                                if (mode == MeasurementMode.Mixed)
                                {
                                    SerialFrequencyBandIndex = -1;
                                    BkIndexToMeasureSerially = short.MinValue;
                                }
                            }
                        }
                    }

                    // diffuse reads the function from the setup parameter rather than from
                    // currentFunction; a Cancel answer returns with no transition and the lock not
                    // held.
                    bool diffuse = ((BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value == BACalculation.SuppFunc.T2);
                    if (diffuse && stateMachine.CurrentState == States.Paused)
                    { // going to start a new diffuse meas from beginning => might need to erase the current relation
                        string msg = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                        PopUpAnswer ansResult = model.QueryUser(msg, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                        if (ansResult == PopUpAnswer.Cancel)
                            return;
                    }
                }



                // All checks passed: the lock is retaken so the PauseContinue transition runs
                // under it, and the finally block releases it.
                Enter();
                locked = true;
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.PauseContinue);
            }
            finally
            {
                if (locked)
                {
                    locked = false;
                    Leave();
                }
            }
        }

        /// <summary>
        /// Event key.
        /// </summary>
        public override void Event()
        {
            // The whole body runs under the lock; the finally block releases it on the early
            // return as well.
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }

                // The key acts only in AllEvents recording mode, where each press flips
                // eventButtonOn and passes the new value to SoundRecording; in any other mode it
                // does nothing.
                if (this.actualRecordingMode == SoundRecordingMode.AllEvents)
                {
                    eventButtonOn = !eventButtonOn;
                    SoundRecording(SoundRecordingMode.AllEvents, eventButtonOn);
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// The voltage level event
        /// </summary>
        /// <param name="level">on/off</param>
        public override void EventVoltageLevel(bool level)
        {
            Enter();
            try
            {
                if (calibration.CalibrationActive)
                {
                    return;
                }

                // Level recording follows the input only when the trigger source is VoltageLevel;
                // level is passed straight through as the on/off value.
                if (this.actualRecordingMode == SoundRecordingMode.Level && this.triggerInputSource == TriggerInputType.VoltageLevel)
                {
                    this.SoundRecording(SoundRecordingMode.Level, level);
                }
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Reset the Voltage level event.
        /// </summary>
        public override void ResetVoltageLevelEvent()
        {
            // The flag is set whether or not TryEnter took the lock; its result is handed to
            // TryLeave.
            bool locked = TryEnter();
            voltageLevelEvent = true;
            TryLeave(locked);
        }

        /// <summary>
        /// Event ZH0666
        /// </summary>
        public override void EventZH0666()
        {

        }

        /// <summary>
        /// Reset the ZH0666 event.
        /// </summary>
        public override void ResetZH0666Event()
        {
            bool locked = TryEnter();
            // The LED mirrors ZH0666On only when Matron is enabled in the frontend settings.
            ZH0666On = false;
            if (frontend.Settings.MatronEnable)
                frontend.Settings.MatronLed = ZH0666On;
            TryLeave(locked);
        }

        /// <summary>
        /// A generic initialize method which utilizes members from derived classes
        /// </summary>
        /// <param name="suspend"></param>
        public override void ReInitialize(bool suspend)
        {
            // Sets Init, the same flag StartCalibration and StopCalibration raise around
            // CalibrationSettings; no transition is done here.
            Init = true; // Force a state initialize
        }

        /// <summary>
        /// Initialize the instrument by issuing a stop to enter the stopped-state,
        /// a stop converts into stop or suspend depending on the count quantity
        /// of measurements, work should be done in the Init-method of the instrument.
        /// Some initialization issues are: Release resources, make back-ups
        /// etc. A typical initialization transitions into suspended-state and
        /// proceed with suspension tasks, and awaites a resume.
        /// </summary>
        /// <seealso cref="Stop"/>
        public override void Reset()
        {
            // Only the calibration flag is read under the lock; it is released before playback is
            // stopped and before any dialog can appear.
            Enter();
            bool calibrationIsActive = calibration.CalibrationActive;
            Leave();

            // Playback is stopped even when a calibration is active, since this comes before the
            // early return.
            if (model.SoundPlayer != null)
            {
                model.SoundPlayer.StopPlaying();
            }

            if (calibrationIsActive)
            {
                return;
            }
            // Without unsaved data the relation parameters are reloaded and the relation selector
            // reset, with no state transition; with unsaved data the user must confirm the
            // template change, and declining leaves everything as it is.
            if (!UnsavedDataInProject)
            {
                LoadRelationParametersAll();
                ((BAModel)templateModel).UpdateRelationSelectorValueDomainAndReset();
            }
            else if (ConfirmChange(ConfirmedChange.Template))
            {
                // reset will save last measurement and stop current!
                SerialMeasurementInit();
                // Event flags are cleared before the Reset transition, which is the only step here
                // done under the lock.
                StopActiveEvents();
                Enter();
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Reset);
                Leave();
            }
        }

        /// <summary>
        /// BA Specific instrument reset method
        /// </summary>
        public override void ResetBA()
        {
            // Follows the same lock and playback handling as Reset.
            Enter();
            bool calibrationIsActive = calibration.CalibrationActive;
            Leave();

            if (model.SoundPlayer != null)
            {
                model.SoundPlayer.StopPlaying();
            }

            if (calibrationIsActive)
            {
                return;
            }

            // Without unsaved data no transition happens: setting FeedBack to BackErase is the
            // whole effect.
            if (!UnsavedDataInProject)
            {// Discard last BA-average, show all measurements
                this.outputParameters["FeedBack"].Value = FeedBack.BackErase;
            }
            else if (ConfirmChange(ConfirmedChange.Template))
            {
                // reset will save last measurement and stop current!
                StopActiveEvents();
                // Unlike Reset, this path skips SerialMeasurementInit before the Reset transition.
                Enter();
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Reset);
                Leave();
            }
        }

        /// <summary>
        /// Start the instrument, involves initializing the filters and
        /// set the start time before transition into measuring-state.
        /// </summary>
        public override void Start()
        {
            // Only the Initialize transition, under the lock; StartUp calls this after clearing
            // Init and refCount.
            Enter();
            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Initialize);
            Leave();
        }

        /// <summary>
        /// Start the CIC calibration.
        /// </summary>
        /// <param name="typeOfCIC">Type of CIC.</param>
        public override void StartCICCalibration(CICType typeOfCIC)
        {
            throw new NotImplementedException("StartCICCalibration");
        }

        /// <summary>
        /// Stop the CIC calibration.
        /// </summary>
        public override void StopCICCalibration()
        {

        }

        /// <summary>
        /// Start the Internal and complete Calibration.
        /// </summary>
        public override void StartCalibration()
        {
            // The lock is held for the whole sequence, dialogs included, and each exit path calls
            // Leave itself instead of using a finally block.
            Enter();
            if (stateMachine.CurrentState == States.Paused ||
                stateMachine.CurrentState == States.Stored ||
                stateMachine.CurrentState == States.Stopped)
            {

                // An active calibration or a declined template change returns quietly, while a
                // wrong state throws below.
                if (calibration.CalibrationActive || !ConfirmChange(ConfirmedChange.Template))
                {
                    Leave();
                    return;
                }

                // CCLD Transducer on top socket
                if (CCLDTransducerOnTopSocket())
                {
                    // Cancel releases the lock and returns before any calibration flag is set.
                    PopUpAnswer answer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"), PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                    if (answer == PopUpAnswer.Cancel)
                    {
                        Leave();
                        return;
                    }
                }

                // The calibration flags are set before any transition; startCalibrationInProgress
                // makes StopCalibration return early until this sequence ends.
                AdjustCalibrationActive(true);

                calibration.CalibrationActive = true;
                startCalibrationInProgress = true;

                if (this.SameTransducerUsedForBothChannels)
                {
                    model.QueryUser(model.Localization.GetString("GUI.TransducerUsedForBothChannels"), PopUpButtons.Ok, PopUpSeverity.Warning);
                }

                // Order matters: the machine is stopped, the frontend does its internal
                // calibration and enables the calibration signal, the calibration settings are
                // applied, and only then are Initialize and StartAfterInternalCalib issued.
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Stop);

                frontend.Settings.DoInternalCalibration(); // Do an Internal calibration, first time in the floating point world.
                frontend.Settings.CalibrationSignal = true;

                // Init is raised only around CalibrationSettings(true) and cleared again before
                // the Initialize transition.
                Init = true; // Force a state initialize
                CalibrationSettings(true);
                Init = false;

                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Initialize);
                stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.StartAfterInternalCalib);

                startCalibrationInProgress = false;
                Leave();
            }
            else
            {
                // Any state other than Paused, Stored or Stopped is rejected with an exception,
                // after the lock is released.
                startCalibrationInProgress = false;
                Leave();
                throw new InvalidOperationException("MeasurementMachineBA.StartCalibration - must be 'Paused' before starting Calibration");
            }
        }

        /// <summary>
        /// Continue the ordinary calibration measurement. Do not send Command from foreground thread.
        /// </summary>
        public override void ContinueCalibration()
        {
        }

        /// <summary>
        /// This method will be called when "RFF" starts up.
        /// </summary>
        public override void StartUp()
        {
            // The function the setup starts with is applied, as a change to it would be, once the
            // template's working project exists.
            BAFunctionAfterChange(setupParameters["BAFunction"], new ParameterEventArgs(ParameterChange.Value));
            // Init and refCount are cleared before the first Start, whose Initialize transition
            // runs after the BAFunction change handling above.
            Init = false;
            refCount = 0;
            Start();
        }

        /// <summary>
        /// Stop the instrument execution.
        /// </summary>
        public override void Stop()
        {
            Enter();
            // A plain Stop transition under the lock; unlike Store, no calibration check is made.
            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Stop);
            Leave();
        }

        /// <summary>
        /// Stop the Calibration.
        /// </summary>
        public override void StopCalibration()
        {
            Enter();
            // Returns without action when no calibration is active or a start or stop sequence is
            // already running; stopCalibrationInProgress blocks a second stop until the end of
            // this method.
            if (calibration.CalibrationActive == false ||
                startCalibrationInProgress == true ||
                stopCalibrationInProgress == true)
            {
                Leave();
                return;
            }
            stopCalibrationInProgress = true;

            // Reverses StartCalibration: the settings are reverted with Init raised, the
            // calibration signal is switched off, and then Initialize runs.
            Init = true; // Force a state initialize
            CalibrationSettings(false);

            Init = false;
            frontend.Settings.CalibrationSignal = false;

            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Initialize);

            // The lock is released before the calibration flags are cleared, so until the last
            // line CalibrationActive is still true and stopCalibrationInProgress still blocks a
            // second stop.
            Leave();
            calibration.CalibrationActive = false;
            AdjustCalibrationActive(false);
            stopCalibrationInProgress = false;
        }

        /// <summary>
        /// Store data.
        /// </summary>
        public override void Store()
        {
            Enter();
            if (calibration.CalibrationActive)
            {
                Leave();
                return;
            }

            // The Store transition runs under the lock, and the lock is released before waiting,
            // so the display buffer's update to the GUI thread is awaited without holding it.
            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.Store);
            Leave();
            WaitForUpdateDone();
        }

        /// <summary>
        /// Wait for DisplayBuffer to finish its update to GUI thread
        /// </summary>
        protected virtual void WaitForUpdateDone()
        {
            // Delegates to the display buffer; being virtual, a subclass can change how the wait
            // is done.
            baDisplayBuffer.WaitForUpdateDone();
        }

        /// <summary>
        /// Suspended-state method is used to control the screen activity,
        /// if the instrument is suspended the screen update must be blocked.
        /// </summary>
        /// <param name="suspend">block update if suspended == true</param>
        public override void SuspendUpdate(bool suspend)
        {
        }

        /// <summary>
        /// Enter suspend mode, where the measurement auto-pauses.
        /// Especially uncertainty prediction stops and partially battery lifetime can be extended.
        /// May result in inacurrate measurements.
        /// </summary>
        public override void Suspend()
        {
            // windScreenAutoDetectRunning is cleared and the thread joined before the frontend
            // suspends; Join blocks the caller until that thread ends.
            windScreenAutoDetectRunning = false;
            windScreenAutoDetectThread.Join();

            Enter();
            this.frontend.Suspend();
            Leave();
        }

        /// <summary>
        /// Exit suspend mode, measurement begins from last state.
        /// </summary>
        public override void UnSuspend()
        {
            Enter();
            // The frontend is resumed and the headphone annotation gain reapplied only when
            // measurements are supported; the detection thread is restarted either way.
            if (this.measurementsSupported)
            {
                this.frontend.UnSuspend();
                this.frontend.Settings.HeadphoneOutputAnnotationGain = systemParameters["HeadphoneGainAnnotation"].ValueSingle;
            }

            windScreenAutoDetectRunning = true;
            // A new thread object is created on each resume, replacing the one Suspend joined; the
            // running flag is set before Start.
            windScreenAutoDetectThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(this.WindScreenAutoDetectThread));
            windScreenAutoDetectThread.Name = "Windscreen Detect(2)";
            windScreenAutoDetectThread.Start();
            windScreenAutoDetectThread.SetThreadQuantum(0); // Set shot quantum to allow immediate reactivity of this thread

            Leave();
        }

        /// <summary>
        /// Creates a sound annotation
        /// </summary>
        /// <param name="profileContainerAnnotations">Annotation where the new sound logging annotation will be located</param>
        /// <param name="dateTimeZone">Should be the current date and time</param>
        /// <returns>New Sound annotation with start time and date to be finished later</returns>
        public override IPersistentDataAnnotation CreateSoundAnnotation(PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            // Stays null, and null is returned, when the state isn't Running, BuildUp,
            // WaitForTrigger or Escape, or when there is no working project.
            IPersistentDataAnnotation soundAnnotation = null;

            Enter();
            try
            {
                if (stateMachine.CurrentState == States.Running ||
                   stateMachine.CurrentState == States.BuildUp ||
                   stateMachine.CurrentState == States.WaitForTrigger ||
                   stateMachine.CurrentState == States.Escape)
                {
                    // need to identify current template and function
                    IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

                    if (project != null)
                    {
                        string function = model.SetupParameters["BAFunction"].Value.ToString();

                        // L1andL2 is looked up under the L1 function name; every other function
                        // uses its own name.
                        if (function == BACalculation.SuppFunc.L1andL2.ToString())
                        {
                            function = BACalculation.SuppFunc.L1.ToString();
                        }

                        // The annotation is begun on that function's SxRy relation;
                        // CreateAnnotationBegin only starts it, so the caller must complete it.
                        IPersistentDataRelation relation = project.Functions[function].Relations["SxRy"];

                        IPersistentDataAnnotationContainer relationAnnotations = relation;

                        string annotationName = relationAnnotations.GenerateAnnotationName(PersistentDataAnnotationType.SoundRec);

                        // the container is now the relation
                        soundAnnotation = relationAnnotations.CreateAnnotationBegin(annotationName, PersistentDataAnnotationType.SoundRec);

                    }
                }
            }
            finally
            {
                Leave();
            }

            return soundAnnotation;
        }

        /// <summary>
        /// Puts marker on current played sound
        /// </summary>
        /// <param name="annotation">Sound annotation being logged on marked</param>
        /// <param name="dateTimeZone">Should be the current date and time</param>
        public override void SoundMarker(IPersistentDataAnnotation annotation, DateTimeZone dateTimeZone)
        {
        }

        /// <summary>
        /// Deletes the temporary relation if it is in database.
        /// </summary>
        /// <param name="delete">Delete without confirm</param>
        internal virtual bool FindAndDeleteTemporaryRelation(bool delete)
        {
            // Returns false when there is no working project or the user cancels, and true when
            // there is no SxRy relation for currentFunction or the user confirms; the relation is
            // deleted only on confirmation and only when delete is true, so passing false gives a
            // confirm-only check.
            IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;

            if (project == null)
            { // no active project
                return false;
            }

            IPersistentDataRelation relation = project.Functions[currentFunction.ToString()].Relations["SxRy"];

            if (relation != null)
            {// here, we need to get confirmation before deleting a previously saved relation - possibly discarding previous measurements
                string msg = model.Localization.GetString("GUI.Warning.ResetCurrentMeasurement");
                PopUpAnswer ansResult = model.QueryUser(msg, PopUpButtons.OkAndCancel, PopUpSeverity.Warning);
                if (ansResult == PopUpAnswer.Ok)
                {
                    if (delete)
                    {
                        relation.Delete();		//delete the Sx(Ii(k),Ro(f))
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites the selectable values of PeakFreqWeight, HeadphoneOutput,
        /// SoundRecordingFrequencyWeighting, AuxOutput and, when present, CpbFreqWeight. AZ and CZ
        /// map NoFreqWeight to Z and the Z-weighted outputs to A-weighted ones; AC and BC map them
        /// back the other way. Any other weighting changes nothing. A current value that was
        /// swapped out moves to its counterpart, so the selection stays inside the new list, and
        /// each parameter is relocalized after its list changes.
        /// </summary>
        private void AdjustParametersToNewBBFreqWeight(BroadBandFreqWeight freqWeight)
        {
            IParameter parameter;
            FreqWeight currentValue;
            IValueDomainExplicitList valueDomain;
            object[] values;

            if (freqWeight == BroadBandFreqWeight.AZ || freqWeight == BroadBandFreqWeight.CZ)
            {
                parameter = setupParameters["PeakFreqWeight"];
                currentValue = (FreqWeight)parameter.Value;
                // Elements[0] is taken as the explicit list domain, and values is built one for
                // one from parameter.List, keeping its length and order: a NoFreqWeight entry at
                // index 0 becomes Z at index 0, and every other entry is copied.
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                values = new object[parameter.List.Count];
                for (int i = 0; i < parameter.List.Count; i++)
                {
                    FreqWeight tmpValue = ((FreqWeight)(parameter.List[i].Value));
                    if (tmpValue == FreqWeight.NoFreqWeight)
                    {
                        values[i] = FreqWeight.Z;
                    }
                    else
                    {
                        values[i] = tmpValue;
                    }
                }
                valueDomain.ListValues = values;
                model.Localization.Localize(parameter, parameter.Name);

                // The current value moves only if it was the entry replaced.
                if (currentValue == FreqWeight.NoFreqWeight)
                {
                    parameter.Value = FreqWeight.Z;
                }

                parameter = this.systemParameters["HeadphoneOutput"];
                HeadphoneOutputType currentHeadphoneOutputType = (HeadphoneOutputType)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                // Modify available values for head phone output
                valueDomain.ListValues = new object[] { HeadphoneOutputType.AnnotationsOnly, HeadphoneOutputType.InputZWeighted, HeadphoneOutputType.InputBWeighted, HeadphoneOutputType.InputCWeighted, HeadphoneOutputType.Input };
                // Sized one below parameter.List for the dropped Input entry, with k counting
                // filled slots; if List holds the five entries just installed, values becomes
                // AnnotationsOnly, InputAWeighted, InputBWeighted, InputCWeighted.
                values = new object[parameter.List.Count - 1];
                int cnt = 0;
                int k = 0;
                for (; cnt < parameter.List.Count; cnt++)
                {
                    HeadphoneOutputType hpot = (HeadphoneOutputType)(parameter.List[cnt].Value);
                    if (hpot == HeadphoneOutputType.InputZWeighted)
                    {
                        values[k++] = HeadphoneOutputType.InputAWeighted;
                    }
                    else if (hpot != HeadphoneOutputType.Input)
                    {
                        values[k++] = hpot;
                    }
                }
                if (currentHeadphoneOutputType == HeadphoneOutputType.Input)
                {
                    parameter.Value = HeadphoneOutputType.InputCWeighted;
                }
                valueDomain.ListValues = values;
                // A current InputZWeighted moves to InputAWeighted only after the new list is in
                // place.
                if (currentHeadphoneOutputType == HeadphoneOutputType.InputZWeighted)
                {
                    parameter.Value = HeadphoneOutputType.InputAWeighted;
                }
                model.Localization.Localize(parameter, parameter.Name);

                parameter = setupParameters["SoundRecordingFrequencyWeighting"];
                FreqWeight currentSoundRecordingFrequencyWeighting = (FreqWeight)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                // Same one-for-one NoFreqWeight to Z mapping as PeakFreqWeight, with the current
                // value following it.
                values = new object[parameter.List.Count];
                for (int j = 0; j < parameter.List.Count; j++)
                {
                    FreqWeight tmp = ((FreqWeight)(parameter.List[j].Value));
                    if (tmp == FreqWeight.NoFreqWeight)
                    {
                        values[j] = FreqWeight.Z;
                    }
                    else
                    {
                        values[j] = tmp;
                    }
                }
                valueDomain.ListValues = values;
                if (currentSoundRecordingFrequencyWeighting == FreqWeight.NoFreqWeight)
                {
                    parameter.Value = FreqWeight.Z;
                }
                model.Localization.Localize(parameter, parameter.Name);

                parameter = setupParameters["AuxOutput"];
                AUXOutputType currentAUXOutputType = (AUXOutputType)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                values = new object[parameter.List.Count];
                // Both Z-weighted outputs, input and intensity, are swapped for their A-weighted
                // counterparts at the same index; every other entry is copied.
                for (int i = 0; i < parameter.List.Count; i++)
                {
                    AUXOutputType tmp = (AUXOutputType)(parameter.List[i].Value);
                    if (tmp == AUXOutputType.InputZWeighted)
                    {
                        values[i] = AUXOutputType.InputAWeighted;
                    }
                    else if (tmp == AUXOutputType.IntensityZWeighted)
                    {
                        values[i] = AUXOutputType.IntensityAWeighted;
                    }
                    else
                    {
                        values[i] = tmp;
                    }
                }
                valueDomain.ListValues = values;
                if (currentAUXOutputType == AUXOutputType.InputZWeighted)
                {
                    parameter.Value = AUXOutputType.InputAWeighted;
                }
                else if (currentAUXOutputType == AUXOutputType.IntensityZWeighted)
                {
                    parameter.Value = AUXOutputType.IntensityAWeighted;
                }
                model.Localization.Localize(parameter, parameter.Name);

                //Cpb
                parameter = setupParameters["CpbFreqWeight"];
                // CpbFreqWeight is handled only when the lookup gives a parameter; the mapping
                // matches PeakFreqWeight.
                if (parameter != null)
                {
                    currentValue = (FreqWeight)parameter.Value;
                    valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                    values = new object[parameter.List.Count];
                    for (int i = 0; i < parameter.List.Count; i++)
                    {
                        FreqWeight tmpValue = ((FreqWeight)(parameter.List[i].Value));
                        if (tmpValue == FreqWeight.NoFreqWeight)
                        {
                            values[i] = FreqWeight.Z;
                        }
                        else
                        {
                            values[i] = tmpValue;
                        }
                    }
                    valueDomain.ListValues = values;
                    model.Localization.Localize(parameter, parameter.Name);

                    if (currentValue == FreqWeight.NoFreqWeight)
                    {
                        parameter.Value = FreqWeight.Z;
                    }
                }
            }
            else if (freqWeight == BroadBandFreqWeight.AC || freqWeight == BroadBandFreqWeight.BC) // BF / none
            {
                parameter = setupParameters["PeakFreqWeight"];
                currentValue = (FreqWeight)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                // The reverse mapping: each Z entry becomes NoFreqWeight at the same index, and a
                // current Z value follows.
                values = new object[parameter.List.Count];
                for (int i = 0; i < parameter.List.Count; i++)
                {
                    FreqWeight tmpValue = ((FreqWeight)(parameter.List[i].Value));
                    if (tmpValue == FreqWeight.Z)
                    {
                        values[i] = FreqWeight.NoFreqWeight;
                    }
                    else
                    {
                        values[i] = tmpValue;
                    }
                }
                valueDomain.ListValues = values;
                if (currentValue == FreqWeight.Z)
                {
                    parameter.Value = FreqWeight.NoFreqWeight;
                }
                model.Localization.Localize(parameter, parameter.Name);

                parameter = this.systemParameters["HeadphoneOutput"];
                HeadphoneOutputType currentHeadphoneOutputType = (HeadphoneOutputType)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                // Modify available values for head phone output
                valueDomain.ListValues = new object[] { HeadphoneOutputType.AnnotationsOnly, HeadphoneOutputType.InputZWeighted, HeadphoneOutputType.InputBWeighted, HeadphoneOutputType.InputCWeighted, HeadphoneOutputType.Input };
                // Here InputAWeighted maps back to InputZWeighted and Input is dropped, leaving
                // one slot fewer than parameter.List.
                values = new object[parameter.List.Count - 1];
                int k = 0;
                for (int i = 0; i < parameter.List.Count; i++)
                {
                    HeadphoneOutputType hpot = (HeadphoneOutputType)(parameter.List[i].Value);
                    if (hpot == HeadphoneOutputType.InputAWeighted)
                    {
                        values[k++] = HeadphoneOutputType.InputZWeighted;
                    }
                    else if (hpot != HeadphoneOutputType.Input)
                    {
                        values[k++] = hpot;
                    }
                }
                if (currentHeadphoneOutputType == HeadphoneOutputType.Input)
                {
                    parameter.Value = HeadphoneOutputType.InputCWeighted;
                }
                valueDomain.ListValues = values;
                if (currentHeadphoneOutputType == HeadphoneOutputType.InputAWeighted)
                {
                    parameter.Value = HeadphoneOutputType.InputZWeighted;
                }
                model.Localization.Localize(parameter, parameter.Name);

                parameter = setupParameters["SoundRecordingFrequencyWeighting"];
                FreqWeight currentSoundRecordingFrequencyWeighting = (FreqWeight)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                // NoFreqWeight replaces Z one for one, as for PeakFreqWeight.
                values = new object[parameter.List.Count];
                for (int i = 0; i < parameter.List.Count; i++)
                {
                    FreqWeight tmpValue = ((FreqWeight)(parameter.List[i].Value));
                    if (tmpValue == FreqWeight.Z)
                    {
                        values[i] = FreqWeight.NoFreqWeight;
                    }
                    else
                    {
                        values[i] = tmpValue;
                    }
                }
                valueDomain.ListValues = values;
                if (currentSoundRecordingFrequencyWeighting == FreqWeight.Z)
                {
                    parameter.Value = FreqWeight.NoFreqWeight;
                }
                model.Localization.Localize(parameter, parameter.Name);

                parameter = setupParameters["AuxOutput"];
                AUXOutputType currentAUXOutputType = (AUXOutputType)parameter.Value;
                valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                // The A-weighted input and intensity outputs map back to their Z-weighted
                // counterparts at the same index.
                values = new object[parameter.List.Count];
                for (int i = 0; i < parameter.List.Count; i++)
                {
                    AUXOutputType tmpValue = ((AUXOutputType)(parameter.List[i].Value));
                    if (tmpValue == AUXOutputType.InputAWeighted)
                    {
                        values[i] = AUXOutputType.InputZWeighted;
                    }
                    else if (tmpValue == AUXOutputType.IntensityAWeighted)
                    {
                        values[i] = AUXOutputType.IntensityZWeighted;
                    }
                    else
                    {
                        values[i] = tmpValue;
                    }
                }
                valueDomain.ListValues = values;
                if (currentAUXOutputType == AUXOutputType.InputAWeighted)
                {
                    parameter.Value = AUXOutputType.InputZWeighted;
                }
                else if (currentAUXOutputType == AUXOutputType.IntensityAWeighted)
                {
                    parameter.Value = AUXOutputType.IntensityZWeighted;
                }
                model.Localization.Localize(parameter, parameter.Name);

                //Cpb
                parameter = setupParameters["CpbFreqWeight"];
                // As in the other branch, this is skipped when the lookup gives no parameter; Z
                // maps back to NoFreqWeight.
                if (parameter != null)
                {
                    currentValue = (FreqWeight)parameter.Value;
                    valueDomain = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                    values = new object[parameter.List.Count];
                    for (int i = 0; i < parameter.List.Count; i++)
                    {
                        FreqWeight tmpValue = ((FreqWeight)(parameter.List[i].Value));
                        if (tmpValue == FreqWeight.Z)
                        {
                            values[i] = FreqWeight.NoFreqWeight;
                        }
                        else
                        {
                            values[i] = tmpValue;
                        }
                    }
                    valueDomain.ListValues = values;

                    if (currentValue == FreqWeight.Z)
                    {
                        parameter.Value = FreqWeight.NoFreqWeight;
                    }
                    model.Localization.Localize(parameter, parameter.Name);
                }
            }
        }

        /// <summary>Turns off the user events, called when instrument resets etc</summary>
        protected override void StopActiveEvents()
        {
            // Clears the event key and ZH0666 flags; the LED is written only when measurements are
            // supported and Matron is enabled, whereas ResetZH0666Event checks only Matron.
            this.eventButtonOn = false;
            ZH0666On = false;
            if (measurementsSupported && frontend.Settings.MatronEnable)
                frontend.Settings.MatronLed = ZH0666On;
        }

        /// <summary>
        /// Execute Trigger Input
        /// </summary>
        public override void ExecuteTriggerInput()
        {
        }
    }
}
