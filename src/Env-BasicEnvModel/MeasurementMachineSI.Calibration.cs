/*
 * Runs the two calibration flows of the measurement machine: a sensitivity calibration and an
 * acoustic phase calibration. For the sensitivity flow, SaveSettingsBeforeCalibration captures
 * setup and frontend values in old* fields. After the measurement, AfterCalibrationActions either
 * accepts new sensitivities or rolls back to the captured values, and
 * RestoreSettingsAfterCalibration puts the other captured settings back. For the phase flow,
 * InitializePhaseCalibration saves settings and starts the state machine, and
 * StartPhaseCalibration or StartPhaseVerify runs a measurement. StopPhaseCalibration hands the
 * result to AfterPhaseCalibrationActions, and TerminatePhaseCalibration restores everything. Most
 * steps stop and restart the state machine with the Init flag raised while parameters change.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Represents a measurement machine. It is a wrapper arround the statemachine of the application
    /// that offers a simple interface to a client. It could be the GUI, a SCPI interface, or a unit test.
    /// </summary>
    internal partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region Calibration
        /// <summary>
        /// Chooses the outcome of a sensitivity calibration from
        /// siCalibration.CurrentCalibrationState. On rejection or failure it rolls back to
        /// oldSensitivityParameter, so SaveSettingsBeforeCalibration must already have filled that
        /// array.
        /// </summary>
        protected virtual void AfterCalibrationActions()
        {
            Boolean oldInit;
            String localizedCalibrationState;
            // define the different transducers
            IPersistentDataTransducerDatabase PersistentData = model.PersistentData.TransducerDatabase;
            IPersistentDataTransducer transducerCh1 = null, transducerCh2 = null;
            // Channel names are used as suffixes for parameter keys, for example "Input" + name or
            // "Sensitivity" + name.
            String nameCh1 = Model.ChannelName(TChannels.Ch1);
            String nameCh2 = Model.ChannelName(TChannels.Ch2);
            InputEnum inputSettingCh1 = (InputEnum)model.SetupParameters["Input" + nameCh1].Value;
            const TChannels chCh1 = TChannels.Ch1;
            // The Input setup value selects the transducer: TopSocket uses the top-socket entry
            // and Direct uses the rear-socket entry. Any other value throws before anything has
            // been changed.
            switch (inputSettingCh1)
            {
                case InputEnum.TopSocket:
                    transducerCh1 = PersistentData.GetTopSocketTransducer(chCh1, true);
                    break;
                case InputEnum.Direct:
                    transducerCh1 = PersistentData.GetRearSocketTransducer(chCh1, true);
                    break;
                default:
                    throw new InvalidOperationException(String.Format(
                        "MeasurementMachineSI.CalibrationSettings - unknown Channel 1 'Input' value: {0}",
                        inputSettingCh1.ToString()));
            }
            InputEnum inputSettingCh2 = (InputEnum)model.SetupParameters["Input" + nameCh2].Value;
            const TChannels chCh2 = TChannels.Ch2;
            switch (inputSettingCh2)
            {
                case InputEnum.TopSocket:
                    transducerCh2 = PersistentData.GetTopSocketTransducer(chCh2, true);
                    break;
                case InputEnum.Direct:
                    transducerCh2 = PersistentData.GetRearSocketTransducer(chCh2, true);
                    break;
                default:
                    throw new InvalidOperationException(String.Format(
                        "MeasurementMachineSI.CalibrationSettings - unknown Channel 2 'Input' value: {0}",
                        inputSettingCh2.ToString()));
            }
            if (transducerCh1 == null)
            {
                throw new InvalidOperationException(String.Format(
                    "MeasurementMachineSI.CalibrationSettings - unknown Channel 1 transducer serial no: '{0}'",
                    transducerCh1.SerialNo));
            }
            if (transducerCh2 == null)
            {
                throw new InvalidOperationException(String.Format(
                    "MeasurementMachineSI.CalibrationSettings - unknown Channel 2 transducer serial no: '{0}'",
                    transducerCh2.SerialNo));
            }
            IPersistentDataCalibrationHistory calibrationHistoryCh1 = transducerCh1.CalibrationHistory;
            IPersistentDataCalibrationHistory calibrationHistoryCh2 = transducerCh2.CalibrationHistory;

            //Set selected calibrator
            PersistentData.CalibrationSetup.SelectedCalibrator(transducerCh1);

            // MeasurementDone proposes new sensitivities, and LevelStableOutOfRange fails with a
            // message. Stopped leaves everything as it is. Every other state stops the machine and
            // rolls back silently.
            switch (siCalibration.CurrentCalibrationState)
            {
                case CalibrationState.MeasurementDone:

                    // The plausibility check against the initial calibration runs only when both
                    // channels have one, both use the top socket now and did at initial
                    // calibration, and both current transducers are microphones. Otherwise the
                    // code goes straight to the proposal below.
                    if (calibrationHistoryCh1.InitialCalibration != null &&
                        calibrationHistoryCh2.InitialCalibration != null &&
                        inputSettingCh1 == InputEnum.TopSocket &&
                        inputSettingCh2 == InputEnum.TopSocket &&
                        calibrationHistoryCh1.InitialCalibration.Input == InputEnum.TopSocket &&
                        calibrationHistoryCh2.InitialCalibration.Input == InputEnum.TopSocket &&
                        model.GetCurrentTransducer(chCh1).Family == FamilyEnum.Microphone &&
                        model.GetCurrentTransducer(chCh2).Family == FamilyEnum.Microphone)
                    {
                        // Convert InitialCalibration Sensitivity
                        Double[] initialSensitivity = new Double[2];
                        // From Pa/V to dB re. 1 V/Pa 
                        initialSensitivity[0] = calibrationHistoryCh1.InitialCalibration.Sensitivity;
                        initialSensitivity[1] = calibrationHistoryCh2.InitialCalibration.Sensitivity;
                        // Example: a stored sensitivity of 0.05 gives 93.98 - 20 * log10(0.05) =
                        // 93.98 + 26.02 = 120.00 dB.
                        initialSensitivity[0] = 93.98 - 20 * Math.Log10(initialSensitivity[0]);
                        initialSensitivity[1] = 93.98 - 20 * Math.Log10(initialSensitivity[1]);
                        // The accepted window is the initial value ±1.5 dB on each channel. With
                        // an initial 120.00, a calculated 121.4 passes and 122.0 fails; one
                        // failing channel fails both.
                        if (siCalibration.CalculatedSensitivityCh1 > initialSensitivity[0] + 1.5 ||
                            siCalibration.CalculatedSensitivityCh1 < initialSensitivity[0] - 1.5 ||
                            siCalibration.CalculatedSensitivityCh2 > initialSensitivity[1] + 1.5 ||
                            siCalibration.CalculatedSensitivityCh2 < initialSensitivity[1] - 1.5)
                        {
                            // Failure puts both setup sensitivities back to the values captured
                            // before calibration.
                            model.SetupParameters["Sensitivity" + nameCh1].ValueSingle = oldSensitivityParameter[0];
                            model.SetupParameters["Sensitivity" + nameCh2].ValueSingle = oldSensitivityParameter[1];
                            siCalibration.CalibrationSuccess = false;
                            siCalibration.SetCalibrationStateFromGUI( "Failed" );
                            localizedCalibrationState = model.Localization.GetString("CalibrationState.Enum.Failed");
                            localizedCalibrationState += ".\r\n";
                            localizedCalibrationState += model.Localization.GetString("GUI.Warning.CalibrationResultOutOfRange");
                            // Error dialog with only an OK button; it is shown before the state
                            // machine is stopped.
                            PopUpAnswer a = model.QueryUser(localizedCalibrationState, PopUpButtons.Ok, PopUpSeverity.Error);
                            // Init is cleared only for the Stop transition and then put back, so
                            // the caller's Init value survives the stop.
                            oldInit = Init;
                            Init = false;
                            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                            Init = oldInit;
                            return; // No need to verify the initial calibration
                        }
                    }

                    IParameter deviationCh1 = model.SystemParameters["CalibrationDeviationFromInitial" + nameCh1];
                    IParameter deviationCh2 = model.SystemParameters["CalibrationDeviationFromInitial" + nameCh2];
                    // The unit suffix is a space plus the unit text, or empty when the parameter
                    // has no output unit or unit text.
                    string deviationUnitCh1 = deviationCh1.UnitOutput != null && deviationCh1.UnitOutput.UnitText != null ? " " + deviationCh1.UnitOutput.UnitText : "";
                    string deviationUnitCh2 = deviationCh2.UnitOutput != null && deviationCh2.UnitOutput.UnitText != null ? " " + deviationCh2.UnitOutput.UnitText : "";
                    IParameter sensitivityCh1 = model.SystemParameters["CalibrationSensitivity" + nameCh1];
                    IParameter sensitivityCh2 = model.SystemParameters["CalibrationSensitivity" + nameCh2];
                    string sensitivityUnitCh1 = sensitivityCh1.UnitOutput != null && sensitivityCh1.UnitOutput.UnitText != null ? " " + sensitivityCh1.UnitOutput.UnitText : "";
                    string sensitivityUnitCh2 = sensitivityCh2.UnitOutput != null && sensitivityCh2.UnitOutput.UnitText != null ? " " + sensitivityCh2.UnitOutput.UnitText : "";

                    localizedCalibrationState = String.Empty;
                    Single[] newSensitivity = new Single[2];

                    // New sensitivity Channel 1
                    IParameter newSensitivityParameter = ParameterFactory.CreateScalarParameter("Sensitivity" + nameCh1, ParameterDataType.Single);
                    // The new parameter takes the units of the CalibrationSensitivity system
                    // parameter, so it carries the same units as the suffix appended from that
                    // parameter.
                    newSensitivityParameter.Unit = sensitivityCh1.Unit;
                    newSensitivityParameter.UnitOutput = sensitivityCh1.UnitOutput;

                    // New sensitivity Channel 2
                    IParameter newSensitivityParameterCh2 = ParameterFactory.CreateScalarParameter("Sensitivity" + nameCh2, ParameterDataType.Single);
                    newSensitivityParameterCh2.Unit = sensitivityCh2.Unit;
                    newSensitivityParameterCh2.UnitOutput = sensitivityCh2.UnitOutput;

                    // Calculate new sensitivities
                    if (model.GetCurrentTransducer(chCh1).Family == FamilyEnum.Microphone)
                    {
                        // This is the inverse of the dB conversion above. For example, a
                        // calculated 120.00 dB gives 10^((93.98 - 120.00) / 20) ≈ 0.05.
                        newSensitivity[0] = (Single)(Math.Pow(10.0, (93.98 - siCalibration.CalculatedSensitivityCh1) / 20.0));
                    }
                    else
                    {
                        // Non-microphone transducers use a 120.0 reference instead. A calculated
                        // 100 dB gives 10^((120 - 100) / 20) = 10.
                        newSensitivity[0] = (Single)(Math.Pow(10.0, (120.0 - siCalibration.CalculatedSensitivityCh1) / 20.0));
                    }
                    newSensitivityParameter.SetValue(newSensitivity[0]);

                    if (model.GetCurrentTransducer(chCh2).Family == FamilyEnum.Microphone)
                    {
                        newSensitivity[1] = (Single)(Math.Pow(10.0, (93.98 - siCalibration.CalculatedSensitivityCh2) / 20.0));
                    }
                    else
                    {
                        newSensitivity[1] = (Single)(Math.Pow(10.0, (120.0 - siCalibration.CalculatedSensitivityCh2) / 20.0));
                    }
                    newSensitivityParameterCh2.SetValue(newSensitivity[1]);

                    // Build the message
                    localizedCalibrationState = model.Localization.GetString("GUI.Calibration.NewSensitivities") + "\r\n";

                    // The sensitivity text is formatted with the invariant culture, while the
                    // deviation uses the current thread culture, so the two numbers may show
                    // different decimal separators.
                    localizedCalibrationState += String.Format(
                        CultureInfo.InvariantCulture, model.Localization.GetString("GUI.Calibration.NewSensitivityCh1"),
                        newSensitivityParameter.Text("f2"));
                    localizedCalibrationState += sensitivityUnitCh1 + "\r\n";
                    Double sensitivityDeviation = 0.0;
                    // The deviation is in dB relative to the sensitivity captured before
                    // calibration. For example, new 0.05 and old 0.045 give 20 * log10(1.111) ≈
                    // 0.92.
                    sensitivityDeviation = 20 * Math.Log10(newSensitivity[0] / oldSensitivityParameter[0]);
                    localizedCalibrationState += String.Format(
                        Thread.CurrentThread.CurrentCulture, model.Localization.GetString("GUI.Calibration.Deviation"),
                        sensitivityDeviation);
                    localizedCalibrationState += deviationUnitCh1 + "\r\n";

                    localizedCalibrationState += String.Format(
                        CultureInfo.InvariantCulture,
                        model.Localization.GetString("GUI.Calibration.NewSensitivityCh2"),
                        newSensitivityParameterCh2.Text("f2"));
                    localizedCalibrationState += sensitivityUnitCh2 + "\r\n";
                    sensitivityDeviation = 20 * Math.Log10(newSensitivity[1] / oldSensitivityParameter[1]);
                    localizedCalibrationState += String.Format(
                        Thread.CurrentThread.CurrentCulture, model.Localization.GetString("GUI.Calibration.Deviation"),
                        sensitivityDeviation);
                    localizedCalibrationState += deviationUnitCh2 + "\r\n\r\n";

                    localizedCalibrationState += model.Localization.GetString("GUI.Calibration.AcceptCalibration");

                    // The last calibration sensitivities are recorded before the user answers, and
                    // rejection does not revert them.
                    model.SystemParameters["LastCalibrationSensitivity" + nameCh1].ValueSingle = newSensitivity[0];
                    model.SystemParameters["LastCalibrationSensitivity" + nameCh2].ValueSingle = newSensitivity[1];

                    // The new sensitivities are already active in the setup while the dialog is
                    // open. The reject branch below writes the old values back.
                    model.SetupParameters["Sensitivity" + nameCh1].ValueSingle = newSensitivity[0];
                    model.SetupParameters["Sensitivity" + nameCh2].ValueSingle = newSensitivity[1];

                    // The Stop transition runs only after the user has answered the Yes/No dialog.
                    PopUpAnswer answer = model.QueryUser(localizedCalibrationState, PopUpButtons.YesAndNo, PopUpSeverity.Information);
                    oldInit = Init;
                    Init = false;
                    this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                    Init = oldInit;

                    if (answer == PopUpAnswer.Yes)
                    {
                        model.SetupParameters["Sensitivity" + nameCh1].ValueSingle = newSensitivity[0];
                        model.SetupParameters["Sensitivity" + nameCh2].ValueSingle = newSensitivity[1];

                        // Accepted values become the new baseline, so a later rollback on this
                        // object restores them rather than the values from before this
                        // calibration.
                        oldSensitivityParameter[0] = newSensitivity[0];
                        oldSensitivityParameter[1] = newSensitivity[1];

                        siCalibration.CalibrationSuccess = true;
                        siCalibration.SetCalibrationStateFromGUI("Success");
                    }
                    else // User Reject
                    {
                        // On rejection, both channels return to the sensitivities captured before
                        // calibration.
                        model.SetupParameters["Sensitivity" + nameCh1].ValueSingle = oldSensitivityParameter[0];
                        model.SetupParameters["Sensitivity" + nameCh2].ValueSingle = oldSensitivityParameter[1];

                        siCalibration.CalibrationSuccess = false;
                        siCalibration.SetCalibrationStateFromGUI("UserReject");
                    }

                    break;

                case CalibrationState.LevelStableOutOfRange:

                    // A level out of range discards the measurement: both sensitivities are rolled
                    // back and the failure state is set before the dialog is shown.
                    model.SetupParameters["Sensitivity" + nameCh1].ValueSingle = oldSensitivityParameter[0];
                    model.SetupParameters["Sensitivity" + nameCh2].ValueSingle = oldSensitivityParameter[1];

                    siCalibration.CalibrationSuccess = false;
                    siCalibration.SetCalibrationStateFromGUI("Failed");

                    localizedCalibrationState = model.Localization.GetString("CalibrationState.Enum.Failed");
                    localizedCalibrationState += ".\r\n";
                    localizedCalibrationState += model.Localization.GetString("GUI.Warning.CalibrationLevelOutOfRange");
                    PopUpAnswer a1 = model.QueryUser(localizedCalibrationState, PopUpButtons.Ok, PopUpSeverity.Error);
                    oldInit = Init;
                    Init = false;
                    this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                    Init = oldInit;

                    break;

                // Nothing was changed, so there is nothing to roll back and no stop transition.
                case CalibrationState.Stopped:
                    break;

                default:
                    // Here the machine is stopped before the rollback, and no message is shown.
                    oldInit = Init;
                    Init = false;
                    this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                    Init = oldInit;
                    model.SetupParameters["Sensitivity" + nameCh1].ValueSingle = oldSensitivityParameter[0];
                    model.SetupParameters["Sensitivity" + nameCh2].ValueSingle = oldSensitivityParameter[1];

                    siCalibration.CalibrationSuccess = false;
                    siCalibration.SetCalibrationStateFromGUI("Failed");
                    break;
            }
        }

        /// <summary>
        /// Captures the values that the sensitivity calibration may change, so that
        /// AfterCalibrationActions and RestoreSettingsAfterCalibration can put them back. The
        /// per-channel arrays are indexed by (int)channel, so they need room for both Ch1 and Ch2.
        /// </summary>
        protected virtual void SaveSettingsBeforeCalibration()
        {
            this.oldBroadBandFreqWeightParameter = (BroadBandFreqWeight)this.model.SetupParameters["BroadBandFreqWeight"].Value;
            this.oldStopMode = (StopMode)this.model.SetupParameters["StopMode"].Value;
            this.oldRangeSetting = (RangeSetting)this.model.SetupParameters["RangeSetting"].Value;
            this.oldAutoSave = (AutoSave)this.model.SetupParameters["AutoSave"].Value;

            for (TChannels channel = TChannels.Ch1; channel <= TChannels.Ch2; channel++)
            {
                String name = Model.ChannelName(channel);
                // Only the type that matches the current transducer family is saved; an Auxiliary
                // transducer stores no type. High-pass filter and sensitivity are saved for every
                // channel.
                switch (this.model.GetCurrentTransducer(channel).Family)
                {
                    case FamilyEnum.Accelerometer:
                        this.oldAcceleromterType[(int)channel] = this.frontend.Settings.GetAccelerometerType(channel);
                        break;
                    case FamilyEnum.Microphone:
                        this.oldMicrophoneType[(int)channel] = this.frontend.Settings.GetMicrophoneType(channel);
                        break;
                    case FamilyEnum.Auxiliary:
                        break;
                }
                this.oldHighPassFilter[(int)channel] = this.frontend.Settings.GetHighPassFilter(channel);
                this.oldSensitivityParameter[(int)channel] = this.model.SetupParameters["Sensitivity" + name].ValueSingle;
            }
        }

        /// <summary>
        /// Puts back the settings captured by SaveSettingsBeforeCalibration, apart from
        /// sensitivity, which AfterCalibrationActions handles. Broadband frequency weighting is
        /// written both to the setup parameter and directly to the frontend settings.
        /// </summary>
        protected virtual void RestoreSettingsAfterCalibration()
        {
            this.model.SetupParameters["BroadBandFreqWeight"].Value = this.oldBroadBandFreqWeightParameter;
            frontend.Settings.BroadBandFreqWeight = this.oldBroadBandFreqWeightParameter;
            this.model.SetupParameters["StopMode"].Value = this.oldStopMode;
            this.model.SetupParameters["RangeSetting"].Value = this.oldRangeSetting;
            this.model.SetupParameters["AutoSave"].Value = this.oldAutoSave;

            String indicatorName = "";
            for (TChannels channel = TChannels.Ch1; channel <= TChannels.Ch2; channel++)
            {
                indicatorName += Model.ChannelName(channel);
                // The family is read again here, so the type restored is the saved slot for the
                // family current at restore time.
                switch (this.model.GetCurrentTransducer(channel).Family)
                {
                    case FamilyEnum.Accelerometer:
                        this.frontend.Settings.SetAccelerometerType(channel, this.oldAcceleromterType[(int)channel]);
                        break;
                    case FamilyEnum.Microphone:
                        this.frontend.Settings.SetMicrophoneType(channel, this.oldMicrophoneType[(int)channel]);
                        break;
                    case FamilyEnum.Auxiliary:
                        break;
                }
                this.frontend.Settings.SetHighPassFilter(channel, this.oldHighPassFilter[(int)channel]);
            }
        }

        /// <summary>
        /// Prepares the measurement machine for calibration details with the internal system.
        /// </summary>
        public void InitializeCalibrationDetails()
        {
            // Enter and Leave bracket the body, as in every public method here. Calibration is
            // marked active before the details start state is set.
            this.Enter();

            this.siCalibration.CalibrationActive = true;
            this.siCalibration.SetCalibDetailsStartState();

            this.Leave();
        }

        /// <summary>
        /// The calibration is terminated first and only then marked inactive, the reverse of the
        /// order used on initialization.
        /// </summary>
        public void TerminateCalibrationDetails()
        {
            this.Enter();

            this.siCalibration.Terminate();
            this.siCalibration.CalibrationActive = false;

            this.Leave();
        }

        #endregion Calibration

        #region Acoustic Calibration
        /// <summary>
        /// Prepares an acoustic phase calibration. It saves the settings that
        /// TerminatePhaseCalibration restores, hands siCalibration its baseline data, forces
        /// calibration-friendly setup values, and starts the state machine.
        /// </summary>
        public void InitializePhaseCalibration()
        {
            this.Enter();
            this.siCalibration.CalibrationActive = true;
            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);

            // These saved values are written back by TerminatePhaseCalibration.
            this.oldBandwidthParameter = (CpbBandwidth)this.model.SetupParameters["CPBBandwidth"].Value;
            this.oldStopMode = (StopMode)this.model.SetupParameters["StopMode"].Value;
            this.oldRangeSetting = (RangeSetting)this.model.SetupParameters["RangeSetting"].Value;
            this.oldAutoSave = (AutoSave)this.setupParameters["AutoSave"].Value;

            // StopPhaseCalibration later uses this copy of the user's bandwidth to pick the
            // bandwidth it restores.
            this.siCalibration.Bandwidth = this.oldBandwidthParameter;
            // The Ch1 residual intensity index spectra act as the baseline for both channels
            // during calibration.
            this.siCalibration.PressureResidualIntensityIndexSpectrumOctaves = 
                (Int16[])this.systemParameters[ "PressureResidualIntensityIndexOctaves" +
                Model.ChannelName( TChannels.Ch1 ) ].Value;
            this.siCalibration.PressureResidualIntensityIndexSpectrumThirdOctaves = 
                (Int16[])this.systemParameters[ "PressureResidualIntensityIndexThirdOctave" +
                Model.ChannelName( TChannels.Ch1 ) ].Value;
            IParameter spacerParameter = this.model.SetupParameters["Spacer"];
            // The Spacer setup value is kept in siCalibration, while the frontend spacer is forced
            // to 6 mm (0.006) for the duration of the calibration.
            this.siCalibration.SpacerSize = spacerParameter.ValueDouble;
            ((SettingsSI)this.frontend.Settings).Spacer = 6.0 / 1000.0; //Spacer Error + 6 mm
            // The calibrator selected for the Ch1 transducer decides the calibrator type for the
            // whole calibration.
            IPersistentDataCalibrator selectedCalibrator = this.model.PersistentData.TransducerDatabase.CalibrationSetup.SelectedCalibrator(this.model.GetCurrentTransducer(TChannels.Ch1));
            this.siCalibration.CalibratorType = selectedCalibrator.CalibratorType;

            // Init stays raised while the setup parameters change and through the Start
            // transition, and is lowered afterwards.
            this.Init = true;
            this.model.SetupParameters["StopMode"].Value = StopMode.Manual;
            this.model.SetupParameters["AutoSave"].Value = AutoSave.off;
            this.model.SetupParameters["RangeSetting"].Value = 
                RangeSetting.Low; //RangeSetting.Fixed is not possible in calibration mode

            IParameter ambientPressureParameter = model.SystemParameters["AmbientPressure"];
            siCalibration.AmbientPressure = ambientPressureParameter.ValueInt32;
            IParameter ambientTemperatureParameter = model.SystemParameters["AmbientTemperature"];
            siCalibration.AmbientTemperature = ambientTemperatureParameter.ValueDouble;
            // The measured ambient values are kept in siCalibration, and the parameters are set to
            // 101300 and 20 °C expressed in kelvin (293.15).
            ambientPressureParameter.ValueInt32 = 101300;
            ambientTemperatureParameter.ValueDouble = 20.0 + 273.15;
            // The frontend correction is read while the fixed ambient values are in place.
            siCalibration.AmbientCompensation = ((FrontendSI)frontend).CalibrationIntensitydBCorrection;
            // The measured ambient values are written back after the correction has been read.
            ambientPressureParameter.ValueInt32 = siCalibration.AmbientPressure;
            ambientTemperatureParameter.ValueDouble = siCalibration.AmbientTemperature;

            // Both channels' families are passed on before the start state is set, so the
            // calibration knows them from the beginning.
            siCalibration.TransducerFamilyCh1 = model.GetCurrentTransducer(TChannels.Ch1).Family;
            siCalibration.TransducerFamilyCh2 = model.GetCurrentTransducer(TChannels.Ch2).Family;
            siCalibration.SetPhaseCalibStartState();

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            this.Init = false;

            this.Leave();
        }

        /// <summary>
        /// Ends the phase calibration and restores the settings saved by
        /// InitializePhaseCalibration, then restarts measuring with Init raised.
        /// </summary>
        public void TerminatePhaseCalibration()
        {
            this.Enter();
            this.siCalibration.Terminate();
            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
            // Marks the pressure residual intensity index output as undefined so no value from the
            // calibration run remains.
            this.outputParameters["PResIIndexCPB"].Undefined = true;

            this.Init = true;
            this.model.SetupParameters["CPBBandwidth"].Value = this.oldBandwidthParameter;
            this.model.SetupParameters["StopMode"].Value = this.oldStopMode;
            // The frontend spacer goes back to the Spacer setup value, replacing the 6 mm used
            // during calibration.
            IParameter spacerParameter = this.model.SetupParameters["Spacer"];
            ((SettingsSI)this.frontend.Settings).Spacer = spacerParameter.ValueDouble;
            this.model.SetupParameters["RangeSetting"].Value = this.oldRangeSetting;
            this.model.SetupParameters["AutoSave"].Value = this.oldAutoSave;

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            this.Init = false;
            // Both calibration flags are cleared only after the machine has restarted.
            this.siCalibration.AcousticCalibrationRunning = false;
            this.siCalibration.CalibrationActive = false;

            this.Leave();
        }

        /// <summary>
        /// phaseCalib = 
        /// 0 for phase cal
        /// 1 for phase verify
        /// </summary>
        /// <param name="phaseCalib"></param>
        public void StartPhaseCalibration(Int32 phaseCalib)
        {
            this.Enter();

            // Stops the machine, clears the residual index output and runs the internal
            // calibration before any settings are changed.
            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
            this.outputParameters["PResIIndexCPB"].Undefined = true;

            frontend.Settings.DoInternalCalibration();
            this.Init = true;
            // The bandwidth is forced to octaves; StopPhaseCalibration restores the bandwidth that
            // was saved.
            this.model.SetupParameters["CPBBandwidth"].Value = CpbBandwidth.Octaves;
            // A phaseCalib of 0 selects phase calibration; any other value, not only 1, selects
            // verification.
            if (phaseCalib == 0) // phase cal
            {
                ((SettingsSI)this.frontend.Settings).SimulationTypeSI = SimulationTypeSI.SIPhaseCalib;
            }
            else
            {
                ((SettingsSI)this.frontend.Settings).SimulationTypeSI = SimulationTypeSI.SIPhaseVerify;
            }
            // The calibration signal stays on until StopPhaseCalibration switches it off.
            this.frontend.Settings.CalibrationSignal = true;

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            this.Init = false;

            // StartAfterInternalCalib follows Start and the lowering of Init, and siCalibration is
            // started last.
            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.StartAfterInternalCalib);
            siCalibration.StartPhaseCalibration(phaseCalib);

            this.Leave();
        }

        /// <summary>
        /// Continues a calibration with the SIPhaseCalib simulation type and the calibration signal
        /// on. Unlike StartPhaseCalibration, it runs no internal calibration and does not raise
        /// Init.
        /// </summary>
        public void StartPhaseVerify()
        {
            this.Enter();

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);

            ((SettingsSI)this.frontend.Settings).SimulationTypeSI = SimulationTypeSI.SIPhaseCalib;
            this.frontend.Settings.CalibrationSignal = true;

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.StartAfterInternalCalib);

            siCalibration.ContinueCalibration();

            this.Leave();
        }

        /// <summary>
        /// Pauses the state machine before siCalibration stops the verification.
        /// </summary>
        public void StopPhaseVerify()
        {
            this.Enter();
            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseContinue);
            siCalibration.StopPhaseVerify();
            this.Leave();
        }

        /// <summary>
        /// Ends a phase measurement. It pauses, evaluates the result through
        /// AfterPhaseCalibrationActions with Init raised, restores bandwidth and signal, and
        /// restarts with Init lowered.
        /// </summary>
        public void StopPhaseCalibration()
        {
            this.Enter();

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.PauseContinue);
            this.Init = true;

            AfterPhaseCalibrationActions();

            // ThirdOctaves is kept; any other saved bandwidth ends up as Octaves.
            if (this.siCalibration.Bandwidth == CpbBandwidth.ThirdOctaves)
            {
                this.model.SetupParameters["CPBBandwidth"].Value = CpbBandwidth.ThirdOctaves;
            }
            else
            {
                this.model.SetupParameters["CPBBandwidth"].Value = CpbBandwidth.Octaves;
            }

            // The calibration signal is switched off before the restart, so the restarted
            // measurement runs without it.
            this.frontend.Settings.CalibrationSignal = false;
            siCalibration.AcousticCalibrationRunning = false;

            this.outputParameters["PResIIndexCPB"].Undefined = true;

            this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Start);
            this.Init = false;

            this.Leave();
        }

        /// <summary>
        /// Stores the phase calibration results if the user accepts them, then copies the Ch1 phase
        /// corrections into the frontend settings.
        /// </summary>
        protected virtual void AfterPhaseCalibrationActions()
        {
            Boolean oldInit;
            String localizedStr;
            PopUpAnswer answer;
            // Only SuccessPhaseCalib is handled; every other state goes straight to the frontend
            // update below.
            switch (siCalibration.CurrentCalibrationState)
            {
                case CalibrationState.SuccessPhaseCalib:
                    //Store new results in the System systemParameters
                    if (siCalibration.CompletePhaseCalibration)
                    {
                        localizedStr = model.Localization.GetString("GUI.Calibration.NewPhaseCalibration");
                    }
                    else
                    {
                        localizedStr = model.Localization.GetString("GUI.Calibration.NewPhaseVerify");
                    }

                    // CompletePhaseCalibration chooses between the full calibration message and
                    // the verification message.
                    answer = model.QueryUser(localizedStr, PopUpButtons.YesAndNo, PopUpSeverity.Information);
                    oldInit = Init;
                    Init = false;
                    this.stateMachine.DoTransition(SIStateMachine.StateTransitions.Stop);
                    Init = oldInit;

                    if (answer == PopUpAnswer.Yes)
                    {
                        // The active setup sensitivities are recorded as the last calibration
                        // sensitivities of both channels.
                        this.model.SystemParameters["LastCalibrationSensitivity" + Model.ChannelName(TChannels.Ch1)].ValueSingle = 
                            this.model.SetupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch1)].ValueSingle;
                        this.model.SystemParameters["LastCalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)].ValueSingle = 
                            this.model.SetupParameters["Sensitivity" + Model.ChannelName(TChannels.Ch2)].ValueSingle;

                        // LF and HF phase corrections are stored only for a complete calibration;
                        // a verification updates only the residual index spectra.
                        if (siCalibration.CompletePhaseCalibration)
                        {
                            this.systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(TChannels.Ch1)].Value =
                                siCalibration.AcousticPhaseCorrectionLF;
                            this.systemParameters["AcousticPhaseCorrectionHF" + Model.ChannelName(TChannels.Ch1)].Value =
                                siCalibration.AcousticPhaseCorrectionHF;
                        }
                        // Both channels receive the same corrections and spectra. Each parameter
                        // gets its own cloned array, so it shares no array instance with
                        // siCalibration or with the other channel.
                        this.systemParameters["PressureResidualIntensityIndexOctaves" +
                            Model.ChannelName(TChannels.Ch1)].Value =
                            siCalibration.NewPressureResidualIntensityIndexSpectrumOctaves.Clone();
                        this.systemParameters["PressureResidualIntensityIndexThirdOctave" +
                            Model.ChannelName(TChannels.Ch1)].Value =
                            siCalibration.NewPressureResidualIntensityIndexSpectrumThirdOctaves.Clone();

                        if (siCalibration.CompletePhaseCalibration)
                        {
                            this.systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(TChannels.Ch2)].Value =
                                siCalibration.AcousticPhaseCorrectionLF;
                            this.systemParameters["AcousticPhaseCorrectionHF" + Model.ChannelName(TChannels.Ch2)].Value =
                                siCalibration.AcousticPhaseCorrectionHF;
                        }
                        this.systemParameters["PressureResidualIntensityIndexOctaves" +
                            Model.ChannelName(TChannels.Ch2)].Value =
                            siCalibration.NewPressureResidualIntensityIndexSpectrumOctaves.Clone();
                        this.systemParameters["PressureResidualIntensityIndexThirdOctave" +
                            Model.ChannelName(TChannels.Ch2)].Value =
                            siCalibration.NewPressureResidualIntensityIndexSpectrumThirdOctaves.Clone();

                        siCalibration.CalibrationSuccess = true;
                        // CompletePhaseCalibration decides which success state is reported back to
                        // siCalibration.
                        if (siCalibration.CompletePhaseCalibration)
                        {
                            siCalibration.SetCalibrationStateFromGUI("SuccessPhaseCalib");
                        }
                        else
                        {
                            siCalibration.SetCalibrationStateFromGUI("SuccessPhaseVerify");
                        }
                        // The accepted spectra become siCalibration's new baseline, again as
                        // separate copies.
                        siCalibration.PressureResidualIntensityIndexSpectrumOctaves = 
                            (Int16[])siCalibration.NewPressureResidualIntensityIndexSpectrumOctaves.Clone(); 
                        siCalibration.PressureResidualIntensityIndexSpectrumThirdOctaves = 
                            (Int16[])siCalibration.NewPressureResidualIntensityIndexSpectrumThirdOctaves.Clone();
                    }
                    else
                    {
                        // On rejection no parameter is stored, and siCalibration keeps its
                        // previous baseline.
                        siCalibration.CalibrationSuccess = false;
                        siCalibration.SetCalibrationStateFromGUI("UserRejectPhase");
                    }
                    break;
            }

            ((SettingsSI)this.frontend.Settings).AcousticPhaseCorrectionLF = this.systemParameters[ "AcousticPhaseCorrectionLF" +
                Model.ChannelName( TChannels.Ch1 ) ].ValueDouble;   // For the use of the SM2050 To set back in the frontend any parameter used with the 2-load method
            // This tail runs for every state. It copies the Ch1 LF and HF phase corrections from
            // the system parameters into the frontend settings, and writes the LF value read back
            // from the frontend into the Ch1 parameter.
            this.systemParameters["AcousticPhaseCorrectionLF" + Model.ChannelName(TChannels.Ch1)].ValueDouble = 
                ((SettingsSI)this.frontend.Settings).AcousticPhaseCorrectionLF;
            ((SettingsSI)this.frontend.Settings).AcousticPhaseCorrectionHF = this.systemParameters[ "AcousticPhaseCorrectionHF" +
                Model.ChannelName( TChannels.Ch1 ) ].ValueDouble;   // For the use of the SM2050 To set back in the frontend any parameter used with the 2-load method
        }

        #endregion Acoustic Calibration
    }
}
