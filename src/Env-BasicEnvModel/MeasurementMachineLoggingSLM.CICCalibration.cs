/*
 * Runs the CIC check of the logging SLM measurement machine, and opens, loads, closes and stores
 * its logging recordings. StartCICCalibration sets the actuator and hands over to
 * StartCICCalibrationInternal, which branches on the measurement state (Paused or Stored versus
 * Running) and on currentCICType, arms the calibration object and switches the frontend preset
 * time mode. StopCICCalibration then reads the levels that calibration reports, grades them with
 * CICResult against the stored CICReferenceLevel or against TransducerCICReference, and writes
 * them to output or system parameters. Fields such as currentCICType, oldPresetTimeMode,
 * oldSoundRecordingMode and exclMarkerWasActive carry state from a start to its stop, so the stop
 * relies on a matching start. Most members bracket their work with Enter and Leave, and some
 * release that bracket for a while around display buffer or sound recording calls.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;

    using NMTStreamer;

    using PRIROLOR.BasicEnv.Storage;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System;

    using PRIROLOR.BasicEnv.Hardware;

    /*!
         *  \brief
         *  The main measurement machine used with the slm hardware
         *
         *  \details
         *  The main measurement machine used with the slm hardware
         */

    //! \cond doxygenIgnore
    partial class MeasurementMachineLoggingSLM : MeasurementMachineSLM, IMeasurementMachine
    {
        /// <summary>
        /// Starts a CIC check for the given type, assuming the caller already holds Enter. From
        /// Paused or Stored it resumes the measurement through PauseContinue, and from Running it
        /// arms the check in place. Any other state resets currentCICType and
        /// startCalibrationInProgress and throws InvalidOperationException. currentCICType is
        /// overwritten here and may become FirstSPLTCIC, which StopCICCalibration and
        /// UpdateAutoCICValues read later.
        /// </summary>
        private void StartCICCalibrationInternal(CICType typeOfCIC)
        {
            // Second applicability test: StartCICCalibration has already called this before its
            // Enter, so here it runs nested inside that Enter. On the false path it may also fire
            // state transitions or the Save command.
            if (!CICCheckApplicable(typeOfCIC))
            {
                return;
            }

            // ResetRMS begins false and is set only on the FirstSPLT, SPLStart and running
            // FirstSPLT paths. exclMarkerWasActive begins false and is captured only for SPLStart.
            currentCICType = typeOfCIC;
            calibration.ResetRMS = false;
            // The generator adjust comes from the capacitance formula in TransducerCICReference,
            // so it follows the channel currently selected in ChannelUsed.
            calibration.CICGeneratorAdjust = TransducerCICReference;
            exclMarkerWasActive = false;

            // Paused and Stored share one path: the measurement is resumed with the check running,
            // as opposed to the Running path below.
            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused
                || stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
            {
                // A check is refused while a calibration is already active. For FirstLeqdT it is
                // also refused if the user does not confirm the setup change. In both cases
                // currentCICType is put back to NoCIC so that StopCICCalibration sees no pending
                // type.
                if ((calibration.CalibrationActive) || 
                    (currentCICType == CICType.FirstLeqdT
                     && !ConfirmChange(ConfirmedChange.Setup)))
                {
                    currentCICType = CICType.NoCIC;
                    return;
                }

                // Resume of post-processing updates is turned off before the measurement
                // continues.
                templateModel.PostProcessingResumeUpdate(false);

                if (typeOfCIC == CICType.FirstLeqdT)
                {
                    // The sound recording mode is saved so that the manual branch of
                    // StopCICCalibration can restore it. For FirstLeqdT recording is forced off
                    // while the check runs.
                    oldSoundRecordingMode = (SoundRecordingMode)(model.SetupParameters["SoundRecordingMode"].Value);
                    model.SetupParameters["SoundRecordingMode"].Value = SoundRecordingMode.Off;
                }

                // With a CCLD transducer on the top socket the user gets a warning. Cancel undoes
                // the sound recording change made above and abandons the start before any state
                // transition.
                if (CCLDTransducerOnTopSocket())
                {
                    PopUpAnswer answer = model.QueryUser(model.Localization.GetString("GUI.Warning.CCLDTransducerSelected"),
                                                         PopUpButtons.OkAndCancel,
                                                         PopUpSeverity.Warning);

                    if (answer == PopUpAnswer.Cancel)
                    {
                        if (typeOfCIC == CICType.FirstLeqdT)
                        {
                            model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;
                        }
                        currentCICType = CICType.NoCIC;
                        return;
                    }
                }

                // The transition comes only after every point where the start can be refused, so a
                // cancelled start leaves the state machine untouched.
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                calibration.CICCalibrationActive = true;

                // FirstSPLT turns on automatic CIC and the preset time mode, and keeps the old
                // mode in oldPresetTimeMode for StopCICCalibration to restore. The type is then
                // renamed to FirstSPLTCIC, so a second start while running returns at once. Other
                // types on this path, such as FirstLeqdT, skip this block and leave
                // AutomaticCICRunning unchanged.
                if (CICType.FirstSPLT == currentCICType)
                {
                    calibration.ResetRMS = true;
                    setupParameters["AutoCICCheckOn"].ValueBoolean = true;
                    calibration.AutomaticCICRunning[0] = true;
                    oldPresetTimeMode = frontend.Settings.PresetTimeMode;
                    frontend.Settings.PresetTimeMode = TOnOff.EOn;

                    // CICBackErase(false) runs only when no exclude marker is active.
                    // StopCICCalibration checks excludeMarkerActive again to decide whether to
                    // erase once more.
                    if (!excludeMarkerActive)
                    {
                        CICBackErase(false);
                    }

                    currentCICType = CICType.FirstSPLTCIC;
                    startWithCIC = false;
                }

                // startCalibrationInProgress stays true only while the display buffers are
                // released. Leave and Enter around the call drop the caller's Enter for that time,
                // and the caller's matching Leave still follows in its finally.
                startCalibrationInProgress = true;

                Leave();
                DisplayBuffersSuspendUpdate(false);
                Enter();

                startCalibrationInProgress = false;
                return;
            }
            else
            {
                // While running, the switch picks the work by type. FirstSPLTCIC is already armed,
                // so it returns. Types not listed, such as FirstLeqdT or NoCIC, do nothing and
                // return.
                if (MeasurementStateMachine.States.Running == stateMachine.CurrentState)
                {
                    switch (currentCICType)
                    {
                        case CICType.FirstSPLTCIC:
                            return;

                        case CICType.FirstSPLT:
                        case CICType.Second:
                        case CICType.SecondSPLT:
                        case CICType.SPLStart:
                        case CICType.SPLStartSPLT:
                            // A FirstSPLT started during a run is turned into FirstSPLTCIC here,
                            // so the later type checks in this case treat it like that type.
                            if (CICType.FirstSPLT == currentCICType)
                            {
                                calibration.ResetRMS = true;
                                currentCICType = CICType.FirstSPLTCIC;
                                startWithCIC = false;
                            }

                            // For the Second family the active events are ended before the check.
                            // A level marker and a sound marker are placed one second after
                            // currentLoggingTime, for example 10:00:05 for a logging time of
                            // 10:00:04, if those markers are active. Sound recording is stopped
                            // with Enter released around that call and the marker call.
                            if (CICType.Second == currentCICType || CICType.SecondSPLT == currentCICType || CICType.SPLStartSPLT == currentCICType)
                            {
                                if (levelMarkerActive)
                                {
                                    LevelMarker(new DateTimeZone(currentLoggingTime.DateTime.AddSeconds(1)));
                                }

                                InternalStopActiveEvents();

                                Leave();
                                soundRecordingBlock.CommandHandler(PRIROLOR.BasicEnv.Application.CommandType.Stop, null);

                                if (soundMarkerActive)
                                {
                                    SoundMarker(null,
                                                new DateTimeZone(currentLoggingTime.DateTime.AddSeconds(1)));
                                }

                                Enter();
                            }
                            // SPLStart records whether an exclude marker was already active.
                            // StopCICCalibration then skips its back erase unless the marker was
                            // switched on during the check.
                            if (CICType.SPLStart == currentCICType)
                            {
                                calibration.ResetRMS = true;
                                exclMarkerWasActive = excludeMarkerActive;
                            }

                            // Common arming for every listed running type: automatic CIC on, the
                            // running flag for index 0, the preset time mode saved in
                            // oldPresetTimeMode and forced on, and the calibration marked active.
                            setupParameters["AutoCICCheckOn"].ValueBoolean = true;
                            calibration.AutomaticCICRunning[0] = true;
                            oldPresetTimeMode = frontend.Settings.PresetTimeMode;
                            frontend.Settings.PresetTimeMode = TOnOff.EOn;
                            calibration.CICCalibrationActive = true;

                            if (!excludeMarkerActive)
                            {
                                CICBackErase(false);
                            }

                            startCalibrationInProgress = true;

                            Leave();
                            DisplayBuffersSuspendUpdate(false);
                            Enter();

                            startCalibrationInProgress = false;
                            break;
                    }
                    return;
                }
                else
                {
                    // Only states other than Paused, Stored and Running reach this branch. The
                    // flags are reset before throwing so that no half-started check remains.
                    // StartCICCalibration's finally still performs the Leave.
                    startCalibrationInProgress = false;
                    currentCICType = CICType.NoCIC;

                    throw new System.InvalidOperationException("MeasurementMachineSLM.StartCICCalibration - cannot start CIC Check in state " + stateMachine.CurrentState);
                }
            }
        }

        /// <summary>
        /// Public entry point. After the first applicability test it sets the frontend actuator for
        /// the transducer type, then runs the internal start inside Enter, and the finally makes
        /// sure Leave follows even if the internal start throws.
        /// </summary>
        public override void StartCICCalibration(CICType typeOfCIC)
        {
            if (!CICCheckApplicable(typeOfCIC))
            {
                return;
            }

            Enter();
            // When ActuatorTransducer is true the actuator setting is set to false. Otherwise the
            // actuator is cleared through ClearActuator.
            if (ActuatorTransducer())
            {
                frontend.Settings.Actuator = false;
            }
            else
            {
                frontend.Settings.ClearActuator();
            }

            try
            {
                StartCICCalibrationInternal(typeOfCIC);
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Returns true only when the selected channel's input is TransducerCCLD and its transducer
        /// family is Built_inTransducers. Every other case takes state-dependent side effects for
        /// some check types, clears currentCICType and CICCalibrationActive, and returns false. If
        /// ChannelUsed is neither channel, channelName stays empty and the unsuffixed parameter
        /// names are looked up.
        /// </summary>
        protected bool CICCheckApplicable(CICType typeOfCIC)
        {
            Enter();
            ChannelUsed channelUsed = (ChannelUsed)setupParameters["ChannelUsed"].Value;
            string channelName = "";

            switch (channelUsed)
            {
                case ChannelUsed.Channel1:
                    channelName = Model.ChannelName(TChannels.Ch1);
                    break;
                case ChannelUsed.Channel2:
                    channelName = Model.ChannelName(TChannels.Ch2);
                    break;
            }

            InputEnum inputEnum = (InputEnum)setupParameters["Input" + channelName].Value;

            if (inputEnum == InputEnum.TransducerCCLD)
            {
                FamilyEnum currentFamilyEnum = (FamilyEnum)systemParameters["TransducerFamily" + channelName].Value;

                if (currentFamilyEnum == FamilyEnum.Built_inTransducers)
                {
                    Leave();
                    return true;
                }
            }

            // Leave comes before the switch, so the transitions and the Save command below run
            // without this method's Enter. Enter is taken again only to reset the fields.
            Leave();
            switch (typeOfCIC)
            {
                // FirstSPLT from Paused or Stored resumes the measurement. Second pauses a running
                // measurement. SPLStartSPLT executes the model's Save command. Other types only
                // have their fields reset.
                case CICType.FirstSPLT:
                    if (MeasurementStateMachine.States.Paused == stateMachine.CurrentState || MeasurementStateMachine.States.Stored == stateMachine.CurrentState)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                    }

                    break;
                case CICType.Second:
                    if (MeasurementStateMachine.States.Running == stateMachine.CurrentState)
                    {
                        stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                    }
                    break;
                case CICType.SPLStartSPLT:
                    model.Commands["Save"].Execute(new object());
                    break;
            }

            Enter();
            currentCICType = CICType.NoCIC;
            calibration.CICCalibrationActive = false;
            Leave();
            return false;
        }

        /// <summary>
        /// Clears the automatic CIC flag and the AutoCICCheckOn setting only when both conditions
        /// hold: the calibration state is CICAutoSuccess and index 0 is still running. Otherwise
        /// nothing changes.
        /// </summary>
        protected void CICAutomaticRunningReset()
        {
            if (calibration.CurrentCalibrationState == CalibrationState.CICAutoSuccess
                && calibration.AutomaticCICRunning[0])
            {
                calibration.AutomaticCICRunning[0] = false;
                setupParameters["AutoCICCheckOn"].ValueBoolean = false;
            }
        }

        /// <summary>
        /// Expected CIC level from a capacitive divider: cable capacitance over the sum of
        /// transducer, SLM input and cable capacitance, taken as 20·log10 and scaled by 100. For
        /// example, a transducer capacitance of 500e-12 gives 200/(500+300+200) = 0.2, and
        /// 2000·log10(0.2) ≈ -1397.9. An actuator transducer adds 2000, giving about 602.1. The
        /// channel name suffix comes from ChannelUsed, as in CICCheckApplicable.
        /// </summary>
        double TransducerCICReference
        {
            get
            {
                ChannelUsed channelUsed = (ChannelUsed)setupParameters["ChannelUsed"].Value;
                string channelName = "";

                switch (channelUsed)
                {
                    case ChannelUsed.Channel1:
                        channelName = Model.ChannelName(TChannels.Ch1);
                        break;
                    case ChannelUsed.Channel2:
                        channelName = Model.ChannelName(TChannels.Ch2);
                        break;
                }

                double transducerCapacitance = systemParameters["TransducerCapacitance" + channelName].ValueDouble;
                double cableCapacitance = 200e-12;
                double inputImpedanceSLM = 300e-12; // pF
                double cicReference = 20 * 100 * Math.Log10(cableCapacitance / (transducerCapacitance + inputImpedanceSLM + cableCapacitance));

                if (ActuatorTransducer())
                {
                    cicReference = cicReference + 20 * 100;
                }

                return cicReference;
            }
        }

        /// <summary>
        /// Grades the last CIC measurement. The CIC level is the measured output minus the
        /// generator output at index 0. The check fails with BackgroundNoiseTooHigh when the
        /// measured level is not more than 1600 above the greater of the two background readings.
        /// For example, background readings of 3000 and 2800 with a measured level of 4500 give
        /// 3000 + 1600 = 4600 &gt;= 4500, so it fails.
        /// </summary>
        protected CICStatusInformation CICResult(string channelName)
        {
            int cicLevel = calibration.CICMeasLevelOutput[0]
                                        - calibration.CICGeneratorLevelOutput[0];
            short minBground = 0;

            // Of the before and after background readings, the greater one is kept. A tie takes
            // the after reading, which is the same value.
            if (calibration.BackgroundLevelAfterOutput[0] >= calibration.BackgroundLevelBeforeOutput[0])
            {
                minBground = calibration.BackgroundLevelAfterOutput[0];
            }
            else
            {
                minBground = calibration.BackgroundLevelBeforeOutput[0];
            }

            if (minBground + 16 * 100 >= calibration.CICMeasLevelOutput[0])
            {
                return CICStatusInformation.BackgroundNoiseTooHigh;
            }


            // With no stored reference, the level must lie within ±200 of TransducerCICReference
            // to count as Success. For example, a reference of -1397.9 accepts levels from -1597.9
            // to -1197.9. Outside that band the result is DeviationFromReferenceTolerance.
            if (systemParameters["CICReferenceLevel" + channelName].Undefined)
            {
                double tempCICReference = TransducerCICReference;

                if (cicLevel + 2 * 100 >= tempCICReference
                    && cicLevel - 2 * 100 <= tempCICReference)
                {
                    return CICStatusInformation.Success;
                }

                return CICStatusInformation.DeviationFromReferenceTolerance;
            }
            else
            {
                // With a stored reference the band narrows to ±50. For example, a reference of
                // 1000 accepts 950 to 1050, and 1051 gives DeviationFromReference.
                double cicRef = systemParameters["CICReferenceLevel" + channelName].ValueDouble;
                if (cicLevel + 0.5 * 100 >= cicRef
                    && cicLevel - 0.5 * 100 <= cicRef)
                {
                    return CICStatusInformation.Success;
                }

                return CICStatusInformation.DeviationFromReference;
            }
        }

        /// <summary>
        /// Puts each of the eight output parameters of one CIC group, named by the prefix such as
        /// "First" or "Second", back to its own UndefinedValue. These are the same names
        /// UpdateCICParameters fills.
        /// </summary>
        protected virtual void ResetCICParameters(string cicName)
        {
            outputParameters[cicName + "CICTimeZone"].Value = outputParameters[cicName + "CICTimeZone"].UndefinedValue;
            outputParameters[cicName + "CICLevel"].Value = outputParameters[cicName + "CICLevel"].UndefinedValue;
            outputParameters[cicName + "CICBackgroundLevelBefore"].Value = outputParameters[cicName + "CICBackgroundLevelBefore"].UndefinedValue;
            outputParameters[cicName + "CICMeasureLevel"].Value = outputParameters[cicName + "CICMeasureLevel"].UndefinedValue;

            outputParameters[cicName + "CICGeneratorLevel"].Value = outputParameters[cicName + "CICGeneratorLevel"].UndefinedValue;
            outputParameters[cicName + "CICBackgroundLevelAfter"].Value = outputParameters[cicName + "CICBackgroundLevelAfter"].UndefinedValue;
            outputParameters[cicName + "CICDeviationFromReference"].Value = outputParameters[cicName + "CICDeviationFromReference"].UndefinedValue;
            outputParameters[cicName + "CICStatus"].Value = outputParameters[cicName + "CICStatus"].UndefinedValue;
        }

        /// <summary>
        /// Marks the LAeqdT result undefined only when the logging buffer is not suspended and the
        /// parameter lookup returns an entry. Otherwise it leaves the result as it is.
        /// </summary>
        protected virtual void ResetLAeqdTResult()
        {
            if (!loggingDisplayBuffer.SuspendUpdate 
                && outputParameters["LAeqdT-Result"] != null)
            {
                outputParameters["LAeqdT-Result"].Undefined = true;
            }
        }

        /// <summary>
        /// Copies the current CIC levels into the output parameters with the given prefix. The
        /// status comes from CICResult but is replaced by ReferenceUndefined when no
        /// CICReferenceLevel is stored, and the deviation is then 0. A defined reference gives the
        /// deviation as the level minus the reference, cast to short. For example, 4000 - 3950.7 =
        /// 49.3 is stored as 49.
        /// </summary>
        protected void UpdateCICParameters(string cicName, string channelName)
        {
            CICStatusInformation currentCICStatus = CICResult(channelName);
            int measLevel = calibration.CICMeasLevelOutput[0]
                                        - calibration.CICGeneratorLevelOutput[0];

            outputParameters[cicName + "CICTimeZone"].Value = new DateTimeZone();
            outputParameters[cicName + "CICLevel"].Value = (short)measLevel;
            outputParameters[cicName + "CICBackgroundLevelBefore"].Value = calibration.BackgroundLevelBeforeOutput[0];
            outputParameters[cicName + "CICMeasureLevel"].Value = calibration.CICMeasLevelOutput[0];

            outputParameters[cicName + "CICGeneratorLevel"].Value = calibration.CICGeneratorLevelOutput[0];
            outputParameters[cicName + "CICBackgroundLevelAfter"].Value = calibration.BackgroundLevelAfterOutput[0];
            if (systemParameters["CICReferenceLevel" + channelName].Undefined)
            {
                outputParameters[cicName + "CICDeviationFromReference"].Value = (short)0;
                currentCICStatus = CICStatusInformation.ReferenceUndefined;
            }
            else
            {
                double deviation = measLevel - systemParameters["CICReferenceLevel" + channelName].ValueDouble;
                outputParameters[cicName + "CICDeviationFromReference"].Value = (short)deviation;
            }

            outputParameters[cicName + "CICStatus"].Value = currentCICStatus;
        }

        /// <summary>
        /// Acts only when the CICCheck setup is on. FirstSPLTCIC fills the "First" group, and
        /// Second, SecondSPLT and SPLStartSPLT fill the "Second" group. SPLStart and other types
        /// write nothing.
        /// </summary>
        protected virtual void UpdateAutoCICValues(string channelName)
        {
            if ((OffOn)setupParameters["CICCheck"].Value == OffOn.on)
            {
                if (currentCICType == CICType.FirstSPLTCIC)
                {
                    UpdateCICParameters("First", channelName);
                }

                if (currentCICType == CICType.Second || currentCICType == CICType.SecondSPLT || currentCICType == CICType.SPLStartSPLT)
                {
                    UpdateCICParameters("Second", channelName);
                }

            }
        }

        /// <summary>
        /// Ends a CIC check. When automatic CIC is running, the measurement must be Running,
        /// otherwise it throws after Leave. The levels go to output parameters and the saved preset
        /// time mode is restored. Otherwise this is a manual check: the measurement is paused and
        /// reset, the user is asked about the result, and the levels go to system parameters.
        /// </summary>
        public override void StopCICCalibration()
        {
            Enter();
            ChannelUsed channelUsed = (ChannelUsed)setupParameters["ChannelUsed"].Value;
            string channelName = "";
            IPersistentDataTransducer transducer = null;

            // transducer stays null and channelName empty when ChannelUsed is neither channel.
            switch (channelUsed)
            {
                case ChannelUsed.Channel1:
                    channelName = Model.ChannelName(TChannels.Ch1);
                    transducer = model.GetCurrentTransducer(TChannels.Ch1);
                    break;
                case ChannelUsed.Channel2:
                    channelName = Model.ChannelName(TChannels.Ch2);
                    transducer = model.GetCurrentTransducer(TChannels.Ch2);
                    break;
            }

            if (calibration.AutomaticCICRunning[0])
            {
                UpdateAutoCICValues(channelName);
                if (stateMachine.CurrentState == MeasurementStateMachine.States.Running)
                {
                    // Second pauses the run. SecondSPLT only clears the type and returns, skipping
                    // the marker, preset time mode and state updates below. SPLStartSPLT clears
                    // the active flag and runs Save before the common steps.
                    switch (currentCICType)
                    {
                        case CICType.Second:
                            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                            break;
                        case CICType.SecondSPLT:
                            currentCICType = CICType.NoCIC;
                            Leave();
                            return;
                        case CICType.SPLStartSPLT:
                            calibration.CICCalibrationActive = false;
                            model.Commands["Save"].Execute(new object());
                            break;
                    }

                    // A second back erase is done only when an exclude marker became active during
                    // the check. exclMarkerWasActive is true only if an SPLStart found the marker
                    // already on. FirstSPLTCIC and SPLStart erase with true, and the other types
                    // with false.
                    if (excludeMarkerActive && !exclMarkerWasActive)
                    {
                        if (currentCICType == CICType.FirstSPLTCIC || currentCICType == CICType.SPLStart)
                        {
                            CICBackErase(true);
                        }
                        else
                        {
                            CICBackErase(false);
                        }
                    }

                    calibration.CICCalibrationActive = false;
                    frontend.Settings.PresetTimeMode = oldPresetTimeMode;
                    calibration.CurrentCalibrationState = CalibrationState.CICAutoSuccess;

                    // CICAutoSuccess is set just before, so CICAutomaticRunningReset always clears
                    // the automatic flag here, except for SPLStart, which keeps automatic CIC
                    // running.
                    if (currentCICType != CICType.SPLStart)
                    {
                        CICAutomaticRunningReset();
                    }

                    // FirstSPLTCIC is left in currentCICType. Every other type is cleared to
                    // NoCIC.
                    if (currentCICType != CICType.FirstSPLTCIC)
                    {
                        currentCICType = CICType.NoCIC;
                    }
                }
                else
                {
                    Leave();
                    throw new System.InvalidOperationException("StopCICCalibration: Measurement state NOT Running!");
                }
            }
            else
            {
                // Manual path: it pauses, clears the active flag and resets the state machine,
                // then restores the sound recording mode saved when the check started.
                currentCICType = CICType.NoCIC;
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                calibration.CICCalibrationActive = false;
                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Reset);
                model.SetupParameters["SoundRecordingMode"].Value = oldSoundRecordingMode;

                // Compute CIC level, SPL - Generator offset
                String message = "";
                PopUpAnswer answer = PopUpAnswer.Ok;
                CICStatusInformation statusInfo = CICResult(channelName);
                bool saveAsRefCic = false;

                // Each result gets its own localized message. All results except
                // BackgroundNoiseTooHigh offer Ok and Cancel with the reference prompt text, and a
                // Cancel answer sets saveAsRefCic. BackgroundNoiseTooHigh offers only Ok, so it
                // can never be saved as reference.
                switch (statusInfo)
                {
                    case CICStatusInformation.BackgroundNoiseTooHigh:
                        message = "GUI.Warning.CICResultBackgroundNoise";
                        answer = model.QueryUser(model.Localization.GetString(message),
                                                 PopUpButtons.Ok,
                                                 PopUpSeverity.Error);
                        break;

                    case CICStatusInformation.DeviationFromReference:
                        message = "GUI.Warning.CICResultDeviationFromReference";
                        answer = model.QueryUser(model.Localization.GetString(message),
                                                 PopUpButtons.OkAndCancel,
                                                 PopUpSeverity.Information,
                                                 model.Localization.GetString("GUI.General.CICReferencePrompt"));

                        if (answer == PopUpAnswer.Cancel)
                        {
                            saveAsRefCic = true;
                        }

                        break;
                    case CICStatusInformation.DeviationFromReferenceTolerance:
                        message = "GUI.Warning.CICResultDeviationFromReferenceTolerance";
                        answer = model.QueryUser(model.Localization.GetString(message),
                                                 PopUpButtons.OkAndCancel,
                                                 PopUpSeverity.Information,
                                                 model.Localization.GetString("GUI.General.CICReferencePrompt"));

                        if (answer == PopUpAnswer.Cancel)
                        {
                            saveAsRefCic = true;
                        }

                        break;
                    case CICStatusInformation.Success:
                        message = "GUI.Warning.CICResultSuccess";
                        answer = model.QueryUser(model.Localization.GetString(message),
                                                 PopUpButtons.OkAndCancel,
                                                 PopUpSeverity.Information,
                                                 model.Localization.GetString("GUI.General.CICReferencePrompt"));

                        if (answer == PopUpAnswer.Cancel)
                        {
                            saveAsRefCic = true;
                        }
                        break;
                }

                // When saving as reference, the transducer's CIC calibration record, if present,
                // gets the default reference level, and the stored status becomes Success whatever
                // CICResult returned.
                if (saveAsRefCic)
                {
                    if (transducer.CalibrationHistory.CICCalibration != null)
                    {
                        transducer.CalibrationHistory.CICCalibration.CICReferenceLevel = PersistentDataCICCalibration.CICDefaultReferenceLevel;
                    }
                    statusInfo = CICStatusInformation.Success;
                }

                int cicLevel = calibration.CICMeasLevelOutput[0]
                                            - calibration.CICGeneratorLevelOutput[0];

                systemParameters["CICTimeZone" + channelName].Value = new DateTimeZone();
                systemParameters["CICLevel" + channelName].ValueDouble = cicLevel;
                systemParameters["CICBackgroundLevelBefore" + channelName].ValueDouble = calibration.BackgroundLevelBeforeOutput[0];
                systemParameters["CICMeasLevel" + channelName].ValueDouble = calibration.CICMeasLevelOutput[0];

                systemParameters["CICGeneratorLevel" + channelName].ValueDouble = calibration.CICGeneratorLevelOutput[0];
                systemParameters["CICBackgroundLevelAfter" + channelName].ValueDouble = calibration.BackgroundLevelAfterOutput[0];

                // The deviation is 0 when no reference is stored, otherwise the level minus the
                // reference as a double. Unlike UpdateCICParameters, it is not truncated.
                if (systemParameters["CICReferenceLevel" + channelName].Undefined)
                {
                    systemParameters["CICDeviationFromReference" + channelName].ValueDouble = 0;
                }
                else
                {
                    double deviation = cicLevel - systemParameters["CICReferenceLevel" + channelName].ValueDouble;
                    systemParameters["CICDeviationFromReference" + channelName].ValueDouble = deviation;
                }
                systemParameters["CICStatus" + channelName].Value = statusInfo;
                // Only Success gives CICSuccess. Every other status gives CICFailed, and the
                // result is also copied to the model's CalibrationState system parameter.
                if (statusInfo == CICStatusInformation.Success)
                {
                    calibration.CurrentCalibrationState = CalibrationState.CICSuccess;
                }
                else
                {
                    calibration.CurrentCalibrationState = CalibrationState.CICFailed;
                }

                model.SystemParameters["CalibrationState"].Value = calibration.CurrentCalibrationState;
            }

            Leave();
        }

        /// <summary>
        /// Does nothing while a calibration is active. Otherwise it sets startWithCIC, fires the
        /// Store transition, and only after Leave prepares the logging buffers for saving and waits
        /// for the three updating buffers.
        /// </summary>
        public override void Store()
        {
            Enter();
            if (calibration.CalibrationActive)
            {
                Leave();
                return;
            }

            startWithCIC = true;

            stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.Store);

            Leave();
            loggingDisplayBuffer.PrepareForSave();
            fastLoggingDisplayBuffer.PrepareForSave();

            // wait until synchronous autoSaving is complete (otherwise it hangs)
            slowDisplayBuffer.WaitForUpdateDone();
            loggingDisplayBuffer.WaitForUpdateDone();
            fastLoggingDisplayBuffer.WaitForUpdateDone();
        }

        /// <summary>
        /// Applies the same suspend flag to all four display buffers.
        /// </summary>
        public override void SuspendUpdate(bool suspend)
        {
            slowDisplayBuffer.SuspendUpdate = suspend;
            loggingDisplayBuffer.SuspendUpdate = suspend;
            fastLoggingDisplayBuffer.SuspendUpdate = suspend;
            fastDisplayBuffer.SuspendUpdate = suspend;
        }

        /*!
             *  \brief
             *  Open recording file
             *  \details
             *  Open recording file
             */
        public virtual IStorageOpenRecording OpenFastLoggingRecording
        {
            // Returns the open fast logging recording at the index currentFastLoggingRecording,
            // the slot that LoadRecordings and OpenRecordings fill.
            get
            {
                return openFastLoggingRecording[currentFastLoggingRecording];
            }
        }

        /// <summary>
        /// Returns the open logging recording at the index currentLoggingRecording.
        /// </summary>
        public virtual IStorageOpenRecording OpenLoggingRecording
        {
            get
            {
                return openLoggingRecording[currentLoggingRecording];
            }
        }

        /// <summary>
        /// Does nothing while a calibration is active; that early return does its own Leave before
        /// the try. Otherwise it closes the fast logging, logging and marker files, then marks
        /// every measurement output of each of the four buffers undefined. Each loop holds that
        /// buffer's parameter critical section when the buffer exists.
        /// </summary>
        public virtual void CloseRecordings()
        {
            Enter();

            if ((calibration != null) && (calibration.CalibrationActive))
            {
                Leave();
                return;
            }

            try
            {
                CloseFastLoggingRecordings();
                CloseLoggingRecordings();
                CloseMarkerFiles();
                ClearMarkerDescriptionParameters();

                // A null buffer skips only its critical section. Its outputs are still marked
                // undefined without it.
                if (fastLoggingDisplayBuffer != null)
                {
                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                }
                int count = fastLoggingMeasurementOutputs.Length;
                for (int i = 0; i < count; ++i)
                {
                    MeasurementOutput measurementOutput = fastLoggingMeasurementOutputs[i];

                    measurementOutput.Undefined();
                }
                if (fastLoggingDisplayBuffer != null)
                {
                    fastLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }

                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                }
                count = loggingMeasurementOutputs.Length;
                for (int i = 0; i < count; ++i)
                {
                    MeasurementOutput measurementOutput = loggingMeasurementOutputs[i];

                    measurementOutput.Undefined();
                }
                if (loggingDisplayBuffer != null)
                {
                    loggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }

                if (slowDisplayBuffer != null)
                {
                    slowDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                }
                count = slowMeasurementOutputs.Length;
                for(int i = 0; i < count; ++i) 
                {
                    MeasurementOutput measurementOutput = slowMeasurementOutputs[i];

                    measurementOutput.Undefined();
                }
                if (slowDisplayBuffer != null)
                {
                    slowDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }

                if (fastDisplayBuffer != null)
                {
                    fastDisplayBuffer.CriticalSectionUpdateParameters.Enter();
                }
                count = fastMeasurementOutputs.Length;
                for (int i = 0; i < count; ++i)
                {
                    MeasurementOutput measurementOutput = fastMeasurementOutputs[i];

                    measurementOutput.Undefined();
                }
                if (fastDisplayBuffer != null)
                {
                    fastDisplayBuffer.CriticalSectionUpdateParameters.Leave();
                }
            }
            finally
            {
                Leave();
            }
        }


        /// <summary>
        /// Loads a stored project's recordings for viewing. It turns on freeze mode, opens the two
        /// recordings, the marker file and the profile annotations, resets the load time window,
        /// and points CurrentLoggingTime-Set at the start of the logging recording. The return
        /// value is only what OpenTheLoggingRecording reports, and the fast logging result is
        /// ignored.
        /// </summary>
        public virtual bool LoadRecordings(IPersistentDataProject project)
        {
            setupParameters["FreezeMode"].ValueBoolean = true;

            if (MeasurementMachineBase.traceParameterUsage.TraceInfo) TraceOutputParameterUsage("LoadRecordings Start");

            IStorageFolder folder = project.StorageFolder;

            // Detach the save signals of all output parameters
            int count = outputParameters.Count;
            // Entries whose UserObject is not a UserObject, or which carry no MeasurementOutput,
            // are skipped. Only the others lose their SaveSignal.
            for (int i = 0; i < count; ++i)
            {
                UserObject userObject = outputParameters[i].UserObject as UserObject;
                if (userObject != null)
                {
                    MeasurementOutput measurementOutput = userObject.MeasurementOutput as MeasurementOutput;
                    if (measurementOutput != null)
                    {
                        measurementOutput.SaveSignal = null;
                    }
                }
            }

            OpenTheFastLoggingRecording(folder, out openFastLoggingRecording[currentFastLoggingRecording]);
            bool completeLoad = OpenTheLoggingRecording(folder, out openLoggingRecording[currentLoggingRecording]);
            OpenMarkerFile(project, "MarkerFile.dat");
            
            const string ProfileAnnotationsFileName = "ProfileAnnotations";
            // The profile annotation container at the current index is replaced with one built for
            // this project.
            templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] = new PersistentDataProfileAnnotationContainer(project, ProfileAnnotationsFileName, 0);

            long beginTimes, endTimes;
            // The begin offset from GetTimes, converted through BKTimeSpan, is added to the
            // recording's StartTime, so startTime is the first stored time and not the recording's
            // nominal start.
            openLoggingRecording[currentLoggingRecording].GetTimes(out beginTimes, out endTimes);
            DateTime startTime = openLoggingRecording[currentLoggingRecording].StartTime + (new BKTimeSpan(beginTimes)).TimeSpan;
            DateTime endTime = openLoggingRecording[currentLoggingRecording].StartTime + (new BKTimeSpan(endTimes)).TimeSpan;

            // The load windows are opened to the full DateTime range, and both current load times
            // start at startTime.
            loadLoggingTimeBegin = DateTime.MinValue;
            loadLoggingTimeEnd = DateTime.MaxValue;
            loadFastLoggingTimeBegin = DateTime.MinValue;
            loadFastLoggingTimeEnd = DateTime.MaxValue;
            loadCurrentLoggingTime = startTime;
            loadCurrentFastLoggingTime = startTime;
            freezeTime = DateTime.MinValue;

            // Set "CurrentLoggingTime-Set" value to the beginning of the recording                  
            IParameter startDateTimeParameter = outputParameters["StartDateTime"];
            // The time zone and the clock synchronized flag are taken from the StartDateTime
            // output so that the new value keeps them.
            BKTimeZone timeZone = ((DateTimeZone)startDateTimeParameter.Value).TimeZone;
            bool clockSynchronized = startDateTimeParameter.ValueBoolean;
            setupParameters["CurrentLoggingTime-Set"].Value = new DateTimeZone(startTime, timeZone, clockSynchronized);
            
            // For the Total result selector the value is overwritten with the StartDateTime
            // parameter itself.
            if (resultSelector == OutputParameterGroupIndex.Total)
            {
                setupParameters["CurrentLoggingTime-Set"].Value = outputParameters["StartDateTime"].Value;
            }

            if (MeasurementMachineBase.traceParameterUsage.TraceInfo) TraceOutputParameterUsage("LoadRecordings End");
            return completeLoad;
        }

        /// <summary>
        /// Opens the same recordings and files as LoadRecordings, but for the model's current
        /// project. It ignores the load result and leaves freeze mode, save signals and load times
        /// untouched.
        /// </summary>
        public virtual void OpenRecordings()
        {
            IStorageFolder folder = model.CurrentProject.StorageFolder;

            OpenTheFastLoggingRecording(folder, out openFastLoggingRecording[currentFastLoggingRecording]);
            OpenTheLoggingRecording(folder, out openLoggingRecording[currentLoggingRecording]);
            OpenMarkerFile(model.CurrentProject, "MarkerFile.dat");

            const string ProfileAnnotationsFileName = "ProfileAnnotations";
            templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer] = new PersistentDataProfileAnnotationContainer(model.CurrentProject, ProfileAnnotationsFileName, 0);
        }

        public override float DisplayBufferCpuInstantaneousLoad
        {
            get
            {
                // The sum of the four buffers' loads is reported only when all four exist. If any
                // of them is missing, 0 is returned.
                if (slowDisplayBuffer != null
                    && fastDisplayBuffer != null
                    && loggingDisplayBuffer != null
                    && fastLoggingDisplayBuffer != null)
                {
                    return slowDisplayBuffer.CpuInstantaneousLoad
                        + fastDisplayBuffer.CpuInstantaneousLoad
                        + loggingDisplayBuffer.CpuInstantaneousLoad
                        + fastLoggingDisplayBuffer.CpuInstantaneousLoad;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// Passes the frontend's own load through unchanged.
        /// </summary>
        public override float FrontendCpuInstantaneousLoad
        {
            get
            {
                return frontend.CpuInstantaneousLoad;
            }
        }


        /*!
        *  \brief
        *  create annotation
        *  \details
        *  create annotation
        */
        public override IPersistentDataAnnotation CreateAnnotation(PersistentDataAnnotationType type, IPersistentDataAnnotationContainer container, PersistentDataProfileAnnotationContainer profileContainerAnnotations, DateTimeZone dateTimeZone)
        {
            IPersistentDataAnnotation persistentDataAnnotation = null;
            EnterAnnotationCriticalSection();
            try
            {
                // retval is true only while Running with no calibration active. The & evaluates
                // both sides.
                MeasurementStateMachine.States state = stateMachine.CurrentState;
                bool retval = (state == MeasurementStateMachine.States.Running)
                    & !calibration.CalibrationActive;

                // Given a timestamp, or while measuring, the annotation goes into the profile
                // container and a marker is added to the matching time history. It returns null if
                // no profile container is passed. Without a timestamp and while not measuring, it
                // goes into the general container under a generated name.
                if ((dateTimeZone != null) || retval)
                {
                    if (profileContainerAnnotations != null)
                    {
                        persistentDataAnnotation = profileContainerAnnotations.CreateAnnotationBegin(null, type);

                        // Without a timestamp the fast logging buffer's start time is used. The
                        // marker then begins and ends at that same instant.
                        if (dateTimeZone == null)
                        {
                            dateTimeZone = fastLoggingDisplayBuffer.StartDateTimeZone;
                        }

                        string annotationName;
                        // Sound maps to VoiceAnnotation and Text to TextAnnotation. Every other
                        // annotation type maps to ImageAnnotation.
                        if (type == PersistentDataAnnotationType.Sound)
                        {
                            annotationName = "VoiceAnnotation";
                        }
                        else if (type == PersistentDataAnnotationType.Text)
                        {
                            annotationName = "TextAnnotation";
                        }
                        else
                        {
                            annotationName = "ImageAnnotation";
                        }

                        IParameterTimeHistory parameterTimeHistory = model.OutputParameters[annotationName]
                                                                          as IParameterTimeHistory;
                        parameterTimeHistory.Create(dateTimeZone, new ParameterMarkerData(dateTimeZone, dateTimeZone), false,
                                                    persistentDataAnnotation);
                    }
                }
                else
                {
                    persistentDataAnnotation = container.CreateAnnotationBegin(container.GenerateAnnotationName(type), type);
                }
            }
            finally
            {
                LeaveAnnotationCriticalSection();
            }
            return persistentDataAnnotation;
        }
    }
    //! \endcond doxygenIgnore
}
